using System;
using System.Drawing;
using System.Windows.Forms;

namespace FlexibleMessageBoxNS
{
    /// <summary>
    /// The form behind FlexibleMessageBox. Callers that change a button's text build it themselves:
    /// constructor, Init, then ShowDialog2.
    /// </summary>
    public partial class FlexibleMessageBoxForm : Form
    {
        private IWin32Window _owner;

        public FlexibleMessageBoxForm()
        {
            InitializeComponent();
        }

        public void Init(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            _owner = owner;
            this.Text = caption ?? "";
            if (owner == null)
                this.StartPosition = FormStartPosition.CenterScreen;

            // A multiline TextBox breaks lines only at CR LF.
            this.textBoxMessage.Text = (text ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");

            InitIcon(icon);
            InitButtons(buttons, defaultButton);
            InitSize();
        }

        /// <summary>
        /// Shows the box modal to the owner given to Init and returns the result of the button pressed.
        /// </summary>
        public DialogResult ShowDialog2()
        {
            return ShowDialog(_owner);
        }

        private void InitIcon(MessageBoxIcon icon)
        {
            Icon sysIcon;
            // Hand = Stop = Error, Exclamation = Warning, Asterisk = Information share values.
            switch (icon)
            {
                case MessageBoxIcon.Error: sysIcon = SystemIcons.Error; break;
                case MessageBoxIcon.Question: sysIcon = SystemIcons.Question; break;
                case MessageBoxIcon.Warning: sysIcon = SystemIcons.Warning; break;
                case MessageBoxIcon.Information: sysIcon = SystemIcons.Information; break;
                default: sysIcon = null; break;
            }

            if (sysIcon != null)
            {
                this.pictureBoxIcon.Image = sysIcon.ToBitmap();
            }
            else
            {
                // Without an icon the text takes its place, keeping the left margin.
                this.pictureBoxIcon.Visible = false;
                this.panelIcon.Width = this.pictureBoxIcon.Left;
            }
        }

        private void InitButtons(MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
        {
            // Buttons left to right as MessageBox shows them.
            DialogResult[] results;
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: results = new[] { DialogResult.OK, DialogResult.Cancel }; break;
                case MessageBoxButtons.AbortRetryIgnore: results = new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }; break;
                case MessageBoxButtons.YesNoCancel: results = new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
                case MessageBoxButtons.YesNo: results = new[] { DialogResult.Yes, DialogResult.No }; break;
                case MessageBoxButtons.RetryCancel: results = new[] { DialogResult.Retry, DialogResult.Cancel }; break;
                default: results = new[] { DialogResult.OK }; break;
            }

            Button[] allButtons = { this.button1, this.button2, this.button3 };
            for (int i = 0; i < allButtons.Length; i++)
            {
                Button btn = allButtons[i];
                // Visible reads false until the form is shown, so the count decides here.
                btn.Visible = i < results.Length;
                if (i >= results.Length)
                    continue;
                DialogResult result = results[i];
                btn.DialogResult = result;
                btn.Text = (result == DialogResult.OK || result == DialogResult.Cancel) ? result.ToString() : "&" + result;
                // Escape gives Cancel where there is one, and OK when OK is alone.
                if (result == DialogResult.Cancel || buttons == MessageBoxButtons.OK)
                    this.CancelButton = btn;
            }

            // A default button beyond the shown ones falls back to the first, as in MessageBox.
            int defaultIndex = defaultButton == MessageBoxDefaultButton.Button3 ? 2 : defaultButton == MessageBoxDefaultButton.Button2 ? 1 : 0;
            if (defaultIndex >= results.Length)
                defaultIndex = 0;
            this.AcceptButton = allButtons[defaultIndex];
            this.ActiveControl = allButtons[defaultIndex];
        }

        /// <summary>
        /// Sizes the box to its text up to a share of the screen; longer texts scroll, and the user
        /// can resize the box.
        /// </summary>
        private void InitSize()
        {
            Rectangle screen = Screen.FromPoint(Cursor.Position).WorkingArea;
            int maxTextWidth = Math.Max(200, screen.Width * 6 / 10);
            int maxTextHeight = Math.Max(60, screen.Height * 6 / 10);

            Size textSize = TextRenderer.MeasureText(this.textBoxMessage.Text, this.textBoxMessage.Font,
                new Size(maxTextWidth, 0), TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl);
            int textWidth = Math.Min(maxTextWidth, textSize.Width + SystemInformation.VerticalScrollBarWidth);
            int textHeight = Math.Min(maxTextHeight, Math.Max(this.pictureBoxIcon.Height, textSize.Height + 8));

            this.ClientSize = new Size(
                Math.Max(this.ClientSize.Width, this.panelIcon.Width + textWidth + this.Padding.Right),
                this.Padding.Top + textHeight + 12 + this.panelButtons.Height);
        }
    }
}
