// Stands in for VidLibManaged.Configuration3dViewExt of the renderer's vm-viewer assembly, which
// Configuration3dView calls by name. The viewer settings are kept as "section.key" values read from
// ini text ("[section]" lines and "key=value" lines; ';' and '#' start comments). GetSet moves the
// lighting, rendering and control fields of the configuration to and from the settings of the
// same name (e.g. "rendering.shadows"), and the texture paths to and from "texturepaths.project"
// and "texturepaths.user" (';'-separated).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CaldaRel;

namespace VidLibManaged
{
    public static class Configuration3dViewExt
    {
        public static bool GetSet(Configuration3dView conf, bool bGet, Configuration3dView.ConfigurationUpdateLevel level)
        {
            bool all = level == Configuration3dView.ConfigurationUpdateLevel.EUpdateAllParameters;
            if (all || level == Configuration3dView.ConfigurationUpdateLevel.EUpdateLightningRendering)
            {
                conf.lighting = GetSetGroup("lighting", conf.lighting, bGet);
                conf.rendering = GetSetGroup("rendering", conf.rendering, bGet);
            }
            if (all || level == Configuration3dView.ConfigurationUpdateLevel.EUpdateNavigation)
                conf.control = GetSetGroup("control", conf.control, bGet);
            if (all || level == Configuration3dView.ConfigurationUpdateLevel.ETexturePathes)
            {
                GetSetPaths("texturepaths.project", conf.projectTexturePaths, bGet);
                GetSetPaths("texturepaths.user", conf.userTexturePaths, bGet);
            }
            return true;
        }

        public static bool ProcessFile(Configuration3dView conf, string iniPath, bool bMerge)
        {
            if (!File.Exists(iniPath))
                return false;
            return ProcessFileAsText(conf, File.ReadAllText(iniPath, Encoding.UTF8), bMerge);
        }

        /// <summary>
        /// Without bMerge the settings are replaced by those of the text; with it they are added to
        /// and overridden.
        /// </summary>
        public static bool ProcessFileAsText(Configuration3dView conf, string iniText, bool bMerge)
        {
            if (!bMerge)
                ActiveView.Settings.Clear();
            string section = "";
            foreach (string rawLine in iniText.Split('\n'))
            {
                string line = rawLine.Trim();
                if (line == "" || line.StartsWith(";") || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0)
                    continue;
                string key = line.Substring(0, eq).Trim();
                if (section != "")
                    key = section + "." + key;
                ActiveView.Settings[key] = line.Substring(eq + 1).Trim();
            }
            return true;
        }

        public static void SetValue(Configuration3dView conf, string key, object value)
        {
            ActiveView.Settings[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static bool GetValue(Configuration3dView conf, string key, ref string value)
        {
            string found;
            if (!ActiveView.Settings.TryGetValue(key, out found))
                return false;
            value = found;
            return true;
        }

        /// <summary>
        /// Puts the camera of the last session, the "lastsession.camera" setting in KeyFrame text
        /// form, into the view; false when the settings hold none.
        /// </summary>
        public static bool ApplyLastSessionViewpoint(Configuration3dView conf)
        {
            string camera;
            if (!ActiveView.Settings.TryGetValue("lastsession.camera", out camera))
                return false;
            KeyFrame kf = new KeyFrame();
            kf.FromString(camera);
            ActiveView.Camera = kf;
            return true;
        }

        /// <summary>
        /// Writes the settings as ini text, sorted, and leaves the stream open.
        /// </summary>
        public static bool SaveToStream(Configuration3dView conf, Stream stream)
        {
            using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            {
                string section = null;
                foreach (var kv in ActiveView.Settings.OrderBy(x => x.Key, StringComparer.OrdinalIgnoreCase))
                {
                    int dot = kv.Key.IndexOf('.');
                    string keySection = dot < 0 ? "" : kv.Key.Substring(0, dot);
                    if (!string.Equals(keySection, section, StringComparison.OrdinalIgnoreCase))
                    {
                        section = keySection;
                        if (section != "")
                            writer.WriteLine("[" + section + "]");
                    }
                    writer.WriteLine(kv.Key.Substring(dot + 1) + "=" + kv.Value);
                }
            }
            return true;
        }

        /// <summary>
        /// Get fills a new object from the settings (fields without a setting keep their
        /// defaults); set stores the fields of a present object and leaves the settings alone for a
        /// null one.
        /// </summary>
        private static T GetSetGroup<T>(string section, T group, bool bGet) where T : class, new()
        {
            FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance);
            if (bGet)
            {
                T filled = new T();
                foreach (FieldInfo f in fields)
                {
                    string value;
                    if (!ActiveView.Settings.TryGetValue(section + "." + f.Name, out value))
                        continue;
                    if (f.FieldType == typeof(bool))
                        f.SetValue(filled, value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase));
                    else
                        f.SetValue(filled, Convert.ChangeType(value, f.FieldType, CultureInfo.InvariantCulture));
                }
                return filled;
            }
            if (group != null)
            {
                foreach (FieldInfo f in fields)
                {
                    object value = f.GetValue(group);
                    if (value != null)
                        ActiveView.Settings[section + "." + f.Name] = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
            return group;
        }

        private static void GetSetPaths(string key, List<string> paths, bool bGet)
        {
            if (!bGet)
            {
                ActiveView.Settings[key] = string.Join(";", paths);
                return;
            }
            string value;
            paths.Clear();
            if (ActiveView.Settings.TryGetValue(key, out value))
                paths.AddRange(value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
