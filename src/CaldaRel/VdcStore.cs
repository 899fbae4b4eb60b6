/*
 * Binding list of project objects that always contains a VdcImportedNode. The constructor and
 * every clear add a new one. Add and ItemAdded notifications call AddedToStore on the object.
 * Change notifications that are passed on also mark the project's store as dirty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CaldaRel
{
  public class VdcStore : ObservableBindingList<IVdcObject>
  {
    #region public.properties.and.methods
    public VdcStore()
    {
      Init();
    }

    public VdcImportedNode ImportedNode
    {
      get { return _importedNode; }
    }

    public new void Add(IVdcObject obj)
    {
      base.Add(obj);
      obj.AddedToStore();
    }

    /// <summary>
    /// Turns events off for the add and then restores the previous setting. Unlike Add, it does not
    /// call AddedToStore itself.
    /// </summary>
    public void AddSilent(IVdcObject obj)
    {
      bool raiseEvents = RaiseListChangedEvents;
      RaiseListChangedEvents = false;
      base.Add(obj);
      RaiseListChangedEvents = raiseEvents;
    }

    public void RaiseOnStoreChanged(ListChangedEventArgs e)
    {
      if (RaiseListChangedEvents)
        OnListChanged(e);
    }

    /// <summary>
    /// Only objects whose exact type matches are considered, so subclasses are skipped. The result
    /// is null when nothing matches, and an empty list when every match is excluded. An object is
    /// excluded if its state shares a flag bit with excludeobjectstate. Objects that are not
    /// VdcBaseObject are always kept.
    /// </summary>
    public List<IVdcObject> GetObjectsOfType(Type type, VdcBaseObject.ObjectStates excludeobjectstate)
    {
      List<IVdcObject> result = null;
      foreach (IVdcObject obj in this)
      {
        if (obj.GetType() == type)
        {
          if (result == null)
            result = new List<IVdcObject>();

          bool include = true;
          VdcBaseObject baseObject = obj as VdcBaseObject;
          if (baseObject != null && (excludeobjectstate & baseObject.ObjectState) > 0)
            include = false;

          if (include)
            result.Add(obj);
        }
      }
      return result;
    }
    #endregion

    #region protected.properties.and.methods
    /// <summary>
    /// Events stay off while the list is emptied and Init adds a new imported node. As a result,
    /// ImportedNode refers to the new node and the store is never left empty.
    /// </summary>
    protected override void ClearItems()
    {
      bool raiseEvents = RaiseListChangedEvents;
      RaiseListChangedEvents = false;
      base.ClearItems();
      Init();
      RaiseListChangedEvents = raiseEvents;
    }

    protected override void OnListChanged(ListChangedEventArgs e)
    {
      switch (e.ListChangedType)
      {
        case ListChangedType.ItemAdded:
          IVdcObject added = this[e.NewIndex];
          if (added != null)
            added.AddedToStore();
          break;
      }

      // Notifications are passed on only when both the list's own flag and the global setting
      // allow it. The AddedToStore call above runs in either case.
      if (RaiseListChangedEvents && NotifyObjectGlobalEventSettings.InvokeListChangedEvents)
      {
        base.OnListChanged(e);
        if (VdcProject.Instance != null)
          VdcProject.Instance.IsDirtyStore = true;
      }
    }
    #endregion

    #region private.properties.and.methods
    private void Init()
    {
      _importedNode = new VdcImportedNode();
      Add(_importedNode);
    }

    private VdcImportedNode _importedNode;
    #endregion
  }
}
