/*
 * Tests whether two doubles are equal within a tolerance. They count as equal when their absolute
 * difference is at most the tolerance, so the bound is inclusive.
 */
using System;

namespace CaldaRel.Geometry
{
    class GeometryHelper
    {
        public static bool IsNumberWithinTolerance(double number1, double number2, double tolerance)
        {
            if (Math.Abs(number1 - number2) <= tolerance)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
