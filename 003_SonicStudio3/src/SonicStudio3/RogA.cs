using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SonicStudio3
{
    /// <summary>
    /// One saved snapshot of the settings (RogASaver builds it, RogALoader applies it), kept in
    /// the cloud or a local file as XML.
    /// </summary>
    public class RogA
    {
        public string Name;

        /// <summary>
        /// Time of the save, in UTC.
        /// </summary>
        public DateTime Date;

        public int AppCurrentMode;
        public bool DeviceRoutingEnabled;
        public bool RealtekAECEnabled;
        public bool AutoSaveEnabled;
        public int AutoSaveInterval;
        public bool CastingEnhancerEnabled;
        public bool CastingEnhancerPopupEnabled;
        public Guid BasicProfileId;

        public string HpDevicePresetGuid;
        public string SpkDevicePresetGuid;
        public string InternalDevicePresetGuid;
        public DevicePresetXMLModel headphoneCustomDevicePreset;
        public DevicePresetXMLModel speakerCustomDevicePreset;
        public DevicePresetXMLModel internalCustomDevicePreset;

        public List<AudioProfile> AudioProfiles;
        public List<AudioSetting> GlobalSettings;
        public List<NSApplication> NSApplications;
        public List<DeviceRoutingSetting> DeviceRoutingSettings;
        public List<DeviceProfile> DeviceProfiles;
        public XmlElement ProfileSwitcherData;

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(RogA));

        public RogA()
        {
            AudioProfiles = new List<AudioProfile>();
            GlobalSettings = new List<AudioSetting>();
            NSApplications = new List<NSApplication>();
            DeviceRoutingSettings = new List<DeviceRoutingSetting>();
            DeviceProfiles = new List<DeviceProfile>();
        }

        /// <summary>
        /// Writes the snapshot into the stream and leaves the stream open.
        /// </summary>
        public static void Serialize(RogA roga, Stream stream)
        {
            Serializer.Serialize(stream, roga);
        }

        /// <summary>
        /// Reads a snapshot; it is known under the name of the file it came from.
        /// </summary>
        public static RogA Unserialize(Stream stream, string filename)
        {
            RogA roga = (RogA)Serializer.Deserialize(stream);
            roga.Name = filename;
            return roga;
        }
    }
}
