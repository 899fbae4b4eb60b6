// Stands in for the AvaaHakas licence checker that VdcLicense falls back on. Whatever application
// and version it is asked for, it holds no licence and refuses.
namespace VdcRandelin
{
    public class AvaaHakas : LicenseManagerBaseClass
    {
        /// <summary>
        /// Answer of SignKakeSign for a refused licence; VdcLicense reads 666 as invalid.
        /// </summary>
        private const int kRefused = 666;

        public AvaaHakas(string mainApplication, string version)
        {
        }

        public static int SignKakeSign(string songNameAndVersion, bool bAllowUIPrompt, bool bAlwaysShowUI)
        {
            return kRefused;
        }
    }
}
