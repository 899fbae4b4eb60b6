using System.Windows.Forms;

namespace FlexibleMessageBoxNS
{
    /// <summary>
    /// Message box called like MessageBox.Show, but resizable, with the text in a scrolling box so
    /// long texts (lists of missing files and the like) stay readable.
    /// </summary>
    public static class FlexibleMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(null, text, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(owner, text, caption, buttons, icon, MessageBoxDefaultButton.Button1, null);
        }

        /// <summary>
        /// The key names the message: the box's form gets it as its Name.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, string key)
        {
            using (FlexibleMessageBoxForm frm = new FlexibleMessageBoxForm())
            {
                frm.Init(owner, text, caption, buttons, icon, defaultButton);
                if (key != null)
                    frm.Name = key;
                return frm.ShowDialog2();
            }
        }

        public static DialogResult ShowError(string text)
        {
            return Show(text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
