/*
 * Holds a 3D line segment as references to two endpoints and computes its Euclidean length from
 * their coordinates.
 */
using System;

namespace CaldaRel.Geometry
{
    public class VdcLine3D
    {
        public VdcPoint3D _startPoint;
        public VdcPoint3D _endPoint;

        /// <summary>
        /// Both endpoints stay null, so GetLength throws until both have been assigned.
        /// </summary>
        public VdcLine3D()
        {
        }

        public VdcLine3D(VdcPoint3D startpoint, VdcPoint3D endpoint)
        {
            _startPoint = startpoint;
            _endPoint = endpoint;
        }

        public VdcPoint3D StartPoint
        {
            get { return _startPoint; }
            set { _startPoint = value; }
        }

        public VdcPoint3D EndPoint
        {
            get { return _endPoint; }
            set { _endPoint = value; }
        }

        /// <summary>
        /// For example, the segment from (0,0,0) to (1,2,2) gives sqrt(1+4+4) = 3.
        /// </summary>
        public double GetLength()
        {
            double ddx = _endPoint.x - _startPoint.x;
            double ddy = _endPoint.y - _startPoint.y;
            double ddz = _endPoint.z - _startPoint.z;
            return Math.Sqrt(ddx * ddx + ddy * ddy + ddz * ddz);
        }
    }
}
