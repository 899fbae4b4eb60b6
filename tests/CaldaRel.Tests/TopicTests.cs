/*
 * Exercises the topic model on the shared project singleton. AddTopic puts topics into
 * VdcProject.Instance.Store. Attribute definitions in VdcProject.Instance.TopicAttributes are
 * pushed to every topic, and the store is written to an XML tree and read back from it. Further
 * tests cover typed attribute values, merging with a newer server copy, viewpoints captured from
 * and restored to View3d, host commands forwarded to the form in VdcProject.dynSketchForm, and the
 * per-field history of local and server values. Every test reads and changes the same
 * VdcProject.Instance, so the order of steps inside a test matters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using CaldaRel.Geometry;
using CaldaRel.Topics;
using Xunit;

namespace CaldaRel.Tests
{
    /// <summary>
    /// Topic jobs J11 to J18 as the host program calls them, on a fresh project each.
    /// </summary>
    public class TopicTests : FreshProject
    {
        /// <summary>A topic given attributes of its own takes no others from the definitions.</summary>
        internal static Topic AddTopic(string heading, params TopicAttribute[] attributes)
        {
            // The constructor flag is true only when the params array is empty, so this expression
            // picks which of the two kinds of topic is made.
            var topic = new Topic(attributes.Length == 0) { Heading = heading };
            foreach (var ta in attributes)
            {
                // The owner link is set before the attribute joins the list. The load test checks
                // that this back reference is rebuilt after a round trip.
                ta._owner = topic;
                topic.Attributes.Add(ta);
            }
            // Adding to the store makes the topic part of the project, so the save below and
            // VdcProject.Instance.Topics in later tests see it.
            VdcProject.Instance.Store.Add(topic);
            return topic;
        }

        [Fact]
        public void TopicIsSavedAndLoadedWithTheProject()
        {
            VdcProject.Instance.TopicAttributes.Add2(new TopicAttribute(null) { Name = "Cost", Type = TopicAttribute.Types.Number });
            var topic = AddTopic("Leak");
            topic.Description = "Roof";
            topic.marker = new VdcPoint3D(1, 2, 3);
            topic.GetTopicAttributeByName("Cost").DoubleValueAsString = "2.5";
            // Comments are added newest first on purpose. After loading, SortComments must put
            // them in posted order, earlier before later.
            topic.Comments.Add(new Comment { Text = "later", Posted = new DateTime(2020, 2, 1, 0, 0, 0, DateTimeKind.Utc) });
            topic.Comments.Add(new Comment { Text = "earlier", Posted = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc) });
            // A 4 by 3 screenshot lets the reloaded viewpoint be checked by its width alone.
            topic.viewpoints.Add(new Viewpoint { Camera = new KeyFrame { X = 1, LZ = 2 }, ClipPlanes = "0 0 1 -2", Screenshot = new Bitmap(4, 3) });

            // As ProjectLoader saves the store and opens it again.
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), "TopicTests.vmpx"));
            // The root element is built in memory, and the same element and file are handed to
            // both calls, so deserializing reads exactly the tree that serializing wrote.
            var doc = new XmlDocument();
            var root = (XmlElement)doc.AppendChild(doc.CreateElement("Vdc"));
            new Serializer().Serialize(root, VdcProject.Instance.Store, file);
            var store = (VdcStore)new Serializer().DeSerialize(root, file);

            // The definitions travel inside the store as a NorleniaTopicAttributeTypeCollection
            // entry. Exactly one such collection, holding only Cost, must come back.
            Assert.Equal("Cost", store.OfType<NorleniaTopicAttributeTypeCollection>().Single().Single().Name);
            var back = store.OfType<Topic>().Single();
            back.SortComments();
            // Id, heading, description, the parsed Cost value 2.5 and the marker's z of 3 are
            // compared as one array, so a mismatch reports every field at once.
            Assert.Equal(new object[] { topic.Id, "Leak", "Roof", 2.5, 3.0 }, new object[] { back.Id, back.Heading, back.Description, back.Attributes.Single().DoubleValue, back.marker.z });
            // The loaded attribute must point back at the loaded topic, not at the original.
            Assert.Same(back, back.Attributes.Single()._owner);
            Assert.Equal(new[] { "earlier", "later" }, back.Comments.Select(c => c.Text));
            var vp = back.Viewpoints.Single();
            // The camera prints as seven space-separated numbers. X = 1 comes first and LZ = 2
            // comes sixth, giving "1 0 0 0 0 2 0".
            Assert.Equal(new object[] { "1 0 0 0 0 2 0", "0 0 1 -2", 4 }, new object[] { vp.Camera.ToString(), vp.ClipPlanes, vp.Screenshot.Width });
        }

        [Fact]
        public void TypedAttributesTakeAndGiveTheirValues()
        {
            var topic = AddTopic("Leak");
            // AddAttributeWithTypeFix reports kAddedOk for a name the topic does not yet have.
            // Here it adds a Cost number with no value and a Due date.
            Assert.Equal(Topic.eAttributeFixResult.kAddedOk, topic.AddAttributeWithTypeFix(new TopicAttribute(null, "Cost", (double?)null)));
            Assert.Equal(Topic.eAttributeFixResult.kAddedOk, topic.AddAttributeWithTypeFix(new TopicAttribute(null, "Due", new DateTime(2020, 3, 4, 0, 0, 0, DateTimeKind.Utc))));
            // DateTime equality ignores Kind, so this compares only the stored calendar date and
            // time.
            Assert.Equal(new DateTime(2020, 3, 4), topic.GetTopicAttributeByName("Due").DateValue);

            var cost = topic.GetTopicAttributeByName("Cost");
            // The text carries spaces and a comma as decimal mark, yet GetValue must return 1.5.
            cost.DoubleValueAsString = " 1,5 ";
            Assert.Equal(1.5, cost.GetValue());
            // On a number attribute, a null type with non-numeric text fails. Naming the Text type
            // stores the text in StringValue, while DoubleValue and the Number type stay as they
            // were.
            Assert.False(cost.SetValue(null, "much"));
            Assert.True(cost.SetValue(TopicAttribute.Types.Text, "much"));
            Assert.Equal(new object[] { 1.5, "much", TopicAttribute.Types.Number }, new object[] { cost.DoubleValue, cost.StringValue, cost.Type });

            var due = topic.GetTopicAttributeByName("Due");
            // An ISO date string is accepted by a date attribute. It comes back in the current
            // culture's short date format, and DateValueLocal is that same day.
            Assert.True(due.SetValue(null, "2021-05-06"));
            Assert.Equal(new DateTime(2021, 5, 6).ToString("d"), due.GetValueAsString());
            Assert.Equal(new DateTime(2021, 5, 6), due.DateValueLocal);

            // Merging adds what is missing and, when the source overwrites, copies differing values.
            var other = new Topic();
            // other is never added to the store; its attributes name it as their owner.
            other.Attributes.Add(new TopicAttribute(other, "Cost", 7.0));
            other.Attributes.Add(new TopicAttribute(other, "Note", "see roof"));
            // Without overwrite the merge reports 1 and Cost keeps 1.5. With overwrite it reports
            // 2 and Cost takes the source's 7.0.
            Assert.Equal(1, topic.MergeAttributesFromTopic(other, false));
            Assert.Equal(1.5, cost.DoubleValue);
            Assert.Equal(2, topic.MergeAttributesFromTopic(other, true));
            Assert.Equal(new object[] { 7.0, "see roof" }, new object[] { cost.DoubleValue, topic.GetTopicAttributeByName("Note").StringValue });
            // Lookup by name is case-sensitive, so "note" finds nothing.
            Assert.Null(topic.GetTopicAttributeByName("note"));
        }

        [Fact]
        public void DefinitionsReachEveryTopic()
        {
            // Add2 on the shared definitions updates topics already in the store. That is why
            // topic a, made before any definition, ends with both Cost and Due in definition
            // order.
            var defs = VdcProject.Instance.TopicAttributes;
            var a = AddTopic("A");
            defs.Add2(new TopicAttribute(null) { Name = "Cost", Type = TopicAttribute.Types.Number });
            defs.Add2(new TopicAttribute(null) { Name = "Due", Type = TopicAttribute.Types.Date });
            Assert.Equal(new[] { "Cost", "Due" }, a.Attributes.Select(x => x.Name));
            // Receiving definitions marks the topic dirty.
            Assert.True(a.IsDirty());

            // An imported topic: its own attribute joins the definitions, and its attributes follow them.
            var b = new Topic();
            b.Attributes.Add(new TopicAttribute(b, "Local", "x"));
            b.UpdateTopicAttributeList(true);
            Assert.Equal(new[] { "Cost", "Due", "Local" }, defs.Select(x => x.Name));
            Assert.Equal(new[] { "Cost", "Due", "Local" }, a.Attributes.Select(x => x.Name));
            Assert.Equal(new[] { "Cost", "Due", "Local" }, b.Attributes.Select(x => x.Name));
            // The attributes b received from the definitions are b's own objects, with b as owner.
            Assert.All(b.Attributes, x => Assert.Same(b, x._owner));
            VdcProject.Instance.Store.Add(b);

            // Deletions are recorded for the collaboration project it is linked to.
            CollaborationProjectInfo.CurrentProjectInfo.mainProjectName = "Site";
            CollaborationProjectInfo.CurrentProjectInfo.projectName = "Block A";
            // Update takes the additions and the deletions in one call. Deleting Cost (defs[0])
            // and adding Owner leaves Due, Local, Owner.
            var added = new NorleniaTopicAttributeTypeCollection();
            added.Add(new TopicAttribute(null) { Name = "Owner", Type = TopicAttribute.Types.Text });
            var deleted = new NorleniaTopicAttributeTypeCollection();
            deleted.Add(defs[0]);
            defs.Update(added, deleted, false);
            Assert.Equal(new[] { "Due", "Local", "Owner" }, b.Attributes.Select(x => x.Name));
            Assert.Equal("Cost Number", string.Join(";", CollaborationProjectInfo.CurrentProjectInfo.deletedTopicAttributes.Select(x => x.name + " " + x.type)));
            // Remove2 gets a fresh object holding only the name Due, yet it removes the definition
            // and topic a's attribute, so removal matches by name.
            defs.Remove2(new TopicAttribute(null) { Name = "Due" });
            Assert.Equal(new[] { "Local", "Owner" }, a.Attributes.Select(x => x.Name));

            // A topic of the project gets an attribute of its own: it joins the definitions once.
            b.Attributes.Add(new TopicAttribute(b, "Extra", "y"));
            b.UpdateTopicAttributeList(true);
            Assert.Equal(new[] { "Local", "Owner", "Extra" }, defs.Select(x => x.Name));
            Assert.Equal(new[] { "Local", "Owner", "Extra" }, b.Attributes.Select(x => x.Name));
            Assert.Equal("y", b.GetTopicAttributeByName("Extra").StringValue);
        }

        [Fact]
        public void FormatRoundTripsThroughThe3dModule()
        {
            var defs = VdcProject.Instance.TopicAttributes;
            defs.Add(new TopicAttribute(null) { Name = "Cost", Type = TopicAttribute.Types.Number });
            // SyncTopicFormat(false) writes the definitions into VdcProject.Instance.TopicFormat,
            // where the Cost column keeps its type name, Number, and is not marked deleted.
            Assert.True(defs.SyncTopicFormat(false));
            var format = VdcProject.Instance.TopicFormat;
            Assert.Equal("Number", format.Find(defs[0]).columnType);
            Assert.False(format.Find(defs[0]).IsDeleted());

            // The same format comes back from the 3D side and changes nothing.
            Assert.True(defs.SyncTopicFormat(true));
            Assert.Equal("Cost", defs.Single().Name);
        }

        [Fact]
        public void NewerTopicWinsTheMerge()
        {
            var local = AddTopic("Leak");
            // The server copy is made newer by a changed heading, an extra comment and a GenCount
            // one higher than the local one.
            var server = (Topic)local.DeepClone();
            server.Heading = "Roof leak";
            server.Comments.Add(new Comment { Text = "fixed" });
            server.GenCount = local.GenCount + 1;
            var locals = new List<Topic> { local };
            // With these explicit options CompareUpdateList returns false and changes nothing. The
            // call with default options below returns true and copies the server's heading and
            // comment into the local topic.
            Assert.False(locals.CompareUpdateList(new List<Topic> { server }, typeof(Topic), TopicSync.DataPreference.PreferNone, TopicSync.BehaviorKind.None, "", true));

            Assert.True(locals.CompareUpdateList(new List<Topic> { server }, typeof(Topic)));
            Assert.Equal(new object[] { "Roof leak", "fixed" }, new object[] { local.Heading, local.Comments.Single().Text });
            // After the merge, CompareWith returns true for the local topic and the server copy.
            Assert.True(local.CompareWith(server));
        }

        [Fact]
        public void ViewpointKeepsAndRestoresTheView()
        {
            var topic = AddTopic("Leak");
            // Camera and clip planes are set on View3d first, because UpdateViewpoint captures
            // them from there.
            View3d.SetCameraPosition(new KeyFrame { X = 1, Y = 2, Z = 3 }, true);
            View3d.SetClipPlaneString("0 0 1 -2");
            // UpdateViewpoint(true, false) adds a viewpoint, marks the topic dirty and writes a
            // high-quality screenshot file. The base64 screenshot string must decode to an image
            // of the same size.
            Assert.True(topic.UpdateViewpoint(true, false));
            Assert.True(topic.IsDirty());
            var vp = topic.Viewpoints.Single();
            Assert.True(File.Exists(vp.GetHighQualityScreenshotPath()));
            Assert.Equal(vp.Screenshot.Size, Helpers.Base64StringToImage(vp.ScreenshotAsString).Size);

            // Clone gives the copy its own Id but the same camera and clip planes.
            var copy = (Viewpoint)vp.Clone();
            Assert.NotEqual(vp.Id, copy.Id);
            Assert.Equal(new object[] { "1 2 3 0 0 0 0", "0 0 1 -2" }, new object[] { copy.Camera.ToString(), copy.ClipPlanes });

            // The view is cleared so the test can show that Activate restores the stored camera
            // and clip planes and also selects the topic.
            View3d.SetCameraPosition(new KeyFrame(), true);
            View3d.SetClipPlaneString("");
            topic.Activate();
            Assert.True(topic.IsSelected);
            Assert.Equal("1 2 3 0 0 0 0", View3d.GetCameraPosition().ToString());
            Assert.Equal("0 0 1 -2", View3d.GetClipPlaneString());
            // Removes the screenshot file that UpdateViewpoint wrote.
            File.Delete(vp.GetHighQualityScreenshotPath());
        }

        /// <summary>The host's main form, with the members Topic calls on it.</summary>
        public class HostForm
        {
            /// <summary>
            /// Each forwarded command is logged as text, so the test can assert the commands and
            /// their order.
            /// </summary>
            public List<string> Calls = new List<string>();
            public TopicPanel topicPanelControl21;
            public HostForm() { topicPanelControl21 = new TopicPanel { Form = this }; }
            /// <summary>
            /// Single throws unless exactly one topic is selected. So EditTopic must select its
            /// topic before it calls this.
            /// </summary>
            public void showTopicEditor(bool bShow) { Calls.Add("edit " + VdcProject.Instance.Topics.Single(t => t.IsSelected).Heading); }
            public void UpdateTopicThumbnails(List<Topic> topics) { Calls.Add("thumbnails " + topics.Count); }
        }

        /// <summary>
        /// Receives the delete command for the host form. It logs the call and removes the topic
        /// from the store, which is how the test sees the deletion in VdcProject.Instance.Topics.
        /// </summary>
        public class TopicPanel
        {
            public HostForm Form;
            public void DeleteTopic(Topic topic)
            {
                Form.Calls.Add("delete " + topic.Heading);
                VdcProject.Instance.Store.Remove(topic);
            }
        }

        [Fact]
        public void HostCommandsGoToTheHostForm()
        {
            var a = AddTopic("A");
            var b = AddTopic("B");
            a.IsSelected = true;
            b.IsSelected = true;
            // Selecting b clears a, so at most one topic is selected at a time.
            Assert.False(a.IsSelected);

            // Without a host form the commands do nothing.
            a.EditTopic();
            a.DeleteTopic();
            // Without the form, EditTopic does not even select a.
            Assert.False(a.IsSelected);

            var form = new HostForm();
            VdcProject.dynSketchForm = form;
            // With the form set, EditTopic selects a before it forwards, so showTopicEditor finds
            // exactly one selected topic and logs "edit A".
            a.EditTopic();
            // RefreshSnapshoots hands the whole topic list, here two topics, to
            // UpdateTopicThumbnails.
            Topic.RefreshSnapshoots(VdcProject.Instance.Topics);
            b.DeleteTopic();
            Assert.Equal(new[] { "edit A", "thumbnails 2", "delete B" }, form.Calls);
            Assert.Equal(new[] { a }, VdcProject.Instance.Topics);
        }

        [Fact]
        public void FieldHistoryTellsLocalFromServerValues()
        {
            var topic = AddTopic("Leak");
            topic.Description = "Roof";
            // Local sets are recorded under Environment.UserName and server sets under "server".
            // Each history lists its entries in the order they were set.
            topic.SetDescriptionFromServer("Roof, north side");
            topic.SetFromServer_Heading("Roof leak");
            topic.Text = "first";
            // Setting the same text twice leaves only one local entry.
            topic.Text = "first";
            topic.SetFromServer_Text("second");
            Assert.Equal(new[] { Environment.UserName + ":Roof", "server:Roof, north side" }, topic.Description_ValueHistory().Values().Select(x => x.Key + ":" + x.Value));
            // The heading history starts with "Leak", which AddTopic set locally.
            Assert.Equal(new[] { Environment.UserName + ":Leak", "server:Roof leak" }, topic.ValueHistory_heading().Values().Select(x => x.Key + ":" + x.Value));
            Assert.Equal(new[] { Environment.UserName + ":first", "server:second" }, topic.ValueHistory_text().Values().Select(x => x.Key + ":" + x.Value));
        }
    }
}
