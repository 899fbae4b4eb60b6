using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace FSUtilsNS
{
    /// <summary>
    /// A zip package. FolderName is the package path; a path inside it is either
    /// "&lt;package&gt;\sub\name" or "sub\name". Entries are kept with "/" and are found without
    /// regard to case or to "\" and "/". Changes are written by Save; Close drops the rest.
    /// </summary>
    public class ZipFolder : FolderListingBase
    {
        /// <summary>
        /// Set when the files of the packages are protected with a simple password; projects loaded
        /// from a package are then read-only.
        /// </summary>
        public static bool bSimplePasswordProtectAllFiles = false;

        private string _zipPath;
        private FileAccess _access;
        private ZipArchive _archive;
        private FileStream _stream;

        /// <summary>
        /// FileAccess.Read opens the package for reading only; otherwise it can be changed.
        /// </summary>
        internal ZipFolder(string zipPath, FileMode mode, FileAccess access)
        {
            _zipPath = zipPath;
            _access = access;
            OpenArchive(mode);
        }

        private void OpenArchive(FileMode mode)
        {
            bool bRead = _access == FileAccess.Read;
            _stream = new FileStream(_zipPath, mode, bRead ? FileAccess.Read : FileAccess.ReadWrite);
            try
            {
                _archive = new ZipArchive(_stream, bRead ? ZipArchiveMode.Read : ZipArchiveMode.Update);
            }
            catch
            {
                _stream.Dispose();
                throw;
            }
        }

        public static bool IsZipExtension(string path)
        {
            string ext = Path.GetExtension(path);
            return string.Equals(ext, ".zip", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(ext, ".vmpz", StringComparison.OrdinalIgnoreCase);
        }

        public override string FolderName
        {
            get { return _zipPath; }
        }

        /// <summary>
        /// Writes the package to disk and opens it again.
        /// </summary>
        internal void Save()
        {
            _archive.Dispose();
            OpenArchive(FileMode.Open);
        }

        /// <summary>
        /// Closes the package; changes not written by Save are dropped.
        /// </summary>
        internal void Close()
        {
            _stream.Dispose();
        }

        /// <summary>
        /// "&lt;package&gt;\a\b.txt", "a\b.txt" and "a/b.txt" all give "a/b.txt".
        /// </summary>
        private string EntryName(string path)
        {
            string name = FSUtils.StripFolder(_zipPath, path) ?? path;
            return name.Replace('\\', '/').Trim('/');
        }

        private static string Normalized(ZipArchiveEntry entry)
        {
            return entry.FullName.Replace('\\', '/');
        }

        private ZipArchiveEntry FindEntry(string name)
        {
            return _archive.Entries.FirstOrDefault(x => string.Equals(Normalized(x), name, StringComparison.OrdinalIgnoreCase));
        }

        public override bool FileExists(string path)
        {
            string name = EntryName(path);
            return name.Length != 0 && FindEntry(name) != null;
        }

        public override bool FolderExists(string path)
        {
            string name = EntryName(path);
            return name.Length == 0 || _archive.Entries.Any(x => Normalized(x).StartsWith(name + "/", StringComparison.OrdinalIgnoreCase));
        }

        public override void CreateFolder(string path)
        {
            if (!FolderExists(path))
                _archive.CreateEntry(EntryName(path) + "/");
        }

        public override void DeleteFile(string path)
        {
            ZipArchiveEntry entry = FindEntry(EntryName(path));
            if (entry != null)
                entry.Delete();
        }

        private static Regex WildcardRegex(string pattern)
        {
            if (pattern == "*.*")
                pattern = "*";
            return new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The names below folder ("a" and "a/b" for the entry "a/b/c.txt"), relative to it.
        /// </summary>
        private IEnumerable<string> NamesBelow(string folder, bool bFolders)
        {
            string dir = EntryName(folder);
            if (dir.Length != 0)
                dir += "/";
            foreach (ZipArchiveEntry entry in _archive.Entries)
            {
                string full = Normalized(entry);
                if (!full.StartsWith(dir, StringComparison.OrdinalIgnoreCase))
                    continue;
                string rel = full.Substring(dir.Length);
                if (!bFolders)
                {
                    if (rel.Length != 0 && !rel.EndsWith("/"))
                        yield return rel;
                    continue;
                }
                for (int i = rel.IndexOf('/'); i > 0; i = rel.IndexOf('/', i + 1))
                    yield return rel.Substring(0, i);
            }
        }

        private string[] ListNames(string folder, string pattern, SearchOption searchOption, string prefix, bool bFolders)
        {
            Regex re = WildcardRegex(pattern);
            return NamesBelow(folder, bFolders)
                .Where(x => searchOption == SearchOption.AllDirectories || x.IndexOf('/') < 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(x => re.IsMatch(x.Substring(x.LastIndexOf('/') + 1)))
                .Select(x => prefix + x.Replace('/', '\\'))
                .ToArray();
        }

        public override string[] GetFileList(string folder, string pattern, SearchOption searchOption, string prefix)
        {
            return ListNames(folder, pattern, searchOption, prefix, false);
        }

        public override string[] GetFolderList(string folder, string pattern, SearchOption searchOption, string prefix)
        {
            return ListNames(folder, pattern, searchOption, prefix, true);
        }

        public override FileAttributeSet GetAttributes(string path, string names)
        {
            ZipArchiveEntry entry = FindEntry(EntryName(path));
            if (entry == null)
                throw new FileNotFoundException("Could not find file '" + path + "'.", path);
            long size;
            try
            {
                size = entry.Length;
            }
            catch (InvalidOperationException)
            {
                // An entry written since the package was opened has no length until it is saved.
                using (Stream stream = entry.Open())
                    size = stream.Length;
            }
            return FileAttributeSet.Make(names, entry.LastWriteTime.DateTime, size);
        }

        /// <summary>
        /// FileMode as for a file: Open needs the entry, CreateNew fails on an existing one,
        /// Create replaces it.
        /// </summary>
        public override Stream Open(string path, FileMode mode, FileAccess access)
        {
            string name = EntryName(path);
            ZipArchiveEntry entry = FindEntry(name);
            if (entry != null && mode == FileMode.CreateNew)
                throw new IOException("The file '" + path + "' already exists.");
            if (entry == null && (mode == FileMode.Open || mode == FileMode.Truncate))
                throw new FileNotFoundException("Could not find file '" + path + "'.", path);
            if (entry != null && (mode == FileMode.Create || mode == FileMode.Truncate))
            {
                entry.Delete();
                entry = null;
            }
            if (entry == null)
                entry = _archive.CreateEntry(name);
            return entry.Open();
        }
    }
}
