/*
 * Shows frames from a native SonicMapperDisplay client in FakeScreenImage and lets the user pick
 * one of three HUD placeholders on the canvas. When the control loads, Initialize starts the
 * client, sends it a background image and makes a Bgra32 WriteableBitmap the image's source. It
 * then starts an 80 ms DispatcherTimer that copies the client's current frame into that bitmap.
 * The placeholders are given a skin path and share one selection handler: selecting one deselects
 * the others, and a placeholder whose State is false hands selection to the next one whose State
 * is true. Uninitialize runs on Unloaded or dispatcher shutdown, and _isInitialized makes it take
 * effect once per Initialize.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SonicRadar3
{
    /// <summary>
    /// Interaction logic for HUDDisplay.xaml
    /// </summary>
    public partial class HUDDisplay : UserControl, INotifyPropertyChanged
    {
        public HUDDisplay()
        {
            InitializeComponent();
        }

        private void HUDDisplay_Loaded(object sender, RoutedEventArgs e)
        {
            // Setup waits for Loaded because SetBackground needs a PresentationSource for
            // FakeScreenImage, and one exists only once the control is in a window's visual tree.
            Initialize();
        }

        private void HUDDisplay_Unloaded(object sender, RoutedEventArgs e)
        {
            // Dispatcher shutdown may also call Uninitialize, so a second call finds
            // _isInitialized false and does nothing.
            Uninitialize();
        }

        private void HUDDisplay_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void HUDDisplay_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void HUDDisplay_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void HUDDisplay_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void HUDDisplay_MouseLeave(object sender, MouseEventArgs e)
        {
            // A null Cursor makes the control fall back to the cursor inherited from its parent.
            this.Cursor = null;
        }

        private void SetCursor_Aim()
        {
        }

        private void SetCursor_Move()
        {
        }

        public void InitializeSMDisplayClient()
        {
            // The handle from Init is kept in _pGfxClient and passed to every later
            // SonicMapperDisplay call, so this must run before SetBackground and before the timer
            // starts.
            _pGfxClient = SonicMapperDisplay.Init(false);
            SonicMapperDisplay.Start(_pGfxClient);
        }

        private void SetBackground(string szBgPath)
        {
            // The buffer is sized from the image's layout size at 4 bytes per pixel; for 640×480
            // that is 2560 bytes per line and 1,228,800 bytes.
            int height = (int)FakeScreenImage.Height;
            int width = (int)FakeScreenImage.Width;
            int NbBytePerLine = width * 4;
            int NbBytes = height * NbBytePerLine;

            System.Windows.Interop.HwndSource V3DDisplayHwndSource = (System.Windows.Interop.HwndSource)PresentationSource.FromVisual(FakeScreenImage);
            // The native client targets the window handle that hosts FakeScreenImage, with the
            // same size as the buffer.
            SonicMapperDisplay.SetTarget(_pGfxClient, V3DDisplayHwndSource.Handle, IntPtr.Zero, width, height);

            try
            {
                byte[] imageBytes  = new byte[NbBytes];
                // Marshal.SizeOf of a byte is 1, so arraySizeBytes equals NbBytes; a zero width or
                // height makes imageBytes[0] throw, and the catch ends the method without setting
                // a background.
                int arraySizeBytes = Marshal.SizeOf(imageBytes[0]) * imageBytes.Length;

                IntPtr pLockedArray = Marshal.AllocHGlobal(arraySizeBytes);

                if (szBgPath == null)
                {
                    // With no path the array stays zero except the fourth byte of each pixel, the
                    // alpha byte in Bgra32 order, which gives opaque black.
                    for (int i = 0; i < NbBytes; i = i + 4)
                    {
                        imageBytes[i + 3] = 255;
                    }
                }
                else
                {
                    BitmapImage bg = new BitmapImage();
                    bg.BeginInit();
                    // The application pack authority needs a path that starts with "/", as
                    // _backgroundPath does.
                    string bgUri = "pack://application:,,," + szBgPath;

                    bg.UriSource = new Uri(bgUri);
                    // Decoding straight to the control's size lets CopyPixels fill the array with
                    // one row every NbBytePerLine bytes.
                    bg.DecodePixelWidth = width;
                    bg.DecodePixelHeight = height;
                    bg.EndInit();
                    bg.CopyPixels(imageBytes, NbBytePerLine, 0);
                }

                // The native call takes a pointer, so the managed bytes are copied into unmanaged
                // memory first.
                Marshal.Copy(imageBytes, 0, pLockedArray, arraySizeBytes);

                SonicMapperDisplay.SetBackground(_pGfxClient, pLockedArray, width, height);

                // The unmanaged buffer is released as soon as SetBackground returns, so it is
                // valid only for the length of that call.
                Marshal.FreeHGlobal(pLockedArray);
            }
            catch(Exception e){}
        }

        /// <summary>
        /// All three placeholders get the same store path, so they always show the same skin.
        /// </summary>
        private void UpdateCurrentSkinId(string skinStorePath)
        {
            EnhancerPlaceHolder.UpdateCurrentSkinIndex(skinStorePath);
            RadarPlaceHolder.UpdateCurrentSkinIndex(skinStorePath);
            Cursor3DPlaceHolder.UpdateCurrentSkinIndex(skinStorePath);
        }

        /// <summary>
        /// This method must be called when initializing the UserControl
        /// </summary>
        private void Initialize()
        {
            int height = (int)FakeScreenImage.Height;
            int width = (int)FakeScreenImage.Width;

            // Initialise SM Display
            InitializeSMDisplayClient();
            // Must follow InitializeSMDisplayClient, because SetBackground uses _pGfxClient.
            SetBackground(_backgroundPath);
           
            // The bitmap matches the size and 4-byte pixel layout that the tick handler writes
            // into it.
            _smDisplayImage = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
            FakeScreenImage.Source = _smDisplayImage;
            FakeScreenImage.UpdateLayout();
            FakeScreenImage.InvalidateVisual();

            _updateSonicMapperDisplayTimer = new DispatcherTimer();
            _updateSonicMapperDisplayTimer.Tick += updateSonicMapperDisplayTimer_Tick;
            // 80 ms gives about 12.5 frames per second; DispatcherTimer ticks run on the UI
            // thread, so the tick handler can write to the bitmap directly.
            _updateSonicMapperDisplayTimer.Interval = new TimeSpan(0,0,0,0, 80);
            _updateSonicMapperDisplayTimer.Start();

            // Initialize PlaceHolders
            EnhancerPlaceHolder.Init(myCanvas, HUDType.Enhancer);
            RadarPlaceHolder.Init(myCanvas, HUDType.Radar);
            Cursor3DPlaceHolder.Init(myCanvas, HUDType.Pointer3D);

            // The first skin of the store is used until a skin is set.
            if (CurrentSkin != null)
            {
                UpdateCurrentSkinId(CurrentSkin.StorePath);
            }
            else
            {
                UpdateCurrentSkinId("Skins.Skin[0]");
            }

            // The array order Radar, Enhancer, Cursor3D sets the order in which selection is
            // handed on when a placeholder's State is false.
            _hudPlaceHolderList[0] = RadarPlaceHolder;
            _hudPlaceHolderList[1] = EnhancerPlaceHolder;
            _hudPlaceHolderList[2] = Cursor3DPlaceHolder;

            // Handlers are attached after the array is filled because the handler walks the array;
            // setting RadarPlaceHolder.IsSelected next then runs the handler and makes Radar
            // current.
            EnhancerPlaceHolder.IsSelectedChanged += HUDPlaceHolder_IsSelectedChanged;
            RadarPlaceHolder.IsSelectedChanged += HUDPlaceHolder_IsSelectedChanged;
            Cursor3DPlaceHolder.IsSelectedChanged += HUDPlaceHolder_IsSelectedChanged;

            RadarPlaceHolder.IsSelected = true;

            // Covers an application exit in which Unloaded is not raised.
            this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
            _isInitialized = true;
        }

        /// <summary>
        /// Uses the sender's State to decide between taking the selection and passing it on; a
        /// placeholder with State true being deselected changes nothing here.
        /// </summary>
        private void HUDPlaceHolder_IsSelectedChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            HUDPlaceHolder placeHolder = sender as HUDPlaceHolder;

            if (placeHolder != null)
            {
                if (placeHolder.State == true)
                {
                    if (placeHolder.IsSelected == true)
                    {
                        CurrentHUDPlaceHolder = placeHolder;
                        foreach (var plch in _hudPlaceHolderList)
                        {
                            // The others are deselected while State is true and IsSelected is
                            // false, so if this raises their own IsSelectedChanged the handler
                            // leaves them alone.
                            if (plch != CurrentHUDPlaceHolder)
                                plch.IsSelected = false;
                        }
                    }
                }
                else
                {
                    bool someOneSelected = false;
                    // The next two slots are tried in wrap-around order; if Enhancer (index 1) is
                    // the sender, index 2 then index 0 are checked, and the first with State true
                    // is selected, which can re-enter this handler to make it current.
                    int index = Array.IndexOf(_hudPlaceHolderList, placeHolder);
                    for (int i = 1; i <= 2; i++)
                    {
                        var plch = _hudPlaceHolderList[(index + i) % 3];
                        if (plch.State == true)
                        {
                            someOneSelected = true;
                            plch.IsSelected = true;
                            break;
                        }
                    }
                    if (!someOneSelected)
                    {
                        // No placeholder has State true, so nothing is current.
                        CurrentHUDPlaceHolder = null;
                    }
                }
            }
        }

        /// <summary>
        /// This method must be called when uninitalizing the UserControl
        /// </summary>
        private void Uninitialize()
        {
            if (_isInitialized)
            {
                // The timer stops first so that no tick reaches the client after Stop and Uninit.
                _updateSonicMapperDisplayTimer.Stop();
                SonicMapperDisplay.Stop(_pGfxClient);
                SonicMapperDisplay.Uninit(_pGfxClient);

                RadarPlaceHolder.Uninit();
                EnhancerPlaceHolder.Uninit();
                Cursor3DPlaceHolder.Uninit();

                _isInitialized = false;
            }
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            Uninitialize();
        }


        /// <summary>
        /// Fetches a frame in two steps: one call asks for the byte count, then a buffer of that
        /// size is filled along with the frame's width and height.
        /// </summary>
        private void updateSonicMapperDisplayTimer_Tick(object sender, EventArgs e)
        {
            int arraySizeBytes = 0;
            int width = 0;
            int height = 0;

            SonicMapperDisplay.GetCurrentImageBytes(_pGfxClient, ref arraySizeBytes);

            // A size of zero or less means there is no frame to show, and the bitmap keeps its
            // previous contents.
            if (arraySizeBytes <= 0)
                return;

            byte[] currentImageBytes = new byte[arraySizeBytes];

            IntPtr pLockedArray = Marshal.AllocHGlobal(Marshal.SizeOf(currentImageBytes[0]) * currentImageBytes.Length);

            SonicMapperDisplay.GetCurrentImage(_pGfxClient, ref width, ref height, pLockedArray);

            // The stride is width*4, so a 640×480 frame fills 2560 bytes per row and 1,228,800
            // bytes in all, and it must fit inside the bitmap made in Initialize.
            _smDisplayImage.WritePixels(new Int32Rect(0, 0, width, height), pLockedArray, arraySizeBytes, width * 4, 0, 0);

            Marshal.FreeHGlobal(pLockedArray);

            FakeScreenImage.Source = _smDisplayImage;
        }

        // ****************************** //
        // DEPENDENCY PROPERTIES          //
        // ****************************** //

        public static readonly DependencyProperty IsPreviewModeProperty = DependencyProperty.Register(

                                     "IsPreviewMode",                            // Property Name
                                     typeof(bool),                               // Property Type
                                     typeof(HUDDisplay),                         // Dependency object.
                                     new PropertyMetadata(OnIsPreviewModePropertyChanged) // Property Metadata

                                     );

        public bool IsPreviewMode
        {
            get
            {
                return (bool)GetValue(IsPreviewModeProperty);
            }
            set
            {
                SetValue(IsPreviewModeProperty, value);
            }
        }

        private static void OnIsPreviewModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HUDDisplay hudDisplay = (HUDDisplay)d;
            bool isPreviewMode = hudDisplay.IsPreviewMode;
        }



        public static readonly DependencyProperty CurrentHUDPlaceHolderProperty = DependencyProperty.Register(

                                    "CurrentHUDPlaceHolder",                         // Property Name
                                     typeof(HUDPlaceHolder),                           // Property Type
                                     typeof(HUDDisplay),                               // Dependency object.
                                     new PropertyMetadata(OnCurrentHUDPlaceHolderChanged) // Property Metadata

                                     );

        /// <summary>
        /// Set by the selection handler and null when no placeholder can take the selection.
        /// </summary>
        public HUDPlaceHolder CurrentHUDPlaceHolder
        {
            get
            {
                return (HUDPlaceHolder)GetValue(CurrentHUDPlaceHolderProperty);
            }
            set
            {
                SetValue(CurrentHUDPlaceHolderProperty, value);
            }
        }

        private static void OnCurrentHUDPlaceHolderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HUDDisplay hudDisplay = (HUDDisplay)d;
        }



        public static readonly DependencyProperty CurrentSkinProperty = DependencyProperty.Register(

                                     "CurrentSkin",                         // Property Name
                                     typeof(SkinInfo),                              // Property Type
                                     typeof(HUDDisplay),                           // Dependency object.
                                     new PropertyMetadata(OnCurrentSkinChanged)  // Property Metadata

                                     );

        public SkinInfo CurrentSkin
        {
            get
            {
                return (SkinInfo)GetValue(CurrentSkinProperty);
            }
            set
            {
                SetValue(CurrentSkinProperty, value);
            }
        }

        private static void OnCurrentSkinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HUDDisplay hudDisplay = (HUDDisplay)d;
            SkinInfo currSkin = (SkinInfo)e.NewValue;
            // Before initialization the placeholders have not been set up; Initialize reads
            // CurrentSkin itself, so the skin is not lost.
            if (hudDisplay._isInitialized && currSkin != null)
            {
                hudDisplay.UpdateCurrentSkinId(currSkin.StorePath);
            }
        }

        // ****************************** //
        // FIELDS                         //
        // ****************************** //

        private IntPtr _pGfxClient = IntPtr.Zero;

        /// <summary>
        /// Created in Initialize and rewritten on every timer tick.
        /// </summary>
        private WriteableBitmap _smDisplayImage;

        private DispatcherTimer _updateSonicMapperDisplayTimer;

        /// <summary>
        /// Set at the end of Initialize and cleared by Uninitialize; it guards both teardown and
        /// skin updates.
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Resolved against the application pack URI in SetBackground.
        /// </summary>
        private const string _backgroundPath = "/Resources/Images/GameBackgrounds/SkinBG_Default.png";
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        #endregion

        /// <summary>
        /// Indices 0, 1 and 2 hold Radar, Enhancer and Cursor3D, in that order, once Initialize has
        /// run.
        /// </summary>
        private HUDPlaceHolder[] _hudPlaceHolderList = new HUDPlaceHolder[3];
    }
}
