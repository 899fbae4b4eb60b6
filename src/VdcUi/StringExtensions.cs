/*
 * Adds case-aware Contains overloads to string: the bool form picks ordinal or ordinal-ignore-case
 * and hands off to the StringComparison form, which tests IndexOf.
 */
using System;

namespace VdcUi.ExtensionMethods
{
    /// <summary>
    /// String.Contains overloads that .NET Framework 4.8 lacks.
    /// </summary>
    public static class StringExtensions
    {
        public static bool Contains(this string source, string value, bool ignoreCase)
        {
            return source.Contains(value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        public static bool Contains(this string source, string value, StringComparison comparisonType)
        {
            // An empty value is found at 0, so it always gives true.
            return source.IndexOf(value, comparisonType) >= 0;
        }
    }
}
