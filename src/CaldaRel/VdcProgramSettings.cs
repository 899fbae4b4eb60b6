/*
 * Holds the shared culture string that SettingsNameLocal reads to choose a display name.
 */
namespace CaldaRel
{
  public class VdcProgramSettings
  {
    public VdcProgramSettings()
    { }

    public static string Culture = "";
  }
}
