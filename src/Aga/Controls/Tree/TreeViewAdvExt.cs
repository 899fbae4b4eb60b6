/*
 * Extension methods that set up a TreeViewAdv for file listings and fill it from a list of paths.
 * Init adds the node controls and columns; with bAdvanced it also adds a check box and status,
 * size, date and owner columns, whose positions match the NodeTextBox Column values.
 * UpdateFolderListing either builds a fresh TreeModel or merges new paths into the existing one,
 * creating a FileNode for each folder and file. It then classifies files against the project list
 * and their local copies, sets check states, and expands and selects nodes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using FSUtilsNS;

namespace Aga.Controls.Tree
{
	public static class TreeViewAdvExt
	{
		public static void Init(this TreeViewAdv tree, bool bAdvanced)
		{
			if (bAdvanced) 
			{
				tree.NodeControls.Add(new NodeCheckBox() { DataPropertyName = "CheckState", ThreeState = true, EditEnabled = true });
			}
			tree.NodeControls.Add(new NodeStateIcon2() { DataPropertyName = "Icon" });
			tree.NodeControls.Add(new NodeTextBox() { DataPropertyName = "Text" });

			if (bAdvanced)
			{
				tree.NodeControls.Add(new NodeTextBox() { DataPropertyName = "Status", Column = 1 });
				tree.NodeControls.Add(new NodeTextBox() { DataPropertyName = "Size", Column = 2 });
				tree.NodeControls.Add(new NodeTextBox() { DataPropertyName = "LastWriteTime", Column = 3 });
				tree.NodeControls.Add(new NodeTextBox() { DataPropertyName = "Owner", Column = 4 });
			}

			tree.Columns.Add(new TreeColumn() { Header = "Name", Width = 250 });
			if (bAdvanced)
			{
				tree.Columns.Add(new TreeColumn() { Header = "Status", Width = 80 });
				tree.Columns.Add(new TreeColumn() { Header = "Size", Width = 80 });
				tree.Columns.Add(new TreeColumn() { Header = "Last Modified", Width = 120 });
				tree.Columns.Add(new TreeColumn() { Header = "Owner", Width = 120 });
			}

			// adjust column widths to fit control
			int totalWidth = 0;
			foreach (TreeColumn tc in tree.Columns)
			{
				totalWidth += tc.Width;
			}
			foreach (TreeColumn tc in tree.Columns)
			{
				// Scales every width by the same factor. In advanced mode the widths sum to 650,
				// so a 1300-pixel client area doubles Name from 250 to 500. The cast truncates, so
				// the sum can fall a few pixels short.
				tc.Width = (int)(tc.Width * ((double)tree.ClientSize.Width / totalWidth));
			}

			tree.UseColumns = true;
			tree.FullRowSelect = true;
		}

		public static void UpdateFolderListing(
			this TreeViewAdv tree,
			bool bFullUpdate,
			List<string> fullFileList,
			bool bIsFileList,
			Func<string, string> makeRelative,
			FolderListingBase fs,
			string path2select,
			string syncWithFolder="",
			string baseRemotePath="",
			List<string> selectedFolders=null,
			List<string> importedFiles=null,
			List<string> thisProjectFileList = null)
		{
			TreeModel model = tree.Model as TreeModel;
			List<FileNode> nodesToExpand	 = null;
			bool refreshTreeModel = false;


			// A full update, or a tree without a TreeModel, starts from an empty model. Otherwise
			// nodesToExpand collects only the nodes added now, so that just those get expanded
			// later.
			if (model == null || bFullUpdate)
			{
				model = new TreeModel();
				refreshTreeModel = true;
			}
			else
			{
				nodesToExpand = new List<FileNode>();
			}

			// Maps a relative folder path to its node for this call only, so each folder is
			// searched for among its parent's children just once.
			Dictionary<string, FileNode> dictNode = new Dictionary<string, FileNode>();
			FileNode node2select = null;

			FileNode rootNode = null;
			if (model.Nodes.Count > 0)
			{
				rootNode = model.Nodes[0] as FileNode;
			}

			if (rootNode == null)
			{
				rootNode = new FileNode() { Text = @"\", filePath = "" };
				if (path2select == "")
				{
					node2select = rootNode;
				}

				if (selectedFolders != null && importedFiles != null)
				{
					// The root is checked when the root folder itself is selected, or when nothing
					// at all is selected or imported.
					bool isChecked = selectedFolders.Contains("");
					if (!isChecked)
					{
						isChecked = (selectedFolders.Count == 0 && importedFiles.Count == 0);
					}
					if (isChecked)
					{
						rootNode.SetCheckState(false, true);
					}
				}
				model.Nodes.Add(rootNode);
			}

			// Sorts by the number of backslashes, then by string comparison, so shallower paths
			// come first: x.txt sorts before dir\y.txt.
			fullFileList.Sort((p1, p2) =>
			{
				int l1 = p1.Count(x => x == '\\');
				int l2 = p2.Count(x => x == '\\');

				if (l1 != l2)
				{
					return l1 - l2;
				}
				else
				{
					return p1.CompareTo(p2);
				}
			});


			foreach (string pathFS in fullFileList)
			{
				List<string> items = new List<string>(makeRelative(pathFS).Split(new char[] { '\\' }));

				string pathLocal = null;
				if (syncWithFolder != null)
				{
					pathLocal = System.IO.Path.Combine(syncWithFolder, System.IO.Path.Combine(items.ToArray()));
				}

				FileNode parentNode = rootNode;
				FileNode itemNode = null;
				bool fileUpdated = false;
				for (int i = 0; i < items.Count; i++)
				{
					string pathKey = System.IO.Path.Combine(items.Take(i + 1).ToArray());
					bool lastItem = (i == items.Count - 1);
					// In a folder listing every segment, including the last one, becomes a folder
					// node.
					if (!bIsFileList)
						lastItem = false;
					// Folders are cached in dictNode. A file segment is instead always looked up
					// among its parent's children by its full path pathFS, which lets an
					// incremental update find a file node that already exists.
					if (lastItem || !dictNode.ContainsKey(pathKey))
					{
						string nodeFilePath;
						if (lastItem)
						{
							nodeFilePath = pathFS;
						}
						else
						{
							nodeFilePath = pathKey;
						}
						itemNode = (from FileNode x in parentNode.Nodes where x.filePath == nodeFilePath select x).FirstOrDefault();
						if (itemNode == null)
						{
							// fileUpdated marks that the final node was just created. The check
							// states below are only set on such new nodes, so existing nodes keep
							// theirs.
							if (i == (items.Count - 1))
							{
								fileUpdated = true;
							}
							itemNode = new FileNode() { Text = items[i], IsLeaf = lastItem };
							itemNode.filePath = nodeFilePath;
							if (path2select == itemNode.filePath)
							{
								node2select = itemNode;
							}
							parentNode.Nodes.Add(itemNode);

							if (!lastItem && selectedFolders != null)
							{
								if (selectedFolders.Contains(pathKey))
								{
									itemNode.SetCheckState(false, true);
								}
								else
								{
									itemNode.SetCheckState(false, null);
								}
							}

							if (nodesToExpand != null)
							{
								nodesToExpand.Add(itemNode);
							}
						}
						if (!lastItem)
						{
							dictNode[pathKey] = itemNode;
						}
					}

					if (!lastItem)
					{
						parentNode = dictNode[pathKey];
					}
				}

				if (itemNode != null && thisProjectFileList != null)
				{
					// Within the project list, a file not yet imported is new. An imported file is
					// updated if it is missing locally or if its local write time and size fail
					// HasSameAttributes against the remote ones; otherwise it is imported. Files
					// outside the project list are marked removed.
					if (thisProjectFileList.Contains(pathFS))
					{
						string pathRemote = System.IO.Path.Combine(baseRemotePath, pathFS);
						var attrs = fs.GetAttributes(pathRemote, "lastwritetime,size,owner");
						if (!importedFiles.Contains(pathFS))
						{
							itemNode.fileStatus = FileNode.FileStatus.statNew;
							if (fileUpdated)
							{
								itemNode.SetCheckState(false, null);
							}
						}
						else if (!System.IO.File.Exists(pathLocal))
						{
							itemNode.fileStatus = FileNode.FileStatus.statUpdated;
							if (fileUpdated)
							{
								itemNode.SetCheckState(false, true);
							}
						}
						else if (FSUtilsNS.LocalFolder.Instance.GetAttributes(pathLocal, "lastwritetime,size").HasSameAttributes(attrs))
						{
							itemNode.fileStatus = FileNode.FileStatus.statImported;
							if (fileUpdated)
							{
								itemNode.SetCheckState(false, false);
							}
						}
						else
						{
							itemNode.fileStatus = FileNode.FileStatus.statUpdated;
							if (fileUpdated)
							{
								itemNode.SetCheckState(false, true);
							}
						}
						itemNode.size = attrs.Size;
						itemNode.lastWriteTime = attrs.LastWriteTime;
						object owner = null;
						// A missing owner attribute leaves owner null, which is stored as an empty
						// string.
						attrs.TryGetValue("owner", out owner);
						itemNode.owner = owner != null ? owner.ToString() : "";
					}
					else
					{
						itemNode.fileStatus = FileNode.FileStatus.statRemoved;
						if (System.IO.File.Exists(pathLocal))
						{
							var attrs = FSUtilsNS.LocalFolder.Instance.GetAttributes(pathLocal, "lastwritetime,size");
							itemNode.size = attrs.Size;
							itemNode.lastWriteTime = attrs.LastWriteTime;
							if (fileUpdated)
							{
								itemNode.SetCheckState(false, true);
							}
						}
					}
				}
			}

			// Runs after the loop so it sees every node added in this call.
			rootNode.UpdateCheckStates();

			tree.FullRowSelect = true;

			if (refreshTreeModel)
			{
				tree.Model = model;
			}

			if (nodesToExpand == null)
			{
				tree.ExpandAll();
			}
			else
			{
				tree.BeginUpdate();
				foreach (FileNode newNode in nodesToExpand)
				{
					// Each new node is mapped to its view node through its model path; BeginUpdate
					// and EndUpdate wrap the loop as one batch.
					var node = tree.FindNode(model.GetPath(newNode));
					node.IsExpanded = true;
				}
				tree.EndUpdate();
			}

			// Selection is only set for a freshly built model. In a folder listing with no match
			// for path2select, the first node under the tree root is selected.
			if (refreshTreeModel)
			{
				if (node2select != null)
				{
					tree.SelectedNode = tree.FindNode(model.GetPath(node2select));
				}
				else
				{
					if (!bIsFileList)
					{
						tree.SelectedNode = tree.Root.Children[0];
					}
				}
			}
		}
	}
}
