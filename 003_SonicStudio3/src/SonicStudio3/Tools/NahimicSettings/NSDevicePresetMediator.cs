using System.Linq;
using DevicePresetsController;
using NahimicSettingsControlExpertLib;

namespace SonicStudio3.Tools.NahimicSettings
{
    /// <summary>
    /// Moves equalizer gains between a device preset and the store of a driver device: a gain is
    /// kept in the preset under the id of the device setting it goes to.
    /// </summary>
    public class NSDevicePresetMediator
    {
        public void ApplySettingsToNSDevice(INSDevice nsDevice, DevicePreset devicePreset)
        {
            INSStore store;
            nsDevice.OpenStore(out store);
            foreach (DevicePresetGain gain in devicePreset.EQGains)
            {
                INSSetting setting;
                store.OpenSetting((ENahimicSetting)gain.Setting, out setting);
                setting.SetFloatSetting(gain.Value);
            }
        }

        /// <summary>
        /// Writes the device's current value of one setting into the preset of the source.
        /// </summary>
        public void SaveToDevicePresetSetting(IDevicePresetSource presetSource, INSDevice nsDevice, NahimicSettingsControlLib.ENahimicSetting nSetting)
        {
            INSStore store;
            nsDevice.OpenStore(out store);
            INSSetting setting;
            store.OpenSetting((ENahimicSetting)nSetting, out setting);
            float value;
            setting.GetFloatSetting(out value);

            DevicePreset devicePreset = presetSource.Read();
            DevicePresetGain gain = devicePreset.EQGains.FirstOrDefault(g => g.Setting == (int)nSetting);
            if (gain == null)
            {
                gain = new DevicePresetGain() { Setting = (int)nSetting };
                devicePreset.EQGains.Add(gain);
            }
            gain.Value = value;
            presetSource.Save(devicePreset);
        }
    }
}
