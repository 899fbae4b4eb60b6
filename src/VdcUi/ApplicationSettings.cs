using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using CaldaRel;
using CaldaRel.Topics;
using VdcInterfaces;
using VdcUi;

namespace VdcUi
{
    /// <summary>
    /// This class is a wrapper and initializer for the ApplicationSettings.
    /// </summary>
    public class ApplicationSettings
    {
        #region GetSetting
        
                /// <summary>
        /// Gets the application data folder name.
        /// </summary>
        /// <value>The application data folder name.</value>
        public static string ApplicationDataFolderName
        {
            get
            {
                return _applicationdatafoldername;
            }
            set
            {
                _applicationdatafoldername = value;

            }
        }

        /// <summary>
        /// Must be set before the first GetSetting or SaveSetting call, because the settings file
        /// path is built from it.
        /// </summary>
        static string _applicationdatafoldername = "";

        public static string ProductName
        {
            get
            {
                return _productName;
            }
            set
            {
                _productName = value;
            }
        }
        static string _productName = "";

        /// <summary>
        /// Reads a value from the application settings file.
        /// </summary>
        /// <param name="category"> , like "Views".</param>
        /// <param name="key">, such as "lastDocument"</param>
        /// <param name="defaultvalue"> if setting doesn't exist.</param>
        /// <returns>the value for the key or the defaultvalue.</returns>
        public static string GetSetting(string category, string key, string defaultvalue)
        {
            string ret = defaultvalue;
            // Return default value if setting doesn't exist
            string settingsFilePath = GetSettingsFilePath();
            if (!System.IO.File.Exists(settingsFilePath))
            {
                return defaultvalue;
            }

            // Read XML
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            // Load and XPath errors are swallowed, so a corrupt settings file reads as all
            // defaults.
            try
            {
                document.Load(settingsFilePath);
                // Builds a path relative to the root element, e.g. "Views" and "lastDocument"
                // select Views/lastDocument. Names that are not valid XPath steps throw, and the
                // catch then returns the default.
                XmlElement valueElement = (XmlElement)document.DocumentElement.SelectSingleNode(category + @"/" + key);
                if (valueElement != null)
                {
                    ret = valueElement.InnerText;
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Writes value to a setting element in the settings file.
        /// </summary>
        /// <param name="category">, like "Views"</param>
        /// <param name="key">, such as "lastDocument"</param>
        /// <param name="value">string containing the value to be stored</param>
        public static void SaveSetting(string category, string key, string value)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            string settingsFilePath = GetSettingsFilePath();
            // If the file exists but fails to load, the document stays empty and the save below
            // overwrites the file with only this one setting.
            bool createFile = true;
            if (System.IO.File.Exists(settingsFilePath))
            {
                try
                {
                    document.Load(settingsFilePath);
                    createFile = false;
                }
                catch (Exception)
                {
                }
            }
            if (createFile)
            {
                document.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            }

            XmlElement rootElement = document.DocumentElement;
            if (rootElement == null)
            {
                rootElement = document.CreateElement("Settings");
                document.AppendChild(rootElement);
            }
            XmlElement categoryElement = (XmlElement)rootElement.SelectSingleNode(category);
            if (categoryElement == null)
            {
                categoryElement = document.CreateElement(category);
                rootElement.AppendChild(categoryElement);
            }
            // Only the first matching element is updated when duplicates exist.
            XmlElement valueElement = (XmlElement)categoryElement.SelectSingleNode(key);
            if (valueElement == null)
            {
                valueElement = document.CreateElement(key);
                categoryElement.AppendChild(valueElement);
            }
            valueElement.InnerText = value;
            // Save errors are not caught here and reach the caller.
            document.Save(settingsFilePath);
        }


        public static string GetSettingsFilePath()
        {
            return Path.Combine(Helpers.GetApplicationDataFolderPath(System.Windows.Forms.Application.CompanyName, ApplicationDataFolderName), "settings.xml");
        }


        #endregion

    }
}
