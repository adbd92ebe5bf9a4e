/*
 * Edits the equalizer settings of one audio device and writes the changed ones into a stored
 * device preset. The constructor resolves the settings device and records the preset id and
 * endpoint id. Slider changes and reset clicks add settings to a pending set and restart a 200 ms
 * one-shot timer. When the timer fires, the save runs on the UI thread: it finds the preset whose
 * ID matches, saves each pending setting from the device and empties the set. The window closes
 * itself when another device becomes default or the device's NahimicType changes.
 */
using NahimicSettingsWPFControls;
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using DevicePresetsController;
using System.Linq;
using System.Collections.Generic;
using NahimicSettingsControlLib;
using NahimicSettingsControlExpertLib;
using SonicStudio3.Tools.NahimicSettings;
using ENahimicSetting = NahimicSettingsControlLib.ENahimicSetting;

namespace SonicStudio3
{
    /// <summary>
    /// Interaction logic for CustomEQWindow.xaml
    /// </summary>
    public partial class CustomEQWindow : AutoCloseDialog
    {
        /// <summary>
        /// Endpoint id compared against the id sent with each default-device notification.
        /// </summary>
        private string _mmDeviceId;
        private INSDevice _nsDevice;
        private Guid _devicePresetId;

        /// <summary>
        /// One-shot debounce timer; it fires only after Change arms it.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// A set, so a setting touched many times before a flush is saved once.
        /// </summary>
        private HashSet<ENahimicSetting> _changedSettings;

        public Guid NSDeviceId
        {
            get;
            set;
        }

        public CustomEQWindow(AudioDeviceManager.AudioDevice audioDevice, Guid devicePresetId, UIElement owner) : base(owner)
        {
            // The settings device is chosen from the device's type and hardware id, and its id is
            // exposed through NSDeviceId.
            this._nsDevice = NSDeviceSelector.SelectNSDevice(SettingsUserControl.s_NahimicSettings, audioDevice.NahimicType, audioDevice.Hwid);
            Guid nsDeviceId;
            this._nsDevice.GetId(out nsDeviceId);
            NSDeviceId = nsDeviceId;
            this._devicePresetId = devicePresetId;
            this._mmDeviceId = audioDevice.ID;
            this.InitializeComponent();
            // Swaps the DEVICENAME placeholder in the XAML text for the device's name.
            this.DescriptionTextBlock.Text = this.DescriptionTextBlock.Text.Replace("DEVICENAME", audioDevice.Name);

            // These handlers are detached when the window closes, so the service and the device
            // keep no reference to a closed window.
            SonicStudio.AudioDevicesService.OnDefaultDeviceChanged += AudioDevicesService_OnDefaultDeviceChanged;
            audioDevice.PropertyChanged += AudioDevice_PropertyChanged;
            Closed += (sender, e) =>
            {
                SonicStudio.AudioDevicesService.OnDefaultDeviceChanged -= AudioDevicesService_OnDefaultDeviceChanged;
                audioDevice.PropertyChanged -= AudioDevice_PropertyChanged;
            };

            _changedSettings = new HashSet<ENahimicSetting>();
            // The single-argument Timer starts with an infinite due time, so nothing fires until a
            // change calls Change.
            _timer = new Timer(SaveChangedSettings_TimerCallback);
        }

        private void AudioDevice_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NahimicType")
            {
                this.Close();              
            }
        }

        private void AudioDevicesService_OnDefaultDeviceChanged(string defaultDeviceId, string defaultDeviceHWID, bool isCompatible)
        {
            // Any notification naming a different endpoint closes the window, since the preset
            // being edited belongs to this device.
            if (this._mmDeviceId != defaultDeviceId)
            {
                this.Close();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void EQ_ValueChanged(object sender, EventArgs e)
        {
            NahimicSettingsSlider slider = sender as NahimicSettingsSlider;
            if (slider == null)
            {
                return;
            }

            ENahimicSetting nSetting = slider.NSetting;
            this._changedSettings.Add(nSetting);

            // Each change restarts the countdown: three moves 100 ms apart give one save, 200 ms
            // after the last.
            _timer.Change(200, Timeout.Infinite);
        }

        private void SaveChangedSettings_TimerCallback(object state)
        {
            // The callback runs on a pool thread; BeginInvoke moves the work to the UI thread,
            // where the set is also filled, so adding and clearing never overlap.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                NSDevicePresetMediator mediator = new NSDevicePresetMediator();
                // Every preset file is read until one matches the id; First throws if none
                // matches.
                IDevicePresetSource presetSource = new DevicePresetFilesEnumerator(App.DevicePresetsFolderPath)
                    .GetDevicePresetSources()
                    .First(src => src.Read().ID == this._devicePresetId);
                foreach(ENahimicSetting nSetting in this._changedSettings)
                {
                    mediator.SaveToDevicePresetSetting(presetSource, this._nsDevice, nSetting);
                }
                // Cleared after saving, so the next flush writes only settings changed since.
                this._changedSettings.Clear();
            }));
        }

        private void NahimicSettingsReset_MouseUp(object sender, MouseButtonEventArgs e)
        {
            NahimicSettingsReset reset = sender as NahimicSettingsReset;
            if (reset == null)
            {
                return;
            }

            // A reset can touch several settings at once, so all of them are queued and saved by
            // the same debounced flush.
            foreach (NahimicSettingEntry entry in reset.NSettingList)
            {
                _changedSettings.Add(entry.NSetting);
            }

            _timer.Change(200, Timeout.Infinite);
        }
    }
}
