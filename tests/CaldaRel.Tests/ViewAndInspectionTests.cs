/*
 * Integration tests that drive the 3D view configuration, view calls, texture lookup and
 * inspection storage through the shared VdcProject singleton, saving and reopening projects in a
 * temporary folder made for each run. xUnit builds a new class instance for every test, so the
 * constructor and Dispose bracket each test. They reset the shared configuration and project, and
 * Dispose also clears the host form, the static window values, the registry user-folder value and
 * the folder. Write, Save and SaveAndOpen put files and projects in that folder. Most checks edit
 * the static configuration, round-trip a project and then read the applied values back.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using CaldaRel.Geometry;
using CaldaRel.InspectionTool;
using CaldaRel.InspectionTool.InspectionTemplates;
using CaldaRel.Topics;
using Microsoft.Win32;
using Xunit;

namespace CaldaRel.Tests
{
    /// <summary>
    /// The parts of the host's main form that the library reaches through VdcProject.dynSketchForm.
    /// </summary>
    public class ViewTestHostForm
    {
        /// <summary>
        /// Down records whether the marker button ends up pressed, and Reloads counts
        /// ReloadRenderWindow calls, so tests can assert how often a new render window was asked
        /// for.
        /// </summary>
        public class BarButton { public bool Down; }
        public class RenderControl { public int Reloads; public void ReloadRenderWindow() { Reloads++; } }
        public BarButton barButtonItemShowMarkers = new BarButton();
        public RenderControl vmRenderControl1 = new RenderControl();
    }

    /// <summary>
    /// 3D view configuration, view calls, textures and inspection data, run as the host program
    /// runs them: projects are created, saved and opened through VdcProject.
    /// </summary>
    public class ViewAndInspectionTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form (32 hex digits, no hyphens) gives each test instance its own folder,
        /// so leftovers from earlier runs can't collide. Dispose deletes it recursively.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ViewTests_" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// The registry value name under which tests point the user library at a test folder.
        /// Dispose deletes it so the next test starts with no user library.
        /// </summary>
        readonly string userDirValue = "UserDir" + ApplicationFeatures.Instance.GetApplicationNameInRegistry();
        /// <summary>
        /// A singleton shared by every test, which is why both the constructor and Dispose call
        /// NewProject.
        /// </summary>
        readonly VdcProject project = VdcProject.Instance;
        /// <summary>
        /// A WinForms timer ticks only while a message loop pumps, such as the one a modal message
        /// box runs. Each tick then closes every open form.
        /// </summary>
        readonly System.Windows.Forms.Timer guard = new System.Windows.Forms.Timer { Interval = 500 };

        public ViewAndInspectionTests()
        {
            // Loads the viewer assemblies by name before any view call. Assembly.Load throws if
            // one can't be found, so the test fails here rather than later.
            Assembly.Load("vm-viewer");
            Assembly.Load("VdcModuleVm");
            // Configuration and project are reset at the start as well as in Dispose, because both
            // are statics that outlive a single test.
            Configuration3dView.configuration.ProcessFileAsText("");
            project.NewProject();
            // A message box shown on a failed save or open is closed, so a failure can't hang the run.
            guard.Tick += (s, e) => System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList().ForEach(x => x.Close());
            guard.Start();
        }

        /// <summary>
        /// The timer goes first so no form is closed during cleanup. The statics that tests set are
        /// put back before the configuration and project are reset. The folder is removed last,
        /// after nothing in the project can still refer to it.
        /// </summary>
        public void Dispose()
        {
            guard.Dispose();
            VdcProject.dynSketchForm = null;
            Rendering.current_window_enable_stereo = false;
            Rendering.current_window_fullscreen_antialiasing = null;
            Configuration3dView.configuration.ProcessFileAsText("");
            project.NewProject();
            RegistryKey key = null;
            // The value is deleted only when the key opens. Passing false means a test that never
            // set the value doesn't throw.
            if (RegistryHelper.OpenApplicationRegKey(ref key))
                using (key)
                    key.DeleteValue(userDirValue, false);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Creates any parent folders, so name may hold subfolders such as "tex/wood.jpg".
        /// Overwrites an existing file and returns its full path.
        /// </summary>
        string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Saves the project under name in the test folder.
        /// </summary>
        string Save(string name)
        {
            string file = Path.Combine(dir, name);
            // Before saving, a Cache folder is made inside a folder named after the file; for
            // "p.vmpx" this is dir/p/Cache.
            Directory.CreateDirectory(Path.Combine(dir, Path.GetFileNameWithoutExtension(name), "Cache"));
            Assert.True(project.SaveProject(file, false, false));
            return file;
        }

        /// <summary>
        /// Saves the project, starts a new project and opens the saved one again.
        /// </summary>
        void SaveAndOpen(string name)
        {
            string file = Save(name);
            project.NewProject();
            string error;
            // The loader's error text is the assert message, so a failed open shows its reason.
            Assert.True(project.LoadProject(file, true, out error), error);
        }

        /// <summary>
        /// A shortcut to the static configuration that the whole program shares. Edits through it
        /// are global, hence the resets in Dispose.
        /// </summary>
        static Configuration3dView Conf
        {
            get { return Configuration3dView.configuration; }
        }

        [Fact]
        public void ConfigurationSavedInTheProjectIsAppliedOnOpen()
        {
            // The edits to rendering, control, texture paths and distance unit sit between
            // GetSet(true) and GetSet(false) at the full update level.
            Conf.GetSet(true, Configuration3dView.ConfigurationUpdateLevel.EUpdateAllParameters);
            Conf.rendering.shadows = true;
            Conf.control.show_markers = true;
            Conf.projectTexturePaths.Add("tex");
            Conf.DistanceUnit = Configuration3dView.EDistanceUnit.us_feet;
            Conf.GetSet(false, Configuration3dView.ConfigurationUpdateLevel.EUpdateAllParameters);
            Conf.setNavigationMode("walk");
            Conf.WorldOrigin = new VdcPoint3D(1, 2, 3.5);
            var host = new ViewTestHostForm();
            // With a host form set, the test can see the marker button state and count
            // render-window reloads.
            VdcProject.dynSketchForm = host;

            string file = Save("p.vmpx");
            project.NewProject();
            // The view moves on before the project is opened again.
            Conf.SetValue("rendering.shadows", false);
            Conf.setNavigationMode("fly");
            View3d.ClearWorldOrigin();
            string error;
            Assert.True(project.LoadProject(file, true, out error), error);

            // A fresh configuration filled by GetSet(true) shows what the open applied to the
            // view, apart from the shared object.
            var view = new Configuration3dView();
            view.GetSet(true, Configuration3dView.ConfigurationUpdateLevel.EUpdateAllParameters);
            Assert.True(view.rendering.shadows);
            Assert.Equal("walk", view.control.navigation_mode);
            Assert.Equal(new[] { "tex" }, view.projectTexturePaths);
            Assert.Equal("walk", Conf.control.current_navigation_mode);
            Assert.Equal(Configuration3dView.EDistanceUnit.us_feet, Conf.DistanceUnit);
            Assert.Equal("1 2 3.5", View3d.getWorldOriginAsText());
            // The open presses the marker button but asks for no new render window, as Reloads
            // stays 0.
            Assert.True(host.barButtonItemShowMarkers.Down);
            Assert.Equal(0, host.vmRenderControl1.Reloads);
        }

        [Fact]
        public void WindowOnlyValuesAreNotSavedAndAConfigurationAppliesAfterANewProject()
        {
            Conf.GetSet(true, Configuration3dView.ConfigurationUpdateLevel.EUpdateAllParameters);
            // Stereo, antialiasing and the current navigation mode belong to the open window. The
            // XML checks below show they are left out of the serialized configuration, while
            // shadows is written.
            Conf.rendering.enable_stereo = true;
            Conf.rendering.fullscreen_antialiasing = "4x";
            Conf.control.current_navigation_mode = "walk";
            var text = new StringWriter();
            new XmlSerializer(typeof(Configuration3dView)).Serialize(text, Conf);
            Assert.Contains("shadows", text.ToString());
            Assert.DoesNotContain("enable_stereo", text.ToString());
            Assert.DoesNotContain("fullscreen_antialiasing", text.ToString());
            Assert.DoesNotContain("current_navigation_mode", text.ToString());

            // A new project leaves the configuration without rendering values.
            project.NewProject();
            // After NewProject, applying a configuration that sets only rendering values still
            // takes effect.
            Conf.ApplyConfiguration(new Configuration3dView { rendering = new Rendering { shadows = true } });
            Assert.True(Conf.rendering.shadows);
        }

        [Fact]
        public void GlobalAndProjectIniFilesAreFoundAndApplied()
        {
            // The global file is the one in the user's texture library folder.
            Write(Path.Combine("library", "vdc-explorer.ini"), "[control]\nshow_markers=1\n[rendering]\nfullscreen_antialiasing=4x\n");
            // Points the user library at dir/library, the folder holding the global ini, so
            // NewProject reads show_markers=1 and presses the marker button.
            Assert.True(RegistryHelper.TrySetApplicationRegValue(userDirValue, Path.Combine(dir, "library")));
            var host = new ViewTestHostForm();
            VdcProject.dynSketchForm = host;
            project.NewProject();
            Assert.True(Conf.control.show_markers);
            Assert.True(host.barButtonItemShowMarkers.Down);

            // Antialiasing takes a new render window.
            Conf.ReloadRenderWindowIfNeeded();
            Assert.Equal(1, host.vmRenderControl1.Reloads);
            Assert.Equal("4x", Rendering.current_window_fullscreen_antialiasing);

            // A project's own file lies beside it when it has no imports folder; its stereo mode
            // takes a new window once, on open.
            Write("vdc-explorer.ini", "[rendering]\nenable_stereo=true\n");
            // The project ini is written into dir, beside p.vmpx. Opening applies enable_stereo,
            // which costs one more reload (2 in all). A second ReloadRenderWindowIfNeeded finds
            // nothing to change, and the count stays 2.
            SaveAndOpen("p.vmpx");
            Assert.True(Conf.rendering.enable_stereo);
            Assert.True(Rendering.current_window_enable_stereo);
            Assert.Equal(2, host.vmRenderControl1.Reloads);
            Conf.ReloadRenderWindowIfNeeded();
            Assert.Equal(2, host.vmRenderControl1.Reloads);
        }

        [Fact]
        public void ViewOfAModelAndATopicSavedFromIt()
        {
            // The model's origin line sets the world origin to 1 2 3.5. The text form and the
            // configuration's z of 3.5 are both checked.
            string model = Write("m.vm", "origin;1;2;3.5\nobject;wall;g1;\n");
            string error = "";
            Assert.True(project.LoadFile(model, ref error), error);
            Assert.False(View3d.IsModelEmpty());
            Assert.Equal("1 2 3.5", View3d.getWorldOriginAsText());
            Assert.Equal(3.5, Conf.WorldOrigin.z);

            // Saving the view into a topic takes the camera and keeps the topic's visibilities,
            // while the view keeps its own.
            var topic = new Topic();
            // The topic starts with camera X=10 and visibility g2, while the view has X=1 and g1.
            // After the switch the topic holds X=1 but still g2, the view keeps g1, and a
            // high-quality screenshot file exists.
            topic.Viewpoints.Add(new Viewpoint { Camera = new KeyFrame { X = 10 }, ObjectVisibilities = new ObservableBindingList<ObjectVisibility> { new ObjectVisibility { VmAttributeValue = "g2" } } });
            View3d.SetCameraPosition(new KeyFrame { X = 1 }, true);
            View3d.SetCurrentViewObjectVisibilities(new[] { new ObjectVisibility { VmAttributeValue = "g1" } });
            View3d.SwitchAndSaveView(topic, true);
            Assert.Equal(1, topic.Viewpoints[0].Camera.X);
            Assert.Equal("g2", topic.Viewpoints[0].ObjectVisibilities.Single().VmAttributeValue);
            Assert.Equal("g1", View3d.GetCurrentViewObjectVisibilities().Single().VmAttributeValue);
            Assert.True(File.Exists(topic.Viewpoints[0].GetHighQualityScreenshotPath()));

            // Clearing the origin leaves empty text and a null WorldOrigin. Removing the only
            // imported file leaves the model empty again.
            View3d.ClearWorldOrigin();
            Assert.Equal("", View3d.getWorldOriginAsText());
            Assert.Null(Conf.WorldOrigin);
            Assert.True(project.RemoveImportedFile(model));
            Assert.True(View3d.IsModelEmpty());
        }

        [Fact]
        public void TexturesFoundByNameInTheTextureFolders()
        {
            Write(Path.Combine("tex", "wood.jpg"), "wood");
            string library = Path.GetDirectoryName(Write(Path.Combine("lib", "stone.png"), "stone"));
            // Only the texture-path part of the configuration is read and written back. "tex" is
            // relative to the project folder, and library is absolute.
            Conf.GetSet(true, Configuration3dView.ConfigurationUpdateLevel.ETexturePathes);
            Conf.projectTexturePaths.Add("tex");
            Conf.projectTexturePaths.Add(library);
            Conf.GetSet(false, Configuration3dView.ConfigurationUpdateLevel.ETexturePathes);
            string error = "";
            string model = Write("m.vm", "object;wall;g1;tex/wood.jpg\nobject;floor;g1;\n");
            Assert.True(project.ImportNewFile(model, true, ref error).Value, error);
            var materials = project.GetMaterials().Select(x => x.ToString()).ToList();
            // The model is removed before the asserts on the materials list. Sorting by descending
            // length puts the wood entry first, whatever order GetMaterials returns.
            Assert.True(project.RemoveImportedFile(model));
            Assert.Equal(new[] { "Material: 'wood' (wood.jpg)", "Material: 'default'" }, materials.OrderByDescending(x => x.Length));
            SaveAndOpen("p.vmpx");

            // A texture is asked for by name; its extension doesn't matter.
            string fullpath = "";
            byte[] buffer = null;
            // "wood.png" finds tex/wood.jpg and "stone.bmp" finds lib/stone.png: the lookup goes
            // by base name and ignores the extension.
            Assert.True(MaterialManager.Instance.LoadFile("wood.png", ref fullpath, ref buffer, ref error, false), error);
            Assert.Equal("wood", System.Text.Encoding.UTF8.GetString(buffer));
            Assert.True(MaterialManager.Instance.LoadFile("stone.bmp", ref fullpath, ref buffer, ref error, false), error);
            Assert.Equal("stone", System.Text.Encoding.UTF8.GetString(buffer));
            Assert.False(MaterialManager.Instance.LoadFile("glass.png", ref fullpath, ref buffer, ref error, false));
            Assert.Contains("Could not locate texture 'glass.png'", error);
            // The failure message lists the searched folders in order, with the relative "tex"
            // shown resolved under dir, then the library folder.
            Assert.EndsWith("following:\n" + dir + "\\tex\n" + library, error);

            // An absolute path is taken as it is when the file is there.
            Assert.True(MaterialManager.Instance.FileExists("texture", Path.Combine(library, "stone.png")));
            // No "elsewhere" folder exists, yet wood.gif is reported as found, because its name
            // matches wood.jpg in a texture folder. glass.gif matches nothing anywhere, so the
            // check is false.
            Assert.True(MaterialManager.Instance.FileExists("texture", Path.Combine(dir, "elsewhere", "wood.gif")));
            Assert.False(MaterialManager.Instance.FileExists("texture", Path.Combine(dir, "elsewhere", "glass.gif")));
        }

        [Fact]
        public void TexturesResolvedInsideAPackage()
        {
            // A package as it comes from another user: the project and its Textures folder.
            string plain = Save("plain.vmpx");
            project.NewProject();
            string package = Path.Combine(dir, "p.vmpz");
            // The package is a zip holding the saved project and a Textures folder with wood.jpg.
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(plain, "p.vmpx");
                zip.CreateEntryFromFile(Write("wood.jpg", "wood"), "Textures/wood.jpg");
            }
            string error;
            Assert.True(project.LoadProject(package, true, out error), error);

            string path;
            FSUtilsNS.AnyFolder fs;
            // "wood.png" resolves to the zipped wood.jpg. The folder returned reports IsZip and
            // reads the entry's text.
            Assert.True(MaterialManager.Instance.ResolvePath("wood.png", out path, out fs, ref error, false), error);
            Assert.True(fs.IsZip());
            Assert.Equal("wood", fs.ReadAllText(path));
            // A path already under the package's Textures folder comes back unchanged, even though
            // any.png is not in the zip.
            Assert.True(MaterialManager.Instance.ResolvePath(package + "\\Textures\\any.png", out path, out fs, ref error, false));
            Assert.Equal(package + "\\Textures\\any.png", path);

            // Another package opened at once looks in its own Textures folder.
            string other = Path.Combine(dir, "q.vmpz");
            using (var zip = ZipFile.Open(other, ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(plain, "q.vmpx");
                zip.CreateEntryFromFile(Write("stone.jpg", "stone"), "Textures/stone.jpg");
            }
            project.NewProject();
            // After NewProject, opening a second package makes lookups use its own Textures
            // folder, so "stone.png" finds its stone.jpg.
            Assert.True(project.LoadProject(other, true, out error), error);
            Assert.True(MaterialManager.Instance.ResolvePath("stone.png", out path, out fs, ref error, false), error);
            Assert.Equal("stone", fs.ReadAllText(path));
        }

        [Fact]
        public void LoadFile2ReportsAnUnchangedFile()
        {
            SaveAndOpen("p.vmpx");
            string file = Write("materials.ini", "a");
            long ticks = 0;
            byte[] buffer = null;
            string error = "";
            // The first call loads the file and sets ticks to its last write time. A second call
            // with those ticks returns false and clears error, which marks the file as unchanged.
            Assert.True(MaterialManager.Instance.LoadFile2("project", "materials.ini", ref ticks, ref buffer, ref error));
            Assert.Equal(File.GetLastWriteTime(file).Ticks, ticks);
            error = "x";
            Assert.False(MaterialManager.Instance.LoadFile2("project", "materials.ini", ref ticks, ref buffer, ref error));
            Assert.Equal("", error);
            File.WriteAllText(file, "b");
            // The write time is moved a minute ahead so the tick count surely differs from the
            // stored one, even on coarse file-system clocks. The next call reloads and returns
            // "b".
            File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));
            Assert.True(MaterialManager.Instance.LoadFile2("project", "materials.ini", ref ticks, ref buffer, ref error));
            Assert.Equal("b", System.Text.Encoding.UTF8.GetString(buffer));

            // The user library is the folder that the registry names.
            Assert.False(MaterialManager.Instance.FileExists("userlibrary", "materials.ini"));
            Assert.True(RegistryHelper.TrySetApplicationRegValue(userDirValue, dir));
            Assert.True(MaterialManager.Instance.FileExists("userlibrary", "materials.ini"));
            // A missing project file returns false with a message about the absent materials file.
            Assert.False(MaterialManager.Instance.LoadFile2("project", "missing.ini", ref ticks, ref buffer, ref error));
            Assert.StartsWith("Materials file does not exist", error);
        }

        [Fact]
        public void InspectionTemplatesAreTheXmlFilesOfTheUserLibrary()
        {
            // Reading and writing a template wants WPF's colours (PresentationCore), which Mono
            // doesn't have; the files are found here.
            Assert.Empty(InspectionTemplateHelper.GetInspectionTemplateFiles());
            Assert.True(RegistryHelper.TrySetApplicationRegValue(userDirValue, dir));
            Write("Bridge.xml", "");
            Write("Road.XML", "");
            Write("notes.txt", "");
            // Files ending in .xml in any letter case are listed, and notes.txt is not. The report
            // template path is in the same user library folder.
            Assert.Equal(new[] { "Bridge.xml", "Road.XML" }, InspectionTemplateHelper.GetInspectionTemplateFiles().Select(Path.GetFileName).OrderBy(x => x));
            Assert.Equal(Path.Combine(dir, "InspectionReportTemplate.xlsx"), InspectionTemplateHelper.ReportTemplate);
        }

        [Fact]
        public void InspectionDataSavedInTheProjectComesBack()
        {
            ApplicationFeatures features = ApplicationFeatures.Instance;
            // The application features singleton is swapped for one with another name, keeping
            // manufacturer and product. The finally block restores it even when an assert fails.
            ApplicationFeatures.Instance = new ApplicationFeatures { ApplicationName = "Magnet Inspection", ApplicationManufacturer = features.ApplicationManufacturer, ProductName = features.ProductName };
            try
            {
                // A project's template can't be written here: its options want WPF's colours
                // (PresentationCore), which Mono doesn't have.
                project.NewProject();
                var finding = new InspectionFinding(new VdcPoint3D(1, 2, 3), new VdcPoint3D(4, 5, 6), new VdcVector3D(0, 1, 0), new VdcVector3D(0, 0, 1));
                finding.Properties.Add("cracked");
                project.InspectionFindingsStorage.InspectionFindings.Add(finding);
                project.GeoReferencedImagesStorage.AddImage(new GeoReferencedImagesStorage.Image(Path.Combine(dir, "index.txt"), "a.jpg", 4, new VdcPoint3D(1, 2, 3), new VdcVector3D(0, 1, 0), new VdcVector3D(0, 0, 1)));
                project.GeoReferencedImagesStorage.AddImage(new GeoReferencedImagesStorage.Image { ImagePath = "ungrouped.jpg" });
                // The project is saved with whatever extension the swapped features give.
                SaveAndOpen("p" + ApplicationFeatures.Instance.GetProjectFileExtension());

                var back = project.InspectionFindingsStorage.InspectionFindings.Single();
                Assert.Equal(3, back.MarkerPosition.z);
                Assert.Equal(1, back.CameraUp.z);
                Assert.Equal("cracked", back.Properties.Single());
                // Both images are kept in the collection, but GetAllImages returns only the
                // grouped one: GroupId 4 and camera at 1, 2, 3, which sum to 6.
                Assert.Equal(2, project.GeoReferencedImagesStorage.Collection.Count);
                var image = project.GeoReferencedImagesStorage.GetAllImages().Single();
                Assert.Equal(4, image.GroupId);
                Assert.Equal(6, image.CameraPosition.x + image.CameraPosition.y + image.CameraPosition.z);
            }
            finally
            {
                ApplicationFeatures.Instance = features;
            }
        }
    }
}
