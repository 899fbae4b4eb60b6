/*
 * Drives the folder-listing extension of TreeViewAdv against two temporary folders, one for the
 * remote side and one for the local side, which Dispose deletes. Files are written with chosen
 * sizes and one shared time. Which lists a path belongs to then decides its status. After a full
 * update the test checks status, size, date, check state, selection and expansion. A second,
 * merging update must keep the same model and the boxes the user unchecked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Xunit;

namespace CaldaRel.Tests
{
    public class TreeViewAdvExtTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own uniquely named
        /// folders.
        /// </summary>
        readonly string remote = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        readonly string local = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(remote, true);
            Directory.Delete(local, true);
        }

        /// <summary>
        /// Every file gets the same last-write time, so the statuses checked later differ by size
        /// and by list, not by time.
        /// </summary>
        static void Write(string path, int size, DateTime time)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
            File.SetLastWriteTime(path, time);
        }

        static FileNode Find(TreeModel model, string path) =>
            Flatten(model.Nodes[0]).OfType<FileNode>().Single(n => n.filePath == path);

        /// <summary>
        /// A depth-first walk that yields each node before its children.
        /// </summary>
        static IEnumerable<Node> Flatten(Node n) => new[] { n }.Concat(n.Nodes.SelectMany(Flatten));

        [Fact]
        public void ListsStatusesAndKeepsTheUsersUnchecksOnUpdate()
        {
            var t = new DateTime(2024, 5, 1, 12, 0, 0);
            Write(Path.Combine(remote, "new.txt"), 10, t);
            Write(Path.Combine(remote, @"sub\upd.txt"), 3000, t);
            Write(Path.Combine(remote, @"sub\same.txt"), 5, t);
            Write(Path.Combine(local, "sub", "upd.txt"), 7, t);
            Write(Path.Combine(local, "sub", "same.txt"), 5, t);
            Write(Path.Combine(local, "gone.txt"), 1, t);
            // listed holds the paths present remotely, and imported the paths already taken into
            // the local folder. gone.txt is only local and only imported, and ends up Removed.
            var listed = new List<string> { "new.txt", @"sub\upd.txt", @"sub\same.txt" };
            var imported = new List<string> { @"sub\upd.txt", @"sub\same.txt", "gone.txt" };

            using (var form = new Form { ClientSize = new Size(325, 300) })
            {
                var tree = new TreeViewAdv { Dock = DockStyle.Fill };
                form.Controls.Add(tree);
                form.Show();
                tree.Init(true);
                // Init(true) sets up five columns with these widths.
                Assert.Equal(new[] { 125, 40, 40, 60, 60 }, tree.Columns.Select(c => c.Width).ToArray());

                void Update(bool full) => tree.UpdateFolderListing(full, listed.Concat(new[] { "gone.txt" }).ToList(), true, p => p,
                    FSUtilsNS.LocalFolder.Instance, @"sub\upd.txt", local, remote, new List<string> { "" }, imported, listed);

                Update(true);
                var model = (TreeModel)tree.Model;
                FileNode upd = Find(model, @"sub\upd.txt"), gone = Find(model, "gone.txt");
                Assert.Equal(new[] { "New", "Updated", "Imported", "Removed" },
                    new[] { "new.txt", @"sub\upd.txt", @"sub\same.txt", "gone.txt" }.Select(p => Find(model, p).Status).ToArray());
                // 3000 bytes display as "3 KB", and a folder shows an empty size.
                Assert.Equal("3 KB", upd.Size);
                Assert.Equal(t.ToString(), upd.LastWriteTime);
                Assert.Equal("", Find(model, "sub").Size);
                // same.txt, already imported at the same size, starts unchecked. So folder sub,
                // holding checked and unchecked files, is Indeterminate.
                Assert.Equal(new[] { CheckState.Checked, CheckState.Checked, CheckState.Unchecked, CheckState.Checked, CheckState.Indeterminate },
                    new[] { "new.txt", @"sub\upd.txt", @"sub\same.txt", "gone.txt", "sub" }.Select(p => Find(model, p).CheckState).ToArray());
                // The path passed for selection becomes the selected node, and its folder is
                // expanded.
                Assert.Same(upd, tree.SelectedNode.Tag);
                Assert.True(tree.FindNode(model.GetPath(Find(model, "sub"))).IsExpanded);
                // Drawing to a bitmap runs the painting of every column once.
                using (var bmp = new Bitmap(tree.Width, tree.Height))
                    tree.DrawToBitmap(bmp, new Rectangle(Point.Empty, tree.Size));

                // The user unchecks two files; a merging update keeps that and adds a new file.
                upd.CheckState = CheckState.Unchecked;
                gone.CheckState = CheckState.Unchecked;
                Write(Path.Combine(remote, @"sub\added.txt"), 1, t);
                listed.Add(@"sub\added.txt");
                // false merges into the existing model instead of rebuilding it. That is why the
                // same model object and the user's unchecked states remain, while sub\added.txt
                // appears.
                Update(false);
                Assert.Same(model, tree.Model);
                Assert.Equal(CheckState.Unchecked, upd.CheckState);
                Assert.Equal(CheckState.Unchecked, gone.CheckState);
                Assert.NotNull(tree.FindNode(model.GetPath(Find(model, @"sub\added.txt"))));
            }
        }
    }
}
