// Stands in for APOInjectionCOMDllLib, the audio driver maker's COM library that installs its
// effects (APO) on an audio endpoint and restores the endpoint's own. The stand-in keeps the set of
// endpoint ids with the effects installed, shared by every APOInjectionCOMClass object.
using System;
using System.Collections.Generic;

namespace APOInjectionCOMDllLib
{
    public interface APOInjectionCOM
    {
        void IsInstalled(string deviceId, out bool installed);
        void Install(string deviceId);
        void Restore(string deviceId);
    }

    public class APOInjectionCOMClass : APOInjectionCOM
    {
        private static readonly HashSet<string> s_installed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public void IsInstalled(string deviceId, out bool installed)
        {
            lock (s_installed)
            {
                installed = s_installed.Contains(deviceId);
            }
        }

        public void Install(string deviceId)
        {
            lock (s_installed)
            {
                s_installed.Add(deviceId);
            }
        }

        public void Restore(string deviceId)
        {
            lock (s_installed)
            {
                s_installed.Remove(deviceId);
            }
        }
    }
}
