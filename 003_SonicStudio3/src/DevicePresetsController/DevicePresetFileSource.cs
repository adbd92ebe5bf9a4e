/*
 * Reads and writes one equalizer preset as an XML file, using a single XmlSerializer shared by all
 * instances.
 */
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

        private readonly string _filePath;

        public DevicePresetFileSource(string filePath)
        {
            _filePath = filePath;
        }

        public DevicePreset Read()
        {
            try
            {
                // Any failure gives null, such as a missing file, a locked file or malformed XML;
                // DevicePresetEnumerator drops such results.
                using (var stream = File.OpenRead(_filePath))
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
            // File.Create replaces any existing file. Errors are not caught here and reach the
            // caller.
            using (var stream = File.Create(_filePath))
            {
                s_serializer.Serialize(stream, devicePreset);
            }
        }
    }
}
