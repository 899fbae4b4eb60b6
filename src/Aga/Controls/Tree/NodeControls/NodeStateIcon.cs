/*
 * Node icon that falls back to built-in leaf, opened-folder and closed-folder images when the node
 * has no bound image. It chooses among them from the node's leaf and expansion state.
 */
using System.Drawing;
using System.Windows.Forms;
using CaldaRel.Tree;

namespace Aga.Controls.Tree.NodeControls
{
	public class NodeStateIcon : NodeIcon
	{
		Image _leaf;
		Image _opened;
		Image _closed;

        public NodeStateIcon()
		{
            _leaf = MakeTransparent(Resources.Leaf);
            _opened = MakeTransparent(Resources.Folder);
            _closed = MakeTransparent(Resources.FolderClosed);
		}

        public static Image MakeTransparent(Bitmap bitmap)
		{
            // The color of the top-left pixel becomes transparent throughout the image. The bitmap
            // passed in is changed and returned as is.
            bitmap.MakeTransparent(bitmap.GetPixel(0,0));
            return bitmap;
		}

        protected override Image GetIcon(TreeNodeAdv node)
		{
			Image img = base.GetIcon(node);
			if (img != null)
				return img;
			// A node that is not a leaf gets the opened folder only when it can expand and is
			// expanded; otherwise it gets the closed folder.
			if (node.IsLeaf)
				return _leaf;
			else if (node.CanExpand && node.IsExpanded)
				return _opened;
			else
				return _closed;
		}

	}
}
