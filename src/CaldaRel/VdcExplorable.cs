using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CaldaRel
{
    /// <summary>
    /// The delegate takes the store, a set of explorables and a parameter file name, and returns a
    /// list of strings.
    /// </summary>
    public delegate System.Collections.Generic.List<string> dgSelector(VdcStore vdcStore, System.Collections.Generic.List<IVdcExplorable> explorables, string parameterfilename);
    public interface IVdcActive
    {
        bool IsActive { get; set; }
    }

    public interface IVdcHandled
    {
        bool IsHandled { get; set; }
    }

    /// <summary>
    /// Explorables combine the following interfaces with properties
    /// related to explorer behavior.
    /// Visible, hidden and highlighted are also encapsulated as NotifyPropertyChanged() 
    /// enabled classes. These classes include a bool and a color object which are now
    /// accesseable through the explorer TreeViewAdvanced.
    /// </summary>
    public interface IVdcExplorable : IVdcObject, INotifyPropertyChanged, IVdcSelectable, IVdcUnique, IVdcHandled, IVdcActive
    {
        /// <summary>
        /// Property identifier used to identify an object in the tree explorer.
        /// </summary>
        string IdForExplorer { get;}

        /// <summary>
        /// Identifier for the optional parent of an explorable
        /// </summary>
        string ParentId { get; set; }
        /// <summary>
        /// ParentId and Parent are both settable, and nothing in this interface keeps them
        /// consistent.
        /// </summary>
        IVdcExplorable Parent { get; set; }

        /// <summary>
        /// Name of object to be dispayed in tree explorer.
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// DisplayName is settable on its own, separately from Name.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// IsVisible is undefined until project is loaded.
        /// Tree explorer should not access property directly.
        /// To access visible state, use IsVisibleNotify
        /// </summary>
        bool IsVisible { get; set; }

        /// <summary>
        /// holds a copy of the boolean variable IsVisible wrapped in a notification object
        /// </summary>
        NotifyObject<bool> IsVisibleNotify { get; }

        /// <summary>
        /// Key that visible children will be sorted by (asc) in tree explorer.
        /// </summary>
        string SortKey { get; set; }

        /// <summary>
        /// IsHighlighted is undefined until project is loaded.
        /// Tree explorer should not access property directly.
        /// To access highlighting state, use IsHighlightedNotify
        /// </summary>
        bool IsHighlighted { get; set; }

        /// <summary>
        /// holds a copy of the boolean variable IsHighlighted wrapped in a notification object
        /// </summary>
        NotifyObject<bool> IsHighlightedNotify { get; }

        /// <summary>
        /// Color of highlighting. If undefined, use default.
        /// </summary>
        System.Drawing.Color HighlightColor { get; set; }
    }
}
