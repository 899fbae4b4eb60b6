/*
 * Defines two serializable model types: a cloneable visibility rule, and a comment. The comment
 * holds history-tracked text, an author, UTC timestamps and a list of viewpoints. Whenever its
 * viewpoint list gains, changes or resets an entry with a pending request, it raises a request
 * event. The comment forwards its own event to its parent, so a request bubbles up through every
 * ancestor. Each level also raises a property change for its viewpoints so that bound views
 * refresh.
 */
using System;
using System.Collections.Concurrent;
using CaldaRel;
using CaldaRel.Topics;

namespace CaldaRel.Topics {
    public class ObjectVisibility : ICloneable {
        [System.Xml.Serialization.XmlAttribute("vmAttributeName")]
        public string VmAttributeName {
            get; set;
        }

        [System.Xml.Serialization.XmlAttribute("vmAttributeValue")]
        public string VmAttributeValue {
            get; set;
        }

        [System.Xml.Serialization.XmlElement("parameters")]
        public VisibilityParameter Parameters
        {
            get; set;
        }
        /// <summary>
        /// Defaults the attribute name to "Group" and creates empty parameters, so Clone can call
        /// Parameters.Clone without a null check unless a caller assigns null later.
        /// </summary>
        public ObjectVisibility() {
            VmAttributeName = "Group";
            Parameters = new VisibilityParameter();
        }

        public object Clone() {
            // The strings are copied by reference, which is harmless because they are immutable.
            // Parameters gets its own clone, and the cast yields null if that clone is not a
            // VisibilityParameter.
            return new ObjectVisibility {
                VmAttributeName = VmAttributeName,
                VmAttributeValue = VmAttributeValue, Parameters = Parameters.Clone() as VisibilityParameter
            };
        }

        public override string ToString()
        {
            return CustomVisualizer.ToString(this);
        }
    }
    public class Comment : VdcUniqueBaseObject, IEquatable<Comment> {
        [System.Xml.Serialization.XmlAttribute("ModificationCount"), System.Xml.Serialization.XmlIgnore, System.ComponentModel.Browsable(false)]
        public long ModificationCount { get { return _modificationCount.Value; } set { _modificationCount.Value = value; } }
        protected NotifyObject<long> _modificationCount;

        [System.Xml.Serialization.XmlIgnore]
        public ObservableBindingList<Viewpoint> viewpoints;
        private Comment _parent;
        private NotifyObject<string> text;

        public Comment() {
            // The PostedLocal setter converts the value to UTC through LocalToUtc and stores it in
            // Posted, so Posted ends up holding the creation time in UTC.
            this.PostedLocal = System.DateTime.Now.ToLocalTime();
            this.Author = System.Environment.UserName;
            this._modificationCount = new NotifyObject<long>(0, () => ModificationCount, this, new System.ComponentModel.PropertyChangedEventHandler(this.RaisePropertyChanged), null, null);
            // The text starts as an empty string with history tracking on, and it raises both
            // changing and changed notifications.
            this.text = new NotifyObject<string>(eTrackHistory.kTrackHistoryYes, "", () => Text, this, new System.ComponentModel.PropertyChangedEventHandler(this.RaisePropertyChanged), new System.ComponentModel.PropertyChangingEventHandler(this.RaisePropertyChanging), null);
            this.viewpoints = new ObservableBindingList<Viewpoint>();
            // Must run after viewpoints is assigned; it makes every add, change or reset of the
            // list run the viewpoint request check below.
            this.viewpoints.ListChanged += new System.ComponentModel.ListChangedEventHandler(CheckAndSendViewpointOperationRequest);
            // The comment subscribes to its own event, so every raise on this comment is also
            // passed to the parent once Parent is set.
            OnRequestViewpointOperation += RaiseParentsOnRequestViewpointOperation;
        }

        [System.Xml.Serialization.XmlAttribute("modified"), System.ComponentModel.Browsable(false)]
        public System.DateTime Modified { get { return _modified; } set { _modified = value; ModificationCount++; } }

        [System.ComponentModel.Browsable(false)]
        public int LiveDbId { get; set; }

