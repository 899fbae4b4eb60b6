// Stands in for VidLibManaged.VdcProjectExt of the renderer's vm-viewer assembly, which
// ManagedCppSync calls by name for a VdcProject: the project name the view keeps (and the models
// of its nodes), the materials of the loaded models, and removing a model from the view.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CaldaRel;

namespace VidLibManaged
{
    public static class VdcProjectExt
    {
        public static void GetSet(VdcProject project, bool bGet, int level)
        {
            if (bGet)
                project.ProjectFileName = ActiveView.ProjectName;
            else
            {
                ActiveView.ProjectName = project.ProjectFileName;
                // The view shows the models of the project's nodes only: a new project empties it.
                ActiveView.Models.RemoveAll(m => !project.Store.OfType<VdcExplorableBaseObject>().Any(x => x.obj == m.Handle));
            }
        }

        /// <summary>
        /// Get fills project.materials with one material a texture file used by the loaded objects,
        /// counting its objects, and with bUseDefaultMaterial one plain "default" material for the
        /// objects without a texture. The view takes no materials, so set changes nothing.
        /// </summary>
        public static void GetSetMaterials(VdcProject project, bool bGet, bool bUseDefaultMaterial, int level)
        {
            if (!bGet)
                return;
            var materials = new List<Material>();
            foreach (var textured in ActiveView.Objects.GroupBy(x => x.Texture))
            {
                if (textured.Key == "")
                {
                    if (bUseDefaultMaterial)
                        materials.Add(new Material() { materialName = "default", filename = "", fullpath = "", bUseColor = true, usageCount = textured.Count() });
                    continue;
                }
                string filename = Path.GetFileName(textured.Key.Replace('\\', '/'));
                materials.Add(new Material()
                {
                    materialName = Path.GetFileNameWithoutExtension(filename),
                    filename = filename,
                    fullpath = textured.Key,
                    usageCount = textured.Count()
                });
            }
            project.materials = materials;
        }

        public static bool RemoveFile(VdcProject project, IntPtr obj)
        {
            return ActiveView.Unload(obj);
        }
    }
}
