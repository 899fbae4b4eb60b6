/*
 * Keeps Node items under a hidden root and answers ITreeModel queries by path. A path here holds
 * the Node objects themselves, from the top level down, so the last element is the node being
 * asked about and an empty path means the hidden root. The internal On... methods turn one change
 * under a parent into an event carrying the parent's path, a single index and the single changed
 * item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Aga.Controls.Tree
{
	/// <summary>
	/// A model of Node items under a hidden root; Nodes holds the top-level items.
	/// </summary>
	public class TreeModel : ITreeModel
	{
		private Node _root;

		public Collection<Node> Nodes
		{
			get { return _root.Nodes; }
		}

		public TreeModel()
		{
			_root = new Node();
			// The hidden root carries a link back to this model in _model.
			_root._model = this;
		}

		/// <summary>
		/// Walks Parent links up to _root, pushing each node; Stack.ToArray yields items in pop
		/// order, so the top-level node comes first. For C under B under top-level A the path is
		/// [A, B, C]; _root itself gives an empty path. The node must lie under this model's root.
		/// </summary>
		public TreePath GetPath(Node node)
		{
			Stack<object> stack = new Stack<object>();
			for (; node != _root; node = node.Parent)
				stack.Push(node);
			return new TreePath(stack.ToArray());
		}

		/// <summary>
		/// Relies on paths built like GetPath's: the last element must be a Node of this model.
		/// </summary>
		private Node GetNode(TreePath treePath)
		{
			object[] path = treePath.FullPath;
			return path.Length == 0 ? _root : (Node)path[path.Length - 1];
		}

		public IEnumerable GetChildren(TreePath treePath)
		{
			return GetNode(treePath).Nodes;
		}

		public bool IsLeaf(TreePath treePath)
		{
			return GetNode(treePath).IsLeaf;
		}

		public event EventHandler<TreeModelEventArgs> NodesChanged;
		public event EventHandler<TreeModelEventArgs> NodesInserted;
		public event EventHandler<TreeModelEventArgs> NodesRemoved;
		public event EventHandler<TreePathEventArgs> StructureChanged;

		internal void OnNodeChanged(Node parent, int index, Node node)
		{
			if (NodesChanged != null)
				NodesChanged(this, new TreeModelEventArgs(GetPath(parent), new int[] { index }, new object[] { node }));
		}

		internal void OnNodeInserted(Node parent, int index, Node node)
		{
			if (NodesInserted != null)
				NodesInserted(this, new TreeModelEventArgs(GetPath(parent), new int[] { index }, new object[] { node }));
		}

		internal void OnNodeRemoved(Node parent, int index, Node node)
		{
			if (NodesRemoved != null)
				NodesRemoved(this, new TreeModelEventArgs(GetPath(parent), new int[] { index }, new object[] { node }));
		}
	}
}
