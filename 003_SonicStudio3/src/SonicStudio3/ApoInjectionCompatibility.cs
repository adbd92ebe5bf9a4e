/*
 * Decides whether a device passes a compatibility test. The system qualifies when any render
 * endpoint's hardware id contains one of the listed SUBSYS markers. The device qualifies when its
 * hardware id contains a listed VID/PID pair or, failing that, its description contains the listed
 * text. Every match is a case-insensitive substring test on lowered strings.
 */
using System.Linq;
using AudioDeviceManager;
using NAudio.CoreAudioApi;

namespace SonicStudio3
{
    public static class ApoInjectionCompatibility
    {

        public static bool IsAvailable(string deviceHwid, string deviceDescription)
        {
            // The system scan runs on every call, even when the device fails, and enumerates every
            // render endpoint each time.
            var isSystemCompatible = IsSystemCompatible();
            var isDeviceCompatible = IsDeviceCompatible(deviceHwid);
            var isDeviceDescriptionCompatible = false;

            if (!isDeviceCompatible)
            {
                // The description is read only when the hardware id matches no listed pair, so
                // only then must it be non-null.
                isDeviceDescriptionCompatible = IsDeviceDescriptionCompatible(deviceDescription);
            }

            return isSystemCompatible && (isDeviceCompatible || isDeviceDescriptionCompatible);
        }

        internal static bool IsDeviceDescriptionCompatible(string deviceDescription)
        {
            var idsToCheck = "vive".Split('|');
            var isCompatible = false;
            foreach (var deviceId in idsToCheck)
            {
                if (deviceDescription.ToLower().Contains(deviceId.ToLower()))
                {
                    isCompatible = true;
                    break;
                }
            }
            return isCompatible;
        }

        internal static bool IsDeviceCompatible(string deviceHwid)
        {
            // For example, an id containing "vid_0d8c&pid_0012" in any letter case matches the
            // first entry, while a null id never matches.
            var idsToCheck = "VID_0D8C&PID_0012|VID_2833&PID_0330".Split('|');
            var isCompatible = false;
            foreach (var deviceId in idsToCheck)
            {
                if (deviceHwid != null && deviceHwid.ToLower().Contains(deviceId.ToLower()))
                {
                    isCompatible = true;
                    break;
                }
            }
            return isCompatible;
        }

        internal static bool IsSystemCompatible()
        {
            var idsToCheck = "SUBSYS_10438723|SUBSYS_10438735|SUBSYS_1043874F|SUBSYS_1043874D".Split('|');
            var enumerator = new MMDeviceEnumerator();
            // DeviceState.All also counts disabled and unplugged endpoints, so a matching endpoint
            // need not be active.
            var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Render,
                DeviceState.All);
            foreach (var device in devices)
            {
                var deviceHwid = AudioDevice.GetHardwareId(device);
                var result = from element in idsToCheck
                             where deviceHwid != null && deviceHwid.ToLower().Contains(element.ToLower())
                             select element;
                if (result.Any())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
