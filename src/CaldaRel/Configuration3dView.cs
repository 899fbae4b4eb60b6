/*
 * Holds the 3D viewer's settings (lighting, rendering, navigation, texture paths and distance
 * unit) and keeps them in sync with an extension class looked up by name in the vm-viewer
 * assembly. Most operations go through GetSet. With bGet true it pulls native values into these
 * fields, and with false it pushes the fields back, limited to the group chosen by
 * ConfigurationUpdateLevel. Settings files are loaded globally or per project. The serialized text
 * from GetConfiguration is kept in static fields so that an unchanged file is not reapplied. The
 * static instance configuration is the one the project-level loader and the render-window reload
 * work on.
 */
using FlexibleMessageBoxNS;
using FSUtilsNS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows.Forms;
using CaldaRel.Geometry;

namespace CaldaRel
{
    public class Configuration3dView
    {

        /// <summary>
        /// These groups are filled by GetSet(true) and sent back by GetSet(false).
        /// InitForNewProject and ApplyConfiguration may leave them null.
        /// </summary>
        [DataMemberAttribute(IsRequired = false)]
        public Lightning lighting;
        [DataMemberAttribute(IsRequired = false)]
        public Rendering rendering;
        [DataMemberAttribute(IsRequired = false)]
        public NavigationControl control;
        VdcPoint3D _WorldOrigin;
        [DataMemberAttribute(IsRequired = false)]
        public VdcPoint3D WorldOrigin  { 
            get {
                return (VdcPoint3D)ManagedCppSync.InvokeFunction("vm-viewer.VidLibManaged.VMFile.GetWorldOrigin");
            }
            set {
                ManagedCppSync.InvokeFunction("vm-viewer.VidLibManaged.VMFile.SetWorldOrigin", value);
            }
        }
        public enum EDistanceUnit  { meters = 0, feet = 1, us_feet = 2, notset = -1 }
        /// <summary>
        /// notset marks the cached unit as empty, so the DistanceUnit getter reads it again from
        /// the native settings.
        /// </summary>
        public EDistanceUnit _distanceUnit = EDistanceUnit.notset;
        public EDistanceUnit DistanceUnit
        {
           get
            {
                if (_distanceUnit != EDistanceUnit.notset)
                    return _distanceUnit;

                string s = "";
                this.GetValue("unitsettings.distanceunit", ref s);
                // TryParse accepts enum names such as "feet" or numeric text such as "1", and
                // anything it rejects falls back to meters. A parsed notset is returned as is and
                // makes the next read query the key again.
                if(!Enum.TryParse<EDistanceUnit>(s, out _distanceUnit))
                    _distanceUnit = EDistanceUnit.meters;

                return _distanceUnit;
            }
            set { _distanceUnit = value; }
        }
        
        public static List<String> getSupportedObjectTypes()
        {
            return (List<String>)ManagedCppSync.InvokeFunction("vm-viewer.VidLibManaged.VMFile.getSupportedObjectTypes");
        }

        /// <summary>
        /// These are static, so every instance shares them. They hold the last ini path processed
        /// and the settings serialized right after it, and both loaders use them to skip
        /// reprocessing a file while the settings still match.
        /// </summary>
        [XmlIgnore]
        static string lastLoadedIni = "";
        static string lastConfiguration = "";
        /// <summary>
        /// This list is serialized, unlike userTexturePaths, which is XmlIgnore. InitForNewProject
        /// clears only this list.
        /// </summary>
        public List<string> projectTexturePaths = new List<string>();
        [XmlIgnore]
        public List<string> userTexturePaths = new List<string>();

        // current render window parameters. If they are different than the configuration in the configuration3dView, the window must be reloaded to reflect current values
        // this is because antialiasing and stereo mode can only be set on initialization and not be updated afterwards
      
        public string get3dRenderWindowInitString(bool bCurrent)
        {
            // Pulls all parameters when rendering has not been filled yet, so the configured
            // branch below has an object to read.
            if (rendering == null)
                GetSet(true, ConfigurationUpdateLevel.EUpdateAllParameters);
            // bCurrent selects the values the open window was created with (static members of
            // Rendering) instead of the configured ones. A null or empty antialiasing becomes
            // "no", so stereo off without antialiasing gives "enable_stereo: False, antialiasing:
            // no".
            string antialiasing = bCurrent ? Rendering.current_window_fullscreen_antialiasing : rendering.fullscreen_antialiasing;
            if (String.IsNullOrEmpty(antialiasing))
                antialiasing = "no";
            bool bStereo = bCurrent ? Rendering.current_window_enable_stereo : rendering.enable_stereo;
            return "enable_stereo: " + bStereo.ToString() + ", antialiasing: " + antialiasing;
        }

