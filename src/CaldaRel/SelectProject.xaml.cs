/*
 * WPF dialog in which the user picks a main project (a company for meSync) and a sub-project from
 * folders on a remote filesystem, then writes the choice into a caller-supplied config object by
 * member name. The caller constructs it, calls Init to load the top-level folders, then shows it.
 * Selecting a main project refills the sub-project list. Names typed in the add panels stay local
 * in mainList and newProjectList until OK, when SubmitProjectInfo creates the folder and stores
 * the names and server Ids. setVisualState switches between the loading, startup, new-main-project
 * and new-sub-project panels.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using FlexibleMessageBoxNS;

namespace CaldaRel
{
    /// <summary>
    /// Interaction logic for SelectProject.xaml
    /// </summary>
    public partial class SelectProject : Window
    {
        /// <summary>
        /// Remote filesystem handed out by loginService in Init; every later folder listing,
        /// existence check, creation and attribute read goes through it, so the handlers expect
        /// Init to have run first.
        /// </summary>
        FSUtilsNS.FolderListingBase profileListingFs = null;
        public IRemoteConnection loginService;
        public object projectConf;

        /// <summary>
        /// Top-level folder names from the server, plus at most one name the user typed, kept at
        /// the end. Null until Init loads it, and Init treats a non-null list as already
        /// initialized.
        /// </summary>
        public List<string> mainList;
        /// <summary>
        /// True once a typed main project name sits at the end of mainList; a later typed name then
        /// overwrites that last entry instead of appending, so mainList never holds more than one
        /// typed name.
        /// </summary>
        bool mainProjectAdded = false;
        /// <summary>
        /// Sub-project names for the selected main project: the server listing, plus any pending
        /// name from newProjectList. It is rebuilt on each main-project selection and edited in
        /// place by UI_AddSubProject_OK.
        /// </summary>
        public List<string> projectList = null;
        /// <summary>
        /// Per main project, the one sub-project name the user typed that was not already listed.
        /// It is re-added whenever that main project is selected again, because the server listing
        /// does not contain it until OK creates the folder.
        /// </summary>
        Dictionary<string, string> newProjectList = new Dictionary<string, string>();
        /// <summary>
        /// Set when cbMainProject_SelectionChanged restores the configured sub-project; Init then
        /// leaves its loop without offering to create anything.
        /// </summary>
        bool bExistingProjectSelected = false;
        string pluginName = "Collaboration";

        /// <summary>
        /// Panel layouts applied by setVisualState.
        /// </summary>
        enum kVisualState
        {
            kLoading = 0,
            kStartup,
            kNewProject,
            kNewMainProject
        }
        kVisualState _visualState = kVisualState.kStartup;
        /// <summary>
        /// InitializeComponent must run before the meSync label changes, because the named controls
        /// exist only after it.
        /// </summary>
        public SelectProject(
            string _pluginName,
            IRemoteConnection _loginService,
            object _projectConf)
        {
            pluginName = _pluginName;
            loginService = _loginService;
            projectConf = _projectConf;
            InitializeComponent();
            if (pluginName == "meSync")
            {
                labelSelectedProject.Text = "Selected Magnet Enterprise project";
                label1.Content = "Company name";
            }
        }

        /// <summary>
        /// Looks up the config member that holds the name. For the main project it tries
        /// "mainProjectName" first and falls back to "vendorName", so both config shapes are served
        /// by the same read and write code.
        /// </summary>
        MemberInfo GetProjectField(bool bForMainProject)
        {
            if (bForMainProject)
            {
                MemberInfo field = projectConf.GetType().GetFieldOrProperty("mainProjectName", BindingFlags.Public | BindingFlags.Instance);
                if (field == null)
                {
                    field = projectConf.GetType().GetFieldOrProperty("vendorName", BindingFlags.Public | BindingFlags.Instance);
                }
                return field;
            }
            else
            {
                return projectConf.GetType().GetFieldOrProperty("projectName", BindingFlags.Public | BindingFlags.Instance);
            }
        }
        /// <summary>
        /// Yes/No/Cancel prompt; Init creates the folder only on Yes, and both No and Cancel leave
        /// its loop.
        /// </summary>
        System.Windows.Forms.DialogResult AutoCreatePrompt(string projectPath)
        {
            return FlexibleMessageBox.Show("Sub project " + projectPath + " does not exist on server. Create one ?" +
                    "\r\n\r\n" +
                    "(Connection url: " + loginService.connectUrl + ")",
                    "Query",
                    System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
        }
        /// <summary>
        /// Returns false only after showing an error, true otherwise. Each loop pass lists the
        /// top-level folders, selects the configured main project (or the only folder, if there is
        /// exactly one) and may offer to create main\project. Example: the config names main "A"
        /// and sub-project "B", but "A" is not on the server. No existing selection is restored, so
        /// the user is asked to create A\B. After creation the loop lists again, finds
        /// autoRecreateFolder set, and stops.
        /// </summary>
        public bool Init(ref bool bProjectRecreated)
        {
            bool autoRecreateFolder = false;
            bProjectRecreated = false;

            if (mainList != null)
            {
                return true; // Already initialized ?
            }
            setVisualState(kVisualState.kLoading);

            try
            {
                profileListingFs = loginService.getRemoteFilesystem();

                // Select project from config
                while (true)
                {
                    // Rebinding ItemsSource to a fresh list each pass makes the combo show folders
                    // created on the previous pass.
                    mainList = profileListingFs.GetFolderList("", "*", SearchOption.TopDirectoryOnly, "").ToList();
                    if (mainList.Count == 0 && pluginName == "meSync")
                    {
                        FlexibleMessageBox.ShowError("Currently your account is not connected with Magnet Cloud Storage.\nPlease purchase or update subscription.");
                        return false;
                    }
                    cbMainProject.ItemsSource = mainList;
                    string mainName = GetProjectFromConfig(true);
                    string selectedMainProject = mainName;
                    string projectName = GetProjectFromConfig(false);
                    // With a single top-level folder that folder is chosen even when the config
                    // names another, and the prompt then offers to create the configured
                    // sub-project under it.
                    if (mainList.Count == 1)
                    {
                        selectedMainProject = mainList[0];
                    }
                    // Setting SelectedItem to a listed value different from the current one raises
                    // cbMainProject_SelectionChanged. That handler fills cbProject and may set
                    // bExistingProjectSelected, which the test below reads.
                    cbMainProject.SelectedItem = selectedMainProject;
                    string projectPath = selectedMainProject + "\\" + projectName;
                    // The loop stops when a name is missing, when the configured project was
                    // restored, after one creation attempt, or for meSync when the configured
                    // company is not on the server.
                    if (string.IsNullOrEmpty(selectedMainProject) ||
                        string.IsNullOrEmpty(projectName) ||
                        bExistingProjectSelected ||
                        autoRecreateFolder ||
                        (pluginName == "meSync" && (!mainList.Contains(mainName))))
                    {
                        break;
                    }
                    // Set before prompting, so creation is offered at most once whatever the
                    // answer.
                    autoRecreateFolder = true;

                    if (AutoCreatePrompt(projectPath) != System.Windows.Forms.DialogResult.Yes)
                    {
                        break;
                    }
                    try
                    {
                        profileListingFs.CreateFolder(projectPath);
                        // Reported through the ref parameter so the caller knows the sub-project
                        // folder was created on the server.
                        bProjectRecreated = true;
                    }
                    catch (Exception ex)
                    {
                        FlexibleMessageBox.ShowError(ex.Message);
                        break;
                    }
                }

                // Reached only when the loop ends normally; the early returns above leave the
                // loading panel showing.
                setVisualState(kVisualState.kStartup);
            }
            catch (Exception ex)
            {
                FlexibleMessageBox.ShowError(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Yields null when nothing is selected or the item is not a string; the validators treat
        /// null as invalid.
        /// </summary>
        string GetSelectedProject(bool bMainProject)
        {
            if (bMainProject)
            {
                return (cbMainProject.SelectedItem as string);
            }
            else
            {
                return (cbProject.SelectedItem as string);
            }
        }
        /// <summary>
        /// Invalid selections, including the null ones UI_RemoveLink leaves, turn the submit into
        /// an unlink: both names become "", both Ids become "0", no folder is created, and the
        /// dialog closes with false. Otherwise it creates main\project, stores the connection URL
        /// if the config has that member, stores both names, and stores the Ids read from the
        /// server as strings. On an exception the error is shown and the dialog stays open.
        /// </summary>
        void SubmitProjectInfo()
        {
            string mainName = GetSelectedProject(true);
            string projectName = GetSelectedProject(false);
            bool cleanConf = false;

            if (!IsProjectInfoValid())
            {
                mainName = "";
                projectName = "";
                cleanConf = true;
            }
            try
            {
                using (new VdcUi.ChangeMouseCursor())
                {
                    string projectPath = (mainName + "\\" + projectName);
                    if (!cleanConf)
                    {
                        // The folder must exist before the Id attributes of main and main\project
                        // are read below.
                        profileListingFs.CreateFolder(projectPath);
                    }
                    Type classType = projectConf.GetType();
                    MemberInfo field = classType.GetFieldOrProperty("collaborationUrl", BindingFlags.Public | BindingFlags.Instance);
                    if (field != null)
                    {
                        field.SetValue(projectConf, loginService.connectUrl);
                    }
                    // Both name members are written unconditionally, while the URL and Id members
                    // are optional and skipped when the config type lacks them.
                    field = GetProjectField(true);
                    field.SetValue(projectConf, mainName);
                    field = GetProjectField(false);
                    field.SetValue(projectConf, projectName);
                    field = classType.GetFieldOrProperty("mainProjectId", BindingFlags.Public | BindingFlags.Instance);
                    if (field != null)
                    {
                        field.SetValue(projectConf,
                            (cleanConf
                            ? 0
                            : profileListingFs.GetAttributes(mainName, "Id")["Id"]
                            ).ToString());
                    }
                    field = classType.GetFieldOrProperty("projectId", BindingFlags.Public | BindingFlags.Instance);
                    if (field != null)
                    {
                        field.SetValue(projectConf,
                            (cleanConf
                            ? 0
                            : profileListingFs.GetAttributes(projectPath, "Id")["Id"]
                            ).ToString());
                    }
                    // Setting DialogResult ends ShowDialog with true only when a project was
                    // actually linked.
                    this.DialogResult = !cleanConf;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                FlexibleMessageBox.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// Checks that a sub-project is chosen, then validates the main and sub-project names
        /// separately so the error message names the right field; a missing main project is
        /// reported as invalid characters, because an empty name counts as invalid.
        /// </summary>
        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            string projectName = GetSelectedProject(false);
            if (string.IsNullOrEmpty(projectName))
            {
                FlexibleMessageBox.ShowError("Project was not selected.");
                return;
            }
            string mainName = GetSelectedProject(true);
            if (HasInvalidCharacters(mainName, true))
            {
                return;
            }
            if (HasInvalidCharacters(projectName, false))
            {
                return;
            }
            SubmitProjectInfo();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Reads the name currently stored in the config; a non-string value comes back as null.
        /// </summary>
        string GetProjectFromConfig(bool bForMainProject)
        {
            MemberInfo field = GetProjectField(bForMainProject);
            return field.GetValue(projectConf) as string;
        }



        /// <summary>
        /// Two cases. A main project not on the server, one the user typed, gets a list holding
        /// only its pending sub-project, if there is one. A server folder gets its listing plus any
        /// pending name. Re-selecting the configured main project restores the configured
        /// sub-project; otherwise the pending name is selected.
        /// </summary>
        private void cbMainProject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string newMainProject = (cbMainProject.SelectedItem as string);
            if (string.IsNullOrEmpty(newMainProject))
            {
                return;
            }
            btAddProject.Visibility = Visibility.Visible;
            if (!profileListingFs.FolderExists(newMainProject))
            {
                // The same list instance is reused and cleared, so any earlier contents are
                // dropped.
                if (projectList == null) projectList = new List<string>();
                projectList.Clear();
                if (newProjectList.ContainsKey(newMainProject))
                    projectList.Add(newProjectList[newMainProject]);
                cbProject.ItemsSource = projectList;
                if (newProjectList.ContainsKey(newMainProject))
                    cbProject.SelectedItem = newProjectList[newMainProject];
                return;
            }

            // List<T> raises no change notifications, so ItemsSource is cleared and set again to
            // make the combo re-read the list; the same pattern appears wherever a list is edited
            // below.
            cbProject.ItemsSource = null;
            projectList = profileListingFs.GetFolderList(newMainProject, "*", SearchOption.TopDirectoryOnly, "").ToList();
            if (newProjectList.ContainsKey(newMainProject))
                projectList.Add(newProjectList[newMainProject]);
            cbProject.ItemsSource = projectList;
            // A pending name is not chosen in this branch, because the configured selection takes
            // priority.
            if (GetSelectedProject(true) == GetProjectFromConfig(true))
            {
                // Means project tree was re-selected after it's been removed
                // Will keep old selection
                string projectName = GetProjectFromConfig(false);
                cbProject.SelectedItem = projectName;
                bExistingProjectSelected = true;
                cbProject.ScrollIntoView(projectName);
                cbProject.InvalidateVisual();
            }
            else if (newProjectList.ContainsKey(newMainProject))
                cbProject.SelectedItem = newProjectList[newMainProject];
            cbProject.UpdateLayout();
        }

        /// <summary>
        /// Null or empty counts as invalid. The check uses the invalid file-name characters, which
        /// include the path separators, so "A\B" is rejected and every name must be a single folder
        /// segment.
        /// </summary>
        public static bool FilePathHasInvalidChars(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return true;// file path string empty
            }

            if (path.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                return true;// file path has invalid chars
            }
            return false;
        }
        /// <summary>
        /// True only when both selected names are non-empty single segments. SubmitProjectInfo uses
        /// it to decide between linking and unlinking, and setVisualState uses it to show the
        /// remove-link button.
        /// </summary>
        bool IsProjectInfoValid()
        {
            string mainName = GetSelectedProject(true);
            string projectName = GetSelectedProject(false);

            if (FilePathHasInvalidChars(mainName) ||
                FilePathHasInvalidChars(projectName))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds the preview text from main and sub-project, e.g. "A" and "B" give "A\B". For
        /// Collaboration it adds the server Id when the folder exists, or marks the project as new.
        /// </summary>
        private void cbProject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string mainName = GetSelectedProject(true);
            string projectName = GetSelectedProject(false);
            if (!IsProjectInfoValid())
            {
                lblProjectNameDisplay.Content = "";
                return;
            }
            string projectPath = Path.Combine(mainName, projectName);
            string projectDisplay = projectPath;
            if (pluginName == "Collaboration")
            {
                if (profileListingFs.FolderExists(projectPath))
                {
                    projectDisplay += " ( Project id: " + profileListingFs.GetAttributes(projectPath, "Id")["Id"].ToString() + " )";
                }
                else
                {
                    projectDisplay += " ( New project )";
                }
            }
            // A WPF Label treats a single underscore as an access-key marker, so each one is
            // doubled to display literally; "my_proj" is shown as typed.
            lblProjectNameDisplay.Content = projectDisplay.Replace("_", "__");
        }

        private void btAddMainProject_Click(object sender, RoutedEventArgs e)
        {
            setVisualState(kVisualState.kNewMainProject);
            txMainProject.Focus();
        }

        private void btAddProject_Click(object sender, RoutedEventArgs e)
        {
            UI_AddProject();
        }
        /// <summary>
        /// Pre-fills the name from the current project file name, without its extension, only when
        /// the box is empty, so text typed earlier is kept.
        /// </summary>
        void UI_AddProject()
        {
            setVisualState(kVisualState.kNewProject);
            if (txtNewSubProjectName.Text == "")
            {
                txtNewSubProjectName.Text = Path.GetFileNameWithoutExtension(VdcProject.Instance.ProjectFileName);
            }

            txtNewSubProjectName.Focus();

        }
        /// <summary>
        /// Returns true after showing an error when the name is empty or not a single valid folder
        /// segment. The field is named "Vendor" for meSync, "Main project" for Collaboration, and
        /// "Project" otherwise.
        /// </summary>
        bool HasInvalidCharacters(string name, bool bMainProject)
        {
            if (FilePathHasInvalidChars(name))
            {
                string headerName = "Project";
                switch (pluginName)
                {
                    case "meSync":
                        if (bMainProject)
                        {
                            headerName = "Vendor";
                        }
                        break;
                    case "Collaboration":
                        if (bMainProject)
                        {
                            headerName = "Main project";
                        }
                        break;
                    default:
                        break;
                }
                FlexibleMessageBox.ShowError(headerName + " name cannot have special characters like in it's name: \\ / * ? \" < > |");
                return true;
            }
            return false;
        }

        private void btAddMainProjectOK_Click(object sender, RoutedEventArgs e)
        {
            UI_AddMainProject_OK();
        }
        /// <summary>
        /// A blank name cancels back to startup; an invalid name keeps the entry panel open. A name
        /// already in mainList is simply selected. A new name is appended, or replaces the
        /// previously typed one. Example: typing "X" and later "Y" leaves "Y" as the last entry. It
        /// then opens the sub-project entry at once, because a new main project has no sub-projects
        /// on the server yet.
        /// </summary>
        void UI_AddMainProject_OK()
        {
            if (string.IsNullOrWhiteSpace(txMainProject.Text))
            {
                setVisualState(kVisualState.kStartup);
                return;
            }

            if (HasInvalidCharacters(txMainProject.Text, true))
            {
                return;
            }

            setVisualState(kVisualState.kStartup);
            foreach (string mainProject in mainList)
            {
                if (mainProject == txMainProject.Text)
                {
                    cbMainProject.SelectedItem = txMainProject.Text;
                    setVisualState(kVisualState.kStartup);
                    return;
                }
            }

            cbMainProject.ItemsSource = null;
            if (!mainProjectAdded)
            {
                mainList.Add(txMainProject.Text);
                cbMainProject.ItemsSource = mainList;
                mainProjectAdded = true;
            }
            else
            {
                mainList[mainList.Count - 1] = txMainProject.Text;
                cbMainProject.ItemsSource = mainList;
            }
            cbMainProject.ItemsSource = mainList;
            cbMainProject.SelectedItem = txMainProject.Text;
            cbMainProject.UpdateLayout();
            cbMainProject.InvalidateVisual();
            // Selecting the new name above already ran cbMainProject_SelectionChanged, so
            // projectList exists for the sub-project entry.
            UI_AddProject();
        }

        private void btAddMainProjectCancel_Click(object sender, RoutedEventArgs e)
        {
            UI_AddMainProject_Cancel();
        }
        void UI_AddMainProject_Cancel()
        {
            setVisualState(kVisualState.kStartup);
        }

        private void btAddProjectOK_Click(object sender, RoutedEventArgs e)
        {
            UI_AddSubProject_OK();
        }
        /// <summary>
        /// Replaces any pending name for the selected main project. The typed name is recorded as
        /// pending only if it is not already listed, so a name that exists on the server is just
        /// selected. It relies on projectList having been filled by cbMainProject_SelectionChanged;
        /// the add button appears only once a main project is selected.
        /// </summary>
        void UI_AddSubProject_OK()
        {
            string name = txtNewSubProjectName.Text;
            if (string.IsNullOrWhiteSpace(name))
            {
                setVisualState(kVisualState.kStartup);
                return;
            }

            if (HasInvalidCharacters(name, false))
            {
                return;
            }
            string selectedmainProject = GetSelectedProject(true);

            if (newProjectList.ContainsKey(selectedmainProject))
            {
                projectList.Remove(newProjectList[selectedmainProject]);
                newProjectList.Remove(selectedmainProject);
            }
            cbProject.ItemsSource = null;
            if (!projectList.Contains(name))
            {
                projectList.Add(name);
                newProjectList[selectedmainProject] = name;
            }

            cbProject.ItemsSource = projectList;
            cbProject.SelectedItem = name;
            cbProject.ScrollIntoView(name);
            setVisualState(kVisualState.kStartup);
            // Focus goes to OK so the user can confirm the new selection straight away.
            btOK.Focus();
        }

        private void btAddProjectCancel_Click(object sender, RoutedEventArgs e)
        {
            UI_AddSubProject_Cancel();
        }

        private void btRemoveLink_Click(object sender, RoutedEventArgs e)
        {
            UI_RemoveLink();
        }
        /// <summary>
        /// After confirmation, clears both selections so that SubmitProjectInfo finds the info
        /// invalid and writes empty names and zero Ids into the config.
        /// </summary>
        void UI_RemoveLink()
        {
            if (FlexibleMessageBox.Show("Are you sure you want to disconnect from this project ?", "Query", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation) != System.Windows.Forms.DialogResult.Yes)
            {
                return;
            }
            // Clearing the main selection raises cbMainProject_SelectionChanged, which returns
            // early on null.
            cbMainProject.SelectedItem = null;
            cbProject.SelectedItem = null;
            SubmitProjectInfo();
        }

        void UI_AddSubProject_Cancel()
        {
            setVisualState(kVisualState.kStartup);
        }

        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {

        }

        /// <summary>
        /// Everything is first reset to hidden, and each state then shows only its own controls, so
        /// a control left out of a case stays hidden. In startup, the add-project button needs a
        /// selected main project and remove-link needs a valid selection. The new-sub-project state
        /// hides OK and Cancel and locks the main combo, so the entry must be confirmed or
        /// cancelled under the current main project.
        /// </summary>
        void setVisualState(kVisualState visualState)
        {
            _visualState = visualState;
            btOK.Visibility = Visibility.Visible;
            btCancel.Visibility = Visibility.Visible;

            this.gridOkCancel.Visibility = System.Windows.Visibility.Visible;
            this.btRemoveLink.Visibility = System.Windows.Visibility.Hidden;
            this.gridLoading.Visibility = System.Windows.Visibility.Hidden;
            this.gridMain.Visibility = System.Windows.Visibility.Hidden;
            this.gridMainProject.Visibility = System.Windows.Visibility.Hidden;
            this.gridProject.Visibility = System.Windows.Visibility.Hidden;
            this.gridProjectList.Visibility = System.Windows.Visibility.Hidden;
            SetAddMainProjectVisibility(System.Windows.Visibility.Hidden);
            btAddMainProjectOK.Visibility = Visibility.Hidden;
            btAddMainProjectCancel.Visibility = Visibility.Hidden;
            txMainProject.Visibility = Visibility.Hidden;
            txtMainProjectDes.Visibility = Visibility.Hidden;
            lblNewProjectName.Visibility = Visibility.Hidden;
            lblProjectName.Visibility = Visibility.Hidden;
            label1.Visibility = Visibility.Hidden;
            cbMainProject.Visibility = System.Windows.Visibility.Hidden;
            cbMainProject.IsEnabled = true;
            txtNewSubProjectName.Visibility = System.Windows.Visibility.Hidden;
            txtNewSubProjectDes.Visibility = System.Windows.Visibility.Hidden;
            btAddProject.Visibility = System.Windows.Visibility.Hidden;
            btAddProjectOK.Visibility = Visibility.Hidden;
            btAddProjectCancel.Visibility = Visibility.Hidden;


            switch (visualState)
            {
                case kVisualState.kLoading:
                    this.gridLoading.Visibility = System.Windows.Visibility.Visible;
                    break;
                case kVisualState.kStartup:
                    {
                        SetAddMainProjectVisibility(System.Windows.Visibility.Visible);
                        if (cbMainProject.SelectedItem != null)
                        {
                            btAddProject.Visibility = System.Windows.Visibility.Visible;
                        }
                        if (IsProjectInfoValid())
                        {
                            btRemoveLink.Visibility = Visibility.Visible;
                        }
                        label1.Visibility = System.Windows.Visibility.Visible;
                        this.gridMain.Visibility = System.Windows.Visibility.Visible;
                        this.gridProjectList.Visibility = System.Windows.Visibility.Visible;
                        cbMainProject.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case kVisualState.kNewMainProject:
                    label1.Visibility = System.Windows.Visibility.Visible;
                    this.gridMain.Visibility = System.Windows.Visibility.Visible;
                    this.gridMainProject.Visibility = System.Windows.Visibility.Visible;
                    btAddMainProjectOK.Visibility = Visibility.Visible;
                    btAddMainProjectCancel.Visibility = Visibility.Visible;
                    txMainProject.Visibility = Visibility.Visible;
                    txtMainProjectDes.Visibility = Visibility.Visible;
                    break;
                case kVisualState.kNewProject:
                    btOK.Visibility = Visibility.Hidden;
                    btCancel.Visibility = Visibility.Hidden;
                    label1.Visibility = System.Windows.Visibility.Visible;
                    cbMainProject.Visibility = System.Windows.Visibility.Visible;
                    cbMainProject.IsEnabled = false;
                    lblNewProjectName.Visibility = Visibility.Visible;
                    this.gridMain.Visibility = System.Windows.Visibility.Visible;
                    lblNewProjectName.Visibility = Visibility.Visible;
                    lblProjectName.Visibility = Visibility.Hidden;
                    this.gridProject.Visibility = System.Windows.Visibility.Visible;
                    btAddProjectOK.Visibility = Visibility.Visible;
                    btAddProjectCancel.Visibility = Visibility.Visible;
                    txtNewSubProjectName.Visibility = Visibility.Visible;
                    txtNewSubProjectDes.Visibility = Visibility.Visible;
                    break;
            }

        }
        /// <summary>
        /// Only the Collaboration plugin may add main projects; for any other plugin the button is
        /// forced hidden whatever value is passed.
        /// </summary>
        void SetAddMainProjectVisibility(System.Windows.Visibility v)
        {
            if (pluginName != "Collaboration")
            {
                v = Visibility.Hidden;
            }
            btAddMainProject.Visibility = v;
        }
        /// <summary>
        /// Handled on KeyUp: Return confirms and Escape cancels, the same as the panel's buttons.
        /// </summary>
        private void txMainProject_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                UI_AddMainProject_OK();
            }
            else if (e.Key == Key.Escape)
            {
                UI_AddMainProject_Cancel();
            }
        }

        /// <summary>
        /// Same key handling as txMainProject_KeyUp, for the sub-project entry box.
        /// </summary>
        private void txtNewSubProjectNamet_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                UI_AddSubProject_OK();
            }
            else if (e.Key == Key.Escape)
            {
                UI_AddSubProject_Cancel();
            }
        }
    }
}
