using System.Collections.Generic;
using NahimicSettingsControlLib;

namespace SonicStudio3
{
    /// <summary>
    /// The settings a snapshot saves from each profile and from the global store.
    /// </summary>
    public static class DataModel
    {
        public static List<ENahimicSetting> ProfileSettings = new List<ENahimicSetting>()
        {
            (ENahimicSetting)303, // kNhSet_RenderAmbientNRState
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_EXTREME,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_EXTREMEUPPER,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_BALANCED,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_BALANCEDUPPER,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_SOFT,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_SOFTUPPER
        };

        public static List<ENahimicSetting> GlobalSettings = new List<ENahimicSetting>()
        {
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_EXTREME,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_EXTREMEUPPER,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_BALANCED,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_BALANCEDUPPER,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_SOFT,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_SOFTUPPER
        };
    }
}
