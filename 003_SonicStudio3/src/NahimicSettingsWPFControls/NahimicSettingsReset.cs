/*
 * On a mouse-up, opens each listed setting through the SettingsHandler, reads its float traits and
 * writes the default back. Each write goes through the announcing wrapper, so loaded controls
 * bound to those settings refresh.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// Puts the float settings of its list back to their defaults when clicked.
    /// </summary>
    public class NahimicSettingsReset : SettingsUserControl
    {
        public List<NahimicSettingEntry> NSettingList { get; }

        public NahimicSettingsReset()
        {
            NSettingList = new List<NahimicSettingEntry>();
            Background = Brushes.Transparent;
            Content = "Reset";
            MouseUp += NahimicSettingsReset_MouseUp;
        }

        private void NahimicSettingsReset_MouseUp(object sender, MouseButtonEventArgs e)
        {
            foreach (NahimicSettingEntry entry in NSettingList)
            {
                // Each entry is opened in this control's own store, chosen by its NSDeviceId; an
                // empty list makes the click do nothing.
                var setting = SettingsHandler.Open(entry.NSetting);
                float defaultValue, minValue, maxValue;
                setting.GetFloatTraits(out defaultValue, out minValue, out maxValue);
                setting.SetFloatSetting(defaultValue);
            }
        }
    }
}
