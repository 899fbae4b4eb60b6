using System.IO;
using System.Text;

namespace FSUtilsNS
{
    /// <summary>
    /// Holds one file system in fs: the local disk (the default) or a zip package, chosen from
    /// the path that it is opened with.
    /// </summary>
    public class AnyFolder
    {
        public FolderListingBase fs;

        private static AnyFolder _localFolderInstance;

        public AnyFolder()
        {
            fs = LocalFolder.Instance;
        }

        /// <summary>
        /// FileMode.Open opens the package for reading only.
        /// </summary>
        public AnyFolder(string zipPath, FileMode mode)
        {
            InitFromPath(zipPath, mode, mode == FileMode.Open ? FileAccess.Read : FileAccess.ReadWrite, false);
        }

        /// <summary>
        /// A local folder (or a package); bCreate creates it when it is missing.
        /// </summary>
        public AnyFolder(string path, bool bCreate)
        {
            InitFromPath(path, bCreate ? FileMode.OpenOrCreate : FileMode.Open, FileAccess.ReadWrite, false);
        }

        public static AnyFolder LocalFolderInstance
        {
            get
            {
                if (_localFolderInstance == null)
                    _localFolderInstance = new AnyFolder();
                return _localFolderInstance;
            }
        }

        /// <summary>
        /// A path that is, or lies inside, a zip package ("C:\a\b.zip" or "C:\a\b.zip\b.vmpx")
        /// opens that package with mode and access. Any other path is a local folder; with
        /// bPathIsFile it names a file and the folder is the one holding it. mode Open needs the
        /// folder; the other modes create it.
        /// </summary>
        public void InitFromPath(string path, FileMode mode, FileAccess access, bool bPathIsFile)
        {
            string zipPath = FSUtils.FindZipPath(path);
            if (zipPath != null)
            {
                fs = new ZipFolder(zipPath, mode, access);
                return;
            }
            string folder = bPathIsFile ? FSUtils.FolderOf(path) : path;
            if (mode != FileMode.Open)
                Directory.CreateDirectory(folder);
            else if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException("Could not find folder '" + folder + "'.");
            fs = new LocalFolder(folder);
        }

        public bool IsZip()
        {
            return fs is ZipFolder;
        }

        /// <summary>
        /// A relative name (no drive and no leading "\") is a folder local to the project.
        /// </summary>
        public static bool IsLocalFolderName(string name)
        {
            return !FSUtils.IsRooted(name);
        }

        public string FolderName
        {
            get { return fs.FolderName; }
        }

        public bool FileExists(string path)
        {
            return fs.FileExists(path);
        }

        public bool FolderExists(string path)
        {
            return fs.FolderExists(path);
        }

        public void CreateFolder(string path)
        {
            fs.CreateFolder(path);
        }

        public void DeleteFile(string path)
        {
            fs.DeleteFile(path);
        }

        /// <summary>
        /// The names of the files directly in folder that match pattern, each with prefix in
        /// front.
        /// </summary>
        public string[] GetFileList(string folder, string pattern, string prefix = "")
        {
            return fs.GetFileList(folder, pattern, SearchOption.TopDirectoryOnly, prefix);
        }

        public byte[] ReadAllBytes(string path)
        {
            using (Stream stream = fs.Open(path, FileMode.Open, FileAccess.Read))
            using (MemoryStream buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Without encoding the text is read as UTF-8 unless a byte order mark says otherwise.
        /// </summary>
        public string ReadAllText(string path, Encoding encoding = null)
        {
            using (StreamReader reader = new StreamReader(fs.Open(path, FileMode.Open, FileAccess.Read), encoding ?? Encoding.UTF8, true))
                return reader.ReadToEnd();
        }

        public Stream Open(string path, FileMode mode, FileAccess access)
        {
            return fs.Open(path, mode, access);
        }

        public string PathRelative(string path, bool bRelative)
        {
            return fs.PathRelative(path, bRelative);
        }

        public FileAttributeSet GetAttributes(string path, string names)
        {
            return fs.GetAttributes(path, names);
        }

        /// <summary>
        /// Writes the changes of a package to disk; the package stays open.
        /// </summary>
        public void Save()
        {
            ZipFolder zip = fs as ZipFolder;
            if (zip != null)
                zip.Save();
        }

        /// <summary>
        /// Closes a package (dropping changes that Save did not write), deletes it when bDeleteFile is set, and goes
        /// back to the local disk.
        /// </summary>
        public void Close(bool bDeleteFile)
        {
            ZipFolder zip = fs as ZipFolder;
            if (zip != null)
            {
                zip.Close();
                if (bDeleteFile)
                    File.Delete(zip.FolderName);
            }
            fs = LocalFolder.Instance;
        }
    }
}
