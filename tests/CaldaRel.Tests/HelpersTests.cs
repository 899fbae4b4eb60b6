/*
 * Tests the static Helpers routines and two geometry lists. Images are loaded without keeping
 * their file locked, compared pixel by pixel and round-tripped through base64 text. Bytes are
 * hashed, folders are copied with and without overwrite, and command-line switches are looked up.
 * Point and plane lists are written to XML and read back. Each test makes its own temp files or
 * folders and deletes them at the end. The XML test changes the thread culture and restores it in
 * finally, so later tests run under the original culture.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using CaldaRel.Geometry;
using Xunit;

namespace CaldaRel.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void ImagesLoadedComparedAndEncoded()
        {
            string file = Path.GetTempFileName();
            using (var a = new Bitmap(4, 4))
            {
                a.SetPixel(1, 2, Color.FromArgb(255, 10, 20, 30));
                a.Save(file, ImageFormat.Png);
                using (var loaded = (Bitmap)Helpers.GetNonLockingImage(file))
                {
                    // Opening with FileShare.None throws if the loaded image still holds a handle
                    // on the file. This empty using block therefore checks that GetNonLockingImage
                    // let go of the file.
                    using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                    long amount;
                    var diff = (Bitmap)Helpers.Diff(loaded, new Bitmap(4, 4), out amount);
                    // Only pixel (1,2) differs from the blank bitmap, and the asserted 60 equals
                    // 10 + 20 + 30, that pixel's three colour channels.
                    Assert.Equal(60, amount);
                    // The diff image keeps the differing pixel's colour, at full alpha, at the
                    // same position.
                    Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), diff.GetPixel(1, 2).ToArgb());
                }
                var back = (Bitmap)Helpers.Base64StringToImage(Helpers.ImageToBase64String(a, ImageFormat.Png));
                Assert.Equal(a.GetPixel(1, 2), back.GetPixel(1, 2));
                // HelpersTests has no [Serializable] attribute, and the helper is expected to
                // return null for it rather than throw.
                Assert.Null(Helpers.BinarySerializeToBase64(new HelpersTests()));
                Assert.Null(Helpers.ImageToBase64String(null, ImageFormat.Png));
            }
            File.Delete(file);
        }

        [Fact]
        public void FilesHashedCopiedAndSwitchesRead()
        {
            // The hash comes back as uppercase hex with no separators: 32 characters for the
            // 16-byte digest.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Helpers.GetMD5Hash(Encoding.ASCII.GetBytes("abc")));

            string src = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string dst = src + "-copy";
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "sub", "a.txt"), "new");
            Directory.CreateDirectory(Path.Combine(dst, "sub"));
            File.WriteAllText(Path.Combine(dst, "sub", "a.txt"), "old");
            // With overwrite false, an existing destination file is kept, so "old" survives. The
            // second call, with true, replaces it.
            Helpers.CopyDirectoryStructure(src, dst, false);
            Assert.Equal("old", File.ReadAllText(Path.Combine(dst, "sub", "a.txt")));
            Helpers.CopyDirectoryStructure(src, dst, true);
            Assert.Equal("new", File.ReadAllText(Path.Combine(dst, "sub", "a.txt")));
            Directory.Delete(src, true);
            Directory.Delete(dst, true);

            // The first command-line argument is the running program's path. Upper-casing it shows
            // that switch matching ignores case.
            Assert.True(Helpers.IsCommandLineSwitchEnabled(Environment.GetCommandLineArgs()[0].ToUpperInvariant()));
            Assert.False(Helpers.IsCommandLineSwitchEnabled("/no-such-switch"));
        }

        [Fact]
        public void PointAndPlaneListsInXml()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so the "1.5" assertion below shows that the
            // serializer's number format does not follow the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var points = new VdcPoint3DList { new VdcPoint3D(1.5, 2, 3) };
                var planes = new VdcPlane3DList { new VdcPlane3D(new VdcPoint3D(0.5, 0, 0), new VdcVector3D(0, 0, 1)) };
                var doc = new XmlDocument();
                var root = (XmlElement)doc.AppendChild(doc.CreateElement("Root"));
                var ser = new Serializer();
                ser.Serialize(root, points, null);
                Assert.Equal("1.5", ((XmlElement)root.FirstChild.FirstChild).GetAttribute("x"));
                var pointsBack = (VdcPoint3DList)points.XmlDeSerialize((XmlElement)root.FirstChild, ser, null, null);
                Assert.Equal(points[0], pointsBack[0]);
                // With true, the list is written as a Ref element naming a TargetObjectID instead
                // of holding the points. The test expects 0 for the list this Serializer already
                // wrote.
                points.XmlSerialize(root, "Ref", ser, true, null, null);
                Assert.Equal("0", ((XmlElement)root.LastChild).GetAttribute("TargetObjectID"));

                // Clearing the children makes root.FirstChild the plane list after the next
                // Serialize call.
                root.RemoveAll();
                ser.Serialize(root, planes, null);
                var planeBack = ((VdcPlane3DList)planes.XmlDeSerialize((XmlElement)root.FirstChild, ser, null, null))[0];
                Assert.Equal(new[] { 0.5, 0, 0, 0, 0, 1 }, new[] { planeBack.Origin.x, planeBack.Origin.y, planeBack.Origin.z, planeBack.Normal.x, planeBack.Normal.y, planeBack.Normal.z });
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
