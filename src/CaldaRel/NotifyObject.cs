/*
 * Wraps a single value so that setting it raises PropertyChanging before the change and
 * PropertyChanged after it, both with a fixed property name and a chosen sender object. It can
 * also log each new value, with the current user name, into a history list. Static switches in
 * NotifyObjectGlobalEventSettings turn each kind of event, and list change events, on or off for
 * the whole process.
 */
using System;
using System.ComponentModel;
using CaldaRel.Undo;

namespace CaldaRel
{
    class EmptyClassTemplate
    {

    }

    /// <summary>
    /// Process-wide switches read by NotifyObject.Value, ObservableBindingList.OnListChanged and
    /// VdcBaseObject.GenCount; setting a flag to false silences that kind of event for every
    /// instance at once.
    /// </summary>
    public class NotifyObjectGlobalEventSettings
    {
        public static int nUpdateClients = 0; // how many client want this info
        public static bool InvokeListChangedEvents = true;
        public static bool InvokePropertyNotChangedEvents = true;
        public static bool InvokePropertyChangingEvents = true;
        public static bool InvokePropertyChangedEvents = true;

        public static bool UpdateVersionID = true;
    }

    [Serializable]
    public class NotifyObject<T> : INotifyPropertyChanged, INotifyPropertyChanging
    {
        private T _val;
        VdcPropertyValueHistoryList<T> _valueHistoryList = null;

        public delegate void PropertyNotChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e);


        private string _propertyName = "";

        /// <summary>
        /// Passed as sender in all three events, so handlers see the owning object rather than this
        /// wrapper. It is not serialized, so it is null after deserialization until set again.
        /// </summary>
        [NonSerialized]
        public object sender;

        /// <summary>
        /// Constructor.
        /// </summary>
        public NotifyObject()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="val">Value of variable.</param>
        public NotifyObject(T val, string PropertyName = "", object sender = null, PropertyChangedEventHandler PropertyChanged = null, PropertyChangingEventHandler PropertyChanging = null, PropertyNotChangedEventHandler PropertyNotChanged = null)
        {
            _val = val;
            this._propertyName = PropertyName;
            this.sender = sender;

            // Adding a null handler to an event does nothing, so the optional handler parameters
            // can be left out.
            this.PropertyChanged += PropertyChanged;
            this.PropertyChanging += PropertyChanging;
            this.PropertyNotChanged += PropertyNotChanged;
        }

        public NotifyObject(T val, System.Linq.Expressions.Expression<Func<T>> Property, object sender = null, PropertyChangedEventHandler PropertyChanged = null, PropertyChangingEventHandler PropertyChanging = null, PropertyNotChangedEventHandler PropertyNotChanged = null)
            : this(val, "", sender, PropertyChanged, PropertyChanging, PropertyNotChanged)
        {
            // The name comes from the property expression, through Helpers.GetPropertyName, and
            // replaces the empty string passed to the chained constructor.
            _propertyName = Helpers.GetPropertyName(Property, sender);
        }

        public NotifyObject(eTrackHistory trackHistory, T val, System.Linq.Expressions.Expression<Func<T>> Property, object sender = null, PropertyChangedEventHandler PropertyChanged = null, PropertyChangingEventHandler PropertyChanging = null, PropertyNotChangedEventHandler PropertyNotChanged = null)
            : this(val, "", sender, PropertyChanged, PropertyChanging, PropertyNotChanged)
        {
            _propertyName = Helpers.GetPropertyName(Property, sender);
            // Creating the history list up front makes every later accepted set of Value append an
            // entry.
            _valueHistoryList = new VdcPropertyValueHistoryList<T>();
        }


        public VdcPropertyValueHistoryList<T> GetHistoryValueList()
        {
            if (_valueHistoryList == null)
            {
                return null;
            }

            return _valueHistoryList;
        }

        public void SetHistoryValueList(VdcPropertyValueHistoryList<T> value)
        {
            _valueHistoryList = value;
        }

        /// <summary>
        /// Track history
        /// </summary>
        /// <param name="value">new value</param>
        public void TrackHistory(T value, string bywhom = "")
        {
            // Creates the history list on first use.
            if (_valueHistoryList == null)
            {
                _valueHistoryList = new VdcPropertyValueHistoryList<T>();
            }

            if (bywhom == "")
            {
                _valueHistoryList.Add(Environment.UserName, value);
            }
            else
            {
                _valueHistoryList.Add(bywhom, value);
            }
            this.Value = value;
        }

        /// <summary>
        /// Variable's value.
        /// </summary>
        public T Value
        {
            get
            {
                return _val;
            }
            set
            {
                // A set counts as unchanged only when the old value is not null and both values
                // implement IEquatable<T> and compare equal; then only PropertyNotChanged fires,
                // and every other case is treated as a change. Example: for int, setting 5 over 5
                // raises PropertyNotChanged, while a reference type without IEquatable<T> raises
                // the change events even for the same instance.
                if (_val != null && value is IEquatable<T> && _val is IEquatable<T> && (_val as IEquatable<T>).Equals(value))
                {
                    if (PropertyNotChanged != null && NotifyObjectGlobalEventSettings.InvokePropertyNotChangedEvents)
                        PropertyNotChanged(sender, new PropertyChangedEventArgs(_propertyName));
                    return;
                }
                {
                    if (PropertyChanging != null && NotifyObjectGlobalEventSettings.InvokePropertyChangingEvents)
                        PropertyChanging(sender, new PropertyChangingEventArgs(_propertyName));

                    // The history entry is written before the new value is stored, between the
                    // Changing and Changed events.
                    if (_valueHistoryList != null)
                    {
                        _valueHistoryList.Add(Environment.UserName, value);
                    }

                    _val = value;

                    if (PropertyChanged != null && NotifyObjectGlobalEventSettings.InvokePropertyChangedEvents)
                        PropertyChanged(sender, new PropertyChangedEventArgs(_propertyName));
                }
            }
        }

        public override string ToString()
        {
            return _val.ToString();
        }

        //implicit operator
        public static implicit operator T(NotifyObject<T> a)
        {
            return a._val;
        }

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Handlers are not serialized, so a deserialized instance starts with no subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        [field: NonSerialized]
        public event PropertyChangingEventHandler PropertyChanging;
        [field: NonSerialized]
        public event PropertyNotChangedEventHandler PropertyNotChanged;
        #endregion
    }


}
