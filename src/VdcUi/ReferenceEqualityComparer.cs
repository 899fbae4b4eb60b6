/*
 * Compares objects by identity only, ignoring any overridden Equals or GetHashCode.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace VdcUi
{
    public class ReferenceEqualityComparer : EqualityComparer<Object>
    {
        public override bool Equals(Object x, Object y)
        {
            return x == y;
        }
        public override int GetHashCode(Object obj)
        {
            if (obj == null)
                return 0;
            // Identity-based hash that stays consistent with the reference comparison in Equals.
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
