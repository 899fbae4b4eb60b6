/*
 * Implements IProgressCallback by doing nothing: Begin and End are empty, and MsgBox shows no
 * window, ignoring every argument.
 */
using System.Windows.Forms;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using System.Resources;
using VdcLocalization;

namespace ProgressInfo
{
    public class ProgressCallbackIgnoreEverything : IProgressCallback
    {
        public void Begin()
        { }

        public void End()
        { }

        public DialogResult MsgBox(string text, string title, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Asterisk, MessageBoxDefaultButton defbtn = MessageBoxDefaultButton.Button1)
        {
            // Always Cancel, whatever buttons were requested, so a caller checking for OK or Yes
            // sees neither.
            return System.Windows.Forms.DialogResult.Cancel;
        }
    }
}