        public void ReloadRenderWindowIfNeeded()
        {
            if (VdcProject.dynSketchForm == null)
                return;
            // The window is rebuilt only when the strings differ, for example when configured
            // antialiasing changed while the open window still has the old value. The settings are
            // pushed, the window reloaded, and the current-window values copied from the shared
            // instance so the next comparison matches.
            if (get3dRenderWindowInitString(true) != get3dRenderWindowInitString(false))
            {
                GetSet(false, ConfigurationUpdateLevel.EUpdateAllParameters);
                VdcProject.dynSketchForm.vmRenderControl1.ReloadRenderWindow();
                Rendering configured = configuration.rendering;
                Rendering.current_window_enable_stereo = configured.enable_stereo;
                Rendering.current_window_fullscreen_antialiasing = configured.fullscreen_antialiasing;
            }
        }

        [XmlIgnore]
        public bool bUseMaterialManager = false;

        public void setNavigationMode(string mode)
        {
            // Pulls the navigation group first so that control holds the native values before the
            // mode is changed and pushed back.
            GetSet(true, ConfigurationUpdateLevel.EUpdateNavigation);
            control.current_navigation_mode = mode;
            // pickobject and goto are one-shot modes kept only in current_navigation_mode.
            // GetSet(true) applies the same rule when it copies current_navigation_mode back.
            if (mode != "pickobject" && mode != "goto")
                control.navigation_mode = mode;             // restore navigation mode so that next user interaction won't trigger non-standart mode
            GetSet(false, ConfigurationUpdateLevel.EUpdateNavigation);
        }

        /// <summary>
        /// Passed through GetSet to the native GetSet to choose which group of settings is read or
        /// written.
        /// </summary>
        public enum ConfigurationUpdateLevel { EUpdateAllParameters = 0, EUpdateLightningRendering = 1, EUpdateNavigation = 2, ETexturePathes = 3 };

        public Configuration3dView()
        {
        }

        /// <summary>
        /// ReloadRenderWindowIfNeeded and LoadLocalProjectConfigurationFile use this instance
        /// whatever instance they are called on.
        /// </summary>
        static public Configuration3dView configuration = new Configuration3dView();

        public void LoadGlobalConfigurationFile(bool bFirstTimeInit = false)
        {

            // The copy in the user texture library folder wins, and the one next to the executable
            // is the fallback. The early return needs both the same path and unchanged serialized
            // settings, so a file is reprocessed once the settings have drifted since it was
            // loaded.
            string configFilename = VdcProject.UserTextureLibraryPath + "\\" + "vdc-explorer.ini";
            if (lastLoadedIni == configFilename && lastConfiguration == GetConfiguration())
                return;
            if (System.IO.File.Exists(configFilename) == false)
            {
                configFilename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName( System.Windows.Forms.Application.ExecutablePath), "vdc-explorer.ini");
            }
            // Checked again because the fallback path may be the file that was loaded last.
            if (lastLoadedIni == configFilename && lastConfiguration == GetConfiguration())
                return;
            if (System.IO.File.Exists(configFilename))
            {
                ProcessFile(configFilename);
                // ProcessFile fills the native side from the ini, and this pull copies the results
                // into lighting, rendering and control.
                GetSet(true, ConfigurationUpdateLevel.EUpdateAllParameters);
                // Only on first init are the configured stereo and antialiasing taken as the
                // values of the window being created. Later loads leave them, so
                // ReloadRenderWindowIfNeeded can see a difference.
                if (bFirstTimeInit)
                {
                    Rendering.current_window_enable_stereo = rendering.enable_stereo;
                    Rendering.current_window_fullscreen_antialiasing = rendering.fullscreen_antialiasing;
                }
                if (VdcProject.dynSketchForm != null)
                {
                    VdcProject.dynSketchForm.barButtonItemShowMarkers.Down = control.show_markers;
                }
                // Records the file and the settings state right after applying it, for the early
                // returns above.
                lastLoadedIni = configFilename;
                lastConfiguration = GetConfiguration();
            }
        }