        /// <summary>
        /// Writes the backing field directly, so unlike the Modified setter it leaves
        /// ModificationCount unchanged. With no argument it stores the current UTC time.
        /// </summary>
        public void UpdateModified (System.DateTime? dt = null) {
            this._modified = dt ?? System.DateTime.UtcNow;
        }

        private System.DateTime _modified = System.DateTime.UtcNow;
        [System.Xml.Serialization.XmlAttribute("syncmodifed"), System.ComponentModel.Browsable(false)]
        public System.DateTime SyncModified { get; set; } = System.DateTime.UtcNow;

        [System.Xml.Serialization.XmlAttribute("posted"), System.ComponentModel.Browsable(false)]
        public System.DateTime Posted { get; set; }
        [System.Xml.Serialization.XmlIgnore, VdcLocalization.LocalizedDisplayName("Topic_posted")]
        public System.DateTime PostedLocal { get { return VdcLocalizableDateTime.UtcToLocal(Posted); } set { Posted = VdcLocalizableDateTime.LocalToUtc(value); } }
        [System.Xml.Serialization.XmlAttribute("author"), VdcLocalization.LocalizedDisplayName("Topic_author")]
        public string Author { get; set; }
        [System.Xml.Serialization.XmlAttribute("text"), VdcLocalization.LocalizedDisplayName("Topic_text")]
        public string Text { get { return this.text.Value; } set {
            SetCommentText(value, true);
        } }
        public void SetCommentText(string s, bool bUpdateToCpp = true) {
            // Assigning the current value is a no-op, so it adds no history entry, raises no
            // notifications and does no native sync.
            if (this.text.Value == s) { return; }
            // The history entry is recorded before the value changes, under an empty tag; the
            // server path uses the tag "server" instead.
            this.text.TrackHistory(s, "");
            this.text.Value = s;

            {
                // We might be a Topic, so check that
                Topic thisAsTopic = this as Topic;
                if (thisAsTopic != null) {
                    // Native sync only happens when the caller asks for it, the comment is a Topic
                    // with a non-zero native pointer, and markers are shown; then the topic is
                    // pushed with GetSet and the 3D view is redrawn.
                    if (bUpdateToCpp && thisAsTopic.obj != IntPtr.Zero) {
                        if (Configuration3dView.configuration.control.show_markers) {
                            ManagedCppSync.GetSet(thisAsTopic, false);
                            View3d.UpdateView();
                        }
                    }
                }
            }
        }

        public Undo.VdcPropertyValueHistoryList<string> ValueHistory_text() {
            return this.text.GetHistoryValueList();
        }

        /// <summary>
        /// Unlike SetCommentText, this has no equality check, so every call records a history entry
        /// and skips the native sync and redraw.
        /// </summary>
        public void SetFromServer_Text(string value) {
            this.text.TrackHistory(value, "server");
            this.text.Value = value;
        }
        #region subcomments
        /// <summary>
        /// Guards CheckAndSendViewpointOperationRequest against re-entry when a handler it triggers
        /// changes Viewpoints again.
        /// </summary>
        private bool _isInCheckAndSendViewpointOperationRequest = false;

        [System.Xml.Serialization.XmlArray("viewpoints", IsNullable = true), System.ComponentModel.Browsable(false)]
        public ObservableBindingList<Viewpoint> Viewpoints { get { return viewpoints; } }

        #endregion

        #region Events

        public class OnRequestViewpointOperationEventArgs : EventArgs
        {
            public Viewpoint RequestingViewpoint { get; set; }
        }

        public delegate void OnRequestViewpointOperationEventHandler (object sender, OnRequestViewpointOperationEventArgs e);

        /// <summary>
        /// The custom accessors store handlers in a private event so that
        /// IsOnRequestViewpointDataEventHandlerRegistered can walk its invocation list.
        /// </summary>
        public event OnRequestViewpointOperationEventHandler OnRequestViewpointOperation {
            add { _onRequestViewpointOperation += value; }
            remove { _onRequestViewpointOperation -= value; }
        }

        internal Comment Parent {
            get { return _parent; }
            set { _parent = value; }
        }

        private event OnRequestViewpointOperationEventHandler _onRequestViewpointOperation;

