/*
 * WPF converter that shows a bound element for an AudioDevice whose NahimicType is one of four
 * speaker or headphone types, or for which AudioDevicesService.isAPOInjected returns true.
 * Otherwise it hides the element.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

using AudioDeviceManager;

namespace SonicStudio3
{
    public class AudioDeviceToEQVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                // Hidden rather than Collapsed, so the element keeps its layout space.
                return Visibility.Hidden;
            }
            // A value that is not an AudioDevice throws InvalidCastException here.
            AudioDeviceManager.AudioDevice audioDevice = (AudioDeviceManager.AudioDevice)value;
            AudioDeviceManager.EAudioDeviceType type = audioDevice.NahimicType;
            if (IsAudioDeviceTypeVisible(type) || AudioDevicesService.isAPOInjected(audioDevice))
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Hidden;
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is one-way; a binding that writes back throws.
            throw new Exception("not allowed to convert back a visibility to form factor override");
        }

        /// <summary>
        /// Headphones, Speakers, Headset and InternalSpeakers are visible; every other type depends
        /// on the APO check alone.
        /// </summary>
        public bool IsAudioDeviceTypeVisible(AudioDeviceManager.EAudioDeviceType type)
        {
            if (type == AudioDeviceManager.EAudioDeviceType.Headphones || type == AudioDeviceManager.EAudioDeviceType.Speakers
                || type == AudioDeviceManager.EAudioDeviceType.Headset || type == AudioDeviceManager.EAudioDeviceType.InternalSpeakers)
            {
                return true;
            }
            return false;
        }
    }
}
