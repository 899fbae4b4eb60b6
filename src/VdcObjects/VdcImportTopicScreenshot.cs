using System;
using System.ComponentModel.Composition;
using System.Xml.Serialization;

namespace VdcObjects
{
    /// <summary>
    /// Allows to add pictures to the topic
    /// </summary>
    [Export(typeof(CaldaRel.IVdcImport))]
    public class VdcImportTopicScreenshot : CaldaRel.VdcBaseObject, CaldaRel.IVdcImport
    {
        private CaldaRel.NotifyObject<string> _filename;

        public VdcImportTopicScreenshot()
        {
            // Filename starts as an empty string, and change notifications are raised through this
            // object's RaisePropertyChanged.
            _filename = new CaldaRel.NotifyObject<string>("", () => Filename, this, RaisePropertyChanged);
        }

        #region IVdcImport

        /// <summary>Creates a new instance of this importer</summary>
        public CaldaRel.IVdcImport New()
        {
            // Each call returns a fresh importer with an empty Filename, so instances never share
            // state.
            return new VdcImportTopicScreenshot();
        }

        /// <summary>File to import</summary>
        [CaldaRel.XmlSerializeAsRelativePath(true)]
        public virtual string Filename
        {
            get
            {
                return _filename.Value;
            }
            set
            {
                _filename.Value = value;
            }
        }

        /// <summary>
        /// Kept out of XML so that only Filename itself is written to the project file.
        /// </summary>
        [XmlIgnore]
        public virtual CaldaRel.NotifyObject<string> FilenameNotify
        {
            get
            {
                return _filename;
            }
        }

        /// <summary>Type of the data to be imported. PluginTypes.None if provided by the import object via plugin interface</summary>
        [XmlIgnore]
        public virtual string PluginType { get; set; }

        /// <summary>Optional parameters</summary>
        [XmlIgnore]
        public virtual string Parameters { get; set; }

        /// <summary>After the last sucessfull import: Contains the typeof(result)</summary>
        [XmlIgnore]
        public virtual Type ResultType
        {
            get
            {
                // The result type is always this importer's own runtime type.
                return GetType();
            }
        }

        #endregion

        public override bool Equals(object obj)
        {
            // Null or an argument of another type is not equal. Two importers count as equal when
            // their filenames match.
            VdcImportTopicScreenshot other = obj as VdcImportTopicScreenshot;
            if (other == null || other._filename.Value != _filename.Value) return false;
            return true;
        }
    }
}
