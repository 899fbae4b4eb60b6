// Stands in for the renderer's active view behind vm-viewer: the models loaded into it, the world
// origin, the camera and clip planes, the viewer settings and the project name. It keeps what it is
// given and hands it back; VdcModuleVm reaches it as well.
//
// A model of the stand-in is plain text, one item a line, fields separated by ';':
//   origin;<x>;<y>;<z>                    world origin of the view
//   object;<type>;<group>;<texture file>  one object; the texture may be empty
// While Configuration3dView.configuration.bUseMaterialManager is set (a packaged project), a
// texture is resolved through MaterialManager.Instance.LoadFile, which looks in the package's
// Textures folder first; otherwise a relative texture path is taken from the model file's folder.
// The view is saved in the same form, each texture as its model line named it, gzip-compressed on
// request; loading accepts either.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using CaldaRel;
using CaldaRel.Geometry;

namespace VidLibManaged
{
    internal static class ActiveView
    {
        internal class ViewObject
        {
            public string Type;
            public string Group;
            /// <summary>
            /// The texture as the model line names it, and the path it was resolved to.
            /// </summary>
            public string TextureName;
            public string Texture;
        }

        internal class Model
        {
            public IntPtr Handle;
            public string Name;
            public List<ViewObject> Objects = new List<ViewObject>();
        }

        internal static List<Model> Models = new List<Model>();
        internal static VdcPoint3D WorldOrigin;
        internal static KeyFrame Camera = new KeyFrame();
        internal static string ClipPlanes = "";
        internal static string ProjectName;
        internal static Dictionary<string, string> Settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private static int lastHandle = 0;

        /// <summary>
        /// Handles start at 1, so IntPtr.Zero always means "not in the view".
        /// </summary>
        internal static IntPtr NewHandle()
        {
            lastHandle++;
            return new IntPtr(lastHandle);
        }

        /// <summary>
        /// The view keeps and hands out copies of points, never the caller's objects.
        /// </summary>
        internal static VdcPoint3D Copy(VdcPoint3D p)
        {
            return p == null ? null : new VdcPoint3D(p.x, p.y, p.z);
        }

        internal static IEnumerable<ViewObject> Objects
        {
            get { return Models.SelectMany(x => x.Objects); }
        }

        /// <summary>
        /// Reads a model into the view and returns its handle. An origin line replaces the world
        /// origin of the view.
        /// </summary>
        internal static IntPtr Load(string name, Stream stream)
        {
            MemoryStream data = new MemoryStream();
            stream.CopyTo(data);
            data.Position = 0;
            Stream input = data;
            // gzip data starts with the bytes 1F 8B.
            if (data.Length >= 2 && data.GetBuffer()[0] == 0x1F && data.GetBuffer()[1] == 0x8B)
                input = new GZipStream(data, CompressionMode.Decompress);

            Model model = new Model() { Handle = NewHandle(), Name = name };
            string folder = Path.GetDirectoryName(name.Replace('\\', '/')) ?? "";
            using (StreamReader reader = new StreamReader(input, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] fields = line.Split(';');
                    if (fields[0] == "origin" && fields.Length == 4)
                    {
                        WorldOrigin = new VdcPoint3D(double.Parse(fields[1], CultureInfo.InvariantCulture),
                            double.Parse(fields[2], CultureInfo.InvariantCulture),
                            double.Parse(fields[3], CultureInfo.InvariantCulture));
                    }
                    else if (fields[0] == "object" && fields.Length == 4)
                    {
                        string texture = fields[3];
                        if (texture != "" && Configuration3dView.configuration.bUseMaterialManager)
                        {
                            byte[] buffer = null;
                            string error = "";
                            MaterialManager.Instance.LoadFile(fields[3], ref texture, ref buffer, ref error, false);
                        }
                        else if (texture != "" && !Path.IsPathRooted(texture.Replace('\\', '/')) && folder != "")
                            texture = Path.Combine(folder, texture);
                        model.Objects.Add(new ViewObject() { Type = fields[1], Group = fields[2], TextureName = fields[3], Texture = texture });
                    }
                    else if (line.Trim() != "")
                        throw new InvalidDataException("Not a model line: '" + line + "'");
                }
            }
            Models.Add(model);
            return model.Handle;
        }

        internal static bool Unload(IntPtr handle)
        {
            return Models.RemoveAll(x => x.Handle == handle) != 0;
        }

        /// <summary>
        /// Writes the origin (if not null) and the objects that pass the filter in the model form
        /// above.
        /// </summary>
        internal static void Write(TextWriter writer, VdcPoint3D origin, Func<ViewObject, bool> filter)
        {
            if (origin != null)
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "origin;{0};{1};{2}", origin.x, origin.y, origin.z));
            foreach (ViewObject o in Objects.Where(filter))
                writer.WriteLine("object;" + o.Type + ";" + o.Group + ";" + o.TextureName);
        }
    }
}
