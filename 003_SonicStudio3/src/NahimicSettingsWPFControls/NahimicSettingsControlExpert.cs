using NahimicSettingsControlExpertLib;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// Holds the expert settings object (the driver's devices and their stores) that every window
    /// shares.
    /// </summary>
    public class NahimicSettingsControlExpert
    {
        public static NSControlExpert s_NahimicSettings = new NSControlExpert();
    }
}
