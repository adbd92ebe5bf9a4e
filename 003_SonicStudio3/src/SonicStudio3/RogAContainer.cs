/*
 * Mirrors a CloudStorage's RogA items in an ObservableCollection capped at ten, newest first.
 * While storage is connected, a browse appends each downloaded file. A successful browse then
 * sorts the list by date and trims it, deleting the trimmed items from storage too, and a
 * disconnect clears the list. Each RogA the AutoSaveEngine reports is put in front and the list is
 * trimmed again. Storage callbacks run through the application Dispatcher before touching the
 * collection, and MostRecentElement tracks the latest date inserted.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Collections.Generic;

namespace SonicStudio3
{
    public class RogAContainer : System.ComponentModel.INotifyPropertyChanged
    {
        #region private members

        private CloudStorage    _storage;
        private bool            _isBrowsing;
        /// <summary>
        /// True after a successful browse; it blocks further browses until a disconnect or Clear
        /// resets it.
        /// </summary>
        private bool            _isBrowseDone;
        /// <summary>
        /// Items beyond this many, counted from the front, are removed and deleted from storage.
        /// </summary>
        private const int       MaxElementsCount = 10;


        #endregion

        #region events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region private methods

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region properties

        public AutoSaveEngine AutoSaveEngine
        {
            get
            {
                return _storage.AutoSaveEngine;
            }
        }

        public ObservableCollection<RogA> Elements
        {
            get
            {
                return _elements;
            }
        }

        public bool IsBrowsing
        {
            get
            {
                return _isBrowsing;
            }
            private set
            {
                _isBrowsing = value;
                NotifyPropertyChanged("IsBrowsing");
            }
        }

        public bool IsBrowseDone
        {
            get
            {
                return _isBrowseDone;
            }
            private set
            {
                _isBrowseDone = value;
                NotifyPropertyChanged("IsBrowseDone");
            }
        }

        /// <summary>
        /// Changes to this property raise no PropertyChanged.
        /// </summary>
        public RogA MostRecentElement { get; private set; }

        #endregion

        private ObservableCollection<RogA> _elements = new ObservableCollection<RogA>();

        /// <summary>
        /// Handlers are attached before the first Browse. If storage is not yet connected, Browse
        /// does nothing and the later IsConnected change starts it.
        /// </summary>
        public RogAContainer(CloudStorage storage)
        {
            MostRecentElement = null;

            _storage = storage;
            _storage.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Storage_PropertyChanged);
            AutoSaveEngine.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(AutoSaveEngine_PropertyChanged);


            // Connect to the storage to retrieve RogAs
            Browse();

        }

        private void Storage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsConnected")
            {
                // Should be called on the UI thread because we're dealing with ObservableCollections
                Application.Current.Dispatcher.Invoke((System.Action)(() =>
                {
                    // A connect browses and a disconnect clears; Invoke blocks the notifying
                    // thread until this finishes on the UI thread.
                    if (_storage.IsConnected)
                        Browse();
                    else
                        Clear();
                }));
            }
        }

        private void AutoSaveEngine_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LastRoga")
            {
                // RogA were uploaded
                // Refresh the list
                // Should be called on the UI thread because we're dealing with ObservableCollections
                if (AutoSaveEngine.LastRoga != null)
                {
                    Application.Current.Dispatcher.Invoke((System.Action)(() =>
                        {
                            // Example: with ten items, the new one makes eleven, and the one at
                            // index 10 is removed and deleted from storage.
                            InsertFront(AutoSaveEngine.LastRoga);

                            DeleteExtraElements();
                        }));

                }
            }
        }

        /// <summary>
        /// Same guards as the internal call, so it does nothing while a browse runs or after one
        /// has succeeded.
        /// </summary>
        public void AskForBrowse()
        {
            Browse();
        }

        #region private methods

        private void Browse()
        {
            if (!IsBrowsing && !IsBrowseDone && _storage != null && _storage.IsConnected)
            {
                // a new browse thread can be opened once the browse has been completely done
                if (_storage.BrowseRoga(FileDownloadedDelegate, BrowseFinishedDelegate))
                {
                    // The flags change only when BrowseRoga accepts the request; a refused request
                    // leaves both false, so a later call can try again.
                    IsBrowsing = true;
                    IsBrowseDone = false;
                }
            }
        }

        private void BrowseOver(bool success)
        {
            if (success)
            {
                // Sorting waits for the whole browse because files are appended in arrival order.
                SortElements();
                DeleteExtraElements();
            }
            else
            {
                // On failure the items downloaded so far remain unsorted, and IsBrowseDone stays
                // false so another browse can start.
                Console.WriteLine("Browse failed");
            }

            IsBrowsing = false;
            IsBrowseDone = success;
        }

        private void Clear()
        {
            lock (Elements)
            {
                // Resetting IsBrowseDone lets the next connection browse afresh.
                Elements.Clear();
                ClearMostRecentElement();
                IsBrowseDone = false;
            }
        }

        private void InsertFront(RogA roga)
        {
            lock (Elements)
            {
                Elements.Insert(0, roga);
                UpdateMostRecentElement(roga);
            }
        }

        private void InsertBack(RogA roga)
        {
            lock (Elements)
            {
                Elements.Add(roga);
                UpdateMostRecentElement(roga);
            }
        }

        /// <summary>
        /// Bubble sort by Date, newest first, using Move so the collection raises move
        /// notifications; ties keep their order. Example: dates 1, 3, 2 become 3, 1, 2 after the
        /// first swap and 3, 2, 1 after the second.
        /// </summary>
        private void SortElements()
        {
            // Must be invoked on UI thread because we're dealing with ObservableCollections
            lock (Elements)
            {
                for (int i = Elements.Count - 1; i >= 0; i--)
                {
                    for (int j = 1; j <= i; j++)
                    {
                        RogA o1 = _elements[j - 1];
                        RogA o2 = _elements[j];

                        DateTime d1 = o1.Date;
                        DateTime d2 = o2.Date;
                        if (d1 < d2)
                        {
                            Elements.Move(j, j - 1);
                        }
                    }
                }
            }
        }

        private void DeleteExtraElements()
        {
            // Must be invoked on UI thread because we're dealing with ObservableCollections
            lock (Elements)
            {
                // While disconnected nothing is trimmed, so the list can stay above ten until the
                // next trim.
                if (!_storage.IsConnected)
                    return;

                // Items are gathered first because removing inside the index loop would shift
                // later items. With twelve items, for example, those at indexes 10 and 11 are
                // removed.
                ObservableCollection<RogA> toDelete = new ObservableCollection<RogA>();
                if (_elements.Count > MaxElementsCount)
                {
                    for (int i = MaxElementsCount; i < _elements.Count; i++)
                    {
                        toDelete.Add(_elements[i]);
                    }


                    foreach (RogA r in toDelete)
                    {
                        Elements.Remove(r);
                        // Deletion is requested by the item's name.
                        _storage.DeleteRoga(r.Name, DeleteFinishedDelegate);
                    }
                }
            }
        }

        /// <summary>
        /// Clear resets it to null; an insert whose date equals the current one does not replace
        /// it.
        /// </summary>
        private void UpdateMostRecentElement(RogA insertedElement)
        {
            // the elements are inserted in a sequential manner so there is no need to look up the entire list
            // we can inspect if the date of the new element is superior to the date of the current most recent element
            // the order of the checks is important: if the most recent element is null it can't be dereferenced
            if (MostRecentElement == null || insertedElement.Date > MostRecentElement.Date)
                MostRecentElement = insertedElement;
        }

        private void ClearMostRecentElement()
        {
            MostRecentElement = null;
        }

        #endregion

        #region Delegates

        private void FileDownloadedDelegate(System.IO.Stream stream, string filename)
        {
            // Deserializing runs on the UI thread. A file that fails is logged and skipped, and a
            // file arriving after a disconnect is dropped.
            Application.Current.Dispatcher.Invoke((System.Action)(() =>
            {
                try
                {
                    if (!_storage.IsConnected)
                        return;

                    RogA roga = RogA.Unserialize(stream, filename);

                    Console.WriteLine("New RogA downloaded: " + filename);
                    InsertBack(roga);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }));
        }

        private void BrowseFinishedDelegate(bool success)
        {
            Application.Current.Dispatcher.Invoke((System.Action)(() =>
            {
                if (!_storage.IsConnected)
                {
                    // A disconnect during the browse resets both flags and drops the outcome, so
                    // the next connection browses again.
                    IsBrowseDone = false;
                    IsBrowsing = false;
                    return;
                }

                BrowseOver(success);
            }));
        }

        /// <summary>
        /// The delete outcome is ignored; the item stays removed from the list either way.
        /// </summary>
        private void DeleteFinishedDelegate(bool success)
        {

        }

        #endregion
    }
}
