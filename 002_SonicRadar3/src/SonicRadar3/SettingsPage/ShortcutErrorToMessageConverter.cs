/*
 * Maps a nullable InputDevice.Errors value to the message shown under a shortcut field. Null gives
 * null, EngineIsNotReady gives fixed English text, InvalidShortcut gives the application resource
 * "MacroForbiddenCaptureLoc", and any other value gives null.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace SonicRadar3.SettingsPage
{
    [ValueConversion(typeof(InputDevice.Errors?), typeof(string))]
    public class ShortcutErrorToMessageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            InputDevice.Errors? error = (InputDevice.Errors?) value;

            if (error == InputDevice.Errors.EngineIsNotReady)
            {
                return "The shortcut engine is not running";
            }

            if (error == InputDevice.Errors.InvalidShortcut)
            {
                // FindResource throws if no resource with this key exists in the application's
                // resource scope.
                return System.Windows.Application.Current.FindResource("MacroForbiddenCaptureLoc");
            }

            return null;
        }

        /// <summary>
        /// One-way converter: nothing is ever written back to Error.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
