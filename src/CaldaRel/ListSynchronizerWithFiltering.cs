/*
 * Mirrors a base list of T items into a filtered partial list of K items, and mirrors changes made
 * to the partial list back into the base list, using the lists' ListChanged and OnRemovingItem
 * events. A base item enters the partial list only if it is a K and not an INotSynchronizedItem,
 * its runtime type name is not hidden, and it has a DisplayName getter. While hidden type names
 * are set, only the first item per display name is taken. The counters _listenFirst and
 * _listenSecond keep each direction from reacting to changes made by the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using CaldaRel;

namespace CaldaRel
{
    /// <summary>
    /// K must derive from T, so every partial item can be added to the base list as it is.
    /// </summary>
    public class ListSynchronizerWithFiltering<T, K> where K : T
    {
        /// <summary>
        /// Runtime type names (Type.Name, without namespace) that are never copied into the partial
        /// list. A non-empty list also turns on the one-item-per-display-name rule in AddItem.
        /// </summary>
        private List<string> _lstHiddenTypeNames = new List<string>();
        /// <summary>
        /// Display names already present in the partial list. Names are recorded only while hidden
        /// type names are set, and are released when a partial item is removed.
        /// </summary>
        private List<string> _lstAddedGroupNames = new List<string>();

        public ListSynchronizerWithFiltering(ObservableBindingList<T> BaseList, ObservableBindingList<K> PartialList, List<string> lstHiddenTypeNames)
        {
            // The caller's list is kept by reference, so later changes to it affect filtering.
            _lstHiddenTypeNames = lstHiddenTypeNames;

            _baseList = BaseList;
            _baseList.ListChanged += SyncFromBaseList;
            _baseList.OnRemovingItem += SyncFromBaseListOnRemove;

            _partialList = PartialList;

            // The partial list's handlers are attached only after this first fill, so the fill is
            // not pushed back into the base list.
            Reset();
            _partialList.ListChanged += SyncFromPartialList;
            _partialList.OnRemovingItem += SyncFromPartialListOnRemove;
        }

        ~ListSynchronizerWithFiltering()
        {
            _baseList.ListChanged -= SyncFromBaseList;
            _baseList.OnRemovingItem -= SyncFromBaseListOnRemove;
        }

        private ObservableBindingList<T> _baseList;
        private ObservableBindingList<K> _partialList;
        /// <summary>
        /// _listenFirst is above zero while a partial-to-base sync runs, and _listenSecond while a
        /// base-to-partial sync runs. Each handler returns early while the other direction's
        /// counter is set, so a change does not echo back.
        /// </summary>
        private int _listenFirst, _listenSecond;

        /// <summary>
        /// Applies all filters in order and adds the item to the partial list only if every one
        /// passes. An item already in the partial list is skipped, which makes repeated calls
        /// harmless.
        /// </summary>
        private void AddItem(T t)
        {
            if (t is CaldaRel.INotSynchronizedItem)
                return;
            if (!(t is K))
                return;

            K k = (K)t;
            if (_partialList.Contains(k))
                return;
            string strName = t.GetType().Name;
            if (_lstHiddenTypeNames.Contains(strName))
                return;

            // The display name is read through the getter of a public property named DisplayName.
            // An item without one never enters the partial list.
            MethodInfo mi = k.GetType().GetMethod("get_DisplayName");
            if (mi == null)
                return;
            String strDisplayName = (String)mi.Invoke(k, null);
            // With hidden names set, a second item with a display name already taken is dropped.
            // For example, two items both named "Wall" give one partial entry.
            if (_lstAddedGroupNames.Contains(strDisplayName))
                return;
            if (_lstHiddenTypeNames.Count() > 0)
            {
                _lstAddedGroupNames.Add(strDisplayName);
            }
            _partialList.Add(k);

            return;
        }

        /// <summary>
        /// Rebuilds the partial list from scratch with its events off, then raises a single reset
        /// so bound views refresh once instead of once per item.
        /// </summary>
        private void Reset()
        {
            _partialList.RaiseListChangedEvents = false;
            _lstAddedGroupNames.Clear();
            _partialList.Clear();

            foreach (T t in _baseList)
            {
                AddItem(t);
            }
            _partialList.RaiseListChangedEvents = true;
            _partialList.ResetBindings();
        }

        private void SyncFromBaseList(object sender, ListChangedEventArgs e)
        {
            if (_listenFirst > 0)
                return;
            
            _listenSecond++;

            try
            {
                // Only reset and add are mirrored from here; removals arrive through
                // SyncFromBaseListOnRemove, and other change kinds are ignored.
                switch (e.ListChangedType)
                {
                    case ListChangedType.Reset:
                        Reset();
                        break;
                    case ListChangedType.ItemAdded:
                        {
                            // NewIndex is the new item's position in the base list.
                            T t = _baseList[e.NewIndex];
                            AddItem(t);
                        }
                        break;
                }
            }
            finally
            {
                _listenSecond--;
            }
        }

        private void SyncFromPartialList(object sender, ListChangedEventArgs e)
        {
            if (_listenSecond > 0)
                return;

            _listenFirst++;

            try
            {
                switch (e.ListChangedType)
                {
                    case ListChangedType.Reset:
                        {
                            // Base events stay off during the rebuild, and one reset is raised at
                            // the end.
                            _baseList.RaiseListChangedEvents = false;
                            // First drops synchronized K items the partial list no longer holds, then
                            // appends partial items the base list lacks. ToList copies each selection
                            // before the base list is changed. Items the partial list never held stay:
                            // hidden type names and, with those set, a display name that a kept or an
                            // earlier dropped item has. Names no longer shown are freed.
                            List<string> lstShownNames = _partialList.Select(x => (String)x.GetType().GetMethod("get_DisplayName")?.Invoke(x, null)).ToList();
                            _lstAddedGroupNames.RemoveAll(x => !lstShownNames.Contains(x));
                            HashSet<string> setNames = new HashSet<string>(lstShownNames);
                            _baseList.Where(x => x is K && !(x is CaldaRel.INotSynchronizedItem) && !_lstHiddenTypeNames.Contains(x.GetType().Name)).Where(x => !_partialList.Contains((K)x)).Where(x => _lstHiddenTypeNames.Count() == 0 || setNames.Add((String)x.GetType().GetMethod("get_DisplayName")?.Invoke(x, null))).ToList().ForEach(x => _baseList.Remove(x));
                            _partialList.Where(x => !_baseList.Contains(x) && !(x is CaldaRel.INotSynchronizedItem)).ToList().ForEach(x => _baseList.Add(x));
                            _baseList.RaiseListChangedEvents = true;
                            _baseList.ResetBindings();
                        }
                        break;

                    case ListChangedType.ItemAdded:
                        {
                            // A null item or an INotSynchronizedItem added to the partial list
                            // stays only in the partial list.
                            T t = _partialList[e.NewIndex];
                            if (t is CaldaRel.INotSynchronizedItem)
                                break;
                            if (t == null)
                                break;

                            _baseList.Add(t);
                        }
                        break;
                }
            }
            finally
            {
                _listenFirst--;
            }
        }

        private void SyncFromBaseListOnRemove(object sender, ObservableBindingList<T>.RemoveItemEventArgs<T> e)
        {
            if (_listenFirst > 0)
                return;
            // Only K items can be in the partial list, so other removals need no mirroring.
            if (!(e.RemovedItem is K))
                return;

            _listenSecond++;

            try
            {
                // Remove is called on the partial list; in that list, SyncFromPartialListOnRemove
                // returns early because _listenSecond is set.
                if (!(e.RemovedItem is CaldaRel.INotSynchronizedItem))
                    _partialList.Remove((K)e.RemovedItem);
            }
            finally
            {
                _listenSecond--;
            }
        }

        private void SyncFromPartialListOnRemove(object sender, ObservableBindingList<K>.RemoveItemEventArgs<K> e)
        {
            // The display name is released before the guard check, so it is freed even when the
            // removal came from the base list. This lets a later item with the same name enter. An
            // item without a DisplayName getter yields null here.
            _lstAddedGroupNames.Remove((String)e.RemovedItem.GetType().GetMethod("get_DisplayName")?.Invoke(e.RemovedItem, null));
            if (_listenSecond > 0)
                return;

            _listenFirst++;

            try
            {
                if (!(e.RemovedItem is CaldaRel.INotSynchronizedItem))
                    _baseList.Remove(e.RemovedItem);
            }
            finally
            {
                _listenFirst--;
            }
        }
    }
}
