/*
 * Shows a modal window that collects export options (area, world origin, groups, object types,
 * file format and target), runs the export through View3d, and for the remote target uploads the
 * result through a file-system object. showDialog keeps a single open instance, and Init chooses
 * the file system before the window appears: the logged-in remote one, or a local folder in test
 * mode. Options outlive each window in public static fields. The constructor loads them into the
 * controls, and a click on Export that passes its checks writes them back, with
 * SaveRestoreSettings pairing fields by name through reflection. The format combo and the filename
 * box stay in step both ways: choosing a format rewrites the extension, and choosing a file
 * selects the matching format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using FlexibleMessageBoxNS;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace CaldaRel.UI
{
    /// <summary>
    /// Interaction logic for ExportGeometryDialog.xaml
    /// </summary>
    public partial class ExportGeometryDialog : Window
    {
        /// <summary>
        /// File system used for the remote existence check, the remote save dialog and the upload;
        /// it is assigned in Init, so it is only set once Init has returned true.
        /// </summary>
        FSUtilsNS.FolderListingBase fs;

        /// <summary>
        /// Static, so the options chosen in one export are offered again the next time the dialog
        /// opens within the same process.
        /// </summary>
        public static string textGroups_Text = "";
        /// <summary>
        /// There is no field named exportSelectedTypes, so SaveRestoreSettings skips this one; the
        /// constructor and Export read and write it directly.
        /// </summary>
        public static string exportSelectedTypes2 = "";
        public static bool radioAreaAll_IsChecked_Value = true;
        public static bool checkboxIncludeTopics_IsChecked = true;
        public static string textArea_Text = null;
        public static int comboExportTo_SelectedIndex = 0;
        /// <summary>
        /// Per-target values indexed by the export-to combo: slot 0 is the remote target and slot 1
        /// a local file.
        /// </summary>
        public static string[] textExportPath_Text2 = new string[] { "", "" };
        public static string[] textFilename_Text2 = new string[] { "", "" };
        /// <summary>
        /// Working copies for the open window that the combo handler swaps with the text boxes;
        /// SaveRestoreSettings fills them from, and copies them back to, the static arrays ending
        /// in "2".
        /// </summary>
        public string[] textExportPath_Text = new string[] { "", "" };
        public string[] textFilename_Text = new string[] { "", "" };

        /// <summary>
        /// Prefix placed in front of the export folder for remote paths; it is empty for a
        /// logged-in session and set to a test folder when Init falls back to the local file
        /// system.
        /// </summary>
        private string inPath = "";

        public static ExportGeometryDialog instance = null;
        public static object parent = null; // parent window handle (can be winform or WPF window)
        /// <summary>
        /// Opens the dialog unless one is already open, in which case it only hands activation back
        /// to that window. A failed Init returns without showing anything. ShowDialog blocks until
        /// the window closes, and then instance and parent are reset so the next call creates a
        /// fresh window.
        /// </summary>
        public static void showDialog(object _parent, LoginUserControl loginControl)
        {
            parent = _parent;
            if (instance == null)
            {
                var dialog = new ExportGeometryDialog();
                if (!dialog.Init(loginControl))
                {
                    return;
                }
                instance = dialog;
                // Only a WinForms owner is attached here through its handle; a WPF parent gets no
                // owner.
                if (parent != null && parent is System.Windows.Forms.IWin32Window)
                {
                    new System.Windows.Interop.WindowInteropHelper(instance).Owner = (parent as System.Windows.Forms.IWin32Window).Handle;
                }
                instance.Closed += delegate (object _sender, EventArgs _e)
                {
                    // if setting owner like above it will cause child window to be shown always on top
                    instance.SwitchParentChildWindows(true);
                };

                instance.ShowDialog(); // instance will be nulled on close
                instance = null;
                parent = null;
            }
            else
            {
                instance.SwitchParentChildWindows(false);
            }
        }

        public void SwitchParentChildWindows(bool bParentActive)
        {
            View3d.SwitchParentChildWindows(bParentActive, parent, this);
        }

        /// <summary>
        /// When the test key combination is held or no login control is given, the login check is
        /// skipped and the local folder is used. Otherwise Init shows an error and returns false
        /// unless the login service reports a logged-in user, and then takes its remote file
        /// system.
        /// </summary>
        private bool Init(LoginUserControl loginControl)
        {
            bool bNoLogin = DevelopmentSpeedUpHelpers.IsTestKeyCoombinationPressed();
            if (loginControl == null)
            {
                bNoLogin = true;
            }
            bool bAbort = false;
            if (!bNoLogin)
            {
                if (!loginControl.LoginService.isLogged())
                {
                    bAbort = true;
                }
                if (bAbort)
                {
                    FlexibleMessageBox.ShowError("Please login to Magnet Enterprise");
                    return false;
                }
            }
            if (!bNoLogin)
            {
                fs = loginControl.LoginService.getRemoteFilesystem();
            }
            else
            {
                fs = FSUtilsNS.LocalFolder.Instance;
                inPath = "\\meSyncTest";
            }
            return true;
        }

        public ExportGeometryDialog()
        {
            InitializeComponent();

            this.Icon = WpfUIHelpers.ImageToImageSource(Properties.Resources.ME_export);
            // Must run before the per-target arrays are read below, because it fills
            // textExportPath_Text and textFilename_Text from their static copies.
            SaveRestoreSettings(true);
            InitExtensionCombo(comboSaveExtension, textFilename, checkboxIncludeTopics);

            textObjectTypes.Text = exportSelectedTypes2;
            textGroups.Text = textGroups_Text;
            textArea.Text = textArea_Text;
            radioAreaAll.IsChecked = radioAreaAll_IsChecked_Value;
            radioAreaSelect.IsChecked = !radioAreaAll_IsChecked_Value;
            checkboxIncludeTopics.IsChecked = checkboxIncludeTopics_IsChecked;

            comboExportTo.ItemsSource = new string[] { "To Magnet Enterprise", "To local file" };
            // Set before the handler is attached, so restoring the saved index does not trigger
            // the slot swap.
            comboExportTo.SelectedIndex = comboExportTo_SelectedIndex;
            comboExportTo.SelectionChanged += delegate (object _sender, SelectionChangedEventArgs _e)
            {
                int newpos = comboExportTo.SelectedIndex;
                // With exactly two entries, XOR 1 gives the other index. When switching from 0 to
                // 1, oldpos is 0, so the current text boxes are saved into slot 0 and slot 1's
                // path and filename are loaded.
                int oldpos = comboExportTo.SelectedIndex ^ 1;
                textExportPath_Text[oldpos] = textExportPath.Text;
                textFilename_Text[oldpos] = textFilename.Text;
                textExportPath.Text = textExportPath_Text[newpos];
                textFilename.Text = textFilename_Text[newpos];
            };
            textExportPath.Text = textExportPath_Text[comboExportTo_SelectedIndex];
            textFilename.Text = textFilename_Text[comboExportTo_SelectedIndex];
            // Passing true keeps the first format selected for an unknown or missing extension.
            // Any selection fires the handler from InitExtensionCombo, which rewrites the
            // filename's extension to match.
            selectCorrectFileFormat(comboSaveExtension, textFilename.Text, true, checkboxIncludeTopics);

            focusFilename();

            textExportPath.IsReadOnly = true;
        }

        /// <summary>
        /// With static2instance true it copies each public static field ending in "2" into the
        /// field of the same name without the suffix, and the other way otherwise; fields without
        /// such a partner are skipped. Arrays are copied element by element over the static array's
        /// length, so each side keeps its own array, while other values are assigned whole.
        /// </summary>
        private void SaveRestoreSettings(bool static2instance)
        {
            if (static2instance)
            {
                if (textExportPath_Text2[0] == "")
                {
                    // An empty remote folder is seeded with the current project's selected
                    // project, so the first opening points there.
                    textExportPath_Text2[0] = MagnetEnterpriseProjectInfo.CurrentProjectInfo.SelectedProject;
                }
            }

            FieldInfo[] fis = this.GetType().GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach (FieldInfo fi in fis)
            {
                if (!fi.Name.EndsWith("2"))
                {
                    continue;
                }
                string fiName = fi.Name.Substring(0, fi.Name.Length - 1);
                FieldInfo fi2 = this.GetType().GetField(fiName);
                if (fi2 == null)
                {
                    continue;
                }
                if (fi.FieldType.IsArray)
                {
                    var static_array = fi.GetValue(null) as System.Collections.IList;
                    var instance_array = fi2.GetValue(this) as System.Collections.IList;
                    for (int i = 0; i < static_array.Count; i++)
                    {
                        if (static2instance)
                        {
                            instance_array[i] = static_array[i];
                        }
                        else
                        {
                            static_array[i] = instance_array[i];
                        }
                    }
                }
                else
                {
                    if (static2instance)
                    {
                        fi2.SetValue(this, fi.GetValue(null));
                    }
                    else
                    {
                        fi.SetValue(null, fi2.GetValue(this));
                    }
                }
            }
        }

        /// <summary>
        /// Locks the height to the laid-out size and uses the initial width as a minimum, so the
        /// window can only be widened.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.MinHeight = this.ActualHeight;
            this.MaxHeight = this.ActualHeight;
            this.MinWidth = this.ActualWidth;
        }

        /// <summary>
        /// Lists allItems with those in selectedItems preselected and allows several choices. On Ok
        /// or a double-click it replaces selectedItems with the chosen strings and returns true; if
        /// the window is cancelled or closed, it returns false and leaves selectedItems unchanged.
        /// </summary>
        public static bool MultiItemSelect(object owner, string title, string[] allItems, ref List<string> selectedItems)
        {
            int butSize = 75;
            var dialog = new Window
            {
                Width = 400,
                Height = 500,
                Title = title,
            };
            if (owner is Window)
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.Owner = owner as Window;
                dialog.Icon = dialog.Owner.Icon;
            }

            var grid = new Grid();
            dialog.Content = grid;
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });

            System.Windows.Controls.ListBox lb = new ListBox()
            {
                SelectionMode = System.Windows.Controls.SelectionMode.Extended,
                Margin = new System.Windows.Thickness(10),
            };
            foreach (var o in allItems)
            {
                lb.Items.Add(new ListBoxItem()
                {
                    Content = o,
                    IsSelected = selectedItems.Contains(o),
                });
            }
            // add double click handler: as ListBoxItem.MouseDoubleClick does not work
            // http://stackoverflow.com/questions/5500116/wpf-listbox-item-doubleclick-event-does-not-fire-intermittenly
            // http://stackoverflow.com/questions/1717371/how-to-add-double-click-event-to-a-wpf-listboxitem
            lb.MouseDoubleClick += delegate (object _sender, System.Windows.Input.MouseButtonEventArgs _e)
            {
                // search for ListBoxItem under currently clicked item
                System.Windows.DependencyObject dep = (System.Windows.DependencyObject)lb.InputHitTest(_e.GetPosition(lb));
                // The hit element is usually a part drawn inside an item, so the walk climbs the
                // visual tree until it meets a ListBoxItem or the list box itself.
                while (dep != lb && dep != null)
                {
                    ListBoxItem item = dep as ListBoxItem;
                    if (item != null)
                    {
                        item.IsSelected = true;
                        dialog.DialogResult = true;
                    }
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }
            };
            Grid.SetRow(lb, 0);
            grid.Children.Add(lb);

            // Ok sits left of Cancel: its right margin of 10 + 75 + 10 = 95 leaves room for the
            // 75-wide Cancel button and both gaps.
            Button but = new Button()
            {
                Content = "Ok",
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new System.Windows.Thickness(0, 0, 10 + butSize + 10, 10),
                Width = butSize,
                IsDefault = true,
            };
            but.Click += delegate (object _sender, RoutedEventArgs _e)
            {
                dialog.DialogResult = true;
            };
            Grid.SetRow(but, 1);
            grid.Children.Add(but);
            but.Focus();

            but = new Button()
            {
                Content = "Cancel",
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new System.Windows.Thickness(0, 0, 10, 10),
                Width = butSize,
                IsCancel = true,
            };
            Grid.SetRow(but, 1);
            grid.Children.Add(but);

            // Only an explicit true counts; closing the window yields false or null and is treated
            // as a cancel.
            if (true != dialog.ShowDialog())
            {
                return false;
            }

            // read selection
            selectedItems = lb.SelectedItems.Cast<ListBoxItem>().Where(x => x.IsSelected).Select(y => y.Content).Cast<string>().ToList();
            return true;
        }

        private void buttonGroupSelect_Click(object sender, RoutedEventArgs e)
        {
            // Splitting an empty text gives one empty string, which preselects nothing unless a
            // group has an empty name.
            var sel = textGroups.Text.Split(',').ToList();
            if (MultiItemSelect(
                this,
                "Select groups...",
                VdcProject.Instance.GetGroupNames(false).ToArray(),
                ref sel))
            {
                textGroups.Text = String.Join(",", sel);
            }
        }

        private void buttonGroupVisible_Click(object sender, RoutedEventArgs e)
        {
            textGroups.Text = String.Join(",", VdcProject.Instance.GetGroupNames(true));
        }

        /// <summary>
        /// Callback for View3d.SelectArea. A null leaves the fields unchanged, and in either case
        /// the dialog is brought back to the front.
        /// </summary>
        public void AreaSelected(string selPoints)
        {
            if (selPoints != null)
            {
                textArea.Text = selPoints;
                radioAreaAll.IsChecked = false;
                radioAreaSelect.IsChecked = true;
            }
            SwitchParentChildWindows(false);
        }

        /// <summary>
        /// The parent is made active before the selection starts so the user can work in the 3D
        /// view; AreaSelected reverses this.
        /// </summary>
        private void buttonAreaSelect_Click(object sender, RoutedEventArgs e)
        {
            // switch child/parent window order
            SwitchParentChildWindows(true);

            View3d.SelectArea(AreaSelected);
        }

        /// <summary>
        /// Builds description|pattern pairs for five formats. With bWindowsAPI the pattern is
        /// "*.tp3" as the Windows save dialog expects; without it, it is the bare "tp3", which the
        /// combo stores as Tag and the remote dialog receives.
        /// </summary>
        static string getFilterString(bool bWindowsAPI)
        {
            string filter = "";

            filter += "Selvatro project (*.tp3)|";
            if (bWindowsAPI)
            {
                filter += "*.";
            }
            filter += "tp3|";

            filter += "Vm file (*.vm)|";
            if (bWindowsAPI)
            {
                filter += "*.";
            }
            filter += "vm|";
            
            filter += "Collada (*.dae)|";
            if (bWindowsAPI)
            {
                filter += "*.";
            }
            filter += "dae|";

            filter += "Land xml (*.xml)|";
            if (bWindowsAPI)
            {
                filter += "*.";
            }
            filter += "xml|";

            filter += "Fbx (*.fbx)|";
            if (bWindowsAPI)
            {
                filter += "*.";
            }
            filter += "fbx|";

            // Drops the trailing '|' so that splitting gives exactly ten parts, that is five
            // description/extension pairs.
            filter = filter.Substring(0, filter.Length - 1);
            
            return filter;
        }

        public static void InitExtensionCombo(System.Windows.Controls.ComboBox cb, System.Windows.Controls.TextBox tb2change, 
            System.Windows.Controls.CheckBox checkboxIncludeTopics = null)
        {
            string[] filters = getFilterString(false).Split('|');
            for (int i = 0; i < filters.Length; i += 2)
            {
                cb.Items.Add(new System.Windows.Controls.ComboBoxItem() { Content = filters[i], Tag = filters[i + 1] });
            }
            cb.SelectionChanged += delegate (object _sender, SelectionChangedEventArgs _e)
            {
                tb2change.Text = extensionUpdate(cb, tb2change.Text, checkboxIncludeTopics);
            };
        }

        /// <summary>
        /// Replaces the path's extension with the selected item's Tag, or adds one if there is
        /// none: "out\\site.vm" with "dae" becomes "out\\site.dae", and "site" becomes "site.dae".
        /// An empty path stays empty. The include-topics box is shown only for "dae".
        /// </summary>
        static string extensionUpdate(System.Windows.Controls.ComboBox cb, string path, 
            System.Windows.Controls.CheckBox checkboxIncludeTopics = null)
        {
            var newExt = (string)((System.Windows.Controls.ComboBoxItem)(cb.SelectedItem)).Tag;
            if (checkboxIncludeTopics != null)
            {
                checkboxIncludeTopics.Visibility = newExt == "dae" ? Visibility.Visible : Visibility.Hidden;
            }
            if (path == "")
            {
                return "";
            }
            string p0 = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
            string p1 = "." + newExt;
            return p0 + p1; // to avoid test terminal warning about mixing + and +=
        }

        /// <summary>
        /// Selects the combo item whose Tag equals the filename's extension, compared in lower case
        /// without the dot, so "Site.DAE" selects "dae". If nothing matches, the selection stays
        /// unless bSelectDefault asks for the first item.
        /// </summary>
        public static void selectCorrectFileFormat(System.Windows.Controls.ComboBox comboSaveExtension, string filename, bool bSelectDefault, 
            System.Windows.Controls.CheckBox checkboxIncludeTopics = null)
        {
            string ext = Path.GetExtension(filename).ToLower();
            if (ext.Length > 0)
            {
                ext = ext.Substring(1);
            }

            if (checkboxIncludeTopics != null)
            {
                checkboxIncludeTopics.Visibility = ext == "dae" ? Visibility.Visible : Visibility.Hidden;
            }

            var item = comboSaveExtension.Items.Cast<System.Windows.Controls.ComboBoxItem>().Where(x => (string)x.Tag == ext).FirstOrDefault();
            if (item != null)
            {
                comboSaveExtension.SelectedItem = item;
            }
            else
            {
                if (bSelectDefault)
                {
                    comboSaveExtension.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Cancelling either dialog leaves both boxes unchanged, but the format is re-synced and
        /// the filename focused in every case.
        /// </summary>
        private void buttonPathSelect_Click(object sender, RoutedEventArgs e)
        {
            string path = textExportPath.Text + "\\" + textFilename.Text;
            bool bToMagnetEnterprise = comboExportTo.SelectedIndex == 0;
            var filterString = getFilterString(!bToMagnetEnterprise);
            if (bToMagnetEnterprise)
            {
                // Browses fs under inPath with bare-extension filters; the chosen path comes back
                // through the ref parameter.
                if (MagnetFileDialog.GetSaveFileName(
                    this,
                    filterString,
                    fs,
                    inPath,
                    ref path))
                {
                    textExportPath.Text = Path.GetDirectoryName(path);
                    textFilename.Text = Path.GetFileName(path);
                }
            }
            else
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Title = "Save file as...";
                dlg.Filter = filterString;
                dlg.DefaultExt = "*.vm";
                dlg.InitialDirectory = textExportPath.Text;
                dlg.FileName = textFilename.Text;
                if (dlg.ShowDialog(this).Value)
                {
                    textExportPath.Text = Path.GetDirectoryName(dlg.FileName);
                    textFilename.Text = Path.GetFileName(dlg.FileName);
                }
            }
            selectCorrectFileFormat(comboSaveExtension, textFilename.Text, false, checkboxIncludeTopics);
            focusFilename();
        }

        /// <summary>
        /// Puts the caret just before the extension, so for "model.vm" it lands at 5 and typing
        /// edits the name.
        /// </summary>
        private void focusFilename()
        {
            textFilename.ScrollToEnd();
            textFilename.CaretIndex = Path.GetFileNameWithoutExtension(textFilename.Text).Length;
            textFilename.Focus();
        }

        /// <summary>
        /// Checks the target, asks before overwriting, stores the options, exports through View3d
        /// and uploads for the remote target. The dialog closes only when every step succeeds.
        /// </summary>
        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            bool bKeyTestCombinationPressed = DevelopmentSpeedUpHelpers.IsTestKeyCoombinationPressed();
            if (textFilename.Text.Length == 0 ||
                textExportPath.Text.Length == 0)
            {
                FlexibleMessageBox.ShowError("Please select export path and filename");
                buttonPathSelect.Focus();
                return;
            }
            // add extension when not existing
            string filename = textFilename.Text;
            // Makes the extension match the selected format before the name is checked, written
            // and stored.
            filename = extensionUpdate(comboSaveExtension, filename, checkboxIncludeTopics);
            string tmpUploadPath_remoteFolder = Path.Combine(inPath, textExportPath.Text);
            string tmpUploadPath_remote = Path.Combine(inPath, textExportPath.Text, filename);
            // A local export checks the local target; a remote one asks fs.
            if (comboExportTo.SelectedIndex != 0 ? File.Exists(Path.Combine(textExportPath.Text, filename)) : fs.FileExists(tmpUploadPath_remote))
            {
                // Any answer other than Yes, including No and Cancel, abandons the export.
                if (FlexibleMessageBox.Show(WpfUIHelpers.GetHandle(this), "Destination has already file named '" + tmpUploadPath_remote + ". Overwrite ?", "Query",
                    System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Exclamation) != System.Windows.Forms.DialogResult.Yes)
                {
                    return;
                }
            }

            // Options are stored before the export runs, so they are kept even if it fails.
            radioAreaAll_IsChecked_Value = radioAreaAll.IsChecked.Value;
            checkboxIncludeTopics_IsChecked = checkboxIncludeTopics.IsChecked.Value;
            textArea_Text = textArea.Text;
            exportSelectedTypes2 = textObjectTypes.Text;
            comboExportTo_SelectedIndex = comboExportTo.SelectedIndex;
            textGroups_Text = textGroups.Text;
            int exportToIndex = comboExportTo.SelectedIndex;
            textExportPath_Text[exportToIndex] = textExportPath.Text;
            textFilename_Text[exportToIndex] = filename;
            SaveRestoreSettings(false);

            bool bToLocalFile = comboExportTo.SelectedIndex != 0;
            string tmpUploadPath;
            if (bToLocalFile)
            {
                tmpUploadPath = Path.Combine(textExportPath.Text, filename);
            }
            else
            {
                // A remote export is first written to a local temporary path and uploaded below.
                tmpUploadPath = VdcProject.Instance.GetTemporaryPath(filename);
            }
            string resultMessage = "";

            // let's send single commands instead of whole line
            var args = new List<string>();
            // Arguments are passed as separate switch and value items; /area is added only when a
            // selected area is chosen.
            if (!radioAreaAll.IsChecked.Value)
            {
                args.Add("/area");
                args.Add(textArea.Text);
            }
            args.Add("/origin");
            args.Add(textWorldOrigin.Text);
            args.Add("/filtergroups");
            args.Add(textGroups.Text);
            args.Add("/types");
            args.Add(textObjectTypes.Text);
            if (checkboxIncludeTopics.IsChecked.Value)
            {
                args.Add("/viewpoints");
            }
            else
            {
                args.Add("/noviewpoints");
            }

            bool bResult = View3d.exportFile(tmpUploadPath, args, ref resultMessage);

            if (!bResult)
            {
                FlexibleMessageBox.ShowError(resultMessage);
            }
            if (bResult && !bToLocalFile)
            {
                // upload file to server
                var uploadFileList = new List<string>
                {
                    tmpUploadPath,
                };
                // The upload result replaces bResult, so a failed upload keeps the dialog open.
                bResult = FSUtilsNS.FSUtils.asyncCopyFiles(
                    WpfUIHelpers.GetHandle(this), "Uploading file " + filename + "...", "Uploading file", 
                    FSUtilsNS.LocalFolder.Instance, fs, "*", uploadFileList, tmpUploadPath_remoteFolder, true, null);
            }

            // Only a remote export's temporary copy is deleted, because a local export's file is
            // the output itself. Holding the test key combination keeps the copy, and developers
            // also keep it after a failure.
            bool bRemoveTmpUploadFile = !bKeyTestCombinationPressed &&
                !bToLocalFile;
            if (!bResult && DevelopmentSpeedUpHelpers.IsDeveloper())
            {
                bRemoveTmpUploadFile = false;
            }
            if (bRemoveTmpUploadFile)
            {
                try
                {
                    File.Delete(tmpUploadPath);
                }
                catch
                {
                    // NOP
                }
            }

            if (bResult)
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// Works like the group picker, but offers the object types the 3D configuration reports as
        /// supported.
        /// </summary>
        private void buttonObjectTypesSelect_Click(object sender, RoutedEventArgs e)
        {
            var sel = textObjectTypes.Text.Split(',').ToList();
            if (MultiItemSelect(
                this,
                "Select object types...",
                Configuration3dView.getSupportedObjectTypes().ToArray(),
                ref sel))
            {
                textObjectTypes.Text = String.Join(",", sel);
            }
        }

        /// <summary>
        /// Callback for View3d.PickPoint; a null keeps the old origin, and the dialog is brought
        /// back to the front either way.
        /// </summary>
        private void PointPicked(string point)
        {
            if (point != null)
            {
                textWorldOrigin.Text = point;
            }
            SwitchParentChildWindows(false);
        }

        private void buttonWorldOriginSelect_Click(object sender, RoutedEventArgs e)
        {
            View3d.PickPoint(PointPicked);

            // switch child/parent window order
            SwitchParentChildWindows(true);
        }

        private void buttonWorldOriginCenter_Click(object sender, RoutedEventArgs e)
        {
            textWorldOrigin.Text = View3d.getWorldOriginAsText();
        }
    }
}
