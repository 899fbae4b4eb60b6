// Stands in for the Selvatro licence manager that VdcLicense asks first. None is installed with the
// stand-in, and it would hold no valid licence if asked.
namespace VdcRandelin
{
    public class SelvatroLicenseManager : LicenseManagerBaseClass
    {
        public static bool HasLicenseManager()
        {
            return false;
        }

        public static bool HasValidLicense(int licenseId)
        {
            return false;
        }

        /// <summary>
        /// There is no licence to enter or show, so no dialog opens.
        /// </summary>
        public static void showLicenseDialog(int licenseId)
        {
        }
    }
}
