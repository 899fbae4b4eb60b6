using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Aga.Controls.Tree
{
	/// <summary>
	/// An item of a TreeModel. Changes to Text, IsLeaf, CheckState and Nodes are reported through
	/// the model's events once the node belongs to a model.
	/// </summary>
	public class Node
	{
		private class NodeCollection : Collection<Node>
		{
			private Node _owner;

			public NodeCollection(Node owner)
			{
				_owner = owner;
			}

			protected override void ClearItems()
			{
				while (Count != 0)
					RemoveAt(Count - 1);
			}

			protected override void InsertItem(int index, Node item)
			{
				if (item == null)
					throw new ArgumentNullException("item");
				item._parent = _owner;
				base.InsertItem(index, item);
				TreeModel model = _owner.FindModel();
				if (model != null)
					model.OnNodeInserted(_owner, index, item);
			}

			protected override void RemoveItem(int index)
			{
				Node item = this[index];
				item._parent = null;
				base.RemoveItem(index);
				TreeModel model = _owner.FindModel();
				if (model != null)
					model.OnNodeRemoved(_owner, index, item);
			}

			protected override void SetItem(int index, Node item)
			{
				RemoveAt(index);
				InsertItem(index, item);
			}
		}

		// Set only on a model's hidden root.
		internal TreeModel _model;

		private Node _parent;
		internal Node Parent
		{
			get { return _parent; }
		}

		private Collection<Node> _nodes;
		public Collection<Node> Nodes
		{
			get { return _nodes; }
		}

		private string _text;
		public string Text
		{
			get { return _text; }
			set
			{
				_text = value;
				NotifyModel();
			}
		}

		private bool _isLeaf;
		public bool IsLeaf
		{
			get { return _isLeaf; }
			set
			{
				_isLeaf = value;
				NotifyModel();
			}
		}

		private CheckState _checkState;
		/// <summary>
		/// Setting Checked or Unchecked sets the whole subtree the same way; then every node with
		/// children, up to the top, takes its state from its children.
		/// </summary>
		public CheckState CheckState
		{
			get { return _checkState; }
			set
			{
				if (value == CheckState.Indeterminate)
					_checkState = value;
				else
					SetCheckState(true, value == CheckState.Checked);
				Node top = this;
				while (top._parent != null)
					top = top._parent;
				top.UpdateCheckStates();
				NotifyModel();
			}
		}

		public Node()
		{
			_nodes = new NodeCollection(this);
		}

		/// <summary>
		/// A null bChecked takes the parent's state: Checked when the parent is Checked, otherwise
		/// Unchecked. bRecursive sets the children the same way. Reports nothing to the model.
		/// </summary>
		public void SetCheckState(bool bRecursive, bool? bChecked)
		{
			if (bChecked == null)
				_checkState = (_parent != null && _parent._checkState == CheckState.Checked) ? CheckState.Checked : CheckState.Unchecked;
			else
				_checkState = bChecked.Value ? CheckState.Checked : CheckState.Unchecked;
			if (bRecursive)
				foreach (Node node in _nodes)
					node.SetCheckState(true, bChecked);
		}

		/// <summary>
		/// Bottom-up: a node with children becomes Checked when all of them are Checked, Unchecked
		/// when all are Unchecked, and Indeterminate otherwise. Nodes without children keep their
		/// state.
		/// </summary>
		public void UpdateCheckStates()
		{
			if (_nodes.Count == 0)
				return;
			bool bAllChecked = true;
			bool bAllUnchecked = true;
			foreach (Node node in _nodes)
			{
				node.UpdateCheckStates();
				bAllChecked &= node._checkState == CheckState.Checked;
				bAllUnchecked &= node._checkState == CheckState.Unchecked;
			}
			_checkState = bAllChecked ? CheckState.Checked : (bAllUnchecked ? CheckState.Unchecked : CheckState.Indeterminate);
		}

		internal TreeModel FindModel()
		{
			Node node = this;
			while (node._parent != null)
				node = node._parent;
			return node._model;
		}

		private void NotifyModel()
		{
			TreeModel model = FindModel();
			if (model != null && _parent != null)
				model.OnNodeChanged(_parent, _parent.Nodes.IndexOf(this), this);
		}
	}
}
