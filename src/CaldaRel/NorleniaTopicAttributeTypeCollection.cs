/*
 * Holds the project's list of topic attribute definitions and keeps every Topic in the project
 * store in step with it. Add2, Remove2 and Update change this list and the matching attribute on
 * every topic, and mark changed topics as modified. SyncTopicFormat moves the attribute layout
 * between this list and the native 3DView.dll side as XML, in either direction.
 * ChangeTopicFormatDialog runs the full round trip: it pushes the list out, syncs the topics,
 * shows the native editor, pulls the edited format back, syncs the topics again and raises a store
 * reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TopicFormatNS;
using CaldaRel;
using CaldaRel.Topics;
using ZenraFen;

namespace CaldaRel
{
	public class NorleniaTopicAttributeTypeCollection : ObservableBindingCollection<TopicAttribute>, IVdcObject
    {
        /// <summary>
        /// Set by the parent constructor or DoAtProjectLoad; while it is null, AddRemove changes
        /// only this list and no topics.
        /// </summary>
        private VdcProject project { get; set; }

        public NorleniaTopicAttributeTypeCollection()
            : base()
        {
        }

        public NorleniaTopicAttributeTypeCollection(VdcProject parent)
            : base()
        {
            this.project = parent;
        }

        public void XmlSerialize(System.Xml.XmlElement parentelement, string newelementname, Serializer serializer, bool replaceobjectwithreference, System.ComponentModel.AttributeCollection attributes, FileInfo projectFileInfo)
        {
            CaldaRel.Serializer.XmlSerializeList(parentelement, newelementname, serializer, this, replaceobjectwithreference, projectFileInfo);
        }

        /// <summary>
        /// Returns null when the deserialized list is not of this collection type.
        /// </summary>
        public IVdcObject XmlDeSerialize(System.Xml.XmlElement xmlelement, Serializer serializer, AttributeCollection attributes, FileInfo projectFileInfo)
        {
            object oList = CaldaRel.Serializer.XmlDeSerializeList(this.GetType(), xmlelement, serializer, attributes, projectFileInfo);
            if (oList is NorleniaTopicAttributeTypeCollection)
            {
                return (IVdcObject)oList;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Rebinds to the singleton project and registers the collection in its store.
        /// </summary>
        public void DoAtProjectLoad()
        {
            this.project = VdcProject.Instance;
            VdcProject.Instance.Store.Add(this);
        }

        public void DoAtProjectSave()
        {
        }

        private void InvokePropertyChangedEvent(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(sender, e);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The copies have a null owner and the clone has no project, so Add2 or Remove2 on the
        /// clone touch no topics.
        /// </summary>
        public object Clone()
        {
            NorleniaTopicAttributeTypeCollection result = new NorleniaTopicAttributeTypeCollection();
            foreach (CaldaRel.Topics.TopicAttribute item in this)
            {
                result.Add(new TopicAttribute(null, item.Name, item.DoubleValue, item.StringValue, item.DateValueLocal, item.Type));
            }                

            return result;
        }

        /// <summary>
        /// Adds the definition to this list only, unlike Add2, which also updates every topic.
        /// </summary>
        public new void Add(TopicAttribute ta)
        {
            base.Add(ta);
        }

        public void AddedToStore()
        {
        }

        public void Add2(TopicAttribute ta)
        {
            AddRemove(true, ta);
        }

        public void Remove2(TopicAttribute ta)
        {
            AddRemove(false, ta);
        }

        /// <summary>
        /// A removal matches by Name only, ignores the type and drops the first match. When nothing
        /// matches, the list is left unchanged, but the topics are still searched.
        /// </summary>
        public void AddRemove(bool bAdd, TopicAttribute ta)
        {
            if(bAdd)
                Add(ta);
            else
            {
                for (int i = 0; i < Count; i++)
                {
                    if (ta.Name == this[i].Name)
                    {
                        RemoveAt(i);
                        break;
                    }
                }
            }

            if (project != null)
            {
                // The topics are collected into a list before the loop, so the loop runs over a
                // fixed snapshot of the store.
                List<Topic> topics = project.Store.Where(x => x is Topic).Cast<Topic>().ToList();
                foreach (Topic topic in topics)
                {
                    if (bAdd)
                    {
                        // Each topic gets its own attribute built from the definition and owned by
                        // that topic.
                        topic.Attributes.Add(new TopicAttribute(topic, ta));

                        if (!topic.IsDirty())
                            topic.SetDirty(true);
                        topic.UpdateModified(null);
                    }
                    if (!bAdd)
                    {
                        for (int i = 0; i < topic.Attributes.Count; i++)
                        {
                            if ((topic.Attributes[i].Name == ta.Name))
                            {
                                topic.Attributes.RemoveAt(i);
                                if (!topic.IsDirty())
                                    topic.SetDirty(true);
                                topic.UpdateModified(null);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletions run before additions, so an attribute named in both lists is removed
        /// everywhere and then added back. With bSyncronizeWithCollaboration set, the recorded
        /// deletions are cleared. Otherwise each deletion's name and type is recorded for the
        /// collaboration project.
        /// </summary>
        public void Update(NorleniaTopicAttributeTypeCollection added, NorleniaTopicAttributeTypeCollection deleted, bool bSyncronizeWithCollaboration)
        {
            if (bSyncronizeWithCollaboration) //delete all of them, will be used only when other part adds us to the collab project
            {
                CollaborationProjectInfo.CurrentProjectInfo.deletedTopicAttributes = null;
            }
            else
            {
                if (!CollaborationProjectInfo.CurrentProjectInfo.IsEmptyConfig())  //do not sync when no collaboration project setted yet
                {
                    // The record list is created only when there is something to record; with no
                    // deletions the loop below never touches a null list.
                    if (deleted.Count > 0 && CollaborationProjectInfo.CurrentProjectInfo.deletedTopicAttributes == null)
                        CollaborationProjectInfo.CurrentProjectInfo.deletedTopicAttributes = new List<DeletedTopicAttributeInfo>();
                    List<DeletedTopicAttributeInfo> del = CollaborationProjectInfo.CurrentProjectInfo.deletedTopicAttributes;
                    foreach (TopicAttribute item in deleted)
                    {
                        del.Add(new DeletedTopicAttributeInfo(item.Name, item.Type.ToString()));
                    }
                }
            }
            foreach (TopicAttribute item in deleted)
            {
                Remove2(item);
            }
            foreach (TopicAttribute item in added)
            {
                Add2(item);
            }
        }

        /// <summary>
        /// Native editor for the topic format; the XML travels both ways as a BSTR, and the result
        /// tells whether the edit was accepted.
        /// </summary>
        [DllImport("3DView.dll")]
        private static extern bool TopicFormatEdit(IntPtr handle, [MarshalAs(UnmanagedType.BStr)] ref string xmlData);

        /// <summary>
        /// Reads a format from the given marker file, or is called with no file to read the native
        /// side's current format.
        /// </summary>
        [DllImport("3DView.dll")]
        [return: MarshalAs(UnmanagedType.BStr)] 
        private static extern string getTopicFormat([MarshalAs(UnmanagedType.BStr)] string file2Load = null);

        /// <summary>
        /// Pushes a format to the native side; on false, errorInfo holds the reason.
        /// </summary>
        [DllImport("3DView.dll")]
        private static extern bool setTopicFormat([MarshalAs(UnmanagedType.BStr)] string xmlData, [MarshalAs(UnmanagedType.BStr)] ref string errorInfo);

        /// <summary>
        /// bToCsSide == true: copy from Magnet to Cs
        /// </summary>
        public bool SyncTopicFormat(bool bToCsSide, bool bResetTopicFormat = false, string topicFormatUpdateXml = null, string markersFormatFile = null, bool bUpdateTopics = false)
        {
            TopicFormat topicFormat = VdcProject.Instance.TopicFormat;

            if (bToCsSide)
            {
                bool bTopicFormatChanged = false;

                if (topicFormatUpdateXml != null)
                    topicFormat = (TopicFormat)GenericsSerializer.FromXmlString(topicFormatUpdateXml, typeof(TopicFormat));

                // A reset with no marker file falls back to marker_config.xml in the user texture
                // library. When that file is missing, an empty format is pushed to the native side
                // and used instead.
                if (bResetTopicFormat || markersFormatFile != null)
                {
                    if (markersFormatFile == null)
                    {
                        string userFolder = VdcProject.UserTextureLibraryPath;
                            
                        markersFormatFile = userFolder + "\\marker_config.xml";
                    }

                    string errorInfo = "";
                    if (File.Exists(markersFormatFile) == false)
                        markersFormatFile = null;

                    if (markersFormatFile != null)
                    {
                        string markerformat = getTopicFormat(markersFormatFile);

                        topicFormat = (TopicFormat)GenericsSerializer.FromXmlString(markerformat, typeof(TopicFormat));
                    }
                    else
                    {                        
                        topicFormat = new TopicFormat();

                        if (setTopicFormat(GenericsSerializer.ToXmlString(topicFormat, true), ref errorInfo) == false)
                        {
                            FlexibleMessageBoxNS.FlexibleMessageBox.ShowError("Topic attributes cannot be updated (#1): " + errorInfo);
                            return false;
                        }
                    }
                }


                //get the data from the Magnet side
                if (CollaborationProjectInfo.CurrentProjectInfo.deletedTopicAttributes == null)
                    CollaborationProjectInfo.CurrentProjectInfo.deletedTopicAttributes = new List<DeletedTopicAttributeInfo>();

                foreach (TopicAttributeFormat taf in topicFormat.topicAttributeFormat)
                {
                    // Each entry is matched by its old name and type, so renamed or retyped
                    // entries still find their existing definition.
                    CaldaRel.Topics.TopicAttribute ta = this.Where(x => x.Name == taf.old_columnName && x.Type.ToString() == taf.old_columnType).FirstOrDefault();

                    if (taf.IsDeleted())
                    {
                        if (ta == null)
                            continue;

                        // A plain Remove changes only this list; the topics keep their attribute
                        // here.
                        Remove(ta);
                        CollaborationProjectInfo.CurrentProjectInfo.deletedTopicAttributes.Add(new DeletedTopicAttributeInfo(ta.Name, ta.Type.ToString()));                        
                    }
                    else if (taf.IsRenamedOrRetyped() && ta != null)
                    {
                        // A rename is recorded as deletion of the old name and type, and the same
                        // object is then renamed in place.
                        CollaborationProjectInfo.CurrentProjectInfo.deletedTopicAttributes.Add(new DeletedTopicAttributeInfo(ta.Name, ta.Type.ToString()));
                        ta.Name = taf.columnName;
                        // Enum.Parse throws if columnType is not a member name of
                        // TopicAttribute.Types.
                        ta.Type = (TopicAttribute.Types)Enum.Parse(typeof(TopicAttribute.Types), taf.columnType);

                        ta.creationDate = DateTime.UtcNow; //to update GUI...
                    }
                    else
                    {
                        // Reached also when a renamed entry had no old match; it then looks up the
                        // new name and creates the definition if it is missing.
                        ta = this.Where(x => x.Name == taf.columnName && x.Type.ToString() == taf.columnType).FirstOrDefault();
                        if (ta == null)
                        {
                            ta = new TopicAttribute(null)
                            {
                                Name = taf.columnName,
                                Type = taf.getType()
                            };

                            // Only this path sets bTopicFormatChanged, so the store reset below is
                            // raised only when topics were changed.
                            if (bUpdateTopics)
                            {
                                Add2(ta);
                                bTopicFormatChanged = true;
                            }
                            else
                                Add(ta);
                        }
                    }
                }

                //now load the new topic format
                if (topicFormatUpdateXml != null)
                    topicFormat = (TopicFormat)GenericsSerializer.FromXmlString(getTopicFormat(), typeof(TopicFormat));

                topicFormat.ResetOldValues();
                VdcProject.Instance.TopicFormat = topicFormat;

                if (bTopicFormatChanged)
                {
                    TopicFormatUpdated();
                }
            }
            else
            {
                //C#->Magnet
                string errorInfo = "";
                // Builds a fresh format in this list's order. Each existing format entry with the
                // same name and type is reused so its other settings survive, and unmatched
                // attributes get new entries.
                TopicFormat tfNew = new TopicFormat();
                foreach (CaldaRel.Topics.TopicAttribute attr in this)
                {
                    TopicAttributeFormat taf = null;

                    if (topicFormat != null)
                        taf = topicFormat.topicAttributeFormat.Where(x => x.columnName == attr.Name && x.columnType == attr.Type.ToString()).FirstOrDefault();

                    if (taf == null)
                        taf = new TopicAttributeFormat() { columnName = attr.Name, columnType = attr.Type.ToString() };
                    
                    tfNew.topicAttributeFormat.Add(taf);
                }

                if (setTopicFormat(GenericsSerializer.ToXmlString(tfNew, true), ref errorInfo) == false)
                {
                    // On rejection the project's format is left unchanged and false is returned.
                    FlexibleMessageBoxNS.FlexibleMessageBox.ShowError("Topic attributes cannot be updated: " + errorInfo);
                    return false;
                }

                VdcProject.Instance.TopicFormat = tfNew;
            }

            return true;
        }

        /// <summary>
        /// The current state is pushed to the native side and the topics are synced before the
        /// editor opens. If the editor returns false, nothing is pulled back, but the push has
        /// already happened. The debugger check breaks when any topic's attribute count differs
        /// from the format or from this list.
        /// </summary>
        public void ChangeTopicFormatDialog(IntPtr hwnd)
        {
            SyncTopicFormat(false);
            VdcProject.Instance.SyncTopics(false, Topic.ETopicUpdateLevel.Heading | Topic.ETopicUpdateLevel.TopicAttributes | Topic.ETopicUpdateLevel.Marker);

            string tf = "";
            if (TopicFormatEdit(hwnd, ref tf))
            { 
                SyncTopicFormat(true, false, tf);
                VdcProject.Instance.SyncTopics(true, Topic.ETopicUpdateLevel.TopicAttributes);

                //check sync
                if (DevelopmentSpeedUpHelpers.IsDeveloper() && Debugger.IsAttached)
                {
                    foreach (var topic in VdcProject.Instance.Topics)
                        if (topic.Attributes.Count != VdcProject.Instance.TopicFormat.topicAttributeFormat.Count || topic.Attributes.Count != this.Count)
                            Debugger.Break();
                }

                TopicFormatUpdated();
                VdcProject.Instance.MagnetLiveSyncManager?.TopicFormatChanged();
            }            
        }

        public void TopicFormatUpdated()
        {
            //collection changed, not only the topic format
            VdcProject.Instance.Store.RaiseOnStoreChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Gives "&lt;None&gt;" when empty; otherwise the names joined by commas, for example
        /// "Depth, Owner".
        /// </summary>
        public override string ToString()
        {
            string result = "";
            if(Count == 0)
                return "<None>";

            foreach (TopicAttribute item in this)
            {
                if (result != "") result += ", ";
                result += item.Name;
            }
            return result;
        }
    }
}
