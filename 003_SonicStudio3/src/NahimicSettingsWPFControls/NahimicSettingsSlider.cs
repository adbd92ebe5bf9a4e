/*
 * Binds a FormatedSlider to a float setting. On load the range is taken from the setting's traits
 * before the value is read, and Notify repeats the read whenever the setting is written. A move by
 * the user writes the new value back and then raises ValueChanged.
 */
using System;
using System.Windows;
using NahimicSettingsControlLib;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// A slider over a float setting, ranged by the setting's traits. Moving it writes the setting
    /// and raises ValueChanged.
    /// </summary>
    public class NahimicSettingsSlider : SettingsUserControl
    {
        private readonly FormatedSlider _slider = new FormatedSlider();
        private bool _isUpdating;

        public event EventHandler ValueChanged;

        public NahimicSettingsSlider()
        {
            Content = _slider;
            _slider.ValueChanged += Slider_ValueChanged;
            Loaded += NahimicSettingsSlider_Loaded;
        }

        public override void Notify(ENahimicSetting eSetting)
        {
            float value;
            SettingsHandler.NSSetting.GetFloatSetting(out value);
            _isUpdating = true;
            _slider.Value = value;
            _isUpdating = false;
        }

        private void NahimicSettingsSlider_Loaded(object sender, RoutedEventArgs e)
        {
            float defaultValue, minValue, maxValue;
            SettingsHandler.NSSetting.GetFloatTraits(out defaultValue, out minValue, out maxValue);
            // Changing Minimum or Maximum can coerce Value and raise ValueChanged; the flag keeps
            // that coerced value from being written to the store.
            _isUpdating = true;
            _slider.Minimum = minValue;
            _slider.Maximum = maxValue;
            _isUpdating = false;
            Notify(NSetting);
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isUpdating)
            {
                return;
            }
            // The slider works in double; the cast narrows the value to the float the store takes.
            SettingsHandler.NSSetting.SetFloatSetting((float)e.NewValue);
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }
    }
}
