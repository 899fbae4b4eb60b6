/*
 * Declares a selectable project object that exposes its selection flag both directly and as a
 * notifying wrapper.
 */
using System.ComponentModel;

namespace CaldaRel
{
    public interface IVdcSelectable : IVdcObject, INotifyPropertyChanged
    {
        bool IsSelected { get; set; }

        NotifyObject<bool> IsSelectedNotify { get; }
    }

}
