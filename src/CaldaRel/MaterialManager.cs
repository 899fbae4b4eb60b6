/*
 * Material holds a material's name, texture file, colors, lighting values and a native handle.
 * MaterialManager, a singleton created on first use, locates texture and material files.
 * ResolvePath checks, in this order, a path inside the open project package, an allowed absolute
 * path, and the configured texture folders matched by base name. LoadFile reads the bytes it
 * finds. ResolveTexturePaths builds the folder map and reuses it for three seconds while the
 * project and path list stay the same. ResolvePath2 and LoadFile2 handle other file kinds, and
 * LoadFile2 skips reading when the caller's ticks match the file's last write time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Microsoft.Win32;
using CaldaRel;
using System.Windows.Forms;
using FlexibleMessageBoxNS;

namespace CaldaRel
{
    /// <summary>
    /// Material Resource plus internal values
    /// </summary>
    public class Material
    {
        /// <summary>
        /// Material name
        /// </summary>
        public string materialName;
        public string filename;
        public string fullpath;
        public bool bUseColor;
        public bool bDuplicated;
        public Color color;
        public Color ambient;
        public Color diffuse;
        public Color specular;
        public Color emission;
        public double defaultWidth;
        public double defaultHeight;

        public float transparency;
        public float shininess;
        public bool reflective;
        public int usageCount;

        /// <summary>
        /// Handle to a native object; nothing in this class creates or frees it.
        /// </summary>
        public IntPtr obj;

        public override string ToString()
        {
            string str = "Material: '" + materialName + "'";
            // With no file name, the ambient color is shown, and only when it is not Color.Empty.
            if (filename.Length == 0)
            {
                if (ambient != Color.Empty)
                    str += " (" + ambient.ToString() + ")";
            }
            else
            {
                str += " (" + filename + ")";
            }
            return str;
        }
    }
    
    /// <summary>
    /// Central point for material handling
    /// </summary>
    public class MaterialManager
    {
        /// <summary>
        /// Maps each resolved folder path to the file system that holds it. ResolvePath searches
        /// these folders in the dictionary's enumeration order.
        /// </summary>
        private Dictionary<string, FSUtilsNS.AnyFolder> resolvedTexturePathes = new Dictionary<string, FSUtilsNS.AnyFolder>();

        /// <summary>
        /// Time of the last rebuild in milliseconds. Together with strTexturePathes, it decides
        /// whether the cached map can be reused.
        /// </summary>
        private long lastUpdateTime = 0;
        private string strTexturePathes = "";

        private void ResolveTexturePaths()
        {
            bool bZipped = false;

            // Refreshes the configured texture paths before they are read below.
            Configuration3dView.configuration.GetSet(true, Configuration3dView.ConfigurationUpdateLevel.ETexturePathes);

            List<string> lstTexturePathes = new List<string>();
            // In a zipped project, the package's own Textures folder is added before any
            // configured path.
            if (VdcProject.projectfs.fs is FSUtilsNS.ZipFolder)
            {
                lstTexturePathes.Add("Textures");
                bZipped = true;
            }
            lstTexturePathes.AddRange(Configuration3dView.configuration.projectTexturePaths);
            lstTexturePathes.AddRange(Configuration3dView.configuration.userTexturePaths);
            // The folders are resolved for the open project, so another project rebuilds them.
            string newTexturePathes = VdcProject.Instance.ProjectFileName + ";" + String.Join(";", lstTexturePathes);

            // Ticks divided by TicksPerMillisecond gives milliseconds. With unchanged paths and
            // project, a call 2500 ms after the last rebuild returns early and one at 3500 ms rebuilds.
            long msNow = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            if(newTexturePathes == strTexturePathes && msNow - lastUpdateTime < 3000)
                return;

            lastUpdateTime = msNow;
            strTexturePathes = newTexturePathes;
            resolvedTexturePathes.Clear();

            foreach (string relName in lstTexturePathes)
            {
                // A name that is not a local folder name is looked up first in the project file
                // system, then on the local disk. If the same name appears twice in the list, the
                // first entry found is kept.
                if (!FSUtilsNS.AnyFolder.IsLocalFolderName(relName))
                {
                    if(VdcProject.projectfs.FolderExists(relName))
                    {
                        if(!resolvedTexturePathes.ContainsKey(relName))
                            resolvedTexturePathes[relName] = VdcProject.projectfs;
                    }
                    else if (FSUtilsNS.LocalFolder.Instance.FolderExists(relName))
                    {
                        if (!resolvedTexturePathes.ContainsKey(relName))
                            resolvedTexturePathes[relName] = FSUtilsNS.AnyFolder.LocalFolderInstance;
                    }
                }
                else
                {
                    // Local folder names are taken relative to the project file's directory. For
                    // example, project C:\P\a.vmp and "tex" give C:\P\tex.
                    string path;
                    if (!bZipped)
                        path = System.IO.Path.GetDirectoryName(VdcProject.Instance.ProjectFileName);
                    else
                        path = System.IO.Path.GetDirectoryName(VdcProject.Instance.ProjectFileName);
                    path = path + "\\" + relName;
                    if (VdcProject.projectfs.FolderExists(path))
                    {
                        if (!resolvedTexturePathes.ContainsKey(path))
                            resolvedTexturePathes[path] = VdcProject.projectfs;
                    }
                }
            }
        }

        public bool ResolvePath(string in_path, out string out_path, out FSUtilsNS.AnyFolder out_fs, ref string error, bool bGui = true, bool bAllowAbsolutePathes = false)
        {
            // A path already inside the open package (the package folder name, a backslash, then
            // at least one more character) is used as is. The comparison ignores case, so for
            // package folder X, "x\img.png" matches.
            if (VdcProject.projectfs.IsZip() && in_path.Length > VdcProject.projectfs.FolderName.Length + 1 && in_path.StartsWith(VdcProject.projectfs.FolderName, StringComparison.InvariantCultureIgnoreCase) &&
                in_path[VdcProject.projectfs.FolderName.Length] == '\\')
            {
                out_path = in_path;
                out_fs = VdcProject.projectfs;
                return true;
            }

            // An absolute path is accepted only when the caller allows it and the file exists;
            // otherwise the folder search continues.
            if (bAllowAbsolutePathes && System.IO.Path.IsPathRooted(in_path))
            {
                if (System.IO.File.Exists(in_path))
                {
                    out_path = in_path;
                    out_fs = FSUtilsNS.AnyFolder.LocalFolderInstance;
                    return true;
                }
            }

            ResolveTexturePaths();
            // Only the base name is matched, with any extension. For example, "C:\x\brick.jpg"
            // searches each folder for "brick.*", so brick.png matches too. The first file listed
            // wins.
            string filename = System.IO.Path.GetFileNameWithoutExtension(in_path) + ".*";
            foreach (string pathRel in resolvedTexturePathes.Keys)
            {
                string[] files = resolvedTexturePathes[pathRel].GetFileList(pathRel, filename, "");
                if (files.Length != 0)
                {
                    out_path = System.IO.Path.Combine(pathRel, files[0]);
                    out_fs = resolvedTexturePathes[pathRel];
                    return true;
                }
            }

            // The error lists every folder that was searched, marking those inside the package.
            error = "Could not locate texture '" + in_path + "' from current texture pathes";
            error += "\n\nTexture pathes are now following:\n";
            for (int i = 0; i < resolvedTexturePathes.Keys.Count; i++)
            {
                if (i != 0)
                    error += "\n";
                string strKey = resolvedTexturePathes.Keys.ElementAt(i);
                error += strKey;
                if (resolvedTexturePathes[strKey].IsZip())
                {
                    error += " (From .vmpz)";
                }
            }

            // With bGui false, the message is only returned through error.
            if (bGui)
            {
                FlexibleMessageBox.Show(null, error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, "MissingTexture");
            }
            out_path = "";
            out_fs = null;
            return false;
        }

        public bool LoadFile(string textureName, ref string fullpath, ref Byte[] buffer, ref string error, bool bGui = true)
        {
            string path;
            FSUtilsNS.AnyFolder fsWorking;

            // Absolute paths are not allowed here, so the texture must come from the package or
            // the configured folders.
            if (!ResolvePath(textureName, out path, out fsWorking, ref error, bGui, false))
                return false;

            try
            {
                buffer = fsWorking.ReadAllBytes(path);
                // fullpath is set only after the bytes were read.
                fullpath = fsWorking.PathRelative(path, false);
            }
            catch (Exception e)
            {
                FlexibleMessageBox.Show(e.Message, "Texture file loading error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        public static MaterialManager Instance
        {
            get
            {
                // Created on first access.
                if (_instance == null) _instance = new MaterialManager();
                return _instance;
            }
        }

        private static MaterialManager _instance;

        /// <summary>
        /// pathType picks the base folder. "texture" uses the texture search with absolute paths
        /// allowed and no message box. Any unknown type falls back to the project directory.
        /// </summary>
        private bool ResolvePath2(string pathType, string fileName, out string out_path, out FSUtilsNS.AnyFolder out_fs, ref string error)
        {
            string path;
            switch (pathType)
            {
                case "userlibrary":
                    path = VdcProject.UserTextureLibraryPath;
                    break;
                case "texture":
                    return ResolvePath(fileName, out out_path, out out_fs, ref error, false, true);
                case "project":
                default:
                    path = VdcProject.Instance.ProjectDirectory;
                    break;
            }

            string pathAppropriateDestPkg = fileName;

            // In a zipped project, fileName is first looked up inside the package exactly as
            // given.
            if (VdcProject.projectfs.IsZip() && VdcProject.projectfs.FileExists(pathAppropriateDestPkg))
            {
                out_fs = VdcProject.projectfs;
                out_path = pathAppropriateDestPkg;
                return true;
            }

            // Otherwise only the file name part is joined to the base folder. For example,
            // "sub\m.xml" with project directory D:\P gives D:\P\m.xml.
            path = System.IO.Path.Combine(path, System.IO.Path.GetFileName(fileName));
            if (System.IO.File.Exists(path))
            {
                out_fs = FSUtilsNS.AnyFolder.LocalFolderInstance;
                out_path = path;
                return true;
            }

            // User library files also fall back to the directory of the executing assembly.
            if (pathType == "userlibrary")
            {
                path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), System.IO.Path.GetFileName(fileName));
                if (System.IO.File.Exists(path))
                {
                    out_fs = FSUtilsNS.AnyFolder.LocalFolderInstance;
                    out_path = path;
                    return true;
                }
            }

            if (VdcProject.projectfs.IsZip())
                error = "Package '" + VdcProject.projectfs.FolderName + "' does not contain " + pathAppropriateDestPkg;
            else
                error = "Materials file does not exist:  " + path;

            out_path = null;
            out_fs = null;
            return false;
        }

        public bool FileExists(string pathType, string fileName)
        {
            string filepath = "";
            string dummy = "";
            FSUtilsNS.AnyFolder fsp = null;
            if (!ResolvePath2(pathType, fileName, out filepath, out fsp, ref dummy))
                return false;
            // The file is checked again through the returned file system, because the "texture"
            // path resolves by name pattern.
            if (!fsp.FileExists(filepath))
                return false;

            return true;
        }

        public bool LoadFile2(string pathType, string fileName, ref long ticks, ref Byte[] buffer, ref string error)
        {
            string filepath = "";
            FSUtilsNS.AnyFolder fsp = null;
            if (!ResolvePath2(pathType, fileName, out filepath, out fsp, ref error))
                return false;

            DateTime lastWriteTime = fsp.GetAttributes(filepath, "lastwritetime").LastWriteTime;
            // Ticks of 0 always load. When the write time is unchanged, the method returns false
            // with an empty error, which lets a caller tell "unchanged" apart from a failure that
            // carries a message.
            if (ticks != 0 && lastWriteTime == new DateTime(ticks))
            {
                // no change, no update
                error = "";
                return false;
            }

            try
            {
                buffer = fsp.ReadAllBytes(filepath);
                // ticks is updated only after a successful read, so a failed read is tried again
                // on the next call.
                ticks = lastWriteTime.Ticks;
            }
            catch (Exception e)
            {
                FlexibleMessageBox.Show(e.Message, "File loading error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }
    }
}
