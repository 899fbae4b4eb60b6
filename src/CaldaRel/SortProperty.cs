using System;

namespace CaldaRel
{
    /// <summary>
    /// Type for representing a property and the sorting order for this property
    /// </summary>
    public class SortProperty
    {
        /// <summary>
        /// Default Ctor
        /// </summary>
        public SortProperty() { }

        /// <summary>
        /// Ctor with property and sorting order
        /// </summary>
        /// <param name="propDescriptor"></param>
        /// <param name="order"></param>
        public SortProperty(System.ComponentModel.PropertyDescriptor propDescriptor, SortOrder order)
        {
            // Values are stored without checks, so a null descriptor only fails later, when
            // MultiPropertyComparer reads values while sorting.
            PropDescriptor = propDescriptor;
            Order = order;
        }
        /// <summary>
        /// Property
        /// </summary>
        public System.ComponentModel.PropertyDescriptor PropDescriptor { get; set; }

        /// <summary>
        /// Sorting order
        /// </summary>
        public SortOrder Order { get; set; }
    }
}
