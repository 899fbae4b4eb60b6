/*
 * Records a property's successive values, each with who set it. The first Add is ignored, and a
 * value equal to the last stored one is not added again. Values returns at most the 20 most
 * recent.
 */
using System.Collections.Generic;
using System.Linq;

namespace CaldaRel.Undo
{
  public class VdcPropertyValueHistoryList<T>
  {
    #region public.properties.and.methods
    public VdcPropertyValueHistoryList()
    { }
    
    public int Count()
    {
      return _valueHistory.Count();
    }
    
    /// <summary>
    /// Enumerable.Last throws InvalidOperationException when no value has been stored yet.
    /// </summary>
    public NorleniaPropertyValueHistoryPair<T> Last()
    {
      return _valueHistory.Last();
    }
    
    public void Add(string bywhom, T value)
    {
      nCounter++;
      if (nCounter == 1)
      {
        //Ensimmäisen valuehistoryn määrittäminen ei kuulu undohistoryyn, vaan se
        //johtuu polymorfisesta valuehistorysta alustuksen yhteydessä
        return;
      }
      // Equals compares by value, so setting the same value repeatedly produces a single entry.
      if (_valueHistory.Count == 0 || Equals(_valueHistory.Last().Value, value) == false)
      {
        _valueHistory.Add(new NorleniaPropertyValueHistoryPair<T>(bywhom, value));
      }
    }
    
    public List<NorleniaPropertyValueHistoryPair<T>> Values()
    {
      // With 25 entries, GetRange(5, 20) returns a new list of the last 20. With 20 or fewer, the
      // live list itself is returned.
      int max = 20;
      if (_valueHistory.Count > max)
      {
        return _valueHistory.GetRange(_valueHistory.Count - max, max);
      }
      return _valueHistory;
    }
    #endregion
    
    #region private.properties.and.methods
    private int nCounter;
    private List<NorleniaPropertyValueHistoryPair<T>> _valueHistory = new List<NorleniaPropertyValueHistoryPair<T>>();
    #endregion
  }
}
