// Stand-in for the driver's capture notification COM library (AudioCaptureNotificationControlCOMDllLib).
// Keeps the notification's on/off state and its popup state in memory; callers make a new object
// per call, so the state is static.
namespace AudioCaptureNotificationControlCOMDllLib
{
    public interface AudioCaptureNotificationControlCOM
    {
        void Enable(bool enable);
        void EnablePopup(bool enable);
        void IsEnabled(out bool isEnabled);
        void IsPopupEnabled(out bool isEnabled);
    }

    public class AudioCaptureNotificationControlCOMClass : AudioCaptureNotificationControlCOM
    {
        static volatile bool s_enabled;
        static volatile bool s_popupEnabled;

        public void Enable(bool enable) { s_enabled = enable; }
        public void EnablePopup(bool enable) { s_popupEnabled = enable; }
        public void IsEnabled(out bool isEnabled) { isEnabled = s_enabled; }
        public void IsPopupEnabled(out bool isEnabled) { isEnabled = s_popupEnabled; }
    }
}
