/*
 * Settings row that wraps one InputDevice.ShortcutInput (PART_ShortcutInput) with labels, an error
 * message and a cancel button. It plugs a validator into the input, shows the input's Error
 * through ShortcutErrorToMessageConverter, and listens to a static change event shared by every
 * ShortcutInput. That event lets it clear its own shortcut when another input is capturing the
 * same value. It also records the first value its own input reports as the default that cancel
 * restores. IsCancelEnabled is recomputed from that default, and a change notification is raised
 * each time the input reports a value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace SonicRadar3.SettingsPage
{
    /// <summary>
    /// Interaction logic for ShortcutInputZone.xaml
    /// </summary>
    public partial class ShortcutInputZone : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(ShortcutInputZone), new UIPropertyMetadata(null));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public static readonly DependencyProperty DSPropertyNameProperty =
            DependencyProperty.Register("DSPropertyName", typeof(string), typeof(ShortcutInputZone), new UIPropertyMetadata(null));

        public string DSPropertyName
        {
            get { return (string)GetValue(DSPropertyNameProperty); }
            set { SetValue(DSPropertyNameProperty, value); }
        }

        public static readonly DependencyProperty LabelInfoProperty =
            DependencyProperty.Register("LabelInfo", typeof(string), typeof(ShortcutInputZone), new UIPropertyMetadata(null));

        public string LabelInfo
        {
            get { return (string)GetValue(LabelInfoProperty); }
            set { SetValue(LabelInfoProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _defaultValueSet = false;
        private uint _defaultValue;

        /// <summary>
        /// False until the input has reported its first value. After that it is true whenever the
        /// current value differs from the default, and only then can cancel change anything.
        /// </summary>
        public bool IsCancelEnabled
        {
            get
            {
                if (!_defaultValueSet)
                {
                    return false;
                }
                else
                {
                    return (_defaultValue != this.PART_ShortcutInput.Value);
                }
            }
        }

        public ShortcutInputZone()
        {
            InitializeComponent();
            Initialize();
        }

        public void Initialize()
        {
            this.PART_ShortcutInput.ValidateValue += new InputDevice.ShortcutInput.ValidateValueDelegate(ValidateShortcutValue);
            // Static event: every loaded zone hears value changes from every ShortcutInput, not
            // just its own. Unloaded leaves it and Loaded joins it again.
            InputDevice.ShortcutInput.GlobalValueChanged += new InputDevice.ShortcutInput.ValueChangedDelegate(GlobalShortcutValueChanged);
            Unloaded += delegate { InputDevice.ShortcutInput.GlobalValueChanged -= GlobalShortcutValueChanged; };
            Loaded += delegate
            {
                // Loaded also fires after the constructor has already subscribed. Removing the
                // handler first keeps it from being attached twice.
                InputDevice.ShortcutInput.GlobalValueChanged -= GlobalShortcutValueChanged;
                InputDevice.ShortcutInput.GlobalValueChanged += GlobalShortcutValueChanged;
            };

            ShortcutErrorToMessageConverter converter = new ShortcutErrorToMessageConverter();
            // OneWay binding: the inner input's Error value becomes the content of PART_Message.
            Binding errorMessageBinding = new Binding("Error");
            errorMessageBinding.Converter = converter;
            errorMessageBinding.Source = this.PART_ShortcutInput;
            errorMessageBinding.Mode = BindingMode.OneWay;
            this.PART_Message.SetBinding(ContentControl.ContentProperty, errorMessageBinding);
        }

        private void GlobalShortcutValueChanged(DependencyObject d, uint newValue)
        {
            InputDevice.ShortcutInput shortcutInput = (d as InputDevice.ShortcutInput);

            // A different input that is capturing the same value as this one takes the shortcut,
            // and this input is cleared to 0.
            if (d != this.PART_ShortcutInput && newValue == this.PART_ShortcutInput.Value && shortcutInput.IsCapturing)
            {
                this.PART_ShortcutInput.Value = 0;
            }

            //Initialiser this._defaultValue
            if (d == this.PART_ShortcutInput)
            {
                // The first value this input reports becomes the default that cancel restores.
                // Later values do not replace it.
                if (!_defaultValueSet)
                {
                    _defaultValue = newValue;
                    _defaultValueSet = true;
                }

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsCancelEnabled"));
                }
            }
        }

        /// <summary>
        /// Rules, checked on the non-zero bytes: no key from F1 to F9 (the range test relies on F1
        /// to F9 being consecutive in Key), at least two keys, and at least one Ctrl, Shift or Alt
        /// key. For example, bytes that decode to A and B fail because there is no modifier.
        /// </summary>
        private bool ValidateShortcutValue(uint shortcutValue)
        {
            Byte[] keycodes = BitConverter.GetBytes(shortcutValue);
            List<Key> keys = new List<Key>();

            for (int i = 0; i < 4; i++)
            {
                if (keycodes[i] > 0)
                {
                    var key = KeyInterop.KeyFromVirtualKey(keycodes[i]);
                    if (key >= Key.F1 && key <= Key.F9) //can not contain F1 to F9
                    {
                        return false;
                    }
                    keys.Add(key);
                }
            }

            //must have at least 2 keys
            if (keys.Count() < 2)
            {
                return false;
            }

            //at least 1 ctrl, alt or shift
            if (!keys.Contains(Key.LeftCtrl) && !keys.Contains(Key.RightCtrl)
                && !keys.Contains(Key.LeftShift) && !keys.Contains(Key.RightShift)
                && !keys.Contains(Key.LeftAlt) && !keys.Contains(Key.RightAlt))
            {
                return false;
            }

            return true;
        }

        private void PART_CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // IsCapturing is set to true during the write. This matches the IsCapturing check that
            // other zones run in GlobalShortcutValueChanged when this input changes.
            this.PART_ShortcutInput.IsCapturing = true;
            this.PART_ShortcutInput.SetValue(InputDevice.ShortcutInput.ValueProperty, _defaultValue);
            this.PART_ShortcutInput.IsCapturing = false;
        }
    }
}
