/*
 * Shows one application's row: its device routing profile, its custom profile button and whether
 * audio effects are compatible with the device its sound goes to.
 * AreEffectsCompatibleWithCurrentDevice is recomputed by UpdateEffectsCompatibility whenever
 * something that decides it changes: IsRoutingActivated, the profile's CurrentDeviceRoutingOption,
 * the service's default-device event, or an endpoint property about APO injection. The Loaded
 * handler computes it once and subscribes to those sources, and the Unloaded handler removes them.
 * The _loaded flag keeps the two handlers paired. Choosing a route in the combo box applies it to
 * the profile, and that in turn triggers a recompute.
 */
using NahimicSettingsWPFControls.ProfileControls;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System.Windows.Data;
using System.Globalization;

namespace SonicStudio3
{
    public class ProfileCustomToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not an NSProfile, including null, falls through to Collapsed, so
            // only a custom profile shows the bound element.
            NSProfile profile = value as NSProfile;
            if (profile == null)
            {
                return Visibility.Collapsed;
            }
            if (profile.IsCustom)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Meant for one-way bindings only; pushing a Visibility back into a profile throws.
            throw new Exception("not allowed to convert back");
        }
    }

    public class BooleanAndConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values that are not IConvertible, such as null, are skipped rather than counted as
            // false, and an empty or all-skipped array yields true. Convert.ToBoolean treats
            // nonzero numbers as true and parses "True"/"False" strings. For example, {true, 1,
            // null} gives true and {true, "False"} gives false. A string it cannot parse throws
            // FormatException.
            return values.OfType<IConvertible>().All(System.Convert.ToBoolean);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Logica di interazione per ApplicationItem.xaml
    /// </summary>
    public partial class ApplicationItem : UserControl, IMMNotificationClient, INotifyPropertyChanged
    {
        #region device routing profile

        // Using a DependencyProperty as the backing store for DeviceRoutingProfile.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DeviceRoutingProfileProperty =
            DependencyProperty.RegisterAttached("DeviceRoutingProfile"
                                                , typeof(DeviceRoutingProfile)
                                                , typeof(ApplicationItem)
                                                , new FrameworkPropertyMetadata(null));

        /// <summary>
        /// UpdateEffectsCompatibility and This_Loaded dereference this without a check, so a
        /// binding must set it before the control loads or routing activation changes.
        /// </summary>
        public DeviceRoutingProfile DeviceRoutingProfile
        {
            get { return (DeviceRoutingProfile)GetValue(DeviceRoutingProfileProperty); }
            set { SetValue(DeviceRoutingProfileProperty, value); }
        }

        #endregion

        #region applications filter

        public static readonly DependencyProperty ApplicationsFilterProperty =
            DependencyProperty.Register("ApplicationsFilter", typeof(bool), typeof(ApplicationItem));

        public object ApplicationsFilter
        {
            get { return GetValue(ApplicationsFilterProperty); }
            set { SetValue(ApplicationsFilterProperty, value); }
        }

        #endregion
        
        #region is active audio session property
        public static readonly DependencyProperty IsActiveAudioSessionProperty =
            DependencyProperty.Register("IsActiveAudioSession", typeof(bool), typeof(ApplicationItem));

        public bool IsActiveAudioSession
        {
            get { return (bool)GetValue(IsActiveAudioSessionProperty); }
            set { SetValue(IsActiveAudioSessionProperty, value); }
        }
        #endregion

        #region are effects compatible with current device property
        public static readonly DependencyProperty AreEffectsCompatibleWithCurrentDeviceProperty =
            DependencyProperty.Register("AreEffectsCompatibleWithCurrentDevice", typeof(bool), typeof(ApplicationItem));

        #endregion

        #region is routing activated property

        public static readonly DependencyProperty IsRoutingActivatedProperty =
            DependencyProperty.Register("IsRoutingActivated", typeof(bool), typeof(ApplicationItem),
            new PropertyMetadata(new PropertyChangedCallback(OnIsRoutingActivatedChanged)));

        /// <summary>
        /// Routing activation decides whether the routed device or the default device is consulted,
        /// so any change triggers an immediate recompute.
        /// </summary>
        static void OnIsRoutingActivatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ApplicationItem applicationItem = (ApplicationItem)d;
            applicationItem.UpdateEffectsCompatibility();
        }

        public bool IsRoutingActivated
        {
            get { return (bool)GetValue(IsRoutingActivatedProperty); }
            set { SetValue(IsRoutingActivatedProperty, value); }
        }

        #endregion

        #region isRenderEffectActivated
        public static readonly DependencyProperty IsRenderEffectActivatedProperty =
            DependencyProperty.Register("IsRenderEffectActivated", typeof(bool), typeof(ApplicationItem));

        public bool IsRenderEffectActivated
        {
            get { return (bool)GetValue(IsRenderEffectActivatedProperty); }
            set { SetValue(IsRenderEffectActivatedProperty, value); }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Only UpdateEffectsCompatibility writes this. Keeping it in a dependency property lets
        /// XAML bindings react to each new value.
        /// </summary>
        public bool AreEffectsCompatibleWithCurrentDevice
        {
            get { return (bool)GetValue(AreEffectsCompatibleWithCurrentDeviceProperty); }
            private set { SetValue(AreEffectsCompatibleWithCurrentDeviceProperty, value); }
        }

        public ApplicationItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The routed device is checked only when the option's State is true, routing is activated,
        /// and the option is not a default one. Any other case uses the service's cached flag for
        /// the default device. For example, with routing on and the option pointing at a
        /// non-default headset, the headset's MMDevice is tested. If routing is then switched off,
        /// the default-device flag is used instead. Requires DeviceRoutingProfile and its
        /// CurrentDeviceRoutingOption to be non-null.
        /// </summary>
        private void UpdateEffectsCompatibility()
        {
            bool areEffectsCompatible = false;

            if (this.DeviceRoutingProfile.CurrentDeviceRoutingOption.State == true 
                && this.IsRoutingActivated == true
                && this.IsDeviceRoutingProfileDefault() == false)
            {
                areEffectsCompatible = AudioDevicesService.AreEffectsCompatible(this.DeviceRoutingProfile.CurrentDeviceRoutingOption.MMDevice);
            }
            else
            {
                areEffectsCompatible = SonicStudio.AudioDevicesService.AreEffectsCompatibleWithDefaultDevice;
            }

            this.AreEffectsCompatibleWithCurrentDevice = areEffectsCompatible;
        }

        /// <summary>
        /// An option the user marked as default, or the fallback default, sends sound to the system
        /// default device. For that reason the default-device flag applies to it.
        /// </summary>
        private bool IsDeviceRoutingProfileDefault()
        {
            return this.DeviceRoutingProfile.CurrentDeviceRoutingOption.IsDefaultFromUser
                || this.DeviceRoutingProfile.CurrentDeviceRoutingOption.IsFallbackDefault;
        }

        /// <summary>
        /// Guards the subscriptions in This_Loaded so that a repeated Loaded adds no duplicate
        /// handlers. This_Unloaded resets it.
        /// </summary>
        bool _loaded = false;

        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                // Computed before subscribing, so the initial value is correct even if no change
                // event ever arrives.
                this.UpdateEffectsCompatibility();

                // Removed on Unload, where _loaded is reset, so a reload subscribes it once again.
                this.DeviceRoutingProfile.PropertyChanged += new PropertyChangedEventHandler(DeviceRoutingProfile_PropertyChanged);

                SonicStudio.AudioDevicesService.OnDefaultDeviceChanged += new DefaultDeviceChangedHandler(AudioDevicesService_OnDefaultDeviceChanged);

                // Registers this control for endpoint notifications. Of those callbacks, only
                // OnPropertyValueChanged does anything.
                MMDeviceEnumerator mmDeviceEnumerator = new MMDeviceEnumerator();
                mmDeviceEnumerator.RegisterEndpointNotificationCallback(this);

                _loaded = true;
            }
        }

        void AudioDevicesService_OnDefaultDeviceChanged(String defaultDeviceId, String defaultDeviceHWID, bool isCompatible)
        {
            this.UpdateEffectsCompatibility();
        }

        /// <summary>
        /// Undoes every subscription made in This_Loaded, but only if loading happened, so an
        /// unpaired Unloaded does nothing.
        /// </summary>
        void This_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_loaded)
            {
                MMDeviceEnumerator mmDeviceEnumerator = new MMDeviceEnumerator();
                mmDeviceEnumerator.UnregisterEndpointNotificationCallback(this);

                SonicStudio.AudioDevicesService.OnDefaultDeviceChanged -= new DefaultDeviceChangedHandler(AudioDevicesService_OnDefaultDeviceChanged);

                // The profile binding may already be cleared by unload time, so the handler is
                // removed only when there is a profile to remove it from.
                if (this.DeviceRoutingProfile != null)
                {
                    this.DeviceRoutingProfile.PropertyChanged -= new PropertyChangedEventHandler(DeviceRoutingProfile_PropertyChanged);
                }

                _loaded = false;
            }
        }

        void DeviceRoutingProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a new current option can change which device the compatibility check uses.
            // Other property names are ignored.
            if (e.PropertyName == "CurrentDeviceRoutingOption")
            {
                this.UpdateEffectsCompatibility();
            }
        }
        
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marks the routed selection event handled so it does not bubble further up the visual
            // tree.
            e.Handled = true;

            ComboBox comboBox = sender as ComboBox;
            if (comboBox == null)
            {
                return;
            }
            DeviceRoutingProfile deviceRoutingProfile = comboBox.DataContext as DeviceRoutingProfile;
            
            if (deviceRoutingProfile == null)
            {
                return;
            }
            // Only a single newly selected item is acted on. Clearing a selection (no added items)
            // or multi-item changes do nothing.
            if ((e.AddedItems != null) && (e.AddedItems.Count == 1))
            {
                DeviceRoutingOption deviceRoutingOption = e.AddedItems[0] as DeviceRoutingOption;
                // Selecting the option that is already current does not re-apply the route. This
                // covers the selection being set from the bound profile itself.
                if(deviceRoutingOption != deviceRoutingProfile.CurrentDeviceRoutingOption)
                {
                    deviceRoutingProfile.ApplyRoute(deviceRoutingOption);
                    // The warning is raised only while the application has an active audio
                    // session, as reported by the named volume slider in this control.
                    if (this.AudioSessionVolumeSlider.IsActiveAudioSession)
                    {
                        deviceRoutingProfile.ActiveRoutingWarningTextBlockVisibility();
                    }
                }
            }
        }
        
        private void EditCustomProfileButton_Click(object sender, RoutedEventArgs e)
        {
            // The profile comes from the clicked button's CommandParameter. The new window is
            // stored in the static CurrentCustomProfileWindow, replacing any earlier reference.
            CustomProfileWindow.CurrentCustomProfileWindow = new CustomProfileWindow((sender as Button).CommandParameter as NSProfile, MainPage.Instance);
            CustomProfileWindow.CurrentCustomProfileWindow.Show();
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            // not used
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
            // not used
        }

        public void OnDeviceRemoved(string deviceId)
        {
            // not used
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            // not used
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            // Posts to this control's dispatcher before touching dependency properties, since
            // endpoint callbacks are not tied to the UI thread. Only keys about APO injection lead
            // to a recompute.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
            {
                if (AudioDevicesService.IsAboutApoInjection(key))
                {
                    this.UpdateEffectsCompatibility();
                }
            });
        }
    }
}
