// Stands in for CaldaRel.VdcProjectExt of the 3D module VdcModuleVm, which VdcProject and
// ManagedCppSync call by name: (re)loading an import file into the view, the file extensions the
// module imports, and the document links of a project being exported.
using System;
using System.Collections.Generic;
using FSUtilsNS;
using VdcModuleVm;
using VidLibManaged;

namespace CaldaRel
{
    public static class VdcProjectExt
    {
        /// <summary>
        /// Without a node the file is imported as a new VdcImportVmModel node; with one, the node's
        /// model is loaded again into the view, from file when one is given, and the node goes
        /// into the store if it is not there (as a node of a project being opened). Returns true
        /// when the model was loaded, and null with the reason in error when it was not.
        /// </summary>
        public static bool? UpdateImportFile(VdcProject project, ref VdcImportBaseObject impNode, string file, bool bSupressImportDialog, ref string error)
        {
            try
            {
                if (impNode == null)
                {
                    impNode = (VdcImportBaseObject)new VdcImportVmModelFactory().Import(file, "", project.progress);
                    return true;
                }
                if (file != null)
                    impNode.Filename = file;
                IntPtr handle = VdcImportVmModel.LoadIntoView(impNode.Filename);
                ActiveView.Unload(impNode.obj);
                impNode.obj = handle;
                if (!project.Store.Contains(impNode))
                    project.Store.Add(impNode);
                ((VdcImportVmModel)impNode).AddGroups();
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        public static List<string> GetSupportedImportFileExtensions()
        {
            return new List<string>(new VdcImportVmModelFactory().Extensions);
        }

        /// <summary>
        /// Checks (mode 0), copies (mode 1) or resets (mode 2) the documents that the models link
        /// to. The stand-in's models link to no documents, so there is nothing missing, nothing to
        /// copy and nothing to reset.
        /// </summary>
        public static Tuple<bool, string> UpdateLinks(VdcProject project, string oldProjectFolder, AnyFolder oldProjectFs, AnyFolder archive, int mode, List<Tuple<object, string>> resetTheseLinksSources)
        {
            return new Tuple<bool, string>(true, "");
        }
    }
}
