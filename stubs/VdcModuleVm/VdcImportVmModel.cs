// Stands in for the .vm model import of the 3D module VdcModuleVm: the import node that
// ProjectLoader and VdcProject.SaveProject know by the name VdcImportVmModel, and its factory with
// Id "vm", which VdcProject loads through MEF. Importing loads the model into the renderer's
// active view and adds the node, which holds the view's handle of the model in obj, and one VM
// group a group of the model's objects below it.
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using CaldaRel;
using ProgressInfo;
using VdcObjects;
using VidLibManaged;

namespace VdcModuleVm
{
    public class VdcImportVmModel : VdcImportBaseObject
    {
        /// <summary>
        /// Loads a model file into the view and returns its handle there. A file that is not on
        /// disk is read through the project's file system (e.g. from the open package).
        /// </summary>
        internal static IntPtr LoadIntoView(string filename)
        {
            using (Stream stream = File.Exists(filename) ? File.OpenRead(filename) : VdcProject.projectfs.Open(filename, FileMode.Open, FileAccess.Read))
            {
                return ActiveView.Load(filename, stream);
            }
        }

        /// <summary>
        /// Puts the groups of the model the node holds into the store as VM groups below the node,
        /// in place of those of an earlier load; VdcProject gives them the settings of the groups
        /// of the same name stored in a project.
        /// </summary>
        internal void AddGroups()
        {
            VdcStore store = VdcProject.Instance.Store;
            foreach (VdcVmGroup old in store.OfType<VdcVmGroup>().Where(x => x.Parent == this && !x.IsLoadedFromStore).ToList())
                store.Remove(old);
            string[] groups = ActiveView.Models.Single(x => x.Handle == obj).Objects.Select(x => x.Group).Distinct().ToArray();
            for (int i = 0; i < groups.Length; i++)
                store.Add(new VdcVmGroup() { Name = groups[i], VmId = i, Parent = this });
        }
    }

    [Export(typeof(IVdcImportFactory))]
    public class VdcImportVmModelFactory : NorleniaImportBaseFactory
    {
        public VdcImportVmModelFactory()
        {
            Id = "vm";
            Description = "Vm file (*.vm)";
            Extensions.Add("vm");
        }

        public override IVdcImport CreateNewImport()
        {
            return new VdcImportVmModel();
        }

        /// <summary>
        /// The model is loaded before the node goes into the store, so a file that fails to load
        /// adds no node.
        /// </summary>
        public override IVdcImport Import(string Filename, string Parameters, IProgressCallback progress)
        {
            IntPtr handle = VdcImportVmModel.LoadIntoView(Filename);
            VdcImportVmModel node = (VdcImportVmModel)base.Import(Filename, Parameters, progress);
            node.obj = handle;
            node.AddGroups();
            return node;
        }
    }
}
