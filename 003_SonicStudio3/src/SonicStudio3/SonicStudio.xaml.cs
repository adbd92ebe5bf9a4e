/*
 * Hosts the Basic and Advanced tabs and keeps the chosen tab, the Nahimic global-profile flag and
 * device routing in step with the saved mode. The saved mode picks the tab at construction and
 * again on Loaded. A tab change writes the mode back and switches between one global profile and
 * per-device profiles. The two services are static, are shared with other controls, and are
 * disposed when the dispatcher shuts down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using AudioDeviceManager;
using DevicePresetsController;
using Interop.ProfileSwitcherLib;
using Lang;
using AsusWebStorage;
using NahimicSettingsWPFControls;
using System.Windows.Media.Animation;
using static SonicStudio3.CorrectionImageWindow;
using NAudio.CoreAudioApi;
using AppControl;
using SonicStudio3.Properties;

namespace SonicStudio3 {
	public partial class SonicStudio : UserControl {
		public SonicStudio( ) {
			InitializeComponent( );
			UpdateMode();
			this.Loaded += SonicStudio_Loaded;
			this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
		}
		
		public static AudioDevicesService AudioDevicesService = new AudioDevicesService(DataFlow.Render);
		public static DeviceRoutingProfileService DeviceRoutingProfileService = new DeviceRoutingProfileService(true);
		
		//Current NSControl reference
		private NSControl _nsControl = NahimicSettingsControl.s_NahimicSettings;

		private void Dispatcher_ShutdownStarted(object sender, EventArgs e) {
			// dispose services
			AudioDevicesService.Dispose( );
			DeviceRoutingProfileService.Dispose( );
		}
		
		private void SonicStudio_Loaded( object sender, RoutedEventArgs e ) {
			UpdateMode();
		}
		
		private void UpdateMode() {
			// Any mode other than Basic or Advanced leaves the current tab selection as it is.
			switch( AppSettings.SonicStudioMode ) {
				case AppSettings.AppMode.Basic: {
					TabMode.SelectedValue = BasicTab;
					break;
				}
				case AppSettings.AppMode.Advanced: {
						TabMode.SelectedValue = AdvancedTab;
					break;
				}
			}
		}

		private void TabMode_SelectionChanged( object sender, SelectionChangedEventArgs e ) {
			if( BasicTab.IsSelected ) {
				_nsControl.SetUseGlobalProfile( true );
				DeviceRoutingDataSystem.GlobalState = false;
				AppSettings.SonicStudioMode = AppSettings.AppMode.Basic;
			} else if( AdvancedTab.IsSelected ) {
				_nsControl.SetUseGlobalProfile( false );
				// Routing is switched back on only when the user left it enabled in settings;
				// otherwise GlobalState keeps its current value.
				if( AppSettings.DeviceRoutingState ) {
					DeviceRoutingDataSystem.GlobalState = true;
				}
				AppSettings.SonicStudioMode = AppSettings.AppMode.Advanced;
			}
			e.Handled = true;
		}
	}
}
