/*
 * Holds an AEC flag seeded from AppSettings.AECState and writes it as 0 or 1 under a fixed
 * property key. The write goes to every active or disabled capture endpoint whose hardware id
 * contains "ven_10ec". It repeats on every SetAECState call and on every device add, removal or
 * state change, so newly attached endpoints receive the current flag.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AudioDeviceManager;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace SonicStudio3
{
	internal class RealtekFx : IAECFx, INotifyPropertyChanged, IMMNotificationClient
	{
		private MMDeviceEnumerator _mmEnumerator;

		private SafePolicyConfig _mSafePolicyConfig = new SafePolicyConfig();

		private bool _aecState;

		public event PropertyChangedEventHandler PropertyChanged;

		public RealtekFx()
		{
			_aecState = AppSettings.AECState;
			_mmEnumerator = new MMDeviceEnumerator();
			_mmEnumerator.RegisterEndpointNotificationCallback(this);
		}

		public bool IsAECEnabled()
		{
			return _aecState;
		}

		public void SetAECState(bool bActivate)
		{
			_aecState = bActivate;
			// The flag is applied before AECState is raised.
			UpdateAECState();
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AECState"));
		}

		public void OnDeviceStateChanged(string deviceId, DeviceState newState)
		{
			UpdateAECState();
		}

		public void OnDeviceAdded(string pwstrDeviceId)
		{
			UpdateAECState();
		}

		public void OnDeviceRemoved(string deviceId)
		{
			UpdateAECState();
		}

		public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
		{
		}

		public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
		{
		}

		private void UpdateAECState()
		{

			PropertyKey propertyKey = new PropertyKey(new Guid("911DFF54-0B79-4e96-B3DE-577F235B619B"), 2);


			uint value = 0u;
			if (_aecState)
			{
				value = 1u;
			}
			foreach (MMDevice device in _mmEnumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active | DeviceState.Disabled))
			{
				// A null hardware id fails the comparison with true, so that endpoint is skipped.
				if (device != null && AudioDevice.GetHardwareId(device)?.ToLower().Contains("ven_10ec") == true)
				{
					AudioDeviceManager.PropVariant propVariant = default(AudioDeviceManager.PropVariant);
					propVariant.Init(value);
					SafePolicyConfig safePolicyConfig = new SafePolicyConfig();
					safePolicyConfig.SetPropertyValue(device.ID, true, ref propertyKey, ref propVariant);
				}
			}
		}
	}
}
