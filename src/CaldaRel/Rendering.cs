using System;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Windows;

namespace CaldaRel
{
    public class Rendering
    {
        public bool shadows;
        public bool shadows_auto_update;
        public bool simulated_sky;
        /// <summary>
        /// Marked non-serialized and XmlIgnore so XML serialization leaves it out; XmlSerializer
        /// honours XmlIgnore, not NonSerialized.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public bool enable_stereo;
        [NonSerialized]
        [XmlIgnore]
        public string fullscreen_antialiasing;

        public static bool current_window_enable_stereo;
        public static string current_window_fullscreen_antialiasing;
    }
}
