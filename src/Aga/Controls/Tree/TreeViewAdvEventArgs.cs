/*
 * Event arguments carrying the tree node an event concerns. The cancel variant adds a Cancel flag
 * that a handler can set to ask that the action not proceed.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;

namespace Aga.Controls.Tree
{
	public class TreeViewAdvEventArgs : EventArgs
	{
		private TreeNodeAdv _node;
		public TreeNodeAdv Node
		{
			get { return _node; }
		}

		public TreeViewAdvEventArgs(TreeNodeAdv node)
		{
			_node = node;
		}
	}

	public class TreeViewAdvCancelEventArgs : TreeViewAdvEventArgs
	{
		private bool _cancel;
		public bool Cancel
		{
			get { return _cancel; }
			set { _cancel = value; }
		}


		public TreeViewAdvCancelEventArgs(TreeNodeAdv node)
			: base(node)
		{
		}
	}
}
