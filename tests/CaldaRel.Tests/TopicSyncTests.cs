/*
 * Tests topic merging with CompareUpdateList, which updates a local list of topics from a server
 * list. The generation count decides whether the server's topic is taken, and each attribute's
 * Modified time decides which side's value stays. It also checks how a topic format from the 3D
 * module renames, retypes, deletes and adds attribute definitions and records the removed ones.
 * The remaining tests cover how viewpoint requests reach their topic, and value equality of
 * viewpoints, key frames and screenshots. Each test starts from a fresh project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CaldaRel.Geometry;
using CaldaRel.Topics;
using TopicFormatNS;
using VdcObjects;
using Xunit;

namespace CaldaRel.Tests
{
    /// <summary>
    /// The rules under topic merges, topic format changes from the 3D module, and viewpoints.
    /// </summary>
    public class TopicSyncTests : FreshProject
    {
        [Fact]
        public void NewerSideWinsPerTopicAndPerAttribute()
        {
            var defs = VdcProject.Instance.TopicAttributes;
            defs.Add2(new TopicAttribute(null) { Name = "Cost", Type = TopicAttribute.Types.Number });
            defs.Add2(new TopicAttribute(null) { Name = "Note", Type = TopicAttribute.Types.Text });
            // Due is defined but is on no topic; after the merge the local topic has it too.
            defs.Add2(new TopicAttribute(null) { Name = "Due", Type = TopicAttribute.Types.Date });
            var local = TopicTests.AddTopic("Leak", new TopicAttribute(null, "Cost", 1.0), new TopicAttribute(null, "Note", "local"));
            // The clone starts at the local topic's generation count, so at first the two tie.
            var server = (Topic)local.DeepClone();
            server.Heading = "Roof leak";
            server.GetTopicAttributeByName("Cost").DoubleValue = 2;
            // The server's Cost is a minute newer than the local one and its Note a minute older,
            // so a merge should take Cost from the server and keep the local Note.
            server.GetTopicAttributeByName("Cost").Modified = DateTime.UtcNow.AddMinutes(1);
            server.GetTopicAttributeByName("Note").StringValue = "server";
            server.GetTopicAttributeByName("Note").Modified = DateTime.UtcNow.AddMinutes(-1);
            local.GetTopicAttributeByName("Note").Modified = DateTime.UtcNow;

            // An equal generation keeps the local topic.
            var locals = new List<Topic> { local };
            Assert.True(locals.CompareUpdateList(new List<Topic> { server }, typeof(Topic)));
            Assert.Equal("Leak", local.Heading);

            // A newer generation takes the server's topic, and each attribute from the newer side.
            server.GenCount = local.GenCount + 1;
            // With the server one generation ahead, the heading comes from the server, and each
            // attribute comes from whichever side changed it later.
            Assert.True(locals.CompareUpdateList(new List<Topic> { server }, typeof(Topic)));
            Assert.Equal(new object[] { "Roof leak", 2.0, "local" }, new object[] { local.Heading, local.GetTopicAttributeByName("Cost").DoubleValue, local.GetTopicAttributeByName("Note").StringValue });
            Assert.Equal(new[] { "Cost", "Note", "Due" }, local.Attributes.Select(x => x.Name));
            // Every attribute on the merged topic points back to the local topic, including those
            // whose values came from the server.
            Assert.All(local.Attributes, x => Assert.Same(local, x._owner));
        }

        [Fact]
        public void AttributeMissingLocallyComesWithTheServerValue()
        {
            var defs = VdcProject.Instance.TopicAttributes;
            defs.Add2(new TopicAttribute(null) { Name = "Cost", Type = TopicAttribute.Types.Number });
            defs.Add2(new TopicAttribute(null) { Name = "Note", Type = TopicAttribute.Types.Text });
            var local = TopicTests.AddTopic("Leak", new TopicAttribute(null, "Cost", 1.0));
            var server = (Topic)local.DeepClone();
            // Note exists only on the server copy, and its owner is the server topic.
            server.Attributes.Add(new TopicAttribute(server, "Note", "from server"));

            Assert.True(new List<Topic> { local }.CompareUpdateList(new List<Topic> { server }, typeof(Topic)));
            Assert.Equal("from server", local.GetTopicAttributeByName("Note").StringValue);
            // The new attribute is owned by the local topic, not the server one.
            Assert.Same(local, local.GetTopicAttributeByName("Note")._owner);
        }

        [Fact]
        public void PreferredServerListRemovesLocalTopicsButKeepsNewComments()
        {
            var a = TopicTests.AddTopic("A");
            var b = TopicTests.AddTopic("B");
            var serverA = (Topic)a.DeepClone();
            // Only serverA is newer; b has no server counterpart.
            serverA.GenCount = a.GenCount + 1;
            var serverC = new Topic { Heading = "C" };
            a.Comments.Add(new Comment { Text = "not sent yet" });
            var locals = new List<Topic> { a, b };

            // PreferSecond lets the server list decide membership and order: b is dropped, C is
            // added first, and A is updated.
            Assert.True(locals.CompareUpdateList(new List<Topic> { serverC, serverA }, typeof(Topic), TopicSync.DataPreference.PreferSecond));
            Assert.Equal(new[] { "C", "A" }, locals.Select(x => x.Heading));
            // The server's C is copied in rather than shared.
            Assert.NotSame(serverC, locals[0]);
            // The local comment not yet sent stays on A after A takes the server's data.
            Assert.Equal(new[] { "not sent yet" }, a.Comments.Select(x => x.Text));
        }

        [Fact]
        public void FormatFromThe3dModuleRenamesRetypesAndDeletes()
        {
            var defs = VdcProject.Instance.TopicAttributes;
            foreach (var name in new[] { "Cost", "Due", "Note", "Old" })
                defs.Add(new TopicAttribute(null) { Name = name, Type = TopicAttribute.Types.Text });
            var format = new TopicFormat();
            // Each column gives the new name, old name, new type and old type; an empty old name
            // marks an added column and an empty new name a deleted one.
            Action<string, string, string, string> column = (name, oldName, type, oldType) =>
                format.topicAttributeFormat.Add(new TopicAttributeFormat { columnName = name, old_columnName = oldName, columnType = type, old_columnType = oldType, valueEnums = new List<EnumValueInfo>() });
            // Cost is renamed to Price, Due is retyped from Text to Date, Note is unchanged, Old
            // is deleted and Owner is added.
            column("Price", "Cost", "Text", "Text");
            column("Due", "Due", "Date", "Text");
            column("Note", "Note", "Text", "Text");
            column("", "Old", "Text", "Text");
            column("Owner", "", "Text", "");
            Assert.True(format.topicAttributeFormat[0].IsRenamedOrRetyped() && format.topicAttributeFormat[1].IsRenamedOrRetyped());
            Assert.False(format.topicAttributeFormat[2].IsRenamedOrRetyped() || format.topicAttributeFormat[4].IsRenamedOrRetyped());
            Assert.True(format.topicAttributeFormat[3].IsDeleted());

            // The format goes in as an XML string in the third argument.
            Assert.True(defs.SyncTopicFormat(true, false, ZenraFen.GenericsSerializer.ToXmlString(format, true)));
            Assert.Equal(new[] { "Price Text", "Due Date", "Note Text", "Owner Text" }, defs.Select(x => x.Name + " " + x.Type));
            // The removed definitions are recorded under their old names and types: Cost for the
            // rename, Due for the retype from Text, and Old for the deletion.
            Assert.Equal(new[] { "Cost Text", "Due Text", "Old Text" }, CollaborationProjectInfo.CurrentProjectInfo.deletedTopicAttributes.Select(x => x.name + " " + x.type));
        }

        [Fact]
        public void ViewpointRequestsReachTheTopicAlsoOnAReset()
        {
            var topic = new Topic();
            var comment = new Comment();
            topic.Comments.Add(comment);
            var requests = new List<Viewpoint>();
            // Each request raised by a viewpoint under one of the topic's comments lands here.
            topic.OnRequestViewpointOperation += (s, e) => requests.Add(e.RequestingViewpoint);
            var vp = new Viewpoint { VmRequest = Viewpoint.VmRequestType.kRestoreView };
            comment.Viewpoints.Add(new Viewpoint());
            comment.Viewpoints.Add(vp);
            // vp's request reaches the topic once when vp is added and again on ResetBindings,
            // giving vp twice; the plain viewpoint raises none.
            comment.Viewpoints.ResetBindings();
            Assert.Equal(new[] { vp, vp }, requests);
        }

        [Fact]
        public void EmptyViewpointClonesAndCamerasCompareByValue()
        {
            var copy = (Viewpoint)new Viewpoint { ClipPlanes = "0 0 1 -2" }.Clone();
            // A viewpoint with no camera or screenshot clones with both still null and keeps its
            // clip planes.
            Assert.Equal(new object[] { null, null, "0 0 1 -2" }, new object[] { copy.Camera, copy.Screenshot, copy.ClipPlanes });

            var a = new KeyFrame { X = 1, T = 1, tilt = new VdcPoint3D(0, 0, 1) };
            var b = new KeyFrame { X = 1, T = 2, tilt = new VdcPoint3D(0, 0, 1) };
            // Key frames that differ only in T are equal and have equal hashes, so T is left out
            // of the comparison; tilt is part of it.
            Assert.True(a.Equals(b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            b.tilt = new VdcPoint3D(0, 1, 0);
            Assert.False(a.Equals(b));

            // A high quality screenshot equals only another one of the same file.
            var shot = new VdcImportTopicScreenshot { Filename = "a.png" };
            // A screenshot equals another with the same file name, but not null and not a plain
            // import object.
            Assert.Equal(new[] { true, false, false }, new[] { shot.Equals(new VdcImportTopicScreenshot { Filename = "a.png" }), shot.Equals(null), shot.Equals(new VdcImportBaseObject()) });
        }
    }
}
