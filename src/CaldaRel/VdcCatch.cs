/*
 * Central exception handler. An exception is ignored if its stack trace contains every string from
 * any one list in ExcludeExceptions. Otherwise the user is asked whether to continue, with No as
 * the default. Answering No disposes the project and exits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CaldaRel
{
  public class VdcCatch
  {
    public static Dictionary<string, List<string>> ExcludeExceptions = new Dictionary<string, List<string>>();

    public static void Catch(Exception ex)
    {
      bool excluded = false;
      // The dictionary keys are never read. A list with no strings matches every exception.
      foreach (List<string> stackParts in ExcludeExceptions.Values)
      {
        bool allFound = true;
        foreach (string part in stackParts)
        {
          if (!ex.StackTrace.Contains(part))
          {
            allFound = false;
            break;
          }
        }
        if (allFound)
          excluded = true;
      }

      if (!excluded && MessageBox.Show("An unexpected error has occurred. Continue?\r\n\r\n" + ex, "", MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2) == DialogResult.No)
      {
        VdcProject.Instance.Dispose();
        Application.Exit();
      }
    }
  }
}
