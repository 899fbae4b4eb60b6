/*
 * Runs the sync login plugin end to end against a local folder. The constructor puts the
 * credentials in environment variables, stores the folder's file URI as the server address in the
 * registry, loads the plugin assembly from beside CaldaRel.dll and creates its first
 * IRemoteConnection type. Login turns the callback-based asyncLogin into a result the test can
 * wait on. One test logs in, lists and creates folders, uploads a file and logs out; the other
 * checks that a wrong password is refused and leaves no token. Dispose removes the registry value
 * and the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using CaldaRel.SSO;
using FSUtilsNS;
using Microsoft.Win32;
using Xunit;

namespace CaldaRel.Tests
{
    public class MeSyncTests : IDisposable
    {
        private const string User = "tester";
        internal const string Password = "right password";

        private readonly string dir = Path.Combine(Path.GetTempPath(), "MeSyncTests-" + Guid.NewGuid().ToString("N"));
        private readonly string storage;
        internal readonly IRemoteConnection loginService;

        public MeSyncTests()
        {
            storage = Path.Combine(dir, "storage");
            // The top level of storage holds a single company folder, the only entry the first
            // listing should return.
            Directory.CreateDirectory(Path.Combine(storage, "Acme"));
            Environment.SetEnvironmentVariable("MESYNC_USER", User);
            Environment.SetEnvironmentVariable("MESYNC_PASSWORD", Password);
            // The sync server address that Configuration reads, pointed at the storage folder.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Garvetra VDC"))
            {
                // This value is written before Configuration.Current is read at the end of the
                // constructor.
                key.SetValue("meSyncServerURL", new Uri(storage).AbsoluteUri);
            }

            // Found as LoginUserControl finds it: meSync.dll beside CaldaRel.dll, its IRemoteConnection type.
            Assembly plugin = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(typeof(IRemoteConnection).Assembly.Location), "meSync.dll"));
            loginService = (IRemoteConnection)Activator.CreateInstance(plugin.GetTypes().First(type => typeof(IRemoteConnection).IsAssignableFrom(type)));
            loginService.connectUrl = Configuration.Current.MagnetEnterpriseApiUrl;
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Garvetra VDC", true))
            {
                key.DeleteValue("meSyncServerURL", false);
            }

            Directory.Delete(dir, true);
        }

        internal Tuple<bool, string> Login(string password)
        {
            var reported = new TaskCompletionSource<Tuple<bool, string>>();
            // The callback completes the TaskCompletionSource. The test fails if it is not called
            // within 10 s.
            loginService.asyncLogin(User, password, (succeeded, info) => reported.SetResult(Tuple.Create(succeeded, info)));
            Assert.True(reported.Task.Wait(10000));
            return reported.Task.Result;
        }

        [Fact]
        public void LoginListCreateUploadLogout()
        {
            Assert.True(Login(Password).Item1);
            Assert.True(loginService.isLogged());
            FolderListingBase fs = loginService.getRemoteFilesystem();

            // As SelectProject lists the companies, creates a project and reads its id.
            Assert.Equal(new[] { "Acme" }, fs.GetFolderList("", "*", SearchOption.TopDirectoryOnly, ""));
            fs.CreateFolder("Acme\\Bridge");
            Assert.Equal(new[] { "Bridge" }, fs.GetFolderList("Acme", "*", SearchOption.TopDirectoryOnly, ""));
            object id = fs.GetAttributes("Acme\\Bridge", "Id")["Id"];
            // Forward and back slashes name the same folder, and each folder has its own id.
            Assert.Equal(id, fs.GetAttributes("Acme/Bridge", "Id")["Id"]);
            Assert.NotEqual(id, fs.GetAttributes("Acme", "Id")["Id"]);

            // As ExportGeometryDialog uploads the exported file.
            string exported = Path.Combine(dir, "model.xml");
            File.WriteAllText(exported, "<model/>");
            // The upload must return true and leave no form open once it has finished.
            Assert.True(FSUtils.asyncCopyFiles(null, "Uploading file model.xml...", "Uploading file", LocalFolder.Instance, fs, "*", new List<string> { exported }, "Acme\\Bridge\\Export", true, null));
            Assert.Equal(0, Application.OpenForms.Count);
            Assert.Equal("<model/>", File.ReadAllText(Path.Combine(storage, "Acme", "Bridge", "Export", "model.xml")));
            FileAttributeSet attrs = fs.GetAttributes("Acme\\Bridge\\Export\\model.xml", "lastwritetime,size,owner");
            // Size is 8 bytes, the length of "<model/>", and owner is the logged-in user.
            Assert.Equal(8L, attrs.Size);
            Assert.Equal(User, attrs["owner"]);

            loginService.logout();
            Assert.False(loginService.isLogged());
            // After logout the remote filesystem is unavailable, and asking for it throws.
            Assert.Throws<InvalidOperationException>(() => loginService.getRemoteFilesystem());
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            Tuple<bool, string> refused = Login("wrong password");
            Assert.False(refused.Item1);
            // A refusal carries a non-empty message and stores no refresh token.
            Assert.False(string.IsNullOrEmpty(refused.Item2));
            Assert.False(loginService.isLogged());
            Assert.Null(loginService.RefreshToken);
        }
    }
}
