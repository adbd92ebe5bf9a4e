/*
 * User control bound to the system's current default audio device, which it rereads from the
 * shared AudioDevicesService whenever the service raises OnDefaultDeviceChanged.
 * IsCorrectionAvailable and IsApoInjectionAvailableOnDevice are computed from AudioDevice, so each
 * change of AudioDevice raises PropertyChanged for both. The service subscription is added in the
 * constructor and again on Loaded and removed on Unloaded, and Loaded first removes it so that a
 * load right after construction leaves one handler. Its buttons open the custom EQ and correction
 * windows for the selected preset, and InjectButton feedback can open the injection warning
 * dialog.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using AudioDeviceManager;

namespace SonicStudio3
{
    public partial class DefaultDeviceComponent : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The callback runs when the value is set through SetValue or a binding, which skips the
        /// CLR setter, so the derived properties are still announced.
        /// </summary>
        public static DependencyProperty AudioDeviceProperty =
            DependencyProperty.Register("AudioDevice", typeof(AudioDevice), typeof(DefaultDeviceComponent), new PropertyMetadata(AudioDeviceChanged));
        private String _selectedNSDeviceName;

        public DefaultDeviceComponent()
        {
            InitializeComponent();

            // Unloaded takes the handler off, so the service doesn't keep removed components alive.
            SonicStudio.AudioDevicesService.OnDefaultDeviceChanged += AudioDevicesService_OnDefaultDeviceChanged;

            AudioDevice = SonicStudio.AudioDevicesService.DefaultDevice;
        }

        /// <summary>
        /// The arguments are ignored; the device is always reread from the service.
        /// </summary>
        private void AudioDevicesService_OnDefaultDeviceChanged(string defaultDeviceId, string defaultDeviceHWID, bool isCompatible)
        {
            AudioDevice = SonicStudio.AudioDevicesService.DefaultDevice;
        }

        public string SelectedNSDeviceName
        {
            get { return _selectedNSDeviceName; }
            set
            {
                // Equal values raise nothing, so bindings aren't refreshed for a no-op set.
                if (value != _selectedNSDeviceName)
                {
                    _selectedNSDeviceName = value;
                    NotifyPropertyChanged("SelectedNSDeviceName");
                }
            }
        }

        private static void AudioDeviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is DefaultDeviceComponent)
            {
                (d as DefaultDeviceComponent).NotifyPropertyChanged("IsApoInjectionAvailableOnDevice");
                (d as DefaultDeviceComponent).NotifyPropertyChanged("IsCorrectionAvailable");
            }
        }

        public AudioDevice AudioDevice
        {
            get { return (AudioDevice)GetValue(AudioDeviceProperty); }
            set
            {
                SetValue(AudioDeviceProperty, value);
                // Raised even when the value is unchanged, while the DependencyProperty callback
                // fires only on an actual change, so a real change notifies twice.
                NotifyPropertyChanged("IsApoInjectionAvailableOnDevice");
                NotifyPropertyChanged("IsCorrectionAvailable");
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the element's layout space; Visible only when a
        /// device exists and its effects are compatible.
        /// </summary>
        public Visibility IsCorrectionAvailable
        {
            get
            {
                if (AudioDevice != null)
                {
                    if (AudioDevicesService.AreEffectsCompatible(AudioDevice.GetMMDevice()) == false)
                        return Visibility.Hidden;
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        public bool IsApoInjectionAvailableOnDevice
        {
            get
            {
                // The null check short-circuits, so with no device this is false without calling
                // IsAvailable.
                return AudioDevice != null && ApoInjectionCompatibility.IsAvailable(AudioDevice.Hwid, AudioDevice.Name);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void CustomEqButton_Click(object sender, RoutedEventArgs e)
        {
            if (AudioDevice == null)
                return;

            // Without a device the window can't be built, hence the early return above.
            var eqWindow = new CustomEQWindow(AudioDevice, DeviceProfilesComboBox.SelectedDevicePresetId, MainPage.GetSingleton());
            eqWindow.Show();
        }

        private void ShowCorrectionButton_Click(object sender, RoutedEventArgs e)
        {
            // The as-cast yields null when nothing is selected, and the click then does nothing.
            var profile = DeviceProfilesComboBox.SelectedItem as DevicePresetsController.DevicePreset;

            if (profile == null)
                return;

            var correctionWindow = new CorrectionImageWindow(profile.ID, MainPage.Instance);
            correctionWindow.Show();
        }

        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler comes back on a reload, and the default device may have changed meanwhile.
            SonicStudio.AudioDevicesService.OnDefaultDeviceChanged -= AudioDevicesService_OnDefaultDeviceChanged;
            SonicStudio.AudioDevicesService.OnDefaultDeviceChanged += AudioDevicesService_OnDefaultDeviceChanged;
            // Reference comparison; assigning only on difference avoids needless change
            // notifications.
            if (AudioDevice != SonicStudio.AudioDevicesService.DefaultDevice)
                AudioDevice = SonicStudio.AudioDevicesService.DefaultDevice;

            // Paired with the removal in Unloaded so that an unload and reload cycle doesn't stack
            // handlers.
            InjectButton.PropertyChanged += InjectButton_PropertyChanged;
        }

        private void This_Unloaded(object sender, RoutedEventArgs e)
        {
            InjectButton.PropertyChanged -= InjectButton_PropertyChanged;
            SonicStudio.AudioDevicesService.OnDefaultDeviceChanged -= AudioDevicesService_OnDefaultDeviceChanged;
        }

        private void InjectButton_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The dialog opens only when IsFeedbackVisible becomes Visible and the setting, read
            // from the file at that moment, still allows it.
            if(e.PropertyName == "IsFeedbackVisible" && InjectButton.IsFeedbackVisible == Visibility.Visible && AppSettings.ShowApoInjectionWarningWindow)
            {
                var apoInjectionWindow = new ApoInjectionWarningWindow(MainPage.Instance);
                apoInjectionWindow.Show();
            }
        }
    }
}
