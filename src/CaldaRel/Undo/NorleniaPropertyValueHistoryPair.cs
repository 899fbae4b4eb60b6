/*
 * Pairs a string key with a value of type T and offers an Equals overload that compares the stored
 * value only through T's own IEquatable<T> implementation.
 */
using System;

namespace CaldaRel.Undo
{
    public class NorleniaPropertyValueHistoryPair<T>
    {
        //------------------------------------------------------------------------------------------------------------------------
        public String Key;
        public T Value;

        //------------------------------------------------------------------------------------------------------------------------
        public NorleniaPropertyValueHistoryPair(String bywhom, T value)
        {
            this.Key = bywhom;
            this.Value = value;
        }

        //------------------------------------------------------------------------------------------------------------------------
        public bool Equals(T value)
        {
            // Returns true only when the stored value is non-null, both sides implement
            // IEquatable<T> and that comparison succeeds; a null argument, or a type without
            // IEquatable<T>, always yields false, even when both values are null.
            if (this.Value != null && value is IEquatable<T> && this.Value is IEquatable<T> && ((IEquatable<T>)(this.Value)).Equals(value))
                return true;
            return false;
        }
    }
}
