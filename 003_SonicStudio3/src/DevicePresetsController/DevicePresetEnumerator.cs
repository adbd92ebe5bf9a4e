/*
 * Turns the preset files of a folder into the presets of one form factor. Every file is read again
 * on each call, files that fail to parse come back null and are dropped, and the rest are kept
 * when their form factor list holds the requested one.
 */
using System.Collections.Generic;
using System.Linq;

namespace DevicePresetsController
{
    public interface IDevicePresetEnumerator
    {
        IEnumerable<DevicePreset> GetDevicePresets(FormFactor formFactor);
    }

    /// <summary>
    /// Lists the readable presets of the files that are made for a form factor.
    /// </summary>
    public class DevicePresetEnumerator : IDevicePresetEnumerator
    {
        private readonly DevicePresetFilesEnumerator _filesEnumerator;

        public DevicePresetEnumerator(DevicePresetFilesEnumerator filesEnumerator)
        {
            _filesEnumerator = filesEnumerator;
        }

        public IEnumerable<DevicePreset> GetDevicePresets(FormFactor formFactor)
        {
            // ToList reads all files at once, so the result is a fixed list in file path order,
            // not a query that goes back to disk on each enumeration.
            return _filesEnumerator.GetDevicePresetSources()
                .Select(source => source.Read())
                .Where(preset => preset != null && preset.FormFactors.Contains(formFactor))
                .ToList();
        }
    }
}
