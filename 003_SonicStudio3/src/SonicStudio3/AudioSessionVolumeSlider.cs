/*
 * A vertical slider that shows and sets the volume of every audio session belonging to one
 * application, identified by ExeName or, for store apps, PackagePath. UpdateAll tears down and
 * rebuilds all registrations on the UI dispatcher. It enumerates active render devices, subscribes
 * to new sessions on each, and wraps each matching session in an AudioSessionControlContext that
 * forwards that session's events back to the slider. Contexts of active sessions sit in a sorted
 * set that drives both the displayed value (the loudest session) and writes from the slider (same
 * volume to all). Device add, remove and state events restart a 200 ms one-shot timer so that a
 * burst causes a single rebuild. Init and Uninit bracket all of this and are tied to Loaded,
 * Unloaded and dispatcher shutdown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NahimicSettingsWPFControls;
using System.Diagnostics;
using System.Threading;
using SonicStudio3.Tools;
using AudioDeviceManager;

namespace SonicStudio3
{
    public class AudioSessionVolumeSlider : FormatedSlider, IAudioSessionNotificationNew, IMMNotificationClient
    {
        #region ExeName
        // Using a DependencyProperty as the backing store for ExeName.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ExeNameProperty =
            DependencyProperty.RegisterAttached("ExeName", typeof(string), typeof(AudioSessionVolumeSlider)
                                                , new FrameworkPropertyMetadata(""
                                                ,new PropertyChangedCallback(OnExeNamePropertyChanged)));

        public string ExeName
        {
            get { return (string)GetValue(ExeNameProperty); }
            set { SetValue(ExeNameProperty, value); }
        }


        /// <summary>
        /// A new ExeName only re-reads the volume from the sessions already matched. Sessions are
        /// matched to the new name on the next UpdateAll.
        /// </summary>
        static void OnExeNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AudioSessionVolumeSlider audioSessionVolumeSlider = (AudioSessionVolumeSlider)d;
            audioSessionVolumeSlider.UpdateSliderValue();
        }

        /// <summary>
        /// The system sounds session never matches. A session matches first by the file name at the
        /// end of its icon path. Otherwise its process is looked up, and the session is matched by
        /// store package path or by the process's exe file name.
        /// </summary>
        private bool IsCurrentApplicationSession(AudioSessionControl session)
        {
            if (session.IsSystemSoundsSession == true)
            {
                return false;
            }

            // check for icon path ending in exe name
            String iconPath = session.IconPath;

            // For example, an icon path of C:\Games\game.exe gives "game.exe", which matches an
            // ExeName of "game.exe".
            if ((iconPath != null) && (GetSimpleExeName(iconPath) == this.ExeName))
            {
                return true;
            }
            else
            {
                // get plus match with process name or StoreApp
                int processId = (int)session.GetProcessID;

                Process process = null;
                try
                {
                    // GetProcessById throws when the process has already exited. The catch turns
                    // that into "not this application".
                    process = Process.GetProcessById(processId);
                }
                catch
                {
                    return false;
                }
                if (process == null)
                {
                    return false;
                }

                // The process is released whichever way the check ends.
                using (process)
                {
                    // first, check for windows store packages
                    if (StoreAppsHelper.IsSupported() && this.PackagePath != null && this.PackagePath != "")
                    {
                        // When store apps are supported and a package path is set, the answer
                        // rests on the package path alone, and the exe name is never compared.
                        String packagePath = StoreAppsHelper.GetPackagePath(process);
                        if (packagePath == null)
                        {
                            return false;
                        }

                        return this.PackagePath == packagePath;
                    }

                    // Reached for desktop processes, or for store processes when no PackagePath is
                    // set. The process's exe path is reduced to its file name and compared with
                    // ExeName.
                    String exePath = ExeDataHelper.GetExePath(process);
                    if (exePath == null)
                    {
                        return false;
                    }

                    return GetSimpleExeName(exePath) == this.ExeName;
                }
            }
        }

        /// <summary>
        /// Returns the text after the last backslash. For example, C:\App\tool.exe gives
        /// "tool.exe". A string with no backslash, or one ending in a backslash, gives an empty
        /// string.
        /// </summary>
        private string GetSimpleExeName(String completeExeName)
        {
            int index = completeExeName.LastIndexOf('\\');

            if ((index == -1)
                ||
                (index == completeExeName.Length - 1))
            {
                return "";
            }

            return completeExeName.Substring(index + 1);
        }
        #endregion

        #region PackagePath
        public static readonly DependencyProperty PackagePathProperty =
            DependencyProperty.RegisterAttached("PackagePath", typeof(string), typeof(AudioSessionVolumeSlider)
                                                , new FrameworkPropertyMetadata(""));
        
        public string PackagePath
        {
            get { return (string)GetValue(PackagePathProperty); }
            set { SetValue(PackagePathProperty, value); }
        }
        
        #endregion

        #region IsActiveAudioSession
        public static readonly DependencyProperty IsActiveAudioSessionProperty =
            DependencyProperty.RegisterAttached("IsActiveAudioSession", typeof(bool), typeof(AudioSessionVolumeSlider)
                                                , new FrameworkPropertyMetadata(false));

        /// <summary>
        /// True while at least one matched session is active, that is, while the sorted set of
        /// active contexts is non-empty. Every handler that changes the set recomputes it from the
        /// set's count.
        /// </summary>
        public bool IsActiveAudioSession
        {
            get { return (bool)GetValue(IsActiveAudioSessionProperty); }
            set { SetValue(IsActiveAudioSessionProperty, value); }
        }
        #endregion
        /// <summary>
        /// Set only around the programmatic update in ChangeSliderValue, so that reflecting a
        /// session's volume is not written back to every session by the ValueChanged handler.
        /// </summary>
        private bool _isValueUpdating = false;
        /// <summary>
        /// Contexts of the matched sessions that are currently active. These are the only sessions
        /// read for the displayed value and written when the user drags the slider.
        /// </summary>
        SortedSet<AudioSessionControlContext> _audioSessionVolumeSliderContextList = new SortedSet<AudioSessionControlContext>();
        /// <summary>
        /// Every context with a session registration, active or not; each is unregistered before
        /// the list is cleared.
        /// </summary>
        List<AudioSessionControlContext> _registeredContextList = new List<AudioSessionControlContext>();
        /// <summary>
        /// Devices whose session manager has this slider registered for new-session notifications,
        /// kept so they can be unregistered later.
        /// </summary>
        List<MMDevice> _audioDeviceList = new List<MMDevice>();

        public AudioSessionVolumeSlider()
        {
            this.ValueChanged += new RoutedPropertyChangedEventHandler<double>(AudioSessionVolumeSlider_ValueChanged);
            this.Orientation = System.Windows.Controls.Orientation.Vertical;

            Loaded += new RoutedEventHandler(AudioSessionVolumeSlider_Loaded);
            Unloaded += new RoutedEventHandler(AudioSessionVolumeSlider_Unloaded);
            // Uninit also runs at dispatcher shutdown, so registrations are released even if the
            // control is never unloaded.
            Dispatcher.ShutdownStarted += new EventHandler(Dispatcher_ShutdownStarted);
        }

        void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            Uninit();
        }

        void AudioSessionVolumeSlider_Loaded(object sender, RoutedEventArgs e)
        {
            Init();
        }

        void AudioSessionVolumeSlider_Unloaded(object sender, RoutedEventArgs e)
        {
            Uninit();
        }
        bool _isInit = false;
        MMDeviceEnumerator _mmDeviceEnumerator = null;
        /// <summary>
        /// A one-shot timer that defers rebuilds after device changes. It is created idle and armed
        /// only by Change in the device callbacks.
        /// </summary>
        Timer _updateAllTimer = null;
        
        public void Init()
        {
            if (_isInit == true)
            {
                return;
            }
            
            // A timer built with only a callback has no due time, so it stays idle until a device
            // event calls Change.
            _updateAllTimer = new Timer(this.UpdateAllTimer_Tick);

            // UpdateAll only posts the rebuild. _isInit is set synchronously right after, so by
            // the time the posted work runs, its _isInit check passes.
            UpdateAll();
            
            _isInit = true;
        }

        /// <summary>
        /// Sessions that are registered but inactive are not in the sorted set, so their
        /// notifications are unregistered through the list of registered contexts.
        /// </summary>
        public void Uninit()
        {
            if (_isInit == false)
            {
                return;
            }

            // Disposed first so that no further rebuild can be scheduled while registrations are
            // being released.
            _updateAllTimer.Dispose();
            _updateAllTimer = null;

            foreach(AudioSessionControlContext audioSessionContext in _registeredContextList)
            {
                audioSessionContext.UnregisterAudioSessionNotification();
            }
            _registeredContextList.Clear();
            _audioSessionVolumeSliderContextList.Clear();

            // Stops new-session callbacks from each device that was registered in UpdateAll.
            foreach(MMDevice device in _audioDeviceList)
            {
                device.AudioSessionManager.UnregisterSessionNotification(this);
            }
            _audioDeviceList.Clear();

            // The enumerator exists only after a rebuild has run. If Uninit follows Init before
            // the posted rebuild runs, it is still null here.
            if(_mmDeviceEnumerator != null)
            {
                _mmDeviceEnumerator.UnregisterEndpointNotificationCallback(this);
                _mmDeviceEnumerator = null;
            }
            _isInit = false;
        }

        private void UpdateSliderValue()
        {
            ChangeSliderValue(GetMaxAudioSessionVolume());
        }

        /// <summary>
        /// The guard flag stays set only while Value is assigned. That keeps the synchronous
        /// ValueChanged handler from echoing this value back to the sessions.
        /// </summary>
        private void ChangeSliderValue(float newValue)
        {
            _isValueUpdating = true;
            this.Value = ConvertValueFromInternalToDisplay(newValue);
            _isValueUpdating = false;
        }

        /// <summary>
        /// Maps a session volume in 0..1 onto the slider range. For example, with Minimum 0 and
        /// Maximum 100, 0.5 becomes 50.
        /// </summary>
        private float ConvertValueFromInternalToDisplay(float internalValue)
        {
            return (float)(this.Minimum + internalValue * (this.Maximum - this.Minimum));
        }

        /// <summary>
        /// The inverse mapping. For example, with Minimum 0 and Maximum 100, 75 becomes 0.75. A
        /// slider whose Maximum equals Minimum divides by zero here.
        /// </summary>
        private float ConvertValueFromDisplayToInternal(float displayValue)
        {
            return (float)((displayValue - this.Minimum) / (this.Maximum - this.Minimum));
        }

        /// <summary>
        /// Shows the loudest active session. With no active sessions, or if every read throws, the
        /// result stays 0.
        /// </summary>
        private float GetMaxAudioSessionVolume()
        {
            float volume = 0.0f;
            foreach (AudioSessionControlContext audioSessionContext in _audioSessionVolumeSliderContextList)
            {
                try
                {
                    //retriece masterVolume
                    float masterVolume = audioSessionContext.Session.SimpleAudioVolume.Volume;

                    // compare with current max
                    if (masterVolume > volume)
                    {
                        volume = masterVolume;
                    }
                }
                catch
                {	// silent catch here and do nothing as if it hadn't count			
                }
            }
            return volume;
        }

        // Event handler
        private void AudioSessionVolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isValueUpdating)
            {
                return;
            }

            // The user's value is applied uniformly, so sessions that had different volumes all
            // end up at this one level.
            float newValue = ConvertValueFromDisplayToInternal((float)this.Value);
            
            foreach (AudioSessionControlContext audioSessionContext in _audioSessionVolumeSliderContextList)
            {
                try
                {
                    audioSessionContext.Session.SimpleAudioVolume.Volume = newValue;
                }
                catch
                {	// silent catch here and do nothing as if it hadn't count			
                }
            }
        }
        #region IAudioSessionEvents
        public int OnDisplayNameChanged(AudioSessionControlContext ctx, string newDisplayName, ref Guid eventContext)
        {
            // not used
            return 0;
        }

        public int OnIconPathChanged(AudioSessionControlContext ctx, string newIconPath, ref Guid eventContext)
        {
            // not used
            return 0;
        }

        public int OnSimpleVolumeChanged(AudioSessionControlContext ctx, float newVolume, bool newMute, ref Guid eventContext)
        {
            // The slider takes the volume reported by the session that changed, not the maximum
            // across sessions. The update is posted to the dispatcher because session callbacks
            // arrive outside the UI thread.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
            {
                // update slider
                ChangeSliderValue(newVolume);
            });
            return 0;
        }

        public int OnChannelVolumeChanged(AudioSessionControlContext ctx, uint channelCount, IntPtr newChannelVolumeArray, uint changedChannel, ref Guid eventContext)
        {
            // not used
            return 0;
        }

        public int OnGroupingParamChanged(AudioSessionControlContext ctx, ref Guid newGroupingParam, ref Guid eventContext)
        {
            // not used since we don't play with session groups
            return 0;
        }

        /// <summary>
        /// Keeps the active set and IsActiveAudioSession in step with each session's state.
        /// ctx.AudioSessionVolumeSlider is the slider that created the context, which is this same
        /// instance.
        /// </summary>
        public int OnStateChanged(AudioSessionControlContext ctx, AudioSessionState newState)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate()
            {

                switch (newState)
                {
                    case AudioSessionState.AudioSessionStateInactive:
                        {
                            // An inactive session stays registered for events, so it can be added
                            // back to the active set when it becomes active again.
                            ctx.AudioSessionVolumeSlider._audioSessionVolumeSliderContextList.Remove(ctx);
                            ctx.AudioSessionVolumeSlider.IsActiveAudioSession =
                              ctx.AudioSessionVolumeSlider._audioSessionVolumeSliderContextList.Count > 0;
                            break;
                        }

                    case AudioSessionState.AudioSessionStateActive:
                        {
                            // Adding to the SortedSet has no effect if an equal context is already
                            // present, so a repeated Active event does not duplicate the session.
                            ctx.AudioSessionVolumeSlider._audioSessionVolumeSliderContextList.Add(ctx);
                            ctx.AudioSessionVolumeSlider.IsActiveAudioSession = true;
                            this.UpdateSliderValue();
                            break;
                        }

                    case AudioSessionState.AudioSessionStateExpired:
                        {
                            // An expired session is unregistered here, but it stays in
                            // _registeredContextList. The context's own flag makes the later
                            // Uninit or UpdateAll unregistration a no-op.
                            ctx.UnregisterAudioSessionNotification();
                            ctx.AudioSessionVolumeSlider._audioSessionVolumeSliderContextList.Remove(ctx);
                            ctx.AudioSessionVolumeSlider.IsActiveAudioSession =
                              ctx.AudioSessionVolumeSlider._audioSessionVolumeSliderContextList.Count > 0;
                            break;
                        }

                }
            });
            return 0;
        }

        public int OnSessionDisconnected(AudioSessionControlContext ctx, AudioSessionDisconnectReason disconnectReason)
        {
            // Handled like expiry: the context stops receiving events and leaves the active set.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate()
            {
                ctx.UnregisterAudioSessionNotification();
                ctx.AudioSessionVolumeSlider._audioSessionVolumeSliderContextList.Remove(ctx);
                ctx.AudioSessionVolumeSlider.IsActiveAudioSession =
                  ctx.AudioSessionVolumeSlider._audioSessionVolumeSliderContextList.Count > 0;
            });
            return 0;
        }
        #endregion

        #region IAudioSessionNotificationNew
        public int OnSessionCreated(AudioSessionControl session)
        {
            // Posted at background priority so that matching, which may look up a process, runs on
            // the UI thread after more urgent work.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate()
            {
                RegisterNewSession(session);
            });
            return 0;
        }

        /// <summary>
        /// Repeats UpdateAll's per-session step for one newly created session. The session is
        /// always registered for events if it matches, but is counted as active only if it is
        /// active now.
        /// </summary>
        private void RegisterNewSession(AudioSessionControl session)
        {
            if (IsCurrentApplicationSession(session) == true)
            {
                AudioSessionControlContext audioSessionControlContext
                                                  = new AudioSessionControlContext(this, session);

                if (session.State == AudioSessionState.AudioSessionStateActive)
                {
                    _audioSessionVolumeSliderContextList.Add(audioSessionControlContext);
                }
                audioSessionControlContext.RegisterAudioSessionNotification();
                _registeredContextList.Add(audioSessionControlContext);

                this.IsActiveAudioSession = _audioSessionVolumeSliderContextList.Count > 0;
                // The slider jumps to the new session's volume, even when other active sessions
                // are louder.
                this.ChangeSliderValue(session.SimpleAudioVolume.Volume);
            }
        }

        #endregion IAudioSessionNotificationNew

        #region IMMNotificationClient
        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            // Change(200, Infinite) restarts a single countdown each time. A burst of device
            // events therefore leads to one rebuild, 200 ms after the last event.
            _updateAllTimer.Change(200, Timeout.Infinite);
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
            _updateAllTimer.Change(200, Timeout.Infinite);
        }

        public void OnDeviceRemoved(string deviceId)
        {
            _updateAllTimer.Change(200, Timeout.Infinite);
        }

        /// <summary>
        /// UpdateAll watches every active render device regardless of which one is the default, so
        /// a default change needs no rebuild.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
        }

        #endregion IMMNotificationClient

        
        /// <summary>
        /// Runs on a thread-pool thread. UpdateAll hands the work to the application dispatcher.
        /// </summary>
        private void UpdateAllTimer_Tick(Object state)
        {
            this.UpdateAll();
        }

        private void UpdateAll()
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate()
            {
                // A rebuild posted before Uninit registers nothing once the control is released.
                if (_isInit == false)
                {
                    return;
                }

                // Every old context is unregistered and the active flag is cleared before the
                // lists are emptied, so no stale context keeps forwarding events.
                foreach(AudioSessionControlContext audioSessionContext in _registeredContextList)
                {
                    audioSessionContext.UnregisterAudioSessionNotification();
                    audioSessionContext.AudioSessionVolumeSlider.IsActiveAudioSession = false;
                }
                _registeredContextList.Clear();
                _audioSessionVolumeSliderContextList.Clear();
                
                foreach(MMDevice device in _audioDeviceList)
                {
                    device.AudioSessionManager.UnregisterSessionNotification(this);
                }
                _audioDeviceList.Clear();

                // The enumerator is created once per Init and reused. It stays registered for the
                // endpoint callbacks that arm the timer.
                if(_mmDeviceEnumerator == null)
                {
                    _mmDeviceEnumerator = new MMDeviceEnumerator();
                    _mmDeviceEnumerator.RegisterEndpointNotificationCallback(this);
                }

                // Only active render endpoints are covered, so sessions on disabled or capture
                // devices are never matched.
                var audioDevices = _mmDeviceEnumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
                foreach (MMDevice device in audioDevices)
                {
                   _audioDeviceList.Add(device);
                    device.AudioSessionManager.RegisterSessionNotification(this);
                }
                
                // Sessions that already exist are matched here. Sessions created later arrive
                // through OnSessionCreated.
                foreach (MMDevice device in _audioDeviceList)
                {
                    var sessions = device.AudioSessionManager.Sessions;
                    int sessionCount = sessions.Count;
                    for (int i = 0; i < sessionCount; i++)
                    {
                        AudioSessionControl session = sessions[i];
                        if (IsCurrentApplicationSession(session) == true)
                        {
                            AudioSessionControlContext audioSessionControlContext
                                                = new AudioSessionControlContext(this, session);

                            if (session.State == AudioSessionState.AudioSessionStateActive)
                            {
                                _audioSessionVolumeSliderContextList.Add(audioSessionControlContext);
                            }
                            audioSessionControlContext.RegisterAudioSessionNotification();
                            _registeredContextList.Add(audioSessionControlContext);
                        }
                    }
                }


                // Recomputed once after the whole pass, then the slider shows the loudest active
                // session.
                this.IsActiveAudioSession = _audioSessionVolumeSliderContextList.Count > 0;
                this.UpdateSliderValue();
            });
        }
    }

    /// <summary>
    /// Binds one session to the slider that matched it, forwarding each session event to the slider
    /// with itself as the context. It also keeps registration and unregistration with the session
    /// to at most once each.
    /// </summary>
    public class AudioSessionControlContext : IAudioSessionEvents, IComparable<AudioSessionControlContext>
    {
        AudioSessionVolumeSlider _slider = null;
        AudioSessionControl _session = null;
        /// <summary>
        /// The two flags are independent: once unregistered, a context cannot register again, and a
        /// second register or unregister call does nothing.
        /// </summary>
        bool _bRegistered = false;
        bool _bUnregistered = false;

        public AudioSessionVolumeSlider AudioSessionVolumeSlider
        {
            get { return _slider; }
        }

        public AudioSessionControl Session
        {
            get { return _session; }
        }

        public AudioSessionControlContext(AudioSessionVolumeSlider slider, AudioSessionControl session)
        {
            _slider = slider;
            _session = session;
        }

        public void RegisterAudioSessionNotification()
        {
            if (!_bRegistered)
            {
                _session.RegisterAudioSessionNotification(this);
                _bRegistered = true;
            }
        }

        public void UnregisterAudioSessionNotification()
        {
            if(!_bUnregistered)
            {
                _session.UnregisterAudioSessionNotification(this);
                _bUnregistered = true;
            }
        }
        public int OnChannelVolumeChanged(uint channelCount, IntPtr newChannelVolumeArray, uint changedChannel, ref Guid eventContext)
        {
            return _slider.OnChannelVolumeChanged(this, channelCount, newChannelVolumeArray, changedChannel, ref eventContext);
        }

        public int OnDisplayNameChanged(string newDisplayName, ref Guid eventContext)
        {
            return _slider.OnDisplayNameChanged(this, newDisplayName, ref eventContext);
        }

        public int OnGroupingParamChanged(ref Guid newGroupingParam, ref Guid eventContext)
        {
            return _slider.OnGroupingParamChanged(this, ref newGroupingParam, ref eventContext);
        }

        public int OnIconPathChanged(string newIconPath, ref Guid eventContext)
        {
            return _slider.OnIconPathChanged(this, newIconPath, ref eventContext);
        }

        public int OnSessionDisconnected(AudioSessionDisconnectReason disconnectReason)
        {
            return _slider.OnSessionDisconnected(this, disconnectReason);
        }

        public int OnSimpleVolumeChanged(float newVolume, bool newMute, ref Guid eventContext)
        {
            return _slider.OnSimpleVolumeChanged(this, newVolume, newMute, ref eventContext);
        }

        public int OnStateChanged(AudioSessionState newState)
        {
            return _slider.OnStateChanged(this, newState);
        }

        /// <summary>
        /// Contexts whose sessions return the same hash code compare as equal. The sorted set
        /// therefore holds one of them, and Remove(ctx) finds a context by that hash.
        /// </summary>
        public int CompareTo(AudioSessionControlContext other)
        {
            return other._session.GetHashCode() - this._session.GetHashCode();
        }
    }
}
