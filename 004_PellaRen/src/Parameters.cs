using System.Windows;

namespace PellaRen
{
    /// <summary>
    /// Root of the per-user XML file. Public fields are what XmlSerializer writes, and it fills
    /// them from these initializers wherever the file leaves them out.
    /// </summary>
    public class Parameters
    {
        public int ActivePresetID = 1;
        public double Smoothness = 0.1; // float between 0 and 1

        public double Opacity = 0.8;        // float between 0 and 1
        public float Size = 0.16f;        // float between 0 and 1
        public Point Position = new Point(0.5, 0.7);

        /// <summary>
        /// Four ints per hotkey: modifier codes in the first three slots, 0 meaning unused, and the
        /// key code last.
        /// </summary>
        public int[] HideKey = { 0xA3, 0x0, 0x0, 0x60 };                                  // Ctrl + Numpad '0'
        public int[] OpacityPlusKey = { 0xA2, 0xA4, 0x0, 0x6B };                          // Ctrl + Alt + '+'
        public int[] OpacityMinusKey = { 0xA2, 0xA4, 0x0, 0x6D };                         // Ctrl + Alt + '-'
        public int[] SwitchOverlayPosKey = { 0xA2, 0xA4, 0x0, 0x51 };                     // Ctrl + Alt + 'Q'
        public int[] AdjustOverlaySizeKey = { 0xA2, 0xA4, 0x0, 0x53 };                    // Ctrl + Alt + 'S'
        public int[] SwitchEnhancerKey = { 0xA2, 0xA4, 0x0, 0x44 };                       // Ctrl + Alt + 'D'
        public int[] ActivateAudiodFilteringKey = { 0xA2, 0xA4, 0x0, 0x46 };              // Ctrl + Alt + 'F'

        public EModel GeometricShape = EModel.kModel_Diamond;
        public double BarOpacity = 0.8;
        public bool UseEnhancerColor = true;
        public bool GameDetectionActivated = false;
        public int[] BarRGBColor = {0xFF, 0xFF, 0xFF};
        public bool EnableAudioFiltering = false;

        public GamesManager GamesManager;
        public PresetManager PresetManager;
        /// <summary>
        /// Starts as the diamond model, as the Advanced window handles only the shown models.
        /// </summary>
        public EModel BarModel = EModel.kModel_Diamond;

        public void ActiveSmoothness(double smoothness)
        {
            if (PresetManager != null)
            {
                if (PresetManager.Preset1 != null) { PresetManager.Preset1.SetSmoothness(smoothness); }
                if (PresetManager.Preset2 != null) { PresetManager.Preset2.SetSmoothness(smoothness); }
                if (PresetManager.Preset3 != null) { PresetManager.Preset3.SetSmoothness(smoothness); }
                if (PresetManager.Preset4 != null) { PresetManager.Preset4.SetSmoothness(smoothness); }

                // Throws NullReferenceException when ActivePresetID matches no preset; the caller
                // must keep the ID valid.
                PresetManager.GetPresetFromID(ActivePresetID).ActiveSmoothness();
            }
        }
    }
}
