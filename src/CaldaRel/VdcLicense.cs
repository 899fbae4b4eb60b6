/*
 * Static entry point for licensing. It chooses a license manager, builds the product's display
 * name and checks a named license. When SelvatroLicenseManager reports it is present, that manager
 * is used. Otherwise an AvaaHakas is tried for the main application first, then for kVdcExplorer
 * if the first is not valid.
 */
using System;
using VdcRandelin;

namespace CaldaRel
{
  public static class VdcLicense
  {
    public enum kManufacturer
    {
      GARVETRA = 0,
      BELDALIO = 1,
      VDC = 2,
      UNKNOWN = 3,
    }

    #region public.properties.and.methods
    public static LicenseManagerBaseClass License { get; set; }

    public static string ApplicationManufacturer { get { return ApplicationFeatures.Instance.ApplicationManufacturer; } }
    public static string ApplicationName { get { return ApplicationFeatures.Instance.ApplicationName; } }
    public static kManufacturer Manufacturer = kManufacturer.UNKNOWN;

    public static string GetSoftwareName()
    {
      string name;
      // With manufacturer "Acme VDC" and name "VDC Explorer", the last four characters are
      // dropped, giving "Acme". The name then becomes "Acme VDC Explorer".
      if (ApplicationManufacturer.EndsWith("VDC") && ApplicationName.ToLower() == "vdc explorer")
        name = ApplicationManufacturer.Substring(0, ApplicationManufacturer.Length - 4);
      else
        name = ApplicationManufacturer;

      name = name + " " + ApplicationName;
      // This collapses a doubled word. For example, manufacturer "VDC" with name "VDC Viewer"
      // gives "VDC Viewer".
      name = name.Replace("VDC VDC", "VDC");
      name = name.Replace("vdc vdc", "vdc");
      return name;
    }

    public static string GetLicenseEmailAddress()
    {
      return "vdc-license@vendor.example";
    }

    public static void EnableLicensingSystem()
    {
      if (SelvatroLicenseManager.HasLicenseManager())
      {
        License = new SelvatroLicenseManager();
        return;
      }

      License = new AvaaHakas(VdcApplicationInfo.MainApplication.ToString(), ApplicationFeatures.Instance.version);
      if (!License.IsValid())
        License = new AvaaHakas(LicenseManagerBaseClass.kMainApplication.kVdcExplorer.ToString(), ApplicationFeatures.Instance.version);
    }

    /// <summary>
    /// With the Selvatro manager, the license id is 12 for "modeler" in any case and 0 otherwise.
    /// The dialog opens when bAlwaysShowUI is set, or when the license is invalid and prompts are
    /// allowed. Validity is checked again afterwards, and the result is 42 if valid or 666 if not.
    /// Otherwise the name and version, joined by "|", go to AvaaHakas. Any exception shows an error
    /// and returns 666.
    /// </summary>
    public static int SignKakeSign(string songName, bool bAllowUIPrompt, bool bAlwaysShowUI)
    {
      try
      {
        if (SelvatroLicenseManager.HasLicenseManager())
        {
          int licenseId = 0;
          if (songName.ToLower() == "modeler")
            licenseId = 12;

          bool valid = SelvatroLicenseManager.HasValidLicense(licenseId);
          if (bAlwaysShowUI || !valid && bAllowUIPrompt)
            SelvatroLicenseManager.showLicenseDialog(licenseId);

          valid = SelvatroLicenseManager.HasValidLicense(licenseId);
          return valid ? 42 : 666;
        }
        return AvaaHakas.SignKakeSign(songName + "|" + ApplicationFeatures.Instance.version, bAllowUIPrompt, bAlwaysShowUI);
      }
      catch (Exception ex)
      {
        FlexibleMessageBoxNS.FlexibleMessageBox.ShowError(ex.ToString());
        return 666;
      }
    }
    #endregion
  }
}
