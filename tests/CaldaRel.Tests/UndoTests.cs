/*
 * Checks clsUndoHistory, a static history that records topic and attribute edits, as the host
 * program drives it. The static constructor installs the button refresh once. Each test's
 * constructor clears the history and starts recording, and Dispose clears it and stops, so nothing
 * carries over between tests. InfoText reports the position as current/total, which the tests use
 * to count records. The last test also drives the two history dialogs while they are shown,
 * through a timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CaldaRel.Topics;
using CaldaRel.Undo;
using Xunit;

namespace CaldaRel.Tests
{
    /// <summary>
    /// Undo and redo of topic and attribute edits, as the host program drives them, and the two
    /// undo history dialogs.
    /// </summary>
    public class UndoTests : IDisposable
    {
        // The host hands in its undo/redo button refresh once; it reads the position from InfoText.
        static readonly List<string> sButtonStates = new List<string>();

        static UndoTests()
        {
            // The handler logs InfoText on every refresh, so a test can see when refreshes happen.
            clsUndoHistory.SetUiUpdatedEvent(() => sButtonStates.Add(clsUndoHistory.InfoText()));
        }

        public UndoTests()
        {
            clsUndoHistory.Reset(clsUndoHistory.kResetType.kClearAndStart);
            sButtonStates.Clear();
        }

        public void Dispose()
        {
            clsUndoHistory.Reset(clsUndoHistory.kResetType.kClearAndStop);
        }

        [Fact]
        public void UndoAndRedoWalkTopicEditsBackAndForth()
        {
            var topic = new Topic();
            topic.Heading = "Pump";
            topic.Heading = "Pump 2";
            // A new topic starts with the heading "New topic", and the two changes make two
            // records.
            Assert.Equal("2/2", clsUndoHistory.InfoText());

            Assert.True(clsUndoHistory.Undo());
            Assert.Equal("Pump", topic.Heading);
            Assert.True(clsUndoHistory.Undo());
            Assert.Equal("New topic", topic.Heading);
            // At position 0 Undo returns false and changes nothing.
            Assert.False(clsUndoHistory.Undo());

            Assert.True(clsUndoHistory.Redo());
            Assert.True(clsUndoHistory.Redo());
            Assert.Equal("Pump 2", topic.Heading);
            Assert.False(clsUndoHistory.Redo());
            // Redo refreshes the buttons before and after it moves.
            Assert.Equal(new[] { "1/1", "2/2", "1/2", "0/2", "0/2", "1/2", "1/2", "2/2", "2/2", "2/2" }, sButtonStates);
        }

        [Fact]
        public void NewEditCutsTheRedoList()
        {
            var topic = new Topic();
            topic.Heading = "A";
            topic.Heading = "B";
            clsUndoHistory.Undo();
            // An edit after an undo drops the undone record for B. The total stays 2, Redo has
            // nothing to reapply, and undoing C returns to A.
            topic.Heading = "C";

            Assert.Equal("2/2", clsUndoHistory.InfoText());
            Assert.False(clsUndoHistory.Redo());
            Assert.Equal("C", topic.Heading);
            clsUndoHistory.Undo();
            Assert.Equal("A", topic.Heading);
        }

        [Fact]
        public void NothingIsRecordedWhileDisabledOrStopped()
        {
            var topic = new Topic();
            // Disable and Enable nest: recording resumes only after the last Enable.
            clsUndoHistory.Disable();
            clsUndoHistory.Disable();
            topic.Heading = "a";
            clsUndoHistory.Enable();
            topic.Heading = "b";
            clsUndoHistory.Enable();
            // Neither "a" nor "b" was recorded, because the second Enable only came after "b".
            Assert.Equal("0/0", clsUndoHistory.InfoText());

            // A topic read while a project loads records nothing.
            var doc = new XmlDocument();
            doc.LoadXml("<topic heading=\"Loaded\" />");
            // XmlDeSerialize with true reads a topic as a project load does, and sets its heading
            // without adding a record.
            Assert.Equal("Loaded", ((Topic)Topic.XmlDeSerialize(doc.DocumentElement, true)).Heading);
            Assert.Equal("0/0", clsUndoHistory.InfoText());

            topic.Heading = "c";
            Assert.Equal("1/1", clsUndoHistory.InfoText());
            // kClearAndStop empties the history and leaves recording off. So "d" is not recorded,
            // and Undo cannot revert it.
            clsUndoHistory.Reset(clsUndoHistory.kResetType.kClearAndStop);
            topic.Heading = "d";
            Assert.Equal("0/0", clsUndoHistory.InfoText());
            Assert.False(clsUndoHistory.Undo());
            Assert.Equal("d", topic.Heading);
        }

        [Fact]
        public void UndoOfAttributeValues()
        {
            var topic = new Topic();
            var cost = new TopicAttribute(topic, "Cost", 5.0);
            var note = new TopicAttribute(topic, "Note", "old");
            cost.DoubleValue = 7;
            note.StringValue = "new";

            // Undo goes newest first: the Note change, then the Cost change.
            Assert.True(clsUndoHistory.Undo());
            Assert.Equal("old", note.StringValue);
            Assert.True(clsUndoHistory.Undo());
            Assert.Equal(5.0, cost.DoubleValue);
            Assert.True(clsUndoHistory.Redo());
            Assert.Equal(7.0, cost.DoubleValue);
        }

        // Runs act on the dialog once it is shown, then closes it.
        static void WhileShown<TForm>(Action<TForm> act, Action show) where TForm : Form
        {
            // The timer ticks on the UI thread inside the dialog's own message loop, so act can
            // touch the form while show is blocking. The timer stops once the form is found, so
            // act runs only once. Close in finally ends the dialog even if act throws.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    var frm = Application.OpenForms.OfType<TForm>().FirstOrDefault();
                    if (frm == null)
                        return;
                    timer.Stop();
                    try
                    {
                        act(frm);
                    }
                    finally
                    {
                        frm.Close();
                    }
                };
                timer.Start();
                show();
            }
        }

        // Selects the item and raises the double-click the ListView raises for a mouse double-click.
        static void DoubleClick(ListViewItem item)
        {
            item.Selected = true;
            // OnMouseDoubleClick is protected on Control, so it is called by reflection with a
            // left-button, two-click event inside the item's bounds.
            typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(item.ListView, new object[] { new MouseEventArgs(MouseButtons.Left, 2, item.Bounds.X + 2, item.Bounds.Y + 2, 0) });
        }

        [Fact]
        public void HistoryDialogsListRecordsAndReapplyADoubleClickedValue()
        {
            var topic = new Topic();
            topic.Heading = "Valve";
            // Heading goes from "New topic" to "Valve" and later to "Valve 2". Cost starts at "10"
            // and is changed to "12".
            var cost = new TopicAttribute(topic, "Cost", "10");
            cost.StringValue = "12";
            topic.Heading = "Valve 2";

            string[] nodes = null, values = null;
            WhileShown<frmUndoHistoryTree>(frm =>
            {
                var tree = (TreeView)frm.Controls.Find("treeItems", false)[0];
                var list = (ListView)frm.Controls.Find("lvPropertyValues", false)[0];
                // The tree has one node per topic, labelled with its current heading, with one
                // child per changed property.
                var item = tree.Nodes.Cast<TreeNode>().Single();
                nodes = new[] { item.Text }.Concat(item.Nodes.Cast<TreeNode>().Select(n => n.Text)).ToArray();
                tree.SelectedNode = item.Nodes[0];
                // The Heading node lists earlier values. Double-clicking the second one, "Valve",
                // sets the heading back and adds a fourth record, hence 4/4.
                values = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                DoubleClick(list.Items[1]);
            }, clsUndoHistory.ShowListFrom);
            Assert.Equal(new[] { "Valve 2", "Heading", "Cost" }, nodes);
            Assert.Equal(new[] { "New topic", "Valve" }, values);
            Assert.Equal("Valve", topic.Heading);
            Assert.Equal("4/4", clsUndoHistory.InfoText());

            string[][] rows = null;
            WhileShown<frmUndoHistory>(frm =>
            {
                var list = (ListView)frm.Controls.Find("lvUndoRecords", false)[0];
                // Each row shows the topic's current heading, the property and the value before
                // that change, in record order.
                rows = list.Items.Cast<ListViewItem>().Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
                // Double-clicking the Cost row applies its earlier value "10" again.
                DoubleClick(list.Items[1]);
            }, () => new frmUndoHistory().ShowDialog());
            Assert.Equal(new[] { new[] { "Valve", "Heading", "New topic" }, new[] { "Valve", "Cost", "10" },
                new[] { "Valve", "Heading", "Valve" }, new[] { "Valve", "Heading", "Valve 2" } }, rows);
            Assert.Equal("10", cost.StringValue);
            // Both dialogs must be closed by the end.
            Assert.Equal(0, Application.OpenForms.Count);
        }
    }
}
