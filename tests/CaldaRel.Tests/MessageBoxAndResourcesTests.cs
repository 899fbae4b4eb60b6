/*
 * Checks that FlexibleMessageBox returns the result of the button a user presses, and that a few
 * resources reach the code that uses them. Press starts a WinForms timer and then calls show,
 * which blocks in the box's modal loop. The timer's ticks run inside that loop, so they can find
 * the open box and click one of its buttons.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CaldaRel.Topics;
using FlexibleMessageBoxNS;
using Xunit;

namespace CaldaRel.Tests
{
    public class MessageBoxAndResourcesTests
    {
        // Presses a button of the shown box from a timer, as a user would; buttonText null presses
        // the default button (what Enter does). A box that the press doesn't close ends with Abort.
        static DialogResult Press(string buttonText, Func<DialogResult> show)
        {
            // Set after the first tick that finds the box. If the box is still open on a later
            // tick, it is closed with Abort, so a press that fails to close it cannot hang the
            // test.
            bool bPressed = false;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    var frm = Application.OpenForms.OfType<FlexibleMessageBoxForm>().FirstOrDefault();
                    if (frm == null)
                        return;
                    // Buttons are matched by their visible text, mnemonic ampersand included (so
                    // "&No", not "No"). Only the direct children of panelButtons are searched.
                    var btn = buttonText == null ? frm.AcceptButton as Button
                        : frm.Controls.Find("panelButtons", false)[0].Controls.OfType<Button>().FirstOrDefault(b => b.Visible && b.Text == buttonText);
                    if (bPressed || btn == null)
                        frm.DialogResult = DialogResult.Abort;
                    else
                        btn.PerformClick();
                    bPressed = true;
                };
                timer.Start();
                // The timer stays alive until show returns, because the using block ends only
                // after the box has closed.
                return show();
            }
        }

        [Fact]
        public void ShowReturnsTheResultOfTheButtonPressed()
        {
            Assert.Equal(DialogResult.No, Press("&No", () => FlexibleMessageBox.Show("Sub project does not exist on server. Create one ?", "Query", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question)));
            Assert.Equal(DialogResult.OK, Press("OK", () => FlexibleMessageBox.ShowError("Project was not selected.")));
            // Default button 3 of Yes/No/Cancel is Cancel.
            Assert.Equal(DialogResult.Cancel, Press(null, () => FlexibleMessageBox.Show(null, string.Join("\n", Enumerable.Repeat("missing.html", 200)), "Warning - missing linked files",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button3, "MissingLinkedDocuments")));
        }

        [Fact]
        public void ShowDialog2WithRelabelledButton()
        {
            // As SaveProject does for missing textures: Retry / Cancel with the second button shown as Ignore.
            Func<DialogResult> show = () =>
            {
                using (var frm = new FlexibleMessageBoxForm())
                {
                    frm.Init(null, "List of missing texture files:\nbrick.png", "Warning - missing texture files",
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);
                    // Only the caption changes, so pressing "&Ignore" still returns Cancel, the
                    // result that button2 has for RetryCancel.
                    frm.button2.Text = "&Ignore";
                    return frm.ShowDialog2();
                }
            };
            Assert.Equal(DialogResult.Cancel, Press("&Ignore", show));
            Assert.Equal(DialogResult.Retry, Press("&Retry", show));
        }

        [Fact]
        public void ResourcesReachTheirUsers()
        {
            // VdcProject.Instance comes up with its NewProject screenshot.
            Assert.Equal(new Size(16, 16), VdcProject.Instance.Screenshot.Size);
            Assert.Equal("Imported", new VdcImportedNode().Name);
            // The display name comes from the property's component-model metadata, read through
            // TypeDescriptor.
            Assert.Equal("Last comment date", TypeDescriptor.GetProperties(typeof(Topic))["LastCommentDate"].DisplayName);
        }
    }
}
