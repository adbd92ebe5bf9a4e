/*
 * A ComboBox of device presets for one audio device. The list is built for the form factor derived
 * from the device and its type, and the stored choice for that form factor is shown as the
 * selected item. A choice made in the box is written back to the selection store and applied to
 * the device's NS device. Changes to AudioDevice or AudioDeviceType rebuild the list and the
 * selection. Two one-shot timers debounce work, 200 ms for choices in the box and 400 ms for
 * changes in the store, and both post their work to the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using AudioDeviceManager;
using DevicePresetsController;
using SonicStudio3.Tools.NahimicSettings;

namespace SonicStudio3
{
    public class DevicePresetsCombobox : ComboBox, INotifyPropertyChanged
    {
        #region static fields and properties

        /// <summary>
        /// Registers both dependency properties once per type; their change callbacks drive every
        /// later rebuild of list, selection and NS device.
        /// </summary>
        static DevicePresetsCombobox()
        {
            AudioDeviceTypeProperty = DependencyProperty.Register(
                "AudioDeviceType",
                typeof(AudioDeviceManager.EAudioDeviceType),
                typeof(DevicePresetsCombobox),
                new PropertyMetadata(OnAudioDeviceTypeChanged));

            AudioDeviceProperty = DependencyProperty.Register(
                "AudioDevice",
                typeof(AudioDeviceManager.AudioDevice),
                typeof(DevicePresetsCombobox),
                new PropertyMetadata(OnAudioDeviceChanged));
        }

        public AudioDeviceManager.EAudioDeviceType AudioDeviceType
        {
            get
            {
                return (AudioDeviceManager.EAudioDeviceType)GetValue(AudioDeviceTypeProperty);
            }
            set
            {
                SetValue(AudioDeviceTypeProperty, value);
            }

        }

        public static readonly DependencyProperty AudioDeviceTypeProperty;

        /// <summary>
        /// A type change re-reads the selection through the existing source. With no source yet the
        /// read fails, the id stays Guid.Empty, and the preset with that id is selected if it is
        /// listed.
        /// </summary>
        private static void OnAudioDeviceTypeChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as DevicePresetsCombobox;
            if (sender != null)
            {
                sender.UpdateDevicePresets();
                sender.UpdateSelectedItem();
                sender.UpdateNsDevice();
            }
        }

        public AudioDeviceManager.AudioDevice AudioDevice
        {
            get
            {
                return (AudioDeviceManager.AudioDevice)GetValue(AudioDeviceProperty);
            }
            set
            {
                SetValue(AudioDeviceProperty, value);
            }
        }

        public static readonly DependencyProperty AudioDeviceProperty;

        /// <summary>
        /// A device change goes through InitSelection instead, which opens a selection source for
        /// the new device's ID before reading it.
        /// </summary>
        private static void OnAudioDeviceChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as DevicePresetsCombobox;
            if (sender != null)
            {
                sender.UpdateDevicePresets();
                sender.InitSelection();
                sender.UpdateNsDevice();
            }
        }

        #endregion static fields and properties

        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion events

        #region properties

        /// <summary>
        /// Only assigning a new list raises the notification; changing items inside the current
        /// list does not.
        /// </summary>
        public List<DevicePreset> DevicePresets
        {
            get
            {
                return _presets;
            }
            set
            {
                _presets = value;
                OnNotifyPropertyChanged("DevicePresets");
            }
        }

        /// <summary>
        /// Set only by the 200 ms timer callback: cleared to Guid.Empty when the callback starts
        /// and set to the preset's ID once that preset is saved and applied.
        /// </summary>
        public Guid SelectedDevicePresetId
        {
            get
            {
                return _currentPresetId;
            }

            private set
            {
                _currentPresetId = value;
                OnNotifyPropertyChanged("SelectedDevicePresetId");
            }
        }

        public bool SelectedWithFilters
        {
            get
            {
                return _selectedWithFilters;
            }

            private set
            {
                _selectedWithFilters = value;
                OnNotifyPropertyChanged("SelectedWithFilters");
            }
        }

        public bool SelectedIsEditable
        {
            get
            {
                return _selectedIsEditable;
            }

            private set
            {
                _selectedIsEditable = value;
                OnNotifyPropertyChanged("SelectedIsEditable");
            }
        }

        #endregion properties

        #region constructors

        public DevicePresetsCombobox()
        {
            // A DevicePresets folder under the working directory replaces
            // App.DevicePresetsFolderPath for the whole application before the enumerator reads
            // it.
            if (Directory.Exists("./DevicePresets/"))
            {
                App.DevicePresetsFolderPath = "./DevicePresets/";
            }
            var presetFilesEnumerator = new DevicePresetFilesEnumerator(App.DevicePresetsFolderPath);
            // Edits to preset files reach PresetFileEnumerator_DevicePresetSourceChanged through
            // this event.
            presetFilesEnumerator.DevicePresetSourceChanged += PresetFileEnumerator_DevicePresetSourceChanged;
            _presetEnumerator = new DevicePresetEnumerator(presetFilesEnumerator);

            // data context
            SetBinding(ItemsSourceProperty, new System.Windows.Data.Binding("DevicePresets")
            {
                Source = this
            });
            // Items show their Name; ItemsSource is bound to this control's own DevicePresets, so
            // a newly assigned list reaches the box through its change notification.
            DisplayMemberPath = "Name";

            UpdateDevicePresets();

            UpdateNsDevice();

            if (AudioDevice != null)
            {
                InitSelection();
            }
        }

        #endregion constructors

        #region private methods

        private void PresetFileEnumerator_DevicePresetSourceChanged(IDevicePresetSource changedDevicePresetSource)
        {
            // An unreadable source yields null and is ignored; otherwise the EQ update is posted
            // to the Dispatcher so the list is changed on the control's thread.
            var changedDevicePreset = changedDevicePresetSource.Read();
            if (changedDevicePreset == null)
            {
                return;
            }

            Dispatcher.BeginInvoke((Action)delegate()
            {
                UpdateDevicePreset(changedDevicePreset);
            });
        }

        private void DevicePresetSelectionSourceChanged()
        {
            // Each store notification restarts the one-shot 400 ms countdown, so a burst collapses
            // into one reload. For example, notifications at 0, 100 and 200 ms give a single
            // reload at about 600 ms.
            _selectionSourceChangedTimer.Change(400, Timeout.Infinite);
        }

        private void SelectionSourceChanged_TimerCallback(object state)
        {
            // The timer fires on a thread-pool thread, so the reload is posted to the Dispatcher.
            Dispatcher.BeginInvoke((Action)(() => UpdateSelectedItem()));
        }

        #endregion private methods

        #region public methods

        public void OnNotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The branch for a null device disposes both timers, so it expects them to exist from an
        /// earlier call with a device.
        /// </summary>
        public void InitSelection()
        {
            if (AudioDevice != null)
            {
                // A device that replaces another first releases the previous source's handler,
                // the timers and the selection handler.
                if (_selectionSource != null)
                {
                    // Old handlers and timers are released so the previous source or a pending
                    // countdown cannot act on the new device.
                    _selectionSource.SelectionChanged -= DevicePresetSelectionSourceChanged;
                    _selectionSourceChangedTimer.Dispose();
                    this.SelectionChanged -= this.DeviceProfilesCombobox_SelectionChanged;
                    _selectionChangedTimer.Dispose();
                }

                _selectionSource = new DevicePresetSelectionXmlSource(
                    App.GenericSelectionFilePath,
                    App.SpecificSelectionFolderPath,
                    AudioDevice.ID);

                // The stored selection is restored before the SelectionChanged handler is
                // attached, so setting SelectedItem here does not start the save-and-apply timer.
                UpdateSelectedItem();

                // Each call with a device attaches the handlers and makes the timers anew.
                _selectionSource.SelectionChanged += new DevicePresetsController.SelectionChangedEventHandler(DevicePresetSelectionSourceChanged);
                _selectionSourceChangedTimer = new Timer(SelectionSourceChanged_TimerCallback);

                SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.DeviceProfilesCombobox_SelectionChanged);
                _selectionChangedTimer = new Timer(DevicePresetSelectionChanged_TimerCallback);
            }
            else
            {
                if (_selectionSource != null)
                {
                    _selectionSource.SelectionChanged -= DevicePresetSelectionSourceChanged;
                }
                _selectionSource = null;
                _selectionSourceChangedTimer.Dispose();
                _selectionSourceChangedTimer = null;

                this.SelectionChanged -= this.DeviceProfilesCombobox_SelectionChanged;
                _selectionChangedTimer.Dispose();
                _selectionChangedTimer = null;
            }
        }

        private void UpdateDevicePresets()
        {
            // Failures are swallowed and the previous list stays in place.
            try
            {
                var type = AudioDeviceType;
                if (AudioDevice != null)
                {
                    // The name is matched with the same description test that
                    // ApoInjectionCompatibility uses.
                    if (AudioDevicesService.IsAudioDeviceCompatibleWithEq(AudioDevice.Hwid)
                        || (AudioDevice.Type == EAudioDeviceType.DigitalAudioDisplayDevice && ApoInjectionCompatibility.IsDeviceDescriptionCompatible(AudioDevice.Name)))
                    {
                        // Example: a Speakers device whose hardware id passes
                        // IsAudioDeviceCompatibleWithEq gets the headphone list, and its selection
                        // is read and stored under HEADPHONE.
                        type = EAudioDeviceType.Headphones;
                    }
                }
                var formFactor = AudioDeviceTypeToFormFactor(type);
                // The selection follows the type the list is made for.
                _listedAudioDeviceType = type;
                var presets = _presetEnumerator.GetDevicePresets(formFactor);
                DevicePresets = GetSortedDevicePresets(presets);
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private void UpdateDevicePreset(DevicePreset devicePreset)
        {
            // Only EQ gains are copied, onto the listed preset with the same ID. The list object
            // is not replaced, so no PropertyChanged is raised for it, and a preset that is not
            // listed is ignored.
            DevicePreset currentDevicePreset = DevicePresets.FirstOrDefault(cdp => devicePreset.ID == cdp.ID);
            if (currentDevicePreset == null)
            {
                return;
            }
            currentDevicePreset.EQGains = devicePreset.EQGains;
        }

        /// <summary>
        /// Uses AudioDeviceType as set, not the Headphones override that UpdateDevicePresets may
        /// apply to the list.
        /// </summary>
        private void UpdateNsDevice()
        {
            if (AudioDevice != null)
            {
                // A device with no hardware id or an unknown form factor is left with no device.
                if (AudioDevice.Hwid == null || AudioDeviceType == EAudioDeviceType.UnknownFormFactor)
                {
                    _nsDevice = null;
                    return;
                }
                try
                {
                    // A COMException here leaves _nsDevice null, and while it is null the 200 ms
                    // callback returns before saving or applying a choice.
                    _nsDevice = NSDeviceSelector.SelectNSDevice(
                        NahimicSettingsWPFControls.NahimicSettingsControlExpert.s_NahimicSettings,
                        AudioDeviceType,
                        AudioDevice.Hwid);
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // Failed to select NSDevice, do nothing                    
                    _nsDevice = null;
                }
            }
            else
            {
                _nsDevice = null;
            }
        }

        /// <summary>
        /// Order: the Guid.Empty preset first, then editable presets, then non-editable ones, each
        /// group by ordinal name. For example, non-editable B, Custom, editable C and editable A
        /// sort as Custom, A, C, B.
        /// </summary>
        private static List<DevicePreset> GetSortedDevicePresets(IEnumerable<DevicePreset> devicePresets)
        {
            var sortedDevicePresets = new List<DevicePreset>(devicePresets);
            sortedDevicePresets.Sort((dp1, dp2) =>
            {
                if (dp1.ID == Guid.Empty)
                {
                    // If dp1 is "Custom", it will be at the top of the list.
                    return -1;
                }
                else if (dp2.ID == Guid.Empty)
                {
                    // Else if dp2 is "Custom", it will be at the top of the list.
                    return 1;
                }
                else if (!dp1.IsEditable)
                {
                    // Else if dp1 is not editable, it will be at the bottom of the list.
                    return (dp2.IsEditable) ? 1 : string.CompareOrdinal(dp1.Name, dp2.Name);
                }
                else if (!dp2.IsEditable)
                {
                    // Else if dp2 is not editable, it will be at the bottom of the list.
                    return -1;
                }

                // Else compare by name
                return string.CompareOrdinal(dp1.Name, dp2.Name);
            });
            return sortedDevicePresets;
        }

        private void UpdateSelectedItem()
        {
            var selectedId = Guid.Empty;
            try
            {
                // With no selection source yet, or a failing read, the exception is swallowed and
                // Guid.Empty is looked up.
                var selection = _selectionSource.Read();
                var formFactor = AudioDeviceTypeToFormFactor(_listedAudioDeviceType);
                selectedId = selection[formFactor];
            }
            catch (Exception)
            {
                // ignore
            }
            try
            {
                // First throws when no listed preset has the id; the catch then clears
                // SelectedItem but leaves SelectedIsEditable and SelectedWithFilters as they were.
                var selectedPreset = DevicePresets.First(preset => preset.ID == selectedId);
                // Once InitSelection has attached the handler, an item change here also starts the
                // 200 ms timer, so a preset restored from the store is saved back and applied to
                // the NS device.
                SelectedItem = selectedPreset;

                SelectedIsEditable = selectedPreset?.IsEditable ?? false;
                SelectedWithFilters = selectedPreset?.UseDeviceOptimizationFilter ?? false;
            }
            catch (Exception)
            {
                SelectedItem = null;
            }
        }

        private void DevicePresetSelectionChanged_TimerCallback(object state)
        {
            // Runs on the Dispatcher because the timer fires on a thread-pool thread. The
            // published state is reset first, so each early return leaves it at Guid.Empty and
            // false.
            Dispatcher.BeginInvoke((Action)delegate()
            {
                SelectedDevicePresetId = Guid.Empty;
                SelectedIsEditable = false;
                SelectedWithFilters = false;
                if (SelectedValue == null || _nsDevice == null)
                {
                    return;
                }

                // Steps:
                // 0. Validate input
                // 1. Select the selected device preset in the selection file
                // 2. Apply eq gains, filter type and filter parameters to NSDevice
                var devicePreset = SelectedValue as DevicePreset;
                if (devicePreset == null)
                {
                    return;
                }
                Guid selectedDevicePresetId = devicePreset.ID;

                DevicePresetSelection selection;
                try
                {
                    // An unreadable store is replaced by a new selection, so the save below still
                    // happens.
                    selection = _selectionSource.Read();
                }
                catch
                {
                    // ignore
                    selection = new DevicePresetSelection();
                }

                // The key uses the listed type, matching the list the preset came from and the key
                // that UpdateSelectedItem reads.
                var formFactor = AudioDeviceTypeToFormFactor(_listedAudioDeviceType);
                selection[formFactor] = selectedDevicePresetId;
                _selectionSource.Save(selection);

                var mediator = new NSDevicePresetMediator();
                mediator.ApplySettingsToNSDevice(_nsDevice, devicePreset);

                SelectedDevicePresetId = selectedDevicePresetId;
                SelectedIsEditable = devicePreset.IsEditable;
                SelectedWithFilters = devicePreset.UseDeviceOptimizationFilter;
            }
            );
        }

        private void DeviceProfilesCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A choice in the box restarts the 200 ms countdown and cancels any pending 400 ms
            // store reload, so the reload cannot replace the new choice before it is saved.
            _selectionChangedTimer.Change(200, Timeout.Infinite);
            _selectionSourceChangedTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        #endregion public methods

        #region public static methods

        /// <summary>
        /// Headphones, Speakers and InternalSpeakers map directly; any other type, such as Headset,
        /// falls back to SPEAKER.
        /// </summary>
        public static FormFactor AudioDeviceTypeToFormFactor(AudioDeviceManager.EAudioDeviceType audioDeviceType)
        {
            FormFactor formFactor;
            if (audioDeviceType == AudioDeviceManager.EAudioDeviceType.Headphones)
            {
                formFactor = FormFactor.HEADPHONE;
            }
            else if (audioDeviceType == AudioDeviceManager.EAudioDeviceType.Speakers)
            {
                formFactor = FormFactor.SPEAKER;
            }
            else if (audioDeviceType == AudioDeviceManager.EAudioDeviceType.InternalSpeakers)
            {
                formFactor = FormFactor.INTERNAL_SPEAKER;
            }
            else
            {
                formFactor = FormFactor.SPEAKER; // default value
            }
            return formFactor;
        }
        #endregion public static methods

        #region private fields

        private readonly IDevicePresetEnumerator _presetEnumerator;
        /// <summary>
        /// The type the current list was built for; it keys both reading and writing of the stored
        /// selection.
        /// </summary>
        private AudioDeviceManager.EAudioDeviceType _listedAudioDeviceType;
        private IDevicePresetSelectionSource _selectionSource;
        private List<DevicePreset> _presets;
        private Guid _currentPresetId;
        private bool _selectedIsEditable;
        private bool _selectedWithFilters;
        /// <summary>
        /// Both timers are null until InitSelection runs with a device, and are replaced on each
        /// such call.
        /// </summary>
        private Timer _selectionChangedTimer;

        private NahimicSettingsControlExpertLib.INSDevice _nsDevice;
        private Timer _selectionSourceChangedTimer;

        #endregion private fields
    }
}
