/*
 * Declares the COM surface the audio device code needs beyond what NAudio exposes: the policy
 * config for endpoint properties and default devices, the device topology interfaces for parts,
 * jacks and volume levels, and a PROPVARIANT to cross into them. Two extension classes adapt
 * NAudio 1.10 objects to the call shapes the callers use. One reads the raw connector out of
 * NAudio's wrapper by reflection. The other keeps a table of session-created handlers, so a
 * registration can be undone later and is never doubled. Policy config methods return HRESULTs as
 * ints; topology methods throw on failure.
 */
namespace AudioDeviceManager
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using NAudio.CoreAudioApi;
    using NAudio.CoreAudioApi.Interfaces;

    /// <summary>
    /// Windows endpoint form factors (EndpointFormFactor values, cast from the raw property), then
    /// the finer types that the Nahimic form factor override adds.
    /// </summary>
    public enum EAudioDeviceType
    {
        /// <summary>
        /// The explicit numbers keep each member equal to its raw property value; inserting or
        /// reordering members would break the cast from that value.
        /// </summary>
        RemoteNetworkDevice = 0,
        Speakers = 1,
        LineLevel = 2,
        Headphones = 3,
        Microphone = 4,
        Headset = 5,
        Handset = 6,
        UnknownDigitalPassthrough = 7,
        SPDIF = 8,
        DigitalAudioDisplayDevice = 9,
        UnknownFormFactor = 10,
        InternalSpeakers = 11,
        InternalMicrophone = 12,
        HiFiHeadphones = 13,
        HiFiSpeakers = 14
    }

    /// <summary>
    /// Jack location (EPcxGeoLocation) as KSJACK_DESCRIPTION holds it.
    /// </summary>
    public enum GeoLocation : int
    {
        /// <summary>
        /// Starts at 1 to match EPcxGeoLocation. Each later member counts up by one, so Front is 2,
        /// HDMI is 11 and Reserved6 is 15.
        /// </summary>
        Rear = 1,
        Front,
        Left,
        Right,
        Top,
        Bottom,
        RearPanel,
        Riser,
        InsideMobileLid,
        Drivebay,
        HDMI,
        OutsideMobileLid,
        ATAPI,
        NotApplicable,
        Reserved6
    }

    /// <summary>
    /// The single member, kImpedanceUnknown, is also the enum's default value 0.
    /// </summary>
    public enum EAudioDeviceImpedance
    {
        kImpedanceUnknown
    }

    public interface IImpedanceController
    {
        bool IsImpedanceSupported();
        EAudioDeviceImpedance GetImpedance();
        void SetImpedance(EAudioDeviceImpedance impedance);
    }

    /// <summary>
    /// Endpoint property keys under the names the project uses; the first three are NAudio's own
    /// keys. The APO-installed key is the one AudioDevicesService reads. The driver's form factor
    /// override and device profile keys (FX store) use Guid.Empty as their set, so they are never
    /// found and read as unset.
    /// </summary>
    public static class CustomPropertyKeys
    {
        public static readonly PropertyKey PKEY_DeviceDescription = PropertyKeys.PKEY_Device_DeviceDesc;
        public static readonly PropertyKey PKEY_AudioDeviceFriendlyName = PropertyKeys.PKEY_Device_FriendlyName;
        public static readonly PropertyKey PKEY_DeviceHardwareId = PropertyKeys.PKEY_Device_ControllerDeviceId;
        public static readonly PropertyKey PKEY_AudioEngine_FilterName = new PropertyKey(new Guid("83da6326-97a6-4088-9453-a1923f573b29"), 3);
        public static readonly PropertyKey PKEY_IsAPOInstalled = new PropertyKey(new Guid("d04e05a6-594b-4fb6-a80d-01af5eed7d1d"), 1);
        public static readonly PropertyKey PKEY_NahimicFormFactor = new PropertyKey(Guid.Empty, 1);
        public static readonly PropertyKey PKEY_NahimicDeviceProfileHpId = new PropertyKey(Guid.Empty, 2);
        public static readonly PropertyKey PKEY_NahimicDeviceProfileSpkId = new PropertyKey(Guid.Empty, 3);
        public static readonly PropertyKey PKEY_NahimicDeviceProfileInternalSpkId = new PropertyKey(Guid.Empty, 4);
    }

    /// <summary>
    /// PROPVARIANT as the policy config reads and writes it: strings (VT_LPWSTR) and VT_UI4.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct PropVariant
    {
        /// <summary>
        /// The explicit offsets reproduce the native PROPVARIANT. A 2-byte type tag and three
        /// reserved words fill the first 8 bytes, and every value member starts at offset 8.
        /// </summary>
        [FieldOffset(0)] public short varType;
        [FieldOffset(2)] short wReserved1;
        [FieldOffset(4)] short wReserved2;
        [FieldOffset(6)] short wReserved3;
        /// <summary>
        /// uintVal, pwszVal and hVal overlap in memory; varType tells which of them is valid.
        /// </summary>
        [FieldOffset(8)] public uint uintVal;
        [FieldOffset(8)] public IntPtr pwszVal;
        [FieldOffset(8)] long hVal;
        // The largest union member (a blob: count and pointer) sets the native size.
        [FieldOffset(8)] Blob blobVal;

        private struct Blob
        {
            public int cbSize;
            public IntPtr pBlobData;
        }

        /// <summary>
        /// Fills an empty variant before it is passed to SetPropertyValue. A string is copied into
        /// COM task memory, which the variant owns until Clear; a uint is stored inline. Any other
        /// type throws ArgumentException, a boxed int included, so a caller must pass exactly a
        /// uint to get VT_UI4.
        /// </summary>
        public void Init(object value)
        {
            if (value is string)
            {
                varType = (short)VarEnum.VT_LPWSTR;
                pwszVal = Marshal.StringToCoTaskMemUni((string)value);
            }
            else if (value is uint)
            {
                varType = (short)VarEnum.VT_UI4;
                uintVal = (uint)value;
            }
            else
            {
                throw new ArgumentException("unsupported PropVariant type");
            }
        }

        /// <summary>
        /// Frees what the variant owns, such as a string from Init or one returned by
        /// GetPropertyValue, and resets the variant to VT_EMPTY. A uint variant has nothing to
        /// free. Call it once per filled variant.
        /// </summary>
        public void Clear()
        {
            PropVariantClear(ref this);
        }

        [DllImport("ole32.dll")]
        private static extern int PropVariantClear(ref PropVariant pvar);
    }

    /// <summary>
    /// COM class of the policy config. Constructing it with new creates the object, which is then
    /// cast to IPolicyConfig or IPolicyConfigUnknown; the cast does a QueryInterface for that
    /// interface id.
    /// </summary>
    [ComImport, Guid("870af99c-171d-4f9e-af0d-e63df40c2bc9")]
    public class PolicyConfigClient
    {
    }

    /// <summary>
    /// The PreserveSig methods return the HRESULT instead of throwing, so callers must check it.
    /// The declaration order fixes the vtable slots and must not change.
    /// </summary>
    [ComImport, Guid("f8679f50-850a-41cf-9c72-430f290290c8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPolicyConfig
    {
        [PreserveSig] int GetMixFormat([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, IntPtr ppFormat);
        [PreserveSig] int GetDeviceFormat([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, bool bDefault, IntPtr ppFormat);
        [PreserveSig] int ResetDeviceFormat([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName);
        [PreserveSig] int SetDeviceFormat([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, IntPtr pEndpointFormat, IntPtr MixFormat);
        [PreserveSig] int GetProcessingPeriod([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, bool bDefault, IntPtr pmftDefaultPeriod, IntPtr pmftMinimumPeriod);
        [PreserveSig] int SetProcessingPeriod([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, IntPtr pmftPeriod);
        [PreserveSig] int GetShareMode([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, IntPtr pMode);
        [PreserveSig] int SetShareMode([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, IntPtr mode);
        /// <summary>
        /// bFxStore selects the endpoint's FX property store instead of its ordinary one. The
        /// returned variant should be released with Clear.
        /// </summary>
        [PreserveSig] int GetPropertyValue([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, bool bFxStore, ref PropertyKey key, out PropVariant pv);
        [PreserveSig] int SetPropertyValue([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, bool bFxStore, ref PropertyKey key, ref PropVariant pv);
        /// <summary>
        /// role is an ERole value: 0 is console, 1 multimedia, 2 communications.
        /// </summary>
        [PreserveSig] int SetDefaultEndpoint([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, int role);
        [PreserveSig] int SetEndpointVisibility([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, bool bVisible);
    }

    /// <summary>
    /// The same methods under the interface id of older systems.
    /// </summary>
    [ComImport, Guid("568b9108-44bf-40b4-9006-86afe5b5a620"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPolicyConfigUnknown
    {
        [PreserveSig] int GetMixFormat([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, IntPtr ppFormat);
        [PreserveSig] int GetDeviceFormat([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, bool bDefault, IntPtr ppFormat);
        [PreserveSig] int ResetDeviceFormat([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName);
        [PreserveSig] int SetDeviceFormat([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, IntPtr pEndpointFormat, IntPtr MixFormat);
        [PreserveSig] int GetProcessingPeriod([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, bool bDefault, IntPtr pmftDefaultPeriod, IntPtr pmftMinimumPeriod);
        [PreserveSig] int SetProcessingPeriod([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, IntPtr pmftPeriod);
        [PreserveSig] int GetShareMode([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, IntPtr pMode);
        [PreserveSig] int SetShareMode([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, IntPtr mode);
        [PreserveSig] int GetPropertyValue([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, bool bFxStore, ref PropertyKey key, out PropVariant pv);
        [PreserveSig] int SetPropertyValue([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, bool bFxStore, ref PropertyKey key, ref PropVariant pv);
        [PreserveSig] int SetDefaultEndpoint([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, int role);
        [PreserveSig] int SetEndpointVisibility([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, bool bVisible);
    }

    // Device topology (devicetopology.h): every method is declared so the vtable order holds.

    [ComImport, Guid("9c2c4058-23f5-41de-877a-df3af236a09e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConnector
    {
        /// <summary>
        /// Without PreserveSig, a failing HRESULT becomes a COMException; this is why the level
        /// accessors wrap topology calls in try.
        /// </summary>
        void GetType(out int type);
        void GetDataFlow(out int flow);
        void ConnectTo(IConnector connectTo);
        void Disconnect();
        void IsConnected(out bool connected);
        void GetConnectedTo(out IConnector conTo);
        void GetConnectorIdConnectedTo([MarshalAs(UnmanagedType.LPWStr)] out string id);
        void GetDeviceIdConnectedTo([MarshalAs(UnmanagedType.LPWStr)] out string id);
    }

    [ComImport, Guid("ae2de0e4-5bca-4f2d-aa46-5d13f8fdb3a9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPart
    {
        void GetName([MarshalAs(UnmanagedType.LPWStr)] out string name);
        void GetLocalId(out uint id);
        void GetGlobalId([MarshalAs(UnmanagedType.LPWStr)] out string id);
        void GetPartType(out int partType);
        void GetSubType(out Guid subType);
        void GetControlInterfaceCount(out uint count);
        void GetControlInterface(uint index, [MarshalAs(UnmanagedType.IUnknown)] out object controlInterface);
        void EnumPartsIncoming(out IPartsList parts);
        void EnumPartsOutgoing(out IPartsList parts);
        void GetTopologyObject([MarshalAs(UnmanagedType.IUnknown)] out object topology);
        /// <summary>
        /// Called with CLSCTX_INPROC_SERVER and the IID of a control interface, such as
        /// IAudioVolumeLevel, to get that control on the part.
        /// </summary>
        void Activate(uint clsContext, ref Guid iid, [MarshalAs(UnmanagedType.IUnknown)] out object obj);
        void RegisterControlChangeCallback(ref Guid iid, IControlChangeNotify notify);
        void UnregisterControlChangeCallback(IControlChangeNotify notify);
    }

    [ComImport, Guid("6daa848c-5eb0-45cc-aea5-998a2cda1ffb"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPartsList
    {
        void GetCount(out uint count);
        void GetPart(uint index, out IPart part);
    }

    /// <summary>
    /// The sequential layout of 32-bit fields matches the native struct field by field. GeoLocation
    /// is an int-based enum, so it still takes 4 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KSJACK_DESCRIPTION
    {
        public uint ChannelMapping;
        public uint Color;
        public int ConnectionType;
        public GeoLocation GeoLocation;
        public int GenLocation;
        public int PortConnection;
        public int IsConnected;
    }

    [ComImport, Guid("4509f757-2d46-4637-8e62-ce7db944f57b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IKsJackDescription
    {
        void GetJackCount(out uint count);
        void GetJackDescription(uint index, out KSJACK_DESCRIPTION description);
    }

    [ComImport, Guid("7fb7b48f-531d-44a2-bcb3-5ad5a134b3dc"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAudioVolumeLevel
    {
        void GetChannelCount(out uint count);
        /// <summary>
        /// Levels are in dB; the level accessors read channel 0.
        /// </summary>
        void GetLevelRange(uint channel, out float minLevelDB, out float maxLevelDB, out float stepping);
        void GetLevel(uint channel, out float levelDB);
        void SetLevel(uint channel, float levelDB, IntPtr eventContext);
        /// <summary>
        /// Sets every channel of the part to one dB value.
        /// </summary>
        void SetLevelUniform(float levelDB, IntPtr eventContext);
    }

    [ComImport, Guid("a09513ed-c709-4d21-bd7b-5f34c47f3947"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IControlChangeNotify
    {
        /// <summary>
        /// With PreserveSig, the implementer's int result goes back to the caller as the HRESULT.
        /// </summary>
        [PreserveSig] int OnNotify(uint processId, IntPtr eventContext);
    }

    /// <summary>
    /// Told of each new audio session of a session manager it is registered on.
    /// </summary>
    public interface IAudioSessionNotificationNew
    {
        /// <summary>
        /// Receives the new session already wrapped in NAudio's AudioSessionControl. The forwarding
        /// handler discards the return value.
        /// </summary>
        int OnSessionCreated(AudioSessionControl session);
    }

    /// <summary>
    /// Topology calls in the form the callers use. NAudio 1.10's public Connector gives no way to
    /// the part behind it (IPart, jack description), so the raw connector is read from the wrapper's
    /// private field (NAudio is pinned to 1.10.0).
    /// </summary>
    public static class DeviceTopologyExtensions
    {
        /// <summary>
        /// NAudio's Connector keeps its COM interface in this private field, which ties this lookup
        /// to NAudio 1.10's internals. The lookup runs once, and the FieldInfo is reused for every
        /// connector.
        /// </summary>
        private static readonly System.Reflection.FieldInfo _connectorInterface =
            typeof(Connector).GetField("connectorInterface", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        public static void GetConnectorCount(this DeviceTopology topology, out int count)
        {
            count = (int)topology.ConnectorCount;
        }

        public static void GetConnector(this DeviceTopology topology, int index, out IConnector connector)
        {
            // NAudio wraps the indexed connector, and the field yields the raw COM object. The
            // cast QueryInterfaces that object for this file's IConnector, which shares the system
            // interface id, so the calls that lead to its part and jack become reachable.
            connector = (IConnector)_connectorInterface.GetValue(topology.GetConnector((uint)index));
        }
    }

    /// <summary>
    /// Registration forms the callers use, over NAudio's session events.
    /// </summary>
    public static class AudioSessionNotificationExtensions
    {
        /// <summary>
        /// Holds one NAudio handler per manager and client pair, so Unregister can detach the exact
        /// delegate that was added. It is shared by all threads and guarded by locking on the
        /// dictionary itself.
        /// </summary>
        private static readonly Dictionary<Tuple<AudioSessionManager, IAudioSessionNotificationNew>, AudioSessionManager.SessionCreatedDelegate> _sessionHandlers =
            new Dictionary<Tuple<AudioSessionManager, IAudioSessionNotificationNew>, AudioSessionManager.SessionCreatedDelegate>();

        public static void RegisterSessionNotification(this AudioSessionManager manager, IAudioSessionNotificationNew client)
        {
            // Each call makes a new delegate, so the stored copy is the only reference that can
            // remove it from the event later.
            AudioSessionManager.SessionCreatedDelegate handler = (sender, newSession) => client.OnSessionCreated(new AudioSessionControl(newSession));
            lock (_sessionHandlers)
            {
                // Any earlier registration of the same pair is dropped first, so registering twice
                // still delivers each session once.
                UnregisterSessionNotification(manager, client);
                _sessionHandlers[Tuple.Create(manager, client)] = handler;
            }
            manager.OnSessionCreated += handler;
        }

        public static void UnregisterSessionNotification(this AudioSessionManager manager, IAudioSessionNotificationNew client)
        {
            var key = Tuple.Create(manager, client);
            lock (_sessionHandlers)
            {
                AudioSessionManager.SessionCreatedDelegate handler;
                // An unknown pair is ignored, so unregistering twice, or without registering, does
                // nothing.
                if (_sessionHandlers.TryGetValue(key, out handler))
                {
                    manager.OnSessionCreated -= handler;
                    _sessionHandlers.Remove(key);
                }
            }
        }

        public static void RegisterAudioSessionNotification(this AudioSessionControl session, IAudioSessionEvents client)
        {
            // The client is wrapped so that NAudio's handler calls reach it in the system callback
            // form, together with an event context.
            session.RegisterEventClient(new AudioSessionEventsForwarder(client));
        }

        public static void UnregisterAudioSessionNotification(this AudioSessionControl session, IAudioSessionEvents client)
        {
            // The client argument is not used; NAudio is handed null.
            session.UnRegisterEventClient(null);
        }

        private class AudioSessionEventsForwarder : IAudioSessionEventsHandler
        {
            private readonly IAudioSessionEvents _client;
            /// <summary>
            /// One empty context Guid is passed by reference to every forwarded call that takes
            /// one; the state and disconnect calls take none.
            /// </summary>
            private Guid _context = Guid.Empty;

            public AudioSessionEventsForwarder(IAudioSessionEvents client) { _client = client; }

            /// <summary>
            /// NAudio's volume callback maps to the simple volume callback of the system interface.
            /// </summary>
            public void OnVolumeChanged(float volume, bool isMuted) { _client.OnSimpleVolumeChanged(volume, isMuted, ref _context); }
            public void OnDisplayNameChanged(string displayName) { _client.OnDisplayNameChanged(displayName, ref _context); }
            public void OnIconPathChanged(string iconPath) { _client.OnIconPathChanged(iconPath, ref _context); }
            public void OnChannelVolumeChanged(uint channelCount, IntPtr newVolumes, uint channelIndex) { _client.OnChannelVolumeChanged(channelCount, newVolumes, channelIndex, ref _context); }
            public void OnGroupingParamChanged(ref Guid groupingId) { _client.OnGroupingParamChanged(ref groupingId, ref _context); }
            public void OnStateChanged(AudioSessionState state) { _client.OnStateChanged(state); }
            public void OnSessionDisconnected(AudioSessionDisconnectReason disconnectReason) { _client.OnSessionDisconnected(disconnectReason); }
        }
    }
}
