/*
 * Builds a subfolder path under the user's temp directory and creates the folder if it is missing.
 * On failure it shows an error box, returns false and sets the out path to an empty string.
 */
using System;
using System.IO;

namespace CaldaRel
{
    public class FileUtil
    {
        public static bool GetTemporaryPath(string subfolder, out string createdPath)
        {
            string tmpPath = Path.Combine(Path.GetTempPath(), subfolder);
            try
            {
                if (!Directory.Exists(tmpPath))
                    Directory.CreateDirectory(tmpPath);
            }
            catch (Exception exp)
            {
                // Any exception from the existence check or the folder creation ends up here.
                FlexibleMessageBoxNS.FlexibleMessageBox.ShowError("Failed to create folder '" + tmpPath + "': " + exp.Message);
                createdPath = "";
                return false;
            }

            createdPath = tmpPath;
            return true;
        }
    }
}
