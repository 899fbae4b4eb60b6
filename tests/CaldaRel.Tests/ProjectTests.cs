/*
 * Runs VdcProject's project jobs the way the host program drives them: new, save, open, packages,
 * single-file view, imports, removal, locking, paths and the licence gate. Each test gets a fresh
 * temporary folder and starts from NewProject on the shared VdcProject.Instance. A WinForms timer
 * closes every form that opens and records its title in shown, so modal boxes shown during saving
 * or opening cannot block a test. Fill builds a varied project and Contents flattens it into text,
 * so a save-then-open round trip can be compared as a single string. Dispose removes the imports
 * and resets the singleton's shared state, so no test sees another's project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CaldaRel.Topics;
using ProgressInfo;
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
        /// <summary>
        /// The part of the host program's main form that the project jobs reach through
        /// VdcProject.dynSketchForm.
        /// </summary>
        public class HostForm : IProgressCallback
        {
            /// <summary>
            /// Holds only the two states of a bar button that the project jobs set: whether it is
            /// enabled and whether it is pressed down.
            /// </summary>
            public class BarItem
            {
                public bool Enabled = true;
                public bool Down;
            }

            /// <summary>
            /// updateExportButtons sets Enabled here;
            /// ExportPackageNeedsLicenceOutsideSingleFileView reads it back.
            /// </summary>
            public BarItem barButton_ExportPackage = new BarItem();
            public BarItem barButtonItemShowMarkers = new BarItem();

            /// <summary>
            /// Begin and End do nothing, so progress reports from the project jobs are accepted and
            /// dropped.
            /// </summary>
            public void Begin()
            {
            }

            public void End()
            {
            }

            /// <summary>
            /// Every question the library asks through the host form is answered OK at once,
            /// without showing anything.
            /// </summary>
            public DialogResult MsgBox(string text, string title, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defbtn)
            {
                return DialogResult.OK;
            }
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own uniquely named
        /// folder, and Dispose deletes it.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ProjectTests_" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// The project is a singleton shared by all tests, which is why the constructor and Dispose
        /// both reset it with NewProject.
        /// </summary>
        readonly VdcProject project = VdcProject.Instance;
        /// <summary>
        /// These titles are appended to assertion messages, and the number of them shows whether a
        /// save raised any box.
        /// </summary>
        readonly List<string> shown = new List<string>();
        /// <summary>
        /// A WinForms timer ticks only while a message loop runs, which means during a modal box or
        /// dialog, exactly when something needs closing.
        /// </summary>
        readonly Timer closer = new Timer { Interval = 100 };

        public ProjectTests()
        {
            // Message boxes the library shows are closed, and their titles kept.
            closer.Tick += (s, e) =>
            {
                // Closing a form changes Application.OpenForms, so the forms are copied to a list
                // before the loop closes them.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    shown.Add(f.Text);
                    f.Close();
                }
            };
            closer.Start();
            // The host program has its renderer and 3D module loaded and its licence checked (the
            // stand-in refuses) before it calls the library.
            Assembly.Load("vm-viewer");
            Assembly.Load("VdcModuleVm");
            VdcLicense.EnableLicensingSystem();
            // Starts from an empty project whatever the singleton held before.
            project.NewProject();
        }

        public void Dispose()
        {
            // Stopped first so that no form is closed during the cleanup below.
            closer.Dispose();
            // The models go out of the renderer's view with their imports.
            foreach (VdcImportBaseObject import in project.Store.OfType<VdcImportBaseObject>().ToList())
                project.RemoveGroup(import);
            VdcProject.dynSketchForm = null;
            project.singleFileView = false;
            project.NewProject();
            // Deleted only after NewProject, which removes the lock file of any open project (as
            // OpenProjectIsLockedUntilClosedOrSavedElsewhere checks).
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The import factories of the plug-ins "vdc*.dll" in folder, composed into the project
        /// with MEF as VdcProject.LoadTypesWithMef does in the host program, where the plug-ins
        /// lie next to the program. Here that cannot run: its catalog of CaldaRel.dll itself fails
        /// under Mono on the WPF windows (no PresentationFramework), and the scan looks next to
        /// the test host.
        /// </summary>
        static void ComposePlugins(string folder)
        {
            // The project singleton is the only part in the batch. Compose fills its imports from
            // the "vdc*.dll" files in folder, so a folder without them leaves it with no
            // factories.
            var batch = new CompositionBatch();
            batch.AddPart(VdcProject.Instance);
            new CompositionContainer(new DirectoryCatalog(folder, "vdc*.dll")).Compose(batch);
        }

        /// <summary>
        /// The folder of the CaldaRel assembly, where the plug-in assemblies of the test run are
        /// looked for.
        /// </summary>
        static readonly string programFolder = Path.GetDirectoryName(typeof(VdcProject).Assembly.Location);

        /// <summary>
        /// A model of the renderer stand-in with objects in the groups named.
        /// </summary>
        string Model(string name, params string[] groups)
        {
            string path = Path.Combine(dir, name);
            // Each group becomes one model line with an empty texture field. For example,
            // Model("n.vm", "B", "C") writes "object;wall;B;" and "object;wall;C;".
            File.WriteAllLines(path, groups.Select(g => "object;wall;" + g + ";"));
            return path;
        }

        /// <summary>
        /// Fills the new project: a model with two VM groups (one textured), two attribute
        /// definitions, two topics with attribute values, comments and a viewpoint, and the
        /// project-wide infos.
        /// </summary>
        void Fill()
        {
            string model = Path.Combine(dir, "m.vm"), error = "";
            // Only group A names a texture. The texture file written next to the model is what
            // GetMaterials later resolves to.
            File.WriteAllLines(model, new[] { "object;wall;A;brick.png", "object;slab;B;" });
            File.WriteAllBytes(Path.Combine(dir, "brick.png"), new byte[] { 1, 2, 3 });
            Assert.True(project.ImportNewFile(model, false, ref error));
            VdcVmGroup group = project.Groups.Single(x => x.Name == "B");
            // Non-default visibility, priority and tolerance, so a round trip that dropped any of
            // them would show in Contents.
            group.IsVisible = false;
            group.Priority = 3;
            group.Tolerance = 0.25;

            project.TopicAttributes.Add2(new TopicAttribute(null) { Name = "Cost", Type = TopicAttribute.Types.Number });
            project.TopicAttributes.Add2(new TopicAttribute(null) { Name = "Note", Type = TopicAttribute.Types.Text });
            // Must follow the attribute definitions, so the project's TopicFormat has their
            // columns. Contents compares those columns too.
            Assert.True(project.TopicAttributes.SyncTopicFormat(false));
            for (int i = 1; i <= 2; i++)
            {
                Topic topic = new Topic(true) { Heading = "Topic " + i, Description = "About " + i };
                // Gives Cost 10 on Topic 1 and 20 on Topic 2.
                topic.GetTopicAttributeByName("Cost").DoubleValue = 10 * i;
                topic.GetTopicAttributeByName("Note").StringValue = "note " + i;
                // UTC times keep the "o" format in Contents the same in every time zone.
                topic.Comments.Add(new Comment() { Text = "first of " + i, Posted = new DateTime(2020, 1, i, 0, 0, 0, DateTimeKind.Utc) });
                topic.Comments.Add(new Comment() { Text = "second of " + i, Posted = new DateTime(2020, 2, i, 0, 0, 0, DateTimeKind.Utc) });
                // Gives the clip planes "0 0 1 -1" and "0 0 1 -2".
                topic.Viewpoints.Add(new Viewpoint() { Camera = new KeyFrame() { X = i, Y = 2, Z = 3 }, ClipPlanes = "0 0 1 -" + i });
                project.Store.Add(topic);
            }
            project.Store.Add(new VdcCollaborationInfo() { CollaborationServerProjectId = 42 });
            CollaborationProjectInfo.CurrentProjectInfo.mainProjectName = "Main";
            CollaborationProjectInfo.CurrentProjectInfo.projectName = "Sub";
            MagnetEnterpriseProjectInfo.CurrentProjectInfo.projectName = "Enterprise";
            project.MagnetLiveProjectInfo.QrCode = "QR1";
            // A non-default unit, so the saved 3D view configuration is shown to come back.
            Configuration3dView.configuration.DistanceUnit = Configuration3dView.EDistanceUnit.us_feet;
        }

        /// <summary>
        /// What the project holds, as text, to compare before saving and after opening. The
        /// library joins paths with '\', which Mono takes in file calls only.
        /// </summary>
        string Contents()
        {
            // Groups are sorted by name so that the load order does not affect the comparison.
            var lines = project.Groups.OrderBy(x => x.Name).Select(x => string.Join("|", "group", x.Name, x.IsVisible, x.Priority, x.Tolerance, ((VdcImportBaseObject)x.Parent).Filename.Replace('\\', '/'))).ToList();
            lines.AddRange(project.Store.OfType<VdcImportBaseObject>().Select(x => "import|" + x.Filename.Replace('\\', '/') + "|" + x.GetType().Name));
            lines.AddRange(project.TopicAttributes.Select(x => "attribute|" + x.Name + "|" + x.Type));
            // Topics are sorted by heading. Id and ObjectState are included, so both must survive
            // a round trip.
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
            // Joined into one string, so any single difference fails the comparison and shows
            // where the two differ.
            return string.Join("\n", lines);
        }

        string Open(string file)
        {
            string error;
            // The failure message carries the loader's error and the titles of the boxes that were
            // closed.
            Assert.True(project.LoadProject(file, true, out error), error + string.Join("\n", shown));
            return Contents();
        }

        [Fact]
        public void NewProjectHasImportedNodeAndAttributeCollection()
        {
            project.Store.Add(new Topic());
            project.NewProject();
            // After NewProject the Store holds exactly the imported node first and the attribute
            // collection second. The topic added above is gone, and the project has no file and no
            // unsaved changes.
            Assert.IsType<VdcImportedNode>(project.Store[0]);
            Assert.Same(project.TopicAttributes, project.Store[1]);
            Assert.Equal(2, project.Store.Count);
            Assert.Null(project.ProjectFileName);
            Assert.False(project.IsDirtyStore);
        }

        [Fact]
        public void ProjectIsSavedToPlainFile()
        {
            project.Store.Add(new Topic() { Heading = "Saved" });
            string file = Path.Combine(dir, "p.vmpx");
            // The second argument false is a plain save. With true, as in
            // PackageSavedAndOpenedAgain, the project keeps its file name.
            Assert.True(project.SaveProject(file, false, false), string.Join("\n", shown));
            Assert.Equal(file, project.ProjectFileName);
            Assert.False(project.IsDirtyStore);
            project.NewProject();
            var saved = System.Xml.Linq.XElement.Load(file);
            // Version "1" is the one the loader accepts. FilesThatAreNoProjectsDoNotOpen shows
            // that "2" is refused.
            Assert.Equal("1", (string)saved.Attribute("version"));
            Assert.Contains("heading=\"Saved\"", saved.ToString());
        }

        [Fact]
        public void SavedProjectOpensAsItWasSaved()
        {
            Fill();
            string expected = Contents(), file = Path.Combine(dir, "p.vmpx");
            Assert.True(project.SaveProject(file, false, false), string.Join("\n", shown));
            project.NewProject();
            // The expected text is taken before saving, so the assertion checks the whole
            // save-then-open round trip.
            Assert.Equal(expected, Open(file));
            Assert.Equal(file, project.ProjectFileName);
            Assert.False(project.IsDirtyStore);
        }

        [Fact]
        public void PackageSavedAndOpenedAgain()
        {
            ComposePlugins(programFolder);
            Fill();
            VdcImportBaseObject model = project.Store.OfType<VdcImportBaseObject>().Single();
            // An export stopped on a missing texture leaves the open project locked, and one that
            // retains the open project leaves its package free to open.
            string file = Path.Combine(dir, "p.vmpx"), brick = Path.Combine(dir, "brick.png"), export = Path.Combine(dir, "export.zip");
            Assert.True(project.SaveProject(file, false, false), string.Join("\n", shown));
            // Hiding the texture makes the save into bad.zip fail. Afterwards only p.lock exists,
            // so the failed save neither locked bad.zip nor released p.vmpx.
            File.Move(brick, brick + ".bak");
            Assert.False(project.SaveProject(Path.Combine(dir, "bad.zip"), false, false));
            Assert.Equal(new[] { "p.lock" }, Directory.GetFiles(dir, "*.lock").Select(Path.GetFileName));
            File.Move(brick + ".bak", brick);
            // An export with true writes export.zip but leaves p.vmpx as the open project.
            Assert.True(project.SaveProject(export, true, false), string.Join("\n", shown));
            Assert.Equal(file, project.ProjectFileName);
            // Inside the package, the model is stored under imports and named after the package.
            Assert.Contains("import|imports/export.vm", Open(export));
            Open(file);
            string package = Path.Combine(dir, "pkg.zip");
            Assert.True(project.SaveProject(package, false, false), string.Join("\n", shown));
            // An open package reports as its file name the project file inside it, joined with
            // '\'.
            Assert.Equal(package + "\\pkg.vmpx", project.ProjectFileName);
            string expected = Contents();
            Assert.Contains("import|imports/pkg.vm|VdcImportVmModel", expected);
            project.NewProject();
            // The cache files of the unsaved project (the process's temporary folder) come along too,
            // and the program's 3D view settings.
            using (ZipArchive zip = ZipFile.OpenRead(package))
                Assert.Equal(new[] { "Textures/brick.png", "imports/pkg.vm", "imports/vdc-explorer.ini", "pkg.vmpx" }, zip.Entries.Select(x => x.FullName).Where(x => !x.EndsWith("/") && !x.StartsWith("pkg/Cache/")).OrderBy(x => x, StringComparer.Ordinal));
            Assert.Equal(expected, Open(package));
            // Opening the zip marks the project as loaded from a package.
            Assert.True(project.isVmpzLoaded.Value);
            // Saved into itself, with its own imports\vdc-explorer.ini as the settings' source.
            project.Store.Add(new Topic(true) { Heading = "Added in the package" });
            // ProjectFileName is the path inside the package, so this saves back into the same
            // zip.
            Assert.True(project.SaveProject(project.ProjectFileName, false, false), string.Join("\n", shown));
            project.NewProject();
            // On a machine that has only the package, its textures come from the package.
            File.Move(brick, brick + ".bak");
            Assert.Contains("|Added in the package|", Open(package));
            string package2 = Path.Combine(dir, "pkg2.zip");
            // The box count must not change during the save. With the texture file gone, it is
            // taken from the open package without any missing-texture warning.
            int boxes = shown.Count;
            Assert.True(project.SaveProject(package2, false, false), string.Join("\n", shown));
            Assert.Equal(boxes, shown.Count);
            using (ZipArchive zip = ZipFile.OpenRead(package2))
                Assert.Contains("Textures/brick.png", zip.Entries.Select(x => x.FullName));
            // The node of the package took the place of the model's node; the model goes out of
            // the view with the node it had.
            project.RemoveGroup(model);
        }

        [Fact]
        public void ModelFileOpensAsSingleFileView()
        {
            // bad.vm holds plain text that is not a model line.
            string model = Model("m.vm", "A"), other = Model("n.vm", "B", "C"), bad = Path.Combine(dir, "bad.vm"), error;
            Assert.Equal(new[] { "vm" }, project.GetSupportedImportFileExtensions());
            // Opening a model file instead of a project switches on single-file view. The model
            // path becomes the suggested project name, and the project counts as unchanged.
            Assert.True(project.LoadProject(model, true, out error), error);
            Assert.True(project.singleFileView);
            Assert.Equal(model, project.ProjectFileName_Suggested);
            Assert.False(project.IsDirtyStore);

            VdcImportBaseObject node = project.GetImportedNode(model);
            // The node is passed by ref and now points at n.vm; its groups are replaced by those
            // of the new file.
            Assert.True(project.UpdateImportFile(ref node, other, false, ref error));
            Assert.Equal(other, node.Filename);
            Assert.Equal(new[] { "B", "C" }, project.GetGroupNames(false));

            File.WriteAllText(bad, "no model");
            // A failed load returns the parser's message and leaves no imported node behind.
            Assert.False(project.LoadFile(bad, ref error));
            Assert.Equal("Not a model line: 'no model'", error);
            Assert.Null(project.GetImportedNode(bad));
        }

        [Fact]
        public void FilesImportThroughThePluginFactories()
        {
            ComposePlugins(programFolder);
            // The filter lists a combined entry first, then one entry per plug-in format, then all
            // files.
            Assert.Equal("All supported file formats|*.vm|Vm file (*.vm)|*.vm|All Files (*.*)|*.*", project.BuildImportFileDialog().Filter);
            // ImportFile reaches the host through dynSketchForm. Dispose sets it back to null.
            VdcProject.dynSketchForm = new HostForm();
            int imported = 0;
            VdcProject.OnFileImportedEventHandler counter = (s, e) => imported++;
            project.OnFileImported += counter;
            try
            {
                string model = Model("m.vm", "A", "B");
                Assert.True(project.ImportFile(model, ""));
                Assert.Equal(1, imported);
                Assert.IsType<VdcModuleVm.VdcImportVmModel>(project.GetImportedNode(model));
                Assert.Equal(new[] { "A", "B" }, project.GetGroupNames(false));
                // Unsubscribed here, so the second import leaves the count at 1. The event fires
                // once per import and stops once the handler is removed.
                project.OnFileImported -= counter;
                Assert.True(project.ImportFile(Model("n.vm", "C"), ""));
                Assert.Equal(1, imported);

                // A file no plug-in imports is not imported.
                string text = Path.Combine(dir, "notes.txt");
                File.WriteAllText(text, "notes");
                // With no factory for .txt, the answer is null and no node is added.
                Assert.Null(project.AskAndImport(new ProgressCallbackIgnoreEverything(), text));
                Assert.Null(project.GetImportedNode(text));
            }
            finally
            {
                // Repeated here in case an assertion fails before the handler above is removed,
                // because the singleton outlives the test.
                project.OnFileImported -= counter;
            }
        }

        [Fact]
        public void ImportsAndGroupsAreRemoved()
        {
            string file = Path.Combine(dir, "p.vmpx"), error = "";
            // Saved first so that the project has a folder for ProjectLocal.
            Assert.True(project.SaveProject(file, false, false));
            // A file the project took from the cloud into its ProjectLocal folder.
            string local = Path.Combine(project.GetProjectFolder("", true), "ProjectLocal") + "\\m.vm";
            // The folder is created from the '/' form so that its levels become real directories.
            // The file calls after it take the '\' path.
            Directory.CreateDirectory(Path.GetDirectoryName(local.Replace('\\', '/')));
            File.WriteAllLines(local, new[] { "object;wall;A;" });
            // Registers the file as one taken from the cloud. RemoveGroup2 is expected to clear
            // this list.
            MagnetEnterpriseProjectInfo.CurrentProjectInfo.importedFiles.Add("/m.vm");
            string other = Model("n.vm", "B", "C");
            Assert.True(project.ImportNewFile(local, false, ref error), error);
            Assert.True(project.ImportNewFile(other, false, ref error), error);

            // Removing one group leaves its import's other group and the other import's group in
            // place.
            Assert.True(project.RemoveGroup(project.Groups.Single(x => x.Name == "C")));
            Assert.Equal(new[] { "A", "B" }, project.GetGroupNames(false));
            var removed = new List<object>();
            // The sender of every group-removed event is recorded, so the next assertion can check
            // that no group is reported twice.
            project.OnVmGroupRemoved += (s, e) => removed.Add(s);
            Assert.True(project.RemoveImportedFile(other));
            Assert.Equal(removed.Distinct(), removed);
            // A second removal of the same file finds nothing and returns false.
            Assert.False(project.RemoveImportedFile(other));
            Assert.Equal(new[] { "A" }, project.GetGroupNames(false));

            // The local file goes only when the project is saved.
            Assert.True(project.RemoveGroup2(project.GetImportedNode(local)));
            Assert.Empty(project.Groups);
            Assert.Empty(MagnetEnterpriseProjectInfo.CurrentProjectInfo.importedFiles);
            Assert.True(File.Exists(local));
            Assert.True(project.SaveProject(file, false, false));
            Assert.False(File.Exists(local));
        }

        [Fact]
        public void OpenProjectIsLockedUntilClosedOrSavedElsewhere()
        {
            string file = Path.Combine(dir, "p.vmpx"), other = Path.Combine(dir, "q.vmpx");
            Assert.True(project.SaveProject(file, false, false));
            // The lock sits next to the project file and is named after it: p.vmpx gives p.lock.
            Assert.True(File.Exists(Path.Combine(dir, "p.lock")));
            project.NewProject();
            Assert.False(File.Exists(Path.Combine(dir, "p.lock")));

            Open(file);
            // The lock holds the name of the user who opened the project.
            Assert.Equal(Environment.UserName, File.ReadAllText(Path.Combine(dir, "p.lock")));
            // Saving under another name moves the lock to the new file.
            Assert.True(project.SaveProject(other, false, false));
            Assert.False(File.Exists(Path.Combine(dir, "p.lock")));
            Assert.True(File.Exists(Path.Combine(dir, "q.lock")));
            project.NewProject();
            Assert.False(File.Exists(Path.Combine(dir, "q.lock")));

            // A project that cannot be locked does not open, and the open one stays as it is.
            Assert.True(project.SaveProject(other, false, false));
            // A folder at the lock's path makes writing the lock fail.
            Directory.CreateDirectory(Path.Combine(dir, "p.lock"));
            string error;
            Assert.False(project.LoadProject(file, true, out error));
            // The open fails, and q.vmpx stays the open project with its own lock in place.
            Assert.StartsWith("Could not write into file " + file, error);
            Assert.Equal(other, project.ProjectFileName);
            Assert.True(File.Exists(Path.Combine(dir, "q.lock")));
        }

        [Fact]
        public void PathsAndCacheFollowTheProjectFile()
        {
            Assert.Equal("Untitled.vmpx", project.ProjectFileName_Suggested);
            // The temporary folder is keyed by the process id, so two running programs do not
            // share it.
            string temp = Path.Combine(Path.GetTempPath(), "VDC_Explorer", Process.GetCurrentProcess().Id.ToString());
            Assert.Equal(Path.Combine(temp, "x.png"), project.GetTemporaryPath("x.png"));
            Assert.Equal("http://userguide.vendor.example", VdcProject.getHelpURL());
            // The ".." climbs from C:\p\q to C:\p, then t\x.jpg is appended.
            Assert.Equal(@"C:\p\t\x.jpg", VdcProject.UnMakeRelativePath(@"..\t\x.jpg", @"C:\p\q"));

            Fill();
            Assert.Equal(new[] { "A", "B" }, project.GetGroupNames(false));
            // Fill hid group B, so asking for visible groups only returns A.
            Assert.Equal(new[] { "A" }, project.GetGroupNames(true));
            // The material name is the texture file name without its extension, and its path is
            // the file beside the model.
            Assert.Equal(Path.Combine(dir, "brick.png"), project.GetMaterials().Single(x => x.materialName == "brick").fullpath);

            string file = Path.Combine(dir, "p.vmpx");
            Assert.True(project.SaveProject(file, false, false));
            Assert.Equal(file, project.ProjectFileName_Suggested);
            string cache = project.GetProjectFolder("Cache", true);
            // The cache lies in a folder named after the project file, next to it.
            Assert.Equal(dir + @"\p\Cache", cache);
            // Cached screenshots no topic refers to go when the project is saved.
            project.Topics[0].Viewpoints[0].HighQualityScreenshot = new VdcImportTopicScreenshot() { Filename = "keep.png" };
            File.WriteAllText(cache + @"\keep.png", "");
            File.WriteAllText(cache + @"\old.png", "");
            Assert.True(project.SaveProject(file, false, false));
            Assert.Equal(new[] { "keep.png" }, Directory.GetFiles(Path.Combine(dir, "p", "Cache")).Select(Path.GetFileName));

            // Disposing the project removes the process's temporary folder and the project's lock.
            project.Dispose();
            Assert.False(Directory.Exists(temp));
            Assert.False(File.Exists(Path.Combine(dir, "p.lock")));
        }

        [Fact]
        public void ExportPackageNeedsLicenceOutsideSingleFileView()
        {
            Assert.False(VdcLicense.License.IsValid());
            Assert.Equal("Garvetra VDC Explorer", VdcLicense.GetSoftwareName());
            var form = new HostForm();
            VdcProject.dynSketchForm = form;
            // With no valid licence, a normal project keeps package export disabled.
            project.updateExportButtons();
            Assert.False(form.barButton_ExportPackage.Enabled);

            string file = Path.Combine(dir, "p.vmpx"), error = "";
            Assert.True(project.SaveProject(file, false, false));
            // A model loaded by LoadFile into single-file view enables export even without a
            // licence.
            Assert.True(project.LoadFile(Model("m.vm", "A"), ref error), error);
            Assert.True(form.barButton_ExportPackage.Enabled);
            // Opening a real project disables export again.
            Open(file);
            Assert.False(form.barButton_ExportPackage.Enabled);
        }

        [Fact]
        public void FilesThatAreNoProjectsDoNotOpen()
        {
            string newer = Path.Combine(dir, "newer.vmpx"), text = Path.Combine(dir, "text.vmpx"), package = Path.Combine(dir, "broken.zip");
            // Well-formed, but its version is higher than the loader accepts.
            File.WriteAllText(newer, "<Vdc version=\"2\"><Item Type=\"CaldaRel.VdcStore, CaldaRel\" ID=\"0\" /></Vdc>");
            File.WriteAllText(text, "no project");
            // A zip that holds no project file.
            using (ZipArchive zip = ZipFile.Open(package, ZipArchiveMode.Create))
                zip.CreateEntry("readme.txt");

            string error;
            Assert.False(project.LoadProject(newer, true, out error));
            Assert.Equal("VMPX file version not supported", error);
            Assert.False(project.LoadProject(package, true, out error));
            Assert.Equal("File '" + package + "' does not contain project - broken package ?", error);
            // Plain text fails too, though no particular message is required here.
            Assert.False(project.LoadProject(text, true, out error));
            // Nor does a file that names a type outside the project.
            string foreign = Path.Combine(dir, "foreign.vmpx");
            // The second item names a type that is not part of the project.
            File.WriteAllText(foreign, "<Vdc version=\"1\"><Item Type=\"CaldaRel.VdcStore, CaldaRel\" ID=\"0\" /><Item Type=\"System.Collections.ArrayList\" ID=\"1\" /></Vdc>");
            Assert.False(project.LoadProject(foreign, true, out error));
            // None of the failed opens leaves a project file name or a lock behind.
            Assert.Null(project.ProjectFileName);
            Assert.Empty(Directory.GetFiles(dir, "*.lock"));
        }

        [Fact]
        public void ProjectFileWithoutAttributeCollectionOpens()
        {
            string file = Path.Combine(dir, "old.vmpx");
            // Holds only the store item, with no attribute collection.
            File.WriteAllText(file, "<Vdc version=\"1\"><Item Type=\"CaldaRel.VdcStore, CaldaRel\" ID=\"0\" /></Vdc>");
            Open(file);
            // It still opens, and the project ends up with no attributes and no attribute columns.
            Assert.Empty(project.TopicAttributes);
            Assert.Empty(project.TopicFormat.topicAttributeFormat);
        }

        [Fact]
        public void PackageSavedWithoutModelPlugin()
        {
            // A host program without the plug-in of .vm models keeps the imports as they are.
            ComposePlugins(dir);
            project.Store.Add(new Topic() { Heading = "Packed" });
            string package = Path.Combine(dir, "pkg.zip");
            Assert.True(project.SaveProject(package, false, false), string.Join("\n", shown));
            project.NewProject();
            Assert.Contains("topic|", Open(package));
            Assert.Equal("Packed", project.Topics.Single().Heading);
        }

        /// <summary>
        /// Throws during the save pass, which makes SaveProject return false.
        /// </summary>
        class UnsavableObject : VdcBaseObject
        {
            public override void DoAtProjectSave()
            {
                throw new IOException("Disk full");
            }
        }

        [Fact]
        public void FailedSaveIntoOpenPackageKeepsIt()
        {
            ComposePlugins(dir);
            project.Store.Add(new Topic() { Heading = "Packed" });
            string package = Path.Combine(dir, "pkg.zip");
            Assert.True(project.SaveProject(package, false, false), string.Join("\n", shown));
            project.Store.Add(new UnsavableObject());
            // Fails while saving into the open package. The package must still open afterwards
            // with its earlier topic.
            Assert.False(project.SaveProject(project.ProjectFileName, false, false));
            project.NewProject();
            Assert.Contains("topic|", Open(package));
        }

        [Fact]
        public void FailedSaveKeepsTheSavedFileAndItsChanges()
        {
            project.Store.Add(new Topic() { Heading = "Saved" });
            string file = Path.Combine(dir, "p.vmpx");
            Assert.True(project.SaveProject(file, false, false), string.Join("\n", shown));
            project.Store.Add(new UnsavableObject());
            Assert.False(project.SaveProject(file, false, false));
            // The failed save leaves the changes unsaved and keeps the file as it was last
            // written.
            Assert.True(project.IsDirtyStore);
            project.NewProject();
            Assert.Contains("|Saved|", Open(file));
        }

        [Fact]
        public void SerializedCollectionsComeBackWhole()
        {
            // A dictionary value that is null comes back as null.
            var doc = new System.Xml.XmlDocument();
            var root = (System.Xml.XmlElement)doc.AppendChild(doc.CreateElement("Vdc"));
            // The null value is written as an item so that deserializing brings back both keys.
            new Serializer().Serialize(root, new Dictionary<string, string> { { "a", null }, { "b", "x" } }, null);
            var back = (Dictionary<string, string>)new Serializer().DeSerialize(root, null);
            Assert.Null(back["a"]);
            Assert.Equal("x", back["b"]);

            // A list with an item that cannot be read fails rather than coming back empty.
            doc.LoadXml("<Sizes><Item Type=\"System.Int32\">1</Item><Item Type=\"System.Int32\">one</Item></Sizes>");
            // The second item, "one", is not an Int32, so reading the list throws.
            Assert.ThrowsAny<Exception>(() => Serializer.XmlDeSerializeList(typeof(List<int>), doc.DocumentElement, new Serializer(), null, null));
        }
    }
}
