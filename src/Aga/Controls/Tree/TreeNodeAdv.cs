using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Aga.Controls.Tree
{
	/// <summary>
	/// The tree's own node for one model item, which Tag holds. The tree's Root has no Tag and
	/// holds the model's top-level items.
	/// </summary>
	public class TreeNodeAdv
	{
		private TreeViewAdv _tree;
		private List<TreeNodeAdv> _nodes = new List<TreeNodeAdv>();

		internal TreeNodeAdv(TreeViewAdv tree, object tag)
		{
			_tree = tree;
			_tag = tag;
			_children = new ReadOnlyCollection<TreeNodeAdv>(_nodes);
		}

		private object _tag;
		public object Tag
		{
			get { return _tag; }
		}

		private TreeNodeAdv _parent;
		internal TreeNodeAdv Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		internal List<TreeNodeAdv> Nodes
		{
			get { return _nodes; }
		}

		private ReadOnlyCollection<TreeNodeAdv> _children;
		public ReadOnlyCollection<TreeNodeAdv> Children
		{
			get { return _children; }
		}

		private bool _isLeaf;
		public bool IsLeaf
		{
			get { return _isLeaf; }
			internal set { _isLeaf = value; }
		}

		public bool CanExpand
		{
			get { return !_isLeaf && _nodes.Count > 0; }
		}

		private bool _isExpanded;
		public bool IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				_isExpanded = value;
				_tree.FullUpdate();
			}
		}

		/// <summary>
		/// 0 for the model's top-level items, -1 for the Root.
		/// </summary>
		internal int Level
		{
			get { return _parent == null ? -1 : _parent.Level + 1; }
		}
	}
}
