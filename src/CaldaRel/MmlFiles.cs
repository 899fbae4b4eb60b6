using System;
using CaldaRel;
using System.Xml.Serialization;
using System.IO;


namespace CaldaRel
{
    /// <summary>
    /// Handles the temporary folders of Mml imports
    /// </summary>
    public class MmlFiles
    {
        /// <summary>
        /// Marker file. Only import folders holding it are deleted during cleanup.
        /// </summary>
        public const string cMarkerFileName = "CyvovoMmlImport.txt";

        /// <summary>
        /// One random folder name per process run, so instances running side by side keep separate
        /// import folders under the shared temp root.
        /// </summary>
        static string _mmlSessionRandomPath = Guid.NewGuid().ToString();



        /// <summary>
        /// Delete all separated Mml and textures folders
        /// </summary>
        static public void deleteAllMMlFolders()
        {
            // Only session folders with a sibling "<name>.txt", written by
            // markSessionDirectoryForDeleteOnExit, are removed. Unmarked folders of sessions still
            // running are left alone.
            string strRootPath = getMmlImportTempRootPath();
            if (System.IO.Directory.Exists(strRootPath))
            {
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(strRootPath);
                if (di != null)
                {
                    foreach (var subdirinfo in di.GetDirectories())
                    {
                        deleteAllMMlFoldersFromPath(subdirinfo);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes files first, then the marked import folders, then the session folder and its
        /// marker; the folders go with any leftovers they still hold.
        /// </summary>
        static private void deleteAllMMlFoldersFromPath(System.IO.DirectoryInfo directoryinfo)
        {
            if (directoryinfo == null)
            {
                return;
            }

            if (!directoryinfo.Exists)
            {
                return;
            }

            if (System.IO.File.Exists(directoryinfo.Parent.FullName + @"\" + directoryinfo.Name + ".txt"))
            {
                foreach (var importDir in directoryinfo.GetDirectories())
                {
                    if (System.IO.File.Exists(importDir.FullName + "\\" + cMarkerFileName))
                    {
                        deleteAllFilesFromPath(importDir.FullName + "\\textures");
                        deleteAllFilesFromPath(importDir.FullName);
                        if (System.IO.Directory.Exists(importDir.FullName + @"\textures"))
                        {
                            System.IO.Directory.Delete(importDir.FullName + @"\textures", true);
                        }

                        if (System.IO.Directory.Exists(importDir.FullName))
                        {
                            System.IO.Directory.Delete(importDir.FullName, true);
                        }
                    }
                }
                if (System.IO.Directory.Exists(directoryinfo.FullName))
                {
                    System.IO.Directory.Delete(directoryinfo.FullName, true);
                }
                if (System.IO.File.Exists(directoryinfo.FullName + @".txt"))
                {
                    System.IO.File.Delete(directoryinfo.FullName + @".txt");
                }

            }
        }

        /// <summary>
        /// Deletes only the files directly in path, never subfolders. Failures are collected and
        /// shown together in one message box rather than stopping at the first.
        /// </summary>
        static private void deleteAllFilesFromPath(string path)
        {
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(path);
            if (di.Exists)
            {
                string strDeleteError = "";
                System.IO.FileInfo[] FileInfos = di.GetFiles("*.*");
                foreach (System.IO.FileInfo fi in FileInfos)
                {
                    try
                    {
                        fi.Delete();
                    }
                    catch (Exception e)
                    {
                        strDeleteError += e.Message + "\r\n";
                    }
                }
                if (strDeleteError != "")
                    System.Windows.Forms.MessageBox.Show(strDeleteError);
            }
        }



        /// <summary>
        /// Time of delete process may vary, move them into a extra session ramdon number directory
        /// </summary>
        static public void markSessionDirectoryForDeleteOnExit()
        {
            // Writes "<session folder>.txt" holding the session path, which marks the folder for
            // deleteAllMMlFolders. Nothing is written if the session folder does not exist yet.
            string strSessionPath = getMmlImportTempRootPathForSession();
            if (System.IO.Directory.Exists(strSessionPath))
            {
                // Create a file to write to.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(strSessionPath + ".txt");
                sw.WriteLine(strSessionPath);
                sw.Close();
            }
        }

        /// <summary>
        /// Temporary path of complete import temporary path for current session
        /// </summary>
        /// <returns></returns>
        static public string getMmlImportTempRootPathForSession()
        {
            return getMmlImportTempRootPath() + @"\" + _mmlSessionRandomPath;
        }

        /// <summary>
        /// Temporary path of all Mml imports
        /// </summary>
        /// <returns></returns>
        static private string getMmlImportTempRootPath()
        {
            // GetTempPath ends with a backslash, so plain concatenation gives a folder such as
            // ...\Temp\CyvovoMmlImport.
            return System.IO.Path.GetTempPath() + "CyvovoMmlImport";
        }




    }
}
