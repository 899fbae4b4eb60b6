/*
 * Base class for objects with an identity. The constructor takes one new id from the project and
 * uses it for both Id and VersionId. Any later property change other than VersionId itself
 * replaces VersionId with a new GUID, so VersionId changes with every edit. OriginalId can be set
 * only once.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CaldaRel
{
  public class VdcUniqueBaseObject : VdcBaseObject, IVdcUnique
  {
    #region public.properties.and.methods
    public VdcUniqueBaseObject()
    {
      string newId = VdcProject.GetNewObjectId();
      _id = new NotifyObject<string>(newId, () => Id, this, RaisePropertyChanged, null, null);
      _versionid = new NotifyObject<string>(newId, () => VersionId, this, RaisePropertyChanged, null, null);
      // The handler is subscribed after both values are set, so setting them in the constructor
      // does not change VersionId.
      PropertyChanged += VdcUniqueBaseObject_PropertyChanged;
    }

    [XmlAttribute("id")]
    [Browsable(false)]
    public string Id
    {
      get { return _id.Value; }
      set { _id.Value = value; }
    }

    [XmlAttribute("originalid")]
    [Browsable(false)]
    public string OriginalId
    {
      // The first set, or the first read, fixes the value and later sets are ignored. A read
      // before any set copies the current Id.
      get
      {
        if (_originalId == null)
          _originalId = Id;
        return _originalId;
      }
      set
      {
        if (_originalId == null)
          _originalId = value;
      }
    }

    [XmlAttribute("versionid")]
    [Browsable(false)]
    public string VersionId
    {
      get { return _versionid.Value; }
      set { _versionid.Value = value; }
    }
    #endregion

    #region private.properties.and.methods
    private void VdcUniqueBaseObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Skipping VersionId's own change prevents the new value from triggering another
      // regeneration. The "N" format is 32 hex digits with no hyphens.
      if (e.PropertyName != Helpers.GetPropertyName<string>(() => VersionId, this))
        _versionid.Value = Guid.NewGuid().ToString("N");
    }

    private NotifyObject<string> _id;
    private string _originalId;
    private NotifyObject<string> _versionid;
    #endregion
  }
}
