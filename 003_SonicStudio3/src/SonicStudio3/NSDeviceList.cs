/*
 * Keeps one process-wide list of the Nahimic driver's devices, wrapping each INSDevice from the
 * control-expert object in an NSDevice. The first read of Instance builds the object under a lock
 * and fills the list. Later reads reuse it, and GetDeviceList can be called again to clear and
 * refill the shared static list.
 */
using NahimicSettingsControlLib;
using NahimicSettingsControlExpertLib;
using NahimicSettingsWPFControls;
using System;
using System.Collections.Generic;
using System.Linq;
using Common;

namespace SonicStudio3 {
	public sealed class NSDeviceList {
		// Singleton
		private static NSDeviceList instance = null;
		private static readonly object padlock = new object();
		// List
		private static List<NSDevice> AllNSDeviceProfiles = new List<NSDevice>();
		// Control Expert
		private static NSControlExpert ControlExpert = NahimicSettingsControlExpert.s_NahimicSettings;

		private NSDeviceList() {
			GetDeviceList();
		}

		/// <summary>
		/// The list is rebuilt from scratch each time, so a device count of zero leaves it empty
		/// rather than holding the previous entries.
		/// </summary>
		public void GetDeviceList() {
			AllNSDeviceProfiles.Clear();
			
			int deviceCount = 0;
			ControlExpert.GetDeviceCount( out deviceCount );
			if( deviceCount == 0 ) {
				return;
			}
			for( int index = 0; index < deviceCount; ++index ) {
				INSDevice iNSDevice = null;
				ControlExpert.GetDevice( index, ref iNSDevice );
				NSDevice nsInstance = new NSDevice( iNSDevice );
				AllNSDeviceProfiles.Add( nsInstance );
			}
		}

		public NSDevice this[int i] {
			get { return  AllNSDeviceProfiles[i]; }
		}

		public int Count {
			get { return AllNSDeviceProfiles.Count(); }
		}

		// This is the Singleton Object instance
		public static NSDeviceList Instance {
			get {
				lock( padlock ) {
					if( instance == null ) {
						instance = new NSDeviceList();
					}
					return instance;
				}
			}
		}

	}
}
