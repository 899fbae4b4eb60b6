using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace FSUtilsNS
{
    /// <summary>
    /// Attributes of one file, keyed by the names that were asked for ("lastwritetime", "size",
    /// "owner", "Id" ...); names are compared without case. A file system leaves out the names it
    /// does not know.
    /// </summary>
    public class FileAttributeSet : Dictionary<string, object>
    {
        public FileAttributeSet()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public DateTime LastWriteTime
        {
            get
            {
                object value;
                return TryGetValue("lastwritetime", out value) ? (DateTime)value : DateTime.MinValue;
            }
        }

        public long Size
        {
            get
            {
                object value;
                return TryGetValue("size", out value) ? Convert.ToInt64(value) : 0;
            }
        }

        /// <summary>
        /// Compares only the names that both sets hold, so a local "lastwritetime,size" set can be
        /// compared with a remote "lastwritetime,size,owner" set.
        /// </summary>
        public bool HasSameAttributes(FileAttributeSet other)
        {
            foreach (KeyValuePair<string, object> pair in this)
            {
                object value;
                if (other.TryGetValue(pair.Key, out value) && !Equals(pair.Value, value))
                    return false;
            }
            return true;
        }

        internal static FileAttributeSet Make(string names, DateTime lastWriteTime, long size)
        {
            FileAttributeSet attrs = new FileAttributeSet();
            foreach (string name in names.Split(','))
            {
                string key = name.Trim();
                if (key.Equals("lastwritetime", StringComparison.OrdinalIgnoreCase))
                    attrs[key] = lastWriteTime;
                else if (key.Equals("size", StringComparison.OrdinalIgnoreCase))
                    attrs[key] = size;
            }
            return attrs;
        }
    }

    /// <summary>
    /// One file system: the local disk, a zip package or a remote store. Paths are Windows paths
    /// ("\\"); a relative path is taken from FolderName. Listings return names relative to the
    /// listed folder, each with prefix in front.
    /// </summary>
    public abstract class FolderListingBase
    {
        public abstract string FolderName { get; }

        public abstract bool FileExists(string path);
        public abstract bool FolderExists(string path);
        public abstract void CreateFolder(string path);
        public abstract void DeleteFile(string path);
        public abstract string[] GetFileList(string folder, string pattern, SearchOption searchOption, string prefix);
        public abstract string[] GetFolderList(string folder, string pattern, SearchOption searchOption, string prefix);

        /// <summary>
        /// names is a comma list, e.g. "lastwritetime,size". A missing file throws
        /// FileNotFoundException.
        /// </summary>
        public abstract FileAttributeSet GetAttributes(string path, string names);

        public abstract Stream Open(string path, FileMode mode, FileAccess access);

        /// <summary>
        /// bRelative true gives the path relative to FolderName, false the full path under
        /// FolderName. A path outside FolderName is kept as it is.
        /// </summary>
        public virtual string PathRelative(string path, bool bRelative)
        {
            string rel = FSUtils.IsRooted(path) ? FSUtils.StripFolder(FolderName, path) : path;
            if (rel == null)
                return path;
            return bRelative ? rel : FSUtils.Join(FolderName, rel);
        }

        /// <summary>
        /// Sets path to this process's temporary folder under the system temp folder
        /// ("%TEMP%\appName\&lt;process id&gt;") when it is empty, and creates the folder when it
        /// is missing.
        /// </summary>
        public static void GetTempFolder(ref string path, string appName)
        {
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Path.GetTempPath(), appName, Process.GetCurrentProcess().Id.ToString());
            Directory.CreateDirectory(path);
        }
    }
}
