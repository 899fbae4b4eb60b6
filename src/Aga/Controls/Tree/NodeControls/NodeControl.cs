using System.ComponentModel;
using System.Drawing;

namespace Aga.Controls.Tree.NodeControls
{
	/// <summary>
	/// Draws one part of every row. With UseColumns the tree gives it room in the column that
	/// Column names.
	/// </summary>
	[DesignTimeVisible(false), ToolboxItem(false)]
	public abstract class NodeControl : Component
	{
		private TreeViewAdv _parent;
		[Browsable(false)]
		public TreeViewAdv Parent
		{
			get { return _parent; }
		}

		internal void AssignParent(TreeViewAdv parent)
		{
			_parent = parent;
		}

		private int _column;
		[DefaultValue(0)]
		public int Column
		{
			get { return _column; }
			set
			{
				_column = value;
				if (_parent != null)
					_parent.FullUpdate();
			}
		}

		public abstract Size MeasureSize(TreeNodeAdv node);

		public abstract void Draw(TreeNodeAdv node, DrawContext context);

		/// <summary>
		/// The tree calls this when a click lands in this control's part of a row.
		/// </summary>
		internal virtual void MouseDown(TreeNodeAdv node)
		{
		}
	}
}
