// Stands in for the licence manager's base class, which VdcLicense keeps as the current licence and
// whose application enum VdcApplicationInfo.MainApplication uses. The stand-in always refuses: no
// licence is ever valid.
namespace VdcRandelin
{
    public abstract class LicenseManagerBaseClass
    {
        public enum kMainApplication
        {
            kVdcExplorer = 0,
            kSampleViewer = 1,
        }

        /// <summary>
        /// Always false: no key, setting, date or call makes a licence valid.
        /// </summary>
        public bool IsValid()
        {
            return false;
        }
    }
}
