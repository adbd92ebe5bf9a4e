/*
 * A WPF volume slider tied to one Windows audio endpoint that drives either the master volume or
 * one numbered channel. The endpoint is picked by an explicit device ID, or by following the
 * default device for a data flow. Loaded finds the device through the core audio enumerator,
 * copies its level into Value and the inner slider, subscribes to volume notifications and
 * registers an MMDeviceNotification; Unloaded undoes all of it. User moves reach the device
 * through WVSlider_ValueChanged, and device changes come back through UpdateMasterVolume on the UI
 * thread. The shared IsUpdating and IsBlind flags keep each direction from echoing into the other.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using System.Threading;
using System.Windows.Threading;

namespace AudioDeviceManager
{
    /// <summary>
    /// Interaction logic for WindowsVolumeSlider.xaml
    /// </summary>
    [TemplatePart(Name = "PART_WVSlider", Type = typeof(Slider))]
    public partial class WindowsVolumeSlider : UserControl
    {
        private MMDeviceEnumerator m_deviceEnum;
        private MMDevice m_MMDevice;
        private AudioDevice m_ADevice;
        private AudioEndpointVolume m_MMDeviceVolume;
        /// <summary>
        /// Re-entrancy guard set while one path writes Value or the inner slider, so the other
        /// change handlers return early; the constructor leaves it true until Loaded finishes.
        /// </summary>
        private bool IsUpdating;
        /// <summary>
        /// True while the user holds the slider, for 300 ms after release, and before Loaded ends;
        /// UpdateMasterVolume drops device notifications during that time.
        /// </summary>
        private bool IsBlind;
        private MMDeviceNotification m_deviceNotification;
        /// <summary>
        /// Copied from DataFlow once in Loaded, so a later DataFlow change takes effect only at the
        /// next load.
        /// </summary>
        private DataFlow m_dataFlow;
        private string m_MMDeviceID;
        /// <summary>
        /// Mirrors UseDefaultDevice for the notification client; LoadMMDevice reads the property
        /// itself instead.
        /// </summary>
        private bool m_UseDefaultDevice;
        private bool _loaded = false;
        /// <summary>
        /// True when a channel slider reads and writes the endpoint's per-channel scalars rather
        /// than the AudioDevice levels; it also decides whether a channel slider subscribes to
        /// volume notifications.
        /// </summary>
        private bool m_UseMMDeviceChannelVolume;

        #region Dependency Properties
        public static readonly DependencyProperty MinimumProperty =
        DependencyProperty.Register("Minimum", typeof(double), typeof(WindowsVolumeSlider));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(WindowsVolumeSlider));

        /// <summary>
        /// OnCoerceValue clamps Value to Minimum..Maximum, and OnValueChanged pushes it to the
        /// inner slider.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
            "Value",
            typeof(double),
            typeof(WindowsVolumeSlider),
            new PropertyMetadata(0.0, OnValueChanged, OnCoerceValue));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(System.Windows.Controls.Orientation), typeof(WindowsVolumeSlider));

        public static readonly DependencyProperty DataFlowProperty =
            DependencyProperty.Register("DataFlow", typeof(DataFlow), typeof(WindowsVolumeSlider), new PropertyMetadata(DataFlow.Render));

        public static readonly DependencyProperty MMDeviceIDProperty =
            DependencyProperty.Register("MMDeviceID", typeof(string), typeof(WindowsVolumeSlider), new PropertyMetadata(OnMMDeviceIdPropertyChanged));
        /// <summary>
        /// A positive step turns on tick snapping and sets the wheel increment in Loaded; 0 leaves
        /// the slider continuous.
        /// </summary>
        public static readonly DependencyProperty ValueStepProperty =
            DependencyProperty.Register("ValueStep", typeof(double), typeof(WindowsVolumeSlider), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty UseDefaultDeviceProperty =
            DependencyProperty.Register("UseDefaultDevice", typeof(bool), typeof(WindowsVolumeSlider), new PropertyMetadata(false, OnUseDefaultDeviceChanged));
        /// <summary>
        /// Null means master volume; otherwise a 1-based channel number used by the channel paths
        /// below.
        /// </summary>
        public static readonly DependencyProperty ChannelProperty =
            DependencyProperty.Register("Channel", typeof(int?), typeof(WindowsVolumeSlider));

        #endregion

        #region Accessors
        /// <summary>
        /// Records the new ID and queues a reload; an ID takes precedence over UseDefaultDevice in
        /// LoadMMDevice.
        /// </summary>
        private static void OnMMDeviceIdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowsVolumeSlider wvs = (WindowsVolumeSlider)d;
            wvs.m_MMDeviceID = wvs.MMDeviceID;
            wvs.UpdateAudioDevice();
        }

        /// <summary>
        /// Only records the flag that gates OnDefaultDeviceChanged; it does not reload the device
        /// by itself.
        /// </summary>
        private static void OnUseDefaultDeviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowsVolumeSlider wvs = (WindowsVolumeSlider)d;
            wvs.m_UseDefaultDevice = (bool)e.NewValue;
        }
        #endregion

        /// <summary>
        /// Both guards start true, so property changes and device notifications before Loaded touch
        /// neither the device nor the inner slider.
        /// </summary>
        public WindowsVolumeSlider()
        {
            InitializeComponent();
            IsUpdating = true;
            IsBlind = true;
        }

        private void WindowsVolumeSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // A second Loaded without an Unloaded in between only resyncs the inner slider and
            // keeps the existing subscriptions.
            if (_loaded)
            {
                PART_WVSlider.Value = this.Value;
                return;
            }

            // Range ends both left at their 0 default become 0..1, which also keeps the Scale
            // divisors non-zero.
            if (Minimum == Maximum && Minimum == 0)
            {
                this.Minimum = 0;
                this.Maximum = 1;
                this.PART_WVSlider.Minimum = 0;
                this.PART_WVSlider.Maximum = 1;
            }
            else
            {
                PART_WVSlider.Minimum = Minimum;
                PART_WVSlider.Maximum = Maximum;
            }

            // Example: a range of 0..100 with ValueStep 5 snaps to multiples of 5, and each wheel
            // notch moves 5.
            if (ValueStep > 0)
            {
                PART_WVSlider.IsSnapToTickEnabled = true;
                PART_WVSlider.TickFrequency = ValueStep;
                PART_WVSlider.SmallChange = ValueStep;
            }

            PART_WVSlider.Orientation = Orientation;
            this.MouseWheel += new MouseWheelEventHandler(WindowsVolumeSlider_MouseWheel);
            m_MMDeviceID = MMDeviceID;
            m_dataFlow = DataFlow;
            m_deviceEnum = new MMDeviceEnumerator();
            m_UseDefaultDevice = UseDefaultDevice;

            //加载设备
            LoadMMDevice();

            // A missing or inactive device leaves the control disabled with no volume
            // subscription.
            this.IsEnabled = (m_MMDevice != null && m_MMDevice.State == DeviceState.Active);

            if (this.IsEnabled)
            {
                m_ADevice = new AudioDevice(m_MMDevice, false);
                m_MMDeviceVolume = m_MMDevice.AudioEndpointVolume;

                if (Channel != null)
                {
                    InitChannelVolume();
                }
                else
                {
                    // Example: a scalar of 0.4 on a 0..100 slider gives Value 40. IsUpdating is
                    // still true here, so OnValueChanged does not run and the inner slider is set
                    // explicitly below.
                    this.Value = Scale(m_MMDeviceVolume.MasterVolumeLevelScalar, 0f, 1f, this.PART_WVSlider.Minimum, this.PART_WVSlider.Maximum);
                    m_MMDeviceVolume.OnVolumeNotification += new AudioEndpointVolumeNotificationDelegate(UpdateMasterVolume);
                }

                this.PART_WVSlider.Value = this.Value;
            }
           
            // The guards open only after the initial values are in place, so those writes never
            // reach the device.
            IsUpdating = false;
            IsBlind = false;
            // The notification client keeps a reference to this control and is unregistered in
            // Unloaded.
            m_deviceNotification = new MMDeviceNotification(this);
            m_deviceEnum.RegisterEndpointNotificationCallback(m_deviceNotification);

            _loaded = true;
        }

        /// <summary>
        /// Picks where a channel slider's level lives. When the endpoint exposes as many channels
        /// as the mixer format, the endpoint scalar at index Channel-1 is used, and a stereo device
        /// disables the slider. Otherwise ChannelsListEnabled must allow the channel. It is then
        /// read from the AudioDevice level when HasChannelVolume reports one, else from the
        /// endpoint channel if that exists. Example: 6-channel mixer, 2 endpoint channels, Channel
        /// 3: allowed; with no subwoofer level, 2 &lt; 3, so Value keeps its prior value.
        /// </summary>
        private void InitChannelVolume()
        {
            int mixerChannels = m_ADevice.MixerFormat.Channels;
            if (m_MMDeviceVolume.Channels.Count == mixerChannels)
            {
                m_UseMMDeviceChannelVolume = true;

                if (mixerChannels == 2)
                    this.IsEnabled = false;
                else
                    Value = Scale(m_MMDeviceVolume.Channels[Channel.Value - 1].VolumeLevelScalar, 0, 1, PART_WVSlider.Minimum, PART_WVSlider.Maximum);
            }
            else
            {
                // This is set before the allow check, so a disallowed channel still records which
                // source it would use.
                m_UseMMDeviceChannelVolume = !HasChannelVolume(Channel.Value);

                if (ChannelsListEnabled(mixerChannels).Contains(Channel.Value))
                {
                    if (HasChannelVolume(Channel.Value))
                    {
                        Value = Scale(GetChannelVolume(Channel.Value), 0, 1, PART_WVSlider.Minimum, PART_WVSlider.Maximum);
                    }
                    else if (m_MMDeviceVolume.Channels.Count >= Channel.Value)
                    {
                        Value = Scale(m_MMDeviceVolume.Channels[Channel.Value - 1].VolumeLevelScalar, 0, 1, PART_WVSlider.Minimum, PART_WVSlider.Maximum);
                    }
                }
                else
                {
                    this.IsEnabled = false;

                }
            }

            // Only the endpoint-scalar path subscribes here. Unloaded and UpdateAudioDevice
            // unsubscribe under the same condition.
            if (m_UseMMDeviceChannelVolume)
            {
                m_MMDeviceVolume.OnVolumeNotification += new AudioEndpointVolumeNotificationDelegate(UpdateMasterVolume);
            }
        }

        /// <summary>
        /// Channel numbers 1 to 5 map to front, center, subwoofer, rear and side; any other number
        /// reports no level.
        /// </summary>
        private bool HasChannelVolume(int channel)
        {
            switch (channel)
            {
                case 1:
                    return m_ADevice.HasFrontLevel();
                case 2:
                    return m_ADevice.HasCenterLevel();
                case 3:
                    return m_ADevice.HasSubwooferLevel();
                case 4:
                    return m_ADevice.HasRearLevel();
                case 5:
                    return m_ADevice.HasSideLevel();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Uses the same mapping as HasChannelVolume; an unknown channel reads as 0.
        /// </summary>
        private float GetChannelVolume(int channel)
        {
            switch (channel)
            {
                case 1:
                    return m_ADevice.FrontLevel;
                case 2:
                    return m_ADevice.CenterLevel;
                case 3:
                    return m_ADevice.SubwooferLevel;
                case 4:
                    return m_ADevice.RearLevel;
                case 5:
                    return m_ADevice.SideLevel;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Writes through the AudioDevice level only when the endpoint and mixer channel counts
        /// differ and InitChannelVolume chose that source. Otherwise it writes endpoint channel
        /// index channel-1, skipping numbers past the endpoint's channel count.
        /// </summary>
        private void SetChannelVolume(int channel, float volume)
        {
            if (m_MMDeviceVolume.Channels.Count != m_ADevice.MixerFormat.Channels && !m_UseMMDeviceChannelVolume)
            {
                switch (channel)
                {
                    case 1:
                        m_ADevice.FrontLevel = volume;
                        break;
                    case 2:
                        m_ADevice.CenterLevel = volume;
                        break;
                    case 3:
                        m_ADevice.SubwooferLevel = volume;
                        break;
                    case 4:
                        m_ADevice.RearLevel = volume;
                        break;
                    case 5:
                        m_ADevice.SideLevel = volume;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                if (channel - 1 < m_MMDeviceVolume.Channels.Count)
                {
                    m_MMDevice.AudioEndpointVolume.Channels[channel - 1].VolumeLevelScalar = volume;
                }
            }
        }

        /// <summary>
        /// Lists which channel numbers a slider may control for a mixer channel count: 4 gives
        /// front and rear, 6 adds center and subwoofer, and 8 adds side. Any other count, including
        /// 2, gives an empty list, which disables the slider in InitChannelVolume.
        /// </summary>
        private List<int> ChannelsListEnabled(int mixerformatchannels)
        {
            List<int> chnList = new List<int>();

            switch (mixerformatchannels)
            {
                case 4:
                    chnList = new List<int> { 1, 4 };//四声道前后
                    break;
                case 6:
                    chnList = new List<int> { 1, 2, 3, 4 };//5.1
                    break;
                case 8:
                    chnList = new List<int> { 1, 2, 3, 4, 5 };//7.1
                    break;
                default:
                    break;
            }

            return chnList;
        }

        /// <summary>
        /// Each notch moves exactly one SmallChange whatever the size of Delta; the Slider clamps
        /// to its range, and its ValueChanged then writes the device.
        /// </summary>
        void WindowsVolumeSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                PART_WVSlider.Value += PART_WVSlider.SmallChange;
            }
            else if (e.Delta < 0)
            {
                PART_WVSlider.Value -= PART_WVSlider.SmallChange;
            }
        }

        /// <summary>
        /// Undoes Loaded so the next Loaded can rebuild from scratch; the unsubscribe follows the
        /// same Channel and source test as the subscribe.
        /// </summary>
        private void WindowsVolumeSlider_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_loaded == false)
            {
                return;
            }

            if (m_MMDeviceVolume != null)
            {
                if (Channel != null)
                {
                    if (m_UseMMDeviceChannelVolume)
                    {
                        m_MMDeviceVolume.OnVolumeNotification -= new AudioEndpointVolumeNotificationDelegate(UpdateMasterVolume);
                    }
                }
                else
                {
                    m_MMDeviceVolume.OnVolumeNotification -= new AudioEndpointVolumeNotificationDelegate(UpdateMasterVolume);
                }
                m_MMDeviceVolume.Dispose();
                m_MMDeviceVolume = null;
            }

            m_MMDevice = null;//释放设备

            // Unregistered before the enumerator that holds the registration is disposed.
            m_deviceEnum.UnregisterEndpointNotificationCallback(m_deviceNotification);
            m_deviceNotification = null;
            // Loaded makes a new enumerator and device wrapper, so these are released here.
            m_deviceEnum.Dispose();
            if (m_ADevice != null)
            {
                m_ADevice.Dispose();
                m_ADevice = null;
            }
            this.MouseWheel -= new MouseWheelEventHandler(WindowsVolumeSlider_MouseWheel);

            // Cleared last, so a repeated Unloaded returns at the top.
            _loaded = false;
        }

        /// <summary>
        /// An explicit ID wins. With no ID, the default endpoint for the stored flow and the
        /// Multimedia role is used only when UseDefaultDevice is set. Any lookup failure leaves
        /// m_MMDevice null rather than throwing.
        /// </summary>
        private void LoadMMDevice()
        {
            if (m_MMDeviceID == null)
            {
                if (UseDefaultDevice)
                {
                    // Load and review our new default device
                    try
                    {
                        m_MMDevice = m_deviceEnum.GetDefaultAudioEndpoint(m_dataFlow, Role.Multimedia);
                    }
                    catch
                    {
                        m_MMDevice = null;
                    }
                }
                else
                {
                    m_MMDevice = null;
                    return;
                }
            }
            else
            {
                try
                {
                    m_MMDevice = m_deviceEnum.GetDevice(m_MMDeviceID);
                }
                catch
                {
                    m_MMDevice = null;
                }
            }
        }

        /// <summary>
        /// Device notifications can arrive off the UI thread, so the reload is queued on the
        /// dispatcher at DataBind priority and this returns at once. If the new lookup yields no
        /// device, the old wrappers, subscription and enabled state are kept.
        /// </summary>
        public void UpdateAudioDevice()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() =>
            {
                LoadMMDevice();

                if (m_MMDevice != null)
                {
                    // The old subscription is removed under the same condition it was added,
                    // before its wrapper is disposed.
                    if (m_MMDeviceVolume != null)
                    {
                        if (Channel != null)
                        {
                            if (m_UseMMDeviceChannelVolume)
                            {
                                m_MMDeviceVolume.OnVolumeNotification -= new AudioEndpointVolumeNotificationDelegate(UpdateMasterVolume);
                            }
                        }
                        else
                        {
                            m_MMDeviceVolume.OnVolumeNotification -= new AudioEndpointVolumeNotificationDelegate(UpdateMasterVolume);
                        }
                        m_MMDeviceVolume.Dispose();
                        m_MMDeviceVolume = null;
                    }

                    // The loop runs at most twice. The first pass drops i to 1 and repeats only if
                    // the control ended disabled; the second pass drops it to 0 and stops.
                    int i = 2;

                    do
                    {
                        i--;
                        this.IsEnabled = (m_MMDevice != null && m_MMDevice.State == DeviceState.Active);

                        if (this.IsEnabled)
                        {
                            try
                            {
                                if (m_ADevice != null)
                                {
                                    m_ADevice.Dispose();
                                }

                                m_ADevice = new AudioDevice(m_MMDevice, false);

                                m_MMDeviceVolume = m_MMDevice.AudioEndpointVolume;

                                if (Channel != null)
                                {
                                    InitChannelVolume();
                                }
                                else
                                {
                                    Value = Scale(m_MMDeviceVolume.MasterVolumeLevelScalar, 0f, 1f, PART_WVSlider.Minimum, PART_WVSlider.Maximum);
                                    m_MMDeviceVolume.OnVolumeNotification += new AudioEndpointVolumeNotificationDelegate(UpdateMasterVolume);
                                }

                                PART_WVSlider.Value = Value;
                            }
                            catch
                            {
                                // Any failure while building the wrappers or reading levels
                                // disables the control, which triggers the single retry.
                                this.IsEnabled = false;
                            }
                        }
                    }
                    while (i > 0 && this.IsEnabled == false);
                }
            }));
        }

        /// <summary>
        /// With an explicit ID the match is against that ID. When following the default device, it
        /// is against the ID of the currently loaded device; with neither, nothing matches.
        /// </summary>
        public bool IsCurrentDevice(string deviceId)
        {
            if (m_MMDeviceID != null)
            {
                return deviceId.Equals(m_MMDeviceID);
            }
            else if (m_ADevice != null)
            {
                return deviceId.Equals(m_ADevice.ID);
            }
            return false;
        }

        public bool IsLinkedToDefaultDevice()
        {
            return m_UseDefaultDevice;
        }

        #region 属性
        public bool UseDefaultDevice
        {
            get { return (bool)GetValue(UseDefaultDeviceProperty); }
            set { SetValue(UseDefaultDeviceProperty, value); }
        }

        public double ValueStep
        {
            get { return (double)GetValue(ValueStepProperty); }
            set { SetValue(ValueStepProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public System.Windows.Controls.Orientation Orientation
        {
            get { return (System.Windows.Controls.Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public DataFlow DataFlow
        {
            get { return (DataFlow)GetValue(DataFlowProperty); }
            set { SetValue(DataFlowProperty, value); }
        }

        public string MMDeviceID
        {
            get { return (string)GetValue(MMDeviceIDProperty); }
            set { SetValue(MMDeviceIDProperty, value); }
        }

        public int? Channel
        {
            get { return (int?)GetValue(ChannelProperty); }
            set { SetValue(ChannelProperty, value); }
        }
        #endregion

        #region PART_WVSlider

        /// <summary>
        /// Carries user moves to the device. Example: a 0..100 slider at 25 gives scalar 0.25. The
        /// guard is held while Value is updated, so OnValueChanged returns without writing the
        /// slider back.
        /// </summary>
        private void WVSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsUpdating == true)
            {
                return;
            }

            IsUpdating = true;
            double volume = Scale(PART_WVSlider.Value, PART_WVSlider.Minimum, PART_WVSlider.Maximum, 0f, 1f);

            if (m_MMDevice != null && m_MMDevice.AudioEndpointVolume != null)
            {
                if (Channel != null)
                {
                    // A disabled inner slider writes no channel level.
                    if (PART_WVSlider.IsEnabled)
                    {
                        SetChannelVolume((int)Channel, (float)volume);
                    }
                }
                else
                {
                    m_MMDevice.AudioEndpointVolume.MasterVolumeLevelScalar = (float)volume;
                    // Moving the master slider also unmutes the endpoint.
                    m_MMDevice.AudioEndpointVolume.Mute = false;
                }
            
            }

            Value = PART_WVSlider.Value;
            IsUpdating = false;
        }

        private void WindowsVolumeBaseControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Starts the blind period, so notifications caused by this drag don't move the thumb under
        /// the pointer.
        /// </summary>
        private void WVSlider_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsBlind = true;
        }

        private void WVSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A background thread waits 300 ms and then clears the flag on the UI thread, so the
            // last echoes of the drag are still ignored.
            Thread unblindThread = new Thread(() =>
            {
                if (this != null)
                {
                    Thread.Sleep(300);
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
                    {
                        IsBlind = false;
                    }));
                }
            });
            unblindThread.Start();
        }

        #endregion

        #region Master Volume
        /// <summary>
        /// NAudio calls this on endpoint volume changes. A new thread marshals the update onto the
        /// UI thread with a blocking Invoke, so the callback itself returns without waiting for the
        /// dispatcher.
        /// </summary>
        public void UpdateMasterVolume(AudioVolumeNotificationData data)
        {
            Thread tdThread = new Thread(delegate()
            {
                   this.Dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() =>
                   {
                       // Drops the notification during a drag or while another path holds the
                       // guard; a dropped change is not replayed.
                       if (IsUpdating == true || IsBlind == true)
                       {
                           return;
                       }

                       IsUpdating = true;

                       double v;

                       // Example: Channel 3 with a 2-channel notification gives 0. Channel 1 with
                       // a channel scalar of 0.5 on a 0..100 slider gives 50.
                       if (Channel != null && m_UseMMDeviceChannelVolume)
                       {
                           if (Channel <= data.Channels)
                           {
                               v = Scale(data.ChannelVolume[(int)Channel - 1], 0, 1, PART_WVSlider.Minimum, PART_WVSlider.Maximum);
                           }
                           else
                           {
                               v = 0;
                           }
                       }
                       else
                       {
                           v = Scale(data.MasterVolume, 0, 1, PART_WVSlider.Minimum, PART_WVSlider.Maximum);
                       }

                       // Both values are set under the guard, so neither OnValueChanged nor
                       // WVSlider_ValueChanged acts on this update.
                       Value = v;
                       PART_WVSlider.Value = Value;
                       IsUpdating = false;
                   }));
            });

            tdThread.DisableComObjectEagerCleanup();
            tdThread.Start();
        }
        #endregion

        #region Utility methods

        /// <summary>
        /// Linear map between ranges: 0.5 from 0..1 onto 20..80 gives ((0.5-0)/1)*60+20 = 50. Equal
        /// MinValue and MaxValue make the divisor 0.
        /// </summary>
        private static double Scale(double value, double MinValue, double MaxValue, double MinScaledValue, double MaxScaledValue)
        {
            return (((value - MinValue) / (MaxValue - MinValue)) * (MaxScaledValue - MinScaledValue)) + MinScaledValue;
        }
        #endregion

        #region Dependency property callbacks
        /// <summary>
        /// Wires the inner slider's value and preview mouse handlers, then copies the current
        /// range, orientation and value to it. Without a template part of that name, nothing is
        /// wired.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Slider wvSlider = this.GetTemplateChild("PART_WVSlider") as Slider;

            if (wvSlider != null)
            {
                this.PART_WVSlider = wvSlider;
                wvSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(WVSlider_ValueChanged);
                wvSlider.PreviewMouseUp += new MouseButtonEventHandler(WVSlider_MouseUp);
                wvSlider.PreviewMouseDown += new MouseButtonEventHandler(WVSlider_MouseDown);
                wvSlider.Minimum = Minimum;
                wvSlider.Maximum = Maximum;
                wvSlider.Orientation = Orientation;
                wvSlider.Value = Value;
            }
            wvSlider = null;
        }

        /// <summary>
        /// Clamps to Minimum..Maximum: with 0..1, 1.3 becomes 1 and -0.2 becomes 0. With both ends
        /// at their 0 default, every value coerces to 0.
        /// </summary>
        private static object OnCoerceValue(DependencyObject d, object baseValue)
        {
            WindowsVolumeSlider wvs = (WindowsVolumeSlider)d;
            double newValue = (double)baseValue;
            double value = newValue;

            if (newValue >= wvs.Minimum && newValue <= wvs.Maximum)
            {
                value = newValue;
            }
            else
            {
                if (newValue < wvs.Minimum) value = wvs.Minimum;
                if (newValue > wvs.Maximum) value = wvs.Maximum;
            }

            return value;
        }

        /// <summary>
        /// Pushes an external Value change into the inner slider, mapping it from the control's
        /// range to the slider's; the two ranges start out equal after Loaded. The guard keeps the
        /// slider's ValueChanged from writing such a change to the device.
        /// </summary>
        private static void OnValueChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            WindowsVolumeSlider wvs = (WindowsVolumeSlider)d;
            if (wvs.IsUpdating == true) return;

            wvs.IsUpdating = true;
            double scaled_value = Scale(wvs.Value, wvs.Minimum, wvs.Maximum,
            wvs.PART_WVSlider.Minimum, wvs.PART_WVSlider.Maximum);
            wvs.PART_WVSlider.Value = scaled_value;
            wvs.IsUpdating = false;
        }
        #endregion
    }

    /// <summary>
    /// Receives core audio device events and forwards the relevant ones to its slider, which
    /// registers it in Loaded and unregisters it in Unloaded.
    /// </summary>
    public class MMDeviceNotification : IMMNotificationClient
    {
        // 用来判断设备变换
        private WindowsVolumeSlider windowsVolumeSlider;

        public MMDeviceNotification(WindowsVolumeSlider windowsVolumeSlider)
        {
            this.windowsVolumeSlider = windowsVolumeSlider;
        }

        /// <summary>
        /// Reloads for any default change, whatever the flow or role, but only when the slider
        /// follows the default device.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            if (windowsVolumeSlider.IsLinkedToDefaultDevice())
            {
                windowsVolumeSlider.UpdateAudioDevice();
            }
        }

        /// <summary>
        /// Additions, removals and property changes are ignored.
        /// </summary>
        public void OnDeviceAdded(string pwstrDeviceId)
        {
        }

        public void OnDeviceRemoved(string deviceId)
        {
        }

        /// <summary>
        /// Reloads when the watched device changes state, so the enabled state is recomputed from
        /// the device's new state.
        /// </summary>
        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            if (windowsVolumeSlider.IsCurrentDevice(deviceId))
            {
                windowsVolumeSlider.UpdateAudioDevice();
            }
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
        }
    }
}
