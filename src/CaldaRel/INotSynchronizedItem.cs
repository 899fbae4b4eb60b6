namespace CaldaRel
{
    /// <summary>
    /// Marks an item that ListSynchronizer and ListSynchronizerWithFiltering never copy between
    /// the full list and its partial list.
    /// </summary>
    public interface INotSynchronizedItem
    {
    }
}
