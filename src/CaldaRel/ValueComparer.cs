using System;
using System.Linq;

namespace CaldaRel
{
    /// <summary>
    /// Compares two values for sorting
    /// </summary>
    public class ValueComparer
    {
        /// <summary>
        /// excludes the time part from the DateTime comparison.
        /// </summary>
        public bool ExcludeTimeFromDate { get; set; }

        /// <summary>
        /// Default Ctor
        /// </summary>
        public ValueComparer() { }

        /// <summary>
        /// Ctor with time exclusion flag
        /// </summary>
        /// <param name="excludeTimeFromDate"></param>
        public ValueComparer(bool excludeTimeFromDate)
        {
            this.ExcludeTimeFromDate = excludeTimeFromDate;
        }

        /// <summary>
        /// Compares two values.
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public int CompareValues(object value1, object value2, SortOrder order)
        {
            int result = 0;
            // Values of different runtime types compare by their text: int 10 against double 9.5
            // compares "10" with "9.5", so 10 comes first. A null value throws here.
            if (value1.GetType() != value2.GetType())
            {
                result = value1.ToString().CompareTo(value2.ToString());
            }
            else if (value1 is string)
            {
                result = (value1 as string).CompareTo(value2 as string);
            }
            else if (value1 is int)
            {
                result = ((int)value1).CompareTo((int)value2);
            }
            else if (value1 is double)
            {
                result = ((double)value1).CompareTo((double)value2);
            }
            else if (value1 is DateTime)
            {
                if (ExcludeTimeFromDate)
                {
                    DateTime date1 = ((DateTime)value1).Date;
                    DateTime date2 = ((DateTime)value2).Date;
                    result = date1.CompareTo(date2);
                }
                else
                {
                    result = ((DateTime)value1).CompareTo((DateTime)value2);
                }
            }
            else
            {
                // Any other type sorts by its text, including long, decimal and enums, so 10L
                // sorts before 9L.
                result = value1.ToString().CompareTo(value2.ToString());
            }
            // Only DESC reverses the result; every other order sorts ascending.
            if (order == SortOrder.DESC)
            {
                result = -result;
            }

            return result;
        }
    }
}
