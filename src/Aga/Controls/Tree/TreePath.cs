namespace Aga.Controls.Tree
{
	/// <summary>
	/// The objects from the top of a model down to one node. An empty path stands for the model's
	/// hidden root.
	/// </summary>
	public class TreePath
	{
		private object[] _path;
		public object[] FullPath
		{
			get { return _path; }
		}

		public TreePath(object[] path)
		{
			_path = path;
		}
	}
}
