/*
 * Extends BindingList with an event raised before an item is removed, a global off switch for list
 * change events, a simple in-place sort, a cloning copy, and a ListUpdated event whose calls go
 * through a DeferredUpdater. Removal subscribers such as ListSynchronizer see the item while it is
 * still in the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CaldaRel
{
    [Serializable]
    public class ObservableBindingList<T> : BindingList<T>, ICloneable
    {
        #region Eventhandling
        public class RemoveItemEventArgs<TT> : EventArgs
        {
            private TT _removedItem;
            public TT RemovedItem
            {
                get { return _removedItem; }
            }

            public RemoveItemEventArgs(TT RemovedItem)
            {
                this._removedItem = RemovedItem;
            }
        }

        public delegate void RemoveItemEventHandler(Object sender, RemoveItemEventArgs<T> e);
        RemoveItemEventHandler _OnRemovingItem;
        public event RemoveItemEventHandler OnRemovingItem
        {
            add { _OnRemovingItem += value; }
            remove { _OnRemovingItem -= value; }
        }
        #endregion

        public ObservableBindingList(IList<T> list)
            : base(list)
        { }

        public ObservableBindingList()
            : base()
        { }

        /// <summary>
        /// Subscribers see the item while it is still in the list. The item is looked up again
        /// afterwards because a handler may have removed entries itself.
        /// </summary>
        protected override void RemoveItem(int Index)
        {
            T item = base[Index];
            if (_OnRemovingItem != null)
                _OnRemovingItem(this, new RemoveItemEventArgs<T>(item));

            // Example: index 2 holds X and a handler removes index 0, so X moves to index 1.
            // base[2] no longer equals X, and IndexOf finds it at 1. If the handler removed X
            // itself, IndexOf gives -1 and nothing more is removed.
            if (Index >= this.Count || !Equals(base[Index], item))
                Index = this.IndexOf(item);
            if (Index >= 0)
            {
                base.RemoveItem(Index);
            }
        }
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            FileLogger.TraceLine("eventing", "OnListChanged, type:", e.ListChangedType);

            // Events pass only when this list allows them and the global InvokeListChangedEvents
            // switch is on; the trace line is written in every case.
            if (this.RaiseListChangedEvents && NotifyObjectGlobalEventSettings.InvokeListChangedEvents)
            {
                base.OnListChanged(e);
            }
        }

        public void RaiseOnListChanged(ListChangedEventArgs e)
        {
            this.OnListChanged(e);
        }

        new public void Add(T newobject)
        {
            base.Add(newobject);
        }
        /// <summary>
        /// Bubble sort with Count full passes, each comparing neighbours and swapping when the left
        /// one compares greater, so equal items keep their order. Each swap writes through the
        /// indexer, which in BindingList raises one ItemChanged event per write.
        /// </summary>
        public void Sort(IComparer<T> comparer)
        {
            for (int i = 0; i < this.Count; i++)
            {
                for (int j = 0; j < this.Count - 1; j++)
                {
                    if (comparer.Compare(base[j], base[j + 1]) > 0)
                    {
                        T val = base[j];
                        base[j] = base[j + 1];
                        base[j + 1] = val;
                    }
                }
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Items that implement ICloneable are cloned; all others are shared with this list. The
        /// copy gets no event subscribers.
        /// </summary>
        public object Clone()
        {
            ObservableBindingList<T> newlist = new ObservableBindingList<T>();
            foreach (T item in this)
            {
                if (item is ICloneable)
                    newlist.Add((T)(item as ICloneable).Clone());
                else
                    newlist.Add(item);
            }
            return newlist;
        }


        #endregion

        ListChangedEventHandler _listUpdated = null;
        public event ListChangedEventHandler ListUpdated
        {
            add
            {
                _listUpdated += value;

                // Removing before adding attaches the forwarding handler only once, however many
                // ListUpdated subscribers there are.
                this.ListChanged -= ObservableBindingList_ListChanged;
                this.ListChanged += ObservableBindingList_ListChanged;
                if (this.updater == null)
                {
                    updater = new DeferredUpdater(invListUpdated, 300);
                }
            }
            remove
            {
                _listUpdated -= value;
                // When the last ListUpdated subscriber leaves, the forwarding handler is detached
                // and the updater is cancelled and dropped.
                if (_listUpdated == null || _listUpdated.GetInvocationList().Length == 0)
                {
                    ListChanged -= ObservableBindingList_ListChanged;
                    if (updater != null)
                        updater.Cancel(false);
                    updater = null;
                    return;
                }

                if (this.updater == null)
                {
                    updater = new DeferredUpdater(invListUpdated, 300);
                }
            }
        }

        DeferredUpdater updater;
        private void invListUpdated()
        {
            // Subscribers get a Reset with index 0 rather than the individual change.
            _listUpdated(this, new ListChangedEventArgs(ListChangedType.Reset, 0));
        }

        /// <summary>
        /// Only structural changes such as adds, removes and resets are passed to the updater;
        /// changes inside items are not.
        /// </summary>
        private void ObservableBindingList_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType != ListChangedType.ItemChanged)
                updater.DeferUpdate();
        }

        /// <summary>
        /// Hides BindingList.ListChanged. Subscribers are kept in _ListChanged as well as in the
        /// base event, which still does the raising.
        /// </summary>
        public new event ListChangedEventHandler ListChanged
        {
            add
            {
                _ListChanged += value;
                base.ListChanged += value;
            }
            remove
            {
                _ListChanged -= value;
                base.ListChanged -= value;
            }
        }
        [NonSerialized]
        [XmlIgnore]
        ListChangedEventHandler _ListChanged;

    }
}
