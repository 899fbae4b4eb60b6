/*
 * Holds a file name, a parameter string and the import factory for one file.
 */
namespace CaldaRel
{
    public class ImportItem
    {
        public ImportItem() { }
        public string filename, parameters = "";
        public IVdcImportFactory factory;
    }
}
