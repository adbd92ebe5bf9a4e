using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using NahimicSettingsControlExpertLib;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// A control bound to one setting of a store: the given device's store when NSDeviceId is set,
    /// else the given profile's store, else the store of the global profile. While loaded, Notify is
    /// called when that setting changes.
    /// </summary>
    public class SettingsUserControl : UserControl, INahimicSettingsObserver
    {
        /// <summary>
        /// Stands for "the global profile" as ProfileId.
        /// </summary>
        public static readonly Guid DefaultProfileId = Guid.Empty;

        public static NSControlExpert s_NahimicSettings = NahimicSettingsControlExpert.s_NahimicSettings;

        /// <summary>
        /// Raised for each value written through a SettingsHandler.
        /// </summary>
        internal static event Action<NahimicSettingsControlLib.ENahimicSetting> SettingWritten;

        public static readonly DependencyProperty NSettingProperty = DependencyProperty.Register(
            "NSetting", typeof(NahimicSettingsControlLib.ENahimicSetting), typeof(SettingsUserControl));

        public static readonly DependencyProperty ProfileIdProperty = DependencyProperty.Register(
            "ProfileId", typeof(Guid), typeof(SettingsUserControl), new PropertyMetadata(DefaultProfileId, OnStoreChanged));

        public static readonly DependencyProperty NSDeviceIdProperty = DependencyProperty.Register(
            "NSDeviceId", typeof(Guid), typeof(SettingsUserControl), new PropertyMetadata(Guid.Empty, OnStoreChanged));

        public NahimicSettingsControlLib.ENahimicSetting NSetting
        {
            get { return (NahimicSettingsControlLib.ENahimicSetting)GetValue(NSettingProperty); }
            set { SetValue(NSettingProperty, value); }
        }

        public Guid ProfileId
        {
            get { return (Guid)GetValue(ProfileIdProperty); }
            set { SetValue(ProfileIdProperty, value); }
        }

        public Guid NSDeviceId
        {
            get { return (Guid)GetValue(NSDeviceIdProperty); }
            set { SetValue(NSDeviceIdProperty, value); }
        }

        public NahimicSettingsHandler SettingsHandler { get; private set; }

        public SettingsUserControl()
        {
            SettingsHandler = new NahimicSettingsHandler(this);
            Loaded += SettingsUserControl_Loaded;
            Unloaded += SettingsUserControl_Unloaded;
        }

        /// <summary>
        /// Called on the UI thread when the bound setting changes.
        /// </summary>
        public virtual void Notify(NahimicSettingsControlLib.ENahimicSetting eSetting)
        {
        }

        /// <summary>
        /// Opens a setting in the store this control is bound to.
        /// </summary>
        internal NahimicSettingsControlLib.INSSetting OpenSetting(NahimicSettingsControlLib.ENahimicSetting eSetting)
        {
            if (NSDeviceId != Guid.Empty)
            {
                INSDevice device = null;
                ((INSControlExpert)s_NahimicSettings).OpenDevice(NSDeviceId, ref device);
                NahimicSettingsControlExpertLib.INSStore deviceStore;
                device.OpenStore(out deviceStore);
                NahimicSettingsControlExpertLib.INSSetting deviceSetting;
                deviceStore.OpenSetting((NahimicSettingsControlExpertLib.ENahimicSetting)(int)eSetting, out deviceSetting);
                return new NahimicSettingsHandler.DeviceSetting(deviceSetting, eSetting);
            }
            INSControl control = (INSControl)NahimicSettingsControl.s_NahimicSettings;
            INSProfile profile;
            if (ProfileId != DefaultProfileId)
            {
                control.OpenProfile(ProfileId, out profile);
            }
            else
            {
                control.GetGlobalProfile(out profile);
            }
            NahimicSettingsControlLib.INSStore store = null;
            profile.OpenStore(ref store);
            NahimicSettingsControlLib.INSSetting setting;
            store.OpenSetting(eSetting, out setting);
            return setting;
        }

        internal static void RaiseSettingWritten(NahimicSettingsControlLib.ENahimicSetting eSetting)
        {
            var handler = SettingWritten;
            if (handler != null)
            {
                handler(eSetting);
            }
        }

        private static void OnStoreChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SettingsUserControl)d;
            if (control.IsLoaded)
            {
                control.Notify(control.NSetting);
            }
        }

        private void SettingsUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SettingWritten += OnSettingChanged;
            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Subscribe(this);
        }

        private void SettingsUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SettingWritten -= OnSettingChanged;
            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Unsubscribe(this);
        }

        private void OnSettingChanged(NahimicSettingsControlLib.ENahimicSetting eSetting)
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

        void INahimicSettingsObserver.SettingChanged(NahimicSettingsControlLib.ENahimicSetting eSetting, Guid? appId, Guid? profileId)
        {
            OnSettingChanged(eSetting);
        }

        void INahimicSettingsObserver.StreamListChanged()
        {
        }

        void INahimicSettingsObserver.ApplicationAdded(Guid appId)
        {
        }
    }
}
