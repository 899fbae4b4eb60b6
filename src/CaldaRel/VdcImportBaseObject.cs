/*
 * Describes an imported file whose explorer name comes from its path: Filename is stored in a
 * NotifyObject, and Name reads and writes through it. LastImportedFileName follows Filename
 * whenever the path exists on disk. Dispose deletes any temporary file attached to the import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using VdcObjects;
using System.Xml.Serialization;

namespace CaldaRel
{
    public class VdcImportBaseObject : VdcExplorableBaseObject, IVdcImport, IDisposable
    {
        public VdcImportBaseObject() : base()
        {
            _filename = new NotifyObject<string>("", ()=>Filename, this, RaisePropertyChanged);
            Loaded = true;
        }

        /// <summary>
        /// Returns the base type even when it is called on a subclass.
        /// </summary>
        public IVdcImport New()
        {
            return new VdcImportBaseObject();
        }

        #region Internal notifier objects
        private NotifyObject<string> _filename;
        #endregion

        /// <summary>
        /// Both accessors update LastImportedFileName only when the path exists, so it keeps the
        /// last existing path after Filename is set to a missing one. The getter checks again, so a
        /// file created later is picked up on the next read.
        /// </summary>
        [XmlSerializeAsRelativePathAttribute(bSerializeAsRelativePathAttribute: true)]
        public virtual string Filename
        {
            get
            {
                if (File.Exists(_filename.Value))
                {
                    if (LastImportedFileName != _filename.Value)
                    {
                        LastImportedFileName = _filename.Value;
                    }
                }
                return _filename.Value;
            }
            set {
                _filename.Value = value;
                if (File.Exists(_filename.Value))
                {
                    if (LastImportedFileName == null)
                    {
                        LastImportedFileName = _filename.Value;
                    }
                    else
                    {
                        if (LastImportedFileName != _filename.Value)
                        {
                            LastImportedFileName = _filename.Value;
                        }
                    }
                }
            }
        }

        [XmlIgnore]
        public string LastImportedFileName { get; set; }

        [XmlIgnoreVdcSerializer(true)]
        public override string Name
        {
            get
            {
                return Path.GetFileName(Filename);
            }
            set
            {
                Filename = value;
            }
        }

        [XmlIgnore]
        public virtual NotifyObject<string> FilenameNotify
        {
            get { return _filename; }
        }

        [XmlIgnore]
        public virtual string PluginType { get; set; }
        public virtual string Parameters { get; set; }

        [XmlIgnore]
        public virtual System.Type ResultType
        {
            get
            {
                return this.GetType();
            }
        }

        public bool Loaded
        {
            get;
            set;
        }

        [XmlIgnore]
        public string TempFile;

        [XmlIgnore]
        public List<VdcVmGroup> Groups;

        public override void DoAtProjectSave()
        {
        }

        public override string ToString()
        {
            return "Imported file: '"+Filename+"' (class "+GetType().ToString()+")";
        }

        /// <summary>
        /// Deletion errors are swallowed and TempFile is cleared either way, so a second Dispose
        /// does nothing.
        /// </summary>
        public void Dispose()
        {
            if(TempFile!=null)
            {
                try { FSUtilsNS.LocalFolder.Instance.DeleteFile(TempFile); } catch (Exception) { }
                TempFile = null;
            }
        }
    }
}
