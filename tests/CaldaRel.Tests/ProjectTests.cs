using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CaldaRel.Topics;
using System.Windows.Forms;
using VdcObjects;
using Xunit;

namespace CaldaRel.Tests
{
    /// <summary>
    /// Project jobs of VdcProject (new, save, open, packages, single-file view, import, remove,
    /// lock, paths, licence) called as the host program calls them, on the stand-ins.
    /// </summary>
    public class ProjectTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ProjectTests_" + Guid.NewGuid().ToString("N"))).FullName;
        readonly VdcProject project = VdcProject.Instance;
        readonly List<string> shown = new List<string>();
        readonly Timer closer = new Timer { Interval = 100 };

        public ProjectTests()
        {
            // Message boxes the library shows are closed, and their texts kept.
            closer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    var field = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    shown.Add(f.Text + ": " + (field == null ? "" : field.GetValue(f)) + string.Join(" ", f.Controls.Cast<Control>().Select(x => x.Text)));
                    f.Close();
                }
            };
            closer.Start();
            // The host program has its renderer and 3D module loaded before it calls the library.
            Assembly.Load("vm-viewer");
            Assembly.Load("VdcModuleVm");
            project.NewProject();
        }

        public void Dispose()
        {
            closer.Dispose();
            project.NewProject();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A model of the renderer stand-in with objects in the groups named.
        /// </summary>
        string Model(string name, params string[] groups)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, groups.Select(g => "object;wall;" + g + ";"));
            return path;
        }

        /// <summary>
        /// Fills the new project: a model with two VM groups, two attribute definitions, two topics
        /// with attribute values, comments and a viewpoint, and the project-wide infos.
        /// </summary>
        void Fill()
        {
            string error = "";
            Assert.True(project.ImportNewFile(Model("m.vm", "A", "B"), false, ref error));
            VdcVmGroup group = project.Groups.Single(x => x.Name == "B");
            group.IsVisible = false;
            group.Priority = 3;
            group.Tolerance = 0.25;

            project.TopicAttributes.Add2(new TopicAttribute(null) { Name = "Cost", Type = TopicAttribute.Types.Number });
            project.TopicAttributes.Add2(new TopicAttribute(null) { Name = "Note", Type = TopicAttribute.Types.Text });
            Assert.True(project.TopicAttributes.SyncTopicFormat(false));
            for (int i = 1; i <= 2; i++)
            {
                Topic topic = new Topic(true) { Heading = "Topic " + i, Description = "About " + i };
                topic.GetTopicAttributeByName("Cost").DoubleValue = 10 * i;
                topic.GetTopicAttributeByName("Note").StringValue = "note " + i;
                topic.Comments.Add(new Comment() { Text = "first of " + i, Posted = new DateTime(2020, 1, i, 0, 0, 0, DateTimeKind.Utc) });
                topic.Comments.Add(new Comment() { Text = "second of " + i, Posted = new DateTime(2020, 2, i, 0, 0, 0, DateTimeKind.Utc) });
                topic.Viewpoints.Add(new Viewpoint() { Camera = new KeyFrame() { X = i, Y = 2, Z = 3 }, ClipPlanes = "0 0 1 -" + i });
                project.Store.Add(topic);
            }
            project.Store.Add(new VdcCollaborationInfo() { CollaborationServerProjectId = 42 });
            CollaborationProjectInfo.CurrentProjectInfo.mainProjectName = "Main";
            CollaborationProjectInfo.CurrentProjectInfo.projectName = "Sub";
            MagnetEnterpriseProjectInfo.CurrentProjectInfo.projectName = "Enterprise";
            project.MagnetLiveProjectInfo.QrCode = "QR1";
            Configuration3dView.configuration.DistanceUnit = Configuration3dView.EDistanceUnit.us_feet;
        }

        /// <summary>
        /// What the project holds, as text, to compare before saving and after opening.
        /// </summary>
        string Contents()
        {
            var lines = project.Groups.OrderBy(x => x.Name).Select(x => string.Join("|", "group", x.Name, x.IsVisible, x.Priority, x.Tolerance, ((VdcExplorableBaseObject)x.Parent).Name)).ToList();
            lines.AddRange(project.Store.OfType<VdcImportBaseObject>().Select(x => "import|" + x.Filename.Replace('\\', '/') + "|" + x.GetType().Name));
            lines.AddRange(project.TopicAttributes.Select(x => "attribute|" + x.Name + "|" + x.Type));
            foreach (Topic t in project.Topics.OrderBy(x => x.Heading))
            {
                lines.Add(string.Join("|", "topic", t.Id, t.Heading, t.Description, t.ObjectState));
                lines.AddRange(t.Attributes.Select(x => "  " + x.Name + "=" + x.GetValueAsString() + "|" + x.Type));
                lines.AddRange(t.Comments.Select(x => "  comment|" + x.Text + "|" + x.Posted.ToString("o")));
                lines.AddRange(t.Viewpoints.Select(x => "  viewpoint|" + x.Camera + "|" + x.ClipPlanes));
            }
            lines.AddRange(project.Store.OfType<VdcCollaborationInfo>().Select(x => "collaboration|" + x.CollaborationServerProjectId));
            lines.Add(CollaborationProjectInfo.CurrentProjectInfo.GetFullName() + "|" + MagnetEnterpriseProjectInfo.CurrentProjectInfo.projectName + "|" + project.MagnetLiveProjectInfo.QrCode);
            lines.Add(Configuration3dView.configuration.DistanceUnit + "|" + string.Join(",", project.TopicFormat.topicAttributeFormat.Select(x => x.columnName + ":" + x.columnType)));
            return string.Join("\n", lines);
        }

        [Fact]
        public void NewProjectHasImportedNodeAndAttributeCollection()
        {
            project.Store.Add(new Topic());
            project.NewProject();
            Assert.IsType<VdcImportedNode>(project.Store[0]);
            Assert.Same(project.TopicAttributes, project.Store[1]);
            Assert.Equal(2, project.Store.Count);
            Assert.Null(project.ProjectFileName);
            Assert.False(project.IsDirtyStore);
        }

        [Fact]
        public void SavedProjectOpensAsItWasSaved()
        {
            Fill();
            // The library joins paths with '\', which Mono takes in file calls only.
            string expected = Contents();
            string file = Path.Combine(dir, "p.vmpx");
            Assert.True(project.SaveProject(file, false, false), string.Join("\n", shown));
            Assert.Equal(file, project.ProjectFileName);
            Assert.False(project.IsDirtyStore);

            project.NewProject();
            string error;
            Assert.True(project.LoadProject(file, true, out error), error + string.Join("\n", shown));
            Assert.Equal(expected, Contents());
            Assert.Equal(file, project.ProjectFileName);
            Assert.False(project.IsDirtyStore);
        }
        [Fact]
        public void OpenProjectIsLockedUntilClosedOrSavedElsewhere()
        {
            string file = Path.Combine(dir, "p.vmpx"), other = Path.Combine(dir, "q.vmpx");
            Assert.True(project.SaveProject(file, false, false));
            Assert.True(File.Exists(Path.Combine(dir, "p.lock")));
            project.NewProject();
            Assert.False(File.Exists(Path.Combine(dir, "p.lock")));

            string error;
            Assert.True(project.LoadProject(file, true, out error), error);
            Assert.Equal(Environment.UserName, File.ReadAllText(Path.Combine(dir, "p.lock")));
            Assert.True(project.SaveProject(other, false, false));
            Assert.False(File.Exists(Path.Combine(dir, "p.lock")));
            Assert.True(File.Exists(Path.Combine(dir, "q.lock")));
            project.NewProject();
            Assert.False(File.Exists(Path.Combine(dir, "q.lock")));

            // A project that cannot be locked does not open, and the open one stays as it is.
            Assert.True(project.SaveProject(other, false, false));
            Directory.CreateDirectory(Path.Combine(dir, "p.lock"));
            Assert.False(project.LoadProject(file, true, out error));
            Assert.StartsWith("Could not write into file " + file, error);
            Assert.Equal(other, project.ProjectFileName);
            Assert.True(File.Exists(Path.Combine(dir, "q.lock")));
        }
        [Fact]
        public void FilesThatAreNoProjectsDoNotOpen()
        {
            string newer = Path.Combine(dir, "newer.vmpx"), text = Path.Combine(dir, "text.vmpx"), package = Path.Combine(dir, "broken.zip");
            File.WriteAllText(newer, "<Vdc version=\"2\"><Item Type=\"CaldaRel.VdcStore, CaldaRel\" ID=\"0\" /></Vdc>");
            File.WriteAllText(text, "no project");
            using (var zip = System.IO.Compression.ZipFile.Open(package, System.IO.Compression.ZipArchiveMode.Create))
                zip.CreateEntry("readme.txt");

            string error;
            Assert.False(project.LoadProject(newer, true, out error));
            Assert.Equal("VMPX file version not supported", error);
            Assert.False(project.LoadProject(package, true, out error));
            Assert.Equal("File '" + package + "' does not contain project - broken package ?", error);
            Assert.False(project.LoadProject(text, true, out error));
            Assert.Null(project.ProjectFileName);
            Assert.Empty(Directory.GetFiles(dir, "*.lock"));
        }

        [Fact]
        public void ProjectFileWithoutAttributeCollectionOpens()
        {
            string file = Path.Combine(dir, "old.vmpx");
            File.WriteAllText(file, "<Vdc version=\"1\"><Item Type=\"CaldaRel.VdcStore, CaldaRel\" ID=\"0\" /></Vdc>");
            string error;
            Assert.True(project.LoadProject(file, true, out error), error);
            Assert.Empty(project.TopicAttributes);
            Assert.Empty(project.TopicFormat.topicAttributeFormat);
        }
    }
}
