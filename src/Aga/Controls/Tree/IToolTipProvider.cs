/*
 * Declares a contract that returns tool tip text for a given tree node.
 */
namespace Aga.Controls.Tree
{
	public interface IToolTipProvider
	{
		string GetToolTip(TreeNodeAdv node);
	}
}
