// Stands in for VidLibManaged.View3dExt of the 3D module VdcModuleVm, which View3d calls by name:
// camera, object visibilities, clip planes, picking, window order, export and the world origin.
// It keeps the camera and clip planes in the renderer's active view and the visibilities here,
// and hands them back. There is no 3D window, so nothing is drawn, picked or brought to the front.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CaldaRel;
using CaldaRel.Geometry;
using CaldaRel.Topics;

namespace VidLibManaged
{
    public static class View3dExt
    {
        private static List<ObjectVisibility> visibilities = new List<ObjectVisibility>();

        public static KeyFrame GetCameraPosition()
        {
            return CopyOf(ActiveView.Camera);
        }

        /// <summary>
        /// A null keyframe leaves the camera where it is.
        /// </summary>
        public static void SetCameraPosition(KeyFrame keyframe, bool updateview, bool bImmidiateUpdate)
        {
            if (keyframe != null)
                ActiveView.Camera = CopyOf(keyframe);
        }

        public static List<ObjectVisibility> GetCurrentViewObjectVisibilities()
        {
            return visibilities.Select(x => (ObjectVisibility)x.Clone()).ToList();
        }

        public static void SetCurrentViewObjectVisibilities(ICollection<ObjectVisibility> list)
        {
            visibilities = list == null ? new List<ObjectVisibility>() : list.Select(x => (ObjectVisibility)x.Clone()).ToList();
        }

        /// <summary>
        /// Nothing is drawn, so there is nothing to redraw.
        /// </summary>
        public static void UpdateView(int flags)
        {
        }

        public static void SetClipPlaneString(string clipplanes)
        {
            ActiveView.ClipPlanes = clipplanes ?? "";
        }

        public static string GetClipPlaneString()
        {
            return ActiveView.ClipPlanes;
        }

        /// <summary>
        /// No window to select in: the callback hears that nothing was selected.
        /// </summary>
        public static void SelectArea(Action<string> funcAreaSelected)
        {
            funcAreaSelected(null);
        }

        /// <summary>
        /// No window to pick in: the callback hears that nothing was picked.
        /// </summary>
        public static void PickPoint(Action<string> funcPointPicked)
        {
            funcPointPicked(null);
        }

        public static void SwitchParentChildWindows(bool bParentActive, object parent, object childDlg)
        {
        }

        /// <summary>
        /// Writes the view to filename in the model form of the renderer stand-in, the only format
        /// it knows (.vm). "/types" and "/filtergroups" take comma-separated lists that keep only
        /// the objects listed (an empty list keeps all); "/origin" takes "x y z" and replaces the
        /// view's origin in the file. "/area" and "/viewpoints" / "/noviewpoints" change nothing,
        /// as the stand-in's objects have no position and its models hold no topics.
        /// </summary>
        public static bool exportFile(string filename, List<string> exportParameters, ref string error)
        {
            string format = Path.GetExtension(filename).TrimStart('.').ToLowerInvariant();
            if (format != "vm")
            {
                error = "Export format '" + format + "' is not written by the renderer stand-in.";
                return false;
            }

            VdcPoint3D origin = ActiveView.WorldOrigin;
            List<string> types = new List<string>();
            List<string> groups = new List<string>();
            for (int i = 0; i < exportParameters.Count; i++)
            {
                string arg = exportParameters[i];
                if (arg == "/viewpoints" || arg == "/noviewpoints")
                    continue;
                if (i + 1 >= exportParameters.Count || (arg != "/area" && arg != "/origin" && arg != "/types" && arg != "/filtergroups"))
                {
                    error = "Unknown export argument '" + arg + "'.";
                    return false;
                }
                string value = exportParameters[++i];
                if (arg == "/origin" && value.Trim() != "")
                {
                    string[] xyz = value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    double x = 0, y = 0, z = 0;
                    if (xyz.Length != 3 || !double.TryParse(xyz[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                        || !double.TryParse(xyz[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                        || !double.TryParse(xyz[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
                    {
                        error = "The origin '" + value + "' is not 'x y z'.";
                        return false;
                    }
                    origin = new VdcPoint3D(x, y, z);
                }
                else if (arg == "/types")
                    types = SplitList(value);
                else if (arg == "/filtergroups")
                    groups = SplitList(value);
            }

            try
            {
                using (StreamWriter writer = new StreamWriter(filename, false, new UTF8Encoding(false)))
                {
                    ActiveView.Write(writer, origin, x => (types.Count == 0 || types.Contains(x.Type)) && (groups.Count == 0 || groups.Contains(x.Group)));
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// "x y z" in invariant culture, or "" while no origin is set.
        /// </summary>
        public static string getWorldOriginAsText()
        {
            VdcPoint3D o = ActiveView.WorldOrigin;
            if (o == null)
                return "";
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", o.x, o.y, o.z);
        }

        private static List<string> SplitList(string value)
        {
            return value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
        }

        private static KeyFrame CopyOf(KeyFrame kf)
        {
            KeyFrame copy = (KeyFrame)kf.Clone();
            copy.tilt = ActiveView.Copy(kf.tilt);
            return copy;
        }
    }
}
