/*
 * Tests ObservableBindingList and the two sublist types that mirror part of one. ListUpdated must
 * fire once after a burst of changes, delivered through the message loop, so the tests pump
 * messages with UtilitiesTests.Pump and collect exceptions raised there via
 * Application.ThreadException. SynchronizedPartialList keeps items of a subtype, optionally
 * leaving out listed types and repeated values of a named property.
 * SynchronizedPartialListWithFiltering hides items by type name and repeated display names.
 * Changes on either side must reach the other, and clearing a sublist removes only what it held.
 * The small ListAnimal hierarchy supplies the types and the Name and DisplayName values these
 * lists inspect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CaldaRel.Tests
{
    public class ListAnimal : ICloneable
    {
        public string Name { get; set; }
        public string DisplayName { get { return Name; } }
        /// <summary>
        /// Clone appends an apostrophe, so a cloned item can be told apart from its source.
        /// </summary>
        public object Clone() { return new ListAnimal { Name = Name + "'" }; }
    }

    public class ListDog : ListAnimal { }

    /// <summary>
    /// A ListDog that also implements INotSynchronizedItem. The dog sublist below leaves it out.
    /// </summary>
    public class ListPuppy : ListDog, INotSynchronizedItem { }

    [Collection("Message loop")]
    public class ListTests
    {
        [Fact]
        public void ListUpdatedOnceAfterBurst()
        {
            var errors = new List<Exception>();
            ThreadExceptionEventHandler onError = (s, e) => errors.Add(e.Exception);
            // Exceptions thrown in handlers run from the message loop surface through
            // ThreadException, not at the caller, so they are collected and checked at the end.
            Application.ThreadException += onError;
            try
            {
                var list = new ObservableBindingList<string>();
                int updates = 0;
                ListChangedEventHandler handler = (s, e) => updates++;
                list.ListUpdated += handler;
                list.Add("b");
                list.Add("c");
                list.Add("a");
                list.RemoveAt(1);
                // The first pump waits up to 5 s for an update. The second gives a further 400 ms
                // in which no extra update may arrive: four changes, one update.
                UtilitiesTests.Pump(5000, () => updates > 0);
                UtilitiesTests.Pump(400);
                Assert.Equal(1, updates);

                list.Sort(Comparer<string>.Default);
                // b, c, a with index 1 removed leaves b, a, and sorting gives a, b.
                Assert.Equal(new[] { "a", "b" }, list);

                // Dropping the last handler stops the pending update.
                list.ListUpdated -= handler;
                // Adding and removing the handler again shows that a later drop to zero handlers
                // also leaves nothing pending, so no update arrives within 500 ms.
                list.ListUpdated += handler;
                list.ListUpdated -= handler;
                UtilitiesTests.Pump(500);
                Assert.Equal(1, updates);
                Assert.Empty(errors);
            }
            finally
            {
                Application.ThreadException -= onError;
            }

            var animals = new ObservableBindingList<ListAnimal> { new ListAnimal { Name = "a" } };
            // Cloning the list clones each item, so the copy's element carries ListAnimal.Clone's
            // name, "a'".
            Assert.Equal("a'", ((ObservableBindingList<ListAnimal>)animals.Clone())[0].Name);
        }

        [Fact]
        public void PartialListMirrorsAddsAndRemoves()
        {
            var rex = new ListDog { Name = "rex" };
            var all = new ObservableBindingList<ListAnimal> { new ListAnimal(), rex };
            // The sublist is built from the current base contents and keeps only ListDog items.
            var dogs = new SynchronizedPartialList<ListAnimal, ListDog>(all);
            Assert.Equal(new[] { rex }, dogs);

            var fido = new ListDog { Name = "fido" };
            all.Add(fido);
            all.Add(new ListAnimal());
            all.Add(new ListPuppy());
            var max = new ListDog { Name = "max" };
            // Adding to the sublist also adds to the base list.
            dogs.Add(max);
            Assert.Equal(new[] { rex, fido, max }, dogs);
            Assert.Contains(max, all);

            // Removing from either side removes from both: rex through dogs, fido through all.
            // That leaves all with two plain animals, the puppy and max, 4 items in all.
            dogs.Remove(rex);
            all.Remove(fido);
            Assert.Equal(new[] { max }, dogs);
            Assert.Equal(4, all.Count);
            Assert.DoesNotContain(rex, all);

            // Excluded types and repeated names stay out.
            var unique = new SynchronizedPartialList<ListAnimal, ListDog>(all, new List<Type> { typeof(ListPuppy) }, "Name");
            // unique starts from all and holds only max, because the puppy's type is excluded.
            // This second max repeats a name and stays out, so only rex joins.
            all.Add(new ListDog { Name = "max" });
            all.Add(new ListDog { Name = "rex" });
            Assert.Equal(new[] { "max", "rex" }, unique.Select(d => d.Name));
        }

        [Fact]
        public void FilteredListMirrorsBothWays()
        {
            var a = new ListAnimal { Name = "A" };
            var all = new ObservableBindingList<ListAnimal> { a, new ListAnimal { Name = "A" }, new ListDog { Name = "D" } };
            // Items whose type name is ListDog are hidden, and of the two "A" animals only the
            // first is shown.
            var shown = new SynchronizedPartialListWithFiltering<ListAnimal, ListAnimal>(all, new List<string> { "ListDog" });
            Assert.Equal(new[] { a }, shown);

            var b = new ListAnimal { Name = "B" };
            shown.Add(b);
            Assert.Contains(b, all);
            // Removing a from the sublist takes it out of the base list too.
            shown.Remove(a);
            Assert.DoesNotContain(a, all);

            // A freed display name can be shown again.
            var a2 = new ListAnimal { Name = "A" };
            // a is gone, so the name "A" is free again and a2 is shown after b.
            all.Add(a2);
            Assert.Equal(new[] { b, a2 }, shown);
        }

        [Fact]
        public void PartialListKeepsWhatItNeverHeld()
        {
            // Clearing the sublist leaves an excluded type and a repeated name in the base list.
            var a = new ListAnimal { Name = "a" };
            var d = new ListDog { Name = "d" };
            var a2 = new ListAnimal { Name = "a" };
            var all = new ObservableBindingList<ListAnimal> { a, d, a2 };
            var shown = new SynchronizedPartialList<ListAnimal, ListAnimal>(all, new List<Type> { typeof(ListDog) }, "Name");
            Assert.Equal(new[] { a }, shown);
            // Only a leaves all. d (an excluded type) and a2 (a repeated name) were never in the
            // sublist.
            shown.Clear();
            Assert.Equal(new ListAnimal[] { d, a2 }, all);

            // So does a filtered list, and it shows a cleared display name again.
            var pets = new ObservableBindingList<ListAnimal> { a, d, a2 };
            var filtered = new SynchronizedPartialListWithFiltering<ListAnimal, ListAnimal>(pets, new List<string> { "ListDog" });
            filtered.Clear();
            Assert.Equal(new ListAnimal[] { d, a2 }, pets);
            // After the clear, the filtered list holds only the re-added a. a2, hidden before the
            // clear, is still not shown.
            pets.Add(a);
            Assert.Equal(new[] { a }, filtered);

            // A null name is a value like any other.
            var rex = new ListDog { Name = "rex" };
            var nameless = new ListDog();
            var dogs = new ObservableBindingList<ListAnimal> { rex };
            var unique = new SynchronizedPartialList<ListAnimal, ListDog>(dogs, null, "Name");
            dogs.Add(nameless);
            dogs.Add(new ListDog());
            // ResetBindings makes the sublist rebuild. The second nameless dog repeats the null
            // name, so only the first stays, and a freshly built list agrees.
            dogs.ResetBindings();
            Assert.Equal(new[] { rex, nameless }, unique);
            Assert.Equal(new[] { rex, nameless }, new SynchronizedPartialList<ListAnimal, ListDog>(dogs, null, "Name"));

            // A listener that fails once does not stop later changes from syncing.
            ListChangedEventHandler fail = null;
            // The handler unsubscribes before throwing, so it fails only once, and the exception
            // reaches the caller of dogs.Add.
            fail = (s, e) => { unique.ListChanged -= fail; throw new InvalidOperationException(); };
            unique.ListChanged += fail;
            Assert.Throws<InvalidOperationException>(() => dogs.Add(new ListDog { Name = "max" }));
            var fido = new ListDog { Name = "fido" };
            // After that failure, the sublist still pushes its own additions to the base list.
            unique.Add(fido);
            Assert.Contains(fido, dogs);
            fail = (s, e) => { filtered.ListChanged -= fail; throw new InvalidOperationException(); };
            filtered.ListChanged += fail;
            Assert.Throws<InvalidOperationException>(() => pets.Add(new ListAnimal { Name = "e" }));
            filtered.Add(rex);
            Assert.Contains(rex, pets);

            // A base item that is no topic can be hidden from a topic sublist.
            var topic = new CaldaRel.Topics.Topic();
            var note = new CaldaRel.Topics.Comment();
            var store = new ObservableBindingList<CaldaRel.Topics.Comment> { topic, note };
            var topics = new SynchronizedPartialList<CaldaRel.Topics.Comment, CaldaRel.Topics.Topic>(store);
            note.ObjectState |= VdcBaseObject.ObjectStates.NotInPartialList;
            Assert.Equal(new[] { topic }, topics);
        }

        [Fact]
        public void RemovingHandlerMayRemoveEntriesItself()
        {
            var list = new ObservableBindingList<string> { "a", "b", "c" };
            ObservableBindingList<string>.RemoveItemEventHandler once = null;
            // The handler removes "a" while "b" is being removed, so both go and c is left. It
            // unsubscribes first so the nested Remove does not call it again.
            once = (s, e) => { list.OnRemovingItem -= once; list.Remove("a"); };
            list.OnRemovingItem += once;
            list.Remove("b");
            Assert.Equal(new[] { "c" }, list);

            list.Add("d");
            // This time the handler removes the very item already being removed. The list must end
            // with d alone, with c removed once.
            once = (s, e) => { list.OnRemovingItem -= once; list.Remove(e.RemovedItem); };
            list.OnRemovingItem += once;
            list.Remove("c");
            Assert.Equal(new[] { "d" }, list);
        }
    }
}
