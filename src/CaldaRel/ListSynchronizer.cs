/*
 * Keeps a sublist in step with a base list in both directions. Items of type K that are added to,
 * removed from or reset in either list are mirrored into the other, while the base list may also
 * hold other T items that the sublist never receives. Four handlers, hooked up in the constructor,
 * carry the changes, and two counters act as guards so that a change one handler makes in the
 * other list is not sent back. Items that implement INotSynchronizedItem are never copied. Items
 * flagged NotInPartialList, of an excluded exact type, or repeating a unique property value stay
 * out of the sublist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace CaldaRel
{
    /// <summary>
    /// K must derive from T, so every sublist item can go into the base list without conversion;
    /// base items are cast to K only after an is-check.
    /// </summary>
    public class ListSynchronizer<T, K> where K : T
    {
        ObservableBindingList<T> _baseList = null;
        ObservableBindingList<K> _partialList = null;

        /// <summary>
        /// Compared by exact runtime type, so a subclass of an excluded type is still copied.
        /// </summary>
        List<Type> _excludeTypes = null;
        /// <summary>
        /// Name of a property on K whose value must not repeat in the sublist; an empty string
        /// turns the check off.
        /// </summary>
        string _uniquePropertyName = "";

        /// <summary>
        /// Above zero while a sublist handler is writing to the base list; the base list handlers
        /// return early then.
        /// </summary>
        int _listenFirst = 0; // count how often event entered
        /// <summary>
        /// Above zero while a base list handler is writing to the sublist; the sublist handlers
        /// return early then.
        /// </summary>
        int _listenSecond = 0; // count how often event entered

        /// <summary>
        /// No initial sync is done here, so the two lists stay as passed in until the first change
        /// event arrives.
        /// </summary>
        public ListSynchronizer(ObservableBindingList<T> BaseList, ObservableBindingList<K> PartialList, List<Type> excludeTypes = null, string uniquePropertyName = "")
        {
            _excludeTypes = excludeTypes;
            _uniquePropertyName = uniquePropertyName;

            _baseList = BaseList;
            _baseList.ListChanged += SyncFromBaseList;
            _baseList.OnRemovingItem += SyncFromBaseListOnRemove;
            _partialList = PartialList;

            _partialList.ListChanged += SyncFromPartialList;
            _partialList.OnRemovingItem += SyncFromPartialListOnRemove;
        }

        /// <summary>
        /// Only ItemChanged, ItemAdded and Reset are handled here. Deletions are left to
        /// SyncFromBaseListOnRemove, which runs before the item leaves the base list.
        /// </summary>
        private void SyncFromBaseList(object sender, ListChangedEventArgs e)
        {
            // data was changed by us, don't resend event
            if (_listenFirst > 0)
                return;

            // Raised before any write to the sublist, so the sublist's ListChanged and
            // OnRemovingItem handlers see it and return instead of writing back into the base
            // list.
            _listenSecond++;

            try
            {
                switch (e.ListChangedType)
                {
                    case ListChangedType.ItemChanged:
                        {
                            T pobject = _baseList[e.NewIndex];
                            // An item newly flagged NotInPartialList leaves the sublist, but only
                            // when the first sublist entry's runtime type is exactly Topic and K
                            // is Topic. Any other K, or a Topic subclass in the first slot, leaves
                            // the sublist unchanged.
                            if (pobject is IObjectState && ((IObjectState)pobject).ObjectState.HasFlag(VdcBaseObject.ObjectStates.NotInPartialList))
                            {
                                if (_partialList.Count > 0)
                                {
                                    K p = _partialList[0];
                                    Type gentype = p.GetType();
                                    {
                                        if (gentype == typeof(CaldaRel.Topics.Topic))
                                        {
                                            if (gentype == typeof(K))
                                            {
                                                if (pobject is K && _partialList.Contains((K)pobject))
                                                    _partialList.Remove((K)pobject);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case ListChangedType.ItemAdded:
                        {
                            // An added item reaches the sublist only if it passes every filter in
                            // turn: not flagged NotInPartialList, not an INotSynchronizedItem, of
                            // type K, not of an excluded type, and not a duplicate of the unique
                            // property.
                            T pobject = _baseList[e.NewIndex];
                            if (pobject is IObjectState)
                            {
                                IObjectState pnobject = pobject as IObjectState;
                                if (pnobject != null)
                                {
                                    if (pnobject.ObjectState.HasFlag(VdcBaseObject.ObjectStates.NotInPartialList))
                                        break;
                                }
                            }

                            if (!(pobject is INotSynchronizedItem))
                                if (pobject is K)
                                {
                                    bool bAdd = true;
                                    if (_excludeTypes != null)
                                    {
                                        foreach (Type extype in _excludeTypes)
                                        {
                                            if (pobject.GetType() == extype)
                                            {
                                                bAdd = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (bAdd)
                                    {
                                        bool bUnique = true;
                                        if (_uniquePropertyName != "")
                                        {
                                            // The duplicate check compares the named property by
                                            // Equals; a null value equals only another null.
                                            var prop = TypeDescriptor.GetProperties(typeof(K))[_uniquePropertyName];
                                            // With an empty sublist this loop does not run and the
                                            // item is added. Example: with unique property Name
                                            // and a sublist holding an item named "A", a new base
                                            // item named "A" is skipped, while one named "B" is
                                            // added.
                                            foreach (K check in _partialList)
                                            {
                                                object val1 = prop.GetValue(pobject);
                                                object val2 = prop.GetValue(check);
                                                if (Equals(val1, val2))
                                                {
                                                    bUnique = false;
                                                    break;
                                                }
                                            }
                                        }
                                        if (bUnique)
                                        {
                                            _partialList.Add((K)pobject);
                                        }
                                    }
                                }
                            break;
                        }
                    case ListChangedType.Reset:
                        {
                            // Switched off so the removals and additions below raise no per-item
                            // ListChanged events; the single ResetBindings call at the end reports
                            // the whole result. Removals still raise OnRemovingItem, which
                            // SyncFromPartialListOnRemove ignores because _listenSecond is above
                            // zero.
                            _partialList.RaiseListChangedEvents = false;

                            // Removals are collected first and done after the loop, because
                            // removing from the sublist while enumerating it would make the
                            // enumerator throw.
                            List<T> listtoremove = new List<T>();

                            foreach (K objpartial in _partialList)
                            {
                                if (!(objpartial is INotSynchronizedItem))
                                {
                                    if (!_baseList.Contains(objpartial))
                                    {
                                        listtoremove.Add(objpartial);
                                    }
                                }
                            }
                            foreach (T objremove in listtoremove)
                            {
                                _partialList.Remove((K)objremove);
                            }
                            listtoremove.Clear();

                            PropertyDescriptor prop = null;
                            if (_uniquePropertyName != "")
                            {
                                prop = TypeDescriptor.GetProperties(typeof(K))[_uniquePropertyName];
                            }
                            // The second pass adds base items missing from the sublist, with the
                            // same filters as ItemAdded. Items already present are skipped by
                            // Contains before the uniqueness check, so an existing entry never
                            // counts as its own duplicate.
                            foreach (T obj in _baseList)
                            {
                                if (obj is K && !(obj is INotSynchronizedItem) && !_partialList.Contains((K)obj))
                                {
                                    if (obj is IObjectState)
                                    {
                                        if(((IObjectState)obj).ObjectState.HasFlag(VdcBaseObject.ObjectStates.NotInPartialList))
                                            continue;
                                    }

                                    bool bAdd = true;
                                    if (_excludeTypes != null)
                                    {
                                        foreach (Type extype in _excludeTypes)
                                        {
                                            if (obj.GetType() == extype)
                                            {
                                                bAdd = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (bAdd)
                                    {
                                        bool bUnique = true;
                                        if (_uniquePropertyName != "")
                                        {
                                            foreach (K check in _partialList)
                                            {
                                                object val1 = prop.GetValue(obj);
                                                object val2 = prop.GetValue(check);
                                                if (Equals(val1, val2))
                                                {
                                                    bUnique = false;
                                                    break;
                                                }
                                            }
                                        }
                                        if (bUnique)
                                        {
                                            _partialList.Add((K)obj);
                                        }
                                    }
                                }
                            }
                            _partialList.RaiseListChangedEvents = true;
                            // Raised while _listenSecond is still above zero, so the sublist's own
                            // Reset handler returns instead of rebuilding the base list.
                            _partialList.ResetBindings();

                            break;
                        }
                }
            }
            finally
            {
                // Drop the guard again, also when an exception leaves the handler.
                _listenSecond--;
            }
        }

        /// <summary>
        /// Mirrors sublist changes into the base list, the reverse of SyncFromBaseList, with the
        /// counters swapped: _listenSecond blocks this handler, and _listenFirst is raised while it
        /// writes.
        /// </summary>
        private void SyncFromPartialList(object sender, ListChangedEventArgs e)
        {
            // data was changed by us, don't resend event
            if (_listenSecond > 0)
                return;

            _listenFirst++;

            try
            {
                switch (e.ListChangedType)
                {
                    case ListChangedType.ItemChanged:
                        {
                            T pobject = _partialList[e.NewIndex];
                            if (pobject is IObjectState && ((IObjectState)pobject).ObjectState.HasFlag(VdcBaseObject.ObjectStates.Deleted))
                            {
                                if (_baseList.Contains(pobject))
                                    break;
                            }
                            break;
                        }
                    case ListChangedType.ItemAdded:
                        {
                            // Adding to the base list triggers SyncFromBaseList, which returns
                            // because _listenFirst is raised, so the item is not added back to the
                            // sublist. Null entries are not copied.
                            T pobject = _partialList[e.NewIndex];
                            if (pobject is IObjectState && ((IObjectState)pobject).ObjectState.HasFlag(VdcBaseObject.ObjectStates.NotInPartialList))
                                break;
                            if (!(pobject is INotSynchronizedItem))
                                if(pobject != null)                            
                                    _baseList.Add(pobject);
                            break;
                        }
                    case ListChangedType.Reset:
                        {
                            // Rebuilds the base list from the sublist. K items missing from the
                            // sublist are removed from the base list, then sublist items missing
                            // from the base list are added. Items that are not K or are
                            // INotSynchronizedItem are left alone.
                            _baseList.RaiseListChangedEvents = false;

                            List<T> listtoremove = new List<T>();
                            PropertyDescriptor prop = _uniquePropertyName != "" ? TypeDescriptor.GetProperties(typeof(K))[_uniquePropertyName] : null;

                            foreach (T obj in _baseList)
                            {
                                if (obj is K && !(obj is INotSynchronizedItem) && !_partialList.Contains((K)obj))
                                {
                                    if (obj is IObjectState && ((IObjectState)obj).ObjectState.HasFlag(VdcBaseObject.ObjectStates.NotInPartialList))
                                        continue;
                                    // So do items never copied to it: an excluded type, or a repeat of
                                    // a unique value that the sublist or an earlier removed item holds.
                                    if (_excludeTypes != null && _excludeTypes.Contains(obj.GetType()))
                                        continue;
                                    // Example: the base list holds X1 and X2, both with Name "A",
                                    // and the sublist holds no "A". X1 finds no match and is
                                    // queued for removal; X2 then matches X1 in listtoremove and
                                    // is kept, as forward sync would only have copied one of them.
                                    if (prop != null && _partialList.Cast<T>().Concat(listtoremove).Any(x => Equals(prop.GetValue(x), prop.GetValue(obj))))
                                        continue;
                                    listtoremove.Add(obj);
                                }
                            }
                            foreach (T obj in listtoremove)
                            {
                                _baseList.Remove(obj);
                            }
                            listtoremove.Clear();

                            // Missing sublist items are appended to the end of the base list in
                            // sublist order; INotSynchronizedItem entries are left out.
                            foreach (K objpartial in _partialList)
                            {
                                if (!(objpartial is INotSynchronizedItem) && !_baseList.Contains(objpartial))
                                {
                                    _baseList.Add(objpartial);
                                }
                            }
                            _baseList.RaiseListChangedEvents = true;
                            _baseList.ResetBindings();
                            break;
                        }
                }
            }
            finally
            {
                _listenFirst--;
            }
        }
        /// <summary>
        /// Runs before the item leaves the base list, since ObservableBindingList raises
        /// OnRemovingItem first. Removing an item that is not in the sublist leaves the sublist
        /// unchanged.
        /// </summary>
        private void SyncFromBaseListOnRemove(object sender, ObservableBindingList<T>.RemoveItemEventArgs<T> e)
        {
            // data was changed by us, don't resend event
            if (_listenFirst > 0)
                return;

            // Checked before the guard is raised, because only K items can be in the sublist.
            if (!(e.RemovedItem is K))
                return;

            _listenSecond++;
            try
            {
                if (!(e.RemovedItem is INotSynchronizedItem))
                {
                    _partialList.Remove((K)e.RemovedItem);
                }
            }
            finally
            {
                _listenSecond--;
            }

        }

        /// <summary>
        /// When an item flagged NotInPartialList is removed from the sublist, the removal is not
        /// passed on and the item stays in the base list. Any other removal deletes the item from
        /// the base list too.
        /// </summary>
        private void SyncFromPartialListOnRemove(object sender, ObservableBindingList<K>.RemoveItemEventArgs<K> e)
        {
            // data was changed by us, don't resend event
            if (_listenSecond > 0)
                return;

            if (e.RemovedItem is IObjectState && ((IObjectState)e.RemovedItem).ObjectState.HasFlag(VdcBaseObject.ObjectStates.NotInPartialList))
                return;


            _listenFirst++;
            try
            {
                if (!(e.RemovedItem is INotSynchronizedItem))
                {
                    _baseList.Remove(e.RemovedItem);
                }
            }
            finally
            {
                _listenFirst--;
            }
        }
    }
}
