/*
 * Finds and loads a branding image from the Application folder next to the executable. It tries
 * names with manufacturer and application prefixes before falling back to the bare name, and
 * returns null if no file exists or loading fails.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VdcRandelin;
using CaldaRel;

namespace CaldaRel
{
  public class VdcApplicationInfo
  {
    public static LicenseManagerBaseClass.kMainApplication MainApplication;

    public static Bitmap GetApplicationImage(string what2get)
    {
      Bitmap applicationImage = null;

      string dir = Path.GetDirectoryName(Application.ExecutablePath) + @"\Application\";
      // Spaces become underscores only in the application name, not in the manufacturer name.
      string targetAppName = VdcLicense.ApplicationName.Replace(' ', '_') + "_";
      string targetManufactuerName = VdcLicense.ApplicationManufacturer + "_";


      // The search order is manufacturer_app_name, then app_name, then name, each trying .png
      // before .jpg. Example: with manufacturer "Maker", application "Road View" and what2get
      // "Splash", the first candidate is Maker_Road_View_Splash.png.
      string fn = dir + targetManufactuerName + targetAppName + what2get + ".png";
     
      if (File.Exists(fn) == false)
      {
        fn = dir + targetManufactuerName + targetAppName + what2get + ".jpg";
        if (File.Exists(fn) == false)
        {
          fn = dir + targetAppName + what2get + ".png";
          if (File.Exists(fn) == false)
          {
            fn = dir + targetAppName + what2get + ".jpg";
            if (File.Exists(fn) == false)
            {
              fn = dir + what2get + ".png";
              if (File.Exists(fn) == false)
              {
                fn = dir + what2get + ".jpg";
                if (File.Exists(fn) == false)
                {
                  fn = null;
                }
              }
            }
          }
        }
      }

      if (fn == null)
      {
        return null;
      }

      try
      {
        applicationImage = new Bitmap(fn);
      }
      catch (Exception ) // fails if the image file cannot be loaded
      {
       return null;
      }
     
      return applicationImage;
    }
  }
}
