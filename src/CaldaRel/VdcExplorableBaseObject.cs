/*
 * Gives explorer items a name, a parent link, and visibility, highlight, selection, handled and
 * active flags, each stored in a NotifyObject that reports changes through RaisePropertyChanged.
 * Setting Parent moves the visibility and highlight subscriptions from the old parent to the new
 * one, so later parent values are copied down. Each copy goes through the child's own notifier, so
 * the change reaches further descendants that follow it the same way. A new object is its own
 * parent and never subscribes to itself.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Windows.Forms;

namespace CaldaRel
{
    public class VdcExplorableBaseObject : VdcUniqueBaseObject, IVdcExplorable
    {
        public VdcExplorableBaseObject()
        {
            // Each notifier gets its initial value, an expression naming the property, this object
            // as owner and RaisePropertyChanged as the callback; the parent starts as the object
            // itself.
            _parentId = new NotifyObject<string>("", () => ParentId, this, RaisePropertyChanged);
            _parent = new NotifyObject<IVdcExplorable>(this, () => Parent, this, RaisePropertyChanged);
            _name = new NotifyObject<string>("", () => Name, this, RaisePropertyChanged);
            _isVisible = new NotifyObject<bool>(true, () => IsVisible, this, RaisePropertyChanged);
            _sortKey = new NotifyObject<string>("", () => SortKey, this, RaisePropertyChanged);
            _isHighlighted = new NotifyObject<bool>(false, () => IsHighlighted, this, RaisePropertyChanged);
            _highlightColor = new NotifyObject<Color>(Color.FromArgb(255, 0, 0), () => HighlightColor, this, RaisePropertyChanged);
            _isSelected = new NotifyObject<bool>(false, () => IsSelected, this, RaisePropertyChanged);
            _isHandled = new NotifyObject<bool>(false, () => IsHandled, this, RaisePropertyChanged);
            _isActive = new NotifyObject<bool>(false, () => IsActive, this, RaisePropertyChanged);
        }

        [XmlIgnore]
        public IntPtr obj;

        #region Internal notifier objects
        private NotifyObject<string> _parentId;
        private NotifyObject<IVdcExplorable> _parent;
        private NotifyObject<string> _name;
        private NotifyObject<bool> _isVisible;
        private NotifyObject<string> _sortKey;
        private NotifyObject<bool> _isHighlighted;
        private NotifyObject<System.Drawing.Color> _highlightColor;
        private NotifyObject<bool> _isSelected;
        private NotifyObject<bool> _isHandled;
        private NotifyObject<bool> _isActive;
        #endregion

        #region IVdcExplorable Members
        [XmlIgnore]
        public virtual string ParentId
        {
            get
            {
                return _parentId.Value;
            }
            set
            {
                _parentId.Value = value;
            }
        }

        public virtual IVdcExplorable Parent
        {
            get
            {
                return _parent.Value;
            }
            set
            {
                // Old handlers are removed before the value changes, because the unsubscribe
                // helper reads the current Parent; the new parent is subscribed only when it is
                // non-null. ParentId is copied from the new parent's Id, so assigning null leaves
                // ParentId at its previous value.
                if (_parent.Value != null)
                {
                    UnsubscribeParentEvents();
                }
                _parent.Value = value;
                if (_parent != null)
                {
                    if (value != null)
                    {
                        SubscribeParentEvents();
                    }
                }
                if (_parent.Value != null)
                {
                    _parentId.Value = _parent.Value.Id;
                }
            }
        }
        /// <summary>
        /// Replaces the parent value directly, without moving subscriptions or updating ParentId;
        /// handlers stay attached to the parent last set through Parent, while they read values
        /// from this new one.
        /// </summary>
        public void SetParentSilent(IVdcExplorable val)
        {
            _parent.Value = val;
        }

        [XmlAttribute("name")]
        public virtual string Name
        {
            get
            {
                return _name.Value;
            }
            set
            {
                _name.Value = value;
            }
        }

        /// <summary>
        /// Treats Name as a slash-separated path: the getter returns the text after the last '/',
        /// so "a/b/c" gives "c", and the setter keeps the prefix, so setting "d" on "a/b/c" makes
        /// Name "a/b/d". Without a slash the whole Name is read or replaced.
        /// </summary>
        [XmlIgnore]
        public virtual string DisplayName
        {
            get
            {
                int l = Name.LastIndexOf("/");
                if (l >= 0)
                {
                    return Name.Substring(l + 1);
                }
                else
                {
                    return Name;
                }
            }
            set
            {
                int l = Name.LastIndexOf("/");
                if (l >= 0)
                {
                    Name = Name.Substring(0, l + 1) + value;
                }
                else
                {
                    Name = value;
                }
            }
        }

        [XmlAttribute("isVisible")]
        public virtual bool IsVisible
        {
            get
            {
                return _isVisible.Value;
            }
            set
            {
                _isVisible.Value = value;
            }
        }

        /// <summary>
        /// Exposes the notifier itself so child items can attach to visibility changes, as
        /// SubscribeParentEvents does.
        /// </summary>
        [XmlIgnore]
        public virtual NotifyObject<bool> IsVisibleNotify
        {
            get { return _isVisible; }
        }
 
        [XmlAttribute("sortKey")]
        public virtual string SortKey
        {
            get
            {
                return _sortKey.Value;
            }
            set
            {
                _sortKey.Value = value;
            }
        }

        [XmlAttribute("isHighlighted")]
        public virtual bool IsHighlighted
        {
            get { return _isHighlighted.Value; }
            set { _isHighlighted.Value = value; }
        }

        [XmlIgnore]
        public virtual NotifyObject<bool> IsHighlightedNotify
        {
            get { return _isHighlighted; }
        }

        [XmlElement("highlightColor")]
        public virtual Color HighlightColor
        {
            get { return _highlightColor.Value; }
            set { _highlightColor.Value = value; }
        }

        [XmlAttribute("isSelected")]
        public virtual bool IsSelected
        {
            get { return _isSelected.Value; }
            set { _isSelected.Value = value; }
        }

        [XmlIgnore]
        public virtual bool IsHandled
        {
            get { return _isHandled.Value; }
            set { _isHandled.Value = value; }
        }

        public virtual bool IsActive
        {
            get { return _isActive.Value; }
            set { _isActive.Value = value; }
        	
        }

        [XmlIgnore]
        public virtual NotifyObject<bool> IsSelectedNotify
        {
            get { return _isSelected; }
        }

        [XmlIgnore]
        public string IdForExplorer
        {
            get { return Id; }
        }

        #endregion

        #region Parent events handling
        /// <summary>
        /// The self-parent check matters because a new object's Parent is itself, and subscribing
        /// would make it follow its own values. Both PropertyChanged and PropertyNotChanged are
        /// handled, so even assigning the parent an unchanged value pushes it to the child again.
        /// </summary>
        private void SubscribeParentEvents()
        {
            if (Parent == this)
            {
                return;
            }
            Parent.IsVisibleNotify.PropertyChanged += FollowParentVisibility;
            Parent.IsVisibleNotify.PropertyNotChanged += FollowParentVisibility;
            Parent.IsHighlightedNotify.PropertyChanged += FollowParentHighlight;
            Parent.IsHighlightedNotify.PropertyNotChanged += FollowParentHighlight;
 
        }

        /// <summary>
        /// Mirrors SubscribeParentEvents and must run while Parent still holds the old parent,
        /// which the Parent setter ensures.
        /// </summary>
        private void UnsubscribeParentEvents()
        {
            if (Parent == this)
            {
                return;
            }
            Parent.IsVisibleNotify.PropertyChanged -= FollowParentVisibility;
            Parent.IsVisibleNotify.PropertyNotChanged -= FollowParentVisibility;
            Parent.IsHighlightedNotify.PropertyChanged -= FollowParentHighlight;
            Parent.IsHighlightedNotify.PropertyNotChanged -= FollowParentHighlight;
        }

        /// <summary>
        /// Copies the parent's current value instead of reading the event args; assigning IsVisible
        /// fires this item's own notifier, so its followers update in turn.
        /// </summary>
        private void FollowParentVisibility(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsVisible = Parent.IsVisible;
        }

        private void FollowParentHighlight(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsHighlighted = Parent.IsHighlighted;
        }
        #endregion

        /// <summary>
        /// Nothing extra is done at project save for this type.
        /// </summary>
        public override void DoAtProjectSave()
        {
        }

        /// <summary>
        /// Produces, for example, "Group: 'x' (class CaldaRel.VdcImportedNode)", with the runtime
        /// class name.
        /// </summary>
        public override string ToString()
        {
            return "Group: '"+Name+"' (class "+GetType().ToString()+")";
        }
    }
}
