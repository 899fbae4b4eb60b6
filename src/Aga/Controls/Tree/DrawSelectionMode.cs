/*
 * Enumerates the selection drawing modes a tree node can use.
 */
namespace Aga.Controls.Tree
{
	public enum DrawSelectionMode
	{
		None,
		Active,
		Inactive,
		FullRowSelect,
	}
}
