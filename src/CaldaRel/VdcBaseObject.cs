/*
 * Base class for stored objects. It holds a flags state (dirty, deleted, kept out of sublists) in
 * a NotifyObject, marks itself or an owning Topic dirty when other properties change, and records
 * old values for undo. Undo, Redo and ReApply set a property by name through reflection, while an
 * undo state tells RaisePropertyChanging which history call to make. XmlDeSerialize builds a new
 * instance of the runtime type and fills its writable properties from child elements whose names
 * match them. Dirty tracking starts only once AddedToStore has set IsInStore.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using CaldaRel.Topics;

namespace CaldaRel
{
    [Serializable]
    public class VdcBaseObject : IVdcObject, System.ComponentModel.INotifyPropertyChanged, IObjectState
    {
        /// <summary>
        /// Flags combine, so an object can be Dirty and Deleted at once; NotSet is the empty
        /// combination.
        /// </summary>
        [Flags]
        public enum ObjectStates
        {
            NotSet = 0,
            Dirty = 0x1,
            Deleted = 0x2,
            NotInPartialList = 0x4,
        }

        NotifyObject<ObjectStates> _objectState;

        /// <summary>
        /// Set by AddedToStore; while false, RaisePropertyChanged does not mark this object dirty.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool IsInStore = false;

        #region IVdcObject

        public enum kUndoState
        {
            kNone,
            kUndo,
            kRedo
        }

        /// <summary>
        /// kNone outside an undo operation. It is set for the duration of the reflected setter
        /// call, so nested Undo, Redo or ReApply calls return false instead of running.
        /// </summary>
        kUndoState _undoState;
        /// <summary>
        /// Looks up a public property named sPropertyName on the owner's type and calls its setter
        /// with oldValue. Returns true only when exactly one such property exists with a public
        /// setter. Exceptions are swallowed, and the state is reset afterwards, so a failed undo
        /// does not block later ones. The owner is marked dirty even when no setter was found.
        /// </summary>
        public bool Undo(object ownerObject, string sPropertyName, object oldValue)
        {
            // wird gerade ein Undo durchgeführt?
            if (_undoState != kUndoState.kNone)
                return false;

            _undoState = kUndoState.kUndo;
            bool bret = false;
            try
            {
                IEnumerable<System.Reflection.MethodInfo> setMethod = ownerObject.GetType().GetProperties().Where(p => p.Name == sPropertyName).Select(p => p.GetSetMethod());
                // A name that matches no public property, or several (for example one hidden with
                // new), sets nothing.
                if (setMethod.Count() == 1)
                {
                    if (setMethod.First() != null)
                    {
                        System.Reflection.MethodInfo m = setMethod.First();
                        object[] pars = new Object[1] { oldValue };
                        m.Invoke(this, pars);
                        bret = true;
                    }
                }
                if (ownerObject is VdcBaseObject)
                {
                    VdcBaseObject pOwnerObject = (VdcBaseObject)ownerObject;
                    if(pOwnerObject != null)
                    {
                        if(!pOwnerObject.ObjectState.HasFlag(VdcBaseObject.ObjectStates.Dirty))
                            pOwnerObject.ObjectState |= VdcBaseObject.ObjectStates.Dirty;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            _undoState = kUndoState.kNone;
            return bret;
        }

        /// <summary>
        /// Same lookup and set as Undo, but the state stays kNone, so a change recorded through
        /// RaisePropertyChanging goes to RecordNew rather than RecordUndo. The owner is marked
        /// dirty only after a successful set.
        /// </summary>
        public bool ReApply(object ownerObject, string sPropertyName, object oldValue)
        {
            // wird gerade ein Undo durchgeführt?
            if (_undoState != kUndoState.kNone)
                return false;

            _undoState = kUndoState.kNone;
            bool bret = false;
            try
            {
                IEnumerable<System.Reflection.MethodInfo> setMethod = ownerObject.GetType().GetProperties().Where(p => p.Name == sPropertyName).Select(p => p.GetSetMethod());
                if (setMethod.Count() == 1)
                {
                    if (setMethod.First() != null)
                    {
                        System.Reflection.MethodInfo m = setMethod.First();
                        object[] pars = new Object[1] { oldValue };
                        m.Invoke(this, pars);
                        bret = true;

                        if (ownerObject is VdcBaseObject)
                        {
                            VdcBaseObject pOwnerObject = (VdcBaseObject)ownerObject;
                            if (pOwnerObject != null)
                            {
                                if (!pOwnerObject.ObjectState.HasFlag(VdcBaseObject.ObjectStates.Dirty))
                                    pOwnerObject.ObjectState |= VdcBaseObject.ObjectStates.Dirty;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            _undoState = kUndoState.kNone;
            return bret;
        }


        /// <summary>
        /// Like Undo, but with the state kRedo; RaisePropertyChanging records kRedo changes through
        /// RecordUndo as well. The owner is marked dirty only after a successful set.
        /// </summary>
        public bool Redo(object ownerObject, string sPropertyName, object oldValue)
        {
            // wird gerade ein Undo durchgeführt?
            if (_undoState != kUndoState.kNone)
                return false;

            _undoState = kUndoState.kRedo;
            bool bret = false;
            try
            {
                IEnumerable<System.Reflection.MethodInfo> setMethod = ownerObject.GetType().GetProperties().Where(p => p.Name == sPropertyName).Select(p => p.GetSetMethod());
                if (setMethod.Count() == 1)
                {
                    if (setMethod.First() != null)
                    {
                        System.Reflection.MethodInfo m = setMethod.First();
                        object[] pars = new Object[1] { oldValue };
                        m.Invoke(this, pars);
                        bret = true;

                        if (ownerObject is VdcBaseObject)
                        {
                            VdcBaseObject pOwnerObject = (VdcBaseObject)ownerObject;
                            if (pOwnerObject != null)
                            {
                                if (!pOwnerObject.ObjectState.HasFlag(VdcBaseObject.ObjectStates.Dirty))
                                    pOwnerObject.ObjectState |= VdcBaseObject.ObjectStates.Dirty;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            _undoState = kUndoState.kNone;
            return bret;
        }
        #endregion

        public VdcBaseObject()
        {
            // The state wrapper reports its changes through RaisePropertyChanged, with this object
            // as sender.
            _objectState = new NotifyObject<ObjectStates>(ObjectStates.NotSet, () => this.ObjectState, this, this.RaisePropertyChanged, null, null);
            // Setting GenCount here clears Dirty when PropertyChanged events are enabled, so a new
            // object starts at generation 1.
            this.GenCount = 1;
            this.MergedOut = false;
        }

        [Browsable(false)]
        public ObjectStates ObjectState
        {
            get { return _objectState.Value; }
            // Compares first, so assigning the current state raises no change events.
            set { if (_objectState.Value != value) _objectState.Value = value; }
        }

        public bool IsMarkedForDeletion()
        {
            if (_objectState.Value.HasFlag(ObjectStates.Deleted))
                return true;

            return false;
        }
        public bool IsDirty()
        {
            if (_objectState.Value.HasFlag(ObjectStates.Dirty))
                return true;

            return false;
        }
        public void SetDirty(bool bSet = true)
        {
            if (bSet)
            {
                ObjectState |= ObjectStates.Dirty;

                // Setting dirty also marks the project store dirty through VdcProject.Instance;
                // clearing it leaves the store flag as it is.
                VdcProject.Instance.IsDirtyStore = true;
            }
            else
            {
                ObjectState &= ~ObjectStates.Dirty;
            }
        }

        long _genCount = 0;

        [Browsable(false)]
        public long GenCount
        {
            get { return _genCount; }
            // A new generation count clears Dirty when PropertyChanged events are enabled;
            // SetGenCountValue stores the count without touching the state. Example: with
            // InvokePropertyChangedEvents false, a Dirty object stays Dirty after GenCount is set.
            set { _genCount = value; if (NotifyObjectGlobalEventSettings.InvokePropertyChangedEvents) this.ObjectState &= ~ObjectStates.Dirty; }
        }
        public void SetGenCountValue(long value)
        {
            _genCount = value;
        }

        [Browsable(false)]
        public bool MergedOut
        {
            get;
            set;
        }

        public virtual event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads the current value of the named property on sender by reflection and records it in
        /// the undo history; a missing property or a null old value records nothing. The undo state
        /// picks the call: RecordNew for a normal edit, RecordUndo while undoing or redoing.
        /// </summary>
        protected void RaisePropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            string sPropertyName = e.PropertyName;
            object oldValue = null;

            if (sender.GetType().GetProperty(sPropertyName) != null)
                oldValue = sender.GetType().GetProperty(sPropertyName).GetValue(sender, null);

            if (oldValue == null )
                return;

            switch (_undoState)
            {
                case kUndoState.kNone:
                    CaldaRel.Undo.clsUndoHistory.RecordNew(this, sPropertyName, oldValue);
                    break;
                case kUndoState.kUndo:
                    CaldaRel.Undo.clsUndoHistory.RecordUndo(this, sPropertyName, oldValue);
                    break;
                case kUndoState.kRedo:
                    CaldaRel.Undo.clsUndoHistory.RecordUndo(this, sPropertyName, oldValue);
                    break;
            }
        }
        protected void RaisePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            FileLogger.TraceLine("eventing", "RaisePropertyChanged, sender:", sender, " PropertyName:", e.PropertyName);

            // All dirty marking below runs only when something has subscribed to PropertyChanged;
            // without subscribers the event is dropped and no state changes.
            if (PropertyChanged != null)
            {
                if (IsInStore)
                {
                    // Bookkeeping properties are skipped. This also stops the ObjectState change
                    // made below from marking the object again when its own event comes back
                    // through this method.
                    if (e.PropertyName != "ObjectState")
                        if (e.PropertyName != "VersionId")
                            if (e.PropertyName != "IsSelected")
                                if (e.PropertyName != "GenCount")
                                    if (e.PropertyName != "Viewpoints")
                                    {
                                        // Editing Heading or Text on a Topic stamps Modified with
                                        // the current UTC time.
                                        if (e.PropertyName == "Heading" || e.PropertyName == "Text")
                                        {
                                            if (sender is Topic)
                                                (sender as Topic).Modified = DateTime.UtcNow;
                                        }

                                        if (!ObjectState.HasFlag(VdcBaseObject.ObjectStates.Dirty))
                                            ObjectState |= VdcBaseObject.ObjectStates.Dirty;
                                    }
                }
                else if (this is TopicAttribute)
                {
                    TopicAttribute pthis = this as TopicAttribute;
                    if (pthis != null)
                    {
                        Topic powner = pthis._owner;

                        if (powner != null)
                            if (!powner.ObjectState.HasFlag(VdcBaseObject.ObjectStates.Dirty))
                                powner.ObjectState |= VdcBaseObject.ObjectStates.Dirty;
                    }
                }

                // Marks the owning Topic dirty for any TopicAttribute, whether it is in the store
                // or not.
                if (this is TopicAttribute)
                {
                    Topic powner = (this as TopicAttribute)._owner;

                    if (powner != null)
                        if (!powner.ObjectState.HasFlag(VdcBaseObject.ObjectStates.Dirty))
                            powner.ObjectState |= VdcBaseObject.ObjectStates.Dirty;
                }


                // Forwarded with the original sender, after the dirty flags are set.
                PropertyChanged.Invoke(sender, e);
            }
        }



        #region Serialization

        public virtual void XmlSerialize(XmlElement parentelement, string newelementname, Serializer serializer, bool replaceobjectwithreference, AttributeCollection attributes
            , FileInfo projectFileInfo)
        {
            serializer.XmlSerializeReferenceObject(parentelement, newelementname, serializer, this, replaceobjectwithreference, attributes,
                projectFileInfo);
        }

        /// <summary>
        /// Creates an instance of this object's runtime type and fills it; this instance serves
        /// only as the prototype for the type and its property list.
        /// </summary>
        public virtual IVdcObject XmlDeSerialize(XmlElement xmlelement, Serializer serializer, AttributeCollection attributes, FileInfo projectFileInfo)
        {
            IVdcObject newitem = (IVdcObject)Activator.CreateInstance(this.GetType());

            Activator.CreateInstance(this.GetType());
            if (this.GetType() == typeof(VdcObjects.VdcVmGroup))
            {
                (newitem as VdcObjects.VdcVmGroup).IsLoadedFromStore = true;
            }

            if (xmlelement.HasChildNodes)
            {
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this);
                // Each child element is matched to a writable property by element name; unmatched
                // names and read-only properties are skipped, and the text "null" sets the
                // property to null.
                foreach (XmlNode childNode in xmlelement.ChildNodes)
                {
                    string name = childNode.Name;
                    PropertyDescriptor nextinfo = props[name];
                    if (nextinfo != null)
                    {
                        AttributeCollection attribs = nextinfo.Attributes;

                        if (!nextinfo.IsReadOnly)
                        {
                            if (childNode.InnerText == "null")
                                nextinfo.SetValue(newitem, null);
                            else
                            {
                                Type thetype = nextinfo.PropertyType;

                                // For properties that are not collections, a Type attribute may
                                // replace the declared type. Example: a property declared as a
                                // base class whose element names a subclass is read as that
                                // subclass. A type that is not assignable keeps the declared type,
                                // and a name that resolves to nothing sets the property to null.
                                if ((!serializer.IsTypeOfType(thetype, typeof(System.Collections.IDictionary)))
                                    && (!serializer.IsTypeOfType(thetype, typeof(System.Collections.IList)))
                                    && (childNode.Attributes.Count > 0)
                                    )
                                {
                                    XmlAttribute tpattrib = (XmlAttribute)childNode.Attributes.GetNamedItem("Type");
                                    if (tpattrib != null)
                                    {
                                        Type resolvedtype = Serializer.GetType(tpattrib.Value);
                                        if (resolvedtype == null || thetype.IsAssignableFrom(resolvedtype))
                                            thetype = resolvedtype;
                                    }
                                }
                                if (thetype != null)
                                {
                                    object data = Serializer.XmlDeSerialize(thetype, (XmlElement)childNode, serializer, attribs,
                                        projectFileInfo);

                                    nextinfo.SetValue(newitem, data);
                                }
                                else
                                {
                                    nextinfo.SetValue(newitem, null);
                                }
                            }
                        }
                    }
                }
            }
            return newitem;
        }


        public virtual void DoAtProjectLoad()
        {
            // Registers this object in the project store when a project is loaded.
            VdcProject.Instance.Store.Add(this);
        }

        public virtual void DoAtProjectSave()
        {
        }
        #endregion

        public void AddedToStore()
        {
            // Turns on dirty tracking in RaisePropertyChanged for this object.
            IsInStore = true;
        }
    }
}