        // load project level settings file
        public void LoadLocalProjectConfigurationFile(string projectFileName)
        {
            string dir = Path.GetDirectoryName(projectFileName);
            // The imports folder of the project is checked first, then the folder of the project
            // file. Both are checked and read through the project file system rather than the
            // disk.
            string configFilename = Path.Combine(dir, "imports", "vdc-explorer.ini");

            if (lastLoadedIni == configFilename && lastConfiguration == GetConfiguration())
                return;

            if (VdcProject.projectfs.FileExists(configFilename) == false)
            {
                // see if the file exists in the project
                configFilename = Path.Combine(dir, "vdc-explorer.ini");
                if (VdcProject.projectfs.FileExists(configFilename) == false)
                    configFilename = "";
            }
            if (configFilename != "")
            {
                if (lastLoadedIni == configFilename && lastConfiguration == GetConfiguration())
                    return;

                // The file is read as UTF-8 text and applied to the shared static instance.
                configuration.ProcessFileAsText(VdcProject.projectfs.ReadAllText(configFilename, Encoding.UTF8));

                lastLoadedIni = configFilename;
                lastConfiguration = GetConfiguration();
            }
        }

        public void InitForNewProject()   // reset settings that are applicable only for a given project
        {
            // Pulls everything first so the native values are in the fields before the
            // project-specific groups are cleared.
            GetSet(true, ConfigurationUpdateLevel.EUpdateAllParameters);
            projectTexturePaths.Clear();
            lighting = null;
            rendering = null;
            control = null;
            bUseMaterialManager = false;
            VdcProject.Instance.isVmpzLoaded.Value = false;
            // need to get it back at the default state
            GetSet(false, ConfigurationUpdateLevel.EUpdateAllParameters);
            // Clearing the cache and then reading the property reloads the unit from the native
            // settings at once.
            _distanceUnit = EDistanceUnit.notset;
            var unused = DistanceUnit;
        }


        #region InvokeMethods
        [XmlIgnore]
        Type Configuration3dViewExt_Type = null;

