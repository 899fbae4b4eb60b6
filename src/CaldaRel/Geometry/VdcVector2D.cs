/*
 * Represents a mutable 2D vector with public x and y fields. It can be built from components, from
 * two Point2D values or from two coordinate arrays. It provides the length, in-place normalization
 * and negation, plus addition, scaling and division operators that return new instances.
 */
using System;

namespace CaldaRel.Geometry
{
    public class VdcVector2D
    {
        public double x;
        public double y;

        public VdcVector2D()
        {
        }

        public VdcVector2D(double dx, double dy)
        {
            x = dx;
            y = dy;
        }
        /// <summary>
        /// The vector runs from point1 to point2. For example, (1,1) to (4,5) gives (3,4).
        /// </summary>
        public VdcVector2D(Point2D point1, Point2D point2)
        {
            x = point2.x - point1.x;
            y = point2.y - point1.y;
        }

        /// <summary>
        /// Uses the first two elements of each array and subtracts the start from the end. Shorter
        /// arrays throw IndexOutOfRangeException.
        /// </summary>
        public VdcVector2D(double[] point1, double[] point2)
        {
            x = point2[0] - point1[0];
            y = point2[1] - point1[1];
        }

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

        /// <summary>
        /// Divides in place by the current length, so (3,4) becomes (0.6,0.8). A zero vector gives
        /// NaN components, because 0/0 is NaN in double arithmetic.
        /// </summary>
        public void Normalize()
        {
            double length = GetLength();
            x /= length;
            y /= length;
        }

        public double GetLength()
        {
            return Math.Sqrt((x * x) + (y * y));
        }

        public VdcVector2D GetOppositeVector()
        {
            return new VdcVector2D(-x, -y);
        }

        public static VdcVector2D operator +(VdcVector2D vector1, VdcVector2D vector2)
        {
            return new VdcVector2D(vector1.x + vector2.x, vector1.y + vector2.y);
        }

        public static VdcVector2D operator *(VdcVector2D vector, double number)
        {
            return new VdcVector2D(vector.x * number, vector.y * number);
        }

        /// <summary>
        /// Dividing by zero gives infinities or NaN rather than an exception.
        /// </summary>
        public static VdcVector2D operator /(VdcVector2D vector, double number)
        {
            return new VdcVector2D(vector.x / number, vector.y / number);
        }


    }
}
