/*
 * Represents a mutable 2D point with public x and y fields, mirrored by the X and Y properties.
 * Its equality operators use GeometryHelper with a fixed tolerance rather than exact comparison,
 * and its addition operators return new points.
 */
namespace CaldaRel.Geometry
{
    public class Point2D
    {
        /// <summary>
        /// This tolerance applies to each coordinate in == and !=. For example, (1, 2) and
        /// (1.00005, 2) compare equal.
        /// </summary>
        public const double IsEqualTolerance = 0.0001;

        public double x;

        public double y;

        public Point2D()
        {
            x = 0;
            y = 0;
        }

        public Point2D(double dx, double dy)
        {
            x = dx;
            y = dy;
        }

        /// <summary>
        /// Only the first two elements are read. A shorter array throws IndexOutOfRangeException,
        /// and any extra elements are ignored.
        /// </summary>
        public Point2D(double[] point)
        {
            x = point[0];
            y = point[1];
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
        /// Because each coordinate is compared within IsEqualTolerance, equality is not transitive.
        /// Both operands are dereferenced, so a null operand throws NullReferenceException.
        /// </summary>
        public static bool operator ==(Point2D point1, Point2D point2)
        {
            if (GeometryHelper.IsNumberWithinTolerance(point1.x, point2.x, IsEqualTolerance) &&
                GeometryHelper.IsNumberWithinTolerance(point1.y, point2.y, IsEqualTolerance))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This is the exact negation of ==. It returns true as soon as either coordinate differs
        /// by more than the tolerance.
        /// </summary>
        public static bool operator !=(Point2D point1, Point2D point2)
        {
            if (!GeometryHelper.IsNumberWithinTolerance(point1.x, point2.x, IsEqualTolerance) ||
                !GeometryHelper.IsNumberWithinTolerance(point1.y, point2.y, IsEqualTolerance))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a new point offset by the vector and leaves both operands unchanged.
        /// </summary>
        public static Point2D operator +(Point2D point, VdcVector2D vector)
        {
            return new Point2D(point.x + vector.x, point.y + vector.y);
        }

        public static Point2D operator +(Point2D point1, Point2D point2)
        {
            return new Point2D(point1.x + point2.x, point1.y + point2.y);

        }
    }
}
