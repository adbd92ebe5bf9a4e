using System;
using NahimicSettingsControlLib;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// Told by NahimicSettingsControl.s_NahimicSettingsObserverHandler of changes in the settings store.
    /// </summary>
    public interface INahimicSettingsObserver
    {
        void SettingChanged(ENahimicSetting eSetting, Guid? appId, Guid? profileId);
        void StreamListChanged();
        void ApplicationAdded(Guid appId);
    }
}
