// Stands in for NahimicSettingsControlExpertLib, the audio driver maker's COM library that gives the
// expert view of the effects settings: the driver's logical devices, each with its own settings
// store. The stand-in has one device per form factor; stores keep in memory what is written,
// shared by every NSControlExpert object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace NahimicSettingsControlExpertLib
{
    public enum ENahimicSettingType
    {
        EST_BOOL,
        EST_LONG,
        EST_FLOAT,
        EST_STRING
    }

    public enum ENahimicSetting
    {
        ESET_BOOL_EQPresetEnabled
    }

    public enum ENahimicFormFactorOverride
    {
        NAHIMIC_FORM_FACTOR_AUTOMATIC,
        NAHIMIC_FORM_FACTOR_HEADPHONE,
        NAHIMIC_FORM_FACTOR_SPEAKER,
        NAHIMIC_FORM_FACTOR_INTERNAL_SPEAKER,
        NAHIMIC_FORM_FACTOR_MICROPHONE,
        NAHIMIC_FORM_FACTOR_INTERNAL_MICROPHONE,
        NAHIMIC_FORM_FACTOR_LINE_LEVEL,
        NAHIMIC_FORM_FACTOR_HIFI_HEADPHONE,
        NAHIMIC_FORM_FACTOR_HIFI_SPEAKER
    }

    public interface INSSetting
    {
        void GetType(out ENahimicSettingType type);
        void GetName(out string name);
        void GetBoolSetting(out bool value);
        void GetLongSetting(out int value);
        void GetFloatSetting(out float value);
        void GetStringSetting(out string value);
        void SetBoolSetting(bool value);
        void SetLongSetting(int value);
        void SetFloatSetting(float value);
        void SetStringSetting(string value);
    }

    public interface INSStore
    {
        void GetSettingCount(out int count);
        void GetSetting(int index, out INSSetting setting);
        void OpenSetting(ENahimicSetting id, out INSSetting setting);
    }

    public interface INSDevice
    {
        void OpenStore(out INSStore store);
        void GetName(out string name);
        void GetId(out Guid id);
        void GetHWID(out string hwid);
        void GetFormFactor(out ENahimicFormFactorOverride formFactor);
    }

    public interface INSControlExpert
    {
        void OpenDevice(Guid id, ref INSDevice device);
        void GetDeviceCount(out int count);
        void GetDevice(int index, ref INSDevice device);
    }

    public class NSControlExpert : INSControlExpert
    {
        // The driver's generic devices: one per form factor, with a stable id.
        private static readonly List<Device> s_devices = Enum.GetValues(typeof(ENahimicFormFactorOverride))
            .Cast<ENahimicFormFactorOverride>()
            .Where(formFactor => formFactor != ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_AUTOMATIC)
            .Select(formFactor => new Device(formFactor))
            .ToList();

        public void OpenDevice(Guid id, ref INSDevice device)
        {
            device = s_devices.FirstOrDefault(d => d.Id == id);
            if (device == null)
            {
                throw new COMException("No such device: " + id);
            }
        }

        public void GetDeviceCount(out int count)
        {
            count = s_devices.Count;
        }

        public void GetDevice(int index, ref INSDevice device)
        {
            if (index < 0 || index >= s_devices.Count)
            {
                throw new COMException("No device at index " + index);
            }
            device = s_devices[index];
        }

        private class Device : INSDevice
        {
            private readonly ENahimicFormFactorOverride _formFactor;
            private readonly Store _store = new Store();

            public Guid Id { get; private set; }

            public Device(ENahimicFormFactorOverride formFactor)
            {
                _formFactor = formFactor;
                Id = new Guid((int)formFactor, 0, 0, new byte[8]);
            }

            public void OpenStore(out INSStore store) { store = _store; }
            public void GetName(out string name) { name = _formFactor.ToString().Replace("NAHIMIC_FORM_FACTOR_", ""); }
            public void GetId(out Guid id) { id = Id; }
            public void GetHWID(out string hwid) { hwid = ""; }
            public void GetFormFactor(out ENahimicFormFactorOverride formFactor) { formFactor = _formFactor; }
        }

        /// <summary>
        /// Settings by id, in the order they were first opened.
        /// </summary>
        private class Store : INSStore
        {
            private readonly List<Setting> _settings = new List<Setting>();

            public void GetSettingCount(out int count)
            {
                lock (_settings)
                {
                    count = _settings.Count;
                }
            }

            public void GetSetting(int index, out INSSetting setting)
            {
                lock (_settings)
                {
                    if (index < 0 || index >= _settings.Count)
                    {
                        throw new COMException("No setting at index " + index);
                    }
                    setting = _settings[index];
                }
            }

            public void OpenSetting(ENahimicSetting id, out INSSetting setting)
            {
                lock (_settings)
                {
                    var found = _settings.FirstOrDefault(s => s.Id == id);
                    if (found == null)
                    {
                        found = new Setting(id);
                        _settings.Add(found);
                    }
                    setting = found;
                }
            }
        }

        /// <summary>
        /// A setting kept as the settings store stand-in keeps one, seen through this library's
        /// interface, with its id as name.
        /// </summary>
        private class Setting : NahimicSettingsControlLib.NSSettingClass, INSSetting
        {
            public ENahimicSetting Id { get; private set; }

            public Setting(ENahimicSetting id)
            {
                Id = id;
            }

            public void GetType(out ENahimicSettingType type)
            {
                NahimicSettingsControlLib.ENahimicSettingType storeType;
                base.GetType(out storeType);
                type = (ENahimicSettingType)(int)storeType;
            }

            public void GetName(out string name) { name = Id.ToString(); }
        }
    }
}
