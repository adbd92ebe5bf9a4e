/*
 * Wraps each setting a SettingsUserControl opens so that its writes announce themselves. Both
 * NSSetting and Open go through the control's OpenSetting, which chooses the device or the global
 * store, and wrap the result in a WrittenSetting. Its setters write through and then call
 * SettingsUserControl.RaiseSettingWritten with the setting's id; its getters only pass through.
 */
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

        /// <summary>
        /// A fresh wrapper is opened on each get, reading NSetting and NSDeviceId at that moment,
        /// so changes to either take effect on the next access.
        /// </summary>
        public INSSetting NSSetting
        {
            get { return Open(_control.NSetting); }
        }

        /// <summary>
        /// Lets a control open settings other than its own NSetting, as NahimicSettingsReset does
        /// for each entry of its list; writes are still announced under eSetting.
        /// </summary>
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
            /// <summary>
            /// The id announced on writes is the one asked for, not one read back from the wrapped
            /// setting.
            /// </summary>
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
            /// <summary>
            /// The write comes first, so a setter that throws never reaches Written and listeners
            /// hear only of writes that returned.
            /// </summary>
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
    }
}
