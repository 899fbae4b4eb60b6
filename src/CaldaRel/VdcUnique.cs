/*
 * Declares an identity with a fixed Id and a settable VersionId, plus a sort-direction enum.
 */
namespace CaldaRel
{
    public interface IVdcUnique
    {
        string Id { get; }
        string VersionId { get; set; }
    }

    public enum SortOrder
    {
        ASC = 0,
        DESC = 1
    }
}
