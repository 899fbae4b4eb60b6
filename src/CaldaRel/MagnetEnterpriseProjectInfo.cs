/*
 * Holds the Magnet Enterprise project selection as an XML-serializable object with a process-wide
 * current instance, and prepares the Job2MagnetXML conversion tool in the user's documents folder.
 * Assigning CurrentProjectInfo converts imported file paths from their vendor-prefixed form.
 * ExtractJob2MagnetXMLToolSet takes its target folder from GetJob2MagnetPath and reports errors as
 * a returned message, with an empty string meaning success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using FSUtilsNS;
using CaldaRel.MagnetLive;
using CaldaRel.SSO;
using VdcUi;

namespace CaldaRel
{
    public class MagnetEnterpriseProjectInfo
    {
        public List<string> importedFiles = new List<string>();
        public string vendorName;
        public string projectName;
        public List<string> selectedFolders = new List<string>();

        /// <summary>
        /// Excluded from XML serialization so that only projectName is stored; a null or empty name
        /// reads back as "".
        /// </summary>
        [XmlIgnore]
        public string SelectedProject
        {
            get { return string.IsNullOrEmpty(projectName) ? "" : projectName; }
            set { projectName = value; }
        }

        private static MagnetEnterpriseProjectInfo _instance = null;

        public static MagnetEnterpriseProjectInfo CurrentProjectInfo
        {
            get
            {
                // Created lazily on first read, so the getter never returns null; assigning null
                // makes the next read create a fresh instance.
                if (_instance == null)
                    _instance = new MagnetEnterpriseProjectInfo();
                return _instance;
            }
            set
            {
                _instance = value;
                // Strips the vendor prefix plus one separator character from each imported file,
                // so vendorName "V" turns "V\a.job" into "a.job", then clears vendorName so the
                // stripping happens only once.
                if (value != null && !string.IsNullOrEmpty(value.vendorName))
                {
                    for (int i = 0; i < value.importedFiles.Count; i++)
                    {
                        if (value.importedFiles[i].StartsWith(value.vendorName))
                        {
                            value.importedFiles[i] = value.importedFiles[i].Substring(value.vendorName.Length + 1);
                        }
                    }

                    value.vendorName = null;
                }
            }
        }

        public static string ExtractJob2MagnetXMLToolSet()
        {
            try
            {
                var fileName = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Job2MagnetXML.zip");
                if (!File.Exists(fileName))
                    return "Required zip was not found: " + fileName;

                var targetPath = GetJob2MagnetPath(true);
                // Copies every entry ("*") from the bundled zip into the target folder.
                if (!FSUtils.asyncCopyFiles(null, "Preparing conversion tool", "Preparing conversion",
                    new AnyFolder(fileName, FileMode.Open).fs, new AnyFolder(targetPath, true).fs, "*", null, null, true, null))
                    return "Failed to copy conversion tool";

                // The ini file is written as UTF-16 little-endian with a byte order mark.
                var utf16path = Path.Combine(targetPath, "tps_dir.ini");
                var iniText = "[Directories]" + Environment.NewLine;
                iniText += "Geo=" + Path.Combine(targetPath, "Geo") + Environment.NewLine;
                // GetBytes does not emit a preamble, so the BOM character is prepended explicitly.
                var utf16bytes = new UnicodeEncoding(false, true).GetBytes("\uFEFF" + iniText);
                try
                {
                    // The ini file is rewritten only when it is missing or its length differs from
                    // the expected content.
                    if (!File.Exists(utf16path) || new FileInfo(utf16path).Length != utf16bytes.Length)
                        File.WriteAllBytes(utf16path, utf16bytes);
                }
                catch (Exception ex)
                {
                    return "Could not write file '" + utf16path + ": " + ex.Message;
                }

                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// AsPath true returns the tool folder under the user's documents and manufacturer name;
        /// false returns the path of Job2MagnetXML.exe inside it.
        /// </summary>
        public static string GetJob2MagnetPath(bool AsPath)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                ApplicationFeatures.Instance.ApplicationManufacturer);
            path = Path.Combine(path, "Job2MagnetXML");
            if (!AsPath) path = Path.Combine(path, "Job2MagnetXML.exe");
            return path;
        }

    }
}
