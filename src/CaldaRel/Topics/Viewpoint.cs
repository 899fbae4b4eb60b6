/*
 * Represents a saved view: a camera keyframe, clip planes, per-object visibilities, a small
 * screenshot and an optional high-quality screenshot. XML serialization writes the small
 * screenshot as a Base64 PNG string and skips the live Image and the request field. Screenshot,
 * HighQualityScreenshot and VmRequest are stored in NotifyObject wrappers that are given
 * RaisePropertyChanged. The constructor creates these wrappers before any property can be read.
 * Activating or updating the view is forwarded by name through ManagedCppSync.VdcModuleVm_call,
 * with this instance as an argument.
 */
namespace CaldaRel.Topics
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;

    using System.Xml;
    using System.Xml.Serialization;
    using VdcObjects;

    [Serializable]
    public class Viewpoint : VdcUniqueBaseObject, ICloneable
    {
        #region Constructors and Destructors

        /// <summary>
        /// Each new instance, including one made by XML deserialization or Clone, starts with a
        /// fresh Guid as Id, an empty visibility list and null screenshots.
        /// </summary>
        public Viewpoint()
        {
            ObjectVisibilities = new ObservableBindingList<ObjectVisibility>();

            _screenshot = new NotifyObject<Image>(null, () => Screenshot, this, RaisePropertyChanged);
            _highQualityScreenshot = new NotifyObject<VdcImportTopicScreenshot>(null, () => HighQualityScreenshot, this, RaisePropertyChanged);
            _vmRequestNotifier = new NotifyObject<VmRequestType>(VmRequestType.kNone, () => VmRequest, this, RaisePropertyChanged);

            Id = Guid.NewGuid().ToString();
        }

        #endregion

        #region Public Properties

        [XmlArray("objectVisibilities", IsNullable = true)]
        public ObservableBindingList<ObjectVisibility> ObjectVisibilities { get; set; }

        [XmlElement("camera")]
        public KeyFrame Camera { get; set; }
        
        [XmlElement("clipplanes", IsNullable = true)]
        public string ClipPlanes { get; set; }

        [XmlElement("liveDbId")]
        public int LiveDbId { get; set; }

        [XmlIgnore]
        public Image Screenshot
        {
            get
            {
                return _screenshot.Value;
            }
            set
            {
                _screenshot.Value = value;
            }
        }

        [XmlIgnore]
        public NotifyObject<Image> ScreenshotNotify
        {
            get
            {
                return _screenshot;
            }
        }

        /// <summary>
        /// Raw DateTime ticks, which Modified reads back as a DateTime.
        /// </summary>
        public long ScreenShotTimeTick { get; set; }

        [XmlIgnore]
        private DateTime Modified
        {
            get
            {
                return new DateTime(ScreenShotTimeTick);
            }
        }

        [XmlElement("screenshot")]
        public string ScreenshotAsString
        {
            get
            {
                return Helpers.ImageToBase64String(Screenshot, ImageFormat.Png);
            }

            // Assigns through Screenshot, so the notifier sees the new image when it is set during
            // deserialization.
            set
            {
                Screenshot = Helpers.Base64StringToImage(value);
            }
        }

        // Default high quality screenshot.
        [XmlElement("highQualityScreenshot")]
        public VdcImportTopicScreenshot HighQualityScreenshot
        {
            get
            {
                return _highQualityScreenshot.Value;
            }
            set
            {
                _highQualityScreenshot.Value = value;
            }
        }

        /// <summary>
        /// Returns an empty string when there is no high-quality screenshot. Otherwise it returns
        /// that screenshot's file name resolved through Helpers.GetCacheFile against the current
        /// project's file name.
        /// </summary>
        public string GetHighQualityScreenshotPath()
        {
            if (HighQualityScreenshot == null)
            {
                return "";
            }

            return Helpers.GetCacheFile(VdcProject.Instance.ProjectFileName, HighQualityScreenshot.Filename);
        }

        #endregion

        #region Notifyier

        private NotifyObject<Image> _screenshot;
        private NotifyObject<VdcImportTopicScreenshot> _highQualityScreenshot;

        private NotifyObject<VmRequestType> _vmRequestNotifier;

        #endregion

        #region Non Serialized Public Members

        /// <summary>
        /// Each nonzero member is a distinct single bit.
        /// </summary>
        public enum VmRequestType
        {
            kNone = 0x0,
            kRestoreView = 0x2,
            kRestoreGroupStates = 0x4,
            kSaveGroupStates = 0x10
        }

        [XmlIgnore]
        public VmRequestType VmRequest { get { return _vmRequestNotifier.Value; } set { _vmRequestNotifier.Value = value; } }

        #endregion

        #region Methods

        public void ActivateViewpoint(bool bSetCameraPosition, bool bSetGroupVisibilities, bool bUpdateView = true)
        {
            ManagedCppSync.VdcModuleVm_call("ActivateViewpoint", this, bSetCameraPosition, bSetGroupVisibilities, bUpdateView);
        }

        public bool UpdateViewpoint(bool bSaveView, bool bSaveHighQualitySnapshoot, bool bSaveGroupStates)
        {
            // The unboxing cast needs the call to return a boxed bool; null or any other type
            // throws.
            return (bool)ManagedCppSync.VdcModuleVm_call("UpdateViewpoint", this, bSaveView, bSaveHighQualitySnapshoot, bSaveGroupStates);
        }

        #endregion

        /// <summary>
        /// Compares Camera and Screenshot with the == operator. The Viewpoint overload differs: it
        /// compares coordinates, file names and the encoded image.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            var vp = obj as Viewpoint;
            if (vp == null) return false;
            return Camera == vp.Camera &&
                Screenshot == vp.Screenshot;
        }

        /// <summary>
        /// Matches on Id alone, ignoring the view contents.
        /// </summary>
        public bool Equals(string id)
        {
            if (Id == id) return true;
            return false;
        }

        /// <summary>
        /// Compares the six camera values, the high-quality screenshot file name and the Base64
        /// form of the screenshot. Separate Image objects therefore match when they encode to the
        /// same string.
        /// </summary>
        public bool Equals(Viewpoint vp)
        {
            if (Camera.LX == vp.Camera.LX &&
                Camera.LY == vp.Camera.LY &&
                Camera.LZ == vp.Camera.LZ &&
                Camera.X == vp.Camera.X &&
                Camera.Y == vp.Camera.Y &&
                Camera.Z == vp.Camera.Z &&
                HighQualityScreenshot.Filename == vp.HighQualityScreenshot.Filename &&
                ScreenshotAsString == vp.ScreenshotAsString)
                return true;
            return false;
        }

        /// <summary>
        /// Hides the base Clone rather than overriding it, so a call through a base-typed reference
        /// does not reach this version. Id is not copied, so the clone keeps the fresh Guid from
        /// the constructor.
        /// </summary>
        public new object Clone()
        {
            // HighQualityScreenshot is shared by reference, not copied. The screenshot is copied,
            // so the clone owns a separate Image.
            return new Viewpoint
            {
                Camera = Camera?.Clone() as KeyFrame,
                ClipPlanes = ClipPlanes,
                GenCount = GenCount,
                HighQualityScreenshot = this.HighQualityScreenshot,
                MergedOut = MergedOut,
                ObjectState = ObjectState,
                ObjectVisibilities = ObjectVisibilities.Clone() as ObservableBindingList<ObjectVisibility>,
                Screenshot = (Image)Screenshot?.Clone(),
                ScreenShotTimeTick = ScreenShotTimeTick,
            };
        }

        /// <summary>
        /// The display text comes from TopicSync.GetShortName.
        /// </summary>
        public override string ToString()
        {
            return TopicSync.GetShortName(this, false);
        }
    }
}
