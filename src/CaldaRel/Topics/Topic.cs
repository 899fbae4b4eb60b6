/*
 * Holds one topic's heading, summary, description, last-comment date, attributes, comments and 3D
 * marker, with the text and flag properties stored in NotifyObject wrappers that raise change
 * notifications and, for heading and description, keep a value history. When the topic is bound to
 * a native counterpart through obj, setters and the sync methods push changes through
 * ManagedCppSync and refresh the 3D view if markers are shown. Selection is exclusive across all
 * Topic items in the project store. XML output is produced with an XmlSerializer for Topic.
 * Reading suppresses global property-changed events and undo history, then reattaches attribute
 * owners.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

using CaldaRel.Geometry;
using CaldaRel.Undo;
using VdcLocalization;

#endregion

namespace CaldaRel.Topics {
    /// <summary>
    /// XmlDeSerialize looks for this element name with SelectSingleNode("topic") when it is not
    /// told to use the document element directly.
    /// </summary>
    [XmlRoot("topic")]
    public class Topic : Comment, IVdcSelectable, IDisposable {
        [XmlIgnore]
        [Browsable(false)]
        public Topic ThisObject => this;

        /// <summary>
        /// These are the outcomes of AddAttributeWithTypeFix: a same-named attribute of the same
        /// type already existed, a same-named attribute was converted to Text, or a new attribute
        /// was appended.
        /// </summary>
        public enum eAttributeFixResult { kExistsOkAlready, kConvertToString, kAddedOk };

        /// <summary>
        /// This is the handle to the native counterpart, and IntPtr.Zero means unbound.
        /// SetHeadingText and Dispose skip native calls while it is zero, and UnbindTopic resets it
        /// to zero.
        /// </summary>
        [XmlIgnore] [Browsable(false)] public IntPtr obj;

        /// <summary>
        /// Each wrapper receives a getter expression for its property and this instance, so
        /// assigning Value raises PropertyChanged for that property name.
        /// </summary>
        private NotifyObject<bool> _isSelected;
        private NotifyObject<string> _heading;
        private NotifyObject<string> _summary;
        private NotifyObject<string> _description;
        private NotifyObject<VdcLocalizableDateTime> _lastCommentDate;

        /// <summary>
        /// This is the legacy marker which exist on nearly every old topic.
        /// If I rename it to sketchmarker it will break the masses.
        /// It was named marker before the sketch marker was implemented.
        /// </summary>
        [XmlElement("marker")]
        [DataMember(IsRequired = false)]
        public CaldaRel.Geometry.VdcPoint3D marker;

        /// <summary>
        /// This flag is used to filter the marker spheres.
        /// </summary>
        public bool isFiltered;

        /// <summary>
        /// A null marker and a point whose IsZero reports true are both treated as no marker.
        /// </summary>
        public bool HasValidMarker() {
            if (marker == null || marker.IsZero())
                return false;

            return true;
        }

        /// <summary>
        /// The heading and description wrappers are created with history tracking; summary,
        /// selection and last-comment date are not. The heading wrapper also raises
        /// PropertyChanging.
        /// </summary>
        public Topic() {
            _isSelected = new NotifyObject<bool>(false, () => IsSelected, this, RaisePropertyChanged);
            _heading = new NotifyObject<string>(eTrackHistory.kTrackHistoryYes, "", () => Heading, this, RaisePropertyChanged, RaisePropertyChanging) {Value = "New topic"};
            PostedLocal = DateTime.Now.ToLocalTime();
            // Assigning through ModifiedLocal converts the local posting time to UTC before
            // storing it in Modified.
            ModifiedLocal = PostedLocal;
            Author = Environment.UserName;

            _summary = new NotifyObject<string>("", () => Summary, this, RaisePropertyChanged);
            _description = new NotifyObject<string>(eTrackHistory.kTrackHistoryYes, "", () => Description, this, RaisePropertyChanged);
            _lastCommentDate = new NotifyObject<VdcLocalizableDateTime>(new VdcLocalizableDateTime(DateTime.MinValue), () => LastCommentDate, this, RaisePropertyChanged);
            Attributes = new ObservableBindingList<TopicAttribute>();
            Comments = new ObservableBindingList<Comment>();
            // The handler is attached only to the list created here, so each comment added to it
            // gets this topic as Parent.
            Comments.ListChanged += SetThisAsParent;

            // Under the test suite, the generated Id is replaced by a project-specific GUID.
            if (VdcProject.IsProjectUnderTestSuite()) {
                Id = VdcProject.MakeGuidCollaborationProjectSpecific(Id); // Collaboration Server specific GUID
            }
        }

        /// <summary>
        /// When asked to, this adds one empty attribute for each attribute type in the first
        /// NorleniaTopicAttributeTypeCollection in the store, copying its name and type. If the
        /// store has no such collection, no attributes are added.
        /// </summary>
        public Topic(bool createEmptyAttributes) : this() {
            if (createEmptyAttributes == false)
                return;

            var l = (from i in VdcProject.Instance.Store
                     where i is NorleniaTopicAttributeTypeCollection
                     select i as NorleniaTopicAttributeTypeCollection).ToList();
            if (!(l == null) && l.Count > 0)
                foreach (var ta in l[0])
                    Attributes.Add(new TopicAttribute(this, ta.Name, null, "", null, ta.Type));
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool IsSelected {
            get {
                return _isSelected.Value;
            }
            // Setting the same value returns at once, so repeated assignments raise no
            // notifications.
            set {
                if (value == (bool) _isSelected)
                    return;

                // Nested calls pass false, so deselecting the other topics cannot cascade into
                // further store scans.
                if (value && !(bool) _isSelected) // Only one topic selected at a time
                    foreach (var i in VdcProject.Instance.Store.Where(x => x is Topic).Cast<Topic>().ToList())
                        if (i != this)
                            i.IsSelected = false;

                _isSelected.Value = value;
            }
        } 

        /// <summary>
        /// This exposes the wrapper so callers can bind to or inspect the selection state directly.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public NotifyObject<bool> IsSelectedNotify => _isSelected;

        [XmlAttribute("heading")]
        [LocalizedDisplayName("Topic_title")]
        public string Heading {
            get {
                // The null-conditional returns null rather than throwing if _heading has not been
                // assigned yet.
                return _heading?.Value;
            }
            set { SetHeadingText(value, true); }
        }

        /// <summary>
        /// An unchanged value returns before the history entry is recorded. The native side is
        /// updated only when bUpdateToCpp is true, the topic is bound and markers are shown, so
        /// with markers hidden the native heading is not pushed.
        /// </summary>
        public void SetHeadingText(string s, bool bUpdateToCpp = true) {
            if (_heading.Value == s)
                return;

            _heading.TrackHistory(s);
            _heading.Value = s;

            if (bUpdateToCpp && obj != IntPtr.Zero) {
                if (Configuration3dView.configuration.control.show_markers) {
                    ManagedCppSync.GetSet(this, false, (int) ETopicUpdateLevel.Heading);
                    View3d.UpdateView();
                }
            }
        }

        public VdcPropertyValueHistoryList<string> ValueHistory_heading() {
            return _heading.GetHistoryValueList();
        }

        /// <summary>
        /// Unlike SetHeadingText, this records the history entry tagged "server" and assigns
        /// without an equality check and without pushing to the native side.
        /// </summary>
        public void SetFromServer_Heading(string value) {
            _heading.TrackHistory(value, "server");
            _heading.Value = value;
        }

        [XmlAttribute("summary")]
        [Browsable(false)]
        public string Summary {
            get {
                return _summary.Value;
            }
            set {
                _summary.Value = value;
            }
        }

        [XmlAttribute("description")]
        [Browsable(false)]
        [LocalizedDisplayName("Description_title")]
        public string Description {
            get {
                return _description.Value;
            }
            // There is no equality check here, so each assignment adds a history entry even if the
            // text is unchanged.
            set {
                _description.TrackHistory(value);
                _description.Value = value;
            }
        }

        public VdcPropertyValueHistoryList<string> Description_ValueHistory() {
            return _description.GetHistoryValueList();
        }

        /// <summary>
        /// This records the history entry tagged "server" so server-originated edits can be told
        /// apart in the history list.
        /// </summary>
        public void SetDescriptionFromServer(string value) {
            _description.TrackHistory(value, "server");
            _description.Value = value;
        }

        [XmlArray("attributes", IsNullable = true)]
        [Browsable(false)]
        [XmlIgnoreVdcSerializer(true)]
        public ObservableBindingList<TopicAttribute> Attributes { get; set; }

        /// <summary>
        /// Replacing the list through this setter leaves the new list without the SetThisAsParent
        /// handler that the constructor attached to the original list.
        /// </summary>
        [XmlArray("comments", IsNullable = true)]
        [Browsable(false)]
        public ObservableBindingList<Comment> Comments { get; set; }

        [XmlIgnore]
        [LocalizedDisplayName("Topic_modified")]
        public DateTime ModifiedLocal {
            get {
                return VdcLocalizableDateTime.UtcToLocal(Modified);
            }
            set {
                Modified = VdcLocalizableDateTime.LocalToUtc(value);
            }
        }

        [XmlElement("lastCommentDate")]
        [Browsable(true)]
        [LocalizedDisplayName("Last_comment_date")]
        public VdcLocalizableDateTime LastCommentDate {
            // The constructor starts this at DateTime.MinValue.
            get {
                return _lastCommentDate.Value;
            }
            set {
                _lastCommentDate.Value = value;
            }
        }

        /// <summary>
        /// Source attributes are matched by exact name, and each missing one is copied in and
        /// counted. When bSourceOverWrites is true, every matched or newly added attribute is also
        /// counted if CopyValueFromIfDifferent reports a change. For example, with a source of A
        /// and B, a target holding only A and no overwrite, the result is 1.
        /// </summary>
        public int MergeAttributesFromTopic(Topic topicSource, bool bSourceOverWrites) {
            var rval = 0;

            foreach (var attrSource in topicSource.Attributes) {
                var attr = GetTopicAttributeByName(attrSource.Name);
                if (attr == null) {
                    attr = new TopicAttribute(this, attrSource);
                    Attributes.Add(attr);
                    rval++;
                }
                if (attr != null) {
                    if (bSourceOverWrites && attr.CopyValueFromIfDifferent(attrSource, bSourceOverWrites))
                        rval++;
                }
            }
            return rval;
        }

        /// <summary>
        /// The name match is case-sensitive, unlike AddAttributeWithTypeFix. This returns the first
        /// match, or null if there is none.
        /// </summary>
        public TopicAttribute GetTopicAttributeByName(string name) {
            foreach (var attr in Attributes)
                if (name == attr.Name)
                    return attr;
            return null;
        }

        /// <summary>
        /// Names are matched without regard to case. On a type clash, the existing attribute's
        /// current value is rewritten as text and its type becomes Text; the incoming value is
        /// discarded. For example, an existing Number "Cost" of 12.5 and an incoming Date "cost"
        /// leave "Cost" as Text with StringValue from 12.5.ToString() under the current culture.
        /// </summary>
        public eAttributeFixResult
            AddAttributeWithTypeFix(TopicAttribute topicAttributeToAdd)
        {
            var name = topicAttributeToAdd.Name.ToLower();

            foreach (var t in Attributes)
                if (t.Name.ToLower() == name) //compare independently of case
                {
                    if (t.Type == topicAttributeToAdd.Type)
                        return eAttributeFixResult.kExistsOkAlready;

                    switch (t.Type) {
                        case TopicAttribute.Types.Date: t.StringValue = t.DateValueLocal.ToString(); break;
                        case TopicAttribute.Types.Number: t.StringValue = t.DoubleValue.ToString(); break;
                        // An existing Text attribute already holds its value as a string, so only
                        // the type assignment below applies.
                        case TopicAttribute.Types.Text:
                            break;
                    }
                    t.Type = TopicAttribute.Types.Text;

                    return eAttributeFixResult.kConvertToString;
                }

            // A fresh attribute owned by this topic is built from the incoming fields instead of
            // adding the passed instance.
            var ta = new TopicAttribute(this, topicAttributeToAdd.Name, topicAttributeToAdd.DoubleValue,
                topicAttributeToAdd.StringValue, topicAttributeToAdd.DateValue, topicAttributeToAdd.Type);
            Attributes.Add(ta);
            return eAttributeFixResult.kAddedOk;
        }

        /// <summary>
        /// When references are requested and the serializer already lists this object, only its
        /// index is written as TargetObjectID. When references are requested but the object is not
        /// listed, the element keeps only its Type attribute. Otherwise the index is written as ID
        /// and the full serialized topic is appended as a child.
        /// </summary>
        public override void XmlSerialize(XmlElement parentelement, string newelementname, Serializer serializer, bool replaceobjectwithreference, AttributeCollection attributes, FileInfo projectFileInfo) {
            var elTopic = parentelement.OwnerDocument.CreateElement(newelementname);
            elTopic.SetAttribute("Type", GetType().AssemblyQualifiedName);
            parentelement.AppendChild(elTopic);
            if (replaceobjectwithreference) {
                if (serializer.IsInRefObjectList(this)) {
                    elTopic.SetAttribute("TargetObjectID", serializer.GetRefObjectIndex(this).ToString());
                    return;
                }
            } else {
                // No, we don't want references here, so I'm going about everything including viewpoints this hard way
                elTopic.SetAttribute("ID", serializer.GetRefObjectIndex(this).ToString());
                elTopic.AppendChild(SerializeToXmlNode(elTopic));
            }
        }

        /// <summary>
        /// This serializes to a UTF-8 memory stream and rewinds it before loading it into a scratch
        /// document, because Load on a stream honours the encoding declaration. The root is
        /// imported into the parent's document, since nodes cannot be appended across documents.
        /// </summary>
        private XmlNode SerializeToXmlNode(XmlElement parent) {
            var serializer = XmlSerializer.FromTypes(new[] {typeof(Topic)})[0];
            var mem = new MemoryStream();
            var tw = new XmlTextWriter(mem, Encoding.UTF8);
            serializer.Serialize(tw, this); //Serialize Xml to the output
            mem.Position = 0; //Point to the beginning of the test data
            var tmpDoc = new XmlDocument();
            //create an invisible document

            //LoadXml doesn't work well with encoding

            tmpDoc.Load(mem);

            //Import these nodes into the opened document
            return parent.OwnerDocument.ImportNode(tmpDoc.DocumentElement, true);
        }

        /// <summary>
        /// The serializer, attribute collection and file info arguments are ignored; the work is
        /// delegated to the static overload.
        /// </summary>
        public override IVdcObject XmlDeSerialize(XmlElement xmlelement, Serializer serializer, AttributeCollection attributes, FileInfo projectFileInfo) {
            return XmlDeSerialize(xmlelement);
        }

        /// <summary>
        /// The interlocked counter lets only the first concurrent or nested caller switch global
        /// property-changed events off and only the last one switch them back on. Any exception is
        /// swallowed, so the result is null if deserialization failed. Because the catch takes
        /// every exception, the decrement always runs.
        /// </summary>
        public static IVdcObject XmlDeSerialize(XmlElement xmlelement, bool UseDocumentElementAsTopicNode = false) {
            Topic node = null;
            if (Interlocked.Increment(ref NotifyObjectGlobalEventSettings.nUpdateClients) == 1)
                NotifyObjectGlobalEventSettings.InvokePropertyChangedEvents = false;
            try {
                var doc = new XmlDocument();
                var newNode = doc.ImportNode(xmlelement, true);
                doc.AppendChild(newNode);

                var serializer = XmlSerializer.FromTypes(new[] {typeof(Topic)})[0];
                XmlNodeReader reader = null;
                // The reader is positioned either on the passed element itself or on its child
                // element named topic.
                if (UseDocumentElementAsTopicNode) {
                    reader = new XmlNodeReader(doc.DocumentElement);
                } else {
                    reader = new XmlNodeReader(doc.DocumentElement.SelectSingleNode("topic"));
                }
                // Undo history is off while the serializer runs property setters, and the finally
                // block turns it back on even if reading throws.
                clsUndoHistory.Disable();
                object o;
                try {
                    o = serializer.Deserialize(reader);
                } finally {
                    clsUndoHistory.Enable();
                }
                node = (Topic) o;
                // Each deserialized attribute is pointed back at the new topic as its owner.
                foreach (TopicAttribute a in node.Attributes)
                    a._owner = node;
            }
            catch (Exception) {
            }
            if (Interlocked.Decrement(ref NotifyObjectGlobalEventSettings.nUpdateClients) == 0)
                NotifyObjectGlobalEventSettings.InvokePropertyChangedEvents = true;
            return node;
        }

        /// <summary>
        /// Only additions are handled: the added comment is found through NewIndex. Removed
        /// comments keep their Parent.
        /// </summary>
        private void SetThisAsParent(object sender, ListChangedEventArgs e) {
            if (e.ListChangedType == ListChangedType.ItemAdded)
                Comments[e.NewIndex].Parent = this;
        }

        /// <summary>
        /// When the flag is set, each attribute name missing from the project's TopicAttributes
        /// gets a new definition with this attribute's type and a UTC creation date. Owners are
        /// reassigned after the TopicSync pass. A store Reset event is raised only if a definition
        /// was added.
        /// </summary>
        public void UpdateTopicAttributeList(bool bAddNewTopicAttributesFromTopic) {
            var planToRaiseListChange = false;

            if (bAddNewTopicAttributesFromTopic) {
                var topicAttributes = VdcProject.Instance.TopicAttributes;
                foreach (var newTa in Attributes.ToList()) {
                    var ta = (from i in topicAttributes where i.Name == newTa.Name select i).FirstOrDefault();
                    if (ta == null) {
                        topicAttributes.Add2(new TopicAttribute {creationDate = DateTime.UtcNow, Type = newTa.Type, Name = newTa.Name});

                        planToRaiseListChange = true;
                    }
                }
            }

            TopicSync.CompareUpdateList(Attributes, null, typeof(TopicAttribute), TopicSync.DataPreference.PreferSecond,
                TopicSync.BehaviorKind.DontUpdateValue);
            foreach (var ta in Attributes)
                ta._owner = this;

            if (planToRaiseListChange)
                VdcProject.Instance.Store.RaiseOnStoreChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Like GetTopicAttributeByName, the name match is exact and case-sensitive.
        /// </summary>
        public bool HasAttribute(string name) {
            foreach (var attr in Attributes)
                if (attr.Name == name)
                    return true;
            return false;
        }

        public void SortComments() {
            Comments.Sort(new commentComparer());
        }

        /// <summary>
        /// A default viewpoint is created if none exists, and only the first viewpoint is updated.
        /// When that update reports false, the topic is neither marked dirty nor given a new
        /// modification time.
        /// </summary>
        public bool UpdateViewpoint(bool bSaveView, bool bSaveGroupStates) {
            if (viewpoints.Count == 0)
                viewpoints.Add(new Viewpoint());
            var rval = viewpoints[0].UpdateViewpoint(bSaveView, true, bSaveGroupStates);
            if (!rval)
                return rval;
            ObjectState |= ObjectStates.Dirty;
            UpdateModified();
            return rval;
        }
        /// <summary>
        /// With no viewpoints this does nothing; otherwise only the first viewpoint is activated.
        /// </summary>
        public void ActivateMainViewpoint(bool bSetCameraPosition = true, bool bSetGroupVisibilities = true, bool bUpdateView = true) {
            if (viewpoints.Count == 0)
                return;
            viewpoints[0].ActivateViewpoint(bSetCameraPosition, bSetGroupVisibilities, bUpdateView);
        }

        public override string ToString() {
            return TopicSync.GetShortName(this, true);
        }

        /// <summary>
        /// This reads attribute-level data from the native side (bGet is true) and then refreshes
        /// the view if markers are shown.
        /// </summary>
        public void SyncTopicInfo() {
            ManagedCppSync.GetSet(this, true, (int) ETopicUpdateLevel.TopicAttributes);
            RefreshDisplayIfNeeded();
        }

        public void SyncTopic(bool bGet, ETopicUpdateLevel updateLevel) {
            ManagedCppSync.GetSet(this, bGet, (int) updateLevel);
            RefreshDisplayIfNeeded();
        }

        /// <summary>
        /// These levels are cast to int for ManagedCppSync. Because All is zero rather than the
        /// union of the other bits, HasFlag(All) is true for any value.
        /// </summary>
        [Flags]
        public enum ETopicUpdateLevel {
            All = 0, //(0)
            Heading = 1, //(1)
            TopicAttributes = 2, //(2)
            Marker = 4, //(4)
            Viewpoints = 8, //(8)
        }

        /// <summary>
        /// This clears the handle without telling the native side. Afterwards SetHeadingText stops
        /// pushing and Dispose does nothing.
        /// </summary>
        public void UnbindTopic()
        {
            obj = IntPtr.Zero;
        }

        /// <summary>
        /// The call is resolved at run time on the sketch form through dynamic, and nothing happens
        /// when no form exists.
        /// </summary>
        public void DeleteTopic()
        {
			if (VdcProject.dynSketchForm == null)
				return;
            ((dynamic) VdcProject.dynSketchForm).topicPanelControl21.DeleteTopic(this);
        }

        /// <summary>
        /// The marker is cleared and the topic marked dirty before the Marker level is pushed, so
        /// the native side reads the null marker.
        /// </summary>
        public void DetachMarker()
        {
            marker = null;
            SetDirty(true);
            // Pushes the cleared marker to the native side.
            ManagedCppSync.GetSet(this, false, (int) ETopicUpdateLevel.Marker);
            RefreshDisplayIfNeeded();
        }

        /// <summary>
        /// This restores the first viewpoint's camera and group visibility and redraws, then
        /// selects the topic, which deselects every other topic in the store.
        /// </summary>
        public void Activate() {
            this.ActivateMainViewpoint(true, true, true);
            IsSelected = true;
        }

        public void EditTopic() {
            if (VdcProject.dynSketchForm == null)
                return;
            IsSelected = true; // If we call it directly it will show the first topic instead of this one.
            ((dynamic) VdcProject.dynSketchForm).showTopicEditor(true);
        }

        /// <summary>
        /// Remove link
        /// </summary>
        public void Dispose() {
            // Only a bound topic asks the native side to remove its counterpart; obj itself is not
            // cleared here.
            if (obj != IntPtr.Zero) {
                ManagedCppSync.Invoke("Topic", this, "RemoveNative", new object[0]);
                RefreshDisplayIfNeeded();
            }
        }

        /// <summary>
        /// When markers are hidden no redraw is requested.
        /// </summary>
        public void RefreshDisplayIfNeeded()
        {
            if (Configuration3dView.configuration.control.show_markers == false)
                return;
            View3d.UpdateView(); // Let the cpp code do the refresh check.
        }

        /// <summary>
        /// The list is handed to the sketch form's thumbnail update through dynamic; nothing
        /// happens when no form exists.
        /// </summary>
        public static void RefreshSnapshoots(List<Topic> topics)
        {
            if (VdcProject.dynSketchForm == null)
                return;
            ((dynamic)VdcProject.dynSketchForm).UpdateTopicThumbnails(topics);
        }
    }
}
