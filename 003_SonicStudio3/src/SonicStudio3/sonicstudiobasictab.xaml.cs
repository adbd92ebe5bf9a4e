/*
 * Backs the Basic tab with a compatibility flag for bindings and with the audio-device service
 * shared through SonicStudio. Init and Uninit toggle a flag, so the dispatcher-shutdown
 * subscription is made once even though Init runs from both the constructor and Loaded.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.ComponentModel;
using NahimicSettingsWPFControls;
using System.Windows.Controls;
using Lang;
using NahimicSettingsControlLib;
using DevicePresetsController;
using AsusWebStorage;
using NAudio.CoreAudioApi;
using Common;
using System.Management;
using System.Timers;
using System.Windows.Controls.Primitives;


namespace SonicStudio3 {
	public partial class SonicStudioBasicTab : UserControl, INotifyPropertyChanged {
		bool isInitialized = false;
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged (string propertyName) {
			if (PropertyChanged != null)
				PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
		}

		public SonicStudioBasicTab () {
			InitializeComponent ();
			Init ();
		}

		private bool _areEffectsCompatibleWithCurrentDevice = false;
		public bool AreEffectsCompatibleWithCurrentDevice {
			get {
				return _areEffectsCompatibleWithCurrentDevice;
			}
			// The private setter raises PropertyChanged on each assignment, even when the value is
			// unchanged.
			private set {
				_areEffectsCompatibleWithCurrentDevice = value;
				NotifyPropertyChanged("AreEffectsCompatibleWithCurrentDevice");
			}
		}

		public AudioDevicesService AudioDevicesService {
			get {
				// Returns the static instance owned by SonicStudio, so that control disposes it on
				// shutdown, not this one.
				return SonicStudio.AudioDevicesService;
			}
		}

		private void Init () {
			if (!isInitialized) {
				isInitialized = true;
				this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
			}
		}

		private void Dispatcher_ShutdownStarted (object sender, EventArgs e) {
			Uninit ();
		}

		private void Uninit () {
			// Only the flag is cleared; the ShutdownStarted handler stays attached, and a later
			// Init would attach it again.
			if (isInitialized) {
				isInitialized = false;
			}
		}

		private void UserControl_Loaded (object sender, RoutedEventArgs e) {
			Init ();
		}
	}
}
