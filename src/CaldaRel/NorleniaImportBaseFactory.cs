using System;
using System.Collections.Generic;
using System.IO;
using ProgressInfo;
using CaldaRel;
using ZenraFen;
using NorleniaMath;
using NorleniaDorvavia;
using VectorGraphics;

namespace CaldaRel
{
    /// <summary>
    /// This parent class instantiates an importer of its own type
    /// </summary>
    public abstract class NorleniaImportBaseFactory : NorleniaBaseObject, INorleniaImportFactory
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public List<string> Extensions { get; set; }
        public int iImportOrder { get; set; }

        /// <summary>
        /// To be overridden by the children that will produce a new object of the particular type
        /// </summary>
        public abstract INorleniaImport CreateNewImport();

        public NorleniaImportBaseFactory()
        {
            iImportOrder = 0;
            Extensions = new List<string>();
        }

        #region INorleniaImportFactory Members

        public virtual INorleniaImport Import(string Filename, String Parameters, IProgressCallback progress)
        {
            INorleniaImport result = CreateNewImport();
            result.Filename = Filename;
            result.Parameters = Parameters;
            if (result is INorleniaExplorable)
                (result as INorleniaExplorable).IsVisible = true;
            NorleniaProject.Instance.Store.Add((INorleniaObject)result);
            return result;
        }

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
