using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FSUtilsNS;
using Xunit;

namespace CaldaRel.Tests
{
    public class FSUtilsTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static void Write(AnyFolder folder, string path, string text)
        {
            using (var writer = new StreamWriter(folder.Open(path, FileMode.Create, FileAccess.Write)))
                writer.Write(text);
        }

        [Theory]
        [InlineData("pkg.vmpz")]
        [InlineData("plain")]
        public void FolderAndPackageWrittenAndReadBack(string name)
        {
            // Written as VdcProject.SaveProject does: opened from the project file path, full and
            // relative paths mixed, saved, then closed.
            string root = Path.Combine(dir, name);
            var folder = new AnyFolder();
            folder.InitFromPath(root + "\\p.vmpx", FileMode.CreateNew, FileAccess.ReadWrite, true);
            Assert.Equal(root, folder.FolderName);
            folder.CreateFolder("Textures");
            Write(folder, root + "\\p.vmpx", "<Vdc/>");
            using (Stream stream = folder.Open("Textures\\wood.png", FileMode.Create, FileAccess.Write))
                stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
            Assert.Equal(3, folder.GetAttributes("Textures\\wood.png", "lastwritetime,size").Size);
            folder.CreateFolder(root + "\\Cache");
            Write(folder, "Cache\\old.jpg", "x");
            folder.Save();
            // What Save did not write into a package is dropped when it is closed.
            if (folder.IsZip())
                Write(folder, "Cache\\dropped.jpg", "x");
            folder.Close(false);
            Assert.False(folder.IsZip());

            // Read back as ProjectLoader.Load and MaterialManager do.
            var again = new AnyFolder(root, false);
            Assert.Equal(name.EndsWith(".vmpz"), again.IsZip());
            Assert.Equal(new[] { "p.vmpx" }, again.GetFileList("", "*.vmpx", ""));
            Assert.Equal("<Vdc/>", again.ReadAllText(root + "\\p.vmpx", Encoding.UTF8));
            Assert.Equal(new byte[] { 1, 2, 3 }, again.ReadAllBytes("Textures\\wood.png"));
            Assert.True(again.FolderExists(root + "\\Cache") && again.FileExists("Cache\\old.jpg"));
            Assert.False(again.FolderExists("Missing") || again.FileExists("Textures\\oak.png"));
            Assert.Equal(new[] { "Cache", "Textures" }, again.fs.GetFolderList("", "*", SearchOption.TopDirectoryOnly, "").OrderBy(x => x, StringComparer.Ordinal));
            Assert.Equal(new[] { "Cache\\old.jpg", "Textures\\wood.png", "p.vmpx" }, again.fs.GetFileList("", "*.*", SearchOption.AllDirectories, "").OrderBy(x => x, StringComparer.Ordinal));

            var attrs = again.GetAttributes("Textures\\wood.png", "lastwritetime,size");
            Assert.Equal(3, attrs.Size);
            Assert.InRange(attrs.LastWriteTime, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(1));
            var remote = new FileAttributeSet { { "lastwritetime", attrs.LastWriteTime }, { "size", 3L }, { "owner", "me" } };
            Assert.True(attrs.HasSameAttributes(remote));
            remote["size"] = 4L;
            Assert.False(attrs.HasSameAttributes(remote));

            string full = again.PathRelative("Textures\\wood.png", false);
            Assert.Equal(root + "\\Textures\\wood.png", full);
            Assert.Equal("Textures\\wood.png", again.PathRelative(full, true));

            again.DeleteFile("Cache\\old.jpg");
            Assert.False(again.FileExists("Cache\\old.jpg"));
            again.Save();
            again.Close(false);
            if (name.EndsWith(".vmpz"))
            {
                using (ZipArchive zip = ZipFile.OpenRead(root))
                    Assert.Equal(new[] { "Cache/", "Textures/", "Textures/wood.png", "p.vmpx" }, zip.Entries.Select(x => x.FullName).OrderBy(x => x, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void CopiesFromLocalFolderIntoPackageAndBack()
        {
            string src = Directory.CreateDirectory(Path.Combine(dir, "src")).FullName;
            File.WriteAllText(Path.Combine(src, "a.png"), "A");
            File.WriteAllText(Path.Combine(src, "b.jpg"), "B");
            string zipPath = Path.Combine(dir, "out.zip");
            var package = new AnyFolder(zipPath, FileMode.CreateNew);

            // The textures of VdcProject.SaveProject: full local paths into "Textures" by file name.
            var copied = new List<string>();
            Assert.True(FSUtils.CopyFiles(LocalFolder.Instance, package.fs, "*", new List<string> { src + "\\a.png" }, "Textures", true, copied, ""));
            Assert.Equal(new[] { "Textures\\a.png" }, copied);
            // The cache files: names in one folder copied to another.
            Assert.True(FSUtils.CopyFiles(AnyFolder.LocalFolderInstance, package, new List<string> { "b.jpg" }, src, "Cache"));
            Assert.False(FSUtils.CopyFiles(AnyFolder.LocalFolderInstance, package, new List<string> { "none.jpg" }, src, "Cache"));
            File.WriteAllText(Path.Combine(src, "a.png"), "new");
            Assert.True(FSUtils.CopyFiles(LocalFolder.Instance, package.fs, "*", new List<string> { src + "\\a.png" }, "Textures", false, null, ""));
            package.Save();
            package.Close(false);

            // Extracted whole as MagnetEnterpriseProjectInfo does, behind the progress window.
            string target = Path.Combine(dir, "target");
            var from = new AnyFolder(zipPath, FileMode.Open);
            Assert.True(FSUtils.asyncCopyFiles(null, "Preparing", "Preparing", from.fs, new AnyFolder(target, true).fs, "*", null, null, true, null));
            from.Close(false);
            Assert.Equal(0, Application.OpenForms.Count);
            Assert.Equal("A", File.ReadAllText(Path.Combine(target, "Textures", "a.png")));
            Assert.Equal("B", File.ReadAllText(Path.Combine(target, "Cache", "b.jpg")));
        }

        [Fact]
        public void MissingFilesAndCreateNewOnExistingFileThrow()
        {
            string zipPath = Path.Combine(dir, "p.zip");
            Assert.Throws<FileNotFoundException>(() => new AnyFolder(zipPath, FileMode.Open));
            Assert.Throws<FileNotFoundException>(() => new AnyFolder().ReadAllBytes(Path.Combine(dir, "none.png")));
            Assert.Throws<FileNotFoundException>(() => LocalFolder.Instance.GetAttributes(Path.Combine(dir, "none.png"), "size"));

            var package = new AnyFolder();
            package.InitFromPath(zipPath + "\\p.vmpx", FileMode.CreateNew, FileAccess.ReadWrite, true);
            Write(package, "p.vmpx", "<Vdc/>");
            Assert.Throws<IOException>(() => package.Open(zipPath + "\\p.vmpx", FileMode.CreateNew, FileAccess.Write));
            Assert.Throws<FileNotFoundException>(() => package.Open("none.vmpx", FileMode.Open, FileAccess.Read));
            Assert.Throws<FileNotFoundException>(() => package.GetAttributes("none.vmpx", "size"));
            package.Close(false);

            // SaveProject to an existing package without bAppend.
            Assert.Throws<IOException>(() => new AnyFolder().InitFromPath(zipPath + "\\p.vmpx", FileMode.CreateNew, FileAccess.ReadWrite, true));
        }
    }
}
