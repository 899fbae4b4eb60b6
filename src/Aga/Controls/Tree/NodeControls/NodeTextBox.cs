using System.Drawing;
using System.Windows.Forms;

namespace Aga.Controls.Tree.NodeControls
{
	/// <summary>
	/// Draws the bound value as text. The companion properties DataPropertyName + "Font" and
	/// + "Color" give the font and colour where the node has them; a missing or null font draws in
	/// the tree's font.
	/// </summary>
	public class NodeTextBox : BindableControl
	{
		public override Size MeasureSize(TreeNodeAdv node)
		{
			return TextRenderer.MeasureText(GetLabel(node), GetFont(node));
		}

		public override void Draw(TreeNodeAdv node, DrawContext context)
		{
			object color = GetValue(node, "Color");
			TextRenderer.DrawText(context.Graphics, GetLabel(node), GetFont(node), context.Bounds,
				color is Color ? (Color)color : Parent.ForeColor,
				TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
		}

		private string GetLabel(TreeNodeAdv node)
		{
			object obj = GetValue(node);
			return obj != null ? obj.ToString() : "";
		}

		private Font GetFont(TreeNodeAdv node)
		{
			Font font = GetValue(node, "Font") as Font;
			return font != null ? font : Parent.Font;
		}
	}
}
