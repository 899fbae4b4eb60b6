using System;
using System.Drawing;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using Xunit;

namespace CaldaRel.Tests
{
    public class TreeViewAdvTests : IDisposable
    {
        // Clicks as a user would: rows are 18 pixels high under the 20-pixel header, each level
        // indents 16 pixels and the first 16 of a row's indent hold the plus/minus box.
        class ClickTree : TreeViewAdv
        {
            public void ClickAt(int row, int level, int x) =>
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, level * 16 + x, 20 + row * 18 + 9, 0));
            public void ClickBox(int row, int level) => ClickAt(row, level, 8);
            public void ClickCheck(int row, int level) => ClickAt(row, level, 16 + 6);
        }

        readonly Node a = N("A", "a1", "a2"), b = N("B", "b1"), c = new Node { Text = "C", IsLeaf = true };
        readonly TreeModel model = new TreeModel();
        readonly ClickTree tree = new ClickTree { Dock = DockStyle.Fill };
        readonly NodeCheckBox check = new NodeCheckBox { DataPropertyName = "CheckState", ThreeState = true, EditEnabled = true };
        readonly Form form = new Form { ClientSize = new Size(400, 300) };

        static Node N(string text, params string[] leaves)
        {
            var n = new Node { Text = text };
            foreach (string leaf in leaves)
                n.Nodes.Add(new Node { Text = leaf, IsLeaf = true });
            return n;
        }

        public TreeViewAdvTests()
        {
            // A (a1, a2, B (b1)), C
            a.Nodes.Add(b);
            model.Nodes.Add(a);
            model.Nodes.Add(c);
            tree.NodeControls.Add(check);
            tree.NodeControls.Add(new NodeTextBox { DataPropertyName = "Text" });
            tree.NodeControls.Add(new NodeTextBox { DataPropertyName = "IsLeaf", Column = 1 });
            tree.Columns.Add(new TreeColumn { Header = "Name", Width = 200 });
            tree.Columns.Add(new TreeColumn { Header = "Leaf", Width = 80 });
            tree.UseColumns = true;
            tree.Model = model;
            form.Controls.Add(tree);
            form.Show();
        }

        public void Dispose() => form.Dispose();

        TreeNodeAdv Find(Node n) => tree.FindNode(model.GetPath(n));

        [Fact]
        public void ExpandsCollapsesDrawsAndFollowsTheModel()
        {
            Assert.Equal(new object[] { a, c }, new[] { tree.Root.Children[0].Tag, tree.Root.Children[1].Tag });
            Assert.True(Find(b.Nodes[0]).IsLeaf);
            Assert.False(Find(a).IsExpanded);

            tree.ClickBox(0, 0);                    // A opens: A, a1, a2, B, C
            Assert.True(Find(a).IsExpanded);
            tree.ClickBox(3, 1);                    // B opens
            Assert.True(Find(b).IsExpanded);
            tree.ClickBox(0, 0);
            Assert.False(Find(a).IsExpanded);
            tree.ClickAt(1, 0, 60);                   // row 1 is C now: a click selects it
            Assert.Same(c, tree.SelectedNode.Tag);
            Assert.False(Find(c).CanExpand);

            tree.ExpandAll();
            Assert.True(Find(a).IsExpanded && Find(b).IsExpanded);
            using (var bmp = new Bitmap(tree.Width, tree.Height))
            {
                tree.DrawToBitmap(bmp, new Rectangle(Point.Empty, tree.Size));
                Assert.Equal(SystemColors.Control.ToArgb(), bmp.GetPixel(300, 5).ToArgb());     // header
                Assert.Equal(SystemColors.Window.ToArgb(), bmp.GetPixel(300, 150).ToArgb());    // below the rows
            }

            // Changes to a shown model reach the tree.
            var a3 = new Node { Text = "a3", IsLeaf = true };
            a.Nodes.Add(a3);
            Assert.Same(a3, Find(a3).Tag);
            tree.SelectedNode = Find(b.Nodes[0]);
            TreePath pathB = model.GetPath(b);
            a.Nodes.Remove(b);
            Assert.Null(tree.FindNode(pathB));
            Assert.Null(tree.SelectedNode);
        }

        [Fact]
        public void CheckBoxClicksSetTheSubtreeAndParentsFollow()
        {
            tree.ExpandAll();                       // rows: A, a1, a2, B, b1, C
            tree.ClickCheck(1, 1);
            Assert.Equal(CheckState.Checked, a.Nodes[0].CheckState);
            Assert.Equal(CheckState.Indeterminate, a.CheckState);
            Assert.Same(a.Nodes[0], tree.SelectedNode.Tag);

            tree.ClickCheck(0, 0);                  // checks all under A
            Assert.Equal(CheckState.Checked, b.Nodes[0].CheckState);
            Assert.Equal(CheckState.Checked, a.CheckState);
            tree.ClickCheck(4, 2);                  // b1 off: B follows, A is mixed
            Assert.Equal(CheckState.Unchecked, b.CheckState);
            Assert.Equal(CheckState.Indeterminate, a.CheckState);

            check.EditEnabled = false;
            tree.ClickCheck(5, 0);
            Assert.Equal(CheckState.Unchecked, c.CheckState);

            // With null a node takes its parent's state, Checked only when the parent is Checked;
            // UpdateCheckStates then takes the folders from their leaves.
            var b2 = new Node { Text = "b2", IsLeaf = true };
            b.Nodes.Add(b2);
            b2.SetCheckState(false, null);
            Assert.Equal(CheckState.Unchecked, b2.CheckState);
            b.SetCheckState(false, true);
            b2.SetCheckState(false, null);
            Assert.Equal(CheckState.Checked, b2.CheckState);
            a.UpdateCheckStates();
            Assert.Equal(CheckState.Indeterminate, b.CheckState);
        }
    }
}
