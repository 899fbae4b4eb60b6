namespace Aga.Controls.Tree
{
	/// <summary>
	/// One column of a TreeViewAdv with UseColumns: its header text and its width in pixels.
	/// </summary>
	public class TreeColumn
	{
		private string _header = "";
		public string Header
		{
			get { return _header; }
			set { _header = value; }
		}

		private int _width = 50;
		public int Width
		{
			get { return _width; }
			set { _width = value; }
		}
	}
}
