using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// A control bound to one setting of the global store. While loaded, Notify is called
    /// when that setting is written through a SettingsHandler.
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
        /// Opens a setting in the global store, whose settings a snapshot keeps (DataModel.GlobalSettings).
        /// </summary>
        internal INSSetting OpenSetting(ENahimicSetting eSetting)
        {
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
