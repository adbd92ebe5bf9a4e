using System.IO;
using System.Xml.Serialization;

namespace DevicePresetsController
{
    /// <summary>
    /// One preset kept as an XML file.
    /// </summary>
    public class DevicePresetFileSource : IDevicePresetSource
    {
        private static readonly XmlSerializer s_serializer = new XmlSerializer(typeof(DevicePreset));

        public string FilePath { get; private set; }

        public DevicePresetFileSource(string filePath)
        {
            FilePath = filePath;
        }

        public DevicePreset Read()
        {
            try
            {
                using (var stream = File.OpenRead(FilePath))
                {
                    return (DevicePreset)s_serializer.Deserialize(stream);
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public void Save(DevicePreset devicePreset)
        {
            using (var stream = File.Create(FilePath))
            {
                s_serializer.Serialize(stream, devicePreset);
            }
        }
    }
}
