// Stands in for VidLibManaged.VMFile of the renderer's vm-viewer assembly, which View3d,
// Configuration3dView and VdcProject call by name: the model state, the world origin, the object
// types and saving the active view.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using CaldaRel.Geometry;

namespace VidLibManaged
{
    public static class VMFile
    {
        public static bool IsModelEmpty()
        {
            return !ActiveView.Objects.Any();
        }

        public static void ClearWorldOrigin()
        {
            ActiveView.WorldOrigin = null;
        }

        /// <summary>
        /// Null while no origin is set.
        /// </summary>
        public static VdcPoint3D GetWorldOrigin()
        {
            return ActiveView.Copy(ActiveView.WorldOrigin);
        }

        public static void SetWorldOrigin(VdcPoint3D origin)
        {
            ActiveView.WorldOrigin = ActiveView.Copy(origin);
        }

        /// <summary>
        /// The object types found in the loaded models, sorted.
        /// </summary>
        public static List<string> getSupportedObjectTypes()
        {
            return ActiveView.Objects.Select(x => x.Type).Distinct().OrderBy(x => x, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Writes the whole view as one model; the stream stays open.
        /// </summary>
        public static void SaveActiveViewToStream(Stream stream, bool bCompressed)
        {
            Stream output = bCompressed ? new GZipStream(stream, CompressionMode.Compress, true) : stream;
            using (StreamWriter writer = new StreamWriter(output, new UTF8Encoding(false), 4096, true))
            {
                ActiveView.Write(writer, ActiveView.WorldOrigin, x => true);
            }
            if (bCompressed)
                output.Dispose();
        }
    }
}
