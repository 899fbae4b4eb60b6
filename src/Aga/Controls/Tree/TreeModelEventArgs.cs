namespace Aga.Controls.Tree
{
	/// <summary>
	/// Path is the parent of the changed children; Indices gives each child's place in the parent.
	/// </summary>
	public class TreeModelEventArgs : TreePathEventArgs
	{
		private int[] _indices;
		public int[] Indices
		{
			get { return _indices; }
		}

		private object[] _children;
		public object[] Children
		{
			get { return _children; }
		}

		public TreeModelEventArgs(TreePath parent, int[] indices, object[] children)
			: base(parent)
		{
			_indices = indices;
			_children = children;
		}
	}
}
