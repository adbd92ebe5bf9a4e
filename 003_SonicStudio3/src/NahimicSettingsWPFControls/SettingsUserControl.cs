using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// A control bound to one setting of the global store, or of the driver device that
    /// NSDeviceId names. While loaded, Notify is called when that setting is written through a
    /// SettingsHandler.
    /// </summary>
    public class SettingsUserControl : UserControl
    {
        /// <summary>
        /// Stands for "the global profile" as a profile id.
        /// </summary>
        public static readonly Guid DefaultProfileId = Guid.Empty;

        public static NahimicSettingsControlExpertLib.NSControlExpert s_NahimicSettings = NahimicSettingsControlExpert.s_NahimicSettings;

        /// <summary>
        /// Raised for each value written through a SettingsHandler.
        /// </summary>
        internal static event Action<ENahimicSetting> SettingWritten;

        public static readonly DependencyProperty NSettingProperty = DependencyProperty.Register(
            "NSetting", typeof(ENahimicSetting), typeof(SettingsUserControl));

        public ENahimicSetting NSetting
        {
            get { return (ENahimicSetting)GetValue(NSettingProperty); }
            set { SetValue(NSettingProperty, value); }
        }

        public static readonly DependencyProperty NSDeviceIdProperty = DependencyProperty.Register(
            "NSDeviceId", typeof(Guid), typeof(SettingsUserControl));

        /// <summary>
        /// The driver device whose store holds the setting; Guid.Empty for the global store.
        /// </summary>
        public Guid NSDeviceId
        {
            get { return (Guid)GetValue(NSDeviceIdProperty); }
            set { SetValue(NSDeviceIdProperty, value); }
        }

        public NahimicSettingsHandler SettingsHandler { get; private set; }

        public SettingsUserControl()
        {
            SettingsHandler = new NahimicSettingsHandler(this);
            Loaded += (sender, e) => SettingWritten += OnSettingWritten;
            Unloaded += (sender, e) => SettingWritten -= OnSettingWritten;
        }

        /// <summary>
        /// Called on the UI thread when the bound setting changes.
        /// </summary>
        public virtual void Notify(ENahimicSetting eSetting)
        {
        }

        /// <summary>
        /// Opens a setting in the store of the NSDeviceId device, else in the global store, whose
        /// settings a snapshot keeps (DataModel.GlobalSettings).
        /// </summary>
        internal INSSetting OpenSetting(ENahimicSetting eSetting)
        {
            if (NSDeviceId != Guid.Empty)
            {
                NahimicSettingsControlExpertLib.INSDevice device = null;
                s_NahimicSettings.OpenDevice(NSDeviceId, ref device);
                NahimicSettingsControlExpertLib.INSStore deviceStore;
                device.OpenStore(out deviceStore);
                NahimicSettingsControlExpertLib.INSSetting deviceSetting;
                deviceStore.OpenSetting((NahimicSettingsControlExpertLib.ENahimicSetting)eSetting, out deviceSetting);
                // The device's setting is taken as a settings-store setting, whose float traits range the slider.
                return (INSSetting)deviceSetting;
            }
            INSStore store;
            NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);
            INSSetting setting;
            store.OpenSetting(eSetting, out setting);
            return setting;
        }

        internal static void RaiseSettingWritten(ENahimicSetting eSetting)
        {
            var handler = SettingWritten;
            if (handler != null)
            {
                handler(eSetting);
            }
        }

        private void OnSettingWritten(ENahimicSetting eSetting)
        {
            // Changes may be told from any thread.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (eSetting == NSetting)
                {
                    Notify(eSetting);
                }
            }));
        }
    }
}
