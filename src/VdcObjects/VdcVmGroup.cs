/*
 * Holds a group's priority, tolerance and VmId. VmId is kept in a NotifyObject that reports
 * changes through RaisePropertyChanged, and setting Parent moves the PropertyChanged subscription
 * from the old parent to the new one.
 */
using CaldaRel;
using ZenraFen;
using System.Xml.Serialization;
using System.ComponentModel;

namespace VdcObjects
{
    /// <summary>
    /// Virtual machine specific configuration
    /// </summary>
    public class VdcVmGroup : VdcExplorableBaseObject
    {
        private NotifyObject<int> _vmId;

        public VdcVmGroup()
        {
            _vmId = new NotifyObject<int>(-1, ()=>VmId, this, RaisePropertyChanged);
            Priority = -1;
             // NaN compares unequal to everything, itself included, so test this default with
             // double.IsNaN.
             Tolerance = double.NaN;

             IsLoadedFromStore = false;
        }

        [DisplayName("Value")]
        public int Priority { get; set; }

        public double Tolerance { get; set; }

        [XmlIgnoreVdcSerializer(true)]
		public bool IsLoadedFromStore { get; set; }

        public int VmId
        {
            get { return _vmId.Value; }
            set { _vmId.Value = value; }
        }

        public override IVdcExplorable Parent
        {
            get
            {
                return base.Parent;
            }
            set
            {
                // Unsubscribe before replacing, otherwise the old parent keeps calling
                // ListenToParent on this object.
                if (base.Parent != null)
                {
                    Parent.PropertyChanged -= ListenToParent;
                }
                base.Parent = value;
                if (base.Parent != null) 
                    Parent.PropertyChanged += ListenToParent;
            }
        }

        private void ListenToParent(object sender, PropertyChangedEventArgs e)
        {
        }

        public override string ToString()
        {
            // With Name "A" and VmId 3 this gives "Group: 'A' group id: 3 (class
            // VdcObjects.VdcVmGroup)".
            return "Group: '" + Name + "' group id: " + VmId.ToString() + " (class "+ GetType().ToString() +")";
        }
    }
}
