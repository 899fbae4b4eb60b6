/*
 * Attribute that stores a column's default width as a double, set through the constructor and
 * readable or replaceable through DefaultWidth.
 */
using System;

namespace CaldaRel
{
    // Annotation attribute giving a column's default width
    public class DefaultColumnWidthAttribute : System.Attribute
    {
        // Constructor
        public DefaultColumnWidthAttribute(double defaultwidth)
        {
            this.DefaultWidth = defaultwidth;
        }

        // Column Width
        public double DefaultWidth { get; set; }
    }
}
