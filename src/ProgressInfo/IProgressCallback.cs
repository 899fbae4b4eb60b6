/*
 * Declares a progress reporting contract with Begin and End calls and a message box whose optional
 * arguments default to OK with an Asterisk icon.
 */
using System.Windows.Forms;

namespace ProgressInfo
{
    public interface IProgressCallback
    {
        void Begin();
        void End();
        DialogResult MsgBox(string text, string title, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Asterisk, MessageBoxDefaultButton defbtn = MessageBoxDefaultButton.Button1);
    }
}
