/*
 * Extends ObservableCollection so that a property change on any contained item is reported as a
 * Reset collection change. Item PropertyChanged handlers are attached and detached from the
 * collection's own CollectionChanged event. Binding targets that only listen to the list therefore
 * refresh when any element changes.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;


namespace CaldaRel
{
  /// <summary>
  /// Such a collection allows binding to all properties within the collection, not just the list itself
  /// Based on: http://codereview.stackexchange.com/questions/13177/truly-observable-collection
  /// </summary>
  public class ObservableBindingCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
  {
    public ObservableBindingCollection()
    {
      CollectionChanged += ObservableBindingCollection_CollectionChanged;
    }

    private void ObservableBindingCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Attaches to items added by Add, Insert or Set; items given as OldItems are detached below.
      if (e.NewItems != null)
      {
        foreach (var item in e.NewItems)
        {
          (item as INotifyPropertyChanged).PropertyChanged += item_PropertyChanged;
        }
      }

      if (e.OldItems != null)
      {
        foreach (var item in e.OldItems)
        {
          (item as INotifyPropertyChanged).PropertyChanged -= item_PropertyChanged;
        }
      }
    }

    private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Reset events carry no NewItems or OldItems, so raising one here leaves the subscription
      // handling above untouched.
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public void RaiseCollectionChanged()
    {
      // Lets callers force the same full refresh without an item changing.
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
  }
}
