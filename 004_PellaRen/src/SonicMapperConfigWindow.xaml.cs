/*
 * Runs a configuration window that edits a Parameters object loaded from XML and also receives
 * commands from an external launcher process. WindowLoaded loads the parameters and hooks WndProc
 * into the window's message loop. In UI mode it also starts a native display client, whose frames
 * a DispatcherTimer copies into a WriteableBitmap every 80 ms. WndProc decodes WM_COPYDATA
 * commands, checks each payload's size with HasPayload and updates appParameters, the settings
 * store or the UI. Preset and enhancer toggle handlers write the user's choices into the active
 * Preset, and the UpdatingDisplay flag stops programmatic refreshes from writing back.
 * Window_Closing closes child windows, saves the parameters and shuts the native display down.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using NahimicSettingsControlLib;
using NahimicSettingsWPFControls;
using NhBaseConfig;

namespace PellaRen
{
    /// <summary>
    /// Interaction logic for SonicMapperConfigWindow.xaml
    /// </summary>
    public partial class SonicMapperConfigWindow : Window
    {
        /// <summary>
        /// Null until WindowLoaded fills it from App.DeserializeFromXML, and Window_Closing writes
        /// it back. Every UI handler and every WndProc command reads and changes this one instance,
        /// and the Advanced window is given the same object.
        /// </summary>
        private Parameters appParameters;
        /// <summary>
        /// Set at the end of WindowLoaded in both UI and no-UI mode. Window_Closing saves the
        /// parameters only when it is true, so a window closed before loading finished writes
        /// nothing.
        /// </summary>
        private bool windowHasBeenLoaded;
        /// <summary>
        /// True while UpdateEnhancerDisplay copies preset state into the enhancer radios. During
        /// that time their Checked and Unchecked handlers only refresh the highlight and do not
        /// write the same state back into the preset.
        /// </summary>
        private bool UpdatingDisplay;

        /// <summary>
        /// Template parts looked up by name in WindowLoaded. Each stays null when the template has
        /// no part of that name, and then no handler is attached to it.
        /// </summary>
        private Button _close;
        private Button _minimize;
        private FrameworkElement _title;

        /// <summary>
        /// Child windows are opened on demand. Each field is cleared by that window's Unloaded
        /// handler, so the next button click builds a new instance, and Window_Closing closes
        /// whichever windows are still referenced.
        /// </summary>
        private SonicMapperAboutWindow _aboutWindow;
        private SonicMapperAdvanceWindow _advanceWindow;
        private PresetLinkWindow _presetLinkingWindow1;
        private PresetLinkWindow _presetLinkingWindow2;
        private PresetLinkWindow _presetLinkingWindow3;
        private PresetLinkWindow _presetLinkingWindow4;

        /// <summary>
        /// Handle returned by SonicMapperDisplay.Init and passed to every later native display
        /// call. It is only set in UI mode.
        /// </summary>
        private IntPtr _pGFXClient;
        public SonicMapperDisplay sonicMapperDisplayHost;
        public IntPtr hwndSonicMapperDisplayHost;
        /// <summary>
        /// Bgra32 bitmap with the same size as SonicMapperDisplayBorder. Each timer tick copies the
        /// latest native frame into it.
        /// </summary>
        private WriteableBitmap _smDisplayImage;
        /// <summary>
        /// Runs updateSonicMapperDisplayTimer_Tick on the UI thread every 80 ms, about 12.5 frames
        /// per second. It is only created in UI mode, and Window_Closing checks it for null to
        /// decide whether the native display must be stopped.
        /// </summary>
        private DispatcherTimer m_updateSonicMapperDisplayTimer;
        /// <summary>
        /// One-shot timer used by delayedClose. postponeClose re-arms it for another second.
        /// </summary>
        private System.Threading.Timer closeTimer;

        /// <summary>
        /// Holds the XAML title. The constructor overwrites Title with a fixed string, and
        /// ResetTitle restores this value when the launcher sends kCommand_ResetTitle.
        /// </summary>
        private string _titleBackup = "";

        public SonicMapperConfigWindow()
        {
            // Switches rendering for the whole process to software, not just this window. It is
            // set before InitializeComponent creates any visuals.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();

            // The title must be captured before the next line replaces it, otherwise ResetTitle
            // would restore the fixed string.
            _titleBackup = Title;
            Title = "SR1.PellaRen";

            // In no-UI mode the window starts minimized, stays out of the taskbar and does not
            // take focus. WindowLoaded then hides it completely.
            if (App.noUI)
            {
                ShowInTaskbar = false;
                ShowActivated = false;
                WindowState = WindowState.Minimized;
            }

            // Brings each highlight's visibility in line with its radio's initial IsChecked,
            // because the Checked and Unchecked handlers only run on later changes.
            // IsChecked.Value needs every radio to start as true or false, not null.
            UpdateHighlightEnhancer(1);
            UpdateHighlightEnhancer(2);
            UpdateHighlightEnhancer(3);
            UpdateHighlightEnhancer(4);
        }

        /// <summary>
        /// Called from WndProc when the launcher sends kCommand_ResetTitle.
        /// </summary>
        public void ResetTitle()
        {
            Title = _titleBackup;
        }

        /// <summary>
        /// WndProc only calls this after IsAdvancedWindowOpened returned true, so _advanceWindow is
        /// set at that point.
        /// </summary>
        public void SetOpacity(double opacity)
        {
            _advanceWindow.SetOpacity(opacity);
        }

        /// <summary>
        /// The field is cleared when the Advanced window unloads, so null means no Advanced window
        /// is open.
        /// </summary>
        public bool IsAdvancedWindowOpened()
        {
            return _advanceWindow != null;
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // A no-UI window stays hidden for its whole life and only serves as the target of
            // launcher messages.
            if (App.noUI)
            {
                this.Visibility = Visibility.Hidden;
            }

            // Installs WndProc on this window's message loop. From this point on, launcher
            // commands sent to the window's handle are dispatched through the switch in WndProc.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.AddHook(new HwndSourceHook(WndProc));

            // Loaded before the command branches and the UI setup below, because the UI setup and
            // the save in Window_Closing both use it.
            appParameters = App.DeserializeFromXML();

            // A /loadparameters start tells the launcher that loading has finished. Otherwise, a
            // delayed shutdown arms the one-second close timer, which later launcher commands can
            // keep postponing.
            if (App.command.Equals("/loadparameters"))
            {
                NhLauncher.SendLoaded();
            }
            else if (App.delayedShutdown)
            {
                delayedClose();
            }

            if (!App.noUI)
            {
                ShowInTaskbar = true;
                ShowActivated = true;
                this.Visibility = Visibility.Visible;

                // The native display and the frame timer only exist in UI mode. Window_Closing
                // stops them on windowHasBeenLoaded, which is also set in no-UI mode.
                _pGFXClient = SonicMapperDisplay.Init(true);

                // PresentationSource.FromVisual returns the HwndSource of the window that hosts
                // the image, so the native client draws into this window's handle.
                HwndSource displaySource = (HwndSource)PresentationSource.FromVisual(SonicMapperDisplayImage);
                // The image has no source yet, so the size comes from its 300x300 Border, like the
                // bitmap below.
                int displayWidth = (int)SonicMapperDisplayBorder.ActualWidth;
                int displayHeight = (int)SonicMapperDisplayBorder.ActualHeight;
                // The native client is given its target and size first, then its background, and
                // only then is it started.
                SonicMapperDisplay.SetTarget(_pGFXClient, displaySource.Handle, IntPtr.Zero, displayWidth, displayHeight);

                // transparent background
                int bytesPerPixel = 4;
                // 4 bytes per pixel. For the 300x300 border this gives 300 * 300 * 4 = 360000
                // bytes.
                int backgroundSize = displayWidth * displayHeight * bytesPerPixel;
                IntPtr background = Marshal.AllocHGlobal(backgroundSize);
                byte[] backgroundPixels = new byte[backgroundSize];
                // Steps one 4-byte pixel at a time and sets the fourth byte of each pixel to 0.
                // The i + 3 < backgroundSize bound keeps the last index written inside the array.
                for (int i = 0; i + 3 < backgroundSize; i += bytesPerPixel)
                {
                    backgroundPixels[i + 3] = 0;
                }
                // The managed pixels are copied into unmanaged memory for the native call, and
                // that memory is freed as soon as SetBackground returns.
                Marshal.Copy(backgroundPixels, 0, background, backgroundSize);
                SonicMapperDisplay.SetBackground(_pGFXClient, background, displayWidth, displayHeight);
                Marshal.FreeHGlobal(background);

                // Started before the bitmap and the timer exist. Ticks only begin once the timer
                // below is started, so the tick handler never sees _smDisplayImage unset.
                SonicMapperDisplay.Start(_pGFXClient);

                // Uses the same border size as the native target, so a frame of the target size
                // fits the WritePixels rectangle in the tick handler.
                _smDisplayImage = new WriteableBitmap((int)SonicMapperDisplayBorder.ActualWidth, (int)SonicMapperDisplayBorder.ActualHeight, 96d, 96d, PixelFormats.Bgra32, null);
                SonicMapperDisplayImage.Source = _smDisplayImage;
                SonicMapperDisplayImage.UpdateLayout();
                SonicMapperDisplayImage.InvalidateVisual();

                // A DispatcherTimer raises Tick on the UI thread, which WritePixels on the
                // WriteableBitmap requires.
                m_updateSonicMapperDisplayTimer = new DispatcherTimer();
                m_updateSonicMapperDisplayTimer.Tick += new EventHandler(updateSonicMapperDisplayTimer_Tick);
                m_updateSonicMapperDisplayTimer.Interval = new TimeSpan(0, 0, 0, 0, 80);
                m_updateSonicMapperDisplayTimer.Start();

                // Setting IsChecked fires ApplicationDetection_Checked or
                // ApplicationDetection_Unchecked. Both only write when the value differs, so this
                // assignment does not change the stored flag.
                ApplicationDetection.IsChecked = appParameters.GameDetectionActivated;

                // Preset names are used as resource keys. SetResourceReference binds the labels
                // dynamically, so they change when a kCommand_LanguageChanged message swaps the
                // language dictionary.
                if (appParameters != null && appParameters.PresetManager != null)
                {
                    if (appParameters.PresetManager.Preset1 != null)
                    {
                        ToolTipTextBlockPreset1.SetResourceReference(TextBlock.TextProperty, appParameters.PresetManager.Preset1.Name);
                        Preset1.SetResourceReference(ContentControl.ContentProperty, appParameters.PresetManager.Preset1.Name);
                    }
                    if (appParameters.PresetManager.Preset2 != null)
                    {
                        ToolTipTextBlockPreset2.SetResourceReference(TextBlock.TextProperty, appParameters.PresetManager.Preset2.Name);
                        Preset2.SetResourceReference(ContentControl.ContentProperty, appParameters.PresetManager.Preset2.Name);
                    }
                    if (appParameters.PresetManager.Preset3 != null)
                    {
                        ToolTipTextBlockPreset3.SetResourceReference(TextBlock.TextProperty, appParameters.PresetManager.Preset3.Name);
                        Preset3.SetResourceReference(ContentControl.ContentProperty, appParameters.PresetManager.Preset3.Name);
                    }
                    if (appParameters.PresetManager.Preset4 != null)
                    {
                        ToolTipTextBlockPreset4.SetResourceReference(TextBlock.TextProperty, appParameters.PresetManager.Preset4.Name);
                        Preset4.SetResourceReference(ContentControl.ContentProperty, appParameters.PresetManager.Preset4.Name);
                    }
                }

                // Applies the stored smoothness, then checks the radio of the active preset, then
                // fills the enhancer radios for that preset.
                appParameters.ActiveSmoothness(appParameters.Smoothness);
                UpdatePresetSelection();
                UpdateEnhancerDisplay();
            }

            // Setting IsCancel makes the Escape key trigger the close button. Minimize is
            // explicitly left off, so Escape does not minimize.
            _close = (Button)this.Template.FindName("PART_Close", this);
            if (_close != null)
            {
                _close.IsCancel = true;
                _close.Click += new RoutedEventHandler(_close_Click);
            }

            _minimize = (Button)this.Template.FindName("PART_Minimize", this);
            if (_minimize != null)
            {
                _minimize.IsCancel = false;
                _minimize.Click += new RoutedEventHandler(_minimize_Click);
            }

            // Pressing the left mouse button on the title part starts DragMove, which lets the
            // user move the window.
            _title = (FrameworkElement)this.Template.FindName("PART_Title", this);
            if (_title != null)
            {
                _title.MouseLeftButtonDown += new MouseButtonEventHandler(title_MouseLeftButtonDown);
            }

            // Set only after all setup above has run, in both modes.
            windowHasBeenLoaded = true;

            // Toggling Topmost brings the window in front of other applications without leaving it
            // pinned on top. A no-UI window stays hidden.
            if (!App.noUI)
            {
                Topmost = true;
                Show();
                Activate();
                Topmost = false;
            }
        }

        private void updateSonicMapperDisplayTimer_Tick(object sender, EventArgs e)
        {
            int imageBytes = 0;
            int imageWidth = 0;
            int imageHeight = 0;

            // First asks for the frame size in bytes. Zero or a negative value means there is no
            // frame yet, and the tick returns without touching the bitmap.
            SonicMapperDisplay.GetCurrentImageBytes(_pGFXClient, ref imageBytes);
            if (imageBytes <= 0)
            {
                return;
            }

            // A new unmanaged buffer is allocated on every tick and receives the frame together
            // with its width and height. It is freed right after WritePixels has copied it.
            IntPtr imageBuffer = Marshal.AllocHGlobal(imageBytes);
            SonicMapperDisplay.GetCurrentImage(_pGFXClient, ref imageWidth, ref imageHeight, imageBuffer);
            // The stride is width * 4 bytes, for example 300 * 4 = 1200 bytes per row for a
            // 300-pixel-wide frame. The frame is written at the top-left corner of the bitmap.
            _smDisplayImage.WritePixels(new Int32Rect(0, 0, imageWidth, imageHeight), imageBuffer, imageBytes, imageWidth * 4, 0, 0);
            Marshal.FreeHGlobal(imageBuffer);

            SonicMapperDisplayImage.Source = _smDisplayImage;
        }

        private void delayedClose()
        {
            // System.Threading.Timer fires once after 1000 ms, because Timeout.Infinite turns off
            // repetition. It fires on a thread-pool thread, so Close is sent back to the window's
            // dispatcher with BeginInvoke.
            closeTimer = new System.Threading.Timer(state =>
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    Close();
                }));
            }, null, 1000, Timeout.Infinite);
        }

        private void postponeClose()
        {
            // Restarts the countdown from now. A steady stream of commands therefore keeps the
            // window open, and it closes one second after the last postponing command. Without a
            // delayed shutdown, closeTimer is null and nothing happens.
            if (closeTimer != null)
            {
                closeTimer.Change(1000, Timeout.Infinite);
            }
        }

        private static unsafe IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The hook is static, so the window is found through Application.Current.MainWindow
            // rather than through this.
            SonicMapperConfigWindow nhConfigWindow = Application.Current.MainWindow as SonicMapperConfigWindow;
            // handled stays false for every message except WM_COPYDATA, so those messages still
            // get default processing.
            handled = false;

            // WM_COPYDATA
            if (msg != 74)
            {
                return IntPtr.Zero;
            }

            // dwData carries the command id, cbData the payload length in bytes and lpData the
            // payload pointer. The payload is only valid while the message is being processed, so
            // every case copies or reads it here.
            Win32API.COPYDATASTRUCT copyData = (Win32API.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(Win32API.COPYDATASTRUCT));
            handled = true;

            // An exception from a command is logged with the command number and swallowed. The
            // message still counts as handled.
            try
            {
                // dwData is narrowed to int before the enum cast. An id that matches no case falls
                // through the switch and does nothing.
                ENhLauncherCommand command = (ENhLauncherCommand)(int)copyData.dwData;
                switch (command)
                {
                    case ENhLauncherCommand.kCommand_ResetTitle:
                        nhConfigWindow.ResetTitle();
                        break;

                    case ENhLauncherCommand.kCommand_ApplyAndClose:
                        {
                            // Pushes every stored setting to the launcher, applies the active
                            // preset and closes the window, which saves the parameters through
                            // Window_Closing.
                            Preset preset = null;
                            NhLauncher.SetOpacity(nhConfigWindow.appParameters.Opacity);
                            NhLauncher.SetPosition(nhConfigWindow.appParameters.Position);
                            NhLauncher.SetSize(nhConfigWindow.appParameters.Size);
                            nhConfigWindow.appParameters.ActiveSmoothness(nhConfigWindow.appParameters.Smoothness);
                            NhLauncher.SetHideKey(nhConfigWindow.appParameters.HideKey);
                            NhLauncher.SetOpacityMinusKey(nhConfigWindow.appParameters.OpacityMinusKey);
                            NhLauncher.SetOpacityPlusKey(nhConfigWindow.appParameters.OpacityPlusKey);
                            NhLauncher.SetSwitchOverlayPosKey(nhConfigWindow.appParameters.SwitchOverlayPosKey);
                            NhLauncher.SetAdjustOverlaySizeKey(nhConfigWindow.appParameters.AdjustOverlaySizeKey);
                            NhLauncher.SetSwitchEnhancerKey(nhConfigWindow.appParameters.SwitchEnhancerKey);
                            NhLauncher.SetActivateAudiodFilteringKey(nhConfigWindow.appParameters.ActivateAudiodFilteringKey);

                            // A bar colour is only sent when a bar model is set. The first
                            // enhancer, in order 1 to 4, whose State is on supplies it. For
                            // example, with Enhancer1 off and Enhancer2 and Enhancer3 on,
                            // Enhancer2BarRGBColor is sent.
                            NhLauncher.SetBarModel((uint)nhConfigWindow.appParameters.BarModel);
                            if (nhConfigWindow.appParameters.BarModel != EModel.kModel_None)
                            {
                                NhLauncher.SetBarOpacity(nhConfigWindow.appParameters.BarOpacity);
                                preset = nhConfigWindow.appParameters.PresetManager.GetPresetFromID(nhConfigWindow.appParameters.ActivePresetID);
                                if (preset != null && preset.Enhancer1 != null && preset.Enhancer1.State)
                                {
                                    NhLauncher.SetBarColor(preset.Enhancer1BarRGBColor);
                                }
                                else if (preset != null && preset.Enhancer2 != null && preset.Enhancer2.State)
                                {
                                    NhLauncher.SetBarColor(preset.Enhancer2BarRGBColor);
                                }
                                else if (preset != null && preset.Enhancer3 != null && preset.Enhancer3.State)
                                {
                                    NhLauncher.SetBarColor(preset.Enhancer3BarRGBColor);
                                }
                                else if (preset != null && preset.Enhancer4 != null && preset.Enhancer4.State)
                                {
                                    NhLauncher.SetBarColor(preset.Enhancer4BarRGBColor);
                                }
                                // A monochrome bar takes the colour chosen in the Advanced window.
                                if (!nhConfigWindow.appParameters.UseEnhancerColor)
                                {
                                    // Sent after any enhancer colour, so it is the last bar colour
                                    // the launcher receives in this command.
                                    NhLauncher.SetBarColor(nhConfigWindow.appParameters.BarRGBColor);
                                }
                            }

                            // With no bar model the preset was not fetched above, so it is looked
                            // up here before UpdateAll receives it.
                            if (preset == null && nhConfigWindow.appParameters != null && nhConfigWindow.appParameters.PresetManager != null)
                            {
                                preset = nhConfigWindow.appParameters.PresetManager.GetPresetFromID(nhConfigWindow.appParameters.ActivePresetID);
                            }
                            if (preset != null && nhConfigWindow.appParameters != null)
                            {
                                preset.UpdateAll(nhConfigWindow.appParameters.UseEnhancerColor);
                            }

                            // Close runs Window_Closing, which closes the child windows and saves
                            // the parameters.
                            nhConfigWindow.Close();
                        }
                        break;

                    case ENhLauncherCommand.kCommand_CurrentShortcut:
                        {
                            // Needs four ints, which is 16 bytes of payload. The values go to the
                            // Advanced window's shortcut display.
                            int[] shortcut = new int[4];
                            if (!HasPayload(copyData, shortcut.Length * sizeof(int)))
                            {
                                break;
                            }
                            Marshal.Copy(copyData.lpData, shortcut, 0, shortcut.Length);
                            nhConfigWindow._advanceWindow.SetCurrentShortcut(shortcut);
                        }
                        break;

                    case ENhLauncherCommand.kCommand_SetOverlayState:
                        {
                            if (!HasPayload(copyData, sizeof(int)))
                            {
                                break;
                            }
                            // The payload is read as a 4-byte int, and any non-zero value means
                            // on. The result is written as a bool into the settings store, and the
                            // pending close is postponed.
                            int value = *(int*)copyData.lpData.ToPointer();
                            bool state = value != 0;
                            INSStore store;
                            INSSetting setting;
                            NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);
                            store.OpenSetting(ENahimicSetting.eSonicRadarState, out setting);
                            setting.SetBoolSetting(state);
                            nhConfigWindow.postponeClose();
                        }
                        break;

                    case ENhLauncherCommand.kCommand_SetOverlayVisible:
                        {
                            if (!HasPayload(copyData, sizeof(uint)))
                            {
                                break;
                            }
                            // Decoded like kCommand_SetOverlayState, but as an unsigned value
                            // written to the visible setting. This command does not postpone the
                            // close.
                            uint value = *(uint*)copyData.lpData.ToPointer();
                            bool visible = value != 0u;
                            INSStore store;
                            INSSetting setting;
                            NahimicSettingsControl.s_NahimicSettings.OpenStore(out store);
                            store.OpenSetting(ENahimicSetting.eSonicRadarVisible, out setting);
                            setting.SetBoolSetting(visible);
                        }
                        break;

                    case ENhLauncherCommand.kCommand_GameDetected:
                        {
                            if (!HasPayload(copyData, sizeof(char)))
                            {
                                break;
                            }
                            // Reads cbData / 2 UTF-16 chars, so a 10-byte payload gives 5 chars.
                            // The text is then cut at the first NUL, so "ab\0\0\0" becomes "ab".
                            string gameName = new string((char*)copyData.lpData.ToPointer(), 0, copyData.cbData / sizeof(char));
                            int terminator = gameName.IndexOf('\0');
                            if (terminator >= 0)
                            {
                                gameName = gameName.Substring(0, terminator);
                            }
                            if (nhConfigWindow.appParameters != null && nhConfigWindow.appParameters.GamesManager != null)
                            {
                                // AddGame returns the game entry for the name. A non-negative
                                // PresetID with detection switched on makes that preset active and
                                // refreshes the preset and enhancer radios. A negative ID leaves
                                // the active preset unchanged.
                                Game game = nhConfigWindow.appParameters.GamesManager.AddGame(gameName);
                                if (game != null && game.PresetID >= 0 && nhConfigWindow.appParameters.GameDetectionActivated)
                                {
                                    nhConfigWindow.appParameters.ActivePresetID = game.PresetID;
                                    nhConfigWindow.UpdatePresetDisplay();
                                }
                            }
                        }
                        break;

                    case ENhLauncherCommand.kCommand_SetOpacity:
                        {
                            if (!HasPayload(copyData, sizeof(float)))
                            {
                                break;
                            }
                            // A 4-byte float. With the Advanced window open, the value is handed
                            // to that window; otherwise it is stored directly in the parameters.
                            // Either way the close is postponed.
                            float opacity = *(float*)copyData.lpData.ToPointer();
                            if (nhConfigWindow.IsAdvancedWindowOpened())
                            {
                                nhConfigWindow.SetOpacity(opacity);
                            }
                            else
                            {
                                nhConfigWindow.appParameters.Opacity = opacity;
                            }
                            nhConfigWindow.postponeClose();
                        }
                        break;

                    case ENhLauncherCommand.kCommand_SetPosition:
                        {
                            // Two floats, 8 bytes, read as x then y. When the Advanced window is
                            // open, its thumb is moved to the new position.
                            float[] coordinates = new float[2];
                            if (!HasPayload(copyData, coordinates.Length * sizeof(float)))
                            {
                                break;
                            }
                            Marshal.Copy(copyData.lpData, coordinates, 0, coordinates.Length);
                            Point position = new Point(coordinates[0], coordinates[1]);
                            nhConfigWindow.appParameters.Position = position;
                            if (nhConfigWindow._advanceWindow != null)
                            {
                                nhConfigWindow._advanceWindow.SetSMThumbPosition(position);
                            }
                            nhConfigWindow.postponeClose();
                        }
                        break;

                    case ENhLauncherCommand.kCommand_SetSize:
                        {
                            if (!HasPayload(copyData, sizeof(float)))
                            {
                                break;
                            }
                            // The new size is stored without postponing the close.
                            float size = *(float*)copyData.lpData.ToPointer();
                            nhConfigWindow.appParameters.Size = size;
                        }
                        break;

                    case ENhLauncherCommand.kCommand_SwitchEnhancer:
                        // Deferred with BeginInvoke, so it runs after WndProc has returned and
                        // outside its try/catch. It moves the active preset to its next enhancer
                        // and refreshes the radios.
                        nhConfigWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            if (nhConfigWindow.appParameters != null && nhConfigWindow.appParameters.PresetManager != null)
                            {
                                Preset activePreset = nhConfigWindow.appParameters.PresetManager.GetPresetFromID(nhConfigWindow.appParameters.ActivePresetID);
                                if (activePreset != null)
                                {
                                    activePreset.ActiveNextEnhancer(nhConfigWindow.appParameters.UseEnhancerColor);
                                }
                                nhConfigWindow.UpdatePresetDisplay();
                                nhConfigWindow.postponeClose();
                            }
                        }));
                        break;

                    case ENhLauncherCommand.kCommand_ToggleAudioFiltering:
                        // Also deferred. Only when an active preset exists are the stored
                        // filtering flag and the preset's audio enhancer state flipped together.
                        // The flag then becomes the GainState used when an enhancer radio is
                        // checked.
                        nhConfigWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            if (nhConfigWindow.appParameters != null && nhConfigWindow.appParameters.PresetManager != null)
                            {
                                Preset activePreset = nhConfigWindow.appParameters.PresetManager.GetPresetFromID(nhConfigWindow.appParameters.ActivePresetID);
                                if (activePreset != null)
                                {
                                    nhConfigWindow.appParameters.EnableAudioFiltering = !nhConfigWindow.appParameters.EnableAudioFiltering;
                                    activePreset.ToggleAudioEnhancerState();
                                }
                                nhConfigWindow.UpdatePresetDisplay();
                                nhConfigWindow.postponeClose();
                            }
                        }));
                        break;

                    case ENhLauncherCommand.kCommand_HideKey:
                        {
                            // Key combinations arrive as four ints (16 bytes) and replace the
                            // stored array. They reach the launcher on the next
                            // kCommand_ApplyAndClose.
                            int[] hideKey = new int[4];
                            if (!HasPayload(copyData, hideKey.Length * sizeof(int)))
                            {
                                break;
                            }
                            Marshal.Copy(copyData.lpData, hideKey, 0, hideKey.Length);
                            nhConfigWindow.appParameters.HideKey = hideKey;
                        }
                        break;

                    case ENhLauncherCommand.kCommand_SwitchOverlayPosKey:
                        {
                            // Same 16-byte, four-int layout as kCommand_HideKey.
                            int[] switchOverlayPosKey = new int[4];
                            if (!HasPayload(copyData, switchOverlayPosKey.Length * sizeof(int)))
                            {
                                break;
                            }
                            Marshal.Copy(copyData.lpData, switchOverlayPosKey, 0, switchOverlayPosKey.Length);
                            nhConfigWindow.appParameters.SwitchOverlayPosKey = switchOverlayPosKey;
                        }
                        break;

                    case ENhLauncherCommand.kCommand_OpacityPlusKey:
                        {
                            // Same 16-byte, four-int layout as kCommand_HideKey.
                            int[] opacityPlusKey = new int[4];
                            if (!HasPayload(copyData, opacityPlusKey.Length * sizeof(int)))
                            {
                                break;
                            }
                            Marshal.Copy(copyData.lpData, opacityPlusKey, 0, opacityPlusKey.Length);
                            nhConfigWindow.appParameters.OpacityPlusKey = opacityPlusKey;
                        }
                        break;

                    case ENhLauncherCommand.kCommand_OpacityMinusKey:
                        {
                            // Same 16-byte, four-int layout as kCommand_HideKey.
                            int[] opacityMinusKey = new int[4];
                            if (!HasPayload(copyData, opacityMinusKey.Length * sizeof(int)))
                            {
                                break;
                            }
                            Marshal.Copy(copyData.lpData, opacityMinusKey, 0, opacityMinusKey.Length);
                            nhConfigWindow.appParameters.OpacityMinusKey = opacityMinusKey;
                        }
                        break;

                    case ENhLauncherCommand.kCommand_AdjustOverlaySizeKey:
                        {
                            // Same 16-byte, four-int layout as kCommand_HideKey.
                            int[] adjustOverlaySizeKey = new int[4];
                            if (!HasPayload(copyData, adjustOverlaySizeKey.Length * sizeof(int)))
                            {
                                break;
                            }
                            Marshal.Copy(copyData.lpData, adjustOverlaySizeKey, 0, adjustOverlaySizeKey.Length);
                            nhConfigWindow.appParameters.AdjustOverlaySizeKey = adjustOverlaySizeKey;
                        }
                        break;

                    case ENhLauncherCommand.kCommand_SwitchEnhancerKey:
                        {
                            // Same 16-byte, four-int layout as kCommand_HideKey.
                            int[] switchEnhancerKey = new int[4];
                            if (!HasPayload(copyData, switchEnhancerKey.Length * sizeof(int)))
                            {
                                break;
                            }
                            Marshal.Copy(copyData.lpData, switchEnhancerKey, 0, switchEnhancerKey.Length);
                            nhConfigWindow.appParameters.SwitchEnhancerKey = switchEnhancerKey;
                        }
                        break;

                    case ENhLauncherCommand.kCommand_LanguageChanged:
                        {
                            // The language is read back from the launcher, not from the payload.
                            // Labels bound with SetResourceReference then pick up the strings of
                            // the new dictionary.
                            ELanguage language = NhLauncher.GetCurrentLanguage();
                            NhBaseConfig.NhBaseConfig.SetLanguageResourceDictionary(language);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // The raw dwData goes into the log line, so even an unknown command id can be
                // traced.
                App.LogToFile("Unknown Error on command " + copyData.dwData + ": " + ex.Message);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Rejects a null payload pointer and any payload shorter than the bytes about to be read.
        /// Longer payloads pass and the extra bytes are ignored; for example, 20 bytes passes the
        /// 16-byte check for four ints.
        /// </summary>
        private static bool HasPayload(Win32API.COPYDATASTRUCT copyData, int size)
        {
            return copyData.lpData != IntPtr.Zero && copyData.cbData >= size;
        }

        private void WindowUnloaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Child windows are closed before the parameters they share are saved.
            if (_aboutWindow != null)
            {
                _aboutWindow.Close();
            }
            if (_presetLinkingWindow1 != null)
            {
                _presetLinkingWindow1.Close();
            }
            if (_presetLinkingWindow2 != null)
            {
                _presetLinkingWindow2.Close();
            }
            if (_presetLinkingWindow3 != null)
            {
                _presetLinkingWindow3.Close();
            }
            if (_presetLinkingWindow4 != null)
            {
                _presetLinkingWindow4.Close();
            }
            if (_advanceWindow != null)
            {
                _advanceWindow.Close();
            }

            // A window that never finished loading has no parameters to save and no display to
            // stop.
            if (windowHasBeenLoaded)
            {
                App.SerializeToXML(appParameters);
                // The display only exists when the UI-mode setup in WindowLoaded ran.
                if (m_updateSonicMapperDisplayTimer != null)
                {
                    // The timer is stopped before the native client is stopped and released, so no
                    // later tick can use the handle.
                    m_updateSonicMapperDisplayTimer.Stop();
                    SonicMapperDisplay.Stop(_pGFXClient);
                    SonicMapperDisplay.Uninit(_pGFXClient);
                }
            }
        }

        private void _minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void _close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void ExpandButton_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than Visible, Hidden included, becomes Visible on the next click.
            if (AdvancedSonicMapperGrid.Visibility == Visibility.Visible)
            {
                AdvancedSonicMapperGrid.Visibility = Visibility.Collapsed;
                return;
            }
            AdvancedSonicMapperGrid.Visibility = Visibility.Visible;
        }

        private void _aboutWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            _aboutWindow = null;
        }

        private void ButtonOpenAdvance_Click(object sender, RoutedEventArgs e)
        {
            // Reuses an open Advanced window that shares the same Parameters object, and restores
            // it if it was minimized.
            if (_advanceWindow == null)
            {
                _advanceWindow = new SonicMapperAdvanceWindow(appParameters);
                _advanceWindow.Unloaded += new RoutedEventHandler(_advanceWindow_Unloaded);
            }
            _advanceWindow.Show();
            _advanceWindow.Activate();
            _advanceWindow.WindowState = WindowState.Normal;
        }

        private void _advanceWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            _advanceWindow = null;
        }

        private void ButtonOpenAppDetection_Click1(object sender, RoutedEventArgs e)
        {
            // Each of the four buttons opens a link window for its own preset slot with the shared
            // GamesManager. Only one instance per slot exists at a time.
            if (_presetLinkingWindow1 == null)
            {
                _presetLinkingWindow1 = new PresetLinkWindow(appParameters.PresetManager.Preset1, appParameters.GamesManager);
                _presetLinkingWindow1.Unloaded += new RoutedEventHandler(_presetLinkingWindow_Unloaded1);
            }
            _presetLinkingWindow1.Show();
            _presetLinkingWindow1.Activate();
        }

        private void _presetLinkingWindow_Unloaded1(object sender, RoutedEventArgs e)
        {
            _presetLinkingWindow1 = null;
        }

        private void ButtonOpenAppDetection_Click2(object sender, RoutedEventArgs e)
        {
            // Same as ButtonOpenAppDetection_Click1, for slot 2.
            if (_presetLinkingWindow2 == null)
            {
                _presetLinkingWindow2 = new PresetLinkWindow(appParameters.PresetManager.Preset2, appParameters.GamesManager);
                _presetLinkingWindow2.Unloaded += new RoutedEventHandler(_presetLinkingWindow_Unloaded2);
            }
            _presetLinkingWindow2.Show();
            _presetLinkingWindow2.Activate();
        }

        private void _presetLinkingWindow_Unloaded2(object sender, RoutedEventArgs e)
        {
            _presetLinkingWindow2 = null;
        }

        private void ButtonOpenAppDetection_Click3(object sender, RoutedEventArgs e)
        {
            // Same as ButtonOpenAppDetection_Click1, for slot 3.
            if (_presetLinkingWindow3 == null)
            {
                _presetLinkingWindow3 = new PresetLinkWindow(appParameters.PresetManager.Preset3, appParameters.GamesManager);
                _presetLinkingWindow3.Unloaded += new RoutedEventHandler(_presetLinkingWindow_Unloaded3);
            }
            _presetLinkingWindow3.Show();
            _presetLinkingWindow3.Activate();
        }

        private void _presetLinkingWindow_Unloaded3(object sender, RoutedEventArgs e)
        {
            _presetLinkingWindow3 = null;
        }

        private void ButtonOpenAppDetection_Click4(object sender, RoutedEventArgs e)
        {
            // Same as ButtonOpenAppDetection_Click1, for slot 4.
            if (_presetLinkingWindow4 == null)
            {
                _presetLinkingWindow4 = new PresetLinkWindow(appParameters.PresetManager.Preset4, appParameters.GamesManager);
                _presetLinkingWindow4.Unloaded += new RoutedEventHandler(_presetLinkingWindow_Unloaded4);
            }
            _presetLinkingWindow4.Show();
            _presetLinkingWindow4.Activate();
        }

        private void _presetLinkingWindow_Unloaded4(object sender, RoutedEventArgs e)
        {
            _presetLinkingWindow4 = null;
        }

        private void Preset1_Checked(object sender, RoutedEventArgs e)
        {
            // Makes the slot's preset active and refreshes the enhancer radios under
            // UpdatingDisplay. It then checks Enhancer1Radio outside that guard, so if that radio
            // was unchecked, its Checked handler turns Enhancer1 on for the new preset before
            // ActivateActivePreset applies it.
            appParameters.ActivePresetID = appParameters.PresetManager.Preset1.ID;
            UpdateEnhancerDisplay();
            Enhancer1Radio.IsChecked = true;
            ActivateActivePreset();
        }

        private void Preset2_Checked(object sender, RoutedEventArgs e)
        {
            // Same steps as Preset1_Checked, for slot 2.
            appParameters.ActivePresetID = appParameters.PresetManager.Preset2.ID;
            UpdateEnhancerDisplay();
            Enhancer1Radio.IsChecked = true;
            ActivateActivePreset();
        }

        private void Preset3_Checked(object sender, RoutedEventArgs e)
        {
            // Same steps as Preset1_Checked, for slot 3.
            appParameters.ActivePresetID = appParameters.PresetManager.Preset3.ID;
            UpdateEnhancerDisplay();
            Enhancer1Radio.IsChecked = true;
            ActivateActivePreset();
        }

        private void Preset4_Checked(object sender, RoutedEventArgs e)
        {
            // Same steps as Preset1_Checked, for slot 4.
            appParameters.ActivePresetID = appParameters.PresetManager.Preset4.ID;
            UpdateEnhancerDisplay();
            Enhancer1Radio.IsChecked = true;
            ActivateActivePreset();
        }

        /// <summary>
        /// Does nothing when the parameters, the preset manager or the active preset is missing.
        /// Otherwise it passes the UseEnhancerColor flag to the active preset's UpdateEnhancer.
        /// </summary>
        private void ActivateActivePreset()
        {
            if (appParameters != null && appParameters.PresetManager != null)
            {
                Preset preset = appParameters.PresetManager.GetPresetFromID(appParameters.ActivePresetID);
                if (preset != null)
                {
                    preset.UpdateEnhancer(appParameters.UseEnhancerColor);
                }
            }
        }

        /// <summary>
        /// Writes only on a real change, so syncing the check box from the stored value in
        /// WindowLoaded leaves the flag as it was.
        /// </summary>
        private void ApplicationDetection_Checked(object sender, RoutedEventArgs e)
        {
            if (!appParameters.GameDetectionActivated)
            {
                appParameters.GameDetectionActivated = true;
            }
        }

        private void ApplicationDetection_Unchecked(object sender, RoutedEventArgs e)
        {
            if (appParameters.GameDetectionActivated)
            {
                appParameters.GameDetectionActivated = false;
            }
        }

        /// <summary>
        /// Used at load time. It checks the radio of whichever non-null slot has the active ID.
        /// When no slot matches, no radio changes.
        /// </summary>
        private void UpdatePresetSelection()
        {
            if (appParameters != null && appParameters.PresetManager != null)
            {
                if (appParameters.PresetManager.Preset1 != null && appParameters.PresetManager.Preset1.ID == appParameters.ActivePresetID)
                {
                    Preset1.IsChecked = true;
                }
                if (appParameters.PresetManager.Preset2 != null && appParameters.PresetManager.Preset2.ID == appParameters.ActivePresetID)
                {
                    Preset2.IsChecked = true;
                }
                if (appParameters.PresetManager.Preset3 != null && appParameters.PresetManager.Preset3.ID == appParameters.ActivePresetID)
                {
                    Preset3.IsChecked = true;
                }
                if (appParameters.PresetManager.Preset4 != null && appParameters.PresetManager.Preset4.ID == appParameters.ActivePresetID)
                {
                    Preset4.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Used after launcher commands change the active preset. Besides checking the matching
        /// preset radio it refreshes the enhancer radios, and it does nothing when the active ID
        /// resolves to no preset.
        /// </summary>
        private void UpdatePresetDisplay()
        {
            if (appParameters != null && appParameters.PresetManager != null)
            {
                Preset preset = appParameters.PresetManager.GetPresetFromID(appParameters.ActivePresetID);
                if (preset != null)
                {
                    if (preset.ID == appParameters.PresetManager.Preset1.ID)
                    {
                        Preset1.IsChecked = true;
                    }
                    if (preset.ID == appParameters.PresetManager.Preset2.ID)
                    {
                        Preset2.IsChecked = true;
                    }
                    if (preset.ID == appParameters.PresetManager.Preset3.ID)
                    {
                        Preset3.IsChecked = true;
                    }
                    if (preset.ID == appParameters.PresetManager.Preset4.ID)
                    {
                        Preset4.IsChecked = true;
                    }
                    UpdateEnhancerDisplay();
                }
            }
        }

        private void UpdateEnhancerDisplay()
        {
            // Raised for the whole pass, so the IsChecked writes below do not feed back into the
            // preset. It is lowered at the end even when no preset is found.
            UpdatingDisplay = true;
            if (appParameters != null && appParameters.PresetManager != null)
            {
                Preset preset = appParameters.PresetManager.GetPresetFromID(appParameters.ActivePresetID);
                if (preset != null)
                {
                    // Hidden keeps a missing slot's layout space, so the other radios stay in
                    // place. A present slot gets its State, a name tooltip and an image
                    // background, all looked up by resource key.
                    if (preset.Enhancer4 == null)
                    {
                        Enhancer4Radio.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        Enhancer4Radio.Visibility = Visibility.Visible;
                        Enhancer4Radio.IsChecked = preset.Enhancer4.State;
                        Enhancer4Radio.SetResourceReference(FrameworkElement.ToolTipProperty, preset.Enhancer4.Name);
                        Enhancer4Radio.SetResourceReference(Control.BackgroundProperty, preset.Enhancer4.ImageName);
                    }

                    if (preset.Enhancer3 == null)
                    {
                        Enhancer3Radio.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        Enhancer3Radio.Visibility = Visibility.Visible;
                        Enhancer3Radio.IsChecked = preset.Enhancer3.State;
                        Enhancer3Radio.SetResourceReference(FrameworkElement.ToolTipProperty, preset.Enhancer3.Name);
                        Enhancer3Radio.SetResourceReference(Control.BackgroundProperty, preset.Enhancer3.ImageName);
                    }

                    if (preset.Enhancer2 == null)
                    {
                        Enhancer2Radio.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        Enhancer2Radio.Visibility = Visibility.Visible;
                        Enhancer2Radio.IsChecked = preset.Enhancer2.State;
                        Enhancer2Radio.SetResourceReference(FrameworkElement.ToolTipProperty, preset.Enhancer2.Name);
                        Enhancer2Radio.SetResourceReference(Control.BackgroundProperty, preset.Enhancer2.ImageName);
                    }

                    if (preset.Enhancer1 == null)
                    {
                        Enhancer1Radio.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        Enhancer1Radio.Visibility = Visibility.Visible;
                        Enhancer1Radio.IsChecked = preset.Enhancer1.State;
                        Enhancer1Radio.SetResourceReference(FrameworkElement.ToolTipProperty, preset.Enhancer1.Name);
                        Enhancer1Radio.SetResourceReference(Control.BackgroundProperty, preset.Enhancer1.ImageName);
                    }
                }
            }
            UpdatingDisplay = false;
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            if (_aboutWindow == null)
            {
                _aboutWindow = new SonicMapperAboutWindow();
                _aboutWindow.Unloaded += new RoutedEventHandler(_aboutWindow_Unloaded);
            }
            _aboutWindow.WindowState = WindowState.Normal;
            _aboutWindow.Show();
            _aboutWindow.Activate();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Maps id 1 to 4 to a radio and its highlight. Any other id keeps the defaults, so id 5,
        /// for example, collapses Enhancer1Highlight.
        /// </summary>
        private void UpdateHighlightEnhancer(int id)
        {
            bool isChecked = false;
            UIElement highlight = Enhancer1Highlight;
            switch (id)
            {
                case 1:
                    isChecked = Enhancer1Radio.IsChecked.Value;
                    highlight = Enhancer1Highlight;
                    break;
                case 2:
                    isChecked = Enhancer2Radio.IsChecked.Value;
                    highlight = Enhancer2Highlight;
                    break;
                case 3:
                    isChecked = Enhancer3Radio.IsChecked.Value;
                    highlight = Enhancer3Highlight;
                    break;
                case 4:
                    isChecked = Enhancer4Radio.IsChecked.Value;
                    highlight = Enhancer4Highlight;
                    break;
            }

            if (isChecked)
            {
                highlight.Visibility = Visibility.Visible;
                return;
            }
            highlight.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A user check turns the enhancer on, takes GainState from EnableAudioFiltering and
        /// reapplies the preset. The highlight is refreshed in every case, display refreshes
        /// included.
        /// </summary>
        private void Enhancer1Radio_Checked(object sender, RoutedEventArgs e)
        {
            if (!UpdatingDisplay)
            {
                if (appParameters != null && appParameters.PresetManager != null)
                {
                    Preset preset = appParameters.PresetManager.GetPresetFromID(appParameters.ActivePresetID);
                    if (preset != null && preset.Enhancer1 != null)
                    {
                        preset.Enhancer1.State = true;
                        preset.Enhancer1.GainState = appParameters.EnableAudioFiltering;
                    }
                }
                ActivateActivePreset();
            }
            UpdateHighlightEnhancer(1);
        }

        /// <summary>
        /// Same as Enhancer1Radio_Checked, for slot 2.
        /// </summary>
        private void Enhancer2Radio_Checked(object sender, RoutedEventArgs e)
        {
            if (!UpdatingDisplay)
            {
                if (appParameters != null && appParameters.PresetManager != null)
                {
                    Preset preset = appParameters.PresetManager.GetPresetFromID(appParameters.ActivePresetID);
                    if (preset != null && preset.Enhancer2 != null)
                    {
                        preset.Enhancer2.State = true;
                        preset.Enhancer2.GainState = appParameters.EnableAudioFiltering;
                    }
                }
                ActivateActivePreset();
            }
            UpdateHighlightEnhancer(2);
        }

        /// <summary>
        /// Same as Enhancer1Radio_Checked, for slot 3.
        /// </summary>
        private void Enhancer3Radio_Checked(object sender, RoutedEventArgs e)
        {
            if (!UpdatingDisplay)
            {
                if (appParameters != null && appParameters.PresetManager != null)
                {
                    Preset preset = appParameters.PresetManager.GetPresetFromID(appParameters.ActivePresetID);
                    if (preset != null && preset.Enhancer3 != null)
                    {
                        preset.Enhancer3.State = true;
                        preset.Enhancer3.GainState = appParameters.EnableAudioFiltering;
                    }
                }
                ActivateActivePreset();
            }
            UpdateHighlightEnhancer(3);
        }

        /// <summary>
        /// Same as Enhancer1Radio_Checked, for slot 4.
        /// </summary>
        private void Enhancer4Radio_Checked(object sender, RoutedEventArgs e)
        {
            if (!UpdatingDisplay)
            {
                if (appParameters != null && appParameters.PresetManager != null)
                {
                    Preset preset = appParameters.PresetManager.GetPresetFromID(appParameters.ActivePresetID);
                    if (preset != null && preset.Enhancer4 != null)
                    {
                        preset.Enhancer4.State = true;
                        preset.Enhancer4.GainState = appParameters.EnableAudioFiltering;
                    }
                }
                ActivateActivePreset();
            }
            UpdateHighlightEnhancer(4);
        }

        /// <summary>
        /// A user uncheck turns both State and GainState off, whatever the filtering flag says,
        /// then reapplies the preset.
        /// </summary>
        private void Enhancer1Radio_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!UpdatingDisplay)
            {
                if (appParameters != null && appParameters.PresetManager != null)
                {
                    Preset preset = appParameters.PresetManager.GetPresetFromID(appParameters.ActivePresetID);
                    if (preset != null && preset.Enhancer1 != null)
                    {
                        preset.Enhancer1.State = false;
                        preset.Enhancer1.GainState = false;
                    }
                }
                ActivateActivePreset();
            }
            UpdateHighlightEnhancer(1);
        }

        /// <summary>
        /// Same as Enhancer1Radio_Unchecked, for slot 2.
        /// </summary>
        private void Enhancer2Radio_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!UpdatingDisplay)
            {
                if (appParameters != null && appParameters.PresetManager != null)
                {
                    Preset preset = appParameters.PresetManager.GetPresetFromID(appParameters.ActivePresetID);
                    if (preset != null && preset.Enhancer2 != null)
                    {
                        preset.Enhancer2.State = false;
                        preset.Enhancer2.GainState = false;
                    }
                }
                ActivateActivePreset();
            }
            UpdateHighlightEnhancer(2);
        }

        /// <summary>
        /// Same as Enhancer1Radio_Unchecked, for slot 3.
        /// </summary>
        private void Enhancer3Radio_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!UpdatingDisplay)
            {
                if (appParameters != null && appParameters.PresetManager != null)
                {
                    Preset preset = appParameters.PresetManager.GetPresetFromID(appParameters.ActivePresetID);
                    if (preset != null && preset.Enhancer3 != null)
                    {
                        preset.Enhancer3.State = false;
                        preset.Enhancer3.GainState = false;
                    }
                }
                ActivateActivePreset();
            }
            UpdateHighlightEnhancer(3);
        }

        /// <summary>
        /// Same as Enhancer1Radio_Unchecked, for slot 4.
        /// </summary>
        private void Enhancer4Radio_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!UpdatingDisplay)
            {
                if (appParameters != null && appParameters.PresetManager != null)
                {
                    Preset preset = appParameters.PresetManager.GetPresetFromID(appParameters.ActivePresetID);
                    if (preset != null && preset.Enhancer4 != null)
                    {
                        preset.Enhancer4.State = false;
                        preset.Enhancer4.GainState = false;
                    }
                }
                ActivateActivePreset();
            }
            UpdateHighlightEnhancer(4);
        }
    }
}
