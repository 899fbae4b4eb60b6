/*
 * Enumerates where a position can fall relative to a node: inside it, before it or after it.
 */
namespace Aga.Controls.Tree
{
	public enum NodePosition
	{
		Inside,
		Before,
		After
	}
}
