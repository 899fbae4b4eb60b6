/*
 * Builds a save dialog entirely in code. folder holds the current folder relative to rootPrefix,
 * and FillList relists rootPrefix + folder through fs whenever the folder or the file type
 * changes. The list holds plain strings: ".." for going up, a trailing backslash for a folder,
 * anything else a file. Double-clicking a folder entry moves folder; double-clicking a file or
 * pressing Save closes with DialogResult true, and GetSaveFileName then joins folder and the name
 * into the returned path.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CaldaRel.UI
{
    /// <summary>
    /// Save-as window over a FolderListingBase: lists the folders and the files of the chosen type
    /// below rootPrefix and returns the chosen path relative to rootPrefix. The filter is the
    /// "name|extension|name|extension" list of ExportGeometryDialog (bare extensions).
    /// </summary>
    public class MagnetFileDialog : Window
    {
        FSUtilsNS.FolderListingBase fs;
        string rootPrefix;
        /// <summary>
        /// Relative to rootPrefix with no leading or trailing backslash; "" is rootPrefix itself.
        /// </summary>
        string folder = "";
        ListBox listItems = new ListBox();
        ComboBox comboType = new ComboBox();
        TextBox textFilename = new TextBox();
        TextBlock textFolder = new TextBlock();

        /// <summary>
        /// On cancel returns false and leaves path as it was. On success, folder "a\b" and name
        /// "x.dat" give "a\b\x.dat", still relative to rootPrefix.
        /// </summary>
        public static bool GetSaveFileName(Window owner, string filter, FSUtilsNS.FolderListingBase fs, string rootPrefix, ref string path)
        {
            MagnetFileDialog dlg = new MagnetFileDialog(filter, fs, rootPrefix, path);
            dlg.Owner = owner;
            if (dlg.ShowDialog() != true)
                return false;
            path = Path.Combine(dlg.folder, dlg.textFilename.Text);
            return true;
        }

        MagnetFileDialog(string filter, FSUtilsNS.FolderListingBase _fs, string _rootPrefix, string path)
        {
            fs = _fs;
            rootPrefix = _rootPrefix;
            // GetDirectoryName gives null for a root path, hence the fallback; Trim strips
            // backslashes at both ends to keep folder's form.
            folder = (Path.GetDirectoryName(path) ?? "").Trim('\\');
            textFilename.Text = Path.GetFileName(path);
            Title = "Save file as...";
            Width = 500;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            string[] filters = filter.Split('|');
            // Takes name/extension pairs; an odd last entry is skipped. "Data|dat|Text|txt" gives
            // two items tagged "dat" and "txt".
            for (int i = 0; i + 1 < filters.Length; i += 2)
            {
                comboType.Items.Add(new ComboBoxItem() { Content = filters[i], Tag = filters[i + 1] });
            }
            string ext = Path.GetExtension(path).TrimStart('.');
            // Picks the type whose Tag equals the path's extension with the dot removed, compared
            // case-sensitively; otherwise the first type, or none when the filter is empty.
            comboType.SelectedItem = comboType.Items.Cast<ComboBoxItem>().FirstOrDefault(x => (string)x.Tag == ext) ?? comboType.Items.Cast<ComboBoxItem>().FirstOrDefault();
            comboType.SelectionChanged += (s, e) => FillList();

            listItems.MouseDoubleClick += (s, e) =>
            {
                string item = listItems.SelectedItem as string;
                if (item == null)
                    return;
                // Because folder has no leading backslash, going up from "a\b" gives "a" and from
                // "a" gives "".
                if (item == "..")
                    folder = Path.GetDirectoryName(folder) ?? "";
                else if (item.EndsWith("\\"))
                    folder = Path.Combine(folder, item.TrimEnd('\\'));
                else
                {
                    // A file picked this way is taken as listed; no extension is added as Save
                    // does.
                    textFilename.Text = item;
                    DialogResult = true;
                    return;
                }
                FillList();
            };
            listItems.SelectionChanged += (s, e) =>
            {
                string item = listItems.SelectedItem as string;
                // Only file entries fill the name box; clicking a folder or ".." leaves the typed
                // name.
                if (item != null && item != ".." && !item.EndsWith("\\"))
                    textFilename.Text = item;
            };

            Button buttonOK = new Button() { Content = "Save", Width = 80, IsDefault = true, Margin = new Thickness(4) };
            buttonOK.Click += (s, e) =>
            {
                // A blank name keeps the window open.
                if (textFilename.Text.Trim() == "")
                    return;
                ComboBoxItem type = comboType.SelectedItem as ComboBoxItem;
                // The type's extension is added only when the name has none: "part" with type
                // "dat" becomes "part.dat", while "part.txt" stays as typed.
                if (type != null && Path.GetExtension(textFilename.Text) == "")
                    textFilename.Text += "." + type.Tag;
                DialogResult = true;
            };
            Button buttonCancel = new Button() { Content = "Cancel", Width = 80, IsCancel = true, Margin = new Thickness(4) };

            DockPanel panel = new DockPanel() { Margin = new Thickness(6) };
            StackPanel buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(buttonOK);
            buttons.Children.Add(buttonCancel);
            // DockPanel docks children in the order added, so the buttons sit lowest with the type
            // box and then the name box above them, and the last child, the list, fills the rest.
            DockPanel.SetDock(textFolder, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Bottom);
            DockPanel.SetDock(comboType, Dock.Bottom);
            DockPanel.SetDock(textFilename, Dock.Bottom);
            panel.Children.Add(textFolder);
            panel.Children.Add(buttons);
            panel.Children.Add(comboType);
            panel.Children.Add(textFilename);
            panel.Children.Add(listItems);
            Content = panel;
            FillList();
        }

        /// <summary>
        /// Shows the folder with a leading backslash. ".." appears only below the top folder, so a
        /// missing folder lists just that entry or nothing. Folders come first, then files matching
        /// "*." plus the type's Tag, or every file with no type; the empty prefix keeps names bare.
        /// </summary>
        void FillList()
        {
            string listed = Path.Combine(rootPrefix, folder);
            textFolder.Text = "\\" + folder;
            listItems.Items.Clear();
            if (folder != "")
                listItems.Items.Add("..");
            if (!fs.FolderExists(listed))
                return;
            foreach (string name in fs.GetFolderList(listed, "*", SearchOption.TopDirectoryOnly, ""))
                listItems.Items.Add(name + "\\");
            ComboBoxItem type = comboType.SelectedItem as ComboBoxItem;
            foreach (string name in fs.GetFileList(listed, type != null ? "*." + type.Tag : "*", SearchOption.TopDirectoryOnly, ""))
                listItems.Items.Add(name);
        }
    }
}
