/*
 * A radio button that shows whether its endpoint is the system default for its data flow, and
 * makes it the default when the user checks it. On load it reads the current default through
 * MMDeviceEnumerator, sets the checked state, and subscribes to Checked and to the service's
 * default-device notifications; unload removes both. While code sets the checked state, _silent
 * keeps the Checked handler from writing the default back.
 */
using AudioDeviceManager;
using NAudio.CoreAudioApi;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SonicStudio3
{
    /// <summary>
    /// Interaction logic for DefaultDeviceToggleButton.xaml
    /// </summary>
    [TemplatePart(Name = "PART_RadioButton", Type = typeof(RadioButton))]
    public partial class DefaultDeviceToggleButton : UserControl
    {
        /// <summary>
        /// Endpoint id matched against default-endpoint ids without regard to case.
        /// </summary>
        public static readonly DependencyProperty DeviceIdProperty = DependencyProperty.Register("DeviceId", typeof(string), typeof(DefaultDeviceToggleButton));
        /// <summary>
        /// Defaults to Render, the playback flow.
        /// </summary>
        public static readonly DependencyProperty DataFlowProperty = DependencyProperty.Register("DataFlow", typeof(DataFlow), typeof(DefaultDeviceToggleButton), new PropertyMetadata(DataFlow.Render));

        /// <summary>
        /// Lets Loaded and Unloaded run repeatedly while handlers stay attached at most once.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// True only while code, not the user, is changing IsChecked.
        /// </summary>
        private bool _silent;

        public string DeviceId
        {
            get { return (string)this.GetValue(DeviceIdProperty); }
            set { this.SetValue(DeviceIdProperty, value); }
        }

        public DataFlow DataFlow
        {
            get { return (DataFlow)this.GetValue(DataFlowProperty); }
            set { this.SetValue(DataFlowProperty, value);}
        }

        public event EventHandler Checked;
        public event EventHandler Unchecked;

        public DefaultDeviceToggleButton()
        {
            this.InitializeComponent();
        }

        private void Init()
        {
            if (!this.isInitialized)
            {
                this.isInitialized = true;

                MMDeviceEnumerator deviceEnum = new MMDeviceEnumerator();
                // Only the Multimedia role is read to decide the initial state.
                MMDevice defaultAudioEndpoint = deviceEnum.GetDefaultAudioEndpoint(this.DataFlow, Role.Multimedia);
                _silent = true;
                // Ids differing only in letter case count as equal; a null DeviceId leaves the
                // button unchecked.
                this.PART_RadioButton.IsChecked = DeviceId != null && defaultAudioEndpoint.ID != null && defaultAudioEndpoint.ID.ToLower().Equals(this.DeviceId.ToLower());
                _silent = false;
                // The endpoint and enumerator wrap COM objects, so they are disposed as soon as
                // the id is read.
                defaultAudioEndpoint.Dispose();
                deviceEnum.Dispose();
                // Attached after the initial state is set, so that initial check changes no
                // default.
                this.PART_RadioButton.Checked += PART_RadioButton_Checked;
                SonicStudio.AudioDevicesService.OnDefaultDeviceChanged += AudioDevicesService_OnDefaultDeviceChanged;
            }
        }

        private void Uninit()
        {
            if (this.isInitialized)
            {
                this.isInitialized = false;
                this.PART_RadioButton.Checked -= PART_RadioButton_Checked;
                SonicStudio.AudioDevicesService.OnDefaultDeviceChanged -= AudioDevicesService_OnDefaultDeviceChanged;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Init();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Uninit();
        }

        private void PART_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Checked != null)
            {
                // Raised for programmatic checks too, since _silent is tested only below.
                this.Checked(this, e);
            }

            if (this.DeviceId != null && !this._silent)
            {
                SafePolicyConfig policyConfig = new SafePolicyConfig();
                // Both the Multimedia and Communications roles are set, so one click moves both
                // defaults to this endpoint.
                policyConfig.SetDefaultEndpoint(this.DeviceId, (int)Role.Multimedia);
                policyConfig.SetDefaultEndpoint(this.DeviceId, (int)Role.Communications);
            }
        }

        private void PART_RadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.Unchecked != null)
            {
                this.Unchecked(this, e);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The field is replaced only when the template holds a RadioButton of that name;
            // otherwise the XAML one stays.
            RadioButton part_RadioButton = base.GetTemplateChild("PART_RadioButton") as RadioButton;
            if (part_RadioButton != null)
            {
                this.PART_RadioButton = part_RadioButton;
            }
        }

        private void AudioDevicesService_OnDefaultDeviceChanged(string defaultDeviceId, string defaultDeviceHWID, bool isCompatible)
        {
            // Setting IsChecked to true raises Checked, and the flag stops that from setting the
            // default that was just reported.
            this._silent = true;
            // As in Init, the comparison ignores case.
            this.PART_RadioButton.IsChecked = this.DeviceId != null && defaultDeviceId != null && defaultDeviceId.ToLower().Equals(this.DeviceId.ToLower());
            this._silent = false;
        }
    }
}
