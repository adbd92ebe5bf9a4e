/*
 * Runs periodic saves of the current RogA to cloud storage. A System.Threading.Timer calls Update
 * on a pool thread. Update saves only when the storage is connected, auto-save is on, and the
 * newest stored element is older than Interval. A save builds and serializes the RogA on the UI
 * thread and hands the stream to CloudStorage.Upload. UploadDelegate releases the stream
 * afterwards and, on success, publishes LastRoga. The non-null _uploadStream is the single flag
 * that keeps uploads from overlapping.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using SonicStudio3.Storage;

namespace SonicStudio3
{
    /// <summary>
    /// Handles AutoSave
    /// </summary>
    public class AutoSaveEngine : INotifyPropertyChanged
    {
        private CloudStorage _storage = null;
        private Timer _timer = null;
        /// <summary>
        /// Non-null from the moment an upload is claimed until UploadDelegate runs, or until
        /// UploadRoga gives up without uploading; IsUploading reads this.
        /// </summary>
        private MemoryStream _uploadStream = null;
        private RogA _lastRoga = null;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Backed by AppSettings.AWS_AutoSave, so the value persists outside this object.
        /// </summary>
        public bool State
        {
            get
            {
                return AppSettings.AWS_AutoSave;
            }
            set
            {
                // The setting is always written, but the timer start or stop and the notification
                // happen only on a real change.
                bool changed = value != AppSettings.AWS_AutoSave;
                AppSettings.AWS_AutoSave = value;
                if (changed)
                {                    
                    if (AppSettings.AWS_AutoSave)
                    {
                        StartUpdateTimer();
                    }
                    else
                    {
                        StopUpdateTimer();
                    }
                    OnPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// Allowed intervals, in seconds, compared against TotalSeconds: 604800 equals 7 * 24 *
        /// 3600, and the other entries are three, four and twelve times that.
        /// </summary>
        public static int[] Intervals = new int[] { 604800, 7 * 3 * 24 * 3600, 7 * 4 * 24 * 3600, 7 * 12 * 24 * 3600 };
        public int Interval
        {
            get
            {
                return AppSettings.AWS_AutoSaveInterval;
            }
            set
            {      
                int newValueToBeSet = value;
                // Any value outside Intervals is replaced by Intervals[0]. For example, 1000 is
                // stored as 604800.
                if(!Intervals.Contains(newValueToBeSet)) {
                    newValueToBeSet = Intervals[0];
                }
                AppSettings.AWS_AutoSaveInterval = newValueToBeSet;
                // Stop then start rebuilds the timer with the new period. This happens even when
                // State is false, in which case the ticks return early in Update.
                StopUpdateTimer();
                StartUpdateTimer();
                OnPropertyChanged("Interval");
            }
        }
        static public int getIntervalValue(int index)
        {
            // Indexes past the end fall back to the first interval rather than throwing.
            if(index >= Intervals.Length) {
                return Intervals[0];
            }

            return Intervals[index];
        }
        static public int getIntervalIndex(int value)
        {
            for (int i = 0; i < Intervals.Length; i++)
            {
                if(Intervals[i] == value)
                    return i;
            }
            // Unknown values report index 0, which matches the fallback used by the Interval
            // setter.
            return 0;
        }

        public RogA LastRoga
        {
            get
            {
                return _lastRoga;
            }
            set
            {
                _lastRoga = value;
                OnPropertyChanged("LastRoga");
            }
        }

        public void ClearLastSaveInfo()
        {
            LastRoga = null;
        }

        private bool NeedToSave
        {
            get
            {
                bool ret = false;
                // No save while the container is still browsing or has not finished a browse,
                // because MostRecentElement may not yet be accurate.
                if (_storage.RogaContainer.IsBrowsing || !_storage.RogaContainer.IsBrowseDone)
                {
                    ret = false;
                }
                else
                {
                    if (null != _storage.RogaContainer.MostRecentElement)
                    {
                        DateTime lastModif = _storage.RogaContainer.MostRecentElement.Date;
                        // Example: with Interval 604800 and a newest element dated 8 days ago, the
                        // age is 691200 seconds, so a save is due.
                        ret = (UtcNow - lastModif).TotalSeconds > Interval;
                    }
                    else
                    {
                        // An empty container after a finished browse means nothing has been saved
                        // yet, so a save is due.
                        ret = true;
                    }
                }

                return ret;
            }
        }

        private bool IsUploading
        {
            get
            {
                return null != _uploadStream;
            }
        }
        private DateTime UtcNow { get { return DateTime.UtcNow; } }

        public AutoSaveEngine(CloudStorage storage)
        {
            _storage = storage;
            StartUpdateTimer();
        }

        private void StartUpdateTimer()
        {
            if (null == _timer)
            {
                int updateInterval = Interval;
                // The timer checks ten times per interval. For 604800 it fires every 60480
                // seconds, and the first tick comes immediately because dueTime is zero. Intervals
                // of 60 seconds or less are used as the period directly.
                if (Interval > 60) {
                    updateInterval = Interval / 10;
                }
                _timer = new Timer(UpdateTimerTick, null, TimeSpan.Zero, TimeSpan.FromSeconds(updateInterval));
            }
        }

        private void StopUpdateTimer()
        {
            if (null != _timer)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private void UpdateTimerTick(object state)
        {
            Update();
        }

        /// <summary>
        /// Called from timer ticks and from the UI. The cheap connection and State checks run
        /// before NeedToSave touches the container.
        /// </summary>
        public void Update()
        {
            if (!_storage.IsConnected || !State)
            {
                return;
            }

            if (NeedToSave)
            {
                Save();
            }
        }

        /// <summary>
        /// Skips the connection, State and age checks, but still does nothing while an upload is in
        /// progress.
        /// </summary>
        public void ForceSave()
        {
            Save();
        }

        private void Save()
        {
            if (IsUploading)
                return;

            DateTime timeStamp = UtcNow;
            // The name uses local time, while the Date stored on the RogA is the UTC timestamp
            // taken above.
            string name = DateTime.Now.ToString() + ".roga";
            UploadRoga(name, timeStamp);
        }

        private void UploadRoga(string name, DateTime date)
        {
            // The stream is set before marshalling to the UI thread, so a Save arriving meanwhile
            // sees IsUploading and returns; of two Saves arriving together only the first sets it.
            if (Interlocked.CompareExchange(ref _uploadStream, new MemoryStream(), null) != null)
                return;
            // Invoke blocks the calling timer thread until the UI thread has built and serialized
            // the RogA.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    RogA roga = RogASaver.Save();
                    roga.Name = name;
                    roga.Date = date;
                    RogA.Serialize(roga, _uploadStream);
                    _uploadStream.Position = 0;
                    // An empty stream is not uploaded; control falls through and releases the
                    // claim.
                    if (_uploadStream.Length > 0)
                    {
                        _storage.Upload(_uploadStream, roga, UploadDelegate);
                        return;
                    }
                }
                catch (Exception)
                {
                }
                // Nothing was handed to the storage: a later save may run.
                _uploadStream = null;
            }));
        }

        /// <summary>
        /// Upload completion: the stream is disposed and cleared whatever the outcome, so the next
        /// Save can run.
        /// </summary>
        private void UploadDelegate(AsusWebStorage.RequestError error, CloudStorage.UploadInternalData userData)
        {
            _uploadStream.Dispose();
            _uploadStream = null;

            if (error.Succeeded())
            {
                // LastRoga is set on the UI thread because its change notification may drive bound
                // controls.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    LastRoga = userData.roga;
                }));
            }
        }
    }
}
