/*
 * Serves FolderListingBase from the local disk through System.IO, resolving every path by joining
 * it to the root with FSUtils.Join. Listings return names relative to the listed folder behind a
 * caller's prefix and, for AllDirectories, descend into every subfolder. Instance is created on
 * first use and reused afterwards.
 */
using System.Collections.Generic;
using System.IO;

namespace FSUtilsNS
{
    /// <summary>
    /// The local disk. Relative paths are taken from the root folder; Instance has the root ""
    /// (the current folder) and takes full paths.
    /// </summary>
    public class LocalFolder : FolderListingBase
    {
        private static LocalFolder _instance;
        private string _root;

        public LocalFolder(string root)
        {
            _root = root;
        }

        public static LocalFolder Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new LocalFolder("");
                return _instance;
            }
        }

        public override string FolderName
        {
            get { return _root; }
        }

        /// <summary>
        /// An empty joined path stands for the current folder, so the System.IO calls get "."
        /// instead of an empty string.
        /// </summary>
        private string Resolve(string path)
        {
            string full = FSUtils.Join(_root, path);
            return full.Length == 0 ? "." : full;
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

        /// <summary>
        /// With bRecursive false the folder must be empty, or Directory.Delete throws.
        /// </summary>
        public void DeleteFolder(string path, bool bRecursive)
        {
            Directory.Delete(Resolve(path), bRecursive);
        }

        /// <summary>
        /// Returns names, not full paths: prefix plus each name, with subfolder names added for
        /// AllDirectories.
        /// </summary>
        public override string[] GetFileList(string folder, string pattern, SearchOption searchOption, string prefix)
        {
            List<string> result = new List<string>();
            AddNames(Resolve(folder), prefix, pattern, searchOption, false, result);
            return result.ToArray();
        }

        public override string[] GetFolderList(string folder, string pattern, SearchOption searchOption, string prefix)
        {
            List<string> result = new List<string>();
            AddNames(Resolve(folder), prefix, pattern, searchOption, true, result);
            return result.ToArray();
        }

        /// <summary>
        /// Adds the names in dir to result, each as prefix + name; subfolders follow with
        /// "sub\" added to the prefix. A folder that does not exist adds nothing.
        /// </summary>
        private static void AddNames(string dir, string prefix, string pattern, SearchOption searchOption, bool bFolders, List<string> result)
        {
            if (!Directory.Exists(dir))
                return;
            // The pattern applies at every level, but the descent below goes into all subfolders,
            // matching or not. Listing "*.txt" with prefix "" finds "c.txt" in sub "b" as
            // "b\c.txt".
            foreach (string path in bFolders ? Directory.GetDirectories(dir, pattern) : Directory.GetFiles(dir, pattern))
                result.Add(prefix + Path.GetFileName(path));
            if (searchOption == SearchOption.AllDirectories)
            {
                foreach (string sub in Directory.GetDirectories(dir))
                {
                    string name = Path.GetFileName(sub);
                    AddNames(Path.Combine(dir, name), prefix + name + "\\", pattern, searchOption, bFolders, result);
                }
            }
        }

        public override FileAttributeSet GetAttributes(string path, string names)
        {
            FileInfo fi = new FileInfo(Resolve(path));
            if (!fi.Exists)
                throw new FileNotFoundException("Could not find file '" + path + "'.", path);
            // Checking first makes a missing file throw with the path as given, not the resolved
            // one.
            return FileAttributeSet.Make(names, fi.LastWriteTime, fi.Length);
        }

        public override Stream Open(string path, FileMode mode, FileAccess access)
        {
            // The caller owns the returned stream and must dispose it.
            return new FileStream(Resolve(path), mode, access);
        }
    }
}
