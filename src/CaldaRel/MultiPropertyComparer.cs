/*
 * Orders two objects by a list of properties, checked in turn, each with its own sort order. The
 * first non-zero ValueComparer result decides; if every property is equal, the result is 0.
 */
using System.Collections.Generic;
using System.Windows.Controls;


namespace CaldaRel
{
    public class MultiPropertyComparer<T> : IComparer<T>
    {
        private List<SortProperty> _properties;

        public bool ExcludeTimeFromDate { get; set; }


        public MultiPropertyComparer(List<SortProperty> properties)
        {
            _properties = properties;
            ExcludeTimeFromDate=false;
        }

        public int Compare(T x, T y)
        {
            // A new ValueComparer is made on each call, so a change to ExcludeTimeFromDate takes
            // effect on the next comparison.
            ValueComparer cmp = new ValueComparer(this.ExcludeTimeFromDate);
            for (int i = 0; i < _properties.Count; i++)
            {
                SortProperty sortProp = _properties[i];
                System.ComponentModel.PropertyDescriptor prop = sortProp.PropDescriptor;
                SortOrder order = sortProp.Order;

                object val1 = getValue(x, prop);
                object val2 = getValue(y, prop);

                int result = cmp.CompareValues(val1, val2, order);
                if (result != 0)
                    return result;
            }

            return 0;
        }
        private object getValue(object obj, System.ComponentModel.PropertyDescriptor propdesc)
        {

            // The value is read through the property descriptor, so a property that returns null
            // leaves the null handling to ValueComparer.
            return propdesc.GetValue(obj);
        }
    }
}
