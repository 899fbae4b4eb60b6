/*
 * Reports design mode by checking whether the current process is named devenv, ignoring case, and
 * disposes the Process object before returning.
 */
using System.Diagnostics;

namespace CaldaRel
{
  public static class DesignModeHelper
  {
    public static bool IsInDesignMode
    {
      get
      {
        Process process = Process.GetCurrentProcess();
        bool retval = false;
        if (process.ProcessName.ToLower() == "devenv")
          retval = true; // Can only happen if in design mode
        process.Dispose();

        return retval;
      }
    }

  }
}
