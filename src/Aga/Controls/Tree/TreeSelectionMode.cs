/*
 * Enumerates the tree selection modes Single, Multi and MultiSameParent.
 */
using System;

namespace Aga.Controls.Tree
{
	public enum TreeSelectionMode
	{
		Single,
		Multi,
		MultiSameParent,
	}
}
