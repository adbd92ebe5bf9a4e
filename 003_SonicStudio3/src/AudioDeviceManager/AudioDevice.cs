/*
 * Wraps one Windows Core Audio endpoint, reached through NAudio's MMDevice, as a bindable object
 * for a WPF user interface. Each constructor finds an endpoint and then calls Init. Init caches
 * the endpoint's id, default status, state, data flow, audio sessions, jack location, form factor,
 * filter name and hardware id. It then finds the mic boost part and the per-channel volume parts
 * in the device topology and registers for their change callbacks. Endpoint, session and control
 * notifications come back into this object and become PropertyChanged events, mostly posted to the
 * WPF dispatcher. Custom property keys are read and written through SafePolicyConfig, and Dispose
 * removes every registration made by Init.
 */
namespace AudioDeviceManager
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Threading;
    using NAudio.CoreAudioApi;
    using NAudio.CoreAudioApi.Interfaces;
    using NAudio.Wave;
    using NahimicSettingsControlLib;

    public partial class AudioDevice : IMMNotificationClient, INotifyPropertyChanged, IDisposable, IAudioSessionNotificationNew, IControlChangeNotify, IComparable
    {
        /// <summary>
        /// Interface id passed both to IPart.Activate, to probe whether a part exposes a volume
        /// level, and to RegisterControlChangeCallback, so callbacks arrive only for volume-level
        /// changes.
        /// </summary>
        private static Guid IID_IAudioVolumeLevel = typeof(IAudioVolumeLevel).GUID;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised directly on the calling thread. The dispatcher-posting callbacks further down
        /// rely on this to reach bindings on the UI thread.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region VuMeter
        /// <summary>
        /// Returns null when no endpoint was bound, so meter consumers must handle a missing
        /// device.
        /// </summary>
        public AudioMeterInformation GlobalVuMeterInfo
        {
            get
            {
                if (_mmDevice == null)
                    return null;
                return _mmDevice.AudioMeterInformation;
            }
        }
        /// <summary>
        /// The getter reads the live mute flag from the endpoint each time and reports muted when
        /// there is no device. Assigning only raises the change notification, which is how
        /// UpdateMute makes bindings re-read the endpoint.
        /// </summary>
        public bool IsMute
        {
            get
            {
                if (_mmDevice == null)
                    return true;
                return _mmDevice.AudioEndpointVolume.Mute;
            }
            set { NotifyPropertyChanged("IsMute"); }
        }
        /// <summary>
        /// Wraps the single endpoint meter in a new list on every read, so callers may treat it
        /// like the per-session list without sharing it.
        /// </summary>
        public List<AudioMeterInformation> GlobalVuMeterInfos
        {
            get
            {
                var gvumi = GlobalVuMeterInfo;
                if (gvumi == null)
                    return null;
                return new List<AudioMeterInformation>() { gvumi };
            }
        }
        /// <summary>
        /// Filled by Init from the sessions present at that time and extended by OnSessionCreated.
        /// It stays null when the endpoint has no session manager.
        /// </summary>
        public List<AudioMeterInformation> LocalVuMeterInfos
        {
            get { return _localAudioMeterList; }
        }
        public List<AudioSessionControl> Sessions
        {
            get { return _sessionControlList; }
        }

        public MMDevice GetMMDevice()
        {
            return _mmDevice;
        }
        #endregion

        #region Default
        public GeoLocation GeoLocation
        {
            get
            {
                return _geoLocation;
            }
        }

        /// <summary>
        /// Init sets the backing field without notification. Later changes come through
        /// OnDefaultDeviceChanged, which uses this setter so bindings update.
        /// </summary>
        public bool IsDefault
        {
            get { return _isDefault; }
            set
            {
                _isDefault = value;
                NotifyPropertyChanged("IsDefault");
            }
        }
        #endregion

        #region USB
        public bool IsUsb
        {
            get { return _isUsb; }
            set
            {
                _isUsb = value;
                NotifyPropertyChanged("IsUsb");
            }
        }
        #endregion

        #region Capture & Render
        public bool IsCapture
        {
            get { return _dataFlow == DataFlow.Capture; }
        }
        #endregion

        #region State
        /// <summary>
        /// These three flags are derived from the cached state, so the State setter raises a
        /// notification for each of them.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _state == DeviceState.Active;
            }
        }
        public bool IsDisabled
        {
            get
            {
                // A state of 0 also counts as disabled. That is the value _state keeps when Init
                // returns early because the endpoint id could not be read.
                return _state == DeviceState.Disabled || _state == 0;
            }
        }
        public bool IsUnplugged
        {
            get
            {
                return _state == DeviceState.Unplugged;
            }
        }
        #endregion

        #region Name
        /// <summary>
        /// Read and written through the policy config store, not the endpoint's property store. A
        /// null assignment is ignored, and a successful write raises Name at once.
        /// </summary>
        public string Name
        {
            get
            {
                return GetPropertyString(CustomPropertyKeys.PKEY_AudioDeviceFriendlyName, false);
            }
            set
            {
                if (value == null)
                    return;
                SetPropertyString(CustomPropertyKeys.PKEY_AudioDeviceFriendlyName, false, value);
                NotifyPropertyChanged("Name");
            }
        }
        /// <summary>
        /// The setter writes the value but raises no notification itself. Description is announced
        /// when the system reports the property change through OnPropertyValueChanged.
        /// </summary>
        public string Description
        {
            get
            {
                return GetPropertyString(CustomPropertyKeys.PKEY_DeviceDescription, false);
            }
            set
            {
                if (value == null)
                    return;
                SetPropertyString(CustomPropertyKeys.PKEY_DeviceDescription, false, value);
            }
        }
        /// <summary>
        /// Returns the id cached by Init, which is null when the endpoint id could not be read.
        /// </summary>
        public string ID
        {
            get
            {
                try
                {
                    return _id;
                }
                catch
                {
                }
                return null;
            }
        }
        #endregion

        #region State
        /// <summary>
        /// Called from OnDeviceStateChanged on the dispatcher thread. It raises the raw state and
        /// each derived flag.
        /// </summary>
        public DeviceState State
        {
            get { return _state; }
            set
            {
                _state = value;
                NotifyPropertyChanged("State");
                NotifyPropertyChanged("IsDisabled");
                NotifyPropertyChanged("IsActive");
                NotifyPropertyChanged("IsUnplugged");
            }
        }
        #endregion

        #region DataFlow
        public DataFlow DataFlow
        {
            get { return _dataFlow; }
        }
        #endregion

        #region AudioType
        public EAudioDeviceType Type
        {
            get { return _type; }
        }
        #endregion

        #region Filter Name
        public String FilterName
        {
            get { return _filterName; }
        }
        #endregion

        #region HwId
        public string Hwid
        {
            get { return _hwid; }
        }
        #endregion

        #region Nahimic AudioType
        /// <summary>
        /// The effective device type after applying any form factor override.
        /// OnPropertyValueChanged recomputes it when the override property changes.
        /// </summary>
        public EAudioDeviceType NahimicType
        {
            get { return _nahimicType; }
            set
            {
                _nahimicType = value;
                NotifyPropertyChanged("NahimicType");
            }
        }

        public ENahimicFormFactorOverride FormFactorOverride
        {
            get { return _eFormFactorOverride; }
            set
            {
                _eFormFactorOverride = value;
                NotifyPropertyChanged("FormFactorOverride");
            }
        }

        /// <summary>
        /// Maps each explicit override to its device type. Any other override value, including
        /// automatic, falls back to the endpoint's own form factor. For example, a headphone
        /// override returns Headphones even if the endpoint reports Speakers.
        /// </summary>
        private static EAudioDeviceType GetNahimicType(MMDevice mmDevice, ENahimicFormFactorOverride eFormFactor)
        {
            switch (eFormFactor)
            {
                case ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_HEADPHONE:
                    return EAudioDeviceType.Headphones;
                case ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_SPEAKER:
                    return EAudioDeviceType.Speakers;
                case ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_INTERNAL_SPEAKER:
                    return EAudioDeviceType.InternalSpeakers;
                case ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_MICROPHONE:
                    return EAudioDeviceType.Microphone;
                case ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_INTERNAL_MICROPHONE:
                    return EAudioDeviceType.InternalMicrophone;
                case ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_LINE_LEVEL:
                    return EAudioDeviceType.LineLevel;
                case ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_HIFI_HEADPHONE:
                    return EAudioDeviceType.HiFiHeadphones;
                case ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_HIFI_SPEAKER:
                    return EAudioDeviceType.HiFiSpeakers;
                default:
                    return GetAudioType(mmDevice);

            }
        }
        /// <summary>
        /// Returns UnknownFormFactor without touching the device when Init could not read an id.
        /// </summary>
        private EAudioDeviceType GetNahimicType()
        {
            if (ID == null) return EAudioDeviceType.UnknownFormFactor;
            var eFormFactor = GetFormFactorOverride();
            return GetNahimicType(_mmDevice, eFormFactor);
        }

        /// <summary>
        /// Reads the override as an unsigned integer from the FX property store. A missing value, a
        /// value of another type or any exception gives the automatic setting. A stored value is
        /// cast without a range check.
        /// </summary>
        public static ENahimicFormFactorOverride GetFormFactorOverride(MMDevice mmDevice)
        {
            try
            {
                uint? uEFormFactor = AudioDevice.GetPropertyUint(mmDevice.ID, CustomPropertyKeys.PKEY_NahimicFormFactor, true);
                if(uEFormFactor == null)
                {
                    return ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_AUTOMATIC;
                }
                return (ENahimicFormFactorOverride)uEFormFactor;
            }
            catch
            {
            }

            return ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_AUTOMATIC;
        }
        public ENahimicFormFactorOverride GetFormFactorOverride()
        {
            return GetFormFactorOverride(_mmDevice);
        }

        /// <summary>
        /// Returns null when the property is absent or cannot be read. InitIsUsb depends on this
        /// value.
        /// </summary>
        private static String GetFilterName(MMDevice mmDevice)
        {
            try
            {
                var prop = mmDevice.Properties[CustomPropertyKeys.PKEY_AudioEngine_FilterName];
                if (prop != null)
                {
                  return (string)prop.Value;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Falls back to "unknown" when the property is absent or reading it throws. A property
        /// that exists with a null value still returns null.
        /// </summary>
        public static String GetDescription(MMDevice mmDevice)
        {
            String description = "unknown";
            try
            {
                var prop = mmDevice.Properties[CustomPropertyKeys.PKEY_DeviceDescription];
                if (prop != null)
                {
                    description = (string)prop.Value;
                }
            }
            catch
            {
            }
            return description;
        }

        /// <summary>
        /// Same fallback rules as GetDescription, applied to the friendly name key.
        /// </summary>
        public static String GetName(MMDevice mmDevice)
        {
            String name = "unknown";
            try
            {
                var prop = mmDevice.Properties[CustomPropertyKeys.PKEY_AudioDeviceFriendlyName];
                if (prop != null)
                {
                    name = (string)prop.Value;
                }
            }
            catch
            {
            }
            return name;
        }

        /// <summary>
        /// Returns null when the property is missing or unreadable. The hardware-id constructors
        /// skip such devices.
        /// </summary>
        public static String GetHardwareId(MMDevice mmDevice)
        {
            try
            {
                var prop = mmDevice.Properties[CustomPropertyKeys.PKEY_DeviceHardwareId];
                if (prop != null)
                {
                    return (string)prop.Value;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Casts the endpoint form factor, stored as an unsigned integer, to the device type enum.
        /// Any failure, including a value that is not a uint, yields UnknownFormFactor.
        /// </summary>
        public static EAudioDeviceType GetAudioType(MMDevice mmDevice)
        {
            try
            {
                var prop = mmDevice.Properties[PropertyKeys.PKEY_AudioEndpoint_FormFactor];
                if (prop != null)
                {
                    return (EAudioDeviceType)((uint)prop.Value);
                }
            }
            catch
            {
            }

            return EAudioDeviceType.UnknownFormFactor;
        }
        #endregion

        #region wave format parser
        /// <summary>
        /// Decodes the engine's device format, which is stored as a raw WAVEFORMATEX-style byte
        /// blob.
        /// </summary>
        public WaveFormat MixerFormat
        {
            get
            {
                byte[] baWaveFormat = null;
                try
                {
                    baWaveFormat = (byte[])_mmDevice.Properties[PropertyKeys.PKEY_AudioEngine_DeviceFormat].Value;
                }
                catch
                {
                    baWaveFormat = (byte[])_mmDevice.Properties[PropertyKeys.PKEY_AudioEngine_DeviceFormat].Value;
                }

                if (baWaveFormat != null)
                {
                    // The blob is pinned so its address stays fixed while Marshal copies it into a
                    // managed structure.
                    GCHandle gch = GCHandle.Alloc(baWaveFormat, GCHandleType.Pinned);
                    WaveFormat pWaveFormat = (WaveFormat)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(WaveFormat));
                    // An extensible header carries extra fields after the basic structure, so the
                    // same bytes are decoded a second time as the larger type.
                    if (pWaveFormat.Encoding == WaveFormatEncoding.Extensible)
                    {
                        pWaveFormat = (WaveFormatExtensible)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(WaveFormatExtensible));
                    }

                    gch.Free();
                    return pWaveFormat;
                }

                // With no blob, it reports a default of 48 kHz, 16-bit stereo.
                return new WaveFormat(48000, 16, 2);
            }
        }
        #endregion

        /// <summary>
        /// Stays NotApplicable unless Init reads a jack location from the topology.
        /// </summary>
        private GeoLocation _geoLocation = GeoLocation.NotApplicable;
        #region Constructor

        /// <summary>
        /// Binds the current default endpoint of the given flow for the Multimedia role.
        /// </summary>
        public AudioDevice(DataFlow dataFlow)
        {
            _mmEnumerator = new MMDeviceEnumerator();
            _mmDevice = _mmEnumerator.GetDefaultAudioEndpoint(dataFlow, Role.Multimedia);

            Init();
        }

        /// <summary>
        /// Passing true for noDriverVolumeSupport makes Init skip the topology search for mic boost
        /// and channel level parts.
        /// </summary>
        public AudioDevice(MMDevice mmDevice, bool noDriverVolumeSupport = false)
        {
            if (mmDevice == null)
                throw new ArgumentNullException();

            _mmEnumerator = new MMDeviceEnumerator();
            _mmDevice = mmDevice;
            _noDriverVolumeSupport = noDriverVolumeSupport;
            Init();
        }

        //used to match with Ui Device
        public AudioDevice(string hwid, EAudioDeviceType type, GeoLocation geoLocation)
        {
            _mmEnumerator = new MMDeviceEnumerator();

            foreach (var device in _mmEnumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active | DeviceState.Disabled | DeviceState.Unplugged))
            {
                String devicehwid = GetHardwareId(device);
                EAudioDeviceType devicetype = GetAudioType(device);
                GeoLocation deviceGeoLocation = GetGeoLocation(device);

                if (devicehwid != null && devicehwid.ToUpper().Contains(hwid.ToUpper()) && type == devicetype && deviceGeoLocation == geoLocation)
                {
                    _mmDevice = device;
                    Init();
                    return;
                }
            }
            throw new Exception("Cannot find the requested device");
        }

        //used to match with Ui Device
        public AudioDevice(string hwid, EAudioDeviceType type)
        {
            _mmEnumerator = new MMDeviceEnumerator();

            foreach (var device in _mmEnumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active | DeviceState.Disabled | DeviceState.Unplugged))
            {
                String devicehwid = GetHardwareId(device);
                EAudioDeviceType devicetype = GetAudioType(device);

                if (devicehwid != null && devicehwid.ToUpper().Contains(hwid.ToUpper()) && type == devicetype)
                {
                    _mmDevice = device;
                    Init();
                    return;
                }
            }
            throw new Exception("Cannot find the requested device");
        }

        public AudioDevice(String mmDeviceId, bool noDriverVolumeSupport = false)
        {
            if (mmDeviceId == null)
                throw new ArgumentNullException();

            // may throw if device id does not exist (this is normal)
            MMDeviceEnumerator mmEnumerator = new MMDeviceEnumerator();
            // A lookup of an unknown id throws out of the constructor, so no half-built instance
            // is returned.
            var mmDevice = mmEnumerator.GetDevice(mmDeviceId);

            _mmEnumerator = mmEnumerator;
            _mmDevice = mmDevice;
            _noDriverVolumeSupport = noDriverVolumeSupport;
            Init();
        }

        /// <summary>
        /// Must run once per instance, after _mmEnumerator and _mmDevice are set. The steps that
        /// follow read the device in an order that matters: the filter name is fetched before
        /// InitIsUsb uses it.
        /// </summary>
        private void Init()
        {
            try
            {
                _id = _mmDevice.ID;
            }
            catch
            {
                _id = null;
            }

            // Without an id the device cannot be matched against notifications, so nothing is
            // registered. Every cached field then keeps its default value.
            if(_id == null) return;

            #region Volume notification
            // Registers this object once with the enumerator. Every endpoint event on the system
            // then reaches the IMMNotificationClient methods below, which filter by _id.
            if (!_bRegistered)
            {
                // this interface receives MMNotifications
                _mmEnumerator.RegisterEndpointNotificationCallback(this);
                _bRegistered = true;
            }
            // Volume events are hooked only for a present device. UpdateMute turns them into
            // IsMute notifications.
            if (_mmDevice.State != DeviceState.NotPresent)
            {
                _mmDevice.AudioEndpointVolume.OnVolumeNotification += UpdateMute;
            }
            #endregion

            #region Default
            _isDefault = false;
            try
            {
                // Is this device the default?
                MMDevice mmDevice = _mmEnumerator.GetDefaultAudioEndpoint(_mmDevice.DataFlow, Role.Multimedia);
                if (mmDevice != null && _mmDevice != null)
                {
                    try
                    {
                        _isDefault = _mmDevice.ID == mmDevice.ID;
                    }
                    catch
                    {
                        _isDefault = false;
                    }
                }
            }
            catch
            {
                _isDefault = false;
            }
            #endregion

            #region Active/Disable
            // get the endpoint state
            try
            {
                _state = _mmDevice.State;
            }
            catch
            {
                _state = DeviceState.NotPresent;
            }
            #endregion

            #region Capture / Render

            try
            {
                _dataFlow = _mmDevice.DataFlow;
            }
            catch
            {
                _dataFlow = DataFlow.All;
            }
            #endregion

            #region Session Mgr
            try
            {
                _sessionManager = _mmDevice.AudioSessionManager;
            }
            catch
            {
                _sessionManager = null;
            }
            // The lists are created only here. With no session manager they stay null, and
            // OnSessionCreated checks for that.
            if (_sessionManager != null)
            {
                SessionCollection sessionCollection = _sessionManager.Sessions;

                _sessionControlList = new List<AudioSessionControl>();
                _localAudioMeterList = new List<AudioMeterInformation>();

                for (int index = 0; index < sessionCollection.Count; index++) 
                {
                    var item = sessionCollection[index];

                    _sessionControlList.Add(item);
                    _localAudioMeterList.Add(item.AudioMeterInformation);
                }

                // Registered after the snapshot is taken, so sessions created later arrive through
                // OnSessionCreated. The flag lets Dispose unregister them.
                _sessionManager.RegisterSessionNotification(this);
                _isSessionManagerRegistered = true;
            }
            #endregion

            #region GeoLocation
            if (_mmDevice != null)
            {
                _geoLocation = GetGeoLocation(_mmDevice);
            }
            #endregion

            #region AudioType
            // The raw form factor and the effective type are both kept. Only the effective type is
            // updated later when the override changes.
            _type = GetAudioType(_mmDevice);
            _nahimicType = GetNahimicType();
            _eFormFactorOverride = AudioDevice.GetFormFactorOverride(_mmDevice);
            #endregion

            #region FilterName
            _filterName = GetFilterName(_mmDevice);
            #endregion

            #region HwId
            _hwid = GetHardwareId(_mmDevice);
            #endregion

            InitIsUsb();

            // Topology parts are searched only when driver volume support is not turned off. Each
            // part found gets a control-change callback that reaches OnNotify.
            if (!_noDriverVolumeSupport)
            {
                InitMicBoost();
                InitParts();
            }
        }

        /// <summary>
        /// The finalizer runs the same unregistration steps as Dispose, because the cleanup below
        /// does not check the disposing flag.
        /// </summary>
        ~AudioDevice()
        {
            Dispose(false);
        }
        #endregion

        #region private Methods

        /// <summary>
        /// Only raises the IsMute notification; the getter reads the live mute state from the
        /// endpoint.
        /// </summary>
        private void UpdateMute(AudioVolumeNotificationData data)
        {
            IsMute = data.Muted;
        }
        #endregion

        #region Public

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Safe to call more than once: the flag stops a second pass. The topology parts are
        /// released first, then the endpoint callback and volume hook, then the session callback.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            UninitMicBoost();
            UninitParts();

            if (_bRegistered)
            {
                // this interface receives MMNotifications
                _mmEnumerator.UnregisterEndpointNotificationCallback(this);
                _bRegistered = false;
                // Removing the volume handler can fail if the endpoint is gone. That failure is
                // ignored so the rest of the teardown still runs.
                try
                {
                    var endpointVolume = _mmDevice.AudioEndpointVolume;
                    endpointVolume.OnVolumeNotification -= UpdateMute;
                }
                catch
                {
                }
            }

            if (_isSessionManagerRegistered)
            {
                _isSessionManagerRegistered = false;
                _sessionManager.UnregisterSessionNotification(this);
            }

            _isDisposed = true;
        }

        #endregion
        #endregion

        #region Extension methods
        // This function gets the first port of a device
        public static GeoLocation GetGeoLocation(MMDevice mmDevice)
        {
            try
            {
                var devTopo = mmDevice.DeviceTopology;

                if (devTopo != null)
                {
                    IConnector connector = null;
                    int partCount = 0;

                    devTopo.GetConnectorCount(out partCount);
                    devTopo.GetConnector(0, out connector);

                    if (connector != null)
                    {
                        IConnector connectedTo = null;
                        connector.GetConnectedTo(out connectedTo);

                        if (connectedTo != null)
                        {
                            var iPart = connectedTo as IPart;

                            if (iPart != null)
                            {
                                Guid guid;
                                object rtnObj;

                                guid = typeof(IKsJackDescription).GUID;
                                iPart.Activate(
                                    1, // (deprecated) only `1` is supported
                                    ref guid,
                                    out rtnObj);

                                IKsJackDescription ijackDescr = rtnObj as IKsJackDescription;

                                if (ijackDescr != null)
                                {
                                    // get the first Jack
                                    KSJACK_DESCRIPTION descr;

                                    ijackDescr.GetJackDescription(
                                        0, //jack index: 0 is the first connected port
                                        out descr);

                                    return descr.GeoLocation;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return GeoLocation.NotApplicable;
        }

        /// <summary>
        /// A device counts as USB when its filter name contains "usb#". The match is
        /// case-sensitive, and a null filter name means not USB.
        /// </summary>
        private void InitIsUsb()
        {
            _isUsb = false;
            if (_filterName != null && _filterName.Contains(@"usb#"))
            {
                _isUsb = true;
            }
        }

        /// <summary>
        /// Looks up the volume-capable part at MicBoostLevel_IAudioVolumeLevelIndex, starting from
        /// the part behind the endpoint's first connector.
        /// </summary>
        private void InitMicBoost()
        {
            _micBoostPart = GetMicBoostPart(
                GetIPart(),
                MicBoostLevel_IAudioVolumeLevelIndex);

            if (_micBoostPart != null)
            {
                _micBoostPart.RegisterControlChangeCallback(
                    ref IID_IAudioVolumeLevel,
                    this);
            }
        }

        /// <summary>
        /// Each channel is searched from a fresh GetIPart call, so the topology walk is repeated
        /// five times. Channels whose part is not found stay null, and their Has…Level methods
        /// return false.
        /// </summary>
        private void InitParts()
        {
            _FrontPart = GetParts(GetIPart(), "Front");
            if (_FrontPart != null)
            {
                _FrontPart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);
            }

            _RearPart = GetParts(GetIPart(), "Rear");
            if (_RearPart != null)
            {
                _RearPart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);
            }

            _SubwooferPart = GetParts(GetIPart(), "Subwoofer");
            if (_SubwooferPart != null)
            {
                _SubwooferPart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);
            }

            _CenterPart = GetParts(GetIPart(), "Center");
            if (_CenterPart != null)
            {
                _CenterPart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);
            }

            _SidePart = GetParts(GetIPart(), "Side");
            if (_SidePart != null)
            {
                _SidePart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);
            }
        }

        /// <summary>
        /// Unlike UninitParts, this unregister call is not wrapped, so an exception from it
        /// propagates to Dispose.
        /// </summary>
        private void UninitMicBoost()
        {
            if (_micBoostPart != null)
            {
                _micBoostPart.UnregisterControlChangeCallback(this);
                _micBoostPart = null;
            }
        }

        /// <summary>
        /// Each unregister call is guarded so one failing part does not stop the others from being
        /// released and cleared.
        /// </summary>
        private void UninitParts()
        {
            if (_FrontPart != null)
            {
                try
                {
                    _FrontPart.UnregisterControlChangeCallback(this);
                }
                catch
                {
                }
                _FrontPart = null;
            }
            if (_RearPart != null)
            {
                try
                {
                    _RearPart.UnregisterControlChangeCallback(this);
                }
                catch
                {
                }
                _RearPart = null;
            }
            if (_SubwooferPart != null)
            {
                try
                {
                    _SubwooferPart.UnregisterControlChangeCallback(this);
                }
                catch
                {
                }
                _SubwooferPart = null;
            }
            if (_CenterPart != null)
            {
                try
                {
                    _CenterPart.UnregisterControlChangeCallback(this);
                }
                catch
                {
                }
                _CenterPart = null;
            }
            if (_SidePart != null)
            {
                try
                {
                    _SidePart.UnregisterControlChangeCallback(this);
                }
                catch
                {
                }
                _SidePart = null;
            }
        }

        /// <summary>
        /// Depth-first search along outgoing links that counts volume-capable parts on each path.
        /// index is decremented only in the current frame. Example with index 1: if the start part
        /// exposes a volume level, index becomes 0, and the first volume-capable part below it is
        /// returned. If the start part does not, its children are searched with index still 1. An
        /// exception in a part drops that part and its whole subtree.
        /// </summary>
        private IPart GetMicBoostPart(IPart part, int index)
        {
            object rtnPart;

            try
            {
                part.Activate(1, ref IID_IAudioVolumeLevel, out rtnPart);
                if (rtnPart != null)
                {
                    if (index == 0)
                        return part;
                    else
                        index--;
                }

                IPartsList iParts;
                part.EnumPartsOutgoing(out iParts);
                if (iParts != null)
                {
                    uint count;
                    iParts.GetCount(out count);

                    for (uint i = 0; i < count; i++)
                    {
                        IPart oPart;
                        iParts.GetPart(i, out oPart);

                        IPart rPart = GetMicBoostPart(oPart, index);
                        if (rPart != null)
                        {
                            return rPart;
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Walks incoming links upstream. The first Activate only checks that the part can be
        /// probed; an exception there abandons this branch. At a part named "Sum", only its direct
        /// inputs are checked for one named name that exposes a volume level. Any other part
        /// recurses into each input, and the first match found is returned.
        /// </summary>
        private IPart GetParts(IPart part, string name)
        {
            object rtnPart;

            try
            {
                part.Activate(1, ref IID_IAudioVolumeLevel, out rtnPart);

                // Check for Descendant Multi Channel Parts
                IPartsList iParts;
                part.EnumPartsIncoming(out iParts);
                if (iParts != null)
                {
                    uint count;
                    iParts.GetCount(out count);

                    string partName;
                    part.GetName(out partName);

                    // Check if this part is "Sum" which leads to another Multi Channel Part
                    if (partName == "Sum")
                    {
                        // find all Parts and evaluate each
                        for (uint i = 0; i < count; i++)
                        {
                            IPart oPart;
                            iParts.GetPart(i, out oPart);

                            string oName;
                            oPart.GetName(out oName);

                            if (oName == name)
                            {
                                oPart.Activate(1, ref IID_IAudioVolumeLevel, out rtnPart);
                                if (rtnPart != null)
                                {
                                    return oPart;
                                }
                            }
                        }
                    }
                    else
                    {
                        // walk all the available paths for each part
                        for (uint i = 0; i < count; i++)
                        {
                            IPart oPart;
                            iParts.GetPart(i, out oPart);

                            IPart rPart = GetParts(oPart, name);
                            if (rPart != null)
                            {
                                return rPart;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Converts a level in decibels to a linear amplitude ratio relative to MaxValue. For
        /// example, value -6 with MaxValue 0 gives 10^(-0.3), about 0.50, and value equal to
        /// MaxValue gives 1.
        /// </summary>
        private static double Scale(float value, float MaxValue)
        {
            return Math.Pow(10, (value - MaxValue) / 20);
        }

        public bool HasFrontLevel()
        {
            return _FrontPart != null;
        }
        /// <summary>
        /// The getter and setter delegate to GetFrontLevel and SetFrontLevel. OnNotify raises
        /// FrontLevel, like the other channel levels, whenever a registered part changes.
        /// </summary>
        public float FrontLevel
        {
            get { return GetFrontLevel(); }
            set { SetFrontLevel(value); }
        }

        public bool HasRearLevel()
        {
            return _RearPart != null;
        }
        public float RearLevel
        {
            get { return GetRearLevel(); }
            set { SetRearLevel(value); }
        }

        public bool HasSubwooferLevel()
        {
            return _SubwooferPart != null;
        }
        public float SubwooferLevel
        {
            get { return GetSubwooferLevel(); }
            set { SetSubwooferLevel(value); }
        }

        public bool HasCenterLevel()
        {
            return _CenterPart != null;
        }
        public float CenterLevel
        {
            get { return GetCenterLevel(); }
            set { SetCenterLevel(value); }
        }

        public bool HasSideLevel()
        {
            return _SidePart != null;
        }
        public float SideLevel
        {
            get { return GetSideLevel(); }
            set { SetSideLevel(value); }
        }

        public float MicBoostLevel
        {
            get { return GetMicBoostLevel(); }
            set { SetMicBoostLevel(value); }
        }
        /// <summary>
        /// Reads the range only when a topology part exists. Otherwise it reports 0, and the
        /// sibling properties report a maximum of 100 and a step of 10.
        /// </summary>
        public float MicBoostLevelMin
        {
            get
            {
                if (GetIPart() != null)
                {
                    float levelMin;
                    float levelMax;
                    float levelStepping;
                    GetMicBoostLevelRange(out levelMin, out levelMax, out levelStepping);
                    return levelMin;
                }
                else
                {
                    return 0;
                }
            }
        }
        public float MicBoostLevelMax
        {
            get
            {
                if (GetIPart() != null)
                {
                    float levelMin;
                    float levelMax;
                    float levelStepping;
                    GetMicBoostLevelRange(out levelMin, out levelMax, out levelStepping);
                    return levelMax;
                }
                else
                {
                    return 100;
                }
            }
        }
        public float MicBoostLevelStepping
        {
            get
            {
                if (GetIPart() != null)
                {
                    float levelMin;
                    float levelMax;
                    float levelStepping;
                    GetMicBoostLevelRange(out levelMin, out levelMax, out levelStepping);
                    return levelStepping;
                }
                else
                {
                    return 10;
                }
            }
        }

        /// <summary>
        /// Index 1 skips the first volume-capable part on a path and selects the second; see
        /// GetMicBoostPart.
        /// </summary>
        private static readonly int MicBoostLevel_IAudioVolumeLevelIndex = 1;

        /// <summary>
        /// Returns the part behind the endpoint's first connector. Any exception or missing link
        /// yields null.
        /// </summary>
        public IPart GetIPart()
        {
            try
            {
                var devTopo = _mmDevice.DeviceTopology;
                if (devTopo != null)
                {
                    IConnector connector = null;
                    devTopo.GetConnector(0, out connector);

                    if (connector != null)
                    {
                        IConnector connectedTo = null;
                        connector.GetConnectedTo(out connectedTo);

                        if (connectedTo != null)
                        {
                            return connectedTo as IPart;
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Stored in the FX store as a GUID string. Assigning null is ignored rather than clearing
        /// the stored value.
        /// </summary>
        public Guid? DeviceProfileHpId
        {
            get
            {
                return GetPropertyGuid(CustomPropertyKeys.PKEY_NahimicDeviceProfileHpId, true);
            }
            set
            {
                if (value == null) return;
                SetPropertyGuid(CustomPropertyKeys.PKEY_NahimicDeviceProfileHpId, true, (Guid)value);
            }
        }
        public Guid? DeviceProfileSpkId
        {
            get
            {
                return GetPropertyGuid(CustomPropertyKeys.PKEY_NahimicDeviceProfileSpkId, true);
            }
            set
            {
                if (value == null) return;
                SetPropertyGuid(CustomPropertyKeys.PKEY_NahimicDeviceProfileSpkId, true, (Guid)value);
            }
        }
        public Guid? DeviceProfileInternalSpkId
        {
            get
            {
                return GetPropertyGuid(CustomPropertyKeys.PKEY_NahimicDeviceProfileInternalSpkId, true);
            }
            set
            {
                if (value == null) return;
                SetPropertyGuid(CustomPropertyKeys.PKEY_NahimicDeviceProfileInternalSpkId, true, (Guid)value);
            }
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Returns the friendly name, which may be null if the property cannot be read.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            // Only objects of exactly this type can be equal; subclasses never are. Two instances
            // whose id could not be read both have a null ID and compare equal.
            if (obj == null || obj.GetType() != typeof(AudioDevice))
                return false;
            try
            {
                AudioDevice other = (AudioDevice)obj;
                return (ID == other.ID);
            }
            catch
            {
            }
            return false;
        }

        public override int GetHashCode()
        {
            try
            {
                // A null id throws here, so -1 is returned. Instances without an id are equal
                // under Equals and share this hash code.
                return _id.GetHashCode();
            }
            catch
            {
                return -1;
            }
        }
        #endregion

        #region IMMNotificationClient Calls

        /// <summary>
        /// May be called on a system thread, so the update is posted to the UI dispatcher. Only
        /// changes to the Multimedia role for this data flow affect IsDefault. Nothing is posted
        /// when there is no WPF application.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            Application app = Application.Current;
            if (app == null)
                return;

            app.Dispatcher.BeginInvoke(
            DispatcherPriority.DataBind, new Action(
           delegate()
            {
                // Each change for this flow and role rewrites the flag, so this device becomes
                // false when another endpoint becomes the default.
                if (role == Role.Multimedia && flow == _dataFlow)
                {
                    IsDefault = (defaultDeviceId == _id);
                }
            }));
        }

        /// <summary>
        /// Endpoint additions and removals need no action, because each instance tracks only its
        /// own endpoint.
        /// </summary>
        public void OnDeviceAdded(string pwstrDeviceId)
        {
        }

        public void OnDeviceRemoved(string deviceId)
        {
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            // Every instance gets events for all endpoints, so anything not about this endpoint is
            // dropped before posting to the dispatcher.
            if (deviceId != _id)
                return;

            Application app = Application.Current;
            if (app == null)
                return;

            app.Dispatcher.BeginInvoke(
            DispatcherPriority.DataBind, new Action(
           delegate()
            {
                State = newState;
            }));
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            if (pwstrDeviceId != _id)
                return;

            // A separate thread only posts the update. The callback itself returns at once, and
            // the work runs on the UI thread at DataBind priority.
            var thread = new System.Threading.Thread(() =>
               {
                   Application app = Application.Current;
                   if (app == null)
                       return;

                   app.Dispatcher.BeginInvoke(
                       DispatcherPriority.DataBind, new Action(
                       delegate()
                       {
                           // A changed form factor override is read again, and both the override
                           // and the effective type are set through their notifying setters.
                           if (key.Equals(CustomPropertyKeys.PKEY_NahimicFormFactor))
                           {
                             ENahimicFormFactorOverride eFormFactor = GetFormFactorOverride(_mmDevice);

                             FormFactorOverride = eFormFactor;
                             NahimicType = GetNahimicType(_mmDevice, eFormFactor);
                           }

                           // MixerFormat and Description read the device each time, so raising the
                           // notification is enough to refresh bindings.
                           if (key.Equals(PropertyKeys.PKEY_AudioEngine_DeviceFormat))
                           {
                               NotifyPropertyChanged("MixerFormat");
                           }

                           if (key.Equals(CustomPropertyKeys.PKEY_DeviceDescription))
                           {
                               NotifyPropertyChanged("Description");
                           }
                       }));
               });

            thread.Start();
        }
        #endregion

        #region IAudioSessionNotification Calls

        /// <summary>
        /// Returns 0 in all cases. A null session is ignored. The lists are null when Init found no
        /// session manager, and then new sessions are not tracked.
        /// </summary>
        public int OnSessionCreated(AudioSessionControl session)
        {
            if (session == null)
            {
                return 0;
            }

            if (_sessionControlList != null)
                _sessionControlList.Add(session);
            if (_localAudioMeterList != null)
                _localAudioMeterList.Add(session.AudioMeterInformation);
            return 0;
        }
        #endregion

        #region Find Device of isProductDevice

        /// <summary>
        /// True only when the given key holds an unsigned integer equal to 1. A missing key,
        /// another type or any exception gives false.
        /// </summary>
        public bool isProductDevice(PropertyKey PKEY_ProductDevice)
        {
            try
            {
                bool isProduct = false;

                var prop = _mmDevice.Properties[PKEY_ProductDevice];
                if (prop != null)
                {
                    isProduct = ((uint)prop.Value) == 1;
                }

                return isProduct;
            }
            catch
            {
            }

            return false;
        }
        #endregion

        #region IControlChange Calls

        /// <summary>
        /// The changed part is not identified. Capture devices refresh mic boost, and render
        /// devices refresh all five channel levels. The method always returns 1.
        /// </summary>
        public int OnNotify(uint processId, Guid eventContext = default(Guid))
        {
            if (IsCapture)
            {
                NotifyPropertyChanged("MicBoostLevel");
            }
            else
            {
                NotifyPropertyChanged("FrontLevel");
                NotifyPropertyChanged("CenterLevel");
                NotifyPropertyChanged("SubwooferLevel");
                NotifyPropertyChanged("RearLevel");
                NotifyPropertyChanged("SideLevel");
            }
 
            return 1;
        }

        #endregion

        /// <summary>
        /// Sorts by description without case. A null argument makes this instance sort first, and a
        /// null description sorts before any text. For example, "speakers" and "Speakers" compare
        /// equal, and "Headset" sorts before "Speakers".
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
                return -1;
            var dev = obj as AudioDevice;
            if (dev == null)
                throw new ArgumentException("obj is not a AudioDevice");

            if (Description == null && dev.Description == null) return 0;
            if (Description == null) return -1;
            if (dev.Description == null) return 1;
            return Description.ToUpper().CompareTo(dev.Description.ToUpper());
        }


        #region Property Setter/Getter
        private void SetPropertyGuid(PropertyKey key, bool bFxStore, Guid guid)
        {
            // Writes the GUID as a wide string, the form GetPropertyGuid expects. bFxStore selects
            // the FX store instead of the device store.
            var policyConfig = new SafePolicyConfig();
            PropVariant propVariant = new PropVariant();
            propVariant.Init(guid.ToString());
            policyConfig.SetPropertyValue(ID, bFxStore, ref key, ref propVariant);
            propVariant.Clear();
        }

        private Guid? GetPropertyGuid(PropertyKey key, bool bFxStore)
        {
            var policyConfig = new SafePolicyConfig();
            PropVariant propVariant;
            // A non-zero result or a value that is not a wide string gives null. A stored string
            // that is not a valid GUID makes the Guid constructor throw.
            if (policyConfig.GetPropertyValue(ID, bFxStore, ref key, out propVariant) != 0 || propVariant.varType != (short)VarEnum.VT_LPWSTR)
                return null;

            var str = Marshal.PtrToStringUni(propVariant.pwszVal);
            Guid guid = new Guid(str);
            propVariant.Clear();
            return guid;
        }

        /// <summary>
        /// Static and keyed by device id, so the static GetFormFactorOverride can call it without
        /// an instance. Only a VT_UI4 value is accepted.
        /// </summary>
        private static uint? GetPropertyUint(String deviceId, PropertyKey key, bool bFxStore)
        {
            var policyConfig = new SafePolicyConfig();
            PropVariant propVariant;
            if (policyConfig.GetPropertyValue(deviceId, bFxStore, ref key, out propVariant) != 0 || propVariant.varType != (short)VarEnum.VT_UI4)
                return null;

            var value = propVariant.uintVal;
            propVariant.Clear();
            return value;
        }

        private void SetPropertyString(PropertyKey key, bool bFxStore, String propertyValue)
        {
            var policyConfig = new SafePolicyConfig();
            PropVariant propVariant = new PropVariant();
            propVariant.Init(propertyValue);
            policyConfig.SetPropertyValue(ID, bFxStore, ref key, ref propVariant);
            propVariant.Clear();
        }

        /// <summary>
        /// Returns null on a failed read or a non-string value. Otherwise the string is copied
        /// before the PropVariant is cleared.
        /// </summary>
        private String GetPropertyString(PropertyKey key, bool bFxStore)
        {
            var policyConfig = new SafePolicyConfig();
            PropVariant propVariant;
            if (policyConfig.GetPropertyValue(ID, bFxStore, ref key, out propVariant) != 0 || propVariant.varType != (short)VarEnum.VT_LPWSTR)
                return null;

            var strValue = Marshal.PtrToStringAuto(propVariant.pwszVal);
            propVariant.Clear();
            return strValue;
        }

        #endregion

        #region local members
        /// <summary>
        /// Kept for the life of the instance because Init registers the endpoint callback on it and
        /// Dispose must unregister through the same object.
        /// </summary>
        MMDeviceEnumerator _mmEnumerator;
        MMDevice _mmDevice;

        bool _isDisposed;
        bool _isDefault;
        bool _bRegistered;
        bool _isUsb;
        string _name;
        String _filterName;
        String _hwid;
        string _id;
        DataFlow _dataFlow;
        DeviceState _state;
        EAudioDeviceType _type;
        EAudioDeviceType _nahimicType;

        /// <summary>
        /// Set only after RegisterSessionNotification succeeds, so Dispose unregisters only what
        /// was registered.
        /// </summary>
        bool _isSessionManagerRegistered;
        AudioSessionManager _sessionManager;

        List<AudioSessionControl> _sessionControlList;
        List<AudioMeterInformation> _localAudioMeterList;

        /// <summary>
        /// Supplied from outside through ImpedanceController; all impedance members fall back to
        /// unsupported or unknown while it is null.
        /// </summary>
        IImpedanceController _impedanceController;
        ENahimicFormFactorOverride _eFormFactorOverride;

        IPart _micBoostPart;

        /// <summary>
        /// Channel volume parts found by InitParts and cleared by UninitParts. A null field means
        /// that channel has no controllable level.
        /// </summary>
        IPart _FrontPart;
        IPart _RearPart;
        IPart _SubwooferPart;
        IPart _CenterPart;
        IPart _SidePart;

        bool _noDriverVolumeSupport;

        #region Impedance
        public IImpedanceController ImpedanceController
        {
            get { return _impedanceController; }
            // Replacing the controller changes both derived values, so both are announced.
            set
            {
                _impedanceController = value;
                NotifyPropertyChanged("IsImpedanceSupported");
                NotifyPropertyChanged("Impedance");
            }
        }

        public bool IsImpedanceSupported
        {
            get
            {
                if (_impedanceController == null)
                    return false;
                return _impedanceController.IsImpedanceSupported();
            }
        }

        public EAudioDeviceImpedance Impedance
        {
            get
            {
                if (_impedanceController == null)
                    return EAudioDeviceImpedance.kImpedanceUnknown;
                return _impedanceController.GetImpedance();
            }
            // Ignored when no controller is set. Otherwise the value is forwarded and the
            // notification is raised.
            set
            {
                if (_impedanceController == null)
                    return;
                _impedanceController.SetImpedance(value);
                NotifyPropertyChanged("Impedance");
            }
        }
        #endregion
        #endregion
    }
}
