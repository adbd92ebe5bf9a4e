/*
 * Provides a read-only text box that records a keyboard shortcut: a left-button click starts a
 * capture on a shared COM capture object, which reports back through CaptureCompleted or
 * CaptureCancelled. The captured key code is validated, stored in the Value dependency property,
 * and shown as text through a one-way binding with ShortcutConverter. Value changes raise the
 * instance ValueChanged event and a static hook, while IsCapturing and Error track progress for
 * the UI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Threading;
using InputDeviceCOMDllLib;

namespace InputDevice
{
    /// <summary>
    /// Implements ICaptureNotificationClient so the capture object can report the result of
    /// Capture(this) back to this instance.
    /// </summary>
    public class ShortcutInput : TextBox, ICaptureNotificationClient
    {
        #region //Define & Delegate & Event
        public static readonly DependencyProperty ValueProperty
            = DependencyProperty.Register("Value", typeof(UInt32), typeof(ShortcutInput),
            new UIPropertyMetadata((uint)0, new PropertyChangedCallback(OnValueChanged)));

        /// <summary>
        /// The per-instance ValueChanged event is raised first, then the static hook, while
        /// IsCapturing still holds; CaptureCompleted clears it after setting the value.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ShortcutInput shortcutinput = d as ShortcutInput;
            if (shortcutinput != null)
            {
                uint newValue = (uint)e.NewValue;
                uint oldValue = (uint)e.OldValue;

                // Raised for every change of Value, whether from a capture or from code.
                if (shortcutinput.ValueChanged != null)
                {
                    shortcutinput.ValueChanged(d, new RoutedPropertyChangedEventArgs<uint>(oldValue, newValue));
                }

                // IsCapturing is cleared here only when a static hook is set; otherwise
                // CaptureCompleted clears it.
                if (GlobalValueChanged != null)
                {
                    GlobalValueChanged(d, newValue);
                    shortcutinput.IsCapturing = false;
                }
            }
        }

        public UInt32 Value
        {
            get { return (UInt32)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty IsCapturingProperty
            = DependencyProperty.Register("IsCapturing", typeof(bool), typeof(ShortcutInput),
            new UIPropertyMetadata(false));

        public bool IsCapturing
        {
            get { return (bool)GetValue(IsCapturingProperty); }
            set { SetValue(IsCapturingProperty, value); }
        }

        public static readonly DependencyProperty ErrorProperty
            = DependencyProperty.Register("Error", typeof(Errors?), typeof(ShortcutInput),
            new UIPropertyMetadata(null));

        public Errors? Error
        {
            get { return (Errors?)GetValue(ErrorProperty); }
            set { SetValue(ErrorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<uint> ValueChanged;

        public delegate bool ValidateValueDelegate(UInt32 shortcutValue);
        /// <summary>
        /// Optional check run on each captured code; returning false rejects it with
        /// Errors.InvalidShortcut and leaves Value unchanged.
        /// </summary>
        public ValidateValueDelegate ValidateValue;

        public delegate void ValueChangedDelegate(DependencyObject d, UInt32 value);
        /// <summary>
        /// Static, so one handler sees value changes of every ShortcutInput instance.
        /// </summary>
        public static ValueChangedDelegate GlobalValueChanged;
        #endregion

        /// <summary>
        /// One capture object shared by all instances, created by the first constructor that
        /// succeeds.
        /// </summary>
        private static ICapture _inputCapture = null;

        public ShortcutInput()
            : base()
        {
            // If creation fails, this instance is disabled and the field stays null, so the next
            // instance tries again.
            if (_inputCapture == null)
            {
                try
                {
                    _inputCapture = new CaptureClass();
                }
                catch
                {
                    this.IsEnabled = false;
                }
            }
            this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(ShortcutInput_MouseUp);
            this.LostFocus += new RoutedEventHandler(ShortcutInput_LostFocus);
            ShortcutConverter converter = new ShortcutConverter();
            Binding binding = new Binding("Value");
            binding.Converter = converter;
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            // A one-way binding from Value to Text, so typing cannot change Value; IsReadOnly also
            // blocks editing.
            this.SetBinding(TextBox.TextProperty, binding);
            this.IsReadOnly = true;
        }

        void ShortcutInput_LostFocus(object sender, RoutedEventArgs e)
        {
            _inputCapture.CancelCapture();
        }

        public void CaptureCancelled()
        {
            this.IsCapturing = false;
        }

        public void CaptureCompleted(int keycode)
        {
            // Every update below runs through the control's dispatcher.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
            {
                uint newValue = (uint)keycode;

                // A rejected code sets the error and ends the capture without touching Value.
                if (ValidateValue != null && !ValidateValue(newValue))
                {
                    Error = Errors.InvalidShortcut;
                    IsCapturing = false;
                    return;
                }

                Value = newValue;
                Error = Errors.OK;
                IsCapturing = false;
            }));
        }

        private void ShortcutInput_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Cancelling first stops any capture still running, which may belong to another
                // instance, since the capture object is shared.
                _inputCapture.CancelCapture();
                _inputCapture.Capture(this);
                // Set only after Capture returns without an exception.
                IsCapturing = true;
            }
            catch
            {
                // Any failure, including a capture object that was never created, is reported as
                // EngineIsNotReady; IsCapturing keeps its previous value.
                Error = Errors.EngineIsNotReady;
            }
        }

    }
}