        /// <summary>
        /// The result is cached after the first success. Lookup order is an already loaded assembly
        /// named vm-viewer, then vm-viewer.dll loaded from this assembly's folder. It returns null
        /// only when that file is missing. If the file loads but lacks the type, it throws, and
        /// DoInvoke catches that.
        /// </summary>
        Type GetNativeType()
        {
            if (Configuration3dViewExt_Type != null)
                return Configuration3dViewExt_Type;

            // Scan dll
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name == "vm-viewer")
                {
                    Configuration3dViewExt_Type = assembly.GetType("VidLibManaged.Configuration3dViewExt");
                    if (Configuration3dViewExt_Type != null)
                        break;
                }
            }

            // try loading assembly dynamically
            if (Configuration3dViewExt_Type == null)
            {
                var location = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "vm-viewer.dll");
                if (System.IO.File.Exists(location) == false)
                    return null;    // vm-viewer.dll file does not exists
                else
                {
                    System.Reflection.Assembly lib = System.Reflection.Assembly.LoadFile(location);
                    if (lib != null)
                        Configuration3dViewExt_Type = lib.GetType("VidLibManaged.Configuration3dViewExt");
                }
            }
            if (Configuration3dViewExt_Type == null)
                throw new NullReferenceException("vm-viewer.dll was not loaded correctly. May be wrong / incompatible version ?");

            return Configuration3dViewExt_Type;
        }

        /// <summary>
        /// Returns true when vm-viewer.dll is absent, since nothing is called. Returns false with a
        /// message box when the public static method is missing or the call throws. Otherwise it
        /// returns the method's result if that is a bool, and true in every other case.
        /// </summary>
        public bool DoInvoke(string function, params object[] args)
        {
            try
            {
                Type t = GetNativeType();
                if (t == null)
                    return true;

                System.Reflection.MethodInfo method = t.GetMethod(function, BindingFlags.Public | BindingFlags.Static);
                if (method == null)
                {
                    FlexibleMessageBox.Show("Required function call 'Configuration3dViewExt." + function + " was not found in 'vm-viewer.dll. May be incompatible / incorrect version ?", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;   // function not found
                }

                // The method is static, so there is no target object, and args go in order, for
                // example this, bGet, updLevel for GetSet.
                object ret = method.Invoke(null, args);

                if (ret != null && ret.GetType() == typeof(bool))
                    return (bool)ret;

                return true;
            }
            catch (Exception ex)
            {
               System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
               return false;
            }
        }

        /// <summary>
        /// bGet true copies native values into this object and false sends this object's values to
        /// the native side, both for the group in updLevel.
        /// </summary>
        public void GetSet(bool bGet, Configuration3dView.ConfigurationUpdateLevel updLevel)
        {
            DoInvoke("GetSet", this, bGet, updLevel);

            // when getting configuration from the object, restore navigation settings
            if (bGet && control != null)
            {
                // A one-shot pickobject or goto stays only in current_navigation_mode, so
                // navigation_mode keeps the last persistent mode.
                if (control.current_navigation_mode != "pickobject" && control.current_navigation_mode != "goto")
                    control.navigation_mode = control.current_navigation_mode;
            }
        }


        /// <summary>
        /// A pull followed by a push of the lighting and rendering group, so the native side
        /// receives back the values it just gave.
        /// </summary>
        public void UpdateLightning()
        {
            GetSet(true, ConfigurationUpdateLevel.EUpdateLightningRendering);
            GetSet(false, ConfigurationUpdateLevel.EUpdateLightningRendering);
        }
        /// <summary>
        /// bMerge is passed through unchanged to the native method.
        /// </summary>
        public void ProcessFile(string filename, bool bMerge = false)
        {
            DoInvoke("ProcessFile", this, filename, bMerge);
        }
        public void ProcessFileAsText(string text, bool bMerge = false)
        {
            DoInvoke("ProcessFileAsText", this, text, bMerge);
        }

        public void SetValue(string key, object value)
        {
            DoInvoke("SetValue", this, key, value);
        }

        static ClassCaller conf3dviewExt;
        /// <summary>
        /// Created once and shared by all instances through the static field.
        /// </summary>
        ClassCaller GetViewExt()
        {
            if (conf3dviewExt == null)
                conf3dviewExt = new ClassCaller("vm-viewer", "VidLibManaged.Configuration3dViewExt", false);
            return conf3dviewExt;
        }

        public bool GetValue(string key, ref string valueRet)
        {
            // A null result is returned as false, and any other result is cast to bool.
            object ret = GetViewExt().DoCall<Configuration3dView, string, string>("!GetValue", this, key, ref valueRet);
            if (ret == null)
                return false;
            return (bool)ret;
 
        }

        public bool ApplyLastSessionViewpoint()
        {
            return DoInvoke("ApplyLastSessionViewpoint", this);
        }

        /// <summary>
        /// Serializes the current settings into memory through the native SaveToStream and returns
        /// the text. A failed call gives an empty string. When vm-viewer.dll is absent, DoInvoke
        /// reports success but nothing is written, so the text is empty too.
        /// </summary>
        public String GetConfiguration()
        {
            MemoryStream ms = new MemoryStream();
            if (!DoInvoke("SaveToStream", this, ms))
                return "";
            ms.Flush();
            // Rewinds so the reader starts at the data just written rather than at the end.
            ms.Position = 0;
            StreamReader reader = new StreamReader(ms);
            return reader.ReadToEnd();
        }


        #endregion InvokeMethods



        // apply new configuration to current
        public void ApplyConfiguration(Configuration3dView newconf)
        {
 
            // navigation distance unit
            _distanceUnit = newconf._distanceUnit;

            // lighting and rendering parameters
            lighting = newconf.lighting;
            // Copies the current window's stereo and antialiasing into newconf before adopting it,
            // so the argument object is changed too. When either side has no rendering, the new
            // one is taken as is.
            if (newconf.rendering != null && rendering != null)
            {
                // keep 3d window type rendering parameters from current configuration(enable_stereo, fullscreen_antialiasing)
                newconf.rendering.fullscreen_antialiasing = rendering.fullscreen_antialiasing;  // the last two properties cannot be updated and may not be reloaded
                newconf.rendering.enable_stereo = rendering.enable_stereo;
            }
            rendering = newconf.rendering;

            // navigation control
            control = newconf.control;
            if (control != null)
            {
                // Starts in the configured mode, dropping any one-shot mode that was in effect.
                control.current_navigation_mode = control.navigation_mode;
            }
            // update ui
            if (VdcProject.dynSketchForm != null && control != null)
            {
                    VdcProject.dynSketchForm.barButtonItemShowMarkers.Down = control.show_markers;
            }

            // import texture paths from the new config
            foreach (string path in newconf.projectTexturePaths)
            {
                // Paths are merged, not replaced: existing entries stay and duplicates are
                // skipped, so {A,B} plus {B,C} gives {A,B,C}.
                if (!projectTexturePaths.Contains(path))
                    projectTexturePaths.Add(path);
            }

            foreach (string path in newconf.userTexturePaths)
            {
                if (!userTexturePaths.Contains(path))
                    userTexturePaths.Add(path);
            }
        }

    }
    public class NavigationControl
    {
        /// <summary>
        /// Excluded from both serializers. It holds the mode in effect, which may be a one-shot
        /// pickobject or goto, while navigation_mode is the one saved and restored.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public string current_navigation_mode;
        public string navigation_mode;
        public bool show_markers;
        public bool allow_underground_movement;
        public bool allow_moving_through_objects;
    }
    public class Lightning
    {
        public string light_location;
        public string sunlight_geolocation;
        public string sunlight_city;
        public string sunlight_time;
        public string sunlight_timezone;
        public string sunlight_dst;
    }
}
