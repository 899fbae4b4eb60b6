using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CaldaRel
{
    /// <summary>
    /// compares items of a list of a given type by properties
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PropertyComparer<T> :System.Collections.Generic.IComparer<T>
    {        /// <summary>
        /// The report uses this comparer to sort a list.
        /// </summary>
        /// <param name="property">Name of the object's property to be compared</param>
        /// <param name="direction">Direction of the list sorting</param>
        public PropertyComparer(PropertyDescriptor property, ListSortDirection direction)
        {
            SetPropertyAndDirection(property, direction);
        }

        /// <summary>
        /// The objects in the lists are compared by calling the object's Compare method
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(T x, T y)
        {
            // A reverse of -1 flips every result for descending order.
            return this.reverse * comparer.Compare(this.propertyDescriptor.GetValue(x), this.propertyDescriptor.GetValue(y));
        }

        private PropertyDescriptor propertyDescriptor;
        /// <summary>
        /// Built for the type of the property being compared.
        /// </summary>
        private System.Collections.IComparer comparer;
        private int reverse;

        /// <summary>
        /// sets property to be compared when sorting
        /// </summary>
        /// <param name="descriptor">Descriptor of the property to be compared</param>
        private void SetPropertyDescriptor(PropertyDescriptor descriptor)
        {
            this.propertyDescriptor = descriptor;
            // The property type is only known at run time, so Comparer<PropertyType>.Default is
            // fetched by reflection. Through the non-generic IComparer it puts null first and
            // throws ArgumentException for values not of that type.
            Type comparerType = typeof(Comparer<>).MakeGenericType(descriptor.PropertyType);
            comparer = (System.Collections.IComparer)comparerType.InvokeMember("Default",System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.Public,null,null,null);
        }

        /// <summary>
        /// Sets the sorting direction, i.e., the order at which the list is sorted
        /// </summary>
        /// <param name="direction"></param>
        private void SetListSortDirection(ListSortDirection direction)
        {
            this.reverse = direction == ListSortDirection.Ascending ? 1 : -1;
        }

        /// <summary>
        /// Set the property and the direction of the sort.
        /// </summary>
        public void SetPropertyAndDirection(PropertyDescriptor descriptor, ListSortDirection direction)
        {
            this.SetPropertyDescriptor(descriptor);
            this.SetListSortDirection(direction);
        }
    }
}
