/*
 * Keeps one shared project object that owns the in-memory store of project items and drives
 * creating, loading, saving and importing projects, including zip packages reached through the
 * static projectfs filesystem. NewProject clears the store and resets native, configuration and
 * collaboration state. LoadProject locks the file, resets with bLoadPending, runs the two
 * ProjectLoader phases, then syncs groups and topics and raises the loaded events. SaveProject
 * locks the target, copies auxiliary files into a new archive, writes through ProjectLoader.Save,
 * and either commits or restores the previous filesystem, name, imports and lock. Import factories
 * come from MEF composition and are chosen per file by extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaRel.Topics;
using VdcObjects;
using System.Reflection;
using System.IO;
using System.ComponentModel.Composition.Hosting;
using System.Windows.Forms;
using VdcLocalization;
using System.ComponentModel.Composition;
using CaldaRel.Properties;
using System.Runtime.InteropServices;
using FSUtilsNS;
using VdcUi.ExtensionMethods;
using ProgressInfo;
using FlexibleMessageBoxNS;
using CaldaRel.InspectionTool;
using System.Diagnostics;
using CaldaRel.InspectionTool.InspectionTemplates;
using System.ComponentModel;
using CaldaRel.MagnetLive;
using System.Xml.Linq;

namespace CaldaRel
{
    /// <summary>
    /// A singleton: the private constructor runs once, when the static readonly _instance field is
    /// initialized, and every shown member reaches shared state through Instance or the static
    /// fields.
    /// </summary>
    public class VdcProject : IDisposable
    {
        /// <summary>
        /// Lock files sit next to the project file, with the extension replaced by this value, e.g.
        /// "C:\p\site.vmpx" gives "C:\p\site.lock" (see GetLockFileName).
        /// </summary>
        private const string LockFileExt = "lock";
        /// <summary>
        /// Reported as the holder when the lock file cannot be opened or read.
        /// </summary>
        private const string UnknownUser = "Unknown user";

        /// <summary>
        /// All project objects live here; its ListChanged handler sets the dirty flag on any add,
        /// remove or change.
        /// </summary>
        private VdcStore _store;

        /// <summary>
        /// Filled by LoadTypesWithMef, which composes this instance as a part; the constructor
        /// calls it only when the plugin DLL is present, so the list can stay unset.
        /// </summary>
        [ImportMany(typeof(IVdcImportFactory))]
        private List<IVdcImportFactory> _importFactories;


        private System.Drawing.Image _screenshot;
        private DateTime _projectSaveDate;
        private string _projectSaveAuthor = "";
        /// <summary>
        /// Open handle to the current lock file, opened with FileShare.Read: another process can
        /// read the user name from it, but cannot delete it while the handle is open, which is what
        /// TryToLock uses to detect a lock in use.
        /// </summary>
        private FileStream _lockFile;

        /// <summary>
        /// The same serializer is passed to ProjectLoader.LoadPhaseOne and ProjectLoader.Save.
        /// </summary>
        private Serializer _serializer = new Serializer();

        /// <summary>
        /// LoadProject calls End on this after loading; the default instance ignores every
        /// callback.
        /// </summary>
        public ProgressInfo.IProgressCallback progress = new ProgressCallbackIgnoreEverything();

        /// <summary>
        /// Set by NewProject and cleared again after LoadProject and SaveProject.
        /// </summary>
        public bool _isNewProject = false;

        /// <summary>
        /// Current version number of project files
        /// </summary>
        public const int ProjectFileVersionNumber = 1;

        /// <summary>
        /// Set by LoadFile when a lone file is opened without a project, cleared by LoadProject,
        /// and also cleared by ProjectFileName_Suggested when the store no longer holds exactly one
        /// import.
        /// </summary>
        public bool singleFileView = false;
        public List<VdcImportBaseObject> Imports;

        /// <summary>
        /// Refilled as a side effect of GetMaterials, which asks the native side to write the list
        /// into this field.
        /// </summary>
        public List<Material> materials;    // also contains the list of DuplicateMaterial (not added to Unity)
        public object VmXmlConf;    // placeholder for user interface; actual type is VmXmlContext

        public TopicFormatNS.TopicFormat TopicFormat = new TopicFormatNS.TopicFormat();

        /// <summary>
        /// Created lazily by GetVdcProjectEx and shared by every call that forwards to the
        /// extension class.
        /// </summary>
        private static ClassCaller vdcProjectEx;

        /// <summary>
        /// Native call made after imports and after LoadProject; the force argument is left at
        /// false in every shown call.
        /// </summary>
        [DllImport("3dview.dll")]
        static extern void UnloadPlugins(bool force = false);

        /// <summary>
        /// Starts true, is set by every store change, and is cleared by NewProject, at the end of
        /// LoadProject and after a successful save.
        /// </summary>
        private bool _isDirtyStore = true;
        /// <summary>
        /// In single file view a suggested name ending in ".vm" makes the getter report false even
        /// when the flag is set, e.g. viewing "model.VM" alone never counts as modified; otherwise
        /// the flag is returned as is.
        /// </summary>
        public bool IsDirtyStore
        {
            get
            {
                if (!_isDirtyStore)
                    return false;
                if (singleFileView)
                {
                    if (VdcProject.Instance.ProjectFileName_Suggested.ToLower().EndsWith(".vm"))
                        return false;
                }
                return _isDirtyStore;

            }
            set { _isDirtyStore = value; }
        }

        /// <summary>
        /// Passed to SaveActiveViewToStream when SaveProject packs the active view into a new zip.
        /// </summary>
        public bool bVmIsCompressed = false;

        public SyncManager MagnetLiveSyncManager
        {
            get;
            set;
        }

        public GeoReferencedImagesStorage GeoReferencedImagesStorage
        {
            get;
            set;
        }

        public InspectionTemplate InspectionTemplate
        {
            get;
            set;
        }

        public InspectionFindingsStorage InspectionFindingsStorage
        {
            get;
            set;
        }

        /// <summary>
        /// Bound late: updateExportButtons sets barButton_ExportPackage on it and ImportFile casts
        /// it to IProgressCallback, so both depend on the object assigned here.
        /// </summary>
        public static dynamic dynSketchForm = null;

        /// <summary>
        /// Constructed during type initialization, so the first access to any static member runs
        /// the constructor, including MEF loading.
        /// </summary>
        static readonly VdcProject _instance = new VdcProject();

        /// <summary>
        /// Open stream of the current zip project; NewProject and SaveProject close it and set it
        /// to null before the filesystem is replaced or written.
        /// </summary>
        public static Stream ProjectFileStream = null;
        /// <summary>
        /// Filesystem of the current project, a plain folder or a zip; SaveProject replaces it with
        /// a new AnyFolder when saving under another name and puts the old one back on failure.
        /// </summary>
        public static AnyFolder projectfs = new AnyFolder();
        /// <summary>
        /// Filled on first use through FolderListingBase.GetTempFolder and deleted recursively by
        /// Dispose.
        /// </summary>
        public static string _tempPath = null;

        /// <summary>
        /// One shared object whose fs is overwritten by every GetMaterialListPath call, so earlier
        /// results of that method see the new folder too.
        /// </summary>
        private static AnyFolder _userTextureLibraryPath = new AnyFolder();

        /// <summary>
        /// Files removed from the project whose deletion waits for a save under the same name; null
        /// until RemoveGroup2 first queues a file.
        /// </summary>
        public List<string> filesDeletedSinceLastSave;

        //Data Attributes
        public NotifyObject<bool> isVmpzLoaded = new NotifyObject<bool>(false); // true if stored in ZIP format (as compared to XML)
        public NotifyObject<bool> isProjectEditable = new NotifyObject<bool>(true);
        //

        //Event Definitions
        public delegate void AfterAskImportEventHandler(object sender, EventArgs e);
        public delegate void BeforeAskImportEventHandler(object sender, EventArgs e);

        public delegate void ImportStartingDelegate();
        public delegate void ImportStartingForFileDelegate(string sFileToImport);

        public delegate void OnProjectUiUpdateRequestedEventHandler(object sender, EventArgs e);
        public delegate void OnProjectLoadedEventHandler(object sender, ProjectLoadedEventArgs e);
        public delegate void OnProjectLoadedPostProcessEventHandler(object sender, ProjectLoadedPostProcessEventArgs e);
        public delegate void OnProjectLoadingEventHandler(object sender, ProjectLoadedEventArgs e);
        public delegate void OnProjectSavedEventHandler(object sender, ProjectSavedEventArgs e);
        public delegate void OnProjectSavingEventHandler(object sender, ProjectSavedEventArgs e);
        public delegate void OnNewProjectCreatingEventHandler(object sender, EventArgs e);
        public delegate void OnFileImportedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// ClearStore carries LoadProject's clearStore argument; singleFileViewRefresh raises it
        /// with an empty Filename and ClearStore true.
        /// </summary>
        public class ProjectLoadedEventArgs : EventArgs
        {
            public string Filename { get; set; }
            public bool ClearStore { get; set; }
        }
        public class ProjectLoadedPostProcessEventArgs : EventArgs
        {
            public string Filename { get; set; }
            public bool ClearStore { get; set; }
        }
        public class ProjectSavedEventArgs : EventArgs
        {
            public string Filename { get; set; }
        }
        public class ObjectUpdatedEventArgs<T>
        {
            public T OldValue { get; set; }
            public T NewValue { get; set; }
        }
        //

        private VdcProject()
        {
            string pluginDll = Path.Combine(SetupDllResolver.getDllPath(), "VdcDorvavia.dll");
            InitializeInspectionToolObjects();
            if (File.Exists(pluginDll))
                LoadTypesWithMef();

            _store = new VdcStore();
            _screenshot = Properties.Resources.NewProject;
            _store.ListChanged += new ListChangedEventHandler(_store_ListChanged);
            _onProjectLoaded += new OnProjectLoadedEventHandler(VdcProject__onProjectLoaded);
            _onProjectLoadedPostProcess += new OnProjectLoadedPostProcessEventHandler(VdcProject__onProjectLoadedPostProcess);
        }

        private void VdcProject__onProjectLoadedPostProcess(object sender, ProjectLoadedPostProcessEventArgs e)
        {
        }

        /// <summary>
        /// Guarantees the store has a topic attribute collection after any load: when none exists,
        /// a new one is inserted at position 1 of the store.
        /// </summary>
        private void VdcProject__onProjectLoaded(object sender, ProjectLoadedEventArgs e)
        {
            List<NorleniaTopicAttributeTypeCollection> collections = Instance.Store.Where(x => x is NorleniaTopicAttributeTypeCollection).Cast<NorleniaTopicAttributeTypeCollection>().ToList();
            if (collections.Count == 0)
            {
                Instance.Store.Insert(1, new NorleniaTopicAttributeTypeCollection());
            }
        }

        private void _store_ListChanged(object sender, ListChangedEventArgs e)
        {
            _isDirtyStore = true;
        }

        //Event Handling
        private event OnProjectUiUpdateRequestedEventHandler _onProjectUiUpdateRequested = null;
        private event OnProjectLoadingEventHandler _onProjectLoading = null;
        private event OnProjectLoadedEventHandler _onProjectLoaded = null;
        private event OnProjectLoadedPostProcessEventHandler _onProjectLoadedPostProcess = null;
        private event OnProjectSavingEventHandler _onProjectSaving = null;
        private event OnProjectSavedEventHandler _onProjectSaved = null;
        private event OnNewProjectCreatingEventHandler _onNewProjectCreating = null;
        private event OnNewProjectCreatingEventHandler _onNewProjectCreated = null;

        private event BeforeAskImportEventHandler _beforeAskImport = null;
        private event OnFileImportedEventHandler _onFileImported = null;

        private event EventHandler _onVmGroupRemoved = null;

        /// <summary>
        /// Each public event forwards to a private field so the class can test it for null and
        /// raise it itself.
        /// </summary>
        public event OnProjectUiUpdateRequestedEventHandler OnProjectUiUpdateRequested
        {
            remove { _onProjectUiUpdateRequested -= value; }
            add { _onProjectUiUpdateRequested += value; }
        }
        public event OnProjectLoadedEventHandler OnProjectLoaded
        {
            remove { _onProjectLoaded -= value; }
            add { _onProjectLoaded += value; }
        }

        public event OnProjectLoadedPostProcessEventHandler OnProjectLoadedPostProcess
        {
            remove { _onProjectLoadedPostProcess -= value; }
            add { _onProjectLoadedPostProcess += value; }
        }

        public event OnProjectLoadingEventHandler OnProjectLoading
        {
            remove { _onProjectLoading -= value; }
            add { _onProjectLoading += value; }
        }
        public event OnProjectSavingEventHandler OnProjectSaving
        {
            remove { _onProjectSaving -= value; }
            add { _onProjectSaving += value; }
        }
        public event OnProjectSavedEventHandler OnProjectSaved
        {
            remove { _onProjectSaved -= value; }
            add { _onProjectSaved += value; }
        }
        public event OnNewProjectCreatingEventHandler OnNewProjectCreating
        {
            remove { _onNewProjectCreating -= value; }
            add { _onNewProjectCreating += value; }
        }
        public event OnNewProjectCreatingEventHandler OnNewProjectCreated
        {
            remove { _onNewProjectCreated -= value; }
            add { _onNewProjectCreated += value; }
        }

        public event BeforeAskImportEventHandler BeforeAskImport
        {
            remove { _beforeAskImport -= value; }
            add { _beforeAskImport += value; }
        }

        public event OnFileImportedEventHandler OnFileImported
        {
            remove { _onFileImported -= value; }
            add { _onFileImported += value; }
        }

        public event EventHandler OnVmGroupRemoved
        {
            remove { _onVmGroupRemoved -= value; }
            add { _onVmGroupRemoved += value; }
        }

        public string ProjectFileName { get; set; }

        //Properties

        private void setSingleFileView(bool b)
        {
            if (b == singleFileView)
                return;
            singleFileView = b;
            updateExportButtons();
        }
        /// <summary>
        /// Export is enabled with a valid license, or without one while in single file view;
        /// nothing happens until dynSketchForm is assigned.
        /// </summary>
        public void updateExportButtons()
        {

            if (dynSketchForm != null)
            {
                bool bEnableExport = VdcLicense.License.IsValid();
                if (!bEnableExport)
                    bEnableExport = singleFileView;
                dynSketchForm.barButton_ExportPackage.Enabled = bEnableExport;
            }
        }
        /// <summary>
        /// Returns user-friendly project filename
        /// </summary>
        /// <remarks>
        /// For zipped projects, returns the name of the zip package.
        /// Otherwise, returns the project file name.
        /// </remarks>
        /// <returns></returns>
        public static string GetProjectFilename()
        {
            if (projectfs.IsZip())
                return projectfs.FolderName;
            return VdcProject.Instance.ProjectFileName;
        }

        /// <summary>
        /// Null for an unsaved project, so callers must handle a missing directory.
        /// </summary>
        public string ProjectDirectory
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ProjectFileName))
                    return null;
                return Path.GetDirectoryName(ProjectFileName);
            }
        }
        public MagnetLiveProjectInfo MagnetLiveProjectInfo
        {
            get;
            set;
        }

        /// <summary>
        /// The first call fills _tempPath through GetTempFolder with the application name, spaces
        /// turned into underscores (e.g. "My App" gives "My_App"); later calls reuse the cached
        /// folder.
        /// </summary>
        public string GetTemporaryPath(string name)
        {
            FolderListingBase.GetTempFolder(ref _tempPath, VdcLicense.ApplicationName.Replace(' ', '_'));
            return Path.Combine(_tempPath, name);
        }

        /// <summary>
        /// Builds "&lt;base&gt;\&lt;project name&gt;\&lt;subfolder&gt;", where base is the project
        /// file's folder, the temp folder for an unsaved project, or the zip's folder name for a
        /// zip project. E.g. "C:\p\site.vmpx" with "Cache" gives "C:\p\site\Cache". An unsaved
        /// project adds no name part. A missing folder yields "" unless bCreateIfNotExists creates
        /// it.
        /// </summary>
        public string GetProjectFolder(string subfolder = "", bool bCreateIfNotExists = false)
        {
            string folder = null;
            if (VdcProject.Instance.ProjectFileName != null)
                folder = Path.GetDirectoryName(VdcProject.Instance.ProjectFileName);

            if (string.IsNullOrEmpty(folder))
            {
                FolderListingBase.GetTempFolder(ref _tempPath, VdcLicense.ApplicationName.Replace(' ', '_'));
                folder = _tempPath;
            }

            if (projectfs.IsZip())
            {
                folder = projectfs.fs.FolderName;
            }

            if (!string.IsNullOrEmpty(VdcProject.Instance.ProjectFileName))
                folder = folder + @"\" + Path.GetFileNameWithoutExtension(VdcProject.Instance.ProjectFileName);
            if (subfolder.Length != 0)
                folder = folder + @"\" + subfolder;

            if (projectfs.FolderExists(folder))
                return folder;

            if (!bCreateIfNotExists)
                return "";
            projectfs.CreateFolder(folder);
            return folder;
        }

        /// <summary>
        /// Returns name of active project without extension.
        /// </summary>
        /// <returns></returns>
        public string ProjectNameWithoutExtension
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ProjectFileName))
                    return null;
                return Path.GetFileNameWithoutExtension(Path.GetFileName(ProjectFileName));
            }
        }

        /// <summary>
        /// Returns user-friendly project filename, suggested
        /// if this project is ever to be saved. This function
        /// never returns null (for Untitled projects also)
        /// </summary>
        public string ProjectFileName_Suggested
        {
            get
            {
                if (string.IsNullOrEmpty(VdcProject.Instance.ProjectFileName))
                {
                    if (singleFileView)
                    {
                        VdcImportBaseObject[] ar = Store.Where(x => x is VdcImportBaseObject).Cast<VdcImportBaseObject>().ToArray();
                        if (ar.Length == 1)
                            return ar[0].Filename;
                        else
                            setSingleFileView(false);
                    }
                    if (DevelopmentSpeedUpHelpers.IsInspectionToolMode())
                        return "Untitled.inspproj";
                    else
                        return "Untitled.vmpx";
                }
                if (!projectfs.IsZip())
                    return ProjectFileName;
                return projectfs.FolderName;
            }
        }

        public static VdcProject Instance
        {
            get { return _instance; }
        }

        public VdcStore Store
        {
            get { return _store; }
        }

        /// <summary>
        /// Builds a new array on each access.
        /// </summary>
        public VdcVmGroup[] Groups
        {
            get { return Store.OfType<VdcVmGroup>().ToArray(); }
        }

        /// <summary>
        /// First topic attribute collection in the store, or null when there is none.
        /// </summary>
        public NorleniaTopicAttributeTypeCollection TopicAttributes
        {
            get
            {
                return Instance.Store.Where(x => x is NorleniaTopicAttributeTypeCollection).Cast<NorleniaTopicAttributeTypeCollection>().FirstOrDefault();
            }
        }

        /// <summary>
        /// A topic counts only when its Deleted state bit is clear; a new list is built on each
        /// access.
        /// </summary>
        public List<Topic> Topics
        {
            get { return Instance.Store.Where(x => x is Topic && ((x as Topic).ObjectState & VdcBaseObject.ObjectStates.Deleted) == 0).Cast<Topic>().ToList(); }
        }

        public List<IVdcImportFactory> ImportFactories
        {
            get { return _importFactories; }
        }

        /// <summary>
        /// The arguments ask the native side to fill the materials field, using the default
        /// material, per the inline notes; the returned list is that field.
        /// </summary>
        public List<Material> GetMaterials()
        {
            ManagedCppSync.Invoke(null, this, "GetSetMaterials", new object[] { true/*get*/, true/*useDefaultMaterial*/, 0 });
            return materials;
        }

        public System.Drawing.Image Screenshot
        {
            get { return _screenshot; }
            set { _screenshot = value; }
        }

        public DateTime ProjectSaveDate
        {
            get { return _projectSaveDate; }
            set { _projectSaveDate = value; }
        }

        public string ProjectSaveAuthor
        {
            get { return _projectSaveAuthor; }
            set { _projectSaveAuthor = value; }
        }

        /// <summary>
        /// "N" format gives 32 hex digits without hyphens, which
        /// MakeGuidCollaborationProjectSpecific relies on when it keeps the part from character 16
        /// onward.
        /// </summary>
        public static string GetNewObjectId()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Raises OnProjectLoaded with an empty file name and ClearStore true, and only while in
        /// single file view.
        /// </summary>
        private void singleFileViewRefresh()
        {
            if (singleFileView && _onProjectLoaded != null)
            {
                _onProjectLoaded(this, new ProjectLoadedEventArgs() { Filename = "", ClearStore = true });
            }
        }

        /// <summary>
        /// Function that imports new file.
        ///
        /// Opens the file dialog with the supported extensions and imports the file.
        /// This function ignores any file extension filter set by ImportFactories objects!
        /// </summary>
        /// <returns></returns>
        public bool ImportFile(string path, string importParameters)
        {
            IProgressCallback istarter = (IProgressCallback)dynSketchForm;

            string res = AskAndImport(istarter, path, importParameters);
            if (res == null)
                return false;

            return true;
        }

        /// <summary>
        /// Function that imports new file.
        ///
        /// Opens the file dialog with the supported extensions and imports the file.
        /// This function ignores any file extension filter set by ImportFactories objects!
        /// </summary>
        /// <returns></returns>
        public string AskAndImport(IProgressCallback progress, string file2import, string parameters = "")
        {
            string res = "";
            int iTotalFileImported = 0;

            string errorMessages = "";

            if (_beforeAskImport != null)
                _beforeAskImport(this, new EventArgs());

            // Prepare the list of files to import and
            // assign the most suitable factories
            List<ImportItem> importItems = new List<ImportItem>();
            string firstFileWithTopics = null;

            if (file2import != null)
            {
                // When the file is specified, import it without showing the dialog
                IVdcImportFactory factory = GetFactoryBasedOnExtension(file2import);
                importItems.Add(new ImportItem() { filename = file2import, parameters = parameters, factory = factory });
            }
            else
            {
                // Cancelling unloads plugins and returns null before anything is imported.
                OpenFileDialog fd = BuildImportFileDialog();
                if (fd.ShowDialog() != DialogResult.OK)
                {
                    UnloadPlugins();
                    return null;
                }
                res = fd.FileNames[0];
                foreach (string file in fd.FileNames)
                {
                    IVdcImportFactory factory = GetHandlerBasedOnOpenFileDialog(fd, file);
                    if (factory == null)
                    {
                        // this shouldn't happen since we build the file dialog based on supported extensions
                        if (errorMessages.Length != 0)
                            errorMessages += "\n";
                        errorMessages += string.Format("Error: File extension or file format is not supported: '{0}'", file);
                    }
                    else
                    {
                        // Only the first ".pth" file whose folder holds marker_config.xml supplies
                        // the topic format, e.g. "D:\scan\a.pth" uses "D:\scan\marker_config.xml";
                        // it is synced before any import runs.
                        if (firstFileWithTopics == null
                        && Path.GetExtension(file).ToLower() == ".pth")
                        {
                            // Use this .pth source for loading optional topic format
                            string configFile = Path.Combine(Path.GetDirectoryName(file), "marker_config.xml");
                            if (File.Exists(configFile))
                                firstFileWithTopics = configFile;
                        }

                        importItems.Add(new ImportItem() { filename = file, factory = factory });
                    }
                }
            }

            if (firstFileWithTopics != null)
                TopicAttributes.SyncTopicFormat(true, false, null, firstFileWithTopics, true);


            // Sort the import items before importing takes place.
            // It is very important, e.g. for importing XML files containing topics - order must be exactly
            // the same as the user selected in the dialog
            importItems.Sort(delegate(ImportItem a, ImportItem b)
            {
                int compare = a.factory.iImportOrder.CompareTo(b.factory.iImportOrder);
                if (compare != 0)
                    return compare;
                else
                    return a.filename.CompareTo(b.filename);
            });

            try
            {
                for (int i = 0; i < importItems.Count; i++)
                {
                    string curImportParameters = importItems[i].parameters;

                    // The "leakdetection" parameter of the whole call overrides each item's own
                    // parameters.
                    if (parameters == "leakdetection")
                        curImportParameters = "leakdetection";

                    // Only imports returning a non-null result are counted, but OnFileImported is
                    // raised after every item.
                    if (importItems[i].factory.Import(importItems[i].filename, curImportParameters, progress) != null)
                    {
                        iTotalFileImported++;
                    }
                    if (_onFileImported != null)
                        _onFileImported(this, new EventArgs());

                }
                // Single file view is refreshed only when at least one file was imported.
                if (iTotalFileImported != 0)
                    singleFileViewRefresh();
            }
            catch (Exception e)
            {
                // An exception from any import ends progress and returns null, so items after the
                // failing one are not imported and no message is shown.
                progress.End();
                errorMessages = e.Message;
                return null;
            }

            // Unsupported-extension errors collected above are shown only now, after the supported
            // files were imported; the result is still null.
            if (errorMessages.Length != 0)
            {
                MessageBox.Show(errorMessages, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            UnloadPlugins();
            return res;
        }


        /// <summary>
        /// Returns ToPath relative to FromPath's location using Uri.MakeRelativeUri, unescaped and
        /// with backslashes, e.g. from "C:\a\b\proj.vmpx" to "C:\a\c\t.png" gives "..\c\t.png".
        /// Null FromPath, empty ToPath, a different root, or a ToPath without a directory part
        /// return an input unchanged.
        /// </summary>
        public static string MakeRelativePath(string FromPath, string ToPath)
        {
            if (FromPath == null)
                return FromPath;
            if (string.IsNullOrEmpty(ToPath))
                return FromPath;

            if (Path.IsPathRooted(ToPath) && Path.GetPathRoot(ToPath) != Path.GetPathRoot(FromPath))
                return ToPath;  // cannot make relative

            var from_uri = new System.Uri(FromPath);
            if (Path.GetDirectoryName(ToPath) == "")
                return ToPath;
            var to_uri = new System.Uri(ToPath);

            return System.Uri.UnescapeDataString(from_uri.MakeRelativeUri(to_uri).ToString()).Replace('/', Path.DirectorySeparatorChar);

        }

        /// <summary>
        /// Resolves the relative FromPath against the folder ToPath by stripping one "..\" and one
        /// trailing folder of ToPath per step. E.g. "..\c\t.png" with "C:\a\b" gives
        /// "C:\a\c\t.png". A rooted FromPath is returned as is; when ToPath runs out of folders,
        /// the original FromPath is returned followed by a separator.
        /// </summary>
        public static string UnMakeRelativePath(string FromPath, string ToPath)
        {
            string orgFromPath = FromPath;

            if (FromPath == null)
                return FromPath;
            if (string.IsNullOrEmpty(ToPath))
                return FromPath;

            if (Path.IsPathRooted(FromPath))
                return FromPath;

            #region Shortening FromPath
            const string folderSeparator = "\\";

            if (ToPath.EndsWith(folderSeparator))
                ToPath = ToPath.Substring(0, ToPath.Length - 1);
            while (FromPath.StartsWith(@"..\"))
            {
                if (FromPath.Length > 3)
                    FromPath = FromPath.Substring(3);
                if (ToPath.LastIndexOf(folderSeparator) > -1)
                    ToPath = ToPath.Substring(0, ToPath.LastIndexOf(folderSeparator));
                else
                {
                    FromPath = "";
                    ToPath = orgFromPath;   // if nesting is not enough: don't go below the original <from> path
                }
            }
            #endregion

            return ToPath + @"\" + FromPath;      // no separator at the end of 'ToPath'!
        }

        /// <summary>
        /// Raises OnProjectUiUpdateRequested only when subscribers exist; nothing else is changed.
        /// </summary>
        public void RequestUiUpdate()
        {
            if (_onProjectUiUpdateRequested != null)
                _onProjectUiUpdateRequested(this, new EventArgs());
        }

        /// <summary>
        /// Pushes the new name to the native side right away, so it must not be replaced by a plain
        /// ProjectFileName assignment where the native side needs the name.
        /// </summary>
        private void SetProjectName(string path)
        {
            ProjectFileName = path;
            ManagedCppSync.GetSet(this, false, 0);
        }

        /// <summary>
        /// Synchronizes all topics to C++ representation
        /// </summary>
        public void SyncTopicsToNative()
        {
            SyncTopics(false, Topic.ETopicUpdateLevel.All);
        }
        /// <summary>
        /// Synchronizes all topics between C# and C++
        /// </summary>
        /// <param name="bToCsSide">If True, syncs to C# representation. C++ otherwise.</param>
        /// <param name="updateLevel">Item appearance to update</param>
        public void SyncTopics(bool bToCsSide, Topic.ETopicUpdateLevel updateLevel)
        {
            foreach (Topic the_topic in Instance.Store.Where(x => x is Topic && ((x as Topic).ObjectState & VdcBaseObject.ObjectStates.Deleted) == 0).Cast<Topic>().ToList())
            {
                the_topic.SyncTopic(bToCsSide, updateLevel);
            }
        }

        /// <summary>
        /// Matching is an exact string comparison on Filename (see GetImportedNode); false when no
        /// import has that path.
        /// </summary>
        public bool RemoveImportedFile(string path)
        {
            VdcImportBaseObject res = GetImportedNode(path);
            if (res == null)
                return false;
            return Instance.RemoveGroup(res);
        }

        /// <summary>
        /// The extension class is resolved once by module and type name and cached in the static
        /// field.
        /// </summary>
        private ClassCaller GetVdcProjectEx()
        {
            if (vdcProjectEx == null)
                vdcProjectEx = new ClassCaller("VdcModuleVm", "CaldaRel.VdcProjectExt", true);   // C# namespace is declared in VdcProjectExt.cs !
            return vdcProjectEx;
        }

        /// <summary>
        /// NewProject runs first so nothing of the previous project remains, and single file view
        /// is turned on only after it. Only a null import result returns false; a false result
        /// returns true without raising OnProjectLoaded.
        /// </summary>
        public bool LoadFile(string file, ref string error)
        {
            NewProject(false, true, null);   // clean everything
            Configuration3dView.configuration.DistanceUnit = Configuration3dView.EDistanceUnit.notset;
            setSingleFileView(true);    // must be after NewProject (since NewProject influences singleFileView)
            bool? res = ImportNewFile(file, false, ref error);

            if (!res.HasValue)
                return false;
            if (!res.Value)
                return true;

            if (_onProjectLoaded != null)
                _onProjectLoaded(this, new ProjectLoadedEventArgs() { Filename = file, ClearStore = true });

            return true;
        }

        public bool? ImportNewFile(string file, bool bSupressImportDialog, ref string error)
        {
            VdcImportBaseObject _impNode = null;
            return UpdateImportFile(ref _impNode, file, bSupressImportDialog, ref error);
        }

        /// <summary>
        /// Forwards to the extension class through ClassCaller; the tri-state result and the ref
        /// arguments are passed back unchanged.
        /// </summary>
        public bool? UpdateImportFile(ref VdcImportBaseObject _impNode, string file, bool bSupressImportDialog, ref string error)
        {
            return (bool?)GetVdcProjectEx().DoCall<VdcProject, VdcImportBaseObject, string, bool, string>(
                                "!UpdateImportFile",      // C# function name has ! at begin to disambiguate
                                this, ref _impNode, file, bSupressImportDialog, ref error);
        }

        public List<string> GetSupportedImportFileExtensions()
        {
            return (List<string>)GetVdcProjectEx().DoCall("!GetSupportedImportFileExtensions");
        }

        /// <summary>
        /// First import whose Filename equals path exactly, case included, or null.
        /// </summary>
        public VdcImportBaseObject GetImportedNode(string path)
        {
            return Store.Where(x => x is VdcImportBaseObject).Cast<VdcImportBaseObject>().Where(x => x.Filename == path).FirstOrDefault();
        }

        /// <summary>
        /// After removal, an imported file lying under the project folder's MagnetEnterprise or
        /// ProjectLocal subfolder is queued for deletion at the next save, and its entry is dropped
        /// from importedFiles. E.g. project folder "C:\p\site" and file
        /// "C:\p\site\ProjectLocal\a\m.vm" give the relative name "a\m.vm", compared with each
        /// remapped remote path.
        /// </summary>
        public bool RemoveGroup2(VdcExplorableBaseObject obj)
        {
            if (!RemoveGroup(obj))
                return false;
            singleFileViewRefresh();
            VdcImportBaseObject tested = obj as VdcImportBaseObject;
            if (tested == null)
                return true;

            string projectFolder = GetProjectFolder("", false);
            if (projectFolder == "")
                return true;
            // It's a magnet file so we need to delete the file
            foreach (string subdir in new string[] { "MagnetEnterprise", "ProjectLocal" })
            {
                string relbase = Path.Combine(projectFolder, subdir) + "\\" ;
                if (tested.Filename.StartsWith(relbase))
                {
                    // The file is in the project below the MagnetEnterprise folder, so we can assume it is a magnet file
                    // Delete it
                    if (filesDeletedSinceLastSave == null)
                        filesDeletedSinceLastSave = new List<string>();

                    // defer deleting file until project is saved successfully
                    filesDeletedSinceLastSave.Add(tested.Filename);
                    string relativeFilename = tested.Filename.Substring(relbase.Length);
                    MagnetEnterpriseProjectInfo MagnetEnterpriseProjectInfo = MagnetEnterpriseProjectInfo.CurrentProjectInfo;
          
                    for (int i = 0; i < MagnetEnterpriseProjectInfo.importedFiles.Count; i++)
                    {
                        string remote = MagnetEnterpriseImportForm.remapRemoteToLocalPath(MagnetEnterpriseProjectInfo.importedFiles[i]);
                        if (relativeFilename == remote)
                        {
                            MagnetEnterpriseProjectInfo.importedFiles.RemoveAt(i);
                            break;
                        }
                    }

                    break;  // can only be in one subdir
                }
            }

            return true;
        }
        /// <summary>
        /// Function to remove group and all its child nodes from
        /// tree.
        /// </summary>
        /// <remarks>
        /// If file will be removed, it will remove references also!
        /// </remarks>
        /// <param name="obj"></param>
        public bool RemoveGroup(VdcExplorableBaseObject obj)
        {
            List<IVdcObject> nodes2remove = new List<IVdcObject>();

            VdcStore modStore = VdcProject.Instance.Store;

            bool bRetVal = false;

            if (obj is VdcImportBaseObject)
            {
                VdcImportBaseObject group = (VdcImportBaseObject)obj;

                Object[] arg = { group.obj };//ie. index
                ManagedCppSync.Invoke(null, this, "RemoveFile", arg);

            }
            nodes2remove.Add(obj);
            while (nodes2remove.Count != 0)
            {
                IVdcObject node2remove = nodes2remove.First();
                nodes2remove.RemoveAt(0);
                if (_onVmGroupRemoved != null)
                    _onVmGroupRemoved(node2remove, null);

                foreach (IVdcObject child in modStore)
                {
                    if (child is VdcExplorableBaseObject)
                    {
                        VdcExplorableBaseObject childg = (VdcExplorableBaseObject)child;
                        if (childg.Parent == node2remove && childg != node2remove)
                        {
                            nodes2remove.Add(childg);
                        }
                    }
                }
                if (modStore.Remove(node2remove))
                    bRetVal = true;
            }

            return bRetVal;
        }

        /// <summary>
        /// A blank name locks nothing and returns true, and a lock already held on the same path
        /// returns true. An existing lock file is deleted when possible (a stale lock); deletion
        /// fails while another process holds it open, which becomes the "in use by" error naming
        /// the user read from it.
        /// </summary>
        public bool TryToLock(string filename, out string errorMessage)
        {
            errorMessage = string.Empty;

            if (string.IsNullOrWhiteSpace(filename))
            {
                return true;
            }

            string lockFile = GetLockFileName(filename);
            if (IsFileLockedByMe(lockFile))
            {
                return true;
            }

            if (File.Exists(lockFile))
            {
                string  lockedBy = GetLockedByUserName(lockFile);
                try
                {
                    File.Delete(lockFile);
                }
                catch (Exception)
                {
                    errorMessage = string.Format("Document '{0}' is currently in use by {1}", filename, lockedBy);
                    return false;
                }
            }

            try
            {
                File.WriteAllText(lockFile, Environment.UserName);
                // The handle is kept open for the life of the project; ReleaseLockFile closes it
                // and deletes the file. The lock held so far (the project opened or saved before)
                // is released first.
                ReleaseLockFile();
                _lockFile = new FileStream(lockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            }
            catch (Exception e)
            {
                errorMessage = string.Format("Could not write into file {0} - please make sure that you have write permissions to folder where project is located\n{1}",filename,e.Message);
                FlexibleMessageBox.Show(errorMessage, "Info", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the first line, which TryToLock wrote as the user name; FileShare.ReadWrite lets
        /// the read share the file with the holder's open read-write handle.
        /// </summary>
        private string GetLockedByUserName(string lockFileName)
        {
            string user = string.Empty;
            try
            {
                using (FileStream sourceStream = File.Open(lockFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader sr = new StreamReader(sourceStream))
                    {
                        user = sr.ReadLine();
                    }
                }
            }
            catch (Exception)
            {
                user = UnknownUser;
            }
            return user;
        }

        /// <summary>
        /// Full paths are compared as exact strings, so the same file spelled with different case
        /// counts as another lock.
        /// </summary>
        private bool IsFileLockedByMe(string lockFileName)
        {
            return _lockFile != null && Path.GetFullPath(_lockFile.Name) == Path.GetFullPath(lockFileName);
        }

        /// <summary>
        /// Function to load whole project from file.
        /// </summary>
        /// <param name="file"></param>
        public bool LoadProject(string path, bool bDisplayError=true)
        {
            string errormessage;
            if (LoadProject(path, true, out errormessage))
                return true;

            if (bDisplayError && !string.IsNullOrEmpty(errormessage))
                FlexibleMessageBox.ShowError(errormessage);
            return false;
        }

        /// <summary>
        /// ".vm" files bypass project loading and open in single file view. Otherwise the target is
        /// locked first, then NewProject with bLoadPending keeps that lock and skips the topic
        /// format sync. After the try block, group sync, topic sync, camera restore and the loaded
        /// events run even when loading failed, and the store is marked clean. The result is
        /// LoadPhaseTwo's, which can be false for a project that still loaded.
        /// </summary>
        public bool LoadProject(string filename, bool clearStore, out string errormessage, dgSelector eveSelector = null, string parameterfilename = "")
        {
            setSingleFileView(false);
            if (filename.ToLower().EndsWith(".vm"))
            {
                errormessage = "";
                bool res= LoadFile(filename, ref errormessage);
                progress.End();
                return res;
            }

            string file2save = filename;
            if (!TryToLock(filename, out errormessage))
                return false;

            bool bRes = true;
            NewProject(bLoadPending:true);    // creates a new topic format which may be overwritten by the stored format

            try
            {
                VdcStore store = null;
                List<string> ar_imports = null;

                // The name is set before phase one; phase one may change file2save, which becomes
                // ProjectFileName only after the loading event is raised and the store is cleared.
                SetProjectName(filename);
                if (!ProjectLoader.LoadPhaseOne(ref file2save, _serializer, out errormessage, eveSelector, out store, out ar_imports, parameterfilename))
                    throw new FileFormatException(string.IsNullOrEmpty(errormessage) ? "Project loading failed by unknown reason" : errormessage);

                if (_onProjectLoading != null)
                    _onProjectLoading(this, new ProjectLoadedEventArgs() { Filename = filename, ClearStore = clearStore });

                if (clearStore)
                    Instance.Store.Clear();

                ProjectFileName = file2save;
                bRes = ProjectLoader.LoadPhaseTwo(store, out errormessage);   // may return error that most models could not be loaded...

                // Each import listed by phase one goes through AskAndImport with a given path, so
                // no dialog appears and progress is ignored.
                if (ar_imports != null)
                {
                    foreach (string i in ar_imports)
                    {
                        Instance.AskAndImport(new ProgressCallbackIgnoreEverything(), i, "");
                    }
                }
            }
            catch (Exception e)
            {
                // On failure the lock is given up and the name cleared, so nothing later uses the
                // failed file.
                ReleaseLockFile();

                errormessage = e.Message;
                bRes = false;

                SetProjectName(null);   // do not access results from file
            }
            finally
            {
                // Always runs, so the topic format in C# is synced from the native side even when
                // loading failed. A file without a topic attribute collection syncs an empty one.
                (Instance.TopicAttributes ?? new NorleniaTopicAttributeTypeCollection(Instance)).SyncTopicFormat(false, false, null, null, false);
            }

            syncVmGroups();
            _isNewProject = false;

            progress.End();     // (progress may already have been ended, but calling again should be ok; this is guaranteed!)

            //Update Topics
            foreach (Topic t in Store.Where(x => x is Topic).Cast<Topic>())
            {
                ManagedCppSync.GetSet(t, false, (int)Topic.ETopicUpdateLevel.All);
            }

            ManagedCppSync.InvokeFunction("VdcModuleVm.VdcModuleVm.VmMainViewModel.RestoreCameraPosition", new object[0]);

            if (_onProjectLoaded != null)
                _onProjectLoaded(this, new ProjectLoadedEventArgs() { Filename = filename, ClearStore = clearStore });
            if (_onProjectLoadedPostProcess != null)
                _onProjectLoadedPostProcess(this, new ProjectLoadedPostProcessEventArgs() { Filename = filename, ClearStore = clearStore });


            UnloadPlugins();
            _isDirtyStore = false;

            return bRes;
        }

        /// <summary>
        /// Rebuilds an id from the project ids: the first as 8 hex digits, the second split into
        /// its high and low 16 bits as 4 hex digits each, then the id from character 16 onward.
        /// E.g. ids 0x1A and 0x00020003 give "0000001a00020003" plus the last 16 characters of a
        /// 32-digit id. The id must have at least 16 characters.
        /// </summary>
        public static string MakeGuidCollaborationProjectSpecific(string id)
        {
            CollaborationProjectInfo collaborationProjectInfo = CollaborationProjectInfo.CurrentProjectInfo;

            id = string.Format("{0:x8}{1:x4}{2:x4}{3}"
                , collaborationProjectInfo.GetProjectId(false)
                , collaborationProjectInfo.GetProjectId(true) / 0x10000
                , collaborationProjectInfo.GetProjectId(true) % 0x10000
                , id.Substring(16)
            );
            return id;
        }

        /// <summary>
        /// Both checks are exact, case-sensitive string tests; no collaboration info means false.
        /// </summary>
        public static bool IsProjectUnderTestSuite()
        {
            CollaborationProjectInfo collaborationProjectInfo = CollaborationProjectInfo.CurrentProjectInfo;
            if (collaborationProjectInfo == null)
                return false;
            if (collaborationProjectInfo.mainProjectName == "Testcases" && collaborationProjectInfo.projectName.StartsWith("test"))
                return true;
            return false;
        }

        /// <summary>
        /// Rewrites the ids of every topic in the store, deleted ones included, and of every topic
        /// in the collaboration deleted list.
        /// </summary>
        public static void Hack_MakeProjectCollaborationProjectSpecific()
        {
            foreach (IVdcObject obj in Instance.Store)
            {
                if (obj is Topic)
                {
                    (obj as Topic).Id = MakeGuidCollaborationProjectSpecific((obj as Topic).Id);
                }
            }

            foreach (Topic i in CollaborationProjectInfo.CurrentProjectInfo.deletedTopics)
            {
                i.Id = MakeGuidCollaborationProjectSpecific(i.Id);
            }
        }

        /// <summary>
        /// Collects screenshot file names used by viewpoints of non-deleted topics and of their
        /// comments, then deletes every file in "&lt;dir&gt;\&lt;name&gt;\Cache" not in that list.
        /// E.g. "C:\p\site.vmpx" cleans "C:\p\site\Cache". Listed names are compared with Filename
        /// values exactly as they are.
        /// </summary>
        public void ClearCacheFolder(string filepath)
        {
            List<IVdcObject> ar = Instance.Store.Where(x => x is Topic).ToList();
            List<string> filenameList = new List<string>();
            foreach (Topic ti in ar)
            {
                if ((ti.ObjectState & VdcBaseObject.ObjectStates.Deleted) > 0)
                    continue;
                      
                foreach (Viewpoint vp in ti.Viewpoints)
                {
                    if (vp.HighQualityScreenshot != null &&
                        !filenameList.Contains (vp.HighQualityScreenshot.Filename))
                        filenameList.Add(vp.HighQualityScreenshot.Filename);
                }
                foreach (Comment com in ti.Comments)
                {
                    foreach (Viewpoint vp in com.viewpoints)
                    {
                        if (vp.HighQualityScreenshot != null &&
                            !filenameList.Contains (vp.HighQualityScreenshot.Filename))
                            filenameList.Add(vp.HighQualityScreenshot.Filename);
                    }
                }
            }

            string filepathdir = Path.GetDirectoryName(filepath);
            string filepathnoext = Path.GetFileNameWithoutExtension(filepath);
            string cachepath = filepathdir + "\\" + filepathnoext + "\\Cache";

            string[] files = projectfs.GetFileList(cachepath, "*");
            if (files.Length != 0)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    if (!filenameList.Contains(files[i]))
                        projectfs.DeleteFile(cachepath + "\\" + files[i]);
                }
            }
        }

        /// <summary>
        /// Failures while deleting are swallowed, so a locked cache file is simply left in place.
        /// </summary>
        private void deleteCacheFile(string filename)
        {
                string outpath = Helpers.GetCacheFile(VdcProject.Instance.ProjectFileName, filename);
                if (projectfs.FileExists(outpath))
                {
                    try
                    {
                        projectfs.DeleteFile(outpath);
                    } catch {}
                }
        }

        /// <summary>
        /// Groups read from the stored project carry display settings; they are copied onto other
        /// groups with the same name, and the stored copies are then removed from the store. When
        /// several stored groups share a name, the last one in store order wins.
        /// </summary>
        private void syncVmGroups()
        {
            List<VdcVmGroup> groupsFromStore = new List<VdcVmGroup>();
            List<VdcVmGroup> groupsFromXml = new List<VdcVmGroup>();
            
            VdcStore store = Store;
            foreach (IVdcObject obj in store)
            {
                VdcVmGroup gr;
                if ((gr = obj as VdcVmGroup) != null)
                {
                    if (gr.IsLoadedFromStore)
                    {
                        groupsFromStore.Add(gr);
                    }
                    else
                    {
                        groupsFromXml.Add(gr);
                    }
                }
            }

            foreach (VdcVmGroup gr in groupsFromXml)
            {
                foreach (VdcVmGroup sgr in groupsFromStore)
                {
                    if (gr.Name == sgr.Name)
                    {
                        gr.HighlightColor = sgr.HighlightColor;
                        gr.IsHighlighted = sgr.IsHighlighted;
                        gr.IsVisible = sgr.IsVisible;
                        gr.ObjectState = sgr.ObjectState;
                        gr.Priority = sgr.Priority;
                        gr.Tolerance = sgr.Tolerance;
                    }
                }
            }

            foreach (VdcVmGroup sgr in groupsFromStore)
            {
                Instance.Store.Remove(sgr);
            }
        }

        /// <summary>
        /// CreateNewProject
        /// <remarks></remarks>
        /// </summary>
        /// <param name="inspectionTemplate"></param>
        public void NewProject(bool bLoadPending = false, bool bUpdateView=false, InspectionTemplate inspectionTemplate = null)
        {
            if (ProjectFileStream != null)
            {
                // Close zip file
                ProjectFileStream.Close();
                ProjectFileStream = null;
            }

            if (MagnetLiveSyncManager != null)
                MagnetLiveSyncManager.Stop();

            // The lock is released before the filesystem is closed, so the lock file of the old
            // project does not stay behind; with bLoadPending it is the lock of the project
            // being opened.
            if (!bLoadPending)
                ReleaseLockFile();
            projectfs.Close(false);    // don't delete file here: File was not removed when saving multiple times under a different name.

            // Passing false discards pending deletions without touching the files.
            CleanupCurrentProjectUnusedFiles(false);

            isVmpzLoaded.Value = false;
            Instance.Store.Clear();
            NorleniaTopicAttributeTypeCollection topicattrib = new NorleniaTopicAttributeTypeCollection(Instance);
            Instance.Store.Add(topicattrib);

            if (!bLoadPending)
                topicattrib.SyncTopicFormat(true, true, null, null, false);

            Instance.Store.ResetBindings();

            if (_onNewProjectCreating != null)
                _onNewProjectCreating(this, new EventArgs());
            ProjectFileName = null;
            ManagedCppSync.GetSet(this, false, 0);

            Configuration3dView.configuration.InitForNewProject();
            Configuration3dView.configuration.LoadGlobalConfigurationFile(false);

            CollaborationProjectInfo.CurrentProjectInfo = new CollaborationProjectInfo();
            MagnetEnterpriseProjectInfo.CurrentProjectInfo = new MagnetEnterpriseProjectInfo();

            if (bUpdateView)
                Configuration3dView.configuration.UpdateLightning();

            this.InspectionTemplate = inspectionTemplate;

            this.GeoReferencedImagesStorage = new GeoReferencedImagesStorage();
            this.InspectionFindingsStorage = new InspectionFindingsStorage();
            MagnetLiveProjectInfo = new MagnetLiveProjectInfo();
            MagnetLiveSyncManager = new SyncManager();
            MagnetLiveSyncManager.Start();

            if (_onNewProjectCreated != null)
                _onNewProjectCreated(this, new EventArgs());

            _isNewProject = true;
            _isDirtyStore = false;
        }

        /// <summary>
        /// When bRetainExistingProject is set, or any step throws, the restore block runs
        /// afterwards and puts the old filesystem, name, lock, imports and dirty flag back. A
        /// retained save therefore writes a copy while the open project stays as it was, and raises
        /// neither the saving nor the saved event.
        /// </summary>
        public bool SaveProject(string filename, bool bRetainExistingProject = false, bool bAppend = false)
        {
            bool bRes = true;
            AnyFolder oldprojectfs = projectfs;

            string oldProjectFileName = ProjectFileName;
            string cacheFolderFrom = VdcProject.Instance.GetProjectFolder("Cache", false);

            List<VdcImportBaseObject> old_imports = null;
            List<Tuple<VdcExplorableBaseObject, IVdcExplorable>> old_imports_parents = null;
            bool bOld_RetainExistingProject = bRetainExistingProject;
            bool old_isDirtyStore = _isDirtyStore;
            string orgfilename = filename;


            bool isZipSave = false;
            bool isZip = false;
            List<Tuple<object, string>> resetTheseLinksSources = new List<Tuple<object, string>>();

            string oldProjectFullFolder = GetProjectFolder("");
            // Saving a zip project under its own name targets the zip package itself, so both zip
            // flags start true.
            if (projectfs.IsZip() && ProjectFileName == orgfilename)
            {
                isZipSave = true;
                isZip = true;
                orgfilename = filename;
                filename = projectfs.FolderName;
            }

            string filenamedir = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(filenamedir) && !Directory.Exists(filenamedir))
            {
                try
                {
                    Directory.CreateDirectory(filenamedir);
                }
                catch (Exception e)
                {
                    FlexibleMessageBox.Show(string.Format("Could not create folder '{0}': {1}", filenamedir, e.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            string errorMessage;
            try
            {
                List<string> oldhiddenFiles = new List<string>();

                FileInfo fi = new FileInfo(filename);

                // A zip target counts as the same zip only when its name equals the open package.
                // The inner project file becomes "<zip>\<zip name>.vmpx", except when saving into
                // the same zip that already holds a .vmpx, whose name is kept.
                if (ZipFolder.IsZipExtension(filename))
                {
                    isZipSave = true;
                    isZip = (projectfs.FolderName == filename);
                    bool bFixFilename = !isZip;
                    if (isZip && (orgfilename == filename))
                    {
                        string[] ar = projectfs.GetFileList("", "*.vmpx");
                        if (ar.Length == 0)
                            bFixFilename = true;
                        else
                            orgfilename = filename + "\\" + Path.GetFileNameWithoutExtension(ar[0]) + ".vmpx";
                    }
                    if (bFixFilename)
                    {
                        orgfilename = filename + "\\" + Path.GetFileNameWithoutExtension(filename) + ".vmpx";
                    }
                }

                // Exporting to a new zip: texture files of materials that have a file name, are
                // used and are not duplicates are collected as paths relative to the old
                // filesystem; textures that cannot be found are listed for the user.
                if (isZipSave && !isZip)
                {
                    // Save to external zip folder: make certain that all textures are copied over (if not, user may get errors)

                    string errorInfo = "";
                    foreach (Material mat in VdcProject.Instance.GetMaterials())
                    {
                        if (string.IsNullOrEmpty(mat.filename))
                            continue;

                        if (mat.usageCount == 0)
                            continue;

                        if (mat.bDuplicated)
                            continue;

                        if (!string.IsNullOrEmpty(mat.fullpath) && oldprojectfs.FileExists(mat.fullpath))
                        {
                            string relpath = oldprojectfs.PathRelative(mat.fullpath, true);
                            oldhiddenFiles.Add(relpath);
                        }
                        else
                        {
                            if (errorInfo.Length != 0)
                                errorInfo += "\n";
                            errorInfo += "Material '" + mat.materialName + "' - missing texture file: " + mat.fullpath;
                        }
                    }

                    if (errorInfo.Length != 0)
                    {
                        FlexibleMessageBoxForm frm = new FlexibleMessageBoxForm();
                        frm.Init(null,
                        "Some of texture files are missing from model." +
                        "\n\nYou can fix this by changing project texture pathes or copying texture files into paths refrerred by project. (View > Settings)" +
                        "\nYou can ignore error and continue, but when opening this view package error message about missing textures will be prompted." +
                        "\n\nList of missing texture files:\n" + errorInfo,
                        "Warning - missing texture files",
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button2);
                        frm.button2.Text = "&Ignore";
                        // The save goes on only when the dialog returns Retry; any other result
                        // returns false before anything is written.
                        if (frm.ShowDialog2() != DialogResult.Retry)
                            return false;
                    }

                    // update html/txt/css files
                    Tuple<bool, string> linksResult = (Tuple<bool, string>)ManagedCppSync.VdcModuleVm_VdcProjectExt_call("UpdateLinks", new object[] { VdcProject.Instance, VdcProject.Instance.ProjectFileName, oldprojectfs, null, 0, resetTheseLinksSources });
                    if (!linksResult.Item1)
                        return false;
                    if (linksResult.Item2 != "")
                    {
                        if (FlexibleMessageBox.Show(null, "Project is missing some of documents. If you continue exporting package, this application will report an error about invalid links. \n\nIt's recommended for you to fix this problem. Problematic links are: \n\n" + linksResult.Item2 + "\n\nDo you still want to continue or abort ?", "Warning - missing linked files", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button3, "MissingLinkedDocuments") != DialogResult.Yes)
                            return false;
                    }
                }

                // Locking happens before any stream is closed or archive created, so a target in
                // use stops the save with nothing changed.
                if (!TryToLock(filename, out errorMessage))
                    return false;

                if (ProjectFileStream != null)
                {
                    ProjectFileStream.Close();
                    ProjectFileStream = null;
                }

                AnyFolder archive;
                // For another target, projectfs is replaced at once, opened with CreateNew, or
                // OpenOrCreate when bAppend; the old filesystem is still held in oldprojectfs.
                if (isZip)
                {
                    //saving to the same zip that we loaded from
                    archive = VdcProject.projectfs;
                }
                else
                {
                    //saving to a different file name
                    archive = new AnyFolder();
                    VdcProject.projectfs = archive;
                    archive.InitFromPath(orgfilename, bAppend ? FileMode.OpenOrCreate : FileMode.CreateNew, FileAccess.ReadWrite, true);
                }

                // Zip saves copy the material list (falling back to the vm-modeler.ini name) and
                // the explorer list into the archive's "imports" folder; when a file is missing
                // and a debugger is attached, execution breaks.
                if (isZipSave)
                {
                    string oldsubdir = "";
                    AnyFolder oldFolder = VdcProject.GetMaterialListPath(ref oldsubdir, oldprojectfs);
                    string materialFileFrom = Path.Combine(oldsubdir, "vdc-materials.ini");
                    if (!oldFolder.FileExists(materialFileFrom))
                        materialFileFrom = Path.Combine(oldsubdir, "vm-modeler.ini");
                    if (oldFolder.FileExists(materialFileFrom))
                    {
                        archive.CreateFolder("imports");
                        FSUtils.CopyFile(oldFolder.fs, archive.fs, materialFileFrom, "imports\\vdc-materials.ini");
                    }
                    else if (System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();

                    string explorerFileFrom = Path.Combine(oldsubdir, "vdc-explorer.ini");
                    if (oldFolder.FileExists(explorerFileFrom))
                    {
                        if (!archive.FolderExists("imports"))
                            archive.CreateFolder("imports");
                        FSUtils.CopyFile(oldFolder.fs, archive.fs, explorerFileFrom, "imports\\vdc-explorer.ini");
                    }
                    else if (System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();
                }

                // Folder-to-folder save: imports under the old project's MagnetEnterprise or
                // ProjectLocal folder are copied into the new project folder and repointed. E.g.
                // "C:\p\site\ProjectLocal\m.vm" saved as "D:\q\new.vmpx" becomes
                // "D:\q\new\ProjectLocal\m.vm". Files missing on disk keep their old path.
                if (!isZipSave /*<- from zip to zip */ && !oldprojectfs.IsZip()/*<- from native*/ && oldProjectFullFolder != "")
                {
                    foreach (IVdcObject child in VdcProject.Instance.Store)
                    {
                        VdcImportBaseObject ib = child as VdcImportBaseObject;
                        if (ib != null)
                        {
                            string fn = ib.Filename;
                            string oldProjectFolderPrefix = oldProjectFullFolder + "\\";
                            if (fn.StartsWith(oldProjectFolderPrefix))
                            {
                                string relstrip = fn.Substring(oldProjectFolderPrefix.Length);
                                if (relstrip.StartsWith("MagnetEnterprise") || relstrip.StartsWith("ProjectLocal"))
                                {
                                    string newPathX = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename), relstrip);
                                    string newPathD = Path.GetDirectoryName(newPathX);
                                    if (!archive.FolderExists(newPathD))
                                        archive.CreateFolder(newPathD);
                                    if (File.Exists(fn))
                                    {
                                        FSUtils.CopyFile(oldprojectfs.fs, archive.fs, fn, newPathX);
                                        ib.Filename = newPathX;
                                    }
                                }
                            }
                        }
                    }
                }


                ProjectFileName = orgfilename;

                if (_onProjectSaving != null)
                {
                    if (!bRetainExistingProject)
                        _onProjectSaving(this, new ProjectSavedEventArgs() { Filename = filename });
                }

                ManagedCppSync.InvokeFunction("VdcModuleVm.VdcModuleVm.VmMainViewModel.SaveCameraPosition", new object[0]);
                ClearCacheFolder(filename);

                if (isZipSave && !isZip)
                {
                    Tuple<bool, string> linksResult = (Tuple<bool, string>)ManagedCppSync.VdcModuleVm_VdcProjectExt_call("UpdateLinks", new object[] { VdcProject.Instance, oldProjectFileName, oldprojectfs, archive, 1, resetTheseLinksSources });
                    bRes = linksResult.Item1;
                }

                // Exporting to a new zip replaces all imports with one vm import named
                // "imports\<name>.vm" (e.g. "pkg" gives "imports\pkg.vm"): imports are removed,
                // children reparented silently, and the active view written into the archive under
                // that name. Retained saves keep the removed imports and old parents for restore.
                if (bRes && isZipSave && ! isZip)
                {
                    IVdcImportFactory vmFactory = VdcProject.Instance.ImportFactories.Where(x => x.Id == "vm").FirstOrDefault();

                    if (vmFactory != null)
                    {
                        if (bRetainExistingProject)
                        {
                            old_imports = new List<VdcImportBaseObject>();
                            old_imports_parents = new List<Tuple<VdcExplorableBaseObject, IVdcExplorable>>();
                        }

                        IVdcImport vmFakeInstance = vmFactory.CreateNewImport();
                        string dummyname = "imports\\" + Path.GetFileNameWithoutExtension(filename) + ".vm";
                        vmFakeInstance.Filename = dummyname;

                        for (int i = 0; i < VdcProject.Instance.Store.Count; i++)
                        {
                            IVdcObject child = VdcProject.Instance.Store[i];
                            if (child != null && child is VdcImportBaseObject)
                            {
                                VdcImportBaseObject del = child as VdcImportBaseObject;
                                if (bRetainExistingProject)
                                {
                                    old_imports.Add(del);
                                }
                                VdcProject.Instance.Store.Remove(del);
                                // Steps back after a removal so the item that moved into this
                                // index is not skipped.
                                i--;
                            }
                        }

                        foreach (IVdcObject child in VdcProject.Instance.Store)
                        {
                            VdcExplorableBaseObject expChild = null;
                            VdcImportBaseObject expParent = null;
                            if (child is VdcExplorableBaseObject)
                                expChild = (VdcExplorableBaseObject)child;

                            if (expChild != null && expChild.Parent is VdcImportBaseObject)
                                expParent = (VdcImportBaseObject)expChild.Parent;
                            if (expParent != null)
                            {
                                if (bRetainExistingProject)
                                    old_imports_parents.Add(new Tuple<VdcExplorableBaseObject, IVdcExplorable>(expChild, expParent));
                                expChild.SetParentSilent(vmFakeInstance as IVdcExplorable);
                            }
                        }

                        VdcProject.Instance.Store.AddSilent(vmFakeInstance);

                        using (Stream stream = archive.Open(dummyname, FileMode.Create, FileAccess.Write))
                        {
                            ManagedCppSync.InvokeFunction("vm-viewer.VidLibManaged.VMFile.SaveActiveViewToStream", new object[] { stream, bVmIsCompressed });
                        }
                    }
                }

                if (bRes)
                {
                    // ProjectLoader.Save reports failure as a non-empty string, which is shown and
                    // turns bRes false.
                    string saveError = ProjectLoader.Save(orgfilename, _serializer, ProjectFileVersionNumber, fi, isZip);
                    if (saveError != "")
                    {
                        bRes = false;
                        MessageBox.Show("Could not save the file: " + saveError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                // The flag is cleared only when the steps so far succeeded; on the restore path it
                // is set again from old_isDirtyStore.
                if (bRes)
                    _isDirtyStore = false;

                // For a zip save, ProjectFileStream is set by ProjectLoader.Save once it writes the
                // file; it is closed here before the archive is committed.
                if (isZipSave && ProjectFileStream != null)
                {
                    ProjectFileStream.Close();
                    ProjectFileStream = null;
                }

                if (isZipSave && !isZip)
                {
                    // The result of copying files from the old filesystem to the new one, with the
                    // texture paths gathered above, replaces bRes from here on.
                    bRes = FSUtils.CopyFiles(oldprojectfs.fs, projectfs.fs, "*", oldhiddenFiles, "Textures", true, null, "");
                }

                // The cache folder is copied only when the old project had one and the new
                // location differs.
                if (bRes && cacheFolderFrom != "")
                {
                    string cacheFolderTo = GetProjectFolder("Cache", true);
                    if (cacheFolderTo != cacheFolderFrom)
                    {
                        List<string> cacheFiles = oldprojectfs.GetFileList(cacheFolderFrom, "*.*", "").ToList();
                        bRes = FSUtils.CopyFiles(oldprojectfs, projectfs, cacheFiles, cacheFolderFrom, cacheFolderTo);
                    }
                }

                // A zip is committed only when every step succeeded; otherwise a new, half-written
                // package is closed and deleted, and the open package keeps what it had on disk.
                if (isZipSave)
                {
                    if (bRes)
                    {
                        projectfs.Save();
                    }
                    else if (!isZip)
                    {
                        projectfs.Close(false);
                        File.Delete(filename);
                    }
                }

                // The old filesystem is closed unless the save is retained or went into the same
                // zip.
                if (!bOld_RetainExistingProject && !isZip)
                    oldprojectfs.Close(false);
            }
            catch (Exception e)
            {
                bRes = false;
                // Forcing the retain flag makes the restore block below undo every change made so
                // far.
                bOld_RetainExistingProject = true;// triggers restoring

                if (e.Message.Length != 0)
                {
                    FlexibleMessageBox.Show(null, "Could not save project '" + filename + "':\n" + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            if (bOld_RetainExistingProject)
            {
                // The old lock was released when the target was locked, so the restore re-locks
                // the old project by its user-facing name.
                ManagedCppSync.VdcModuleVm_VdcProjectExt_call("UpdateLinks", new object[] { VdcProject.Instance, null, null, null, 2, resetTheseLinksSources });


                if (ProjectFileStream != null)
                {
                    // Close zip file
                    ProjectFileStream.Close();
                    ProjectFileStream = null;
                }
                if (projectfs != oldprojectfs)
                    projectfs.Close(false);
                projectfs = oldprojectfs;

                ProjectFileName = oldProjectFileName;
                string projectFilename = GetProjectFilename();
                if (projectFilename != null)
                {
                    TryToLock(projectFilename, out errorMessage);
                }

                // Every import currently in the store is removed and the saved ones are added back
                // silently, then children get their old parents.
                if (old_imports != null)
                {
                    for (int i = 0; i < VdcProject.Instance.Store.Count; i++)
                    {
                        IVdcObject child = VdcProject.Instance.Store[i];
                        if (child != null && child is VdcImportBaseObject)
                        {
                            VdcImportBaseObject del = child as VdcImportBaseObject;
                            VdcProject.Instance.Store.Remove(del);
                        }
                    }
                    foreach (VdcImportBaseObject del in old_imports)
                    {
                        VdcProject.Instance.Store.AddSilent(del);
                    }
                    old_imports = null;
                }
                if (old_imports_parents != null)
                {
                    foreach (Tuple<VdcExplorableBaseObject, IVdcExplorable> o in old_imports_parents)
                    {
                        o.Item1.SetParentSilent(o.Item2);
                    }
                }
                _isDirtyStore = old_isDirtyStore;
            }


            if (_onProjectSaved != null && !bRetainExistingProject)
            {
                _onProjectSaved(this, new ProjectSavedEventArgs() { Filename = GetProjectFilename() });
            }

            // The zip flag follows whichever filesystem is active after save or restore.
            isVmpzLoaded.Value = projectfs.IsZip();

            ManagedCppSync.GetSet(this, false, 0);
            _isNewProject = false;
            // Queued files are deleted only after a successful save under the same name; saving
            // under a new name just clears the queue.
            if (bRes && !bRetainExistingProject)
            {
                CleanupCurrentProjectUnusedFiles(oldProjectFileName == ProjectFileName); // don't remove any files when saving file under a different name
            }
            return bRes;
        }

        /// <summary>
        /// Filesystem place for MaterialList-EXE-reg-HKCU-regfile
        /// </summary>

        public static string UserTextureLibraryPath
        {
            get
            {
                string tmp = RegistryHelper.GetApplicationRegValue("UserDir" + ApplicationFeatures.Instance.GetApplicationNameInRegistry());
                if (!string.IsNullOrEmpty(tmp))
                    return tmp;

                // Project modeler stores them in "<UserDirLibraries>\Data"
                tmp = RegistryHelper.GetApplicationRegValue("UserDirLibraries");
                if (!string.IsNullOrEmpty(tmp))
                    return Path.Combine(tmp, "..");
                return "";
            }
        }

        /// <summary>
        /// Common Explorer "imports" directory path, or null if not defined under the registry.
        /// </summary>

        public static string UserCommonExplorerPath
        {
            get
            {
                return RegistryHelper.GetApplicationRegValue("UserDirCommonExplorer");
            }
        }



        /// <summary>
        /// Returns the folder that holds the material list
        /// </summary>
        /// <returns></returns>
        public static AnyFolder GetMaterialListPath(ref string subdir, AnyFolder oldProjectfs)
        {
            if (FSUtils.bootfromfs.IsZip())
            {
                _userTextureLibraryPath.fs = FSUtils.bootfromfs.fs;
                subdir = "imports";
                return _userTextureLibraryPath;
            }

            if (oldProjectfs.IsZip())
            {
                _userTextureLibraryPath.fs = oldProjectfs.fs;
                subdir = "imports";
                return _userTextureLibraryPath;
            }

            subdir = "";
            string tmp = UserTextureLibraryPath;
            if (!Directory.Exists(tmp))
                return FSUtils.GetExeFolder(ref subdir);

            _userTextureLibraryPath.fs = new LocalFolder(tmp);
            return _userTextureLibraryPath;
        }

        private IVdcImportFactory GetHandlerBasedOnOpenFileDialog(OpenFileDialog fd, string file)
        {
            // all formats are handled based on extensions
            return GetFactoryBasedOnExtension(file);
        }
        /// <summary>
        /// Returns the factory that supports the specified file extension.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private IVdcImportFactory GetFactoryBasedOnExtension(string file)
        {
            IVdcImportFactory res = null;
            // First selection is the decision about file extension only
            string ext = Path.GetExtension(file).Replace(".", "").ToLower();   // remove "." and make lowercase
            var factlist = ImportFactories.Where(x => x.Extensions.Contains(ext)).ToList();
            if (factlist.Count() == 1)
                // Only one factory found (hopefully), don't have to check further
                res = factlist.First();
            else if (factlist.Count() > 1)
            {
                // More than one factory was found! (since this is wanted in some situations)
                // Make the second selection based on AskCompatibility()
                List<IVdcImportFactory> factlist2 = factlist.Where(x => x.AskCompatibility(file)).ToList();

                if (factlist2.Count == 0)
                {
                    // More than one factory found in the same assembly
                    // We need to tell which one is the best fit
                    bool bFirstTakes = true;
                    foreach (IVdcImportFactory fact in factlist)
                    {
                        if (fact.GetType().Name != factlist[0].GetType().Name)
                        {
                            bFirstTakes = false;
                            break;
                        }
                    }
                    if (bFirstTakes)
                        res = factlist[0];
                }

                if (factlist2.Count > 0)
                {
                    // Second selection gave results
                    // factlist2[0] is selected, remaining items can be normally ignored
                    res = factlist2[0];
                }

            }
            return res;
        }

        /// <summary>
        /// Ask the factories to build the extension list.
        /// </summary>
        /// <returns></returns>
        public OpenFileDialog BuildImportFileDialog()
        {
            OpenFileDialog fd = new OpenFileDialog();
            fd.Title = VdcLocalization.Resources.Import_file;
            fd.Multiselect = true;

            fd.Filter = BuildFileFilterString();

            return fd;
        }

        /// <summary>
        /// E.g. factories "A" (a) and "B" (b) give "All supported file
        /// formats|*.a;*.b|A|*.a|B|*.b|All Files (*.*)|*.*". The "5dMsProject" factory is left out
        /// of its own entry in the sample viewer, but its extensions stay in the combined entry.
        /// </summary>
        private string BuildFileFilterString()
        {
            List<string> plainExtensions = new List<string>();
            ImportFactories.ForEach(delegate(IVdcImportFactory x)
            {
                plainExtensions.AddRange(x.Extensions);
            });
            List<string> modExtensions = new List<string>();
            plainExtensions.ForEach(delegate(string x)
            {
                modExtensions.Add("*." + x);
            });

            string filter = "All supported file formats|" + String.Join(";", modExtensions.Distinct());
            // Unify all types
            List<string> extLists = new List<string>();
            foreach (IVdcImportFactory fact in ImportFactories)
            {
                if (fact.Id == "5dMsProject" && VdcApplicationInfo.MainApplication == VdcRandelin.LicenseManagerBaseClass.kMainApplication.kSampleViewer)
                    continue;
                List<string> exts = new List<string>();
                fact.Extensions.ForEach(delegate(string x)
                {
                    exts.Add("*." + x);
                });
                extLists.Add(fact.Description + "|" + String.Join(";", exts));
            }
            string filter2 = String.Join("|", extLists);
            return String.Join("|", filter, filter2, "All Files (*.*)|*.*");
        }

        /// <summary>
        /// Plugins loading
        /// </summary>
        private void LoadTypesWithMef()
        {
            string NAME = "";
            try
            {
                AggregateCatalog catalog = new AggregateCatalog();
                var container = new CompositionContainer(catalog);

                var batch = new CompositionBatch();

                batch.AddPart(this);

                catalog.Catalogs.Add(new AssemblyCatalog(Assembly.GetExecutingAssembly()));
                System.IO.FileInfo fi = new FileInfo(Application.ExecutablePath);
                bool bWantSketch = ApplicationFeatures.Instance.EnableSketchExtensions;

                foreach (System.IO.FileInfo fi2 in fi.Directory.GetFiles("vdc*.dll"))
                {
                    if (!bWantSketch)
                        if (fi2.Name == "VdcModuleSketch.dll")
                            continue;
                    if (System.IO.Path.GetFileNameWithoutExtension(fi2.Name).ToLower().EndsWith("mod") || fi2.Name.ToLower().StartsWith("vdcribbon"))
                        continue;
                    NAME = fi2.FullName;
                    catalog.Catalogs.Add(new DirectoryCatalog(fi2.DirectoryName, fi2.Name));
                }

                container.Compose(batch);
            }
            catch (Exception e)
            {
                if (e is System.Reflection.ReflectionTypeLoadException)
                {
                    System.Reflection.ReflectionTypeLoadException fl = e as System.Reflection.ReflectionTypeLoadException;
                    if (fl != null)
                    {
                        Exception[] le = fl.LoaderExceptions;
                        if (le != null)
                        {
                            string tmp;
                            if (Environment.Is64BitProcess)
                                tmp = "64 bit process" + "\r\n";
                            else
                                tmp = "32 bit process" + "\r\n";

                            for (int i = 0; i < le.Count(); i++)
                            {
                                tmp += "\r\n" + le[i];
                            }
                            // NAME holds the last DLL added to the catalog, which is not
                            // necessarily the one whose types failed, since composition runs after
                            // every DLL is added.
                            MessageBox.Show(tmp + "\r\n" + ("Failed to load plugin:") + NAME);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Deletes all files from current project folder that
        /// has been flagged as unused by project modifications.
        /// </summary>
        /// <param name="bSaveProject">
        /// If true, flagged files will be removed (the function
        /// executes for example after project save). If false,
        /// the list of flagged files is cleared without deleting
        /// (the function executes for example after project clean).
        /// </param>
        private void CleanupCurrentProjectUnusedFiles(bool bSaveProject)
        {
            if (filesDeletedSinceLastSave == null)
                return;
            if (!bSaveProject)
            {
                filesDeletedSinceLastSave.Clear();
                return;     // don't actually delete the files now (probably files are used in the current project already anyway)
            }

            if (projectfs == null || projectfs.IsZip())
                return;

            foreach (string file in filesDeletedSinceLastSave)
            {
                if (File.Exists(file))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }
            }
            foreach (string file in filesDeletedSinceLastSave)
            {
                string path = Path.GetDirectoryName(file);
                if (Directory.Exists(path))
                {
                    if (Directory.GetFiles(path, "*", SearchOption.AllDirectories).Length == 0)
                    {
                        try
                        {
                            Directory.Delete(path, true);
                        }
                        catch { }
                    }
                }
            }

            filesDeletedSinceLastSave.Clear();

        }

        /// <summary>
        /// Dispose all the actions we have done.
        /// </summary>
        public void Dispose()
        {
            CleanupCurrentProjectUnusedFiles(false);

            foreach (IVdcObject child in VdcProject.Instance.Store)
            {
                if (child != null && child is VdcImportBaseObject)
                {
                    (child as VdcImportBaseObject).Dispose();
                }
            }
            if (_tempPath != null)
            {
                try
                {
                    LocalFolder.Instance.DeleteFolder(_tempPath, true);
                }
                catch (Exception)
                {
                }
                _tempPath = null;
            }
            ReleaseLockFile();
        }

        /// <summary>
        /// E.g. "C:\p\site.vmpx" gives "C:\p\site.lock".
        /// </summary>
        private string GetLockFileName(string projectFileName)
        {
            string lockFileName = Path.ChangeExtension(Path.GetFileName(projectFileName), LockFileExt);
            return Path.Combine(Path.GetDirectoryName(projectFileName), lockFileName);
        }

        /// <summary>
        /// Errors are ignored.
        /// </summary>
        private void ReleaseLockFile()
        {
            if (_lockFile == null)
            {
                return;
            }

            try
            {
                string name = _lockFile.Name;
                _lockFile.Dispose();
                File.Delete(name);
            }
            catch (Exception)
            {
                //  nothing to do
            }
            _lockFile = null;
        }


        /// <summary>
        /// Initializes Inspection Tool objects.
        /// </summary>
        private void InitializeInspectionToolObjects()
        {
            GeoReferencedImagesStorage = new GeoReferencedImagesStorage();
            InspectionFindingsStorage = new InspectionFindingsStorage();
        }




        /// <summary>
        /// Names are unique and sorted, so groups sharing a name appear once; with
        /// bPickOnlyVisible, hidden groups are skipped.
        /// </summary>
        public List<string> GetGroupNames(bool bPickOnlyVisible)
        {
            var ar = Store.Where(x => x is VdcVmGroup).Cast<VdcVmGroup>().ToList();
            if (bPickOnlyVisible)
                ar = ar.Where(x => x.IsVisible).ToList();

            List<string> names = new List<string>();
            foreach (VdcVmGroup current in ar)
            {
                if (names.IndexOf(current.Name) == -1)
                    names.Add(current.Name);
            }
            names.Sort();
            return names;
        }

        /// <summary>
        /// Picks one of two fixed help addresses by testing ApplicationManufacturer for a fixed
        /// substring.
        /// </summary>
        public static string getHelpURL()
        {
            if (ApplicationFeatures.Instance.ApplicationManufacturer.Contains("magnet", true))
                return "https://support.vendor.example";
            else
                return "http://userguide.vendor.example";
        }

    }
}
