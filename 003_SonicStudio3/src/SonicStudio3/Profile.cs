/*
 * Plain data holders for audio profiles, device profiles, single settings, device routing settings
 * and applications, each having public fields and an empty constructor with no logic of its own.
 */
using System;
using System.Collections.Generic;

namespace SonicStudio3
{
	public class AudioProfile
	{
		public Guid Id;

		public string Name;

		public List<AudioSetting> AudioSettings;

		public AudioProfile()
		{
		}
	}
	public class DeviceProfile
	{
		public Guid Id;

		public List<AudioSetting> AudioSettings;

		public DeviceProfile()
		{
		}
	}
	public class AudioSetting
	{
		public int Id;

		public string Name;

		/// <summary>
		/// Typed as object, so the runtime type varies with the setting.
		/// </summary>
		public object Value;

		public AudioSetting()
		{
		}
	}
	public class DeviceRoutingSetting
	{
		public string MMDeviceId;

		public string Name;

		public string FullPath;

		public string PackagePath;

		public string Hwid;

		public int Type;

		public int GeoLocation;

		public bool State;

		public DeviceRoutingSetting()
		{
		}
	}
	public class NSApplication
	{
		public Guid AppId;

		public string Name;

		public Guid ProfileId;

		public NSApplication()
		{
		}
	}
}
