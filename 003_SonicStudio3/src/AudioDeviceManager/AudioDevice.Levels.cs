/*
 * Reads and writes the speaker group levels and the mic boost of an audio device through the
 * IAudioVolumeLevel control of topology parts held in fields of the class. Each accessor activates
 * the control on its part, queries the part's dB range, and converts between that range and the
 * caller's value. A missing part, or any COM failure, becomes a zero read or an ignored write, so
 * callers never get an exception from here.
 */
namespace AudioDeviceManager
{
    using System;

    /// <summary>
    /// Speaker group levels and mic boost through the IAudioVolumeLevel of the topology parts found
    /// in InitParts/InitMicBoost. Speaker levels are linear 0..1 of the part's maximum (the scalar
    /// the volume slider uses), mic boost is in dB.
    /// </summary>
    public partial class AudioDevice
    {
        public static readonly string ID_REALTEK = "ven_10ec";
        public static readonly string ID_CONEXANT = "ven_14f1";
        // The OEM id repeats the vendor id, so it adds no match.
        public static readonly string ID_CONEXANToem = ID_CONEXANT;

        /// <summary>
        /// COM calls this when a watched control changes. The event context is dropped: only the
        /// process id reaches the class's own OnNotify, and its result goes back to COM as the
        /// HRESULT.
        /// </summary>
        int IControlChangeNotify.OnNotify(uint processId, IntPtr eventContext)
        {
            return OnNotify(processId);
        }

        private static IAudioVolumeLevel GetVolumeLevel(IPart part)
        {
            if (part == null)
                return null;
            object level;
            // The first argument is CLSCTX_INPROC_SERVER. The out object is cast with as, so a
            // part that lacks this control yields null instead of throwing.
            part.Activate(1, ref IID_IAudioVolumeLevel, out level);
            return level as IAudioVolumeLevel;
        }

        private static float GetPartLevel(IPart part)
        {
            try
            {
                IAudioVolumeLevel level = GetVolumeLevel(part);
                if (level == null)
                    return 0;
                float min, max, stepping, db;
                level.GetLevelRange(0, out min, out max, out stepping);
                level.GetLevel(0, out db);
                // Only the maximum dB goes into the conversion; the minimum and the stepping are
                // read but not used on this path.
                return (float)Scale(db, max);
            }
            catch
            {
                return 0;
            }
        }

        private static void SetPartLevel(IPart part, float value)
        {
            try
            {
                IAudioVolumeLevel level = GetVolumeLevel(part);
                if (level == null)
                    return;
                float min, max, stepping;
                level.GetLevelRange(0, out min, out max, out stepping);
                // This is the inverse of the linear scale. 1 maps to the part's maximum, 0.5 maps
                // to max - 6.02 dB (20 * log10 0.5), and anything at or below 0 maps to the
                // minimum. A result below the minimum is raised to it, so with max 0 and min -60,
                // a value of 0.001 gives -60.
                float db = value <= 0 ? min : Math.Max(min, max + 20 * (float)Math.Log10(value));
                level.SetLevelUniform(db, IntPtr.Zero);
            }
            catch
            {
            }
        }

        public float GetFrontLevel() { return GetPartLevel(_FrontPart); }
        public void SetFrontLevel(float value) { SetPartLevel(_FrontPart, value); }
        public float GetRearLevel() { return GetPartLevel(_RearPart); }
        public void SetRearLevel(float value) { SetPartLevel(_RearPart, value); }
        public float GetSubwooferLevel() { return GetPartLevel(_SubwooferPart); }
        public void SetSubwooferLevel(float value) { SetPartLevel(_SubwooferPart, value); }
        public float GetCenterLevel() { return GetPartLevel(_CenterPart); }
        public void SetCenterLevel(float value) { SetPartLevel(_CenterPart, value); }
        public float GetSideLevel() { return GetPartLevel(_SidePart); }
        public void SetSideLevel(float value) { SetPartLevel(_SidePart, value); }

        public float GetMicBoostLevel()
        {
            try
            {
                IAudioVolumeLevel level = GetVolumeLevel(_micBoostPart);
                // Mic boost passes through in dB with no scaling; with no mic boost part, the 0
                // stays.
                float db = 0;
                if (level != null)
                    level.GetLevel(0, out db);
                return db;
            }
            catch
            {
                return 0;
            }
        }

        public void SetMicBoostLevel(float value)
        {
            try
            {
                IAudioVolumeLevel level = GetVolumeLevel(_micBoostPart);
                if (level != null)
                    level.SetLevelUniform(value, IntPtr.Zero);
            }
            catch
            {
            }
        }

        public void GetMicBoostLevelRange(out float levelMin, out float levelMax, out float levelStepping)
        {
            // These defaults are what callers see when no mic boost part is found.
            levelMin = 0;
            levelMax = 100;
            levelStepping = 10;
            try
            {
                IAudioVolumeLevel level = GetVolumeLevel(_micBoostPart);
                if (level != null)
                    level.GetLevelRange(0, out levelMin, out levelMax, out levelStepping);
            }
            catch
            {
            }
        }
    }
}
