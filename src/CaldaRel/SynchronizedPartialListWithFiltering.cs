using System.Collections.Generic;
using System.Linq;

namespace CaldaRel
{
  /// <summary>
  /// Uses a new input to make a list that is a filtered view of another list with optional filtering
  /// This way you can have a view of a more complex model's submodel's parts
  /// </summary>
  public class SynchronizedPartialListWithFiltering<T, K> : ObservableBindingList<K> where K : T
  {
    ListSynchronizerWithFiltering<T, K> _sync;

    /// <summary>
    /// The initial contents are only the base items that are of type K, in base-list order; later
    /// changes arrive through the synchronizer.
    /// </summary>
    public SynchronizedPartialListWithFiltering(ObservableBindingList<T> BaseList, List<string> lstHiddenTypeNames)
      : base(BaseList.Where(x => x is K).Cast<K>().ToList())
    {
      // Keeps this list in step with BaseList; the hidden type names are passed on for filtering.
      _sync = new ListSynchronizerWithFiltering<T, K>(BaseList, this, lstHiddenTypeNames);
    }

    /// <summary>
    /// Use Bubble Sort to sort list.
    /// </summary>
    /// <param name="comparer">object used to compare items.</param>
    public void Sort(IComparer<K> comparer)
    {
      
      // Count passes always suffice for bubble sort, at O(n²) comparisons; equal items never swap,
      // so the order is stable.
      for (int nextPass = 0; nextPass < Count; nextPass++)
      {
        for (int i = 0; i < Count - 1; i++)
        {
          if (comparer.Compare(this[i], this[i + 1]) > 0)
          {
            // Each swap goes through the indexer, so every swap raises its own list-change
            // notification.
            K helper = this[i];
            this[i] = this[i + 1];
            this[i + 1] = helper;
          }
        }
      }
    }
  }
}