        /// <summary>
        /// Each entry is compared with delegate equality, so a new delegate built from the same
        /// method and target counts as registered.
        /// </summary>
        public bool IsOnRequestViewpointDataEventHandlerRegistered(OnRequestViewpointOperationEventHandler prospectiveHandler) {
            if (_onRequestViewpointOperation != null) {
                Delegate[] onRequestViewpointDataEventHandlerList = _onRequestViewpointOperation.GetInvocationList();
                foreach (Delegate d in onRequestViewpointDataEventHandlerList) {
                    if (d as OnRequestViewpointOperationEventHandler == prospectiveHandler) {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        private void CheckAndSendViewpointOperationRequest (Object sender, System.ComponentModel.ListChangedEventArgs e) {
            // Changes made while a check is running are dropped, not queued.
            if (_isInCheckAndSendViewpointOperationRequest) {
                // reset ignored because of recursion
                return;
            }
            _isInCheckAndSendViewpointOperationRequest = true;

            if (Viewpoints.Count > 0) {
                // On a removal NewIndex can equal Count (the last item was removed), so the item
                // before it is used instead. A Reset has NewIndex -1 and reads the first slot; other
                // events with NewIndex inside the list read that slot directly.
                Viewpoint updatedViewpoint = e.NewIndex >= Viewpoints.Count ? Viewpoints[e.NewIndex - 1] : Viewpoints[Math.Max(e.NewIndex, 0)];

                if (updatedViewpoint != null) {
                    // Only ItemAdded, ItemChanged and Reset raise requests; deletions, moves and
                    // other kinds raise nothing. Reset is only handled when the viewpoint read
                    // from slot 0 is non-null.
                    switch (e.ListChangedType) {
                        case System.ComponentModel.ListChangedType.ItemAdded:
                            if (updatedViewpoint.VmRequest != Viewpoint.VmRequestType.kNone) {
                                RaiseOnRequestViewpointOperation(updatedViewpoint);
                            }
                            break;
                        case System.ComponentModel.ListChangedType.ItemChanged:
                            if (updatedViewpoint.VmRequest != Viewpoint.VmRequestType.kNone) {
                                RaiseOnRequestViewpointOperation(updatedViewpoint);
                            }
                            break;
                        case System.ComponentModel.ListChangedType.Reset:
                            // On a reset, every non-null viewpoint whose VmRequest is not kNone
                            // raises its own request, not just the one picked above.
                            foreach (Viewpoint vp in Viewpoints) {
                                if (vp != null) {
                                    if (vp.VmRequest != Viewpoint.VmRequestType.kNone) {
                                        RaiseOnRequestViewpointOperation(vp);
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            _isInCheckAndSendViewpointOperationRequest = false;
        }

        /// <summary>
        /// Calls this comment's handlers first, which include the parent forwarder, and then raises
        /// the change notification. A request from a grandchild therefore reaches the grandparent's
        /// handlers before the child's notification is raised.
        /// </summary>
        internal void RaiseOnRequestViewpointOperation(Viewpoint vp) {
            if (_onRequestViewpointOperation != null) {
                _onRequestViewpointOperation(this, new OnRequestViewpointOperationEventArgs { RequestingViewpoint = vp });
            }
            // signal update of viewpoints for data bind event to DataGridView updating
            RaisePropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(Helpers.GetPropertyName(() => Viewpoints, this)));
        }

        // wrapper to append parent calling RaiseOnRequestViewpointOperation
        private void RaiseParentsOnRequestViewpointOperation (object sender, OnRequestViewpointOperationEventArgs e) {
            // With no parent the chain stops here; a top-level comment only raises to its own
            // handlers.
            if (_parent != null) {
                _parent.RaiseOnRequestViewpointOperation(e.RequestingViewpoint);
            }
        }

        public bool Equals(Comment comment)
        {
            // Equality depends only on Id; text, author and timestamps are ignored.
            if (comment == null) return false;
            return (this.Id == comment.Id);
        }

        public override string ToString() {
            // Delegates to TopicSync.GetShortName with false as its second argument.
            return TopicSync.GetShortName(this, false);
        }
    }
}
