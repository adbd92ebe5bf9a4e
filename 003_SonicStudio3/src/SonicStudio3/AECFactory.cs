/*
 * Picks an IAECFx implementation from the active capture endpoints. Each endpoint's hardware id
 * goes to the COM device checker. The first endpoint that is reported valid and whose lowered id
 * contains the ID_REALTEK marker, or either ID_CONEXANT marker, yields the matching cached
 * RealtekFx or ConexantFx.
 */
using System.Linq;
using CheckDevicesCOMLib;
using NAudio.CoreAudioApi;

namespace SonicStudio3
{
    internal static class AECFactory
    {
        /// <summary>
        /// Each instance is created on its first match and then returned by every later call that
        /// matches the same marker.
        /// </summary>
        private static IAECFx realtek = null;
        private static IAECFx conexant = null;

        public static IAECFx getAECFXImpl()
        {
            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
            MMDeviceCollection devices = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);

            CheckDevicesCOMClass checkDeviceCOM = new CheckDevicesCOMClass();
            bool valid;
            string hwid;

            // Endpoints are tried in enumeration order; a valid endpoint that matches no marker is
            // skipped and the search goes on.
            foreach (MMDevice mmDevice in devices)
            {
                if (mmDevice != null)
                {
                    hwid = AudioDeviceManager.AudioDevice.GetHardwareId(mmDevice);
                    checkDeviceCOM.IsDeviceValid(hwid, out valid);
                    if (valid)
                    {
                        if (hwid.ToLower().Contains(AudioDeviceManager.AudioDevice.ID_REALTEK))
                        {
                            if (realtek == null)
                                realtek = new RealtekFx();
                            return realtek;
                        }
                        else if (hwid.ToLower().Contains(AudioDeviceManager.AudioDevice.ID_CONEXANT) ||
                                 hwid.ToLower().Contains(AudioDeviceManager.AudioDevice.ID_CONEXANToem))
                        {
                            if (conexant == null)
                                conexant = new ConexantFx();
                            return conexant;
                        }
                    }
                }
            }
            // Null when no active capture endpoint is both valid and matched.
            return null;
        }

    }
}
