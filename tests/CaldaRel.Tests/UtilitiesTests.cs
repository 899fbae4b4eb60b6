/*
 * Tests helper classes used across the UI: late-bound method calls, comparers that sort rows by
 * property descriptors, a multi-dimensional array walk, image resizing, a deferred updater and a
 * collection that reports item changes. The class belongs to the "Message loop" collection, so
 * xUnit does not run it in parallel with other tests of that collection. Pump runs the WinForms
 * message loop on the test thread, so timer-driven code can fire while a test waits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using VdcUi.ArrayExtensions;
using Xunit;

namespace CaldaRel.Tests
{
    /// <summary>
    /// Its methods are private, so ClassCaller has to reach non-public members by reflection.
    /// </summary>
    class CallTarget
    {
        void Add(int a, ref int sum, out string text) { sum += a; text = "sum " + sum; }
        static int Twice(int x) { return 2 * x; }
    }

    public class SortRow : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public int Age { get; set; }
        public DateTime Date { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public void Touch() { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name")); }
    }

    [Collection("Message loop")]
    public class UtilitiesTests
    {
        // Runs the message loop for the given time, or until the condition holds.
        internal static void Pump(int milliseconds, Func<bool> until = null)
        {
            var sw = Stopwatch.StartNew();
            // Stops at the time limit or as soon as until returns true. Sleep keeps the loop from
            // spinning.
            while (sw.ElapsedMilliseconds < milliseconds && (until == null || !until()))
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void LateBoundCallsWithRefAndStatic()
        {
            var cc = new ClassCaller(new CallTarget());
            int sum = 1;
            string text = null;
            cc.DoCall("Add", 2, ref sum, ref text);
            Assert.Equal(3, sum);
            Assert.Equal("sum 3", text);
            // Passing sum and text by value instead of by ref makes DoCall return null.
            Assert.Null(cc.DoCall("Add", 2, sum, text));

            // This constructor names the assembly and type instead of taking an instance. A
            // leading "!" calls the static method; without it the call throws
            // NotSupportedException.
            var sc = new ClassCaller("CaldaRel.Tests", typeof(CallTarget).FullName, true);
            Assert.Equal(8, sc.DoCall("!Twice", 4));
            Assert.Throws<NotSupportedException>(() => sc.DoCall("Twice", 4));
        }

        [Fact]
        public void SortByOnePropertyThenAnother()
        {
            var props = TypeDescriptor.GetProperties(typeof(SortRow));
            var rows = new List<SortRow> { new SortRow { Name = "b", Age = 1 }, new SortRow { Name = "a", Age = 3 }, new SortRow { Name = "c", Age = 2 } };
            // One comparer is reused; SetPropertyAndDirection later switches it to Age descending.
            var cmp = new PropertyComparer<SortRow>(props["Name"], ListSortDirection.Ascending);
            rows.Sort(cmp);
            Assert.Equal("abc", string.Concat(rows.Select(r => r.Name)));
            cmp.SetPropertyAndDirection(props["Age"], ListSortDirection.Descending);
            rows.Sort(cmp);
            Assert.Equal(new[] { 3, 2, 1 }, rows.Select(r => r.Age));
        }

        [Fact]
        public void MultiPropertySortOnSeveralKeys()
        {
            var props = TypeDescriptor.GetProperties(typeof(SortRow));
            var day = new DateTime(2020, 5, 1);
            // Ages 1 and 2 fall at 9:00 and 10:00 on the same day, and age 5 a day earlier.
            // Sorting ascending by full date gives 5, 1, 2.
            var rows = new List<SortRow> { new SortRow { Age = 1, Date = day.AddHours(9) }, new SortRow { Age = 2, Date = day.AddHours(10) }, new SortRow { Age = 5, Date = day.AddDays(-1) } };
            var keys = new List<SortProperty> { new SortProperty(props["Date"], SortOrder.ASC), new SortProperty(props["Age"], SortOrder.DESC) };
            var cmp = new MultiPropertyComparer<SortRow>(keys);
            rows.Sort(cmp);
            Assert.Equal(new[] { 5, 1, 2 }, rows.Select(r => r.Age));
            // Ignoring the time makes ages 1 and 2 tie on date, so the second key, Age descending,
            // puts 2 before 1.
            cmp.ExcludeTimeFromDate = true;
            rows.Sort(cmp);
            Assert.Equal(new[] { 5, 2, 1 }, rows.Select(r => r.Age));
            // keys is shared with the comparer, so flipping the first key's order works without a
            // new comparer: 2 and 1 on the later day, then 5.
            keys[0].Order = SortOrder.DESC;
            rows.Sort(cmp);
            Assert.Equal(new[] { 2, 1, 5 }, rows.Select(r => r.Age));
        }

        [Fact]
        public void ValuesCompareAsNumbersWithNullFirst()
        {
            var cmp = new ValueComparer();
            // long and decimal values compare as numbers. null sorts first in ascending order and
            // last in descending, and two nulls compare equal.
            Assert.True(cmp.CompareValues(10L, 9L, SortOrder.ASC) > 0);
            Assert.True(cmp.CompareValues(10m, 9m, SortOrder.ASC) > 0);
            Assert.True(cmp.CompareValues(null, "a", SortOrder.ASC) < 0);
            Assert.True(cmp.CompareValues(null, "a", SortOrder.DESC) > 0);
            Assert.Equal(0, cmp.CompareValues(null, null, SortOrder.ASC));
        }

        [Fact]
        public void ArrayWalkAndReferenceEquality()
        {
            var visited = new List<string>();
            // ForEach varies the first index fastest, so 0,0 is followed by 1,0.
            new int[2, 2].ForEach((a, pos) => visited.Add(pos[0] + "," + pos[1]));
            Assert.Equal(new[] { "0,0", "1,0", "0,1", "1,1" }, visited);
            // Two equal strings that are different objects are not equal under
            // ReferenceEqualityComparer.
            Assert.False(new VdcUi.ReferenceEqualityComparer().Equals(new string('a', 2), new string('a', 2)));
            var key = new VdcLocalizableDateTime();
            var tracked = new HashSet<object>(new VdcUi.ReferenceEqualityComparer()) { key };
            // Changing the key's field after adding it does not lose it from the set, since lookup
            // uses reference identity.
            key._datetimeUtc = DateTime.UtcNow;
            Assert.Contains(key, tracked);
        }

        [Fact]
        public void ImagesResizedAndCropped()
        {
            using (var src = new Bitmap(400, 300))
            {
                using (var g = Graphics.FromImage(src))
                {
                    g.Clear(Color.Blue);
                    // A red band 50 of 400 pixels wide runs down the left edge.
                    g.FillRectangle(Brushes.Red, 0, 0, 50, 300);
                }
                // Scaling to 100 pixels high gives about 133 by 100. The excess width is cut away,
                // taking the band of about 17 pixels with it, so x = 2 is not red.
                var crop = src.ResizeCropExcess(100, 100);
                Assert.Equal(new Size(100, 100), crop.Size);
                Assert.True(((Bitmap)crop).GetPixel(2, 50).R < 60);
                // Fitting 400 by 300 inside 200 by 200 keeps 4:3 and gives 200 by 150. A target
                // larger than the image returns the same bitmap.
                Assert.Equal(new Size(200, 150), src.ResizeProportional(200, 200).Size);
                Assert.Same(src, src.ResizeProportional(800, 800));
            }
        }

        [Fact]
        public void DeferredUpdateRunsOnceAfterBurst()
        {
            int calls = 0;
            // Five calls 30 ms apart each restart the 300 ms wait, so the action runs once, after
            // the burst ends.
            var du = new DeferredUpdater(() => calls++, 300);
            for (int i = 0; i < 5; i++)
            {
                du.DeferUpdate();
                Pump(30);
            }
            Pump(5000, () => calls > 0);
            Pump(400);
            Assert.Equal(1, calls);
            du.DeferUpdate();
            // Cancel(true) still runs the pending update, so the count reaches 2.
            du.Cancel(true);
            Pump(300);
            Assert.Equal(2, calls);
        }

        [Fact]
        public void CollectionReportsItemChanges()
        {
            var c = new ObservableBindingCollection<SortRow>();
            var row = new SortRow();
            c.Add(row);
            var actions = new List<string>();
            // The handler is attached after Add, so only later events count. A change on an item
            // arrives as Reset, a removal as Remove, and a removed item's change raises nothing.
            c.CollectionChanged += (s, e) => actions.Add(e.Action.ToString());
            row.Touch();
            c.Remove(row);
            row.Touch();
            Assert.Equal(new[] { "Reset", "Remove" }, actions);
        }
    }
}
