// Stands in for the remote file system of the cloud storage plugin: the signed-in account's storage,
// kept in a folder of this machine. GetAttributes knows "lastwritetime", "size", "owner" (the
// signed-in user) and "Id" (a number derived from the path, the same in every session).
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FSUtilsNS;

namespace meSync
{
    /// <summary>
    /// Paths are relative to the storage root, with "\" or "/" and an optional leading separator.
    /// </summary>
    internal class RemoteFolder : FolderListingBase
    {
        private string _root;
        private string _owner;

        public RemoteFolder(string root, string owner)
        {
            _root = root;
            _owner = owner;
        }

        /// <summary>
        /// The storage root; every path is taken from it.
        /// </summary>
        public override string FolderName
        {
            get { return ""; }
        }

        private static string Relative(string path)
        {
            return (path ?? "").Replace('/', '\\').Trim('\\');
        }

        private string Resolve(string path)
        {
            string rel = Relative(path);
            return rel.Length == 0 ? _root : Path.Combine(_root, rel.Replace('\\', Path.DirectorySeparatorChar));
        }

        public override bool FileExists(string path)
        {
            return File.Exists(Resolve(path));
        }

        public override bool FolderExists(string path)
        {
            return Directory.Exists(Resolve(path));
        }

        public override void CreateFolder(string path)
        {
            Directory.CreateDirectory(Resolve(path));
        }

        public override void DeleteFile(string path)
        {
            File.Delete(Resolve(path));
        }

        public override string[] GetFileList(string folder, string pattern, SearchOption searchOption, string prefix)
        {
            return new LocalFolder(_root).GetFileList(Relative(folder), pattern, searchOption, prefix);
        }

        public override string[] GetFolderList(string folder, string pattern, SearchOption searchOption, string prefix)
        {
            return new LocalFolder(_root).GetFolderList(Relative(folder), pattern, searchOption, prefix);
        }

        /// <summary>
        /// path names a file or a folder; a folder has the size 0.
        /// </summary>
        public override FileAttributeSet GetAttributes(string path, string names)
        {
            string full = Resolve(path);
            FileSystemInfo info = File.Exists(full) ? (FileSystemInfo)new FileInfo(full) : new DirectoryInfo(full);
            if (!info.Exists)
                throw new FileNotFoundException("Could not find '" + path + "'.", path);
            FileAttributeSet attrs = new FileAttributeSet();
            foreach (string name in names.Split(','))
            {
                string key = name.Trim();
                switch (key.ToLowerInvariant())
                {
                    case "lastwritetime":
                        attrs[key] = info.LastWriteTime;
                        break;
                    case "size":
                        attrs[key] = info is FileInfo ? ((FileInfo)info).Length : 0L;
                        break;
                    case "owner":
                        attrs[key] = _owner;
                        break;
                    case "id":
                        attrs[key] = IdOf(Relative(path));
                        break;
                }
            }
            return attrs;
        }

        /// <summary>
        /// The first bytes of the MD5 of the relative path, without regard to case, as a positive
        /// number.
        /// </summary>
        private static int IdOf(string rel)
        {
            using (MD5 md5 = MD5.Create())
                return System.BitConverter.ToInt32(md5.ComputeHash(Encoding.UTF8.GetBytes(rel.ToLowerInvariant())), 0) & int.MaxValue;
        }

        public override Stream Open(string path, FileMode mode, FileAccess access)
        {
            return new FileStream(Resolve(path), mode, access);
        }
    }
}
