/*
 * Three one-way WPF value converters that turn a bool, or a null check, into a Visibility for
 * bindings; each ConvertBack returns null, so they are not used to write values back to the
 * source.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SonicRadar3
{
    /// <summary>
    /// Inverted mapping: true collapses the element and false shows it; input that is not a bool
    /// yields null.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public sealed class BoolToVisibilityCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Boolean))
                return null;

            return (Boolean)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Direct mapping: true shows the element and false collapses it; input that is not a bool
    /// yields null.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public sealed class BoolToVisibilityVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Boolean))
                return null;

            return (Boolean)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }


    /// <summary>
    /// Accepts any value: null hides the element but keeps its layout space, and anything else
    /// shows it.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public sealed class NullToVisibilityConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return System.Windows.Visibility.Hidden;

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
