/*
 * Edits the advanced overlay settings held in a Parameters object: smoothness, opacity, on-screen
 * position, seven keyboard shortcuts, bar model and shape, bar opacity and bar color. Setting
 * changes are pushed straight to NhLauncher, or to Parameters.ActiveSmoothness, so the overlay
 * previews them while the window keeps its own working values in fields. SaveAdvancedParameters
 * copies those fields into Parameters on OK, Apply, the close button and any close not flagged as
 * Cancel. Cancel instead calls ResetAdvancedParameters, which resends the stored Parameters values
 * to the launcher. Shortcut recording starts in a record toggle's Checked handler, receives keys
 * through SetCurrentShortcut and ends in ApplyCurrentShortcut, which also removes the shortcut
 * from any other action that already used it.
 */
namespace PellaRen
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using NhBaseConfig;
    using NahimicSettingsWPFControls;

    public partial class SonicMapperAdvanceWindow
    {
        /// <summary>
        /// Sliders run 0 to 100 while the stored values run 0 to 1, so a slider at 80 is stored as
        /// 0.8.
        /// </summary>
        const double kPercent = 100.0;
        /// <summary>
        /// Opacity used by the parameterless constructor until WindowLoaded reads
        /// Parameters.Opacity.
        /// </summary>
        const double kDefaultOpacity = 0.8;

        Button _minimize;
        FrameworkElement _title;
        /// <summary>
        /// Set while the position thumb holds mouse capture; MouseMove only repositions the thumb
        /// while it is true.
        /// </summary>
        bool _isDragging;
        bool _isDemoPlaying;
        /// <summary>
        /// Set by Cancel just before Close so Window_Closed skips saving and instead restores
        /// UseEnhancerColor, which the color handlers write into Parameters immediately.
        /// </summary>
        bool _isCancel;
        Parameters _parameters;
        /// <summary>
        /// Overlay opacity in the range 0 to 1, copied to Parameters only on save.
        /// </summary>
        double _opacity;
        /// <summary>
        /// True while SetOpacity moves the slider, so Opacity_ValueChanged does not send the value
        /// back to the launcher.
        /// </summary>
        bool _isOpacityBlind;
        double _smoothness;
        /// <summary>
        /// Model sent to the launcher: radar or one of the geometric shapes.
        /// </summary>
        EModel _barModel;
        bool _isBarOpacityBlind;
        /// <summary>
        /// Target of the shortcut recording in progress: the box that shows it, the toggle that
        /// started it and the key array that SetCurrentShortcut overwrites in place.
        /// _currentKeyArray refers to one of the shortcut fields below, not a copy.
        /// </summary>
        TextBox _currentShortcutBox;
        ToggleButton _currentShortcutButton;
        int[] _currentKeyArray;
        NahimicAudioPlayer _audioPlayer;
        /// <summary>
        /// Overlay center as fractions of the screen preview canvas, each axis from 0 to 1.
        /// </summary>
        Point _position = new Point(0, 0);
        /// <summary>
        /// Shortcut arrays hold virtual-key codes with 0 for an unused slot; these four-slot
        /// defaults are replaced in WindowLoaded by clones of the Parameters arrays.
        /// </summary>
        int[] _hideKey = new int[4];
        int[] _opacityMinusKey = new int[4];
        int[] _opacityPlusKey = new int[4];
        int[] _switchOverlayPosKey = new int[4];
        int[] _adjustOverlaySizeKey = new int[4];
        int[] _switchEnhancerKey = new int[4];
        int[] _activateAudiodFilteringKey = new int[4];
        /// <summary>
        /// Last geometric shape chosen, kept while the radar model is active so
        /// GeometricTexture_Checked can return to it.
        /// </summary>
        EModel _geometricShape = EModel.kModel_Diamond;
        double _barOpacity = 0.8;
        bool _useEnhancerColor = true;
        /// <summary>
        /// UseEnhancerColor as it was when the window loaded; Cancel and ResetAdvancedParameters
        /// rely on it to restore the color mode.
        /// </summary>
        bool _oldValueOfUseEnhancerColor = true;
        /// <summary>
        /// Monochrome bar color as red, green, blue; after a palette click it refers to one of the
        /// RGBColor arrays below rather than a copy.
        /// </summary>
        int[] _barRGBColor = { 255, 255, 255 };
        /// <summary>
        /// Palette colors for Color1RadioButton to Color10RadioButton, matched by number in
        /// WindowLoaded and ColorPanel_Checked.
        /// </summary>
        int[] RGBColor1 = { 255, 255, 255 };
        int[] RGBColor2 = { 0, 0, 0 };
        int[] RGBColor3 = { 237, 28, 36 };
        int[] RGBColor4 = { 247, 148, 29 };
        int[] RGBColor5 = { 57, 181, 74 };
        int[] RGBColor6 = { 146, 39, 143 };
        int[] RGBColor7 = { 237, 20, 91 };
        int[] RGBColor8 = { 46, 49, 146 };
        int[] RGBColor9 = { 189, 171, 49 };
        int[] RGBColor10 = { 63, 60, 109 };

        public SonicMapperAdvanceWindow()
        {
            _opacity = kDefaultOpacity;
            _isOpacityBlind = false;
            _parameters = new Parameters();
            InitializeComponent();
        }

        /// <summary>
        /// Edits the given Parameters object directly; the parameterless constructor uses a fresh
        /// Parameters instead.
        /// </summary>
        public SonicMapperAdvanceWindow(Parameters parameters)
        {
            _parameters = parameters;
            InitializeComponent();
        }

        /// <summary>
        /// Fills the controls from Parameters. It runs on Loaded because the template parts and the
        /// canvas and thumb sizes used to place the position thumb are available only then.
        /// </summary>
        void WindowLoaded(object sender, RoutedEventArgs e)
        {
            //Hide texture selection.
            TextureStackPanel.Visibility = Visibility.Collapsed;
            GeometricTextureRadioButton.Visibility = Visibility.Collapsed;
            RadarTextureRadioButton.Visibility = Visibility.Collapsed;
            // Template parts may be absent, so each is wired only when found. IsCancel is turned
            // off so the Escape key does not trigger minimize.
            _minimize = (Button)Template.FindName("PART_Minimize", this);
            if (_minimize != null)
            {
                _minimize.IsCancel = false;
                _minimize.Click += _minimize_Click;
            }
            _title = (FrameworkElement)Template.FindName("PART_Title", this);
            if (_title != null)
            {
                _title.MouseLeftButtonDown += title_MouseLeftButtonDown;
            }
            
			//Smoothness
            _smoothness = _parameters.Smoothness;
            Smoothness.Value = _smoothness * kPercent;

            //Opacity
            _opacity = _parameters.Opacity;
            OpacitySlider.Value = _opacity * kPercent;
            
			//PositionOverlay
            SetSMThumbPosition(_parameters.Position);

			//Shortcuts (copies, so recording changes Parameters only on save)
            _hideKey = (int[])_parameters.HideKey.Clone();
            HideShowKey.Text = KeysToString(_hideKey);
            _opacityPlusKey = (int[])_parameters.OpacityPlusKey.Clone();
            RecordOpacityPlusKey.Text = KeysToString(_opacityPlusKey);
            _opacityMinusKey = (int[])_parameters.OpacityMinusKey.Clone();
            RecordOpacityMinusKey.Text = KeysToString(_opacityMinusKey);
            _switchOverlayPosKey = (int[])_parameters.SwitchOverlayPosKey.Clone();
            SwitchOverlayPosKey.Text = KeysToString(_switchOverlayPosKey);
            _adjustOverlaySizeKey = (int[])_parameters.AdjustOverlaySizeKey.Clone();
            AdjustOverlaySizeKey.Text = KeysToString(_adjustOverlaySizeKey);
            _switchEnhancerKey = (int[])_parameters.SwitchEnhancerKey.Clone();
            SwitchEnhancerKey.Text = KeysToString(_switchEnhancerKey);
            _activateAudiodFilteringKey = (int[])_parameters.ActivateAudiodFilteringKey.Clone();
            ActivateAudiodFilteringKey.Text = KeysToString(_activateAudiodFilteringKey);
            ResetHotkeysButton.Visibility = Visibility.Visible;

            //Load audio
            _audioPlayer = new NahimicAudioPlayer();
            // Lets the demo button return to its idle label when the player reports that audio
            // stopped.
            _audioPlayer.AudioStopped += NahimicAudioPlayer_AudioStopped;

            //Bar shape and radio buttons.
            _barModel = _parameters.BarModel;
            _geometricShape = _parameters.GeometricShape;
            // Shape buttons are checked before the texture buttons because a shape's Checked
            // handler sets _barModel to that shape; for the radar model RadarTextureRadioButton is
            // checked last so _barModel ends as radar. An unknown model throws, and an unknown
            // shape under radar checks no shape button.
            switch (_barModel)
            {
                case EModel.kModel_Radar:
                    switch (_geometricShape)
                    {
                        case EModel.kModel_Diamond:
                            DiamondShapeRadioButton.IsChecked = true;
                            break;

                        case EModel.kModel_Triangle:
                            TriangleShapeRadioButton.IsChecked = true;
                            break;

                        case EModel.kModel_Line:
                            LineShapeRadioButton.IsChecked = true;
                            break;
                    }
                    RadarTextureRadioButton.IsChecked = true;
                    break;

                case EModel.kModel_Diamond:
                    DiamondShapeRadioButton.IsChecked = true;
                    GeometricTextureRadioButton.IsChecked = true;
                    break;

                case EModel.kModel_Triangle:
                    TriangleShapeRadioButton.IsChecked = true;
                    GeometricTextureRadioButton.IsChecked = true;
                    break;

                case EModel.kModel_Line:
                    LineShapeRadioButton.IsChecked = true;
                    GeometricTextureRadioButton.IsChecked = true;
                    break;

                default:
                    throw new Exception("System Error : unknown Texture Model !");
            }

            //Bar color
            _barOpacity = _parameters.BarOpacity;
            BarOpacity.Value = _barOpacity * kPercent;
            _useEnhancerColor = _parameters.UseEnhancerColor;
            // Captured before the color buttons are checked, since their handlers overwrite
            // _useEnhancerColor and Parameters.UseEnhancerColor.
            _oldValueOfUseEnhancerColor = _parameters.UseEnhancerColor;
            // Not cloned: _barRGBColor shares the Parameters array until a palette click replaces
            // it.
            _barRGBColor = _parameters.BarRGBColor;
            // Each palette button is painted with its own color at full alpha.
            Color1RadioButton.Background = new SolidColorBrush(Color.FromArgb(255, (byte)RGBColor1[0], (byte)RGBColor1[1], (byte)RGBColor1[2]));
            Color2RadioButton.Background = new SolidColorBrush(Color.FromArgb(255, (byte)RGBColor2[0], (byte)RGBColor2[1], (byte)RGBColor2[2]));
            Color3RadioButton.Background = new SolidColorBrush(Color.FromArgb(255, (byte)RGBColor3[0], (byte)RGBColor3[1], (byte)RGBColor3[2]));
            Color4RadioButton.Background = new SolidColorBrush(Color.FromArgb(255, (byte)RGBColor4[0], (byte)RGBColor4[1], (byte)RGBColor4[2]));
            Color5RadioButton.Background = new SolidColorBrush(Color.FromArgb(255, (byte)RGBColor5[0], (byte)RGBColor5[1], (byte)RGBColor5[2]));
            Color6RadioButton.Background = new SolidColorBrush(Color.FromArgb(255, (byte)RGBColor6[0], (byte)RGBColor6[1], (byte)RGBColor6[2]));
            Color7RadioButton.Background = new SolidColorBrush(Color.FromArgb(255, (byte)RGBColor7[0], (byte)RGBColor7[1], (byte)RGBColor7[2]));
            Color8RadioButton.Background = new SolidColorBrush(Color.FromArgb(255, (byte)RGBColor8[0], (byte)RGBColor8[1], (byte)RGBColor8[2]));
            Color9RadioButton.Background = new SolidColorBrush(Color.FromArgb(255, (byte)RGBColor9[0], (byte)RGBColor9[1], (byte)RGBColor9[2]));
            Color10RadioButton.Background = new SolidColorBrush(Color.FromArgb(255, (byte)RGBColor10[0], (byte)RGBColor10[1], (byte)RGBColor10[2]));

            // Matching is by value and the first match wins; a color outside the palette leaves
            // every color button unchecked. Checking a color button runs ColorPanel_Checked, which
            // switches to monochrome mode, so the mode choice below reads
            // _oldValueOfUseEnhancerColor rather than the live fields.
            if (_barRGBColor[0] == RGBColor1[0] && _barRGBColor[1] == RGBColor1[1] && _barRGBColor[2] == RGBColor1[2])
            {
                Color1RadioButton.IsChecked = true;
            }

            else if (_barRGBColor[0] == RGBColor2[0] && _barRGBColor[1] == RGBColor2[1] && _barRGBColor[2] == RGBColor2[2])
            {
                Color2RadioButton.IsChecked = true;
            }

            else if (_barRGBColor[0] == RGBColor3[0] && _barRGBColor[1] == RGBColor3[1] && _barRGBColor[2] == RGBColor3[2])
            {
                Color3RadioButton.IsChecked = true;
            }

            else if (_barRGBColor[0] == RGBColor4[0] && _barRGBColor[1] == RGBColor4[1] && _barRGBColor[2] == RGBColor4[2])
            {
                Color4RadioButton.IsChecked = true;
            }

            else if (_barRGBColor[0] == RGBColor5[0] && _barRGBColor[1] == RGBColor5[1] && _barRGBColor[2] == RGBColor5[2])
            {
                Color5RadioButton.IsChecked = true;
            }

            else if (_barRGBColor[0] == RGBColor6[0] && _barRGBColor[1] == RGBColor6[1] && _barRGBColor[2] == RGBColor6[2])
            {
                Color6RadioButton.IsChecked = true;
            }

            else if (_barRGBColor[0] == RGBColor7[0] && _barRGBColor[1] == RGBColor7[1] && _barRGBColor[2] == RGBColor7[2])
            {
                Color7RadioButton.IsChecked = true;
            }

            else if (_barRGBColor[0] == RGBColor8[0] && _barRGBColor[1] == RGBColor8[1] && _barRGBColor[2] == RGBColor8[2])
            {
                Color8RadioButton.IsChecked = true;
            }

            else if (_barRGBColor[0] == RGBColor9[0] && _barRGBColor[1] == RGBColor9[1] && _barRGBColor[2] == RGBColor9[2])
            {
                Color9RadioButton.IsChecked = true;
            }

            else if (_barRGBColor[0] == RGBColor10[0] && _barRGBColor[1] == RGBColor10[1] && _barRGBColor[2] == RGBColor10[2])
            {
                Color10RadioButton.IsChecked = true;
            }
            
			//Choice between Enhancer and Monochromatic color
            if (_oldValueOfUseEnhancerColor)
            {
                EnhancerColorRadioButton.IsChecked = true;
            }

            else
            {
                MonochromaticColorRadioButton.IsChecked = true;
            }
        }

        /// <summary>
        /// Any close that Cancel did not flag saves the working values, so OK and the close button,
        /// which save first, save again here; after Cancel only UseEnhancerColor is restored.
        /// </summary>
        void Window_Closed(object sender, EventArgs e)
        {
            if (_isCancel)
            {
                _parameters.UseEnhancerColor = _oldValueOfUseEnhancerColor;
                _isCancel = false;
            }

            else
            {
                SaveAdvancedParameters();
            }
        }
        
        void _minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        void _close_Click(object sender, RoutedEventArgs e)
        {
            SaveAdvancedParameters();
            Close();
        }

        void title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Mirrors an opacity changed elsewhere, for example 0.35 moves the slider to 35; the blind
        /// flag keeps the slider handler from sending it back to the launcher.
        /// </summary>
        public void SetOpacity(double opacity)
        {
            _isOpacityBlind = true;
            _opacity = opacity;
            OpacitySlider.Value = opacity * kPercent;
            _isOpacityBlind = false;
        }

        void Opacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_isOpacityBlind)
            {
                // The 0 to 100 slider value becomes 0 to 1 and is previewed at once;
                // Parameters.Opacity changes only on save.
                _opacity = OpacitySlider.Value / kPercent;
                NhLauncher.SetOpacity(_opacity);
            }
        }

        void Smoothness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Applied live through Parameters.ActiveSmoothness; Parameters.Smoothness itself
            // changes only on save, and Cancel re-applies the stored value.
            _smoothness = Smoothness.Value / kPercent;
            _parameters.ActiveSmoothness(_smoothness);
        }

        /// <summary>
        /// While dragging, keeps the thumb inside the canvas and turns its center into fractions of
        /// the canvas size. Example: canvas 200 by 100, thumb width 20, mouse at (5, 95): delta 10,
        /// x = max(min(-5, 180), 0) = 0, y = max(min(85, 80), 0) = 80, position = (10 / 200, 90 /
        /// 100) = (0.05, 0.9).
        /// </summary>
        void SMPositionThumb_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging)
            {
                Point p = Mouse.GetPosition(ScreenDisplayCanvas);
                // Half the thumb width is used on both axes, so the thumb is handled as a square.
                double delta = SMPositionThumb.ActualWidth / 2.0;
                double x = Math.Min(p.X - delta, ScreenDisplayCanvas.ActualWidth - 2.0 * delta);
                x = Math.Max(x, 0);
                double y = Math.Min(p.Y - delta, ScreenDisplayCanvas.ActualHeight - 2.0 * delta);
                y = Math.Max(y, 0);
                Canvas.SetLeft(SMPositionThumb, x);
                Canvas.SetTop(SMPositionThumb, y);
                Canvas.SetRight(SMPositionThumb, 0);
                Canvas.SetBottom(SMPositionThumb, 0);
                // Because the thumb stays inside the canvas, each coordinate ranges from delta
                // over the canvas size to one minus that, never fully reaching 0 or 1.
                _position.X = (x + delta) / ScreenDisplayCanvas.ActualWidth;
                _position.Y = (y + delta) / ScreenDisplayCanvas.ActualHeight;
                NhLauncher.SetPosition(_position);
            }
        }

        /// <summary>
        /// Reverse of the drag mapping: a normalized center becomes a top-left offset, without
        /// clamping. Example: canvas 200 by 100, thumb width 20, position (0.5, 0.5) gives x = 100
        /// - 10 = 90 and y = 50 - 10 = 40. The launcher is not told here.
        /// </summary>
        public void SetSMThumbPosition(Point Position)
        {
            _position = Position;
            double border = SMPositionThumb.ActualWidth / 2.0;
            double x = _position.X * ScreenDisplayCanvas.ActualWidth - border;
            double y = _position.Y * ScreenDisplayCanvas.ActualHeight - border;
            Canvas.SetLeft(SMPositionThumb, x);
            Canvas.SetTop(SMPositionThumb, y);
            Canvas.SetRight(SMPositionThumb, 0);
            Canvas.SetBottom(SMPositionThumb, 0);
        }

        /// <summary>
        /// Capturing the mouse keeps MouseMove and MouseUp arriving at the thumb even when the
        /// pointer leaves it, so fast drags still update and always end.
        /// </summary>
        void SMPositionThumb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _isDragging = true;
            SMPositionThumb.CaptureMouse();
        }

        void SMPositionThumb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;
            SMPositionThumb.ReleaseMouseCapture();
        }

        void SMPositionThumb_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        void SMPositionThumb_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Each shortcut box sends its key array to the launcher when its text changes, so
        /// ApplyCurrentShortcut and ClearKeyTextBoxIfEqual publish arrays just by setting Text; the
        /// array, not the text, is what is sent.
        /// </summary>
        void HideShowKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            NhLauncher.SetHideKey(_hideKey);
        }

        void RecordOpacityMinusKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            NhLauncher.SetOpacityMinusKey(_opacityMinusKey);
        }

        void RecordOpacityPlusKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            NhLauncher.SetOpacityPlusKey(_opacityPlusKey);
        }

        void SwitchOverlayPosKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            NhLauncher.SetSwitchOverlayPosKey(_switchOverlayPosKey);
        }

        void AdjustOverlaySizeKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            NhLauncher.SetAdjustOverlaySizeKey(_adjustOverlaySizeKey);
        }

        void SwitchEnhancerKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            NhLauncher.SetSwitchEnhancerKey(_switchEnhancerKey);
        }

        void ActivateAudiodFilteringKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            NhLauncher.SetActivateAudiodFilteringKey(_activateAudiodFilteringKey);
        }

        /// <summary>
        /// Receives the captured keys and copies them into the array chosen by
        /// StartNewCaptureShortcut, so that shortcut field changes in place. A capture must have
        /// started first, and keysArray must fit in the target array.
        /// </summary>
        public void SetCurrentShortcut(int[] keysArray)
        {
            keysArray.CopyTo(_currentKeyArray, 0);
            ApplyCurrentShortcut();
        }
        
        /// <summary>
        /// Publishes the recorded shortcut and ends recording. Every box is compared first, the
        /// current one skipped by reference, so a shortcut now on two actions is taken from the
        /// older one. Example: hide shows F1 and F1 is recorded for opacity plus, so the hide array
        /// is zeroed and its box emptied.
        /// </summary>
        public void ApplyCurrentShortcut()
        {
            ClearKeyTextBoxIfEqual(HideShowKey, _hideKey, _currentKeyArray);
            ClearKeyTextBoxIfEqual(RecordOpacityMinusKey, _opacityMinusKey, _currentKeyArray);
            ClearKeyTextBoxIfEqual(RecordOpacityPlusKey, _opacityPlusKey, _currentKeyArray);
            ClearKeyTextBoxIfEqual(SwitchOverlayPosKey, _switchOverlayPosKey, _currentKeyArray);
            ClearKeyTextBoxIfEqual(AdjustOverlaySizeKey, _adjustOverlaySizeKey, _currentKeyArray);
            ClearKeyTextBoxIfEqual(SwitchEnhancerKey, _switchEnhancerKey, _currentKeyArray);
            ClearKeyTextBoxIfEqual(ActivateAudiodFilteringKey, _activateAudiodFilteringKey, _currentKeyArray);

            // Writing the text replaces the prompt and, through TextChanged, sends the array to
            // the launcher; after a capture ended by unchecking with no keys, it simply shows the
            // unchanged keys again.
            _currentShortcutBox.Text = KeysToString(_currentKeyArray);

            //Uncheck all buttons.
            _currentShortcutButton = null;
            // Clearing every toggle ends the record state on whichever button started it.
            RecordHideShowKeyButton.IsChecked = false;
            RecordOpacityMinusKeyButton.IsChecked = false;
            RecordOpacityPlusKeyButton.IsChecked = false;
            RecordSwitchOverlayPosKeyButton.IsChecked = false;
            RecordAdjustOverlaySizeKeyButton.IsChecked = false;
            RecordSwitchEnhancerKeyButton.IsChecked = false;
            RecordActivateAudiodFilteringKeyButton.IsChecked = false;
        }

        void Button_OK(object sender, RoutedEventArgs e)
        {
            SaveAdvancedParameters();
            Close();
        }

        void Button_Apply(object sender, RoutedEventArgs e)
        {
            SaveAdvancedParameters();
        }

        void Button_Cancel(object sender, RoutedEventArgs e)
        {
            _isCancel = true;
            // The launcher is put back to the stored values before the window closes.
            ResetAdvancedParameters();
            Close();
        }

        /// <summary>
        /// Copies working values into Parameters. Arrays are assigned by reference, so afterwards
        /// Parameters and this window share the shortcut arrays and the bar color array, and later
        /// in-place recording changes both.
        /// </summary>
        void SaveAdvancedParameters()
        {
            _parameters.Smoothness = _smoothness;
            _parameters.Opacity = _opacity;
            _parameters.Position = _position;
            _parameters.HideKey = _hideKey;
            _parameters.OpacityPlusKey = _opacityPlusKey;
            _parameters.OpacityMinusKey = _opacityMinusKey;
            _parameters.SwitchOverlayPosKey = _switchOverlayPosKey;
            _parameters.AdjustOverlaySizeKey = _adjustOverlaySizeKey;
            _parameters.SwitchEnhancerKey = _switchEnhancerKey;
            _parameters.ActivateAudiodFilteringKey = _activateAudiodFilteringKey;
            _parameters.BarModel = _barModel;
            _parameters.GeometricShape = _geometricShape;
            _parameters.BarOpacity = _barOpacity;
            _parameters.UseEnhancerColor = _useEnhancerColor;
            _parameters.BarRGBColor = _barRGBColor;
        }

        /// <summary>
        /// Resends every stored Parameters value to the launcher to undo previews; the window
        /// fields for smoothness, opacity and position are restored as well.
        /// </summary>
        void ResetAdvancedParameters()
        {
            _smoothness = _parameters.Smoothness;
            _parameters.ActiveSmoothness(_smoothness);
            _opacity = _parameters.Opacity;
            OpacitySlider.Value = _opacity * kPercent;
            NhLauncher.SetOpacity(_opacity);
            _position = _parameters.Position;
            // Same mapping as SetSMThumbPosition, followed by SetPosition so the overlay moves
            // back too.
            double border = SMPositionThumb.ActualWidth / 2.0;
            double x = _position.X * ScreenDisplayCanvas.ActualWidth - border;
            double y = _position.Y * ScreenDisplayCanvas.ActualHeight - border;
            Canvas.SetLeft(SMPositionThumb, x);
            Canvas.SetTop(SMPositionThumb, y);
            Canvas.SetRight(SMPositionThumb, 0);
            Canvas.SetBottom(SMPositionThumb, 0);
            NhLauncher.SetPosition(_position);
            NhLauncher.SetHideKey(_parameters.HideKey);
            NhLauncher.SetOpacityMinusKey(_parameters.OpacityMinusKey);
            NhLauncher.SetOpacityPlusKey(_parameters.OpacityPlusKey);
            NhLauncher.SetSwitchOverlayPosKey(_parameters.SwitchOverlayPosKey);
            NhLauncher.SetAdjustOverlaySizeKey(_parameters.AdjustOverlaySizeKey);
            NhLauncher.SetSwitchEnhancerKey(_parameters.SwitchEnhancerKey);
            NhLauncher.SetActivateAudiodFilteringKey(_parameters.ActivateAudiodFilteringKey);
            NhLauncher.SetBarModel((uint)_parameters.BarModel);
            NhLauncher.SetBarOpacity(_parameters.BarOpacity);
            // The first enhancer of the active preset that exists and is on, tried in order 1 to
            // 4, supplies the bar color; with no preset or none on, no color is sent here. If the
            // window opened in monochrome mode, the stored monochrome color is sent afterwards and
            // wins.
            Preset preset = _parameters.PresetManager.GetPresetFromID(_parameters.ActivePresetID);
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
            if (!_oldValueOfUseEnhancerColor)
            {
                NhLauncher.SetBarColor(_parameters.BarRGBColor);
            }
        }

        /// <summary>
        /// One button both starts and stops the demo sound, with the flag recording which state it
        /// is in; the file is loaded again on each start.
        /// </summary>
        void PlayDemoButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_isDemoPlaying)
            {
                PlayDemoButton.Content = "Stop test";
                _audioPlayer.Load("Resources/Sounds/smdemo.wav");
                _audioPlayer.Play();
                _isDemoPlaying = true;
            }

            else
            {
                PlayDemoButton.Content = "Test";
                _audioPlayer.Stop();
                _isDemoPlaying = false;
            }
        }

        void NahimicAudioPlayer_AudioStopped(object sender, EventArgs e)
        {
            PlayDemoButton.Content = "Test";
            _isDemoPlaying = false;
        }

        /// <summary>
        /// Each record toggle starts a capture aimed at its own box and key array.
        /// </summary>
        void RecordHideShowKeyButton_Checked(object sender, RoutedEventArgs e)
        {
            StartNewCaptureShortcut((ToggleButton)sender, HideShowKey, _hideKey);
        }

        void RecordOpacityMinusKeyButton_Checked(object sender, RoutedEventArgs e)
        {
            StartNewCaptureShortcut((ToggleButton)sender, RecordOpacityMinusKey, _opacityMinusKey);
        }

        void RecordOpacityPlusKeyButton_Checked(object sender, RoutedEventArgs e)
        {
            StartNewCaptureShortcut((ToggleButton)sender, RecordOpacityPlusKey, _opacityPlusKey);
        }

        void RecordSwitchOverlayPosKeyButton_Checked(object sender, RoutedEventArgs e)
        {
            StartNewCaptureShortcut((ToggleButton)sender, SwitchOverlayPosKey, _switchOverlayPosKey);
        }

        void RecordAdjustOverlaySizeKeyButton_Checked(object sender, RoutedEventArgs e)
        {
            StartNewCaptureShortcut((ToggleButton)sender, AdjustOverlaySizeKey, _adjustOverlaySizeKey);
        }

        void RecordSwitchEnhancerKeyButton_Checked(object sender, RoutedEventArgs e)
        {
            StartNewCaptureShortcut((ToggleButton)sender, SwitchEnhancerKey, _switchEnhancerKey);
        }

        void RecordActivateAudiodFilteringKeyButton_Checked(object sender, RoutedEventArgs e)
        {
            StartNewCaptureShortcut((ToggleButton)sender, ActivateAudiodFilteringKey, _activateAudiodFilteringKey);
        }

        /// <summary>
        /// Stops any capture in progress and unchecks the previous toggle before the new target is
        /// stored, so that toggle's Unchecked handler still sees the previous box and array.
        /// Setting the prompt text raises TextChanged, which resends the still unchanged keys.
        /// </summary>
        void StartNewCaptureShortcut(ToggleButton keysButton, TextBox keysTextBox, int[] keys)
        {
            NhLauncher.StopCaptureKey();
            if (_currentShortcutButton != null)
            {
                _currentShortcutButton.IsChecked = false;
            }
            _currentShortcutBox = keysTextBox;
            _currentKeyArray = keys;
            _currentShortcutBox.Text = "Type a new shortcut...";
            _currentShortcutButton = keysButton;
            NhLauncher.StartCaptureKey();
        }

        /// <summary>
        /// A box holding the same array as the new shortcut is left alone; any other box whose text
        /// equals the new shortcut's text loses its shortcut. Comparison is by displayed text, so
        /// arrays that render alike count as equal.
        /// </summary>
        void ClearKeyTextBoxIfEqual(TextBox keysTextBox, int[] OldKeys, int[] Newkeys)
        {
            if (OldKeys == Newkeys)
            {
                return;
            }
            string keysText = KeysToString(Newkeys);
            bool sameShortcut = keysTextBox.Text.Equals(keysText);
            if (sameShortcut)
            {
                // Zeroes the array in place, before the text change sends it to the launcher, so
                // that every holder of this reference sees the cleared shortcut. KeysToString
                // renders an all-zero array as an empty string.
                int[] DefaultvalueKeys = { 0, 0, 0, 0 };
                DefaultvalueKeys.CopyTo(OldKeys, 0);   
                keysTextBox.Text = "";
            }
        }

        /// <summary>
        /// Unchecking a record toggle ends capture and applies whatever the current array holds,
        /// whether or not new keys arrived.
        /// </summary>
        void RecordHideShowKeyButton_Unchecked(object sender, RoutedEventArgs e)
        {
            NhLauncher.StopCaptureKey();
            ApplyCurrentShortcut();
        }

        void RecordOpacityMinusKeyButton_Unchecked(object sender, RoutedEventArgs e)
        {
            NhLauncher.StopCaptureKey();
            ApplyCurrentShortcut();
        }

        void RecordOpacityPlusKeyButton_Unchecked(object sender, RoutedEventArgs e)
        {
            NhLauncher.StopCaptureKey();
            ApplyCurrentShortcut();
        }

        void RecordSwitchOverlayPosKeyButton_Unchecked(object sender, RoutedEventArgs e)
        {
            NhLauncher.StopCaptureKey();
            ApplyCurrentShortcut();
        }

        void RecordAdjustOverlaySizeKeyButton_Unchecked(object sender, RoutedEventArgs e)
        {
            NhLauncher.StopCaptureKey();
            ApplyCurrentShortcut();
        }

        void RecordSwitchEnhancerKeyButton_Unchecked(object sender, RoutedEventArgs e)
        {
            NhLauncher.StopCaptureKey();
            ApplyCurrentShortcut();
        }

        void RecordActivateAudiodFilteringKeyButton_Unchecked(object sender, RoutedEventArgs e)
        {
            NhLauncher.StopCaptureKey();            
            ApplyCurrentShortcut();
        }

        /// <summary>
        /// Stops the demo sound so it does not keep playing once the window is gone.
        /// </summary>
        void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            _audioPlayer.Stop();
        }

        void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Texture and shape choices are previewed at once and stored only on save.
        /// </summary>
        void RadarTexture_Checked(object sender, RoutedEventArgs e)
        {
            _barModel = EModel.kModel_Radar;
            NhLauncher.SetBarModel((uint)_barModel);
        }

        /// <summary>
        /// Returns to the last geometric shape, which stays in _geometricShape while radar is
        /// active.
        /// </summary>
        void GeometricTexture_Checked(object sender, RoutedEventArgs e)
        {
            _barModel = _geometricShape;
            NhLauncher.SetBarModel((uint)_barModel);
            TextureStackPanel.IsEnabled = true;
        }

        /// <summary>
        /// Shape buttons set both fields, so picking a shape also leaves the radar model.
        /// </summary>
        void DiamondShape_Checked(object sender, RoutedEventArgs e)
        {
            _barModel = _geometricShape = EModel.kModel_Diamond;
            NhLauncher.SetBarModel((uint)_barModel);
        }
        
        void TriangleShape_Checked(object sender, RoutedEventArgs e)
        {
            _barModel = _geometricShape = EModel.kModel_Triangle;
            NhLauncher.SetBarModel((uint)_barModel);
        }
        
        void LineShape_Checked(object sender, RoutedEventArgs e)
        {
            _barModel = _geometricShape = EModel.kModel_Line;
            NhLauncher.SetBarModel((uint)_barModel);
        }

        /// <summary>
        /// Bar opacity from the 0 to 100 slider, previewed immediately.
        /// </summary>
        void BarOpacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_isBarOpacityBlind)
            {
                _barOpacity = BarOpacity.Value / kPercent;
                NhLauncher.SetBarOpacity(_barOpacity);
            }
        }

        /// <summary>
        /// Writes the mode into Parameters at once, unlike most settings, which is why Cancel
        /// restores it in Window_Closed. The color sent comes from the first enabled enhancer, 1 to
        /// 4, of the active preset; with none, nothing is sent.
        /// </summary>
        void EnhancerColor_Checked(object sender, RoutedEventArgs e)
        {
            _useEnhancerColor = true;
            _parameters.UseEnhancerColor = _useEnhancerColor;
            Preset preset = _parameters.PresetManager.GetPresetFromID(_parameters.ActivePresetID);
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
        }

        /// <summary>
        /// Sends the current palette color and records monochrome mode in Parameters immediately.
        /// </summary>
        void MonochromaticColor_Checked(object sender, RoutedEventArgs e)
        {
            _useEnhancerColor = false;
            _parameters.UseEnhancerColor = _useEnhancerColor;
            NhLauncher.SetBarColor(_barRGBColor);
        }

        /// <summary>
        /// Selects the palette array by the sender's name; a name not listed leaves _barRGBColor
        /// unchanged. If monochrome mode is off, checking it sends the color through
        /// MonochromaticColor_Checked; otherwise the color is sent here, so each click sends it
        /// once.
        /// </summary>
        void ColorPanel_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            string name = rb.Name;
            
            switch (name)
            {
                case "Color1RadioButton":
                    _barRGBColor = RGBColor1;
                    break;
                case "Color2RadioButton":
                    _barRGBColor = RGBColor2;
                    break;
                case "Color3RadioButton":
                    _barRGBColor = RGBColor3;
                    break;
                case "Color4RadioButton":
                    _barRGBColor = RGBColor4;
                    break;
                case "Color5RadioButton":
                    _barRGBColor = RGBColor5;
                    break;
                case "Color6RadioButton":
                    _barRGBColor = RGBColor6;
                    break;
                case "Color7RadioButton":
                    _barRGBColor = RGBColor7;
                    break;
                case "Color8RadioButton":
                    _barRGBColor = RGBColor8;
                    break;
                case "Color9RadioButton":
                    _barRGBColor = RGBColor9;
                    break;
                case "Color10RadioButton":
                    _barRGBColor = RGBColor10;
                    break;
            }
            if (MonochromaticColorRadioButton.IsChecked != true)
            {
                MonochromaticColorRadioButton.IsChecked = true;
            }
            else
            {
                NhLauncher.SetBarColor(_barRGBColor);
            }
        }

        /// <summary>
        /// Builds display text from virtual-key codes and skips entries that are 0 or negative. The
        /// separator goes between shown keys. For example, nonzero codes in slots 0 and 3 with zeros
        /// between give "K0 + K3". An empty or all-zero array gives "".
        /// </summary>
        String KeysToString(int[] keys)
        {
            string keysText = "";
            for (int index = 0 ; index < keys.Length; index++)
            {
                if(keys[index] > 0)
                {
                    if(keysText.Length > 0)
                    {  
                        keysText += " + ";
                    }
                    // The virtual-key code is converted to a WPF Key and appended by its enum
                    // name.
                    keysText += KeyInterop.KeyFromVirtualKey(keys[index]);
                }
            }
            return(keysText);
        }

        private void ResetHotkeysButton_Click(object sender, RoutedEventArgs e)
        {
            ResetHotkeys();
        }
        /// <summary>
        /// Loads default shortcuts from a fresh Parameters object, so the new arrays are not the
        /// ones held by _parameters; they reach Parameters only on save, and Cancel sends the
        /// stored shortcuts back.
        /// </summary>
        void ResetHotkeys()
        {
            Parameters sm_default = new Parameters();
            _hideKey = sm_default.HideKey;
            _opacityPlusKey = sm_default.OpacityPlusKey;
            _opacityMinusKey = sm_default.OpacityMinusKey;
            _switchOverlayPosKey = sm_default.SwitchOverlayPosKey;
            _adjustOverlaySizeKey = sm_default.AdjustOverlaySizeKey;
            _switchEnhancerKey = sm_default.SwitchEnhancerKey;
            _activateAudiodFilteringKey = sm_default.ActivateAudiodFilteringKey;
            HideShowKey.Text = KeysToString(_hideKey);
            RecordOpacityPlusKey.Text = KeysToString(_opacityPlusKey);
            RecordOpacityMinusKey.Text = KeysToString(_opacityMinusKey);
            SwitchOverlayPosKey.Text = KeysToString(_switchOverlayPosKey);
            AdjustOverlaySizeKey.Text = KeysToString(_adjustOverlaySizeKey);
            SwitchEnhancerKey.Text = KeysToString(_switchEnhancerKey);
            ActivateAudiodFilteringKey.Text = KeysToString(_activateAudiodFilteringKey);

            // call launcher interface directly since textChanged event is not editable anymore
            NhLauncher.SetHideKey(_hideKey);
            NhLauncher.SetOpacityPlusKey(_opacityPlusKey);
            NhLauncher.SetOpacityMinusKey(_opacityMinusKey);
            NhLauncher.SetSwitchOverlayPosKey(_switchOverlayPosKey);
            NhLauncher.SetAdjustOverlaySizeKey(_adjustOverlaySizeKey);
            NhLauncher.SetSwitchEnhancerKey(_switchEnhancerKey);
            NhLauncher.SetActivateAudiodFilteringKey(_activateAudiodFilteringKey);
        }
    }
}
