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
            // A null value sorts before any other value.
            if (value1 == null || value2 == null)
            {
                result = (value1 != null).CompareTo(value2 != null);
            }
            // Values of different runtime types compare by their text, numbers of different types
            // by their value: int 10 against double 9.5 puts 9.5 first.
            else if (value1.GetType() != value2.GetType())
            {
                TypeCode code1 = Type.GetTypeCode(value1.GetType()), code2 = Type.GetTypeCode(value2.GetType());
                if (code1 >= TypeCode.SByte && code1 <= TypeCode.Decimal && code2 >= TypeCode.SByte && code2 <= TypeCode.Decimal)
                    result = Convert.ToDouble(value1).CompareTo(Convert.ToDouble(value2));
                else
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
            else if (value1 is IComparable && !(value1 is Enum))
            {
                // Other comparable values such as long and decimal sort by their own order.
                result = ((IComparable)value1).CompareTo(value2);
            }
            else
            {
                // Any other type sorts by its text, including enums.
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
