/*
 * Stores a plane as an origin point and a normal vector. It does not normalize or validate either
 * one.
 */
namespace CaldaRel.Geometry
{
    public class VdcPlane3D
    {
        private VdcVector3D _normal;
        private VdcPoint3D _origin;

        public VdcPoint3D Origin
        {
            get { return _origin; }
            set { _origin = value; }
        }

        public VdcVector3D Normal
        {
            get { return _normal; }
            set { _normal = value; }
        }

        /// <summary>
        /// Origin and normal stay null until assigned. VdcPlane3DList dereferences both when
        /// saving, so they must be set before then.
        /// </summary>
        public VdcPlane3D()
        {
        }

        public VdcPlane3D(VdcPoint3D origin, VdcVector3D normal)
        {
            _origin = origin;
            _normal = normal;
        }
    }
}
