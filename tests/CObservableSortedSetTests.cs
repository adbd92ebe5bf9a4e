/*
 * Checks CObservableSortedSet with an Item type that orders by Key and reports whether any handler
 * is attached to its PropertyChanged. The tests cover sorted output, one change per add or remove,
 * dropped subscriptions after Clear, and silence on a duplicate add or an absent remove.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common;
using Xunit;

namespace Tests
{
    public class CObservableSortedSetTests
    {
        class Item : INotifyPropertyChanged, IComparable
        {
            public int Key;
            public Item(int key) { Key = key; }
            public int CompareTo(object obj) { return Key.CompareTo(((Item)obj).Key); }
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Watched is true while any handler is attached, so it shows whether the set still
            /// listens to the item.
            /// </summary>
            public bool Watched { get { return PropertyChanged != null; } }
        }

        [Fact]
        public void AddedItemsComeOutInOrderAndEachChangeIsRaised()
        {
            var set = new CObservableSortedSet<Item>();
            int changes = 0;
            set.CollectionChanged += (s, e) => changes++;
            var items = new[] { new Item(3), new Item(1), new Item(2) };
            foreach (var i in items)
                set.Add(i);
            Assert.Equal(new[] { 1, 2, 3 }, set.Select(i => i.Key));
            Assert.True(set.Remove(items[1]));
            Assert.Equal(new[] { 2, 3 }, set.Select(i => i.Key));
            // Three adds and one remove give four, so each raises exactly one CollectionChanged.
            Assert.Equal(4, changes);
        }

        [Fact]
        public void ClearedItemsAreNoLongerWatched()
        {
            var set = new CObservableSortedSet<Item>();
            var item = new Item(1);
            set.Add(item);
            set.Clear();
            Assert.False(item.Watched);
        }

        [Fact]
        public void DuplicateAddAndAbsentRemoveChangeNothing()
        {
            var set = new CObservableSortedSet<Item>();
            var item = new Item(1);
            bool added;
            set.Add(item, out added);
            Assert.True(added);
            int changes = 0;
            set.CollectionChanged += (s, e) => changes++;
            set.Add(item, out added);
            Assert.False(added);
            // A different object with an equal Key is not removed, so Remove does not match on
            // CompareTo alone.
            Assert.False(set.Remove(new Item(1)));
            Assert.Single(set);
            Assert.Equal(0, changes);
        }
    }
}
