/*
 * Keeps a duplicate-free collection in a List that is re-sorted after every add and whenever a
 * contained item raises PropertyChanged, so enumeration follows comparer order. Each added item
 * gets a handler attached, and Remove and Clear detach it, so only held items can trigger
 * re-sorting. Every membership or order change is announced as a CollectionChanged Reset, since
 * any position may shift. Item property changes that alter the order are also forwarded as
 * PropertyChanged. SetComparer is meant to be called before adding, or sorting uses the default
 * comparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Common
{    
    public class CObservableSortedSet<T> :    ICollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
        where T: INotifyPropertyChanged, IComparable
    {
        /// <summary>
        /// This is null until SetComparer is called. List.Sort treats null as
        /// Comparer&lt;T&gt;.Default, which here falls back to T's IComparable.
        /// </summary>
        IComparer<T> _comparer;
        List<T> _innerCollection;
        public CObservableSortedSet()
        {
            _innerCollection = new List<T>();
        }

        /// <summary>
        /// Existing items are not re-sorted. The new order takes effect at the next add or
        /// reordering property change.
        /// </summary>
        public void SetComparer(IComparer<T> comparer)
        {            
            _comparer = comparer;
        }

        public IEnumerator<T> GetEnumerator()
        {
           return _innerCollection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Duplicates are judged by Equals via List.Contains. A duplicate leaves the list, handlers
        /// and events untouched and reports added = false.
        /// </summary>
        public void Add(T item, out bool added)
        {
            if (_innerCollection.Contains(item))
            {
                added = false;
                return;
            }
            _innerCollection.Add(item);
            _innerCollection.Sort(_comparer); // Sort using comparer
            // The handler is attached only for newly inserted items, so Add never subscribes a
            // held item twice.
            item.PropertyChanged += item_PropertyChanged;
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); // Notify UI to refresh
            }
            added = true;
        }

        /// <summary>
        /// ICollection&lt;T&gt; entry point; it discards whether the item was actually inserted.
        /// </summary>
        public void Add(T item)
        {
            bool dummy;
            Add(item, out dummy);
            
        }

        /// <summary>
        /// Removes the first Equals match. When nothing matches, no event is raised and no handler
        /// is detached.
        /// </summary>
        public bool Remove(T item)
        {            
            bool removed = _innerCollection.Remove(item);
            if (removed)
            {
                if (CollectionChanged != null)
                {
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); // Notify UI to refresh
                }
                item.PropertyChanged -= item_PropertyChanged;
            }
            return removed;
        }

        /// <summary>
        /// A copy is sorted rather than the live list, so the current order can be compared against
        /// it. With keys [1,3,5], if 3 becomes 6, the copy sorts to [1,5,6], differs from [1,6,5],
        /// replaces the list and raises Reset. If 3 becomes 2, the copy [1,2,5] matches and nothing
        /// is raised, not even PropertyChanged.
        /// </summary>
        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {            
            var newList = new List<T>(_innerCollection);            
            newList.Sort(_comparer);
            // if the order is unchanged there is no need to notify

            if (newList.SequenceEqual(this)) 
                return;

            _innerCollection = newList;
            
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); // Notify UI to refresh
            }

            if (PropertyChanged != null)
            {
                // Forwards the item's event args with this collection as sender, so listeners get
                // the property name but not which item changed.
                PropertyChanged(this, e); // Notify UI to refresh
            }
        }

        /// <summary>
        /// Every handler is detached before emptying. Reset is raised even when the set was already
        /// empty.
        /// </summary>
        public void Clear()
        {
            foreach (T item in _innerCollection)
                item.PropertyChanged -= item_PropertyChanged;
            _innerCollection.Clear();
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); // Notify UI to refresh
            }
        }

        public bool Contains(T item)
        {
            return _innerCollection.Contains(item);
        }

        /// <summary>
        /// Returns default(T) when no item matches, as List.Find does.
        /// </summary>
        public T Find(Predicate<T> match)
        {
            return _innerCollection.Find(match);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _innerCollection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _innerCollection.Count; }
        }

        /// <summary>
        /// Delegates to the inner List, which reports itself writable.
        /// </summary>
        public bool IsReadOnly
        {
            get { return ((ICollection<T>)_innerCollection).IsReadOnly; }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
