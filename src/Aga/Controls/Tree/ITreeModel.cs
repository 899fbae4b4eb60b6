/*
 * Declares the data source a tree reads from: children and leaf status looked up by path, plus
 * events that report changed, inserted and removed nodes and structure changes.
 */
using System;
using System.Collections;

namespace Aga.Controls.Tree
{
	public interface ITreeModel
	{
		IEnumerable GetChildren(TreePath treePath);
		bool IsLeaf(TreePath treePath);

		event EventHandler<TreeModelEventArgs> NodesChanged;
		event EventHandler<TreeModelEventArgs> NodesInserted;
		event EventHandler<TreeModelEventArgs> NodesRemoved;
		event EventHandler<TreePathEventArgs> StructureChanged;
	}
}
