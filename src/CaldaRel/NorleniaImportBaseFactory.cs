/*
 * Base for import factories: a subclass supplies CreateNewImport, and this class decides whether a
 * file fits by its extension and registers each new import. Import sets the file name and
 * parameters on the new object, makes it visible when it is explorable, and adds it to the current
 * project's store before returning it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProgressInfo;
using CaldaRel;
using ZenraFen;

namespace CaldaRel
{
    /// <summary>
    /// This parent class instantiates an importer of its own type
    /// </summary>
    public abstract class NorleniaImportBaseFactory : VdcBaseObject, IVdcImportFactory
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public List<string> Extensions { get; set; }
        public int iImportOrder { get; set; }

        /// <summary>
        /// To be overridden by the children that will produce a new object of the particular type
        /// </summary>
        public abstract IVdcImport CreateNewImport();

        public NorleniaImportBaseFactory()
        {
            iImportOrder = 0;
            Extensions = new List<string>();
        }

        #region IVdcImportFactory Members

        public virtual IVdcImport Import(string Filename, String Parameters, IProgressCallback progress)
        {
            IVdcImport result = CreateNewImport();
            result.Filename = Filename;
            result.Parameters = Parameters;
            if (result is IVdcExplorable)
                (result as IVdcExplorable).IsVisible = true;
            VdcProject.Instance.Store.Add(result);
            return result;
        }

        /// <summary>
        /// The file's extension is lowercased and its dot removed, then compared with each entry
        /// lowercased. For example, "Scan.LAS" matches an entry "las" or "LAS" but not ".las". A
        /// file with no extension matches only an empty entry.
        /// </summary>
        public virtual bool AskCompatibility(string Filename)
        {
            String filenameExtension = System.IO.Path.GetExtension(Filename).ToLower().TrimStart('.');
            foreach (string ext in Extensions)
            {
                if (ext.ToLower() == filenameExtension)
                    return true;
            }

            return false;
        }

        #endregion
    }
}
