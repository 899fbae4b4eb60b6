/*
 * A live view of a base list holding only its items of type K, optionally leaving out items of
 * listed exact runtime types and items whose named property repeats a value already present. Each
 * constructor fills the view from the base list's current contents, then hands both lists to a
 * ListSynchronizer, with the same exclusions and property name, to keep them in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CaldaRel
{
    public class SynchronizedPartialList<T, K> : ObservableBindingList<K> where K : T
    {
        /// <summary>
        /// Kept in a field so the synchronizer stays reachable for as long as this list.
        /// </summary>
        private ListSynchronizer<T, K> _sync;

        public SynchronizedPartialList(ObservableBindingList<T> BaseList)
            : base(BaseList.Where(x => x is K).Cast<K>().ToList())
        {
            _sync = new ListSynchronizer<T, K>(BaseList, this, null, "");
        }

        public SynchronizedPartialList(ObservableBindingList<T> BaseList, List<Type> excludeTypes)
        {
            foreach (T item in BaseList)
            {
                if (!(item is K))
                    continue;

                // Exclusion compares exact runtime types, so a subclass of an excluded type is
                // still included.
                bool include = excludeTypes == null || !excludeTypes.Contains(item.GetType());
                if (include)
                    Add((K)item);
            }

            _sync = new ListSynchronizer<T, K>(BaseList, this, excludeTypes, "");
        }

        public SynchronizedPartialList(ObservableBindingList<T> BaseList, List<Type> excludeTypes, string uniquePropertyName)
        {
            // uniquePropertyName must name a property of K; otherwise the lookup gives null and
            // the first uniqueness check throws.
            PropertyDescriptor uniqueProperty = TypeDescriptor.GetProperties(typeof(K))[uniquePropertyName];

            foreach (T item in BaseList)
            {
                if (!(item is K))
                    continue;

                bool include = excludeTypes == null || !excludeTypes.Contains(item.GetType());
                if (!include)
                    continue;

                // The first item with a given value wins. Static Equals treats two null values as
                // equal, so only one item with a null value is kept.
                bool isUnique = !this.Any(existing => Equals(uniqueProperty.GetValue(item), uniqueProperty.GetValue(existing)));
                if (isUnique)
                    Add((K)item);
            }

            _sync = new ListSynchronizer<T, K>(BaseList, this, excludeTypes, uniquePropertyName);
        }
    }
}
