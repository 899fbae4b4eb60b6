/*
 * Exercises the library's calls into the 3D view, the 3D view configuration, topic format syncing
 * and the licence check, in process, after the renderer and 3D module assemblies are loaded. Each
 * test that writes files makes a unique temp folder and deletes it in finally. One test compiles
 * and runs a separate program in the build output folder, so a new project's format dialog is
 * checked in a process with none of this test run's state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using CaldaRel.Topics;
using TopicFormatNS;
using Xunit;

namespace CaldaRel.Tests
{
    /// <summary>
    /// The library's calls into the renderer, the 3D module, the native 3D view and the licence
    /// manager, run against the stand-ins in stubs/.
    /// </summary>
    public class StandInTests
    {
        public StandInTests()
        {
            // The host program has its renderer and 3D module loaded before it calls the library.
            Assembly.Load("vm-viewer");
            // Loaded by name before any library call; xUnit runs this constructor before each
            // test.
            Assembly.Load("VdcModuleVm");
        }

        [Fact]
        public void View3dCameraAndClipPlanesRoundTrip()
        {
            var camera = new KeyFrame { X = 1, Y = 2, Z = 3, LX = 4, LY = 5, LZ = 6, T = 7 };
            // X is changed on the caller's object after the call, but the read below still gives
            // 1, so the view keeps its own copy of the values.
            View3d.SetCameraPosition(camera, true);
            View3d.SetClipPlaneString("0 0 1 -2");
            camera.X = 99;
            // KeyFrame prints X, Y, Z, LX, LY, LZ and T separated by spaces.
            Assert.Equal("1 2 3 4 5 6 7", View3d.GetCameraPosition().ToString());
            Assert.Equal("0 0 1 -2", View3d.GetClipPlaneString());

            // Going through a viewpoint without saving the view puts camera and clip planes back.
            var viewpoint = new Viewpoint { Camera = new KeyFrame { X = 10 }, ClipPlanes = "1 0 0 5" };
            // The viewpoint's camera X of 10 and its plane "1 0 0 5" must not remain afterwards.
            View3d.SwitchAndSaveView(viewpoint, false, false);
            Assert.Equal("1 2 3 4 5 6 7", View3d.GetCameraPosition().ToString());
            Assert.Equal("0 0 1 -2", View3d.GetClipPlaneString());
        }

        [Fact]
        public void ProjectConfigurationFileIsReadIntoTheConfiguration()
        {
            string dir = Path.Combine(Path.GetTempPath(), "StandInTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "imports"));
            try
            {
                File.WriteAllText(Path.Combine(dir, "imports", "vdc-explorer.ini"),
                    "[rendering]\nshadows=true\n[control]\nshow_markers=1\ncurrent_navigation_mode=walk\n[unitsettings]\ndistanceunit=feet\n");
                var conf = new Configuration3dView();
                conf.LoadLocalProjectConfigurationFile(Path.Combine(dir, "p.vmpx"));
                // GetSet with true reads the stored settings into the object, here at the level
                // that covers all parameters.
                conf.GetSet(true, Configuration3dView.ConfigurationUpdateLevel.EUpdateAllParameters);
                Assert.True(conf.rendering.shadows);
                Assert.True(conf.control.show_markers);
                Assert.Equal("walk", conf.control.navigation_mode);
                Assert.Equal(Configuration3dView.EDistanceUnit.feet, conf.DistanceUnit);

                conf.rendering.shadows = false;
                // GetSet with false writes the object back at the lighting level; a new instance
                // that reads all parameters then sees shadows off, so the settings outlive the
                // instance that wrote them.
                conf.GetSet(false, Configuration3dView.ConfigurationUpdateLevel.EUpdateLightningRendering);
                var other = new Configuration3dView();
                other.GetSet(true, Configuration3dView.ConfigurationUpdateLevel.EUpdateAllParameters);
                Assert.False(other.rendering.shadows);
                // GetConfiguration prints the bool in .NET's "False" spelling.
                Assert.Contains("shadows=False", other.GetConfiguration());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TopicFormatSyncsThroughTheNative3dView()
        {
            string dir = Path.Combine(Path.GetTempPath(), "StandInTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // The collection works on the project singleton, whose TopicFormat the sync and
                // the dialog update.
                var attributes = new NorleniaTopicAttributeTypeCollection(VdcProject.Instance);
                attributes.Add(new TopicAttribute(null) { Name = "Cost", Type = TopicAttribute.Types.Number });
                Assert.True(attributes.SyncTopicFormat(false));

                // The format editor of the 3D view hands back what it was given.
                attributes.ChangeTopicFormatDialog(IntPtr.Zero);
                // After the dialog, the project's format holds exactly one column, Cost.
                Assert.Equal(new[] { "Cost" }, VdcProject.Instance.TopicFormat.topicAttributeFormat.Select(x => x.columnName));

                var fromFile = new TopicFormat();
                // old_columnName and old_columnType are empty, so the column reads as new rather
                // than as a rename or retype.
                fromFile.topicAttributeFormat.Add(new TopicAttributeFormat { columnName = "Due", old_columnName = "", columnType = "Date", old_columnType = "", valueEnums = new System.Collections.Generic.List<EnumValueInfo>() });
                string markerConfig = Path.Combine(dir, "marker_config.xml");
                // Written as serializer XML with the true flag, the form the sync reads from
                // marker_config.xml.
                File.WriteAllText(markerConfig, ZenraFen.GenericsSerializer.ToXmlString(fromFile, true));
                // Reading the marker config adds Due after Cost in the attributes, while the
                // project format ends up with only the file's column.
                Assert.True(attributes.SyncTopicFormat(true, false, null, markerConfig));
                Assert.Equal(new[] { "Cost", "Due" }, attributes.Select(x => x.Name));
                Assert.Equal("Due", VdcProject.Instance.TopicFormat.topicAttributeFormat.Single().columnName);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TopicFormatDialogOnANewProjectInAFolderOfTheBuildOutput()
        {
            // A program beside the library, with only the files that the build put there.
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string exe = Path.Combine(bin, "NewInstall.exe");
            // Compiled against CaldaRel.dll in the build output, so the program loads that library
            // and the files beside it.
            HostRun.Compile(exe, @"using System;
using CaldaRel;
static class Program
{
    static void Main()
    {
        VdcProject.Instance.NewProject();
        VdcProject.Instance.Store.Add(new CaldaRel.Topics.Topic());
        VdcProject.Instance.TopicAttributes.ChangeTopicFormatDialog(IntPtr.Zero);
        Console.Write(Configuration3dView.configuration.control.show_markers);
    }
}", Path.Combine(bin, "CaldaRel.dll"));
            // --debug adds line numbers to any stack trace that reaches the error stream.
            var start = new ProcessStartInfo("mono", "--debug \"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read to the end,
                // so neither pipe can fill and stall the child.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, error.Result);
                // The program prints show_markers after the dialog; on a new project it must be
                // true.
                Assert.Equal("True", output);
            }
        }

        [Fact]
        public void LicenceIsAlwaysRefused()
        {
            VdcLicense.EnableLicensingSystem();
            Assert.False(VdcLicense.License.IsValid());
            // After enabling the licensing system, signing with these arguments returns the value
            // checked here.
            Assert.Equal(666, VdcLicense.SignKakeSign("modeler", false, false));
        }
    }
}
