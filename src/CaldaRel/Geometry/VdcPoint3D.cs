/*
 * Represents a mutable 3D point whose x, y and z auto-properties XmlSerializer writes as
 * attributes. Its operators add and subtract points and offset a point by a vector, each returning
 * a new instance. Equals compares coordinates exactly, unlike the tolerance-based Point2D
 * operators. IsZero checks each coordinate against a fixed 1e-10 threshold.
 */
namespace CaldaRel.Geometry
{
    using System;
    using System.Diagnostics;

    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Makes the debugger show the three coordinates instead of the type name.
    /// </summary>
    [DebuggerDisplay("VdcPoint3D( x={x}, y={y}, z={z} )")]
    public class VdcPoint3D
    {
        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Gives the origin (0,0,0). XmlSerializer needs a parameterless constructor to create
        /// instances.
        /// </summary>
        public VdcPoint3D()
        {
        }

        public VdcPoint3D(double _x, double _y, double _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        #endregion

        #region Properties

        [XmlAttribute("x")]
        public double x { get; set; }
        [XmlAttribute("y")]
        public double y { get; set; }
        [XmlAttribute("z")]
        public double z { get; set; }

        #endregion 
        #region Operators

        public static VdcPoint3D operator +(VdcPoint3D p1, VdcPoint3D p2)
        {
            return new VdcPoint3D(p1.x + p2.x, p1.y + p2.y, p1.z + p2.z);
        }

        /// <summary>
        /// The difference of two points comes back as a point, not a VdcVector3D. For example,
        /// (3,2,1) - (1,1,1) gives (2,1,0).
        /// </summary>
        public static VdcPoint3D operator -(VdcPoint3D p1, VdcPoint3D p2)
        {
            return new VdcPoint3D(p1.x - p2.x, p1.y - p2.y, p1.z - p2.z);
        }

        public static VdcPoint3D operator +(VdcPoint3D p, VdcVector3D v)
        {
            return new VdcPoint3D(p.x + v.x, p.y + v.y, p.z + v.z);
        }

        # endregion

        /// <summary>
        /// Coordinates must match exactly, so 1.0 and 1.0000001 are unequal here. Null or any
        /// non-VdcPoint3D argument returns false.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            var point = obj as VdcPoint3D;
            // If parameter cannot be cast to Point return false:
            if (point == null)
            {
                return false;
            }

            // Return true if the fields match:
            if (this.x != point.x || this.y != point.y || this.z != point.z)
            {
                return false;
            }
            
            return true;
        }
        /// <summary>
        /// Check if all point coordinates tend to be 0
        /// </summary>
        public bool IsZero()
        {
            // The bound is inclusive for each coordinate. For example, (1e-11, 0, -1e-10) counts
            // as zero, while (2e-10, 0, 0) does not.
            return Math.Abs(this.x) <= 1e-10 &&
                   Math.Abs(this.y) <= 1e-10 &&
                   Math.Abs(this.z) <= 1e-10;
        }
    }
}
