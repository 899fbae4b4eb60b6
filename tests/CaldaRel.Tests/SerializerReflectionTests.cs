/*
 * Exercises the ZenraFen serializer and reflection helpers on small model types. It covers XML
 * round trips through files, strings and nodes under a German culture, and deep clones of objects
 * that carry list-change handlers. It also covers Browsable filtering, member reads and writes by
 * path or name, and calls made by a function's full name. The model types use public fields so
 * that one walk over members meets ints, doubles, colors, enums, dates, nested objects and lists
 * of each. InCulture swaps the thread culture around a single call and always puts it back, so a
 * failing step cannot leave later tests in de-DE.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
using CaldaRel.Geometry;
using CaldaRel.InspectionTool;
using Xunit;
using ZenraFen;

namespace CaldaRel.Tests
{
    public enum SerShade { Light, Dark }

    public class SerPart
    {
        public string Name = "";
        public float Size;
    }

    public class SerModel
    {
        public int Count;
        public double Ratio;
        public Color Tint;
        public SerShade Shade;
        public DateTime When;
        public SerPart Part = new SerPart();
        public List<SerPart> Parts = new List<SerPart>();
        public List<float> Sizes = new List<float>();
        public List<SerShade> Shades = new List<SerShade>();
        public List<double> Ratios = new List<double>();
    }

    /// <summary>
    /// A has no attribute, B is marked browsable and C is hidden, so the helpers must keep A and B
    /// and drop only C.
    /// </summary>
    public class Browsy
    {
        public string A = "a";
        [Browsable(true)] public string B = "b";
        [Browsable(false)] public string C = "c";
    }

    /// <summary>
    /// Has a nullable field whose default is 3, so setting it to null is a real change, and an
    /// indexer that a reflection walk meets beside the plain fields.
    /// </summary>
    public class CloneItem
    {
        public string Text;
        public int? Limit = 3;
        public string this[int i] { get { return Text; } set { Text = value; } }
    }

    /// <summary>
    /// Counts ListChanged events on its own list only after Hook is called; the clone test uses the
    /// count to see which list's handler fired.
    /// </summary>
    public class CloneOwner
    {
        public ObservableBindingList<CloneItem> Items = new ObservableBindingList<CloneItem>();
        public int Changes;
        public void Hook() { Items.ListChanged += OnItems; }
        void OnItems(object sender, ListChangedEventArgs e) { Changes++; }
    }

    public class SerializerReflectionTests
    {
        /// <summary>
        /// Runs f with the thread culture set to the named one; the finally restores the saved
        /// culture even when f throws.
        /// </summary>
        static T InCulture<T>(string name, Func<T> f)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
            try { return f(); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void ObjectSavedToFileAndLoaded()
        {
            // Alpha 128 and the float 1.5 make the round trip check all four color channels and a
            // fractional value; since save and load both run under de-DE, a culture-bound number
            // format on either side would show as a wrong value.
            var m = new SerModel { Count = 3, Ratio = 0.5, Tint = Color.FromArgb(128, 255, 0, 0), Shade = SerShade.Dark, When = new DateTime(2020, 1, 2, 3, 4, 5), Part = new SerPart { Name = "p", Size = 1.5f } };
            m.Parts.Add(new SerPart { Name = "a" });
            m.Parts.Add(new SerPart { Name = "b", Size = 2.25f });
            m.Sizes.AddRange(new[] { 1.5f, 2f });
            m.Shades.Add(SerShade.Dark);
            string file = Path.GetTempFileName();
            var back = InCulture("de-DE", () =>
            {
                GenericsSerializer.SaveXml(file, m);
                return (SerModel)GenericsSerializer.LoadXml(file, typeof(SerModel));
            });
            // Removed once the load is done; the asserts below use only the loaded object.
            File.Delete(file);

            Assert.Equal(new object[] { 3, 0.5, m.Tint.ToArgb(), SerShade.Dark, m.When, "p", 1.5f }, new object[] { back.Count, back.Ratio, back.Tint.ToArgb(), back.Shade, back.When, back.Part.Name, back.Part.Size });
            Assert.Equal(new[] { "a", "b" }, back.Parts.ConvertAll(p => p.Name));
            Assert.Equal(2.25f, back.Parts[1].Size);
            Assert.Equal(new[] { 1.5f, 2f }, back.Sizes);
            Assert.Equal(SerShade.Dark, Assert.Single(back.Shades));

            // A list of doubles saved in one culture loads in another; an element naming a type
            // that is not a SerPart is read as a SerPart.
            m.Ratios.Add(1.5);
            // The replace matches only the first Parts element, the one whose Name is "a"; the
            // second part keeps its SerPart tag.
            string xml = GenericsSerializer.ToXmlString(m).Replace("<SerPart Name=\"a\"", "<SerModel Name=\"a\"");
            // The string is written under the current culture and read under de-DE, the reverse of
            // the file case above.
            var german = InCulture("de-DE", () => (SerModel)GenericsSerializer.FromXmlString(xml, typeof(SerModel)));
            Assert.Equal(1.5, Assert.Single(german.Ratios));
            Assert.IsType<SerPart>(german.Parts[0]);

            var fromString = (SerModel)GenericsSerializer.FromXmlString(GenericsSerializer.ToXmlString(m), typeof(SerModel));
            Assert.Equal("b", fromString.Parts[1].Name);
            // SPrint writes a member as "name : value," so this check pins both the separator and
            // the trailing comma.
            Assert.Contains("Count : 3,", GenericsSerializer.SPrint(m));

            // A node of another structure is named in the error.
            var doc = new XmlDocument();
            // The Tag element sits under a Project root, like a project file, and its name differs
            // from the requested type.
            XmlNode tag = doc.AppendChild(doc.CreateElement("Project")).AppendChild(doc.CreateElement("Tag"));
            Assert.StartsWith("Trying to load structure 'Tag' as 'SerModel'", Assert.ThrowsAny<Exception>(() => GenericsSerializer.LoadXmlNode(tag, typeof(SerModel))).Message);
        }

        [Fact]
        public void ImageGroupsComeBackWithTheProject()
        {
            var images = new GeoReferencedImagesStorage();
            // Only this image, built with group id 4 and a camera position, is expected back; the
            // image made with just a path is absent from the loaded storage.
            images.AddImage(new GeoReferencedImagesStorage.Image("index.txt", "a.jpg", 4, new VdcPoint3D(1, 2, 3), new VdcVector3D(0, 1, 0), new VdcVector3D(0, 0, 1)));
            images.AddImage(new GeoReferencedImagesStorage.Image { ImagePath = "ungrouped.jpg" });
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("Project"));
            // Writes the storage as a child of the Project element, and Deserialize reads it back
            // from that root.
            doc.AppendObject(images);

            var back = GenericsSerializer.Deserialize<GeoReferencedImagesStorage>(doc.DocumentElement);
            var image = Assert.Single(back.GetAllImages());
            Assert.Equal(4, image.GroupId);
            Assert.Equal(3, image.CameraPosition.z);
        }

        [Fact]
        public void DeepCloneReconnectsEvents()
        {
            var owner = new CloneOwner();
            owner.Items.Add(new CloneItem { Text = "x" });
            owner.Hook();
            int outside = 0;
            owner.Items.ListChanged += (s, e) => outside++;

            // Adding to the clone's list must raise only the clone's own handler: the expected
            // counts are 1 for the clone, 0 for the original and 0 for the outside lambda, which
            // was attached to the original list only.
            var clone = (CloneOwner)owner.DeepClone();
            Assert.NotSame(owner.Items[0], clone.Items[0]);
            Assert.Equal("x", clone.Items[0].Text);
            clone.Items.Add(new CloneItem());
            Assert.Equal(new[] { 1, 0, 0 }, new[] { clone.Changes, owner.Changes, outside });
        }

        [Fact]
        public void BrowsableMembersKept()
        {
            // ToStringArray gives the values of A and B in declaration order and leaves out C.
            Assert.Equal(new[] { "a", "b" }, new Browsy().ToStringArray());
            var row = new StringArray<Browsy>();
            // The indexer picks the slot from the member expression, so setting B fills the second
            // slot and leaves A's slot null.
            row[x => x.B] = "v";
            Assert.Equal(new[] { null, "v" }, row.Values);
            Assert.DoesNotContain("C", new Browsy().ToDictionary().Keys);
        }

        [Fact]
        public void MembersReadWrittenAndCompared()
        {
            var m = new SerModel { Part = new SerPart { Name = "p" } };
            // Builds a getter for a dotted path; it is cast to Func<SerModel, string> because the
            // path ends at a string field.
            Assert.Equal("p", ((Func<SerModel, string>)typeof(SerModel).CreateGetValueFunction("Part.Name"))(m));
            // The value arrives as text and is converted to the int field; true means the member
            // was found and set.
            Assert.True(m.SetMemberValue("Count", "7"));
            Assert.Equal(7, m.MemberValue<int>("Count"));
            var item = new CloneItem();
            // Setting null on the int? field clears its default of 3.
            Assert.True(item.SetMemberValue("Limit", null));
            Assert.Null(item.Limit);
            Assert.True(new SerPart { Name = "p" }.ComplexEquals(m.Part));
            Assert.False(new SerPart { Name = "q" }.ComplexEquals(m.Part));
            // Strings are quoted and members are joined with ", ", so "a b" keeps its space inside
            // the quotes and the float Size prints as 0.
            Assert.Equal("Name = \"a b\", Size = 0", CustomVisualizer.ToString(new SerPart { Name = "a b" }));

            using (var rsa = new RSACryptoServiceProvider())
            {
                // The method is found by its namespace-qualified name and called with the text and
                // the key; the returned signature is then verified against the same key.
                var signature = (string)ReflectionExtensions.InvokeFunction("CaldaRel.RSACrypting.SignData", "text", rsa);
                Assert.True(RSACrypting.VerifySignature(rsa, "text", signature));
            }
            // A name that resolves to no method gives null rather than an exception.
            Assert.Null(ReflectionExtensions.InvokeFunction("CaldaRel.RSACrypting.Missing"));
        }
    }
}
