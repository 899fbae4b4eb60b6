/*
 * Builds an in-memory library of a material group, two roads and a building, then checks several
 * things against it: lookups by type and name, the ids and names passed to a GetSettings callback,
 * an XML round trip, localized and short names, and icons read from a file or from base64 text.
 * The tests run in the shared message-loop collection because library calls may show message
 * boxes. CloseDialogs wraps such calls with a timer that closes every open form, so a modal box
 * cannot stall the run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using CaldaRel.Library;
using Xunit;

namespace CaldaRel.Tests
{
    [Collection("Message loop")]
    public class LibraryTests
    {
        static LibraryCollection NewLibrary()
        {
            var materials = new LibrarySettingsBase("LibraryMaterials");
            materials.ChildItems.Add(new LibraryMaterial { SettingsName = "Asphalt", ExternalId3d = 7 });
            var road = new LibrarySettingsRoad { SettingsName = "Street" };
            road.RoadSegments.Add(new RoadSegment { SegmentWidth = 3.5 });
            road.RoadSegments.Add(new RoadSegment { SegmentWidth = 1 });
            var lib = new LibraryCollection();
            // Order matters: GetSettings numbers matching items from the start id in list order.
            lib.LibraryItems.AddRange(new LibrarySettingsBase[] { materials, road, new LibrarySettingsRoad { SettingsName = "Path" }, new LibrarySettingsBuilding { SettingsName = "House" } });
            return lib;
        }

        // Closes any message box the code shows, so a failing run does not hang.
        static T CloseDialogs<T>(Func<T> f)
        {
            // A Windows Forms timer ticks through the message loop, so it still fires while a
            // modal message box is pumping messages.
            var timer = new Timer { Interval = 200 };
            // The form list is copied first because closing a form changes Application.OpenForms
            // during the loop.
            timer.Tick += (s, e) => { foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>())) form.Close(); };
            timer.Start();
            try { return f(); }
            finally { timer.Dispose(); }
        }

        [Fact]
        public void LibraryLookups()
        {
            var lib = NewLibrary();
            lib.Init();
            var names = new List<string>();
            var ids = new List<int>();
            CloseDialogs(() => { lib.GetSettings("LibrarySettingsRoad", (target, id, name, local, description, handler, icon, bigIcon, settings, ribbon) => { ids.Add(id); names.Add(name); }, 100, null, null); return 0; });
            // Ids start at the 100 passed in and rise by one per matching item, giving Street 100
            // and Path 101. The building and the materials are skipped.
            Assert.Equal(new[] { 100, 101 }, ids);
            Assert.Equal(new[] { "Street", "Path" }, names);

            Assert.Equal(7, lib.GetMaterialId("Asphalt"));
            // An unknown material gives 0, not an exception.
            Assert.Equal(0, lib.GetMaterialId("Gravel"));
            // The total width is the sum of the segment widths: 3.5 + 1 = 4.5.
            Assert.Equal(4.5, ((LibrarySettingsRoad)lib.GetItem("LibrarySettingsRoad", "Street")).GetTotalWidth());
            Assert.Equal("House", lib.GetItem("LibrarySettingsBuilding").SettingsName);
            // Type and name must both match, so a name that belongs to another type gives null.
            Assert.Null(lib.GetItem("LibrarySettingsBuilding", "Street"));
            // GetItem on a group returns the same child instance, not a copy.
            Assert.Same(lib.Materials.ChildItems[0], lib.GetItem(lib.Materials, "Asphalt"));
        }

        [Fact]
        public void LibraryItemSavedAndLoadedAsXml()
        {
            var serializer = new XmlSerializer(typeof(LibrarySettingsRoad));
            var text = new StringWriter();
            // The road is serialized through its own type's serializer, and the 4.5 check below
            // shows that its segments survive the round trip.
            serializer.Serialize(text, NewLibrary().GetItem("LibrarySettingsRoad", "Street"));
            var road = (LibrarySettingsRoad)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal("Street", road.SettingsName);
            Assert.Equal(4.5, road.GetTotalWidth());
        }

        [Fact]
        public void LocalizedNames()
        {
            var item = new LibrarySettingsBase("LibraryMaterials") { SettingsName = "Road - A 1", SettingsNameFi = "Tie" };
            string culture = VdcProgramSettings.Culture;
            try
            {
                // SettingsNameLocal gives the Finnish name under fi-FI and falls back to the
                // constructor's name when the culture is empty.
                VdcProgramSettings.Culture = "fi-FI";
                Assert.Equal("Tie", item.SettingsNameLocal);
                VdcProgramSettings.Culture = "";
                Assert.Equal("LibraryMaterials", item.SettingsNameLocal);
                VdcProgramSettings.Culture = "de-DE";
                // The short name drops the spaces and the " - " separator, so "Road - A 1" becomes
                // "Road_A1".
                Assert.Equal("Road_A1", item.GetShortName());
            }
            finally
            {
                VdcProgramSettings.Culture = culture;
            }
        }

        [Fact]
        public void IconsFromFileOrEmbedded()
        {
            // Empty file and image strings give null. CloseDialogs closes any message box shown on
            // the way.
            Assert.Null(CloseDialogs(() => LibraryCollection.GetImage("", "")));
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bmp = new Bitmap(5, 3))
            {
                bmp.Save(file, ImageFormat.Png);
                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms, ImageFormat.Png);
                    var lib = new LibraryCollection();
                    var item = new LibrarySettingsBuilding { SettingsName = "House" };
                    item.ItemIcons.SmallIconFile = file;
                    // The small icon is read from a file and the big one from base64 PNG text.
                    // Both must decode to the 5x3 source bitmap.
                    item.ItemIcons.BigIconImage = Convert.ToBase64String(ms.ToArray());
                    lib.LibraryItems.Add(item);
                    var icons = new List<Image>();
                    // Asking GetSettings for the item's name, not its type, still reaches the
                    // building.
                    CloseDialogs(() => { lib.GetSettings("House", (target, id, name, local, description, handler, icon, bigIcon, settings, ribbon) => { icons.Add(icon); icons.Add(bigIcon); }, 0, null, null); return 0; });
                    Assert.Equal(new Size(5, 3), icons[0].Size);
                    Assert.Equal(new Size(5, 3), icons[1].Size);
                }
            }
            File.Delete(file);
        }
    }
}
