/*
 * Runs the host program's helpers against a throw-away temp folder, a test-only settings folder
 * and the current user's registry. xUnit builds a new instance for each test, so the constructor
 * points ApplicationSettings at a data folder named after that test's temp folder and drops the
 * cached switch key. Dispose undoes this: it deletes the settings folder, restores the folder
 * name, deletes the registry values the tests write and removes the temp folder. Tests that change
 * other static state put it back in finally blocks so later tests start clean. That state includes
 * the loaded profile, the project infos and the server address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using FlexibleMessageBoxNS;
using Microsoft.Win32;
using VdcInterfaces;
using VdcModuleCollaboration;
using VdcUi;
using Xunit;

namespace CaldaRel.Tests
{
    /// <summary>
    /// Product profile, settings file, registry, start-up helpers and the project's link to the cloud
    /// project, called as the host program calls them. (Started as a program: HostStartUpTests.)
    /// </summary>
    public class ApplicationTests : IDisposable
    {
        /// <summary>
        /// A new folder under the temp path for each test instance; its last segment also names the
        /// settings folder and is reused by the temporary-path test.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Kept so Dispose can put back the static folder name that the constructor overwrites.
        /// </summary>
        readonly string dataFolderName = ApplicationSettings.ApplicationDataFolderName;

        public ApplicationTests()
        {
            // settings.xml of these tests goes to a folder of their own.
            ApplicationSettings.ApplicationDataFolderName = "CaldaRelTests_" + Path.GetFileName(dir);
            ReopenSwitches();
        }

        /// <summary>
        /// Mono drops every open handle of a registry key when one of them is closed, so the handle
        /// that DevelopmentSpeedUpHelpers keeps is opened again, as at the start of the program.
        /// </summary>
        internal static void ReopenSwitches()
        {
            // The private field is looked up by name; if it is renamed, GetField gives null and
            // this line throws a NullReferenceException.
            typeof(DevelopmentSpeedUpHelpers).GetField("rk", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public void Dispose()
        {
            // Must run before the next line restores the folder name, or it would delete the real
            // settings folder instead of the test one.
            Directory.Delete(Path.GetDirectoryName(ApplicationSettings.GetSettingsFilePath()), true);
            ApplicationSettings.ApplicationDataFolderName = dataFolderName;
            // These are the two switches written through DevelopmentSpeedUpHelpers.SetValue below;
            // passing false makes a missing value no error.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Garvetra VDC", true))
                foreach (string name in new[] { "CollaborationServerURL", "TestFeature" })
                    key.DeleteValue(name, false);
            // The null check covers the case where no test has created the application key.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryHelper.ApplicationRegistryPath, true))
                key?.DeleteValue("TestValue", false);
            // Done again after the deletions so the next test opens the switch key afresh.
            ReopenSwitches();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ProfileLoadedWithItsDerivedNames()
        {
            // The profile name is taken from the file name: "ApplicationFeaturesSketch.xml" gives
            // "Sketch" (checked below).
            string file = Path.Combine(dir, "ApplicationFeaturesSketch.xml");
            File.WriteAllText(file, "<ApplicationFeatures ApplicationManufacturer=\"Novapoint Tests VDC\" ApplicationName=\"VDC Sketch3D\" ProductName=\"VDC Sketch3D V 19.2.0\" />");
            // LoadProfile creates a folder for the application under a documents folder named
            // after the manufacturer; the finally block removes it.
            string documents = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Novapoint Tests VDC");
            try
            {
                ApplicationFeatures features = ApplicationFeatures.LoadProfile(file);
                Assert.Same(features, ApplicationFeatures.Instance);
                Assert.Equal("Sketch", features.ProfileName);
                Assert.Equal("Novapoint Tests VDC Sketch3D", features.ApplicationFullName);
                Assert.Equal("Sketch3D", features.GetApplicationNameInRegistry());
                Assert.Equal("Novapoint Tests VDC Sketch3D V 19.2.0", features.ProductFullName);
                Assert.Equal(".vmpx", features.GetProjectFileExtension());
                Assert.Equal(Path.Combine(documents, "VDC Sketch3D", "RecentFiles.xml"), features.GetRecentFilesPath());
                Assert.True(Directory.Exists(Path.Combine(documents, "VDC Sketch3D")));
                // A novapoint manufacturer keeps its settings under the vendor's fixed key.
                Assert.Equal(@"SOFTWARE\Vianova\Novapoint\VDC Sketch3D V 19.2.0", RegistryHelper.ApplicationRegistryPath);
                // A missing profile keeps the one loaded.
                Assert.Same(features, ApplicationFeatures.LoadProfile(Path.Combine(dir, "ApplicationFeaturesMissing.xml")));
            }
            finally
            {
                // Instance is static, so it is cleared to keep this profile from leaking into
                // other tests that read the registry path.
                ApplicationFeatures.Instance = null;
                if (Directory.Exists(documents))
                    Directory.Delete(documents, true);
            }
        }

        [Fact]
        public void SettingsByCategoryAndKey()
        {
            // Saving the same category and key twice keeps one element holding the last value, as
            // the XML check below shows.
            ApplicationSettings.SaveSetting("Views", "lastDocument", "a.vmpx");
            ApplicationSettings.SaveSetting("Views", "lastDocument", "b.vmpx");
            ApplicationSettings.SaveSetting("Collaboration", "ServerAddress", "https://settings.example");
            Assert.Equal("b.vmpx", ApplicationSettings.GetSetting("Views", "lastDocument", "none"));
            // Keys are looked up only within their category, so a key saved under Collaboration is
            // not found under Views.
            Assert.Equal("none", ApplicationSettings.GetSetting("Views", "ServerAddress", "none"));
            // A key that cannot be an XML element name returns the default instead of throwing.
            Assert.Equal("none", ApplicationSettings.GetSetting("Views", "last document", "none"));
            // Each category is one element and each key is one child of it, in the order first
            // saved.
            Assert.Equal("<Settings><Views><lastDocument>b.vmpx</lastDocument></Views><Collaboration><ServerAddress>https://settings.example</ServerAddress></Collaboration></Settings>",
                XElement.Load(ApplicationSettings.GetSettingsFilePath()).ToString(SaveOptions.DisableFormatting));

            // A settings file that can't be read gives the defaults, and saving starts it again.
            File.WriteAllText(ApplicationSettings.GetSettingsFilePath(), "<Settings><Views>");
            Assert.Equal("none", ApplicationSettings.GetSetting("Views", "lastDocument", "none"));
            ApplicationSettings.SaveSetting("Views", "zoom", "2");
            // The broken content is dropped, not repaired: only the newly saved key remains.
            Assert.Equal("<Settings><Views><zoom>2</zoom></Views></Settings>", XElement.Load(ApplicationSettings.GetSettingsFilePath()).ToString(SaveOptions.DisableFormatting));
        }

        [Fact]
        public void ApplicationKeyAndFeatureSwitches()
        {
            // This expected path is the one seen while no profile is loaded.
            Assert.Equal(@"SOFTWARE\Garvetra VDC\VDC Explorer", RegistryHelper.ApplicationRegistryPath);
            Assert.True(RegistryHelper.TrySetApplicationRegValue("TestValue", "42"));
            Assert.Equal("42", RegistryHelper.GetApplicationRegValue("TestValue"));
            Assert.Null(RegistryHelper.GetApplicationRegValue("TestMissingValue"));

            // Only a DWORD 1 switches a feature on; the strings read any value.
            var values = new Dictionary<object, bool> { [1] = true, [5] = false, ["1"] = false };
            foreach (var value in values)
            {
                DevelopmentSpeedUpHelpers.SetValue("TestFeature", value.Key);
                Assert.Equal(value.Value, DevelopmentSpeedUpHelpers.IsFeatureEnabled("TestFeature"));
                Assert.Equal(value.Key.ToString(), DevelopmentSpeedUpHelpers.GetString("TestFeature"));
            }
            // A missing switch reads as "" here, while GetApplicationRegValue above gives null for
            // a missing value.
            Assert.Equal("", DevelopmentSpeedUpHelpers.GetString("TestMissingValue"));
            Assert.False(DevelopmentSpeedUpHelpers.IsTestKeyCoombinationPressed());
        }

        [Fact]
        public void CollaborationServerAddressSources()
        {
            try
            {
                // The address set by the program wins, even an empty one.
                CollaborationProjectInfo.g_CollaborationServerAddress = "";
                Assert.Equal("", CollaborationProjectInfo.GetCollaborationServerAddress());
                // With the program's address null, the built-in default applies; the settings file
                // then overrides it, and the registry switch overrides both.
                CollaborationProjectInfo.g_CollaborationServerAddress = null;
                Assert.Equal("https://collab-server.example", CollaborationProjectInfo.GetCollaborationServerAddress());
                ApplicationSettings.SaveSetting("Collaboration", "ServerAddress", "https://settings.example");
                Assert.Equal("https://settings.example", CollaborationProjectInfo.GetCollaborationServerAddress());
                DevelopmentSpeedUpHelpers.SetValue("CollaborationServerURL", "https://development.example//");
                // The doubled trailing slash of the switch value is cut to one.
                Assert.Equal("https://development.example/", CollaborationProjectInfo.GetCollaborationServerAddress());
            }
            finally
            {
                // The address is static, so it is reset even when an assert fails.
                CollaborationProjectInfo.g_CollaborationServerAddress = null;
            }
        }

        [Fact]
        public void CollaborationProjectLinkAndIds()
        {
            // Setting null and reading back gives a fresh, empty info object.
            CollaborationProjectInfo.CurrentProjectInfo = null;
            var info = CollaborationProjectInfo.CurrentProjectInfo;
            Assert.True(info.IsEmptyConfig());
            info.collaborationUrl = "https://collab-server.example";
            info.mainProjectName = "Main";
            info.projectName = "Sub";
            info.mainProjectId = "7";
            info.projectId = "65539";
            info.deletedTopicAttributes = new List<DeletedTopicAttributeInfo> { new DeletedTopicAttributeInfo("Cost", "Number") };
            try
            {
                Assert.False(info.IsEmptyConfig());
                Assert.Equal("Main/Sub (Id: 65539)", info.GetFullName());
                // GetProjectId(false) gives the main project's id, 7. In the id below, 7 becomes
                // the eight hex digits 00000007 and 65539 (0x10003) the groups 0001 and 0003,
                // replacing the first 16 hex digits of the given guid.
                Assert.Equal(7, info.GetProjectId(false));
                // Topic ids start with the ids of the main project and the sub project.
                Assert.Equal("00000007" + "0001" + "0003" + "89abcdef01234567", VdcProject.MakeGuidCollaborationProjectSpecific("0123456789abcdef89abcdef01234567"));

                // Only a link checked with the server is saved in the project, without the deleted attributes.
                Assert.Equal("", CollaborationProjectInfo.CurrentProjectInfoAsXml());
                // Once the link is marked valid, the XML is produced and carries projectId as an
                // attribute.
                info.bVerifiedToBeValid = true;
                XElement xml = XElement.Parse(CollaborationProjectInfo.CurrentProjectInfoAsXml());
                Assert.Equal("65539", (string)xml.Attribute("projectId"));
                // The deleted attributes are left out of the XML but stay on the object itself.
                Assert.DoesNotContain("Cost", xml.ToString());
                Assert.Single(info.deletedTopicAttributes);

                // With no sub-project id, the name drops its "(Id: ...)" part and the no-argument
                // GetProjectId gives 0.
                info.projectId = "";
                Assert.Equal("Main/Sub", info.GetFullName());
                Assert.Equal(0, info.GetProjectId());
            }
            finally
            {
                CollaborationProjectInfo.CurrentProjectInfo = null;
            }
        }

        [Fact]
        public void MagnetEnterpriseLinkAndConversionToolUnpacked()
        {
            // As the next two asserts show, setting CurrentProjectInfo strips the vendor folder
            // from each imported file and clears vendorName.
            MagnetEnterpriseProjectInfo.CurrentProjectInfo = new MagnetEnterpriseProjectInfo { vendorName = "Acme", importedFiles = { "Acme/a.job", "b.job" } };
            Assert.Equal(new[] { "a.job", "b.job" }, MagnetEnterpriseProjectInfo.CurrentProjectInfo.importedFiles);
            Assert.Null(MagnetEnterpriseProjectInfo.CurrentProjectInfo.vendorName);
            MagnetEnterpriseProjectInfo.CurrentProjectInfo = null;

            // The tool comes as Job2MagnetXML.zip beside the library and is unpacked into the documents folder.
            string zip = Path.Combine(Path.GetDirectoryName(typeof(MagnetEnterpriseProjectInfo).Assembly.Location), "Job2MagnetXML.zip");
            // true gives the folder the tool set is unpacked into; false gives the path of the
            // unpacked executable (used below).
            string target = MagnetEnterpriseProjectInfo.GetJob2MagnetPath(true);
            // Before the zip exists, the call returns a message naming the zip path; success
            // returns "".
            Assert.Equal("Required zip was not found: " + zip, MagnetEnterpriseProjectInfo.ExtractJob2MagnetXMLToolSet());
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("Job2MagnetXML.exe").Open()))
                    writer.Write("tool");
                using (var writer = new StreamWriter(archive.CreateEntry("Geo/geoid.txt").Open()))
                    writer.Write("geoid");
            }
            try
            {
                Assert.Equal("", MagnetEnterpriseProjectInfo.ExtractJob2MagnetXMLToolSet());
                Assert.Equal("tool", File.ReadAllText(MagnetEnterpriseProjectInfo.GetJob2MagnetPath(false)));
                Assert.Equal("geoid", File.ReadAllText(Path.Combine(target, "Geo", "geoid.txt")));
                // tps_dir.ini is written in UTF-16 little-endian with the FF FE byte-order mark,
                // and its Geo entry points at the unpacked Geo folder.
                byte[] ini = File.ReadAllBytes(Path.Combine(target, "tps_dir.ini"));
                Assert.Equal(new byte[] { 0xFF, 0xFE }, ini.Take(2));
                Assert.Equal("[Directories]" + Environment.NewLine + "Geo=" + Path.Combine(target, "Geo") + Environment.NewLine, Encoding.Unicode.GetString(ini, 2, ini.Length - 2));
            }
            finally
            {
                File.Delete(zip);
                Directory.Delete(target, true);
                // The parent folder is removed only when empty, so other content there survives.
                if (!Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(target)).Any())
                    Directory.Delete(Path.GetDirectoryName(target));
            }
        }

        [Fact]
        public void CollaborationXmlAndParseHelpers()
        {
            var uploaded = new DateTime(2021, 2, 3, 4, 5, 6, DateTimeKind.Utc);
            string topic = new TopicHeader { Id = "t1", heading = "Wall", Uploaded = uploaded, Posted = uploaded.AddDays(1) }.GetXMLFromObject();
            // The serialized string declares utf-16, so the declaration is cut off before the
            // element is embedded in a list.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?><Topic id=\"t1\"", topic);
            // The second topic gives posted as a date without a time, and it still deserializes.
            var topics = XElement.Parse("<TopicList>" + topic.Substring(topic.IndexOf("?>") + 2) + "<Topic id=\"t2\" uploaded=\"2021-01-01T00:00:00Z\" posted=\"2021-01-01\" /></TopicList>").DeserializeToList<TopicHeader>();
            Assert.Equal(new[] { "t1", "t2" }, topics.Select(x => x.Id));
            Assert.Equal(uploaded, topics[0].Uploaded.ToUniversalTime());
            Assert.Equal(uploaded.AddDays(1), topics[0].Posted);
            Assert.Equal("Wall", topics[0].heading);
            // Each child element is one item, whatever elements it holds itself.
            var versions = new XElement("VersionList", XElement.Parse(new TopicVersion { Id = 1, Tag = "fixed" }.GetXMLFromObject()), XElement.Parse(new TopicVersion { Id = 2 }.GetXMLFromObject())).DeserializeToList<TopicVersion>();
            Assert.Equal(new[] { "fixed", null }, versions.Select(x => x.Tag));
            // Called on a null element, the extension returns an empty list instead of throwing.
            Assert.Empty(((XElement)null).DeserializeToList<Project>());

            // Unparsable text and null both give 0; the group separator in "1,234" is accepted.
            Assert.Equal(new[] { 1234, 0, 0 }, new[] { "1,234", "x", null }.Select(x => x.TryParseInt()));
            Assert.Equal(2.5, "2.5".TryParseDouble());
            // On bad input, ToDateTime gives null while TryParseTime gives DateTime.MinValue.
            Assert.Null("no date".ToDateTime());
            Assert.Equal(DateTime.MinValue, "no date".TryParseTime());
            // The trailing h is accepted: "01:30h" reads as one hour thirty, 90 minutes.
            Assert.Equal(TimeSpan.FromMinutes(90), "01:30h".ToTimeSpan());
        }

        [Fact]
        public void StartUpHelpersAskTheUserOnErrors()
        {
            Exception thrown;
            // Thrown rather than only constructed, so the exception carries a stack trace from
            // this method.
            try { throw new InvalidOperationException("broken"); } catch (Exception ex) { thrown = ex; }
            var shown = new List<string>();
            // Each box blocks the call that shows it, but a WinForms Timer ticks through the
            // message loop the modal box runs, so this handler can answer it.
            using (var timer = new Timer { Interval = 100 })
            {
                // The user answers Yes (continue) to every box.
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList())
                    {
                        shown.Add(form is FlexibleMessageBoxForm ? "error box" : "catch box");
                        // Setting DialogResult on a modal form closes it and returns that result
                        // to the caller.
                        form.DialogResult = DialogResult.Yes;
                    }
                };
                timer.Start();
                // With this entry naming the test method and class, Catch shows a form other than
                // the FlexibleMessageBox; after removing it, the same exception shows the
                // FlexibleMessageBox, giving the order checked at the end.
                VdcCatch.ExcludeExceptions["test"] = new List<string> { "StartUpHelpersAskTheUserOnErrors", "ApplicationTests" };
                VdcCatch.Catch(thrown);
                VdcCatch.ExcludeExceptions.Remove("test");
                VdcCatch.Catch(thrown);

                string path;
                // A name under the temp path resolves to the full path of the existing test
                // folder.
                Assert.True(FileUtil.GetTemporaryPath(Path.GetFileName(dir), out path));
                Assert.Equal(dir, path);
                File.WriteAllText(Path.Combine(dir, "file"), "");
                // A path that runs through a file cannot be made, so the call gives false and an
                // empty path.
                Assert.False(FileUtil.GetTemporaryPath(Path.Combine(Path.GetFileName(dir), "file", "sub"), out path));
                Assert.Equal("", path);
            }
            Assert.Equal(new[] { "catch box", "error box" }, shown);
            // Under the test runner the helpers do not count as design mode.
            Assert.False(DesignModeHelper.IsInDesignMode);
        }

        [Fact]
        public void ClassCallerOfAMissingAssemblyReturnsNull()
        {
            // An assembly that cannot be found gives null instead of an exception.
            Assert.Null(new ClassCaller("NoSuchAssembly", "NoSuch.Class", false).DoCall("!GetValue"));
        }
    }
}
