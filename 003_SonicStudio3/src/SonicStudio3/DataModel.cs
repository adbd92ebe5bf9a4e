/*
 * Holds two fixed lists of setting ids. They overlap: the six master-volume offsets appear in
 * both, so they are held both per profile and globally, while every other id is in one list only.
 */
using System.Collections.Generic;
using NahimicSettingsControlLib;

namespace SonicStudio3
{
    /// <summary>
    /// The settings a snapshot saves from each profile and from the global store.
    /// </summary>
    public static class DataModel
    {
        /// <summary>
        /// Seven ids: the render ambient noise-reduction state, the only id found just here, plus
        /// the six shared offsets.
        /// </summary>
        public static List<ENahimicSetting> ProfileSettings = new List<ENahimicSetting>()
        {
            ENahimicSetting.kNhSet_RenderAmbientNRState,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_EXTREME,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_EXTREMEUPPER,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_BALANCED,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_BALANCEDUPPER,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_SOFT,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_SOFTUPPER
        };

        /// <summary>
        /// Twenty ids: the six shared offsets, four capture on/off and state switches, and ten
        /// capture EQ bands from 32 to 16k.
        /// </summary>
        public static List<ENahimicSetting> GlobalSettings = new List<ENahimicSetting>()
        {
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_EXTREME,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_EXTREMEUPPER,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_BALANCED,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_BALANCEDUPPER,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_SOFT,
            ENahimicSetting.NSMASTERVOLUMEOFFSETFROMEQ_SOFTUPPER,
            ENahimicSetting.CaptureOnOff,
            ENahimicSetting.CaptureNoiseReductionOnOff,
            ENahimicSetting.CaptureCompressorOnOff,
            ENahimicSetting.CaptureEQState,
            ENahimicSetting.CaptureEQ32,
            ENahimicSetting.CaptureEQ64,
            ENahimicSetting.CaptureEQ125,
            ENahimicSetting.CaptureEQ250,
            ENahimicSetting.CaptureEQ500,
            ENahimicSetting.CaptureEQ1k,
            ENahimicSetting.CaptureEQ2k,
            ENahimicSetting.CaptureEQ4k,
            ENahimicSetting.CaptureEQ8k,
            ENahimicSetting.CaptureEQ16k
        };
    }
}
