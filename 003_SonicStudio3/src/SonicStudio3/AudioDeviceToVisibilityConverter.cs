/*
 * One-way WPF converter: a non-null AudioDevice makes the bound element Visible, null makes it
 * Hidden, and converting back always throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

using AudioDeviceManager;

namespace SonicStudio3
{
    public class AudioDeviceToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast comes before the null check; null passes through it, but any other type
            // throws InvalidCastException.
            AudioDeviceManager.AudioDevice audioDevice = (AudioDeviceManager.AudioDevice)value;
            if (audioDevice == null)
            {
                return Visibility.Hidden;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("not allowed to convert back a visibility to AudioDevice");
        }
    }
}
