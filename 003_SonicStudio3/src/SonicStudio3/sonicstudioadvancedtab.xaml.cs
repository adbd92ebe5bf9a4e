/*
 * Lets the user turn device routing on or off in the Advanced tab. The checkbox starts from the
 * saved setting on Loaded. Each check or uncheck both saves the choice and applies it at once
 * through DeviceRoutingDataSystem.GlobalState.
 */
using AsusWebStorage;
using Common;
using DevicePresetsController;
using Lang;
using NAudio.CoreAudioApi;
using NahimicSettingsControlLib;
using NahimicSettingsWPFControls;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace SonicStudio3 {
	//User control representing the Advanced tab of Sonic Studio
	public partial class SonicStudioAdvancedTab : UserControl {
		// Constructor
		public SonicStudioAdvancedTab( ) {
			InitializeComponent( );
			
			this.Loaded += SonicStudioAdvancedTab_Loaded;
		}

		private void SonicStudioAdvancedTab_Loaded (object sender, RoutedEventArgs e) {
				EnableDeviceRouting.IsChecked = AppSettings.DeviceRoutingState;
		}
		
		private void EnableDeviceRouting_Checked (object sender, RoutedEventArgs e) {
			// The saved value is what SonicStudio reads when switching back to the Advanced tab.
			AppSettings.DeviceRoutingState = true;
			DeviceRoutingDataSystem.GlobalState = true;
		}

		private void EnableDeviceRouting_Unchecked (object sender, RoutedEventArgs e) {
			AppSettings.DeviceRoutingState = false;
			DeviceRoutingDataSystem.GlobalState = false;
		}
	}
}
