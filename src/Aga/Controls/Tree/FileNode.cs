/*
 * A tree node for one file or folder of a listing, with a status, a size, a last-write time and an
 * owner. Size, LastWriteTime, Owner and Status return an empty string for nodes that are not
 * leaves, so folder rows leave those columns blank. The status also picks a font through
 * StatusFont and a colour through StatusColor. NodeStateIcon2 replaces the default icon of removed
 * or updated leaf files with its own images.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;

namespace Aga.Controls.Tree
{
	public class FileNode : Node
	{
		public string filePath {
			get;
			set;
		}

		/// <summary>
		/// statNew is the enum's zero value, so a node whose status is never assigned counts as
		/// new.
		/// </summary>
		public enum FileStatus
		{
			statNew,
			statUpdated,
			statRemoved,
			statImported
		};

		public FileStatus fileStatus {
			get;
			set;
		}

		public long size;
		[DllImport("shlwapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern long StrFormatKBSize(long qdw, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder pszBuf, int cchBuf);

		public string Size {
			get
			{
				if (!IsLeaf)
				{
					return "";
				}
				StringBuilder strSize = new StringBuilder(32);
				try
				{
					// The builder's capacity of 32 is passed as the buffer length in characters.
					StrFormatKBSize(this.size, strSize, strSize.Capacity);
				}
				catch (DllNotFoundException)
				{
					// No shlwapi.dll outside Windows: the size in whole kilobytes, rounded up.
					strSize.Append(((this.size + 1023) / 1024).ToString("N0") + " KB");
				}
				return strSize.ToString();
			}
		}

		public DateTime lastWriteTime;
		public string LastWriteTime {
			get {
				if (!IsLeaf)
				{
					return "";
				}
				return this.lastWriteTime.ToString();
			}
		}

		public string owner;
		public string Owner {
			get {
				if (!IsLeaf)
				{
					return "";
				}
				return this.owner;
			}
		}

		public bool WasUpdated()
		{
			if (this.fileStatus == FileStatus.statUpdated)
			{
				return true;
			}
			return false;
		}

		public bool WasRemoved()
		{
			if (this.fileStatus == FileStatus.statRemoved)
			{
				return true;
			}
			return false;
		}

		public string Status {
			get {
				if (!IsLeaf)
				{
					return "";
				}
				// Drops the first four characters of the enum name, so statUpdated shows as
				// Updated.
				return this.fileStatus.ToString().Substring(4);
			}
		}

		/// <summary>
		/// Shared by all nodes and created on first use by StatusFont.
		/// </summary>
		static Font boldFont;
		public Font StatusFont {
			get
			{
				if (this.fileStatus == FileNode.FileStatus.statNew)
				{
					return null;
				}
				else
				{
					if (boldFont == null)
					{
						boldFont = new Font(Control.DefaultFont, FontStyle.Bold);
					}
					return boldFont;
				}
			}
		}

		public Color StatusActiveColor {
			get
			{
				if (this.WasRemoved())
				{
					return Color.Red;
				}
				if (this.WasUpdated())
				{
					return Color.Green;
				}
				return Color.Black;
			}
		}

		public Color StatusColor {
			get
			{
				return this.StatusActiveColor;
			}
		}
	}

	[System.ComponentModel.DesignerCategory("")]
	public class NodeStateIcon2 : NodeStateIcon
	{
		private Image _leafUpdated;
		private Image _leafDeleted;

		public NodeStateIcon2()
		{
			_leafUpdated = MakeTransparent(CaldaRel.Tree.Resources.LeafUpdated);
			_leafDeleted = MakeTransparent(CaldaRel.Tree.Resources.LeafDeleted);
		}

		/// <summary>
		/// Only leaf FileNodes marked removed or updated get the custom images; every other node
		/// falls back to the base icon.
		/// </summary>
		protected override Image GetIcon(TreeNodeAdv node)
		{
			FileNode nodeFS = node.Tag as FileNode;

			if (nodeFS != null)
			{
				if (nodeFS.IsLeaf)
				{
					if (nodeFS.WasRemoved())
					{
						return _leafDeleted;
					}
					else if (nodeFS.WasUpdated())
					{
						return _leafUpdated;
					}
				}
			}
			return base.GetIcon(node);
		}

	}
}
