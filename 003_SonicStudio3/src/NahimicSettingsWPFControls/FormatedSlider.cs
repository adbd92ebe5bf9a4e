using System.Windows.Controls;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// The slider that the settings sliders build on.
    /// </summary>
    public class FormatedSlider : Slider
    {
    }
}
