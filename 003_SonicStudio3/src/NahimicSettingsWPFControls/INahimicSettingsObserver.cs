using System;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// Told by NahimicSettingsControl.s_NahimicSettingsObserverHandler of applications the settings
    /// store gains.
    /// </summary>
    public interface INahimicSettingsObserver
    {
        void ApplicationAdded(Guid appId);
    }
}
