// Stand-in for the launcher library NhBaseConfig: the launcher process that draws the overlay and
// its shared resources. NhLauncher keeps in memory what the program sends it (overlay opacity,
// position, size, hotkeys, bar model/opacity/colour, shown enhancer, filtering state, key capture)
// and hands back the current language. NhBaseConfig remembers the resource dictionaries and the
// language asked for; the theme assembly itself comes with the launcher on Windows.
// Enum values of the launcher protocol are not known here: members are numbered in order.
using System.Collections.Generic;
using System.Windows;

namespace NhBaseConfig
{
    /// <summary>
    /// The code names no language: the launcher's value is handed on as it is.
    /// </summary>
    public enum ELanguage
    {
    }

    /// <summary>
    /// Enhancer types shown by the launcher; 0 is "none" (an enhancer that names no type).
    /// </summary>
    public enum EEnhancer
    {
        NH_NONE = 0,
        NH_HEQ_NORMAL_2,
        NH_LEQ_ERB_BASS_SMALLER_2,
        NH_LEQ_ERB_MID_SMALLER_2,
        NH_LEQ_ERB_TREBLE_SMALLER_2,
        NH_THREAT,
        NH_PATH_FINDER,
        NH_HUMAN_VOICE,
        NH_LEQ_GUNFIRE_2
    }

    /// <summary>
    /// Commands the launcher sends in WM_COPYDATA's dwData.
    /// </summary>
    public enum ENhLauncherCommand
    {
        kCommand_ResetTitle,
        kCommand_ApplyAndClose,
        kCommand_CurrentShortcut,
        kCommand_SetOverlayState,
        kCommand_SetOverlayVisible,
        kCommand_GameDetected,
        kCommand_SetOpacity,
        kCommand_SetPosition,
        kCommand_SetSize,
        kCommand_SwitchEnhancer,
        kCommand_ToggleAudioFiltering,
        kCommand_HideKey,
        kCommand_SwitchOverlayPosKey,
        kCommand_OpacityPlusKey,
        kCommand_OpacityMinusKey,
        kCommand_AdjustOverlaySizeKey,
        kCommand_SwitchEnhancerKey,
        kCommand_LanguageChanged
    }

    /// <summary>
    /// Sub-messages of the overlay data messages.
    /// </summary>
    public enum ENhSMData
    {
    }

    public class NhBaseConfig
    {
        static readonly List<string> s_loadedResources = new List<string>();

        public static ELanguage Language { get; private set; }

        public static void LoadResources(string resourceNamespace, string xamlFile)
        {
            string key = resourceNamespace + "/" + xamlFile;
            if (!s_loadedResources.Contains(key))
            {
                s_loadedResources.Add(key);
            }
        }

        public static void SetLanguageResourceDictionary(ELanguage language)
        {
            Language = language;
        }
    }

    public static class NhLauncher
    {
        public static ELanguage CurrentLanguage;
        public static bool Loaded;
        public static double Opacity;
        public static Point Position;
        public static float Size;
        public static int[] HideKey;
        public static int[] OpacityMinusKey;
        public static int[] OpacityPlusKey;
        public static int[] SwitchOverlayPosKey;
        public static int[] AdjustOverlaySizeKey;
        public static int[] SwitchEnhancerKey;
        public static int[] ActivateAudiodFilteringKey;
        public static uint BarModel;
        public static double BarOpacity;
        public static int[] BarColor;
        public static EEnhancer DisplayedEnhancer;
        public static bool AudioEnhancerState;
        public static bool CapturingKey;

        public static ELanguage GetCurrentLanguage() { return CurrentLanguage; }
        public static void SendLoaded() { Loaded = true; }
        public static void SetOpacity(double opacity) { Opacity = opacity; }
        public static void SetPosition(Point position) { Position = position; }
        public static void SetSize(float size) { Size = size; }
        public static void SetHideKey(int[] keys) { HideKey = (int[])keys.Clone(); }
        public static void SetOpacityMinusKey(int[] keys) { OpacityMinusKey = (int[])keys.Clone(); }
        public static void SetOpacityPlusKey(int[] keys) { OpacityPlusKey = (int[])keys.Clone(); }
        public static void SetSwitchOverlayPosKey(int[] keys) { SwitchOverlayPosKey = (int[])keys.Clone(); }
        public static void SetAdjustOverlaySizeKey(int[] keys) { AdjustOverlaySizeKey = (int[])keys.Clone(); }
        public static void SetSwitchEnhancerKey(int[] keys) { SwitchEnhancerKey = (int[])keys.Clone(); }
        public static void SetActivateAudiodFilteringKey(int[] keys) { ActivateAudiodFilteringKey = (int[])keys.Clone(); }
        public static void SetBarModel(uint model) { BarModel = model; }
        public static void SetBarOpacity(double opacity) { BarOpacity = opacity; }
        public static void SetBarColor(int[] rgb) { BarColor = (int[])rgb.Clone(); }
        public static void DisplayEnhancer(EEnhancer enhancer) { DisplayedEnhancer = enhancer; }
        public static void DisplayAudioEnhancerState(bool state) { AudioEnhancerState = state; }
        public static void StartCaptureKey() { CapturingKey = true; }
        public static void StopCaptureKey() { CapturingKey = false; }
    }
}
