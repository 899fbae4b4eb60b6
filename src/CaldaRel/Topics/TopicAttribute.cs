/*
 * Models one named, typed attribute of a Topic, plus a comparer that orders comments by their
 * Posted value. The attribute keeps three value slots (text, number, date), each in a
 * NotifyObject, and Type picks which slot GetValue, Value and GetValueAsString read. The property
 * setters and the server setters share one pattern: compare with the stored value, record history,
 * store, call ValueUpdated, then makeOwnerDirty. ValueUpdated stamps Modified and may refresh the
 * native 3D view, and makeOwnerDirty flags the owning Topic. SetValue parses text input for a
 * chosen type. Dates are held in UTC and converted to local time only by DateValueLocal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CaldaRel.Geometry;
using CaldaRel.Undo;

using System.Xml.Serialization;
using System.Drawing.Imaging;
using System.Globalization;
using Microsoft.Win32;
using System.Drawing.Design;
using System.Linq.Expressions;

namespace CaldaRel.Topics
{
    /// <summary>
    /// Orders comments by ascending Posted value, so a list sorted with it runs from the earliest
    /// posted entry to the latest.
    /// </summary>
    class commentComparer : IComparer<Comment>
    {
        /// <summary>
        /// Returns a negative, zero or positive value as Posted.CompareTo does; a null x throws
        /// because x is dereferenced directly.
        /// </summary>
        public int Compare(Comment x, Comment y)
        {
            return x.Posted.CompareTo(y.Posted);
        }
    }

    
    /// <summary>
    /// A value attached to a Topic whose slot in use is chosen by Type; the other two slots keep
    /// whatever they last held.
    /// </summary>
    public class TopicAttribute : VdcBaseObject
    {
        /// <summary>
        /// Back-reference to the owning topic, kept out of XML and the property grid; when it is
        /// null, ValueUpdated and makeOwnerDirty do nothing.
        /// </summary>
        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
        public Topic _owner;

        /// <summary>
        /// Selects which of the three value slots is the live one.
        /// </summary>
        NotifyObject<TopicAttribute.Types> _valueType;
        NotifyObject<string> _name;
        NotifyObject<string> _stringValue;
        NotifyObject<DateTime?> _dateValue;
        NotifyObject<double?> _doubleValue;
        /// <summary>
        /// Receives the previous date on each change made through the DateValue setter; no other
        /// method shown adds to it.
        /// </summary>
        List<DateTime?> _dateValueHistory = new List<DateTime?>();
        /// <summary>
        /// Receives an entry on each change made through DoubleValue (tagged with the OS user name)
        /// or SetDoubleValueFromServer (tagged "server").
        /// </summary>
        VdcPropertyValueHistoryList<double?> _doubleValueHistory = new VdcPropertyValueHistoryList<double?>();

        /// <summary>
        /// Set by nothing in this class; it is separate from Modified.
        /// </summary>
        public DateTime creationDate { get; set; }
        

        /// <summary>
        /// Builds an unowned Text attribute with an empty name, an empty string value and null
        /// number and date.
        /// </summary>
        public TopicAttribute()
        {
            _owner = null;

            _name = new NotifyObject<string>(
                "", () => this.Name,
                this, RaisePropertyChanged);

            _stringValue = new NotifyObject<string>(
                eTrackHistory.kTrackHistoryYes,
                String.Empty, () => StringValue,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _doubleValue = new NotifyObject<double?>(
                eTrackHistory.kTrackHistoryYes,
                null, () => DoubleValue,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _dateValue = new NotifyObject<DateTime?>(
                eTrackHistory.kTrackHistoryYes,
                null, () => DateValueLocal,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _valueType = new NotifyObject<TopicAttribute.Types>(
                TopicAttribute.Types.Text, () => this.Type,
                this, RaisePropertyChanged, RaisePropertyChanging);

        }

        /// <summary>
        /// Same defaults as the parameterless constructor, but bound to owner so that later changes
        /// mark it dirty.
        /// </summary>
        public TopicAttribute(Topic owner)
        {
            _owner = owner;

            _name = new NotifyObject<string>(
                "", () => this.Name,
                this, RaisePropertyChanged);

            _stringValue = new NotifyObject<string>(
                eTrackHistory.kTrackHistoryYes,
                String.Empty, () => StringValue,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _doubleValue = new NotifyObject<double?>(
                eTrackHistory.kTrackHistoryYes,
                null, () => DoubleValue,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _dateValue = new NotifyObject<DateTime?>(
                eTrackHistory.kTrackHistoryYes,
                null, () => DateValueLocal,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _valueType = new NotifyObject<TopicAttribute.Types>(
                TopicAttribute.Types.Text, () => this.Type,
                this, RaisePropertyChanged, RaisePropertyChanging);
        }

        /// <summary>
        /// Takes only the name, the type and the Modified stamp from topicAttribute; the text slot
        /// starts empty and the number and date slots start null, whatever the source holds.
        /// </summary>
        public TopicAttribute(Topic owner, TopicAttribute topicAttribute)
        {
            _owner = owner;

            _name = new NotifyObject<string>(
                topicAttribute.Name, () => this.Name,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _stringValue = new NotifyObject<string>(
                eTrackHistory.kTrackHistoryYes,
                String.Empty, () => StringValue,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _doubleValue = new NotifyObject<double?>(
                eTrackHistory.kTrackHistoryYes,
                null, () => DoubleValue,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _dateValue = new NotifyObject<DateTime?>(
                eTrackHistory.kTrackHistoryYes,
                null, () => DateValueLocal,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _valueType = new NotifyObject<TopicAttribute.Types>(
                topicAttribute._valueType.Value, () => this.Type,
                this, RaisePropertyChanged, RaisePropertyChanging);

            // Carries over the source's timestamp so the copy does not look freshly edited.
            Modified = topicAttribute.Modified; 
        }
        
        /// <summary>
        /// Creates a Number attribute; the text slot is empty and the date slot is null.
        /// </summary>
        public TopicAttribute(Topic owner, string sname, double? value)
        {
            _owner = owner;

            _name = new NotifyObject<string>(
                sname, () => this.Name,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _doubleValue = new NotifyObject<double?>(
                eTrackHistory.kTrackHistoryYes,
                value, () => DoubleValue,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _valueType = new NotifyObject<TopicAttribute.Types>(
                TopicAttribute.Types.Number, () => this.Type,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _stringValue = new NotifyObject<string>(
                eTrackHistory.kTrackHistoryYes,
                String.Empty, () => StringValue,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _dateValue = new NotifyObject<DateTime?>(
                eTrackHistory.kTrackHistoryYes,
                null, () => DateValueLocal,
                this, RaisePropertyChanged, RaisePropertyChanging);
        }

        /// <summary>
        /// Creates a Date attribute; value goes straight into the date slot with no conversion, so
        /// it is taken as the stored UTC value.
        /// </summary>
        public TopicAttribute(Topic owner, string sname, DateTime? value)
        {
            _owner = owner;

            _name = new NotifyObject<string>(
                sname, () => this.Name,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _valueType = new NotifyObject<TopicAttribute.Types>(
                TopicAttribute.Types.Date, () => this.Type,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _doubleValue = new NotifyObject<double?>(
                eTrackHistory.kTrackHistoryYes,
                null, () => DoubleValue,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _stringValue = new NotifyObject<string>(
                eTrackHistory.kTrackHistoryYes,
                String.Empty, () => StringValue,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _dateValue = new NotifyObject<DateTime?>(
                eTrackHistory.kTrackHistoryYes,
                value, () => DateValueLocal,
                this, RaisePropertyChanged, RaisePropertyChanging);
        }

        /// <summary>
        /// Creates a Text attribute holding svalue.
        /// </summary>
        public TopicAttribute(Topic owner, string sname, string svalue)
        {
            _owner = owner;

            _name = new NotifyObject<string>(
                sname, () => this.Name,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _stringValue = new NotifyObject<string>(
                eTrackHistory.kTrackHistoryYes,
                svalue, () => StringValue,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _valueType = new NotifyObject<TopicAttribute.Types>(
                TopicAttribute.Types.Text, () => this.Type,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _doubleValue = new NotifyObject<double?>(
                eTrackHistory.kTrackHistoryYes,
                null, () => DoubleValue,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _dateValue = new NotifyObject<DateTime?>(
                eTrackHistory.kTrackHistoryYes,
                null, () => DateValueLocal,
                this, RaisePropertyChanged, RaisePropertyChanging);

        }

        /// <summary>
        /// Sets every slot and the type explicitly, as when an attribute is rebuilt from stored
        /// data; tvalue is stored as given, in the UTC form DateValue uses.
        /// </summary>
        public TopicAttribute(Topic owner, string sname, double? dvalue, string svalue, DateTime? tvalue, TopicAttribute.Types valuetype)
        {
            _owner = owner;

            _name = new NotifyObject<string>(
                sname, () => this.Name,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _stringValue = new NotifyObject<string>(
                eTrackHistory.kTrackHistoryYes,
                svalue, () => StringValue,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _doubleValue = new NotifyObject<double?>(
                eTrackHistory.kTrackHistoryYes,
                dvalue, () => DoubleValue,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _dateValue = new NotifyObject<DateTime?>(
                eTrackHistory.kTrackHistoryYes,
                tvalue, () => DateValueLocal,
                this, RaisePropertyChanged, RaisePropertyChanging);

            _valueType = new NotifyObject<TopicAttribute.Types>(
                valuetype, () => this.Type,
                this, RaisePropertyChanged, RaisePropertyChanging);

        }
     
        /// <summary>
        /// Brings all three value slots and the type in line with source, returning true if at
        /// least one differed. Each differing slot fires its own ValueUpdated and makeOwnerDirty,
        /// so several differences cause several refreshes.
        /// </summary>
        public bool CopyValueFromIfDifferent(CaldaRel.Topics.TopicAttribute source, bool fromserver)
        {
            bool changed = false;

            // The left side is the raw UTC value; the right side casts the source's NotifyObject
            // to get its date.
            if (DateValue != (DateTime?)source._dateValue)
            {
                // Server updates go through the From-server setters so their history entries are
                // tagged "server" rather than recorded as user edits.
                if (fromserver)
                    SetDateValueFromServer(source.DateValue);
                else
                    DateValue = source.DateValue;
                changed = true;
            }

            if (DoubleValue != source.DoubleValue)
            {
                if (fromserver)
                    SetDoubleValueFromServer(source.DoubleValue);
                else
                    DoubleValue = source.DoubleValue;
                changed = true;
            }

            if (StringValue != source.StringValue)
            {
                if (fromserver)
                    SetStringValueFromServer(source.StringValue);
                else
                    StringValue = source.StringValue;
                changed = true;
            }

            // The type is copied last and goes through the Type setter whether or not the change
            // came from the server; it keeps no history.
            if (Type != source.Type)
            {
                Type = source.Type;
                changed = true;
            }

            return changed;
        }
        
        /// <summary>
        /// Changing the type only marks the owner dirty; it does not call ValueUpdated, so Modified
        /// and the 3D view are not refreshed.
        /// </summary>
        public TopicAttribute.Types Type
        {
            get { return _valueType.Value; }
            set
            {
                if (_valueType.Value != value)
                {
                    _valueType.Value = value;
                    makeOwnerDirty();
                }
            }
        }
        /// <summary>
        /// Reads the slot chosen by Type through the NotifyObject's own ToString; a Types value
        /// outside the three named members yields null.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string Value
        {
            get {
                switch (_valueType.Value)
                {
                    case Types.Date:
                        return _dateValue.ToString();
                    case Types.Text:
                        return _stringValue.ToString();
                    case Types.Number:
                        return _doubleValue.ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// Enum.Parse is case-sensitive and also accepts numeric text, so "Number" and "1" both
        /// give Types.Number. An unknown name throws ArgumentException and null throws
        /// ArgumentNullException.
        /// </summary>
        public void setTypeFromString(string _type)
        {
            Type = (CaldaRel.Topics.TopicAttribute.Types)Enum.Parse(typeof(CaldaRel.Topics.TopicAttribute.Types), _type);
        }

        /// <summary>
        /// Sets the Dirty flag on the owner once, leaving other state flags as they are. The
        /// owner's Modified is restamped on every call.
        /// </summary>
        private void makeOwnerDirty()
        {
            if (this._owner != null)
            {
                // Indicates that the document needs updating...
                if (!this._owner.ObjectState.HasFlag(ObjectStates.Dirty))
                {
                    this._owner.ObjectState |= ObjectStates.Dirty;
                }
                this._owner.Modified = DateTime.UtcNow;
            }
        }
        
        
        /// <summary>
        /// Renaming marks the owner dirty but does not call ValueUpdated, so the attribute's own
        /// Modified stays unchanged.
        /// </summary>
        public string Name
        {
            get
            {
                return _name.Value;
            }
            set
            {
                if (_name.Value != value)
                {
                    _name.Value = value;
                    makeOwnerDirty();
                }
            }
        }

        

        /// <summary>
        /// Combines name and type, e.g. "Weight" of type Number gives "Weight_Number". Two
        /// attributes with the same name but different types therefore get different ids.
        /// </summary>
        public string Id
        {
            get
            {
                return _name.Value+"_"+_valueType.Value.ToString();
            }
        }

        [Browsable(false)]
        public int LiveDbId { get; set; }

        /// <summary>
        /// On change, the new value is recorded in history with an empty source tag before it is
        /// stored.
        /// </summary>
        public string StringValue
        {
            get
            {
                return _stringValue.Value;
            }
            set
            {
                if (_stringValue.Value != value)
                {
                    _stringValue.TrackHistory(value, "");
                    _stringValue.Value = value;
                    ValueUpdated();
                    makeOwnerDirty();
                }

                // Runs even when the value is unchanged, so assigning the same string to an owned
                // attribute still restamps Modified.
                if (this._owner != null)
                {
                    this.Modified = DateTime.UtcNow;
                }
                
            }
        }

        /// <summary>
        /// Writes the current text into the history with an empty source tag, without changing it.
        /// </summary>
        public void TrackHistory_StringValue()
        {
            _stringValue.TrackHistory((string)this._stringValue, "");
        }

        /// <summary>
        /// Exposes only the text slot's history; the number and date histories are kept elsewhere.
        /// </summary>
        public VdcPropertyValueHistoryList<string> ValueHistory()
        {
            return _stringValue.GetHistoryValueList();
        }

        /// <summary>
        /// Like the StringValue setter but tags the history entry "server", and it does not restamp
        /// Modified when the value is unchanged.
        /// </summary>
        public void SetStringValueFromServer(string value)
        {
            if (_stringValue.Value != value)
            {
                _stringValue.TrackHistory(value, "server");
                _stringValue.Value = value;
                ValueUpdated();
                makeOwnerDirty();
            }
        }




        /// <summary>
        /// Parses value into the slot of forceAsType, which picks the slot but never changes Type.
        /// Returns true on success and false on parse failure. If bThrowIfError is set it throws
        /// instead, and if msgBoxIfError is set a message box comes first. None of the branches
        /// record history or call makeOwnerDirty.
        /// </summary>
        public bool SetValue(TopicAttribute.Types? forceAsType, string value, bool bRequireValidValue = true, bool bThrowIfError = false, bool msgBoxIfError = false, bool bBroadCastToNative = true, bool bUseOsCulture = false)
        {
            string error = "";
            // A null type means the value is parsed as the attribute's current type.
            if (forceAsType == null)
                forceAsType = this._valueType.Value;

            switch (forceAsType)
            {
                // Text is stored as given, with no parsing, and ValueUpdated runs even when the
                // text is unchanged.
                case Types.Text:
                    this._stringValue.Value = value;
                    ValueUpdated(bBroadCastToNative);
                    break;
                case Types.Date:
                    DateTime dt = DateTime.MinValue;
                    // Null or empty text clears the date; ValueUpdated only fires if a date was
                    // actually set.
                    if (string.IsNullOrEmpty(value))
                    {
                        if (_dateValue.Value != null)
                        {
                            _dateValue.Value = null;
                            ValueUpdated(bBroadCastToNative);
                        }
                        return true;
                    }
                    
                    // Input is read in the application's culture unless bUseOsCulture asks for the
                    // OS culture, so the same text may parse to different days.
                    CultureInfo cultureInfo = ApplicationFeatures.CurrentApplicationCultureInfo;
                    if (bUseOsCulture)
                        cultureInfo = ApplicationFeatures.CurrentOsCultureInfo;

                    // The parsed local time is stored in UTC, as DateValueLocal does.
                    if (DateTime.TryParse(value, cultureInfo, DateTimeStyles.None, out dt))
                    {
                        _dateValue.Value = VdcLocalizableDateTime.LocalToUtc(dt);
                        ValueUpdated(bBroadCastToNative);
                    }
                    else
                        error = "Invalid date / time value: '" + value + "'";
                    break;
                case Types.Number:
                    // Special code to deal with the litteral case because we want to be able to parse "1,29" as well as "1.29"
                    // but the .net TryParse depends on the current culture where either , or . is considered as the same...
                    string numberText = value;
                    if (numberText == null)
                        numberText = "";
                    // Commas become dots before an invariant parse, so " 3,5\n" becomes "3.5" and
                    // then 3.5. Input with a thousands separator, such as "1,000.5", becomes
                    // "1.000.5" and fails.
                    numberText = numberText.Replace(",", ".");
                    numberText = numberText.TrimStart(new char[] { ' ', '\t' });
                    numberText = numberText.TrimEnd(new char[] { ' ', '\t', '\n' });
                    // Blank input, including null or whitespace-only text, clears the number and
                    // counts as success.
                    if (numberText == "")
                    {
                        _doubleValue.Value = null;
                        ValueUpdated(bBroadCastToNative);
                        return true;
                    }
                    else
                    {
                        Double dv = 0;
                        // NumberStyles.Any with the invariant format accepts signs, exponents and
                        // surrounding white space once the dot is the decimal separator.
                        if (Double.TryParse(numberText, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out dv))
                        {
                            _doubleValue.Value = dv;
                            ValueUpdated(bBroadCastToNative);
                            return true;
                        }
                        else
                            error = "Value '" + value + "' is not a valid numerical value";
                    }
                    break;
            }

            // Only the Date and Number branches can set error; Text always ends here with success.
            if (error != "")
            {
                if (msgBoxIfError)
                    FlexibleMessageBoxNS.FlexibleMessageBox.Show(error, "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                if (bThrowIfError)
                    throw new Exception(error);
                else
                    return false;
            }
                
            return true;

        }






        /// <summary>
        /// Raw stored date, in UTC; use DateValueLocal for the local-time view.
        /// </summary>
        public DateTime? DateValue
        {
            get
            { return _dateValue.Value; }
            set
            {
                if (_dateValue.Value != value)
                {
                    // Records the old value before overwriting, in a plain list separate from the
                    // NotifyObject history used by SetDateValueFromServer.
                    _dateValueHistory.Add((DateTime?)this._dateValue);
                    _dateValue.Value = value;
                    ValueUpdated();
                    makeOwnerDirty();
                }
            }
        }

        /// <summary>
        /// Records the incoming value in the NotifyObject history tagged "server", rather than in
        /// _dateValueHistory.
        /// </summary>
        public void SetDateValueFromServer(DateTime? value)
        {
            if (_dateValue.Value != value)
            {
                _dateValue.TrackHistory(value, "server");
                _dateValue.Value = value;
                ValueUpdated();
                makeOwnerDirty();
            }

        }
        /// <summary>
        /// Converts between local time and the stored UTC value on every access. Writes through
        /// here keep no history.
        /// </summary>
        [XmlIgnore]
        public DateTime? DateValueLocal
        {
            get
            {
                return VdcLocalizableDateTime.UtcToLocal(_dateValue.Value);
            }
            set
            {
                // The comparison uses the converted value, so setting the local equivalent of the
                // current UTC date changes nothing.
                if (_dateValue.Value != VdcLocalizableDateTime.LocalToUtc(value))
                {
                    _dateValue.Value = VdcLocalizableDateTime.LocalToUtc(value);
                    ValueUpdated();
                    makeOwnerDirty();
                }
            }
        }

        /// <summary>
        /// Stores the number and records the previous value in _doubleValueHistory, tagged with the
        /// OS user name.
        /// </summary>
        public double? DoubleValue
        {
            get
            { return _doubleValue.Value; }
            set
            {
                if (_doubleValue.Value != value)
                {
                    // The cast reads the value before it changes, so the history keeps what was
                    // replaced.
                    _doubleValueHistory.Add(Environment.UserName, (double?)this._doubleValue);
                    this._doubleValue.Value = value;
                    ValueUpdated();
                    makeOwnerDirty();
                }
            }
        }

        /// <summary>
        /// Text form for editing: null shows as an empty string, and other values are formatted in
        /// the current culture.
        /// </summary>
        [XmlIgnore]
        public string DoubleValueAsString
        {
            get
            { return _doubleValue.Value == null ? "" : _doubleValue.Value.ToString(); }
            set
            {
                // Parses as Number without throwing; invalid text shows a message box and leaves
                // the stored number unchanged.
                SetValue(Types.Number, value, false, false, true);
            }
        }

        /// <summary>
        /// Unlike the DoubleValue setter, this records the new incoming value, tagged "server",
        /// rather than the one being replaced.
        /// </summary>
        public void SetDoubleValueFromServer(double? value)
        {
            if (_doubleValue.Value != value)
            {
                _doubleValueHistory.Add("server", value);
                this._doubleValue.Value = value;
                ValueUpdated();
                makeOwnerDirty();
            }
        }



        /// <summary>
        /// Compares names ordinally and is case-sensitive; a null ta throws.
        /// </summary>
        public bool HasEqualNameAndTypeWith(TopicAttribute ta)
        {
            if (this.Name == ta.Name && this.Type == ta.Type)
                return true;

            return false;
        }
        /// <summary>
        /// Returns the live slot boxed, giving null when that slot is empty. Dates come back in
        /// local time, not the stored UTC.
        /// </summary>
        public object GetValue()
        {
            switch (_valueType.Value)
            {
                case Types.Text:
                    return _stringValue.Value;
                case Types.Number:
                    return _doubleValue.Value;
                case Types.Date:
                    return this.DateValueLocal;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Get the value of the attribute as a string
        /// Dates will be formatted with the the OS culture information 
        /// (not application culture information that is used when entering values)
        /// </summary>
        /// <returns></returns>
        public string GetValueAsString()
        {
            switch (_valueType.Value)
            {
                case Types.Text:
                    return _stringValue.Value;
                case Types.Number:
                    // A null number gives an empty string here, because Nullable.ToString returns
                    // "" when there is no value.
                    return _doubleValue.Value.ToString();
                case Types.Date:
                    if (this.DateValueLocal.HasValue == false)
                        return null;
                    // "d" is the short-date pattern, so only the day is shown and the time of day
                    // is dropped.
                    return this.DateValueLocal.Value.ToString("d", ApplicationFeatures.CurrentOsCultureInfo);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The members have the implicit values 0, 1 and 2 in this order, which is what numeric
        /// strings passed to setTypeFromString resolve to.
        /// </summary>
        public enum Types
        {
            Date,
            Number,
            Text,
        };

        /// <summary>
        /// Stamped in UTC by ValueUpdated and by the StringValue setter, but only when an owner is
        /// set. It stays at DateTime.MinValue otherwise, unless a constructor copies it.
        /// </summary>
        public DateTime Modified
        {
            get;
            set;
        }

        /// <summary>
        /// Does nothing for an unowned attribute. The native refresh runs only when broadcasting is
        /// requested, the owner's obj handle is non-zero and markers are shown. It calls
        /// ManagedCppSync.GetSet with the All update level, then View3d.UpdateView(0).
        /// </summary>
        private void ValueUpdated(bool bBroadCastToNative = true)
        {
            if (this._owner != null)
            {
                this.Modified = DateTime.UtcNow;
                if (bBroadCastToNative)
                {
                    if (this._owner.obj != IntPtr.Zero && Configuration3dView.configuration.control.show_markers)
                    {
                        ManagedCppSync.GetSet(this._owner, false, (int)Topic.ETopicUpdateLevel.All);
                        View3d.UpdateView(0);
                    }
                }
            }
        }

       /// <summary>
       /// Gives "Name = 'value' " or "Name = (null) ", and adds the Modified time only when it has
       /// been set.
       /// </summary>
       public override string ToString()
        {
            object o = this.GetValue();

            string s = this.Name + " = ";
            if (o == null)
                s += "(null)";
            else
                s += "'" + this.GetValue().ToString() + "'";

            // This trailing space, followed by the leading space of the Modified part, leaves two
            // spaces before "(Modified on".
            s += " ";

            if (this.Modified != DateTime.MinValue)
                s += " (Modified on " + this.Modified.ToString() + ")";
            return s;
            
        }
    }
}
