using System.Runtime.InteropServices;
using NahimicSettingsControlLib;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// Gives a SettingsUserControl the setting its NSetting names, in the store it is bound to.
    /// Values written through it are told to the loaded controls bound to the same setting.
    /// </summary>
    public class NahimicSettingsHandler
    {
        private readonly SettingsUserControl _control;

        internal NahimicSettingsHandler(SettingsUserControl control)
        {
            _control = control;
        }

        public INSSetting NSSetting
        {
            get { return Open(_control.NSetting); }
        }

        internal INSSetting Open(ENahimicSetting eSetting)
        {
            return new WrittenSetting(_control.OpenSetting(eSetting), eSetting);
        }

        /// <summary>
        /// Passes every call on and tells each write.
        /// </summary>
        private class WrittenSetting : INSSetting
        {
            private readonly INSSetting _setting;
            private readonly ENahimicSetting _id;

            public WrittenSetting(INSSetting setting, ENahimicSetting id)
            {
                _setting = setting;
                _id = id;
            }

            public void GetType(out ENahimicSettingType type) { _setting.GetType(out type); }
            public void GetBoolSetting(out bool value) { _setting.GetBoolSetting(out value); }
            public void GetLongSetting(out int value) { _setting.GetLongSetting(out value); }
            public void GetFloatSetting(out float value) { _setting.GetFloatSetting(out value); }
            public void GetStringSetting(out string value) { _setting.GetStringSetting(out value); }
            public void GetFloatTraits(out float defaultValue, out float minValue, out float maxValue) { _setting.GetFloatTraits(out defaultValue, out minValue, out maxValue); }
            public void SetBoolSetting(bool value) { _setting.SetBoolSetting(value); Written(); }
            public void SetLongSetting(int value) { _setting.SetLongSetting(value); Written(); }
            public void SetFloatSetting(float value) { _setting.SetFloatSetting(value); Written(); }
            public void SetStringSetting(string value) { _setting.SetStringSetting(value); Written(); }
            public void SetFltArraySetting(FltArray value) { _setting.SetFltArraySetting(value); Written(); }

            private void Written()
            {
                SettingsUserControl.RaiseSettingWritten(_id);
            }
        }

        /// <summary>
        /// A setting of a device's store seen as a settings store setting; its float traits are those
        /// of the same setting in the global profile.
        /// </summary>
        internal class DeviceSetting : INSSetting
        {
            private readonly NahimicSettingsControlExpertLib.INSSetting _setting;
            private readonly ENahimicSetting _id;

            public DeviceSetting(NahimicSettingsControlExpertLib.INSSetting setting, ENahimicSetting id)
            {
                _setting = setting;
                _id = id;
            }

            public void GetType(out ENahimicSettingType type)
            {
                NahimicSettingsControlExpertLib.ENahimicSettingType deviceType;
                _setting.GetType(out deviceType);
                type = (ENahimicSettingType)(int)deviceType;
            }

            public void GetBoolSetting(out bool value) { _setting.GetBoolSetting(out value); }
            public void GetLongSetting(out int value) { _setting.GetLongSetting(out value); }
            public void GetFloatSetting(out float value) { _setting.GetFloatSetting(out value); }
            public void GetStringSetting(out string value) { _setting.GetStringSetting(out value); }
            public void SetBoolSetting(bool value) { _setting.SetBoolSetting(value); }
            public void SetLongSetting(int value) { _setting.SetLongSetting(value); }
            public void SetFloatSetting(float value) { _setting.SetFloatSetting(value); }
            public void SetStringSetting(string value) { _setting.SetStringSetting(value); }

            public void SetFltArraySetting(FltArray value)
            {
                throw new COMException("A device setting holds no float array");
            }

            public void GetFloatTraits(out float defaultValue, out float minValue, out float maxValue)
            {
                INSProfile profile;
                ((INSControl)NahimicSettingsControl.s_NahimicSettings).GetGlobalProfile(out profile);
                INSStore store = null;
                profile.OpenStore(ref store);
                INSSetting setting;
                store.OpenSetting(_id, out setting);
                setting.GetFloatTraits(out defaultValue, out minValue, out maxValue);
            }
        }
    }
}
