/*
 * Event data holding the TreePath of the part of a tree that changed.
 */
using System;

namespace Aga.Controls.Tree
{
	public class TreePathEventArgs : EventArgs
	{
		private TreePath _path;
		public TreePath Path
		{
			get { return _path; }
		}

		public TreePathEventArgs(TreePath path)
		{
			_path = path;
		}
	}
}
