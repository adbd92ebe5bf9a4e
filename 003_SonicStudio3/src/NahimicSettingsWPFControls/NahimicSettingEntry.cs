using NahimicSettingsControlLib;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// One setting that a NahimicSettingsReset puts back to its default.
    /// </summary>
    public class NahimicSettingEntry
    {
        public ENahimicSetting NSetting { get; set; }
    }
}
