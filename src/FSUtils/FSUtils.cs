using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace FSUtilsNS
{
    public static class FSUtils
    {
        /// <summary>
        /// The folder of the program (set at start-up by SetupDllResolver).
        /// </summary>
        public static string applicationFolder = null;

        /// <summary>
        /// The file system the program was started from; a zip package when it runs from one.
        /// </summary>
        public static AnyFolder bootfromfs = new AnyFolder();

        /// <summary>
        /// The file system holding the program's files. When it is the local disk, subdir is
        /// made a full path under applicationFolder (or the folder of this assembly).
        /// </summary>
        public static AnyFolder GetExeFolder(ref string subdir)
        {
            if (bootfromfs.IsZip())
                return bootfromfs;
            subdir = Join(applicationFolder ?? Path.GetDirectoryName(typeof(FSUtils).Assembly.Location), subdir);
            return AnyFolder.LocalFolderInstance;
        }

        /// <summary>
        /// Copies one file, replacing dst. A file copied onto itself is left as it is. Errors are thrown.
        /// </summary>
        public static void CopyFile(FolderListingBase fromFs, FolderListingBase toFs, string src, string dst)
        {
            if (fromFs == toFs && fromFs.PathRelative(src, false).Replace('/', '\\') == toFs.PathRelative(dst, false).Replace('/', '\\'))
                return;
            using (Stream input = fromFs.Open(src, FileMode.Open, FileAccess.Read))
            using (Stream output = toFs.Open(dst, FileMode.Create, FileAccess.Write))
                input.CopyTo(output);
        }

        /// <summary>
        /// Copies files (taken from sourceFolder when relative) into targetFolder by their file
        /// names. Without files, every file below sourceFolder matching mask is copied, keeping
        /// its subfolders. Existing files are replaced only with bOverwrite. copiedFiles, when
        /// given, receives the target paths. Returns false when a copy fails.
        /// </summary>
        public static bool CopyFiles(FolderListingBase fromFs, FolderListingBase toFs, string mask, List<string> files, string targetFolder, bool bOverwrite, List<string> copiedFiles, string sourceFolder)
        {
            return CopyFiles(fromFs, toFs, mask, files, targetFolder, bOverwrite, copiedFiles, sourceFolder, null);
        }

        /// <summary>
        /// Copies files (names in fromFolder) into toFolder, replacing existing ones.
        /// </summary>
        public static bool CopyFiles(AnyFolder fromFs, AnyFolder toFs, List<string> files, string fromFolder, string toFolder)
        {
            return CopyFiles(fromFs.fs, toFs.fs, "*", files, toFolder, true, null, fromFolder, null);
        }

        private static bool CopyFiles(FolderListingBase fromFs, FolderListingBase toFs, string mask, List<string> files, string targetFolder, bool bOverwrite, List<string> copiedFiles, string sourceFolder, Action<int, int> progress)
        {
            try
            {
                List<string> names = files ?? fromFs.GetFileList(sourceFolder ?? "", mask, SearchOption.AllDirectories, "").ToList();
                for (int i = 0; i < names.Count; i++)
                {
                    string dst = Join(targetFolder, files == null ? names[i] : FileNameOf(names[i]));
                    if (bOverwrite || !toFs.FileExists(dst))
                    {
                        string dstFolder = FolderOf(dst);
                        if (dstFolder.Length != 0 && !toFs.FolderExists(dstFolder))
                            toFs.CreateFolder(dstFolder);
                        CopyFile(fromFs, toFs, Join(sourceFolder, names[i]), dst);
                        if (copiedFiles != null)
                            copiedFiles.Add(dst);
                    }
                    if (progress != null)
                        progress(i + 1, names.Count);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// CopyFiles in the background while a small window owned by owner shows text and the
        /// progress; the window closes itself when the copy ends. Returns the result of the copy.
        /// </summary>
        public static bool asyncCopyFiles(IWin32Window owner, string text, string title, FolderListingBase fromFs, FolderListingBase toFs, string mask, List<string> files, string targetFolder, bool bOverwrite, List<string> copiedFiles)
        {
            bool bResult = false;
            using (Form form = new Form())
            {
                form.Text = title;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.ControlBox = false;
                form.ShowInTaskbar = false;
                form.StartPosition = owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
                form.ClientSize = new Size(360, 70);
                Label label = new Label() { Text = text, Left = 10, Top = 10, Width = 340 };
                ProgressBar bar = new ProgressBar() { Left = 10, Top = 35, Width = 340, Height = 20 };
                form.Controls.Add(label);
                form.Controls.Add(bar);
                form.Shown += (sender, e) =>
                {
                    Thread thread = new Thread(() =>
                    {
                        bResult = CopyFiles(fromFs, toFs, mask, files, targetFolder, bOverwrite, copiedFiles, "",
                            (done, count) => form.BeginInvoke((Action)(() => { bar.Maximum = count; bar.Value = done; })));
                        form.BeginInvoke((Action)form.Close);
                    });
                    thread.IsBackground = true;
                    thread.Start();
                };
                form.ShowDialog(owner);
            }
            return bResult;
        }

        /// <summary>
        /// True for "C:..." and for paths starting with "\" or "/".
        /// </summary>
        internal static bool IsRooted(string path)
        {
            return path.StartsWith("\\") || path.StartsWith("/") || (path.Length >= 2 && path[1] == ':');
        }

        /// <summary>
        /// folder + "\" + name; name alone when it is rooted or folder is empty.
        /// </summary>
        internal static string Join(string folder, string name)
        {
            if (string.IsNullOrEmpty(folder))
                return name ?? "";
            if (string.IsNullOrEmpty(name))
                return folder;
            if (IsRooted(name))
                return name;
            return folder.TrimEnd('\\', '/') + "\\" + name;
        }

        internal static string FolderOf(string path)
        {
            int i = path.LastIndexOfAny(new char[] { '\\', '/' });
            return i < 0 ? "" : path.Substring(0, i);
        }

        internal static string FileNameOf(string path)
        {
            return path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }

        /// <summary>
        /// path relative to folder ("" for folder itself), or null when path is not inside
        /// folder. "\" and "/" count the same and case is ignored.
        /// </summary>
        internal static string StripFolder(string folder, string path)
        {
            if (string.IsNullOrEmpty(folder))
                return path;
            string f = folder.Replace('/', '\\').TrimEnd('\\');
            string p = path.Replace('/', '\\');
            if (p.Equals(f, StringComparison.OrdinalIgnoreCase))
                return "";
            if (p.StartsWith(f + "\\", StringComparison.OrdinalIgnoreCase))
                return path.Substring(f.Length + 1);
            return null;
        }

        /// <summary>
        /// The leading part of path that names a zip package, or null.
        /// </summary>
        internal static string FindZipPath(string path)
        {
            for (int i = 0; i <= path.Length; i++)
            {
                if (i == path.Length || path[i] == '\\' || path[i] == '/')
                {
                    string part = path.Substring(0, i);
                    if (ZipFolder.IsZipExtension(part))
                        return part;
                }
            }
            return null;
        }
    }
}
