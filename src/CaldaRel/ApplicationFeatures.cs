/*
 * Holds the product identity (manufacturer, application and product names, version, feature
 * switches) read from an ApplicationFeatures*.xml profile, plus the collaboration project settings
 * stored with a project. Instance creates the shared object lazily. It picks a profile,
 * deserializes it and fills any unset names with defaults. LoadProfile does the same for an
 * explicit path and replaces that shared object. ApplicationFullName, GetProductVersionName and
 * GetCollaborationServerAddress read Instance directly, so the profile should be settled before
 * they are first used. CollaborationProjectInfo keeps its own lazily created current project, and
 * changing its identity fields marks the open project dirty.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.Windows.Media.Imaging;
using System.Windows;
using FlexibleMessageBoxNS;
using ZenraFen;
using VdcUi;
using System.Runtime.InteropServices;
using System.Linq;
using VdcUi.ExtensionMethods;
using FSUtilsNS;
using Microsoft.Win32;
using System.Drawing;
using System.Runtime.Versioning;
using System.Diagnostics.CodeAnalysis;
using CaldaRel.Topics;

namespace CaldaRel
{
    /// <summary>
    /// Attributes identifying the product (that is CAD product (Sketch, etc) not the hardware).
    /// </summary>
    public class ApplicationFeatures
    {
        public static CultureInfo CurrentOsCultureInfo;
        public static CultureInfo CurrentApplicationCultureInfo;
        public string ApplicationManufacturer;
        /// <summary>
        /// Application name e.g. VDC Sketch3D
        /// </summary>
        public string ApplicationName;
        /// <summary>
        /// Full product name and version e.g VDC Sketch3D V 19.2.0
        /// </summary>
        public string ProductName;
        /// <summary>
        /// Kept out of the profile XML. Instance replaces it with magnetInspectionToolVersion in
        /// inspection mode, and LoadProfile sets 1.0.0 when it is empty.
        /// </summary>
        [XmlIgnore]
        public string version = "5.0.0";
        [XmlIgnore]
        public string magnetInspectionToolVersion = "1.0.0";
        public bool DisableDcmImport;
        public bool EnableSketchExtensions;
        public bool ForceGarvetraLicensing;
        /// <summary>
        /// Path of the profile this object was loaded from, assigned after deserialization; it
        /// stays null for a default-constructed object, and ProfileName then returns an empty
        /// string.
        /// </summary>
        public string profileFile;

        [XmlIgnore]
        public string ApplicationFullName
        {
            get
            {
                // Strips " VDC" from this object's manufacturer but takes the application name
                // from the shared Instance, so the result can mix two objects if this one is not
                // Instance.
                return ApplicationManufacturer.Replace(" VDC", "") + " " + Instance.ApplicationName;
            }
        }

        /// <summary>
        /// Example: "VDC Sketch3D" loses its spaces to give "VDCSketch3D", and the leading "vdc"
        /// (any case) is cut, giving "Sketch3D".
        /// </summary>
        public string GetApplicationNameInRegistry()
        {
            string ret = ApplicationName;

            ret = ret.Replace(" ", "");
            if (ret.StartsWith("vdc", StringComparison.InvariantCultureIgnoreCase))
            {//remove
                ret = ret.Substring(3);
            }

            return ret;


        }


        [XmlIgnore]
        public string ProductFullName
        {
            get
            {
                // Example: a ProductName of "VDC Sketch3D V 19.2.0" becomes "Sketch3D V 19.2.0",
                // prefixed by the manufacturer and a space.
                return ApplicationManufacturer + " " + ProductName.Replace("VDC ", "");
            }
        }

        public string ProfileName
        {
            get
            {
                if (string.IsNullOrEmpty(profileFile))
                {
                    return "";
                }
                string ret = Path.GetFileNameWithoutExtension(profileFile);
                // Example: a profileFile of "ApplicationFeaturesDevelopment.xml" yields
                // "Development"; a file with any other name keeps its full name without extension.
                if (ret.StartsWith("ApplicationFeatures", StringComparison.InvariantCultureIgnoreCase))
                {//remove
                    ret = ret.Substring("ApplicationFeatures".Length);
                }

                return ret;

            }


        }

        /// <summary>
        /// Shared by all instances. After one failure to create the folder, every later call
        /// returns null without retrying.
        /// </summary>
        static bool g_bHaveRecentFiles = true;

        /// <summary>
        /// get the file to recent files.
        /// </summary>
        public string GetRecentFilesPath()
        {
            if (!g_bHaveRecentFiles)
            {
                return null;
            }
            // The folder is the user's Documents folder, then the manufacturer, then the
            // application name, so each product keeps its own recent-files list.
            string recentFilesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ApplicationManufacturer, ApplicationName);
            string fileName = Path.Combine(recentFilesFolder, "RecentFiles.xml");
            try
            {
                if (!Directory.Exists(recentFilesFolder))
                    Directory.CreateDirectory(recentFilesFolder);
            }
            catch(Exception err)
            {
                FlexibleMessageBoxNS.FlexibleMessageBox.ShowError("Could not create folder '" + fileName + "': " + err.Message );
                g_bHaveRecentFiles = false;
                return null;
            }
            return fileName;
        }


        /// <summary>
        /// Get the current project file extension
        /// </summary>
        public string GetProjectFileExtension()
        {
            // Inspection mode depends only on ApplicationName containing "Inspect", so renaming
            // the application changes the project extension.
            if (IsInInspectionMode())
            {
                return inspectionToolProjectExtension;
            }
            else
            {
                return ".vmpx";
            }
           
        }

        /// <summary>
        /// Returns an icon handle, or zero when the file has no icon at that index; GetIcon frees
        /// it with DestroyIcon.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern IntPtr ExtractIcon(IntPtr hInst, string file, int nIconIndex);

 

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Frees the HBITMAP that Bitmap.GetHbitmap allocates in GetIcon.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

      
        /// <summary>
        /// See if the application should be in the profile that define the application, features etc
        /// </summary>
        public static ApplicationFeatures LoadProfile(string profileConfToLoad)
        {
            XmlDocument xmlDoc;
            bool bHavefile = false;
            // A null path counts as no file, so the method only applies defaults to the existing
            // or a new object.
            if (profileConfToLoad != null)
            {
                bHavefile = File.Exists(profileConfToLoad);
            }
            if (bHavefile)
            {

                try
                {
                    xmlDoc = new XmlDocument();
                    // Without a resolver, the profile XML cannot pull in external entities or
                    // DTDs.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(File.ReadAllText(profileConfToLoad));


                    _instance = (ApplicationFeatures)GenericsSerializer.LoadXmlFromXml(
                     xmlDoc,
                     typeof(ApplicationFeatures), null);
                    _instance.profileFile = profileConfToLoad;

                  
                }
                catch (Exception err)
                {
                    // A load error is shown but not rethrown; execution continues and falls back
                    // to the existing or a new object.
                    FlexibleMessageBox.Show(err.Message, "Error",MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }

            // When the file is missing or failed to load, any object set earlier is kept, and only
            // its empty fields get defaults.
            if (_instance == null)
            {
                _instance = new ApplicationFeatures();
            }
            
            if (string.IsNullOrEmpty(_instance.ApplicationName))
            {
                _instance.ApplicationName = "VDC Explorer";

                //if not overided by profile then look at command line.
                string[] commands = Environment.GetCommandLineArgs();
                // The loop does not stop at a match, so the last PRODUCTNAME= argument wins; an
                // argument with more than one '=' is ignored because it splits into more than two
                // parts.
                for (int i = 1; i < commands.Length; i++)
                {
                    //productname
                    if (commands[i].Contains('='))
                    {
                        string[] parts = commands[i].Split('=');
                        if ((parts.Length == 2) && (parts[0].ToUpper() == "PRODUCTNAME"))
                        {
                            // The value is lowercased and then recased word by word. Example:
                            // "\"VDC Sketch3D\"" gives "VDC Sketch3d", "vdcviewer" gives
                            // "VDCExplorer", and "Magnet Inspection" gives "magnet Inspection".
                            _instance.ApplicationName = (parts[1].ToLower().Replace("vdc", "VDC").Replace("sketch", "Sketch").Replace("viewer", "Explorer").Replace("inspect", "Inspect").Replace("\"", "")
                                );
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(_instance.ProductName))
            {
                _instance.ProductName = _instance.ApplicationName;
            }
            if (string.IsNullOrEmpty(_instance.ApplicationManufacturer))
            {
                _instance.ApplicationManufacturer = "Garvetra VDC";
            }
            if (string.IsNullOrEmpty(_instance.version))
            {
                _instance.version = "1.0.0";
            }

            return _instance;
        }

        /// <summary>
        /// Null or empty paths count as having no invalid characters.
        /// </summary>
        public static bool FilePathHasInvalidChars(string path)
        {
            return (!string.IsNullOrEmpty(path) && path.IndexOfAny(Path.GetInvalidPathChars()) >= 0);
        }

        /// <summary>
        /// Backing field shared by Instance and LoadProfile; whichever assigns it last defines the
        /// product for the whole process.
        /// </summary>
        static ApplicationFeatures _instance = null;

        public const string inspectionToolProjectExtension = ".inspproj"; 

        /// <summary>
        /// Get the set of  application features - basically determine the profile file to use
        /// </summary>
        public static ApplicationFeatures Instance
        {
            get
            {
                if (_instance == null)
                {
                    string profileFolder = "";
                    AnyFolder folders = FSUtils.GetExeFolder(ref profileFolder);
                    string[] availableProfiles = folders.GetFileList(profileFolder, "ApplicationFeatures*.xml");
                    string profileToUse = null;
                    // With one matching profile it is used whatever the command line says; the
                    // development and command-line choices apply only when two or more exist.
                    if (availableProfiles.Length >= 1)
                    {
                        //pick the first.
                        profileToUse = availableProfiles[0];
                        if (availableProfiles.Length >= 2)
                        {
                            //verify that the main installed is being started and set the development setitng to devel if the development folder is in the execution path
                            string[] splitPath = System.Windows.Forms.Application.ExecutablePath.Split('\\');
                            // Example: an executable at C:\VDC Engine\bin\x.exe splits into four
                            // parts, and the third from the end is "VDC Engine", so the
                            // development profile is chosen.
                            if ((splitPath.Length > 3) && (splitPath[splitPath.Length - 3].ToLower() == "vdc engine"))
                            {
                                profileToUse = "ApplicationFeaturesDevelopment.xml";
                            }

                            //we pick the one with /profile name . or inline
                            string[] commands = Environment.GetCommandLineArgs();
                            // When hosted by acad.exe, "/p" is left alone and only "/profile" or
                            // "-profile" selects a profile.
                            bool isAcad = (Path.GetFileName(commands[0]).ToLower() == "acad.exe");
                            for (int i = 1; i < commands.Length; i++)
                            {
                                // /p
                                string arg = commands[i];
                                if (arg.StartsWith("/") || arg.StartsWith("-"))
                                {
                                    if ((arg.Substring(1).ToLower() == "profile") || ((isAcad == false) && (arg.Substring(1).ToLower() == "p")))
                                    {
                                        //get next as file name
                                        if ((i + 1) != commands.Length)
                                        {
                                            // A following argument with invalid path characters is
                                            // skipped, and scanning continues with later
                                            // arguments.
                                            if (!FilePathHasInvalidChars(commands[i + 1]))
                                            {
                                                profileToUse = commands[i + 1];
                                                break;
                                            }
                                        }
                                    }
                                }
                            }


                        }

                    }
                    
                    bool bHavefile = false;
                    if (profileToUse != null)
                    {
                        // Path.Combine returns the second argument unchanged when it is rooted, so
                        // an absolute path given on the command line is used as is.
                        profileToUse = Path.Combine(profileFolder, profileToUse);
                        bHavefile = folders.FileExists(profileToUse);
                    }
                    if (bHavefile)
                    {
                        try
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.XmlResolver = null;
                            xmlDoc.LoadXml(folders.ReadAllText(profileToUse));

                            //note we still serialize this guy some places, XmlSerializer
                            _instance = (ApplicationFeatures)GenericsSerializer.LoadXmlFromXml(
                             xmlDoc,
                             typeof(ApplicationFeatures), null);
                             _instance.profileFile = profileToUse;

                        }
                        catch (Exception err)
                        {
                            FlexibleMessageBox.Show(err.Message, "Error",MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                    }

                    // A missing or unreadable profile still yields a usable object with the
                    // defaults below.
                    if (_instance == null)
                    {
                        _instance = new ApplicationFeatures();
                    }

                    //application and product name
                    if (string.IsNullOrEmpty(_instance.ApplicationName))
                    {
                        // Same defaulting and PRODUCTNAME recasing as in LoadProfile.
                        _instance.ApplicationName = "VDC Explorer";

                        //if not overided by profile then look at command line.
                        string[] commands = Environment.GetCommandLineArgs();
                        for (int i = 1; i < commands.Length; i++)
                        {
                            //productname
                            if (commands[i].Contains('='))
                            {
                                string[] parts = commands[i].Split('=');
                                if ((parts.Length == 2) && (parts[0].ToUpper() == "PRODUCTNAME"))
                                {
                                    _instance.ApplicationName = (parts[1].ToLower().Replace("vdc", "VDC").Replace("sketch", "Sketch").Replace("viewer", "Explorer").Replace("inspect", "Inspect").Replace("\"", "")
                                       
                                        );
                                }
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(_instance.ProductName))
                    {
                        _instance.ProductName = _instance.ApplicationName;
                    }
                    if (string.IsNullOrEmpty(_instance.ApplicationManufacturer))
                    {
                        _instance.ApplicationManufacturer = "Garvetra VDC";
                    }

					// Only the lazy path applies the inspection tool version; an object from
					// LoadProfile or the setter keeps its own version.
					if (_instance.IsInInspectionMode())
					{
						_instance.version = _instance.magnetInspectionToolVersion;
					}
				}
                return _instance;
            }
            set
            {
                // The assigned object is returned as is by later reads, with none of the defaults
                // applied.
                _instance = value;
            }
        }

        public bool IsInInspectionMode()
        {
            // string.Contains is case-sensitive here, so "inspect" in lower case does not count;
            // the command-line recasing turns "inspect" into "Inspect".
            return ApplicationName.Contains("Inspect");
        }

        public static string GetProductVersionName(string test)
        {            
            // Builds manufacturer without " VDC", product name and version, all from the shared
            // Instance.
            return Instance.ApplicationManufacturer.Replace(" VDC", "") + " " + Instance.ProductName + " " + Instance.version;
        }

        /// <summary>
        /// Make a copy of the application's icon.
        /// </summary>
        /// <param name="setToObject"></param>
        /// <param name="bAsImageSource"></param>
        /// <returns></returns>
        public bool GetIcon(object setToObject, bool bAsImageSource)
        {
            string fileName = SetupDllResolver.getDllPath();
            // The icons are read from vdc-explorer.exe in the folder that
            // SetupDllResolver.getDllPath returns.
            fileName = Path.Combine(fileName, "vdc-explorer.exe");
            int index = 0;
            //order unknown
            if (ApplicationName.Contains("sketch", true))
            {
                index = 2;
            }
            else if (ApplicationManufacturer.Contains("magnet", true))
            {
                if (IsInInspectionMode())
                {
                    index = 3;
                }
                else
                {
                    index = 1;
                }                
            }
            else
            {
                index = 0;//explorer
            }
            object icon=null;
            IntPtr ptrToIcon= ExtractIcon(IntPtr.Zero,fileName,index  );
            if (ptrToIcon == IntPtr.Zero)
            {
                return false;
            }
            // tempIcon only borrows ptrToIcon, so the copies below must be made before DestroyIcon
            // releases the handle.
            Icon tempIcon = Icon.FromHandle(ptrToIcon);
            if (bAsImageSource)
            {
                Bitmap bitmap = tempIcon.ToBitmap();
                IntPtr hBitmap = bitmap.GetHbitmap();
                // Converts to a WPF BitmapSource for ImageSource-typed properties; the HBITMAP and
                // Bitmap can be freed once the BitmapSource has been created.
                icon= System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);
                bitmap.Dispose();
            }
            else
            {
                // For Windows Forms targets an Icon copy is made, since tempIcon becomes invalid
                // once the handle is destroyed.
                icon=tempIcon.Clone();
            }
            DestroyIcon(ptrToIcon);


            // The target must have a public property named Icon whose type accepts the chosen
            // object (a BitmapSource or an Icon); GetProperty returns null otherwise, and the
            // SetValue call then throws.
            setToObject.GetType().GetProperty("Icon").SetValue(setToObject, icon);


            return true;
        }

    }

    /// <summary>
    /// Identifies the main project and subproject on the collaboration server, plus the topics
    /// deleted in the cloud; one current instance is held in a static field.
    /// </summary>
    public class CollaborationProjectInfo
    {
        /// <summary>
        /// When true, IsEmptyConfig always reports a non-empty configuration, even with no names
        /// set.
        /// </summary>
        public static bool bWillForceCollaborationUsage = false;

        [XmlIgnore]//not everone will have this so it is ignored in the xml because it does not match.
        public bool bVerifiedToBeValid;
        //url to get the commetn
        public string collaborationUrl;
        //projectname  main
        public string mainProjectName;
        //name subproject
        public string projectName;
        //the id main
        public string mainProjectId;

        //the id subproject
        public string projectId;

        //cloud deleted topics we remove from the local project
        public List<DeletedTopicAttributeInfo> deletedTopicAttributes;

        /// <summary>
        /// Runtime-only collection that starts empty for every new object.
        /// </summary>
        [NonSerialized]
        public TopicCollection deletedTopics = new TopicCollection();
        public bool IsEmptyConfig()
        {
            if (bWillForceCollaborationUsage)
            {
                return false;//will use what ever you tell it to set it to.
            }
            // Both names are required; URL and ids are not checked here.
            if (string.IsNullOrEmpty(mainProjectName) || string.IsNullOrEmpty(projectName))
            {
                return true;
            }
            return false;
            
            
        }

        /// <summary>
        ///  get the project id, which is the id for the subproject. 
        /// </summary>
        public int GetProjectId(bool bGetSubProject = true)
        {
            int ret = 0;
            if (bGetSubProject)
            {
                // TryParse leaves 0 on failure, so a missing or non-numeric id such as "abc"
                // returns 0.
                int.TryParse(projectId, out ret);
            }
            else
            {
                int.TryParse(mainProjectId, out ret);

            }

            return ret;
        }


        /// <summary>
        ///  get the full project name, with the subproject id when known. 
        /// </summary>
        public string GetFullName()
        {
            // Example: main "Site", sub "Level1", id "42" gives "Site/Level1 (Id: 42)"; with no id
            // it is just "Site/Level1".
            string ret = mainProjectName + "/" + projectName;
            if (!string.IsNullOrEmpty(projectId))
            {
                ret = ret + " (Id: " + projectId  + ")";
            }

            return ret;
        }
        private static CollaborationProjectInfo _instance ;//single ton
        public static CollaborationProjectInfo CurrentProjectInfo
        {
            get
            {
                // Never returns null: an empty configuration is created on first read, and also
                // after null has been assigned.
                if (_instance == null)
                {
                    _instance = new CollaborationProjectInfo();
                }
                return _instance;
            }
            set
            {
                // Only changes to the five identity fields mark the project dirty; assigning null,
                // or changing only the deleted topics or the verified flag, does not.
                if (_instance != null && value != null)
                {
                    if (_instance.projectId != value.projectId ||
                        _instance.mainProjectId != value.mainProjectId ||
                        _instance.projectName != value.projectName ||
                        _instance.mainProjectName != value.mainProjectName ||
                        _instance.collaborationUrl != value.collaborationUrl)
                    {
                        VdcProject.Instance.IsDirtyStore = true;
                    }
                }
                _instance = value;
            }
        }

        /// <summary>
        /// Get The current colaboration project as xml string, so can be attached to a project file. 
        /// </summary>
        public static string CurrentProjectInfoAsXml()
        {
            // MemberwiseClone is shallow, so clearing deletedTopicAttributes on the clone leaves
            // the current object's list untouched while keeping it out of the XML.
            CollaborationProjectInfo cloneconfig = (CollaborationProjectInfo)CurrentProjectInfo.MemberwiseClone();
            cloneconfig.deletedTopicAttributes = null;
            if (string.IsNullOrEmpty(cloneconfig.collaborationUrl) ||
                string.IsNullOrEmpty(cloneconfig.projectName) ||
                string.IsNullOrEmpty(cloneconfig.mainProjectName))
            {
                return "";
            }
            // An unverified configuration yields an empty string even when the URL and both names
            // are set.
            if (!cloneconfig.bVerifiedToBeValid)
            {
                return "";
            }
            else
            {
                return GenericsSerializer.ToXmlString(cloneconfig);
            }
        }

        /// <summary>
        /// Get colaboration server address.
        /// </summary>
        public static string g_CollaborationServerAddress;
        public static string GetCollaborationServerAddress()
        {
            // An address assigned to this field takes precedence over the environment, the
            // settings file and the default.
            if (g_CollaborationServerAddress != null)
            {
                return g_CollaborationServerAddress;
            }

            string overrideFromEnv = DevelopmentSpeedUpHelpers.GetString("CollaborationServerURL");
            if (!string.IsNullOrEmpty(overrideFromEnv))
            {
                // Only one trailing slash is removed; a value ending in two slashes keeps one.
                if (overrideFromEnv.EndsWith(@"/"))
                {
                    overrideFromEnv = overrideFromEnv.Substring(0, overrideFromEnv.Length - 1);
                }
                return overrideFromEnv;
            }
            string defaultAddress = @"https://collab-server.example";
            // The default depends on the manufacturer of the shared Instance.
            if (ApplicationFeatures.Instance.ApplicationManufacturer.Contains("magnet", true))
            {//2/2021 need to use the new cloud.
                defaultAddress = @"https://collab-server2.example";
            }
            // A ServerAddress under the Collaboration category in the settings file overrides the
            // default, and no trailing-slash trimming is applied to it.
            return ApplicationSettings.GetSetting("Collaboration", "ServerAddress", defaultAddress);
        }



        public override string ToString()
        {
            return CustomVisualizer.ToString(this);
        }
    }

    public class DeletedTopicAttributeInfo
    {
        public DateTime deletionDate;
        public string name;
        public string type;

        public DeletedTopicAttributeInfo()
        {
            //xml
        }

        public DeletedTopicAttributeInfo(string _name,string _type)
        {
            name = _name;
            type = _type;
            // Deletion time is stored in UTC; the parameterless constructor leaves it at
            // DateTime's default value for the XML reader.
            deletionDate = DateTime.UtcNow;

        }

        public override string ToString()
        {
            return CustomVisualizer.ToString(this);
        }

    }

}
