/*
 * Keeps a sorted, observable set of the active audio endpoints for one data flow (render or
 * capture) and tracks the multimedia default endpoint, using the Core Audio enumerator through
 * NAudio. The constructor fills the set, registers this object for endpoint notifications, and
 * then reads the default endpoint. Add, remove and state-change notifications only record the
 * endpoint id and start a 200 ms timer. When the timer fires, each id in the recorded set is
 * re-read on the application dispatcher and is added if Active or removed otherwise.
 * Default-device changes replace the default device and raise change events. The compatibility
 * properties combine a blacklist query, the endpoint type and an APO-injection query.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using AudioDeviceManager;
using Common;
using System.ComponentModel;
using System.Threading;

namespace SonicStudio3
{
    public class AudioDevicesService : IMMNotificationClient, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Set once in the constructor; endpoints and default changes of any other flow are
        /// ignored.
        /// </summary>
        private DataFlow _dataFlow;
        private MMDeviceEnumerator _mmEnumerator;

        /// <summary>
        /// Ordered by CAudioDeviceComparer. It is null after DisposeAllDevices until
        /// UpdateAllDevices builds a new one.
        /// </summary>
        private CObservableSortedSet<AudioDevice> _audioDevices;
        
        private AudioDevice _defaultDevice;
        /// <summary>
        /// These two mirror the default device; both are null when no default endpoint could be
        /// read.
        /// </summary>
        private string _defaultDeviceHWID;
        private string _defaultDeviceID;

        public event DefaultDeviceChangedHandler OnDefaultDeviceChanged;

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Ids reported by the notification callbacks, which can arrive off the UI thread. Every
        /// access locks on the set itself, and the timer tick reads it.
        /// </summary>
        private HashSet<string> _deviceIdList = new HashSet<string>();

        /// <summary>
        /// Each notification starts this timer, and its tick stops it, so notifications that arrive
        /// before the 200 ms elapse are handled by one tick.
        /// </summary>
        private DispatcherTimer _applyDeviceStateTimer;

        public AudioDevicesService(DataFlow eDataFlow)
        {
            _dataFlow = eDataFlow;
            _mmEnumerator = new MMDeviceEnumerator();

            // The set is built before the callback is registered, so notification handling finds
            // _audioDevices already created.
            UpdateAllDevices();

            _mmEnumerator.RegisterEndpointNotificationCallback(this);

            try
            {
                // GetDefaultAudioEndpoint throws when no endpoint exists for this flow; the catch
                // then leaves all three default fields null.
                MMDevice defaultDevice = _mmEnumerator.GetDefaultAudioEndpoint(_dataFlow, Role.Multimedia);
                // The wrapper is opened again from the endpoint id rather than reusing the
                // returned MMDevice.
                _defaultDevice = new AudioDevice(defaultDevice.ID, true);
                _defaultDeviceHWID = DefaultDevice.Hwid;
                _defaultDeviceID = DefaultDevice.ID;
            }
            catch
            {
                _defaultDevice = null;
                _defaultDeviceHWID = null;
                _defaultDeviceID = null;
            }

            _applyDeviceStateTimer = new DispatcherTimer();
            _applyDeviceStateTimer.Tick += applyDeviceStateTimer_tick;
            _applyDeviceStateTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);  // hours, minutes, seconds, milliseconds
        }

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// Calling this a second time does nothing. Dispose also unregisters the notification
        /// callback and releases the default device and the enumerator; the finalizer only
        /// releases the device list.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The callback is unregistered first, so no notification arrives while the
                    // devices and the enumerator are being released.
                    _mmEnumerator.UnregisterEndpointNotificationCallback(this);
                    _applyDeviceStateTimer.Stop();
                    _defaultDevice?.Dispose();
                    _mmEnumerator.Dispose();
                }
                DisposeAllDevices();
                disposedValue = true;
            }
        }

         /// <summary>
         /// Dispose does not suppress finalization, so this also runs after Dispose; disposedValue
         /// then makes it do nothing.
         /// </summary>
         ~AudioDevicesService()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Null once the service is disposed.
        /// </summary>
        public CObservableSortedSet<AudioDevice> AudioDevices
        {
            get
            {
                return _audioDevices;
            }
        }

        public AudioDevice DefaultDevice
        {
            get
            {
                return _defaultDevice;
            }
            private set
            {
                _defaultDevice = value;
                OnPropertyChanged("DefaultDevice");
            }
        }

        /// <summary>
        /// True when there is no default device. It is also true when the device fails the
        /// blacklist/type check and APO injection is not available for it.
        /// </summary>
        public bool IsDefaultDeviceIncompatible
        {
            get
            {
                if (DefaultDevice == null)
                {
                    return true;
                }

                return !CheckDeviceCompatibility(DefaultDevice.GetMMDevice()) && !IsDefaultDeviceInjectable; 
            }
        }

        /// <summary>
        /// True only when injection is available for the default device but not yet installed on
        /// it.
        /// </summary>
        public bool IsDefaultDeviceCompatibleWithEffects
        {
            get
            {
                if (DefaultDevice == null)
                {
                    return false;
                }
                 
                return IsDefaultDeviceInjectable && !IsInjected(DefaultDevice.GetMMDevice());
             }
        }

        public bool IsDefaultDeviceInjectable
        {
            get
            {
                if (DefaultDevice == null)
                    return false;

                return IsInjectable(DefaultDevice.GetMMDevice());
            }
        }
    
        public bool AreEffectsCompatibleWithDefaultDevice
        {
            get
            {
                if (DefaultDevice == null)
                {
                    return false;
                }
               
                return AreEffectsCompatible(DefaultDevice.GetMMDevice());
            }
        }

        /// <summary>
        /// Set together with DefaultDeviceID in the default-change handler without raising
        /// PropertyChanged; listeners learn of the change through OnDefaultDeviceChanged.
        /// </summary>
        public string DefaultDeviceHWID
        {
            get
            {
                return _defaultDeviceHWID;
            }
            private set
            {
                _defaultDeviceHWID = value;
            }
        }

        public string DefaultDeviceID
        {
            get
            {
                return _defaultDeviceID;
            }
            private set
            {
                _defaultDeviceID = value;
            }
        }
        #region audioDevice management

        /// <summary>
        /// Disposes each listed device and drops the set, so UpdateAllDevices always starts from a
        /// fresh set.
        /// </summary>
        private void DisposeAllDevices()
        {
            if (_audioDevices != null)
            {
                foreach (AudioDevice device in _audioDevices)
                {
                    device.Dispose();
                }

                _audioDevices = null;
            }
        }

        /// <summary>
        /// A null device gives false. Otherwise the method reads the hardware id and endpoint type
        /// and defers to the string overload.
        /// </summary>
        public static bool CheckDeviceCompatibility(MMDevice mmDevice)
        {
            if (mmDevice == null)
            {
                return false;
            }

            string hwid = AudioDevice.GetHardwareId(mmDevice);
            EAudioDeviceType type = AudioDevice.GetAudioType(mmDevice);

            return CheckDeviceCompatibility(hwid, type);
        }

        /// <summary>
        /// Compatible only when the COM blacklist check reports the hardware id valid and the
        /// endpoint is not S/PDIF. A null hwid gives false without creating the COM object;
        /// otherwise a new COM object is created on each call.
        /// </summary>
        public static bool CheckDeviceCompatibility(string hwid, EAudioDeviceType type)
        {
            if (hwid == null)
            {
                return false;
            }

            CheckDevicesCOMLib.CheckDevicesCOMClass checkDevices = new CheckDevicesCOMLib.CheckDevicesCOMClass();
            bool isCompatibleInBlackList = false;
            checkDevices.IsDeviceValid(hwid, out isCompatibleInBlackList);
            bool isCompatibleType = type != EAudioDeviceType.SPDIF;

            return (isCompatibleInBlackList && isCompatibleType);
        }

        /// <summary>
        /// Injection is consulted only when the plain check fails. If injection is available for
        /// the hardware id and name, the result is whether it is installed on this endpoint id;
        /// otherwise the result is false.
        /// </summary>
        public static bool AreEffectsCompatible(MMDevice mmdevice)
        {
            if (mmdevice == null)
            {
                return false;
            }

            bool isEffectsCompatible = CheckDeviceCompatibility(mmdevice);

            if (!isEffectsCompatible)
            {
                string hwid = AudioDevice.GetHardwareId(mmdevice);
                string deviceName = AudioDevice.GetName(mmdevice);
                bool available = ApoInjectionCompatibility.IsAvailable(hwid, deviceName);

                if (available)
                {
                    var COMManager = new APOInjectionCOMDllLib.APOInjectionCOMClass();       //Studio 3.6
                    bool inj;
                    COMManager.IsInstalled(mmdevice.ID, out inj);
                    isEffectsCompatible = inj;
                }
            }
            return isEffectsCompatible;
        }
        /// <summary>
        /// The list is '|'-separated, so more ids can be appended to the string. Matching is a
        /// case-insensitive substring test on the hardware id, and a null HWID matches nothing.
        /// </summary>
        public static bool IsAudioDeviceCompatibleWithEq(string HWID)
        {
            // The constant holds no '|', so Split yields a single entry here.
            char[] delimiters = new char[] { '|' };
            string LIST_EQ_ENABLED_SUBSYSTEM_ID = "VID_0D8C&PID_0012";
            string[] LIST_EQ_Enabled = LIST_EQ_ENABLED_SUBSYSTEM_ID.Split(delimiters);
            foreach (string subsystemId in LIST_EQ_Enabled)
            {
                if (HWID != null && HWID.ToLower().Contains(subsystemId.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same query as the injection branch of AreEffectsCompatible, but it takes the hwid and
        /// name from the AudioDevice wrapper instead of reading them from the MMDevice.
        /// </summary>
        public static bool isAPOInjected(AudioDevice audioDevice)
        {
            string hwid = audioDevice.Hwid;

            MMDevice mmdevice = audioDevice.GetMMDevice();
            bool isApoInjected = false;

            bool inj;
            if (ApoInjectionCompatibility.IsAvailable(hwid, audioDevice.Name))
            {
                var COMManager = new APOInjectionCOMDllLib.APOInjectionCOMClass();       //Studio 3.6
                COMManager.IsInstalled(mmdevice.ID, out inj);
                isApoInjected = inj;
            }

            return isApoInjected;
        }

        /// <summary>
        /// Reports only whether injection is available for this hardware id and name, not whether
        /// it is installed.
        /// </summary>
        private bool IsInjectable(MMDevice mmdevice)
        {   
            string hwid = AudioDevice.GetHardwareId(mmdevice);
            string deviceName = AudioDevice.GetName(mmdevice);

            return ApoInjectionCompatibility.IsAvailable(hwid, deviceName);
        }

        /// <summary>
        /// Returns false without creating the COM object when injection is not available.
        /// </summary>
        private bool IsInjected(MMDevice mmdevice)
        {
            if (IsInjectable(mmdevice))
            {
                bool bIsInjected;

                var COMManager = new APOInjectionCOMDllLib.APOInjectionCOMClass();       //Studio 3.6

                COMManager.IsInstalled(mmdevice.ID, out bIsInjected);

                return bIsInjected;
            }

            return false;
        }

        /// <summary>
        /// Disposes the old devices, creates a new set with the name-based comparer, and wraps each
        /// active endpoint of this flow. A wrapper the set rejects as already present is disposed.
        /// An endpoint whose wrapping or insertion throws is skipped.
        /// </summary>
        private void UpdateAllDevices()
        {
            DisposeAllDevices();
            if (_audioDevices == null)
            {
                _audioDevices = new CObservableSortedSet<AudioDevice>();
                // Set before the first Add so that ordering and duplicate detection both use it.
                _audioDevices.SetComparer(new CAudioDeviceComparer());
            }

            MMDeviceCollection mmDevices = _mmEnumerator.EnumerateAudioEndPoints(_dataFlow, DeviceState.Active);
            foreach (MMDevice mmDevice in mmDevices)
            {
                try
                {
                    AudioDevice device = new AudioDevice(mmDevice, true);
                    bool added = false;
                    _audioDevices.Add(device, out added);
                    if (!added)
                    {
                        device.Dispose();
                    }
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Snapshots the recorded ids under the lock. For each id, a thread queues work on the
        /// application dispatcher, and that work reads the endpoint by id. Example: an endpoint
        /// reported as Unplugged falls to the default case and is removed, while one back in Active
        /// is added. An id the enumerator cannot resolve is skipped.
        /// </summary>
        private void applyDeviceStateTimer_tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();

            // The notification callbacks add to the set on their own thread, so it is read under
            // the same lock.
            string[] deviceIds;
            lock (_deviceIdList)
            {
                deviceIds = _deviceIdList.ToArray();
            }
            // Each lambda captures its own deviceId, because foreach gives a fresh variable on
            // every iteration.
            foreach (string deviceId in deviceIds)
            {
                Thread thread = new Thread(() =>
                {
                    // Changes to the set are made on the application dispatcher, where its
                    // observers run.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MMDevice device;
                        try
                        {
                            device = this._mmEnumerator.GetDevice(deviceId);
                        }
                        catch
                        {
                            device = null;
                        }
                        if (device != null)
                        {
                            switch (device.State)
                            {
                                case DeviceState.Active:
                                    this.AddDevice(deviceId);
                                    break;
                                default:
                                    this.RemoveDevice(deviceId);
                                    break;
                            }
                        }
                    }));
                });
                thread.Start();
            }
        }


        /// <summary>
        /// Looks the device up by endpoint id rather than by comparer. An unknown id does nothing,
        /// and the wrapper is disposed only if Remove succeeded.
        /// </summary>
        private void RemoveDevice(string deviceId)
        {
            AudioDevice oldDevice = _audioDevices.FirstOrDefault(itDevice => deviceId == itDevice.ID);
            if (oldDevice == null)
            {
                return;
            }

            if (_audioDevices.Remove(oldDevice))
            {
                oldDevice.Dispose();
            }

        }

        /// <summary>
        /// The wrapper is disposed when it is inactive, of another flow, or equal under the
        /// comparer to one already present. Any exception is swallowed and leaves the set
        /// unchanged.
        /// </summary>
        private void AddDevice(String deviceId)
        {
            try
            {
                AudioDevice device = new AudioDevice(deviceId, true);
                bool added = false;
                // default comparer won't do (different device handles but same guid)
                if (device.IsActive && device.DataFlow == _dataFlow)
                {
                    _audioDevices.Add(device, out added);
                }
                // insert failed because device already exists
                if (!added)
                {
                    device.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region IMMNotificationClient

        /// <summary>
        /// Only changes for this flow and the Multimedia role are handled, so the work below runs
        /// once even when the change is also reported for other roles.
        /// </summary>
        void IMMNotificationClient.OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            if (flow != _dataFlow)
            {
                return;
            }

            if (role != Role.Multimedia)
            {
                return;
            }

            Thread thread = new Thread(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (DefaultDevice != null)
                    {
                        DefaultDevice.Dispose();
                    }

                    AudioDevice newDefaultDevice;
                    // A device that cannot be opened, such as one already unplugged, leaves no
                    // default device.
                    if (defaultDeviceId != null)
                    {
                        try
                        {
                            newDefaultDevice = new AudioDevice(defaultDeviceId, true);
                        }
                        catch
                        {
                            newDefaultDevice = null;
                        }
                    }
                    else
                    {
                        newDefaultDevice = null;
                    }
                    // The id and hwid are set before DefaultDevice, whose setter raises
                    // PropertyChanged, so that handlers read matching values. DefaultDeviceID
                    // keeps the reported id even when opening the device failed.
                    DefaultDeviceHWID = newDefaultDevice?.Hwid;
                    DefaultDeviceID = defaultDeviceId;
                    DefaultDevice = newDefaultDevice;

                    // Passes the id, the hwid and the effects compatibility of the new device. The
                    // dependent properties are then re-announced.
                    OnDefaultDeviceChanged?.Invoke(DefaultDeviceID, DefaultDeviceHWID, AreEffectsCompatibleWithDefaultDevice);


                    OnPropertyChanged("AreEffectsCompatibleWithDefaultDevice");
                    OnPropertyChanged("IsDefaultDeviceIncompatible");
                    OnPropertyChanged("IsDefaultDeviceCompatibleWithEffects");
                }));
            });
            thread.Start();
        }

        /// <summary>
        /// All three device callbacks only record the id and start the timer; the dispatcher work
        /// happens in the tick.
        /// </summary>
        void IMMNotificationClient.OnDeviceAdded(string pwstrDeviceId)
        {
            lock (_deviceIdList)
            {
                _deviceIdList.Add(pwstrDeviceId);
            }
            _applyDeviceStateTimer.Start();
        }

        void IMMNotificationClient.OnDeviceRemoved(string pwstrDeviceId)
        {
            lock (_deviceIdList)
            {
                _deviceIdList.Add(pwstrDeviceId);
            }
            _applyDeviceStateTimer.Start();
        }

        void IMMNotificationClient.OnDeviceStateChanged(string pwstrDeviceId, DeviceState newState)
        {
            lock (_deviceIdList)
            {
                _deviceIdList.Add(pwstrDeviceId);
            }
            _applyDeviceStateTimer.Start();
        }

        /// <summary>
        /// Only the APO-installed property key has any effect, and then only the two
        /// effects-related properties are re-announced. The device id is not compared with the
        /// default device.
        /// </summary>
        void IMMNotificationClient.OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            Thread thread = new Thread(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (IsAboutApoInjection(key))
                    {
                        OnPropertyChanged("AreEffectsCompatibleWithDefaultDevice");
                        OnPropertyChanged("IsDefaultDeviceCompatibleWithEffects");
                    }
                }));
            });
            thread.Start();
        }

        // ({d04e05a6-594b-4fb6-a80d-01AF5eed7d1d},1)
        public static bool IsAboutApoInjection (PropertyKey key)
        {
            if (CustomPropertyKeys.PKEY_IsAPOInstalled.Equals(key))
            {
                return true;
            }
            return false;
        }
        #endregion 

    }

    #region AudioDevicesComparer

    /// <summary>
    /// Orders devices by "Name Description", upper-cased, after removing the localized
    /// injected-name suffix. The suffix is looked up for the installed UI culture, falling back to
    /// en-us. Nulls sort first. Example: "Speakers A" and "headset B" become "SPEAKERS A" and
    /// "HEADSET B", so the headset sorts first. A device compares equal to itself with or without
    /// the suffix.
    /// </summary>
    public class CAudioDeviceComparer : IComparer<AudioDevice>
    {
        public int Compare(AudioDevice x, AudioDevice y)
        {
            if (x == null && y == null)
            {
                return 0;
            }

            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            string strX = x.Name + " " + x.Description;
            string strY = y.Name + " " + y.Description;

            CultureInfo culture = CultureInfo.InstalledUICulture;
            // A new language manager is created, and the resource looked up, on every comparison.
            LanguageManager.Manager languageManager = new LanguageManager.Manager();
            string injectAPODeviceNameEnabled = " " + (languageManager.FindResource(culture.Name, "InjectAPODeviceNameEnabled")?.ToString() ?? languageManager.FindResource("en-us", "InjectAPODeviceNameEnabled").ToString());

            strX = strX.Replace(injectAPODeviceNameEnabled, "");
            strY = strY.Replace(injectAPODeviceNameEnabled, "");

            if (strX == null && strY == null)
            {
                return 0;
            }

            if (strX == null)
            {
                return -1;
            }

            if (strY == null)
            {
                return 1;
            }

            // ToUpper and CompareTo both use the current culture.
            return strX.ToUpper().CompareTo(strY.ToUpper());
        }
    }
    #endregion

}
