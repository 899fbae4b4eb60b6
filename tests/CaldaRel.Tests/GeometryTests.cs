using System;
using System.Globalization;
using System.Threading;
using CaldaRel.Geometry;
using Xunit;

namespace CaldaRel.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void PointsVectorsAndLines()
        {
            var a = new VdcPoint3D(1, 1, 1);
            var v = new VdcVector3D(a, new VdcPoint3D(4, 5, 1), true);
            Assert.Equal(0.6, v.x, 12);
            Assert.Equal(0.8, v.y, 12);
            Assert.Equal(new VdcPoint3D(1.5, 1, 1), a + new VdcVector3D(0.5, 0, 0));
            Assert.Equal(3, new VdcLine3D(new VdcPoint3D(0, 0, 0), new VdcPoint3D(1, 2, 2)).GetLength());
            Assert.Equal(0, new VdcVector3D(1, 0, 0).Dot(new VdcVector3D(0, 1, 0)));

            // Point2D compares with a tolerance, VdcPoint3D exactly.
            Assert.True(new Point2D(0, 0) == new Point2D(0.00008, 0));
            Assert.True(new Point2D(0, 0) != new Point2D(0.00016, 0));
            Assert.False(new VdcPoint3D(0, 0, 0).Equals(new VdcPoint3D(0.00001, 0, 0)));
        }

        [Fact]
        public void CrossProductIsRightHanded()
        {
            var x = new VdcVector3D(1, 0, 0);
            var y = x * new VdcVector3D(0, 0, 1);
            Assert.Equal(new[] { 0.0, -1.0, 0.0 }, new[] { y.x, y.y, y.z });
            var z = x * new VdcVector3D(0, 1, 0);
            Assert.Equal(new[] { 0.0, 0.0, 1.0 }, new[] { z.x, z.y, z.z });
        }

        [Fact]
        public void KeyFrameTextFormAndEquality()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var kf = new KeyFrame();
                kf.FromString("1.5 2 3 4 5 6 0.25");
                Assert.Equal(1.5, kf.X);
                Assert.Equal("1.5 2 3 4 5 6 0.25", kf.ToString());

                // A bad time gives 0; time is not compared.
                var other = new KeyFrame();
                other.FromString("1.5 2 3 4 5 6 x");
                Assert.Equal(0, other.T);
                Assert.Equal(kf, other);
                other.LZ = 7;
                Assert.NotEqual(kf, other);
                Assert.Throws<IndexOutOfRangeException>(() => other.FromString("1 2 3"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
