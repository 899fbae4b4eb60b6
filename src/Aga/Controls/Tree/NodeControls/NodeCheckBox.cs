using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Aga.Controls.Tree.NodeControls
{
	/// <summary>
	/// Shows a bound CheckState property. With EditEnabled a click sets Unchecked when the value
	/// was Checked and Checked otherwise. Indeterminate shows as a mixed box only with ThreeState,
	/// otherwise as unchecked.
	/// </summary>
	public class NodeCheckBox : BindableControl
	{
		private const int ImageSize = 13;

		private bool _threeState;
		[DefaultValue(false)]
		public bool ThreeState
		{
			get { return _threeState; }
			set { _threeState = value; }
		}

		private bool _editEnabled = true;
		[DefaultValue(true)]
		public bool EditEnabled
		{
			get { return _editEnabled; }
			set { _editEnabled = value; }
		}

		public override Size MeasureSize(TreeNodeAdv node)
		{
			return new Size(ImageSize + 3, ImageSize);
		}

		public override void Draw(TreeNodeAdv node, DrawContext context)
		{
			Rectangle r = new Rectangle(context.Bounds.X + 1, context.Bounds.Y + (context.Bounds.Height - ImageSize) / 2, ImageSize, ImageSize);
			CheckState state = GetCheckState(node);
			if (state == CheckState.Indeterminate && ThreeState)
				ControlPaint.DrawMixedCheckBox(context.Graphics, r, ButtonState.Checked | ButtonState.Flat);
			else
				ControlPaint.DrawCheckBox(context.Graphics, r, state == CheckState.Checked ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat);
		}

		internal override void MouseDown(TreeNodeAdv node)
		{
			if (EditEnabled)
				SetValue(node, GetCheckState(node) == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked);
		}

		private CheckState GetCheckState(TreeNodeAdv node)
		{
			object obj = GetValue(node);
			return obj is CheckState ? (CheckState)obj : CheckState.Unchecked;
		}
	}
}
