namespace Aga.Controls.Tree.NodeControls
{
	/// <summary>
	/// Shows the bound value as NodeTextBox does. NodeControlCollectionEditor offers it; no caller
	/// edits through a drop-down list.
	/// </summary>
	public class NodeComboBox : NodeTextBox
	{
	}
}
