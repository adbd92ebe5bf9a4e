/*
 * Toggles APO injection on the bound AudioDevice through a COM object and mirrors the installed
 * state in IsInjected. The state is reread whenever AudioDevice changes, when the control is
 * loaded again, and when the endpoint reports a property change about APO injection; clicks flip
 * it directly. The control is its own DataContext, so its XAML binds to IsInjected and to
 * IsFeedbackVisible, which stays visible for seven seconds after an install. Endpoint
 * notifications are registered in the constructor, dropped on Unloaded and registered again on the
 * next Loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using APOInjectionCOMDllLib;
using System.ComponentModel;
using System.Windows.Threading;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.CoreAudioApi;

namespace SonicStudio3
{
    /// <summary>
    /// Interaction logic for InjectionButton.xaml
    /// </summary>
    /// 
    public partial class InjectionButton : UserControl, INotifyPropertyChanged, IMMNotificationClient
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private APOInjectionCOM _apoInjectionCOM = new APOInjectionCOMClass();
        private LanguageManager.Manager _languageManager = new LanguageManager.Manager();
        private MMDeviceEnumerator _mmEnumerator;

        DispatcherTimer _dispatcherTimer;



        /// <summary>
        /// Runs on every change of the AudioDevice dependency property, so a newly bound device has
        /// its install state read at once.
        /// </summary>
        private static void AudioDeviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is InjectionButton)
            {
                (d as InjectionButton).UpdateAudio();
            }
        }

        private Visibility _isFeedbackVisible = Visibility.Hidden;
        public Visibility IsFeedbackVisible
        {
            get
            {
                return _isFeedbackVisible;
            }
            set
            {
                _isFeedbackVisible = value;
                OnPropertyChanged("IsFeedbackVisible");
            }
        }

        private bool _isInjected = false;
        public bool IsInjected
        {
            get
            {
                return _isInjected;
            }

            set
            {
                _isInjected = value;
                OnPropertyChanged("IsInjected");
            }
        }

        public AudioDeviceManager.AudioDevice AudioDevice
        {
            get { return (AudioDeviceManager.AudioDevice)GetValue(AudioDeviceProperty); }
            set { SetValue(AudioDeviceProperty, value); }
        }

        public static DependencyProperty AudioDeviceProperty = DependencyProperty.Register("AudioDevice", typeof(AudioDeviceManager.AudioDevice),
            typeof(InjectionButton), new PropertyMetadata(new PropertyChangedCallback(AudioDeviceChanged)));

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public InjectionButton()
        {
            _mmEnumerator = new MMDeviceEnumerator();
            _mmEnumerator.RegisterEndpointNotificationCallback(this);

            InitializeComponent();

            // Bindings in the XAML resolve against this control's own properties.
            this.DataContext = this;

            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // There are seven seconds between Start and the first Tick. The Tick handler stops the
            // timer, so it fires once per Start.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 7);
        }

        /// <summary>
        /// Unloaded releases the enumerator, so a reload registers again and reads the state
        /// that changed meanwhile.
        /// </summary>
        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            // Skipped on the first load, because the constructor has already registered; the
            // AudioDevice callback reads the state in that case.
            if (_mmEnumerator == null)
            {
                _mmEnumerator = new MMDeviceEnumerator();
                _mmEnumerator.RegisterEndpointNotificationCallback(this);
                UpdateAudio();
            }
        }

        private void This_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_mmEnumerator != null)
            {
                _mmEnumerator.UnregisterEndpointNotificationCallback(this);
                _mmEnumerator.Dispose();
                _mmEnumerator = null;
            }
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            IsFeedbackVisible = Visibility.Hidden;
        }

        public void UpdateAudio()
        {
            if (AudioDevice == null)
            {
                IsInjected = false;
                return;
            }

            bool bIsInstalled;
            _apoInjectionCOM.IsInstalled(AudioDevice.ID, out bIsInstalled);

            // Only a real difference is assigned, because the setter raises PropertyChanged on
            // every write.
            if (bIsInstalled != IsInjected)
            {
                IsInjected = bIsInstalled;
            }
        }

        private void InjectAPO_Click(object sender, RoutedEventArgs e)
        {
            if (AudioDevice != null)
            {
                System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InstalledUICulture;

                // The suffix is a space plus the localized InjectAPODeviceNameEnabled text for the
                // installed UI culture, with en-us used when that culture has none.
                string enabledSuffix = " " + (_languageManager.FindResource(culture.Name, "InjectAPODeviceNameEnabled")?.ToString() ?? _languageManager.FindResource("en-us", "InjectAPODeviceNameEnabled").ToString());
                if (IsInjected)
                {
                    _apoInjectionCOM.Restore(AudioDevice.ID);
                    // For example, a device named Speakers gains the suffix after Install and
                    // returns to Speakers here; Replace removes every occurrence of the suffix.
                    AudioDevice.Name = AudioDevice.Name.Replace(enabledSuffix, "");
                }
                else
                {
                    _apoInjectionCOM.Install(AudioDevice.ID);
                    AudioDevice.Name += enabledSuffix;

                    IsFeedbackVisible = Visibility.Visible;
                    _dispatcherTimer.Start();
                }
                // The flag is flipped without asking the COM object again; a later property
                // notification for this device rereads it through UpdateAudio.
                IsInjected = !IsInjected;
            }
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
        }

        public void OnDeviceRemoved(string deviceId)
        {
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            // Notifications arrive off the UI thread, and AudioDevice is a dependency property
            // readable only on the dispatcher's thread, so the checks are queued there.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (System.Action)(() =>
            {
                if (AudioDevice == null)
                {
                    return;
                }

                if(pwstrDeviceId != AudioDevice.ID)
                {
                    return;
                }

                if (AudioDevicesService.IsAboutApoInjection(key))
                {
                    UpdateAudio();
                }
            }));
        }
    }

}
