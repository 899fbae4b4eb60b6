/*
 * Declares the import plugin contract. A factory describes itself with an id, description,
 * supported extensions and order, and checks whether a file is compatible. It then produces
 * imports that record their source file, plugin type, parameters and result type.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace CaldaRel
{
    public interface IVdcImportFactory
    {
        string Id { get;}
        string Description { get;}
        List<string> Extensions { get; }
        int iImportOrder { get;}
        IVdcImport Import(string Filename, string Parameters, ProgressInfo.IProgressCallback progress);
        IVdcImport CreateNewImport();
        bool AskCompatibility(string Filename);
    }

    public interface IVdcImport : IVdcObject, INotifyPropertyChanged
    {
        string Filename { get; set; }
        string PluginType { get; set; }
        string Parameters { get; set; }
        Type ResultType { get; }
    }
}
