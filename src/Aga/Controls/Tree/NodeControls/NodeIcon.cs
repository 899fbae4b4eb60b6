/*
 * Node control that shows an image bound to a node. GetIcon supplies the image, MeasureSize
 * reports its size or an empty size, and Draw paints it at the left edge of the bounds.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Aga.Controls.Tree.NodeControls
{
    public class NodeIcon : BindableControl
	{

        public override Size MeasureSize(TreeNodeAdv node)
		{
			Image img = GetIcon(node);			
			if (img != null)
				return img.Size;
			else
                return Size.Empty;			
		}

        public override void Draw(TreeNodeAdv node, DrawContext context)
		{
			Image img = GetIcon(node);
			if (img != null)
			{
				// Centers the image vertically: bounds at Y 10 with height 20 and a 16-pixel image
				// put the top at 10 + (20 - 16) / 2 = 12.
				Point p = new Point(context.Bounds.X, context.Bounds.Y + (context.Bounds.Height - img.Height)/2);
				context.Graphics.DrawImage(img, p);
			}	
		}


		protected virtual Image GetIcon(TreeNodeAdv node)
		{
			// A bound value that is not an Image yields null, so nothing is measured or drawn.
			return GetValue(node, "") as Image;
		}
	}
}
