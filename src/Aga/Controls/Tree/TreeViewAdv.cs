/*
 * Mirrors an ITreeModel as a tree of TreeNodeAdv whose Tags are the model's items: the Model
 * setter reads every item eagerly, and the model's events find the affected parent by matching
 * Tags down a path and patch that part. Each change ends in FullUpdate, which drops the row list
 * so the Rows getter rebuilds the visible rows and the scroll size on next use. Painting and mouse
 * hits share the same row arithmetic (TopMargin + index * RowHeight + scroll offset) and
 * GetControlBounds, so what is drawn and what is clicked agree. BeginUpdate and EndUpdate nest
 * through a counter and hold back redraws until the outermost EndUpdate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Aga.Controls.Tree.NodeControls;

namespace Aga.Controls.Tree
{
	/// <summary>
	/// Shows the items of an ITreeModel one per row, each row drawn by the node controls. With
	/// UseColumns a header row names the columns and each control draws in the column its Column
	/// index names; the first column holds the indent and the plus/minus box. A click on the box
	/// expands or collapses the node; any other click selects the row and goes to the node control
	/// under it.
	/// </summary>
	public class TreeViewAdv : ScrollableControl
	{
		private const int HeaderHeight = 20;
		private const int RowHeight = 18;
		/// <summary>
		/// Indent is both the shift per level and the width of the plus/minus box cell; the first
		/// column's controls start (Level + 1) * Indent from its left edge.
		/// </summary>
		private const int Indent = 16;

		private TreeNodeAdv _root;
		private TreeNodeAdv _selectedNode;
		// The rows as shown, top to bottom; null until needed after a change.
		private List<TreeNodeAdv> _rows;
		/// <summary>
		/// Depth of nested BeginUpdate calls; FullUpdate redraws only at zero.
		/// </summary>
		private int _updateCount;

		public TreeViewAdv()
		{
			// Double buffering with all painting in WM_PAINT keeps the control from flickering;
			// ResizeRedraw repaints it whenever it is resized.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			BackColor = SystemColors.Window;
			AutoScroll = true;
			// The root has a null Tag and is never drawn; its children are the top-level rows.
			_root = new TreeNodeAdv(this, null);
			_nodeControls = new NodeControlsCollection(this);
		}

		private Collection<NodeControl> _nodeControls;
		public Collection<NodeControl> NodeControls
		{
			get { return _nodeControls; }
		}

		private Collection<TreeColumn> _columns = new Collection<TreeColumn>();
		public Collection<TreeColumn> Columns
		{
			get { return _columns; }
		}

		private bool _useColumns;
		public bool UseColumns
		{
			get { return _useColumns; }
			set
			{
				_useColumns = value;
				// Columns change the top margin and the scroll width, so the rows must be laid out
				// again, not just redrawn.
				FullUpdate();
			}
		}

		private bool _fullRowSelect;
		public bool FullRowSelect
		{
			get { return _fullRowSelect; }
			set
			{
				_fullRowSelect = value;
				// Only the highlight rectangle depends on this, so a redraw is enough.
				Invalidate();
			}
		}

		public TreeNodeAdv Root
		{
			get { return _root; }
		}

		public TreeNodeAdv SelectedNode
		{
			get { return _selectedNode; }
			set
			{
				// The node is not checked to be in this tree.
				_selectedNode = value;
				Invalidate();
			}
		}

		private ITreeModel _model;
		/// <summary>
		/// Setting a model reads all its items into new nodes, collapsed, and clears the selection.
		/// </summary>
		public ITreeModel Model
		{
			get { return _model; }
			set
			{
				// Unhooks the old model first so its events no longer reach this view.
				if (_model != null)
				{
					_model.NodesChanged -= _model_NodesChanged;
					_model.NodesInserted -= _model_NodesInserted;
					_model.NodesRemoved -= _model_NodesRemoved;
					_model.StructureChanged -= _model_StructureChanged;
				}
				_model = value;
				// A fresh root drops all old nodes and their expanded states; ReadChildren then
				// loads the whole new tree recursively.
				_root = new TreeNodeAdv(this, null);
				_selectedNode = null;
				if (_model != null)
				{
					_model.NodesChanged += _model_NodesChanged;
					_model.NodesInserted += _model_NodesInserted;
					_model.NodesRemoved += _model_NodesRemoved;
					_model.StructureChanged += _model_StructureChanged;
					ReadChildren(_root);
				}
				FullUpdate();
			}
		}

		public void BeginUpdate()
		{
			_updateCount++;
		}

		/// <summary>
		/// Calls must pair; an EndUpdate without a BeginUpdate leaves the count below zero, and
		/// FullUpdate then stops redrawing until the count returns to zero.
		/// </summary>
		public void EndUpdate()
		{
			_updateCount--;
			if (_updateCount == 0)
				FullUpdate();
		}

		/// <summary>
		/// Lays the rows out again and redraws, unless inside BeginUpdate / EndUpdate.
		/// </summary>
		public void FullUpdate()
		{
			// Cleared even inside an update so that the next read of Rows rebuilds the list.
			_rows = null;
			if (_updateCount == 0)
				Invalidate();
		}

		public void ExpandAll()
		{
			BeginUpdate();
			// The update bracket turns the whole recursive pass into one FullUpdate at the end.
			ExpandAll(_root);
			EndUpdate();
		}

		private void ExpandAll(TreeNodeAdv parent)
		{
			foreach (TreeNodeAdv node in parent.Nodes)
			{
				node.IsExpanded = true;
				ExpandAll(node);
			}
		}

		/// <summary>
		/// Returns the node whose Tag chain matches the path, or null. An empty path gives Root.
		/// </summary>
		public TreeNodeAdv FindNode(TreePath path)
		{
			TreeNodeAdv node = _root;
			foreach (object obj in path.FullPath)
			{
				// Tags are typed object, so == compares references; the first child holding the
				// very same item wins.
				node = node.Nodes.Find(x => x.Tag == obj);
				if (node == null)
					return null;
			}
			return node;
		}

		/// <summary>
		/// Pushes Tags rather than nodes, so the path is in the model's own items and can be passed
		/// back to it.
		/// </summary>
		private TreePath GetPath(TreeNodeAdv node)
		{
			Stack<object> stack = new Stack<object>();
			for (; node != _root; node = node.Parent)
				stack.Push(node.Tag);
			return new TreePath(stack.ToArray());
		}

		/// <summary>
		/// Clears first, then appends each child in model order; AddNode recurses, so the whole
		/// subtree below is read at once.
		/// </summary>
		private void ReadChildren(TreeNodeAdv parent)
		{
			parent.Nodes.Clear();
			foreach (object obj in _model.GetChildren(GetPath(parent)))
				AddNode(parent, parent.Nodes.Count, obj);
		}

		private void AddNode(TreeNodeAdv parent, int index, object tag)
		{
			TreeNodeAdv node = new TreeNodeAdv(this, tag);
			// Parent must be set before GetPath, which walks Parent links up to _root.
			node.Parent = parent;
			parent.Nodes.Insert(index, node);
			TreePath path = GetPath(node);
			node.IsLeaf = _model.IsLeaf(path);
			if (!node.IsLeaf)
				ReadChildren(node);
		}

		/// <summary>
		/// Only IsLeaf of the listed children is asked again; their existing child nodes are kept.
		/// </summary>
		private void _model_NodesChanged(object sender, TreeModelEventArgs e)
		{
			TreeNodeAdv parent = FindNode(e.Path);
			if (parent != null)
			{
				foreach (TreeNodeAdv node in parent.Nodes)
					if (Array.IndexOf(e.Children, node.Tag) >= 0)
						node.IsLeaf = _model.IsLeaf(GetPath(node));
				FullUpdate();
			}
		}

		private void _model_NodesInserted(object sender, TreeModelEventArgs e)
		{
			TreeNodeAdv parent = FindNode(e.Path);
			if (parent != null)
			{
				// Children[i] goes in at Indices[i], one after another, so each index counts the
				// items inserted before it in the same event. An event whose path matches no node
				// is ignored.
				for (int i = 0; i < e.Children.Length; i++)
					AddNode(parent, e.Indices[i], e.Children[i]);
				FullUpdate();
			}
		}

		private void _model_NodesRemoved(object sender, TreeModelEventArgs e)
		{
			TreeNodeAdv parent = FindNode(e.Path);
			if (parent != null)
			{
				// ToList takes a copy because removing from Nodes while enumerating it would break
				// the enumeration; clearing Parent makes the selection walk below end at null for
				// removed subtrees.
				foreach (TreeNodeAdv node in parent.Nodes.Where(x => Array.IndexOf(e.Children, x.Tag) >= 0).ToList())
				{
					parent.Nodes.Remove(node);
					node.Parent = null;
				}
				// A selected node that went with the removed ones no longer reaches Root.
				TreeNodeAdv top = _selectedNode;
				while (top != null && top != _root)
					top = top.Parent;
				if (top == null)
					_selectedNode = null;
				FullUpdate();
			}
		}

		private void _model_StructureChanged(object sender, TreePathEventArgs e)
		{
			// An empty path gives Root, so the whole tree is reloaded; new nodes are made, so
			// expanded states under that node are lost.
			TreeNodeAdv node = FindNode(e.Path);
			if (node != null)
			{
				ReadChildren(node);
				FullUpdate();
			}
		}

		private int TopMargin
		{
			get { return UseColumns ? HeaderHeight : 0; }
		}

		private List<TreeNodeAdv> Rows
		{
			get
			{
				// Built only after FullUpdate cleared it. Width sums the column widths only with
				// UseColumns, otherwise it is 0 and no horizontal scrolling is offered. With
				// columns and 10 rows the height is 20 + 10 * 18 = 200.
				if (_rows == null)
				{
					_rows = new List<TreeNodeAdv>();
					AddRows(_root);
					int width = 0;
					if (UseColumns)
						foreach (TreeColumn tc in Columns)
							width += tc.Width;
					Size size = new Size(width, TopMargin + _rows.Count * RowHeight);
					if (AutoScrollMinSize != size)
						AutoScrollMinSize = size;
				}
				return _rows;
			}
		}

		/// <summary>
		/// Pre-order: each node, then its rows only if it is expanded.
		/// </summary>
		private void AddRows(TreeNodeAdv parent)
		{
			foreach (TreeNodeAdv node in parent.Nodes)
			{
				_rows.Add(node);
				if (node.IsExpanded)
					AddRows(node);
			}
		}

		/// <summary>
		/// Each node control's part of a row at y. In a column the controls follow each other at
		/// their measured widths and the last one takes what is left of the column.
		/// </summary>
		private IEnumerable<KeyValuePair<NodeControl, Rectangle>> GetControlBounds(TreeNodeAdv node, int y)
		{
			// AutoScrollPosition.X is zero or negative, so scrolling right moves every column
			// left. For a level-1 node in a 100-pixel first column, controls start at 32; if the
			// first of two measures 40 it gets 32 to 72 and the last gets the remaining 28.
			int left = AutoScrollPosition.X;
			int count = UseColumns ? Columns.Count : 1;
			for (int c = 0; c < count; c++)
			{
				int right = UseColumns ? left + Columns[c].Width : ClientSize.Width;
				int x = left;
				if (c == 0)
					x += (node.Level + 1) * Indent;
				// With columns a control is drawn only in the column its Column index names; an
				// index past the last column is never placed.
				List<NodeControl> controls = NodeControls.Where(nc => !UseColumns || nc.Column == c).ToList();
				for (int i = 0; i < controls.Count; i++)
				{
					int width = (i == controls.Count - 1) ? right - x : controls[i].MeasureSize(node).Width;
					// Clamping keeps each part inside its column and never negative when the
					// indent alone is wider than the column.
					width = Math.Max(0, Math.Min(width, right - x));
					yield return new KeyValuePair<NodeControl, Rectangle>(controls[i], new Rectangle(x, y, width, RowHeight));
					x += width;
				}
				left = right;
			}
		}

		protected override void OnScroll(ScrollEventArgs se)
		{
			base.OnScroll(se);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			List<TreeNodeAdv> rows = Rows;
			// Starts at the first row the scroll offset reaches: scrolled 40 pixels, -(-40) / 18 =
			// 2, and that row's y is TopMargin + 36 - 40, four pixels into the margin. The loop
			// stops once a row starts below the client area.
			for (int i = Math.Max(0, -AutoScrollPosition.Y / RowHeight); i < rows.Count; i++)
			{
				int y = TopMargin + i * RowHeight + AutoScrollPosition.Y;
				if (y > ClientSize.Height)
					break;
				DrawRow(g, rows[i], y);
			}
			// The header is drawn after the rows so it covers any row scrolled up into the top
			// margin.
			if (UseColumns)
				DrawHeader(g);
			base.OnPaint(e);
		}

		private void DrawRow(Graphics g, TreeNodeAdv node, int y)
		{
			// x is the left edge of the plus/minus cell; the text part starts one Indent further
			// right.
			int x = AutoScrollPosition.X + node.Level * Indent;
			if (node == _selectedNode)
			{
				int right = (UseColumns && Columns.Count > 0) ? AutoScrollPosition.X + Columns[0].Width : ClientSize.Width;
				// Without FullRowSelect the highlight runs from the node's content to the end of
				// the first column, or to the client width without columns; alpha 64 lets the row
				// show through.
				Rectangle r = FullRowSelect ? new Rectangle(0, y, ClientSize.Width, RowHeight) : new Rectangle(x + Indent, y, right - x - Indent, RowHeight);
				using (Brush brush = new SolidBrush(Color.FromArgb(64, SystemColors.Highlight)))
					g.FillRectangle(brush, r);
			}
			if (node.CanExpand)
			{
				// An 8-by-8 box set 3 pixels in from the cell and 4 down from the row top; the
				// horizontal stroke is always drawn, and the vertical one only when collapsed,
				// turning the minus into a plus.
				Rectangle box = new Rectangle(x + (Indent - 9) / 2, y + (RowHeight - 9) / 2, 8, 8);
				g.DrawRectangle(SystemPens.ControlDark, box);
				g.DrawLine(SystemPens.ControlText, box.Left + 2, box.Top + 4, box.Right - 2, box.Top + 4);
				if (!node.IsExpanded)
					g.DrawLine(SystemPens.ControlText, box.Left + 4, box.Top + 2, box.Left + 4, box.Bottom - 2);
			}
			foreach (KeyValuePair<NodeControl, Rectangle> pair in GetControlBounds(node, y))
			{
				// Clipping keeps a control from painting outside its rectangle; it is reset before
				// the next control.
				g.SetClip(pair.Value);
				pair.Key.Draw(node, new DrawContext() { Bounds = pair.Value, Graphics = g });
				g.ResetClip();
			}
		}

		private void DrawHeader(Graphics g)
		{
			// The header stays at the top while scrolling down and moves only sideways with the
			// horizontal scroll.
			g.FillRectangle(SystemBrushes.Control, 0, 0, ClientSize.Width, HeaderHeight);
			g.DrawLine(SystemPens.ControlDark, 0, HeaderHeight - 1, ClientSize.Width, HeaderHeight - 1);
			int x = AutoScrollPosition.X;
			foreach (TreeColumn tc in Columns)
			{
				Rectangle r = new Rectangle(x, 0, tc.Width, HeaderHeight);
				TextRenderer.DrawText(g, tc.Header, Font, r, SystemColors.ControlText,
					TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
				g.DrawLine(SystemPens.ControlDark, r.Right - 1, 2, r.Right - 1, HeaderHeight - 3);
				x += tc.Width;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			List<TreeNodeAdv> rows = Rows;
			// AutoScrollPosition.Y is zero or negative, so below the header row is never negative.
			// With TopMargin 20, scrolled 36 pixels, a click at y 30 gives (30 - 20 + 36) / 18 =
			// 2.
			int row = (e.Y - TopMargin - AutoScrollPosition.Y) / RowHeight;
			if (e.Y < TopMargin || row >= rows.Count)
				return;
			TreeNodeAdv node = rows[row];
			int x = AutoScrollPosition.X + node.Level * Indent;
			// A click in the box cell only toggles expansion and does not select the row.
			if (node.CanExpand && e.X >= x && e.X < x + Indent)
			{
				node.IsExpanded = !node.IsExpanded;
				return;
			}
			SelectedNode = node;
			// Uses the same bounds as drawing; only the first control whose rectangle holds the
			// click gets MouseDown.
			foreach (KeyValuePair<NodeControl, Rectangle> pair in GetControlBounds(node, TopMargin + row * RowHeight + AutoScrollPosition.Y))
			{
				if (pair.Value.Contains(e.Location))
				{
					pair.Key.MouseDown(node);
					break;
				}
			}
		}
	}
}
