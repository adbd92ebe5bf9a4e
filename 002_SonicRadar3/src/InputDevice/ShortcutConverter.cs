/*
 * Turns a packed shortcut value into readable text for WPF bindings. Each byte of the uint is one
 * virtual-key code, read in BitConverter's machine byte order, and the readable names are joined
 * with " + ". The conversion only goes one way.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Input;

namespace InputDevice
{
    [ValueConversion(typeof(uint), typeof(string))]
    public class ShortcutConverter : IValueConverter
    {
        /// <summary>
        /// Byte 0 is always shown, even when it is zero, but bytes 1 to 3 are shown only when
        /// non-zero. For example, on a little-endian machine 0x00004241 gives bytes [0x41, 0x42, 0,
        /// 0] and the text "A + B".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            uint shortcutValue = (uint)value;
            string result = "";

            //we have to conert unint to 4 bytes
            Byte[] keycodes = BitConverter.GetBytes(shortcutValue);
            
            result = System.Windows.Input.KeyInterop.KeyFromVirtualKey(keycodes[0]).ToString();
            for (int i = 1; i < 4; i++)
                if (keycodes[i] > 0)
                {
                    result = result + " + " + System.Windows.Input.KeyInterop.KeyFromVirtualKey(keycodes[i]);
                }

            if (result.Length == 0)
            {
                result = "None";
            }

            return result;
        }

        /// <summary>
        /// Returns UnsetValue, so a two-way binding never writes text back into the shortcut value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
