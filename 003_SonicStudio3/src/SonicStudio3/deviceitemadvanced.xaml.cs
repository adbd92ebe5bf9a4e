/*
 * Shows one audio endpoint in the Advanced tab: the Nahimic device profile that holds its
 * settings, the APO injection button, and the custom EQ and correction windows. The AudioDevice
 * dependency property drives the visibility properties the XAML binds to, and each change
 * re-raises their PropertyChanged notifications. On Loaded the control falls back to the default
 * playback endpoint, fills its profile set from the NSDeviceList singleton and looks up the
 * profile name. It also listens to Core Audio endpoint notifications so it can refresh when the
 * device's APO-installed property changes.
 */
using AsusWebStorage;
using AudioDeviceManager;
using Common;
using DevicePresetsController;
using Lang;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NahimicSettingsControlLib;
using NahimicSettingsWPFControls;
using SonicStudio3.Tools.NahimicSettings;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SonicStudio3 {
	//The user control representing a device profile, containing APO injection button and active device button
	public partial class DeviceItemAdvanced : UserControl, INotifyPropertyChanged, IMMNotificationClient {
		MMDeviceEnumerator _mmDeviceEnumerator;
		public string SelectedNSDeviceName {
			get => _selectedNSDeviceName;
			set {
				if (value != _selectedNSDeviceName) {
					_selectedNSDeviceName = value;
					PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( SelectedNSDeviceName )));
				}
			}
		}
		string _selectedNSDeviceName;

		public Visibility IsComboboxDisplayed {
			get {
				EAudioDeviceType deviceType = AudioDevice.NahimicType;
				if( deviceType == EAudioDeviceType.Headphones || deviceType == EAudioDeviceType.Speakers || deviceType == EAudioDeviceType.Headset ||
					deviceType == EAudioDeviceType.InternalSpeakers || AudioDevicesService.isAPOInjected(AudioDevice))
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Runs on every change of the dependency property, including changes from bindings that
		/// call SetValue directly and skip the CLR setter, so this is also where
		/// IsComboboxDisplayed gets refreshed.
		/// </summary>
		private static void AudioDeviceChanged (DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if( d != null && d is DeviceItemAdvanced ) {
				(d as DeviceItemAdvanced).NotifyPropertyChanged("IsApoInjectionAvailableOnDevice");
				(d as DeviceItemAdvanced).NotifyPropertyChanged("IsCorrectionAvailable");
				(d as DeviceItemAdvanced).NotifyPropertyChanged("IsComboboxDisplayed");
			}
		}

		//The AudioDevice dependency property
		public AudioDevice AudioDevice {
			get { return (AudioDevice) GetValue (AudioDeviceProperty) ; }
			set {
				SetValue (AudioDeviceProperty, value);
				NotifyPropertyChanged("IsApoInjectionAvailableOnDevice");
				NotifyPropertyChanged("IsCorrectionAvailable");
			}
		}
		public static DependencyProperty AudioDeviceProperty = DependencyProperty.Register("AudioDevice", typeof( AudioDevice ), typeof( DeviceItemAdvanced ), new PropertyMetadata( new PropertyChangedCallback( AudioDeviceChanged ) ));

		public Visibility IsCorrectionAvailable {
			get {
				// Hidden rather than Collapsed, so the correction button keeps its layout space
				// when effects are not compatible or no device is set.
				if( AudioDevice != null ) {
					if( !AudioDevicesService.AreEffectsCompatible( AudioDevice.GetMMDevice( ) ) ) {
						return Visibility.Hidden;
					} else {
						return Visibility.Visible;
					}
				} else {
					return Visibility.Hidden;
				}
			}
		}

		//Return true if APO injection is available on selected device
		public bool IsApoInjectionAvailableOnDevice => AudioDevice != null && ApoInjectionCompatibility.IsAvailable( AudioDevice.Hwid, AudioDevice.Name );

		//Contains device presets (Nahimic's 'NSDevice' objects)
		CObservableSortedSet<NSDevice> _deviceProfiles = new CObservableSortedSet<NSDevice>();

		//_deviceProfiles' accessor
		public CObservableSortedSet<NSDevice> DeviceProfiles => _deviceProfiles;


		//PropertyChanged handler
		public event PropertyChangedEventHandler PropertyChanged;

		public DeviceItemAdvanced( ) {
			//Init
			InitializeComponent( );

			// Registering this control as the callback target means OnPropertyValueChanged below
			// is called for every endpoint's property changes, not only this one's.
			_mmDeviceEnumerator = new MMDeviceEnumerator();
			_mmDeviceEnumerator.RegisterEndpointNotificationCallback(this);
		}

		//Raises PropertyChanged
		void NotifyPropertyChanged( string propertyName ) {
			if( this.PropertyChanged != null ) {
				PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
			}
		}

		private void CustomEqButton_Click( object sender, RoutedEventArgs e ) {
			if( AudioDevice == null ) {
				return;
			}
			//Create window and show
			CustomEQWindow window = new CustomEQWindow( AudioDevice, DeviceProfilesComboBox.SelectedDevicePresetId, MainPage.GetSingleton() );
			window.Show( );
		}

		private void ShowCorrectionButton_Click (object sender, RoutedEventArgs e) {
			// The selection must be a DevicePreset; anything else, including no selection, does
			// nothing.
			if( DeviceProfilesComboBox.SelectedItem as DevicePreset == null ) {
				return;
			}
			//Create window and show
			CorrectionImageWindow window = new CorrectionImageWindow( ( DeviceProfilesComboBox.SelectedItem as DevicePreset ).ID, MainPage.Instance );
			window.Show( );
		}

		private void This_Loaded (object sender, RoutedEventArgs e) {
			if( AudioDevice == null ) {
				// With no bound device, the default multimedia playback endpoint is used; if there
				// is none, AudioDevice stays null and the name lookup below is skipped.
				MMDevice device = new MMDeviceEnumerator( ).GetDefaultAudioEndpoint( DataFlow.Render, Role.Multimedia );
				if( device != null ) {
					AudioDevice = new AudioDevice( device, false );
				}
			}
			// The driver's devices, and the one that holds this endpoint's settings.
			if( _deviceProfiles.Count == 0 ) {
				for( int index = 0; index < NSDeviceList.Instance.Count; ++index ) {
					_deviceProfiles.Add( NSDeviceList.Instance[index] );
				}
			}
			if( AudioDevice != null ) {
				try {
					string name;
					NSDeviceSelector.SelectNSDevice( NahimicSettingsControlExpert.s_NahimicSettings, AudioDevice.NahimicType, AudioDevice.Hwid ).GetName( out name );
					SelectedNSDeviceName = name;
				} catch( System.Runtime.InteropServices.COMException ) {
					SelectedNSDeviceName = null;
				}
			}
			// Subscribed on every load and removed on unload, so a control that is loaded again
			// has exactly one handler.
			InjectButton.PropertyChanged += InjectButton_PropertyChanged;
		}

		private void This_Unloaded (object sender, RoutedEventArgs e) {
			InjectButton.PropertyChanged -= InjectButton_PropertyChanged;
		}

		private void InjectButton_PropertyChanged (object sender, PropertyChangedEventArgs e) {
			//Show the warning window when the injection feedback is hidden, if enabled in settings
			if( e.PropertyName == nameof( InjectButton.IsFeedbackVisible ) && InjectButton.IsFeedbackVisible != Visibility.Visible &&
				AppSettings.ShowApoInjectionWarningWindow ) {
				ApoInjectionWarningWindow apoInjectionWarningWindow = new ApoInjectionWarningWindow( MainPage.Instance );
				apoInjectionWarningWindow.Show( );
			}
		}

		/// <summary>
		/// Only property-value changes matter here; the other endpoint notifications are ignored.
		/// </summary>
		public void OnDeviceStateChanged(String deviceId, DeviceState newState) { }
		public void OnDeviceAdded(String pwstrDeviceId) { }
		public void OnDeviceRemoved(String deviceId) { }
		public void OnDefaultDeviceChanged(DataFlow flow, Role role, String defaultDeviceId) { }
		public void OnPropertyValueChanged(String pwstrDeviceId, PropertyKey key) { 
			// Endpoint notifications can arrive off the UI thread, so the check is queued on the
			// dispatcher at Background priority, where AudioDevice and the bound properties can be
			// read and raised.
			this.Dispatcher.BeginInvoke( DispatcherPriority.Background, new Action( ( ) => {
				if( AudioDevice == null || pwstrDeviceId != AudioDevice.ID) {
					return;
				}

				if (key.Equals(CustomPropertyKeys.PKEY_IsAPOInstalled)) {
					NotifyPropertyChanged("IsCorrectionAvailable");
					NotifyPropertyChanged("IsComboboxDisplayed");
				}
			}));
		}

	}
}
