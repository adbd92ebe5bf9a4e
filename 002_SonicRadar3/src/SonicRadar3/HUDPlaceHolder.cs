/*
 * Makes a draggable, resizable WPF rectangle on a canvas that stands for one HUD channel (Radar,
 * Enhancer or Pointer3D) and keeps it in step with a data-system store in both directions. Init
 * opens the store, binds the display state and, for Pointer3D, absolute cursor frame values, and
 * registers the object as a store monitor. UpdateCurrentSkinIndex then binds the skin's position
 * and scale values, which are ratios of the canvas size. Dragging writes new ratios back to the
 * store, and store change callbacks queue a relayout through SetSizeAndPosition or SetFrame on the
 * canvas dispatcher. An idle-time handler hit-tests the mouse against the edges, and the border
 * index it stores decides whether a drag moves or resizes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using DataSystem;

namespace SonicRadar3
{
    /// <summary>
    /// Derives from Thumb so WPF supplies DragStarted, DragDelta and DragCompleted, and implements
    /// IStoreMonitorCom so the store can report value changes; those callbacks queue their UI work
    /// onto the canvas dispatcher.
    /// </summary>
    public class HUDPlaceHolder : Thumb, IStoreMonitorCom, INotifyPropertyChanged
    {
        /// <summary>
        /// Screen bounds used only to clip BorderRect in UpdateBorderRect; they are fixed and do
        /// not follow the canvas size.
        /// </summary>
        private int _screenHeight = 500;
        private int _screenWidth = 800;

        private Canvas _canvas;
        /// <summary>
        /// _eBorderIndex is written by OnIdle and read by the drag handlers; _eCurrentAction is set
        /// by the drag handlers and, while not kNone, keeps OnIdle from changing the cursor.
        /// </summary>
        private ECanvaBorderIndex _eBorderIndex;
        private ECurrentAction _eCurrentAction;
        /// <summary>
        /// Added to the computed width and height in SetSizeAndPosition, and doubled to 12 as the
        /// hit distance around each edge in OnIdle.
        /// </summary>
        private const float _fresizeMargin = 6f;
        private const short _ftimerFrequency = 50;
        /// <summary>
        /// Scale limits read from the bounds of the skin's fScaleRatio value in
        /// UpdateCurrentSkinIndex; resize drags clamp to them.
        /// </summary>
        private float _fminimumScaleRatio;
        private float _fmaximumScaleRatio;
        /// <summary>
        /// Negative margin, so UpdateBorderRect insets the border: left and top move by +1, and
        /// width and height shrink by 2.
        /// </summary>
        private const short _sBorderMargin = -1;
        private HUDType _type;

        /// <summary>
        /// Store handles set in Init; _CurrentSkinStoreItem is replaced on each skin change.
        /// </summary>
        private IStore _dataSystemStore;
        private IStore _CommonGraphicsStoreItem;
        private IStore _SkinsStoreItem;
        private IStore _CurrentSkinStoreItem;
        private IStore _cursor3DDataSystemStore;
        private IStore _cursor3DStoreItem;

        private bool _displayState;
        private string _currentSkinStorePath;
        private IValueBool _displayStateValue;
        private IValueFloat _objectPosXRatioValueFloat;
        private IValueFloat _objectPosYRatioValueFloat;
        private IValueFloat _scaleRatioValueFloat;
        private Point _radarCenterPos;

        private IValueFloat _cursor3DWidth;
        private IValueFloat _cursor3DHeight;
        private IValueFloat _cursor3DPosX;
        private IValueFloat _cursor3DPosY;
        private float _cursor3Dw;
        private float _cursor3Dh;


        #region event
        public event RoutedPropertyChangedEventHandler<Rect> ValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        public event RoutedPropertyChangedEventHandler<bool> IsSelectedChanged;
        #endregion

        #region variable - datasystem item store
        /// <summary>
        /// Store paths of the bound values, compared with the path passed to
        /// IStoreMonitorCom.OnValueChanged to find which value changed; for Pointer3D the X and Y
        /// paths hold the Cursor3D fObjectPosX and fObjectPosY paths.
        /// </summary>
        private string _objectPosXRatioValueFloatPath;
        private string _objectPosYRatioValueFloatPath;
        private string _scaleRatioValueFloatPath;
        private string _displayStateValuePath;
        private string _cursor3DWidthValuePath;
        private string _cursor3DHeightValuePath;
        #endregion

        #region Property
        public bool IsRadarType
        {
            get { return _type == HUDType.Radar; }
        }

        public bool IsEnhancerType
        {
            get { return _type == HUDType.Enhancer; }
        }

        public bool Is3DType
        {
            get { return _type == HUDType.Pointer3D; }
        }

        public bool IsNot3DType
        {
            get { return _type != HUDType.Pointer3D; }
        }

        /// <summary>
        /// Last bDisplayOn value read in Init or in the store change callback.
        /// </summary>
        public bool State
        {
            get { return _displayState; }
        }

        public int BorderRectThickness
        {
            get { return 3; }
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, while the registered callback
        /// raises ValueChanged only when WPF sees the Rect actually change.
        /// </summary>
        public Rect BorderRect
        {
            get { return (Rect)GetValue(BorderRectProperty); }
            set
            {
                SetValue(BorderRectProperty, value);
                OnPropertyChanged("BorderRect");
            }
        }

        public static readonly DependencyProperty BorderRectProperty =
            DependencyProperty.Register("BorderRect", typeof(Rect), typeof(HUDPlaceHolder),
            new UIPropertyMetadata(new Rect(0, 0, 0, 0), new PropertyChangedCallback(OnValueChanged)));

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HUDPlaceHolder hudPlaceHolder = d as HUDPlaceHolder;
            if (hudPlaceHolder != null)
            {
                Rect newValue = (Rect)e.NewValue;
                Rect oldValue = (Rect)e.OldValue;
                if (hudPlaceHolder.ValueChanged != null)
                {
                    hudPlaceHolder.ValueChanged(d, new RoutedPropertyChangedEventArgs<Rect>(oldValue, newValue));
                }
            }
        }

        private bool _isSelected;
        /// <summary>
        /// PropertyChanged and IsSelectedChanged fire only when the value differs; assigning the
        /// same value raises nothing.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                bool oldValue = _isSelected;
                _isSelected = value;
                if (oldValue != value)
                {
                    OnPropertyChanged("IsSelected");

                    if (IsSelectedChanged != null)
                    {
                        IsSelectedChanged(this, new RoutedPropertyChangedEventArgs<bool>(oldValue, value));
                    }
                }
            }
        }
        #endregion

        #region HUDPlaceHolder
        /// <summary>
        /// Only subscribes to the Thumb drag events; all layout and store work waits for Init.
        /// </summary>
        public HUDPlaceHolder()
        {
            //init event
            DragStarted += new DragStartedEventHandler(MoveThumb_DragStarted);
            DragDelta += new DragDeltaEventHandler(MoveThumb_DragDelta);
            DragCompleted += new DragCompletedEventHandler(MoveThumb_DragCompleted);
        }
        #endregion

        #region UpdateBorderRect
        /// <summary>
        /// Builds the selection border from the canvas position and size, inset by _sBorderMargin
        /// and clipped to the 800x500 screen. Each overshoot shrinks the size: with Left -10 and
        /// Width 100, borderPosX is -9, borderWidth 98 and borderMaxX 89, giving X 0 and width 98 -
        /// 9 = 89.
        /// </summary>
        public void UpdateBorderRect()
        {
            double borderPosX = Canvas.GetLeft(this) - _sBorderMargin;
            double borderPosY = Canvas.GetTop(this) - _sBorderMargin;
            double borderWidth = Width + _sBorderMargin * 2;
            double borderHeight = Height + _sBorderMargin * 2;
            double borderMaxX = borderPosX + borderWidth;
            double borderMaxY = borderPosY + borderHeight;

            // A width that is not positive, including WPF's NaN Width before a size is set, skips
            // the update and keeps the previous BorderRect.
            if (borderWidth > 0)
            {
                BorderRect = new Rect(Math.Min(Math.Max(borderPosX, 0), _screenWidth),
                    Math.Min(Math.Max(borderPosY, 0), _screenHeight),
                    borderWidth + Math.Min(borderPosX, 0) + Math.Min(_screenWidth - borderMaxX, 0),
                    borderHeight + Math.Min(borderPosY, 0) + Math.Min(_screenHeight - borderMaxY, 0));
            }
        }
        #endregion

        #region MoveThumb_DragStarted
        /// <summary>
        /// Picks move or resize from the border index that OnIdle last stored, in an action queued
        /// at DataBind priority; Pointer3D never enters a drag mode.
        /// </summary>
        private void MoveThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (Is3DType)
            {
                return;
            }
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                if (_eBorderIndex > ECanvaBorderIndex.kBorder_Null && _eBorderIndex < ECanvaBorderIndex.kBorder_Tot)
                {
                    _eCurrentAction = ECurrentAction.kResize;
                }
                else
                {
                    _eCurrentAction = ECurrentAction.kMove;
                }
            }));
        }
        #endregion

        #region MoveThumb_DragCompleted
        /// <summary>
        /// Clearing the action lets OnIdle set the cursor again and makes later DragDelta work do
        /// nothing until the next DragStarted.
        /// </summary>
        void MoveThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _eCurrentAction = ECurrentAction.kNone;
        }
        #endregion

        #region MoveThumb_DragDelta
        /// <summary>
        /// Width-to-height factor of the HUD: 1 for Radar and widthScaleRatioForEnhancer for any
        /// other type, set in Init.
        /// </summary>
        float _widthScaleRatio = 1.0f;
        /// <summary>
        /// Ignored while hidden or for Pointer3D. Resize derives the scale from the absolute mouse
        /// position, while move applies Thumb's offsets; both run in a queued dispatcher action.
        /// </summary>
        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (!_displayState || Is3DType)
            {
                return;
            }
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Position is read inside the queued action, so it reflects moves applied by
                // earlier queued actions.
                double hudPosX = Canvas.GetLeft(this);
                double hudPosY = Canvas.GetTop(this);
                double hudDeltaX = e.HorizontalChange;
                double hudDeltaY = e.VerticalChange;

                if (_eCurrentAction == ECurrentAction.kResize)
                {
                    // The center stays fixed: the new scale is twice the mouse-to-center distance
                    // relative to canvas height, so dragging either of two opposite edges grows
                    // the HUD on both sides.
                    double hudPosCenterX = hudPosX + Width * 0.5;
                    double hudPosCenterY = hudPosY + Height * 0.5;
                    Point mousePos = Mouse.GetPosition(_canvas);

                    float currentRadarRatioPosX = 0;
                    float currentRadarRatioPosY = 0;

                    _objectPosXRatioValueFloat.Get(out currentRadarRatioPosX);
                    _objectPosYRatioValueFloat.Get(out currentRadarRatioPosY);

                    float scaleRatio = 0;
                    // Top and bottom edges measure vertical distance; left, right and all corners
                    // measure horizontal distance.
                    if (_eBorderIndex == ECanvaBorderIndex.kBorder_Top || _eBorderIndex == ECanvaBorderIndex.kBorder_Down)
                    {
                        scaleRatio = (float)(Math.Abs(2.0 * (mousePos.Y - hudPosCenterY) / _canvas.ActualHeight));
                    }
                    else
                    {
                        // Width is scale times canvas height times _widthScaleRatio, so horizontal
                        // distance is divided by canvas height and then by _widthScaleRatio. With
                        // canvas height 500, factor 2.21 and the mouse 221 px from the center, the
                        // scale is 2 * 221 / 500 / 2.21 = 0.4.
                        scaleRatio = (float)(Math.Abs(2.0 * (mousePos.X - hudPosCenterX) / _canvas.ActualHeight));
                        scaleRatio /= _widthScaleRatio;
                    }

                    scaleRatio = Math.Max(Math.Min(scaleRatio, _fmaximumScaleRatio), _fminimumScaleRatio);


                    // The position ratios are reread and passed unchanged, so only the size
                    // changes around the same center.
                    _scaleRatioValueFloat.Set(scaleRatio);

                    SetSizeAndPosition(scaleRatio, currentRadarRatioPosX, currentRadarRatioPosY);
                }
                else if (_eCurrentAction == ECurrentAction.kMove)
                {
                    // The center coordinates after applying the drag delta.
                    double hudNewCenterX = hudPosX + hudDeltaX + Width * 0.5;
                    double hudNewCenterY = hudPosY + hudDeltaY + Height * 0.5;

                    // Maps canvas coordinates to -1..1 on each axis: a center at 600 on an
                    // 800-wide canvas gives -1 + 1200 / 800 = 0.5.
                    float RadarRatioPosX = (float)(-1.0 + 2.0 * hudNewCenterX / _canvas.ActualWidth);
                    float RadarRatioPosY = (float)(-1.0 + 2.0 * hudNewCenterY / _canvas.ActualHeight);

                    // A step that would carry the center outside the canvas is dropped entirely,
                    // so neither the position nor the store changes.
                    if (RadarRatioPosX >= -1f && RadarRatioPosX <= 1f &&
                       RadarRatioPosY >= -1f && RadarRatioPosY <= 1f)
                    {
                        // The control moves locally, and both ratios are written back to the
                        // store.
                        Canvas.SetLeft(this, hudPosX + hudDeltaX);
                        Canvas.SetTop(this, hudPosY + hudDeltaY);
                        _objectPosXRatioValueFloat.Set(RadarRatioPosX);
                        _objectPosYRatioValueFloat.Set(RadarRatioPosY);

                        UpdateBorderRect();
                    }
                }
            }));
        }
        #endregion

        #region Data System
        /// <summary>
        /// Rebinds position and scale to &lt;skin store path&gt;.&lt;channel&gt;.Render, for example
        /// "Skins.Skin[2].Radar.Render", and lays the placeholder out from it. For Pointer3D only
        /// the skin name properties change.
        /// </summary>
        public void UpdateCurrentSkinIndex(string skinStorePath)
        {
            // The name notifications fire for every type, Pointer3D included, before any lookup.
            _currentSkinStorePath = skinStorePath;
            OnPropertyChanged("SkinRenderStoreName");
            OnPropertyChanged("SkinDesignStoreName");

            if (!Is3DType)
            {
                IItem objectPosXRatioItem = null;
                IItem objectPosYRatioItem = null;
                IItem scaleRatioItem = null;
                IItem currentSkinItem = null;
                // Any exception while looking up, casting or reading items is caught and
                // discarded; fields assigned before it keep their new values and no layout is
                // done.
                try
                {
                    // Needs Init to have set _dataSystemStore and the type that ChannelName reads.
                    // Rebinding replaces the value fields and their paths, so later drags and
                    // change callbacks use the new skin's values.
                    _dataSystemStore.GetStoreItem(_currentSkinStorePath + "." + ChannelName + ".Render", out currentSkinItem);
                    _CurrentSkinStoreItem = (IStore)currentSkinItem;
                    _CurrentSkinStoreItem.GetValueItem("fObjectPosXRatio", out objectPosXRatioItem);
                    _CurrentSkinStoreItem.GetValueItem("fObjectPosYRatio", out objectPosYRatioItem);

                    _CurrentSkinStoreItem.GetValueItem("fScaleRatio", out scaleRatioItem);
                    _scaleRatioValueFloat = (IValueFloat)scaleRatioItem;

                    float currentScaleRatio = 0;
                    _scaleRatioValueFloat.Get(out currentScaleRatio);

                    // The scale limits come from the value's own bounds and are refreshed on each
                    // skin change.
                    _scaleRatioValueFloat.GetMax(out _fmaximumScaleRatio);
                    _scaleRatioValueFloat.GetMin(out _fminimumScaleRatio);


                    _objectPosXRatioValueFloat = (IValueFloat)objectPosXRatioItem;
                    _objectPosYRatioValueFloat = (IValueFloat)objectPosYRatioItem;
                    float currentRadarRatioPosX = 0;
                    float currentRadarRatioPosY = 0;
                    _objectPosXRatioValueFloat.Get(out currentRadarRatioPosX);
                    _objectPosYRatioValueFloat.Get(out currentRadarRatioPosY);

                    _scaleRatioValueFloatPath = GetItemPath(_scaleRatioValueFloat);
                    _objectPosXRatioValueFloatPath = GetItemPath(_objectPosXRatioValueFloat);
                    _objectPosYRatioValueFloatPath = GetItemPath(_objectPosYRatioValueFloat);

                    SetSizeAndPosition(currentScaleRatio, currentRadarRatioPosX, currentRadarRatioPosY);
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// Must run before UpdateCurrentSkinIndex and before any drag or idle event, since it sets
        /// the canvas, the type and the store handles they use.
        /// </summary>
        public void Init(Canvas canvas, HUDType type)
        {
            _canvas = canvas;
            _type = type;

            // Any type other than Radar, Pointer3D included, takes the Enhancer width factor.
            _widthScaleRatio = type == HUDType.Radar ? 1.0f : widthScaleRatioForEnhancer;

            IDataSystemEnumerator dataSystemEnumerator = new DataSystemEnumeratorClass();
            IItem commonGraphicsStoreItem = null;
            IItem displayStateItem = null;
            IItem item = null;
            IStoreMonitorCom monitor = this;

            // Opens the channels data system and binds CommonGraphics.<ChannelName>.Render, whose
            // bDisplayOn value gates dragging, selection and the cursor.
            dataSystemEnumerator.OpenDataSystem("SonicMapperChannelsDataSystem", ref _dataSystemStore);
            _dataSystemStore.GetStoreItem("CommonGraphics." + ChannelName + ".Render", out commonGraphicsStoreItem);
            _CommonGraphicsStoreItem = (IStore)commonGraphicsStoreItem;
            // Each register call takes monitor by ref, and monitor is set back to this before the
            // next call.
            _CommonGraphicsStoreItem.RegisterMonitor(ref monitor);


            _CommonGraphicsStoreItem.GetValueItem("bDisplayOn", out displayStateItem);
            _displayStateValue = (IValueBool)displayStateItem;
            _displayStateValue.Get(out _displayState);

            // The Skins store is monitored too, but OnValueChanged acts only on paths equal to one
            // of the stored value paths.
            _dataSystemStore.GetStoreItem("Skins", out item);
            _SkinsStoreItem = (IStore)item;
            monitor = this;
            _SkinsStoreItem.RegisterMonitor(ref monitor);


            _displayStateValuePath = GetItemPath(_displayStateValue);

            // Pointer3D reads absolute canvas coordinates from
            // CommonGraphics.Cursor3D.GraphicalFeedback through a second data-system handle, not
            // ratios, and is laid out by SetFrame.
            if (Is3DType)
            {
                IDataSystemEnumerator cursor3DDataSystemEnumerator = new DataSystemEnumeratorClass();
                IItem graphicalFeedbackStoreItem = null;

                cursor3DDataSystemEnumerator.OpenDataSystem("SonicMapperChannelsDataSystem", ref _cursor3DDataSystemStore);
                _cursor3DDataSystemStore.GetStoreItem("CommonGraphics.Cursor3D.GraphicalFeedback", out graphicalFeedbackStoreItem);
                _cursor3DStoreItem = (IStore)graphicalFeedbackStoreItem;
                monitor = this;
                _cursor3DStoreItem.RegisterMonitor(ref monitor);

                IItem objectPosXItem = null;
                IItem objectPosYItem = null;
                IItem objectHeightItem = null;
                IItem objectWidthItem = null;

                _cursor3DStoreItem.GetValueItem("fObjectPosX", out objectPosXItem);
                _cursor3DStoreItem.GetValueItem("fObjectPosY", out objectPosYItem);
                _cursor3DStoreItem.GetValueItem("fObjectHeight", out objectHeightItem);
                _cursor3DStoreItem.GetValueItem("fObjectWidth", out objectWidthItem);

                _cursor3DHeight = (IValueFloat)objectHeightItem;
                _cursor3DWidth = (IValueFloat)objectWidthItem;
                _cursor3DPosX = (IValueFloat)objectPosXItem;
                _cursor3DPosY = (IValueFloat)objectPosYItem;

                float c3dWidth = 0, c3dHeight = 0, c3dPosX = 0, c3dPosY = 0;
                _cursor3DHeight.Get(out c3dHeight);
                _cursor3DWidth.Get(out c3dWidth);
                _cursor3DPosX.Get(out c3dPosX);
                _cursor3DPosY.Get(out c3dPosY);

                // Reuses the X and Y path fields so OnValueChanged recognizes cursor position
                // changes with the same comparison.
                _objectPosXRatioValueFloatPath = GetItemPath(_cursor3DPosX);
                _objectPosYRatioValueFloatPath = GetItemPath(_cursor3DPosY);
                _cursor3DWidthValuePath = GetItemPath(_cursor3DWidth);
                _cursor3DHeightValuePath = GetItemPath(_cursor3DHeight);

                Rect frame = new Rect(c3dPosX, c3dPosY, c3dWidth, c3dHeight);
                SetFrame(frame);
            }

            // Translucent red background for Radar and translucent blue for the other types.
            SolidColorBrush hudBackground = new SolidColorBrush();
            hudBackground.Color = type == HUDType.Radar
                    ? Color.FromArgb(0x32, 0xff, 0x00, 0x00)
                    : Color.FromArgb(0x32, 0x0, 0x00, 0xff);
            Background = hudBackground;

            // OnIdle runs each time the dispatcher thread goes idle and handles hover, selection
            // and the cursor; Uninit removes it.
            ComponentDispatcher.ThreadIdle += new EventHandler(OnIdle);
        }
        #endregion

        #region Uninit
        /// <summary>
        /// Unregisters the same monitors Init registered, including the Cursor3D one for Pointer3D,
        /// and stops the idle hover handling; Init starts both again.
        /// </summary>
        public void Uninit()
        {
            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            ComponentDispatcher.ThreadIdle -= new EventHandler(OnIdle);
            IStoreMonitorCom monitor = this;
            _CommonGraphicsStoreItem.UnregisterMonitor(ref monitor);
            monitor = this;
            _SkinsStoreItem.UnregisterMonitor(ref monitor);

            if (Is3DType)
            {
                monitor = this;
                _cursor3DStoreItem.UnregisterMonitor(ref monitor);
            }
        }
        #endregion
        #region OnIdle
        /// <summary>
        /// Polls on idle rather than on mouse events. It stores the border index under the mouse
        /// for DragStarted, selects a visible HUD on a left press while hovered, and sets the
        /// cursor.
        /// </summary>
        private void OnIdle(object sender, EventArgs e)
        {
            int inHUD = 0;
            int inHUDBorder = 0;

            Point mouseCurrentPos = Mouse.GetPosition(_canvas);
            ECanvaBorderIndex tempBorderIndex = ECanvaBorderIndex.kBorder_Null;

            // The hit distance is 12 px on either side of each edge, in canvas coordinates.
            _eBorderIndex = GetRadarBorderIndex(mouseCurrentPos,
                (float)Canvas.GetLeft(this), (float)Canvas.GetTop(this),
                (float)this.Width, (float)this.Height, _fresizeMargin * 2);
            if (_eBorderIndex > ECanvaBorderIndex.kBorder_Null && _eBorderIndex < ECanvaBorderIndex.kBorder_Tot)
            {
                tempBorderIndex = _eBorderIndex;
                inHUDBorder++;
            }

            if (this.IsMouseOver && _displayState)
            {
                //select feature
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    // Selection is only set to true here; the display-state callback is what
                    // clears it.
                    IsSelected = true;
                }

                inHUD++;
            }

            if (!_displayState)
            {
                this.Cursor = Cursors.Arrow;
            }
            else
            {
                if (Is3DType)
                {
                    this.Cursor = Cursors.Hand;
                }
                else
                {
                    // The cursor is left unchanged while a move or resize is in progress, so the
                    // drag cursor stays even after the mouse leaves the edge zone.
                    if (_eCurrentAction == ECurrentAction.kNone)
                    {
                        if (inHUDBorder > 0)
                        {
                            this.Cursor = GetRadarCursor(tempBorderIndex);
                        }
                        else if (inHUD > 0)
                        {
                            this.Cursor = Cursors.ScrollAll;
                        }
                        else
                        {
                            this.Cursor = Cursors.Arrow;
                        }
                    }
                }
            }
        }
        #endregion

        #region setFrame
        /// <summary>
        /// Applies an absolute frame, as used for Pointer3D: the size is set before the position so
        /// UpdateBorderRect sees both.
        /// </summary>
        private void SetFrame(Rect frame)
        {
            Width = frame.Width;
            Height = frame.Height;

            Canvas.SetLeft(this, frame.Left);
            Canvas.SetTop(this, frame.Top);
            UpdateBorderRect();

            _radarCenterPos.X = frame.Left + Width * 0.5;
            _radarCenterPos.Y = frame.Top + Height * 0.5;
        }
        #endregion

        #region setSizeAndPosition
        /// <summary>
        /// Inverse of the move mapping: each ratio in -1..1 places the center across its canvas
        /// axis. With an 800x500 canvas, Radar scale 0.4 and X ratio 0.5, the size is 0.4 * 500 + 6
        /// = 206 and the left is 400 + 200 - 103 = 497.
        /// </summary>
        private void SetSizeAndPosition(float currentScaleRatio, float currentRadarRatioPosX, float currentRadarRatioPosY)
        {
            float radarMargin = _fresizeMargin;
            if (!Is3DType)
            {
                float radarWidth = currentScaleRatio * (float)_canvas.ActualHeight * _widthScaleRatio + radarMargin;
                float radarHeight = currentScaleRatio * (float)_canvas.ActualHeight + radarMargin;
                Width = radarWidth;
                Height = radarHeight;
            }
            else
            {
                Width = _cursor3Dw;
                Height = _cursor3Dh;
            }
            float radarPosX = (float)(_canvas.ActualWidth * 0.5 + currentRadarRatioPosX * _canvas.ActualWidth * 0.5 - Width * 0.5);
            float radarPosY = (float)(_canvas.ActualHeight * 0.5 + currentRadarRatioPosY * _canvas.ActualHeight * 0.5 - Height * 0.5);

            _radarCenterPos.X = radarPosX + Width * 0.5;
            _radarCenterPos.Y = radarPosY + Height * 0.5;

            Canvas.SetLeft(this, radarPosX);
            Canvas.SetTop(this, radarPosY);

            UpdateBorderRect();
        }
        #endregion

        #region getRadarCursor
        /// <summary>
        /// Straight edges map to resize cursors, corners to diagonal ones, and anything else to
        /// Arrow.
        /// </summary>
        private static Cursor GetRadarCursor(ECanvaBorderIndex eBorderIndex)
        {
            if (eBorderIndex == ECanvaBorderIndex.kBorder_Top || eBorderIndex == ECanvaBorderIndex.kBorder_Down)
            {
                return Cursors.SizeNS;
            }
            else if (eBorderIndex == ECanvaBorderIndex.kBorder_Left || eBorderIndex == ECanvaBorderIndex.kBorder_Right)
            {
                return Cursors.SizeWE;
            }
            else if (eBorderIndex == ECanvaBorderIndex.kBorder_TopLeft || eBorderIndex == ECanvaBorderIndex.kBorder_DownRight)
            {
                return Cursors.SizeNWSE;
            }
            else if (eBorderIndex == ECanvaBorderIndex.kBorder_DownLeft || eBorderIndex == ECanvaBorderIndex.kBorder_TopRight)
            {
                return Cursors.SizeNESW;
            }
            else
            {
                return Cursors.Arrow;
            }
        }
        #endregion

        #region getRadarBorderIndex
        /// <summary>
        /// Top is tested before bottom and horizontal before vertical, so near two edges the corner
        /// or the top wins. Vertical tests use the half-open range [y, y+h), so a point just below
        /// the bottom edge counts as Down, not as a corner.
        /// </summary>
        private static ECanvaBorderIndex GetRadarBorderIndex(Point mousePos,
            float radarPosX, float radarPosY, float radarWidth, float radarHeight, float delta)
        {
            if (IsOnHorizontalLine(mousePos, radarPosX, radarPosY, radarWidth, delta))
            {
                if (IsOnVerticalLine(mousePos, radarPosX, radarPosY, radarHeight, delta))
                {
                    return ECanvaBorderIndex.kBorder_TopLeft;
                }
                else if (IsOnVerticalLine(mousePos, radarPosX + radarWidth, radarPosY, radarHeight, delta))
                {
                    return ECanvaBorderIndex.kBorder_TopRight;
                }
                else
                {
                    return ECanvaBorderIndex.kBorder_Top;
                }
            }
            else if (IsOnHorizontalLine(mousePos, radarPosX, radarPosY + radarHeight, radarWidth, delta))
            {
                if (IsOnVerticalLine(mousePos, radarPosX, radarPosY, radarHeight, delta))
                {
                    return ECanvaBorderIndex.kBorder_DownLeft;
                }
                else if (IsOnVerticalLine(mousePos, radarPosX + radarWidth, radarPosY, radarHeight, delta))
                {
                    return ECanvaBorderIndex.kBorder_DownRight;
                }
                else
                {
                    return ECanvaBorderIndex.kBorder_Down;
                }
            }
            else if (IsOnVerticalLine(mousePos, radarPosX, radarPosY, radarHeight, delta))
            {
                return ECanvaBorderIndex.kBorder_Left;
            }
            else if (IsOnVerticalLine(mousePos, radarPosX + radarWidth, radarPosY, radarHeight, delta))
            {
                return ECanvaBorderIndex.kBorder_Right;
            }
            else
            {
                return ECanvaBorderIndex.kBorder_Null;
            }
        }
        #endregion

        #region isOnVerticalLine
        /// <summary>
        /// True within delta of x horizontally, from y up to but excluding y + h.
        /// </summary>
        private static bool IsOnVerticalLine(Point pos, float x, float y, float h, float delta)
        {
            return Math.Abs(pos.X - x) <= delta && (pos.Y >= y && pos.Y < y + h);
        }
        #endregion

        #region isOnHorizontalLine
        private static bool IsOnHorizontalLine(Point pos, float x, float y, float w, float delta)
        {
            return Math.Abs(pos.Y - y) <= delta && (pos.X >= x && pos.X < x + w);
        }
        #endregion

        #region getItemPath
        /// <summary>
        /// A null item gives an empty path.
        /// </summary>
        private string GetItemPath(IItem item)
        {
            String sItemPath = "";
            if (item != null)
            {
                item.GetPath(ref sItemPath);
            }
            return sItemPath;
        }
        #endregion

        #region DataSystem
        /// <summary>
        /// Called by the store for monitored items. Display state is read at once, and selection
        /// follows it on the canvas dispatcher, so showing the HUD selects it and hiding deselects
        /// it.
        /// </summary>
        void IStoreMonitorCom.OnValueChanged(string szPath)
        {
            if (szPath == _displayStateValuePath)
            {
                _displayStateValue.Get(out _displayState);
                _canvas.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                {
                    IsSelected = _displayState;
                }));
            }
            else if (szPath == _objectPosXRatioValueFloatPath ||
                    szPath == _objectPosYRatioValueFloatPath ||
                    szPath == _scaleRatioValueFloatPath ||
                    szPath == _cursor3DWidthValuePath ||
                    szPath == _cursor3DHeightValuePath)
            {
                // Any tracked position, scale or cursor size change rereads all bound values and
                // relayouts on the canvas dispatcher.
                _canvas.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                {
                    if (Is3DType)
                    {

                        float width = 0, height = 0, posX = 0, posY = 0;
                        _cursor3DWidth.Get(out width);
                        _cursor3DHeight.Get(out height);
                        _cursor3DPosX.Get(out posX);
                        _cursor3DPosY.Get(out posY);

                        Rect frame = new Rect(posX, posY, width, height);
                        SetFrame(frame);
                    }
                    else
                    {
                        float currentScaleRatio = 0;
                        float currentRadarRatioPosX = 0;
                        float currentRadarRatioPosY = 0;
                        _scaleRatioValueFloat.Get(out currentScaleRatio);
                        _objectPosXRatioValueFloat.Get(out currentRadarRatioPosX);
                        _objectPosYRatioValueFloat.Get(out currentRadarRatioPosY);

                        SetSizeAndPosition(currentScaleRatio, currentRadarRatioPosX, currentRadarRatioPosY);
                    }
                }));
            }
        }
        #endregion
        #region item was deleted by other modules
        /// <summary>
        /// Deletions and additions are ignored, and the bound value fields are not refreshed.
        /// </summary>
        void IStoreMonitorCom.OnItemDeleted(string path)
        {
        }
        #endregion

        #region item was added by other modules
        void IStoreMonitorCom.OnItemAdded(string path)
        {
        }
        #endregion

        #region OnPropertyChanged
        private void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
        #endregion

        #region ChannelName
        /// <summary>
        /// Channel segment of the store paths; null for any other type.
        /// </summary>
        public string ChannelName
        {
            get
            {
                if (_type == HUDType.Radar)
                {
                    return "Radar";
                }

                if (_type == HUDType.Enhancer)
                {
                    return "Enhancer";
                }

                if (_type == HUDType.Pointer3D)
                {
                    return "Cursor3D";
                }
                return null;
            }
        }
        #endregion

        #region SkinRenderStoreName
        /// <summary>
        /// Full path from the store root, with the Skins prefix, as UpdateCurrentSkinIndex uses it.
        /// </summary>
        public string SkinRenderStoreName
        {
            get
            {
                return _currentSkinStorePath + "." + ChannelName + ".Render";
            }
        }
        #endregion

        #region SkinDesignStoreName
        /// <summary>
        /// Same base as SkinRenderStoreName with a Design suffix.
        /// </summary>
        public string SkinDesignStoreName
        {
            get
            {
                return _currentSkinStorePath + "." + ChannelName + ".Design";
            }
        }
        #endregion

        #region widthScaleRatioForEnhancer
        /// <summary>
        /// Enhancer HUD width as a multiple of its height.
        /// </summary>
        private const float widthScaleRatioForEnhancer = 2.21f;
        #endregion
    }
}
