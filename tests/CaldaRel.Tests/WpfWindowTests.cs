using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using FSUtilsNS;
using Xunit;

namespace CaldaRel.Tests
{
    /// <summary>
    /// The calls that the WPF windows (LoginUserControl, SelectProject, ExportGeometryDialog) make
    /// into the plugin, the project link info and the 3D module; WPF itself can't be loaded under
    /// Mono, so the windows' own steps are taken here as they take them.
    /// </summary>
    public class WpfWindowTests
    {
        [Fact]
        public void SelectProjectWritesTheProjectConfiguration()
        {
            using (var meSync = new MeSyncTests())
            {
                Assert.True(meSync.Login(MeSyncTests.Password).Item1);
                FolderListingBase fs = meSync.loginService.getRemoteFilesystem();
                fs.CreateFolder("Acme\\Bridge");
                string mainId = fs.GetAttributes("Acme", "Id")["Id"].ToString();
                string projectId = fs.GetAttributes("Acme\\Bridge", "Id")["Id"].ToString();

                // SubmitProjectInfo's writes, by the member names it looks up: the main project field
                // (vendorName where there is no mainProjectName), then url and ids where they exist.
                var collaboration = new CollaborationProjectInfo();
                var magnet = new MagnetEnterpriseProjectInfo();
                foreach (object conf in new object[] { collaboration, magnet })
                {
                    Type classType = conf.GetType();
                    classType.GetFieldOrProperty("collaborationUrl")?.SetValue(conf, meSync.loginService.connectUrl);
                    (classType.GetFieldOrProperty("mainProjectName") ?? classType.GetFieldOrProperty("vendorName")).SetValue(conf, "Acme");
                    classType.GetFieldOrProperty("projectName").SetValue(conf, "Bridge");
                    classType.GetFieldOrProperty("mainProjectId")?.SetValue(conf, mainId);
                    classType.GetFieldOrProperty("projectId")?.SetValue(conf, projectId);
                }

                Assert.Equal(meSync.loginService.connectUrl, collaboration.collaborationUrl);
                Assert.Equal("Acme/Bridge (Id: " + projectId + ")", collaboration.GetFullName());
                Assert.Equal(int.Parse(mainId), collaboration.GetProjectId(false));
                Assert.False(collaboration.IsEmptyConfig());
                Assert.Equal("Acme", magnet.vendorName);
                Assert.Equal("Bridge", magnet.SelectedProject);
            }
        }

        [Fact]
        public void ExportPassesTheDialogArgumentsToThe3dModule()
        {
            Assembly.Load("vm-viewer");
            Assembly.Load("VdcModuleVm");
            // The list that buttonExport_Click builds for a selected area, an origin, groups, types
            // and no topics, written to the temporary file of a remote export.
            var args = new List<string> { "/area", "0 0 10 10", "/origin", "1 2 3", "/filtergroups", "NoSuchGroup", "/types", "wall", "/noviewpoints" };
            string tmpUploadPath = VdcProject.Instance.GetTemporaryPath("model.vm");
            string resultMessage = "";
            Assert.True(View3d.exportFile(tmpUploadPath, args, ref resultMessage), resultMessage);
            Assert.Equal("origin;1;2;3", File.ReadAllText(tmpUploadPath).Trim());
            File.Delete(tmpUploadPath);

            // A refused export comes back false with the message that the dialog shows.
            Assert.False(View3d.exportFile(VdcProject.Instance.GetTemporaryPath("model.fbx"), args, ref resultMessage));
            Assert.Contains("fbx", resultMessage);
        }
    }
}
