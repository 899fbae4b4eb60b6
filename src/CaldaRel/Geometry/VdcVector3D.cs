/*
 * Represents a mutable 3D vector with public x, y and z fields and matching properties.
 * Constructors take either components or the difference between two VdcPoint3D values, optionally
 * normalized. The operators add, subtract, scale and take the cross product, each returning a new
 * vector. Normalize rescales this vector in place, GetNormalized returns a rescaled copy, and Dot
 * returns the scalar product.
 */
using System;

namespace CaldaRel.Geometry
{
    public class VdcVector3D
    {
        #region Fields

        public double x;
        public double y;
        public double z;

        #endregion
        #region Construction

        /// <summary>
        /// All components start at 0.
        /// </summary>
        public VdcVector3D()
        {
        }

        public VdcVector3D(double _x, double _y, double _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }
        /// <summary>
        /// Set vector directed from 'startpoint' towards 'endpoint' (and NOT normalized)
        /// </summary>
        public VdcVector3D(VdcPoint3D startpoint, VdcPoint3D endpoint)
        {
            x = endpoint.x - startpoint.x;
            y = endpoint.y - startpoint.y;
            z = endpoint.z - startpoint.z;
        }

        /// <summary>
        /// Set vector directed from 'startpoint' towards 'endpoint' (NOT normalized or normalized, 
        /// depends on 'normalize' parameter)
        /// </summary>
        public VdcVector3D(VdcPoint3D startpoint, VdcPoint3D endpoint, bool normalize)
        {
            x = endpoint.x - startpoint.x;
            y = endpoint.y - startpoint.y;
            z = endpoint.z - startpoint.z;
            // Normalization runs after the difference is stored. Coincident points therefore give
            // a zero vector, which normalizes to NaN components.
            if (normalize)
            {
                Normalize();
            }
        }

        #endregion
        #region Properties

        public double X
        {
            get { return x; }
            set { x = value; }
        }

        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        public double Z
        {
            get { return z; }
            set { z = value; }
        }

        #endregion
        #region Operators

        public static VdcVector3D operator +(VdcVector3D v1, VdcVector3D v2)
        {
            return new VdcVector3D(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z);
        }

        public static VdcVector3D operator -(VdcVector3D v1, VdcVector3D v2)
        {
            return new VdcVector3D(v1.x - v2.x, v1.y - v2.y, v1.z - v2.z);
        }

        /// <summary>
        /// This is the cross product: (1,0,0)*(0,0,1) gives (0,-1,0).
        /// </summary>
        public static VdcVector3D operator *(VdcVector3D v1, VdcVector3D v2)
        {
            // These are the usual right-handed components. For example, (1,0,0)*(0,1,0) gives
            // (0,0,1).
            double x = (v1.y * v2.z) - (v2.y * v1.z);
            double y = (v2.x * v1.z) - (v1.x * v2.z);
            double z = (v1.x * v2.y) - (v2.x * v1.y);
            return new VdcVector3D(x, y, z);
        }

        /// <summary>
        /// Scales each component. Only the vector-times-scalar order is defined, so 2 * v does not
        /// compile.
        /// </summary>
        public static VdcVector3D operator *(VdcVector3D v, double multiplier)
        {
            return new VdcVector3D(v.x * multiplier, v.y * multiplier, v.z * multiplier);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Normalizes in place, so (0,3,4) becomes (0,0.6,0.8). A zero-length vector ends up with
        /// NaN components.
        /// </summary>
        public void Normalize()
        {
            double length = GetLength();
            x /= length;
            y /= length;
            z /= length;
        }

        /// <summary>
        /// Does the same division as Normalize but on a new instance, leaving this vector
        /// unchanged.
        /// </summary>
        public VdcVector3D GetNormalized()
        {
            VdcVector3D retval = new VdcVector3D();
            double length = GetLength();
            retval.x = x / length;
            retval.y = y / length;
            retval.z = z / length;
            return retval;
        }

        public double GetLength()
        {
            return Math.Sqrt(x * x + y * y + z * z);
        }

        /// <summary>
        /// this is the dot product operator
        /// </summary>
        /// <param name="vector">the vector on the right hand side of the operator, v1.Dot(v2)</param>
        public double Dot(VdcVector3D vector)
        {
            // For example, (1,2,3).Dot((4,5,6)) gives 4+10+18 = 32. Perpendicular vectors give 0.
            return this.x * vector.x + y * vector.y + z * vector.z;
        }
        #endregion
    }
}
