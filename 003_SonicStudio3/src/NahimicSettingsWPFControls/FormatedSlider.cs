using System.Globalization;
using System.Windows.Controls;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// A slider whose tooltip shows its value, rounded to a whole number.
    /// </summary>
    public class FormatedSlider : Slider
    {
        public FormatedSlider()
        {
            ToolTip = FormatValue();
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            ToolTip = FormatValue();
        }

        private string FormatValue()
        {
            return Value.ToString("0", CultureInfo.CurrentCulture);
        }
    }
}
