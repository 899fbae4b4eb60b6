using System.Drawing;

namespace Aga.Controls.Tree
{
	/// <summary>
	/// Where a node control draws: its part of the row and the graphics to draw with.
	/// </summary>
	public class DrawContext
	{
		private Graphics _graphics;
		public Graphics Graphics
		{
			get { return _graphics; }
			set { _graphics = value; }
		}

		private Rectangle _bounds;
		public Rectangle Bounds
		{
			get { return _bounds; }
			set { _bounds = value; }
		}
	}
}
