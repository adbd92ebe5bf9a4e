// Stand-in for the audio driver's settings store COM library (NahimicSettingsControlLib).
// Keeps in memory a global store, profiles (each with a store) and applications (each linked to a
// profile). A store keeps the bool, long, float, string and float-array values written to its
// settings and gives them back. Callers may make a new NSControlClass per call, so the state is static.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NahimicSettingsControlLib
{
    public enum ENahimicSettingType
    {
        NAHIMIC_SETTING_TYPE_BOOL,
        NAHIMIC_SETTING_TYPE_LONG,
        NAHIMIC_SETTING_TYPE_FLOAT,
        NAHIMIC_SETTING_TYPE_STRING
    }

    public enum ENahimicFormFactorOverride
    {
        NAHIMIC_FORM_FACTOR_AUTOMATIC,
        NAHIMIC_FORM_FACTOR_HEADPHONE,
        NAHIMIC_FORM_FACTOR_SPEAKER,
        NAHIMIC_FORM_FACTOR_INTERNAL_SPEAKER,
        NAHIMIC_FORM_FACTOR_MICROPHONE,
        NAHIMIC_FORM_FACTOR_INTERNAL_MICROPHONE,
        NAHIMIC_FORM_FACTOR_LINE_LEVEL,
        NAHIMIC_FORM_FACTOR_HIFI_HEADPHONE,
        NAHIMIC_FORM_FACTOR_HIFI_SPEAKER
    }

    /// <summary>
    /// Setting ids. The driver's own numbers are not known here except 303; 0 is left unnamed
    /// (callers pass it as a literal). The capture and render equalizer members are named after
    /// the setting controls that use them.
    /// </summary>
    public enum ENahimicSetting
    {
        NSMASTERVOLUMEOFFSETFROMEQ_EXTREME = 1,
        NSMASTERVOLUMEOFFSETFROMEQ_EXTREMEUPPER,
        NSMASTERVOLUMEOFFSETFROMEQ_BALANCED,
        NSMASTERVOLUMEOFFSETFROMEQ_BALANCEDUPPER,
        NSMASTERVOLUMEOFFSETFROMEQ_SOFT,
        NSMASTERVOLUMEOFFSETFROMEQ_SOFTUPPER,
        kNMEnableSonicRadar,
        kNMEnableSonicRadarProcessing,
        eSonicRadarState,
        eSonicRadarVisible,
        NahimicEQ_GainState,
        NahimicEQ_GainBiquadCoef,
        Enh1_NahimicEQ_BlockState,
        Enh1_NahimicEQ_ColdFreq,
        Enh1_NahimicEQ_HotFreq,
        Enh1_NahimicEQ_MindB,
        Enh1_NahimicEQ_MaxdB,
        Enh1_NahimicEQ_RefdB,
        Enh1_NahimicEQ_RefVal,
        Enh1_NahimicEQ_SmoothTime,
        Enh1_NahimicEQ_discrLvl,
        Enh1_NahimicEQ_BiquadCoef,
        Enh2_NahimicEQ_BlockState,
        Enh2_NahimicEQ_ColdFreq,
        Enh2_NahimicEQ_HotFreq,
        Enh2_NahimicEQ_MindB,
        Enh2_NahimicEQ_MaxdB,
        Enh2_NahimicEQ_RefdB,
        Enh2_NahimicEQ_RefVal,
        Enh2_NahimicEQ_SmoothTime,
        Enh2_NahimicEQ_discrLvl,
        Enh2_NahimicEQ_BiquadCoef,
        Enh3_NahimicEQ_BlockState,
        Enh3_NahimicEQ_ColdFreq,
        Enh3_NahimicEQ_HotFreq,
        Enh3_NahimicEQ_MindB,
        Enh3_NahimicEQ_MaxdB,
        Enh3_NahimicEQ_RefdB,
        Enh3_NahimicEQ_RefVal,
        Enh3_NahimicEQ_SmoothTime,
        Enh3_NahimicEQ_discrLvl,
        Enh3_NahimicEQ_BiquadCoef,
        Enh4_NahimicEQ_BlockState,
        Enh4_NahimicEQ_ColdFreq,
        Enh4_NahimicEQ_HotFreq,
        Enh4_NahimicEQ_MindB,
        Enh4_NahimicEQ_MaxdB,
        Enh4_NahimicEQ_RefdB,
        Enh4_NahimicEQ_RefVal,
        Enh4_NahimicEQ_SmoothTime,
        Enh4_NahimicEQ_discrLvl,
        Enh4_NahimicEQ_BiquadCoef,
        CaptureOnOff,
        CaptureNoiseReductionOnOff,
        CaptureCompressorOnOff,
        CaptureEQState,
        CaptureEQ32,
        CaptureEQ64,
        CaptureEQ125,
        CaptureEQ250,
        CaptureEQ500,
        CaptureEQ1k,
        CaptureEQ2k,
        CaptureEQ4k,
        CaptureEQ8k,
        CaptureEQ16k,
        RenderEQ32,
        RenderEQ64,
        RenderEQ125,
        RenderEQ250,
        RenderEQ500,
        RenderEQ1k,
        RenderEQ2k,
        RenderEQ4k,
        RenderEQ8k,
        RenderEQ16k,
        kNhSet_RenderAmbientNRState = 303
    }

    public struct FltArray
    {
        public int nCount;
        public float[] afArray;
    }

    public interface INSSetting
    {
        void GetType(out ENahimicSettingType type);
        void GetBoolSetting(out bool value);
        void GetLongSetting(out int value);
        void GetFloatSetting(out float value);
        void GetStringSetting(out string value);
        void SetBoolSetting(bool value);
        void SetLongSetting(int value);
        void SetFloatSetting(float value);
        void SetStringSetting(string value);
        void SetFltArraySetting(FltArray value);
        void GetFloatTraits(out float defaultValue, out float minValue, out float maxValue);
    }

    public interface INSStore
    {
        void OpenSetting(ENahimicSetting setting, out INSSetting nsSetting);
        void CanBeModified(ref bool canBeModified);
    }

    public interface INSProfile
    {
        void GetName(out string name);
        void GetId(ref Guid id);
        void OpenStore(ref INSStore store);
    }

    public interface INSApplication
    {
        void GetName(out string name);
        void GetId(ref Guid id);
        void GetProfile(ref INSProfile profile);
        void SetProfile(INSProfile profile);
    }

    public interface INSControl
    {
        void OpenProfile(Guid id, out INSProfile profile);
        void SetGlobalProfile(INSProfile profile);
        void GetGlobalProfile(out INSProfile profile);
        void AddProfileFromGUID(string name, Guid id, ref INSProfile profile);
        void OpenApplication(string name, out INSApplication application);
        void AddApplicationWithId(string name, Guid id, ref INSApplication application);
        void GetApplicationCount(ref int count);
        void GetApplication(int index, ref INSApplication application);
        void GetProfileCount(ref int count);
        void GetProfile(int index, ref INSProfile profile);
        void OpenStore(out INSStore store);
    }

    public interface NSControl : INSControl
    {
        void SetUseGlobalProfile(bool useGlobalProfile);
        void OpenApplicationById(Guid id, out INSApplication application);
    }

    /// <summary>
    /// One setting of a store: its type is that of the last value written (bool until then).
    /// Float traits are the full 0..1 range with default 0.
    /// </summary>
    public class NSSettingClass : INSSetting
    {
        ENahimicSettingType _type = ENahimicSettingType.NAHIMIC_SETTING_TYPE_BOOL;
        object _value;

        public object Value
        {
            get { return _value; }
        }

        public void GetType(out ENahimicSettingType type) { type = _type; }
        public void GetBoolSetting(out bool value) { value = _value is bool ? (bool)_value : false; }
        public void GetLongSetting(out int value) { value = _value is int ? (int)_value : 0; }
        public void GetFloatSetting(out float value) { value = _value is float ? (float)_value : 0f; }
        public void GetStringSetting(out string value) { value = _value as string; }
        public void SetBoolSetting(bool value) { Write(ENahimicSettingType.NAHIMIC_SETTING_TYPE_BOOL, value); }
        public void SetLongSetting(int value) { Write(ENahimicSettingType.NAHIMIC_SETTING_TYPE_LONG, value); }
        public void SetFloatSetting(float value) { Write(ENahimicSettingType.NAHIMIC_SETTING_TYPE_FLOAT, value); }
        public void SetStringSetting(string value) { Write(ENahimicSettingType.NAHIMIC_SETTING_TYPE_STRING, value); }

        public void SetFltArraySetting(FltArray value)
        {
            float[] copy = new float[value.nCount];
            Array.Copy(value.afArray, copy, value.nCount);
            Write(ENahimicSettingType.NAHIMIC_SETTING_TYPE_FLOAT, copy);
        }

        public void GetFloatTraits(out float defaultValue, out float minValue, out float maxValue)
        {
            defaultValue = 0f;
            minValue = 0f;
            maxValue = 1f;
        }

        void Write(ENahimicSettingType type, object value)
        {
            lock (NSControlClass.s_lock)
            {
                _type = type;
                _value = value;
            }
        }
    }

    public class NSStoreClass : INSStore
    {
        readonly Dictionary<ENahimicSetting, NSSettingClass> _settings = new Dictionary<ENahimicSetting, NSSettingClass>();
        readonly bool _canBeModified;

        public NSStoreClass(bool canBeModified)
        {
            _canBeModified = canBeModified;
        }

        public void OpenSetting(ENahimicSetting setting, out INSSetting nsSetting)
        {
            lock (NSControlClass.s_lock)
            {
                NSSettingClass found;
                if (!_settings.TryGetValue(setting, out found))
                {
                    found = new NSSettingClass();
                    _settings[setting] = found;
                }
                nsSetting = found;
            }
        }

        public void CanBeModified(ref bool canBeModified)
        {
            canBeModified = _canBeModified;
        }
    }

    public class NSProfileClass : INSProfile
    {
        readonly string _name;
        readonly Guid _id;
        readonly NSStoreClass _store;

        public NSProfileClass(string name, Guid id, bool canBeModified)
        {
            _name = name;
            _id = id;
            _store = new NSStoreClass(canBeModified);
        }

        public void GetName(out string name) { name = _name; }
        public void GetId(ref Guid id) { id = _id; }
        public void OpenStore(ref INSStore store) { store = _store; }
    }

    public class NSApplicationClass : INSApplication
    {
        readonly string _name;
        readonly Guid _id;
        INSProfile _profile;

        public NSApplicationClass(string name, Guid id)
        {
            _name = name;
            _id = id;
        }

        public void GetName(out string name) { name = _name; }
        public void GetId(ref Guid id) { id = _id; }
        public void GetProfile(ref INSProfile profile) { profile = _profile; }
        public void SetProfile(INSProfile profile) { _profile = profile; }
    }

    /// <summary>
    /// The settings control. Starts with the built-in default profile (Guid.Empty, not modifiable)
    /// as global profile. Opening a profile or application that does not exist throws a
    /// COMException, as the driver does; adding an application raises ApplicationAdded.
    /// </summary>
    public class NSControlClass : NSControl
    {
        internal static readonly object s_lock = new object();
        static readonly NSStoreClass s_store = new NSStoreClass(true);
        static readonly List<NSProfileClass> s_profiles = new List<NSProfileClass>() { new NSProfileClass("Default", Guid.Empty, false) };
        static readonly List<NSApplicationClass> s_applications = new List<NSApplicationClass>();
        static INSProfile s_globalProfile = s_profiles[0];
        static bool s_useGlobalProfile;

        public static event Action<Guid> ApplicationAdded;

        public void OpenStore(out INSStore store) { store = s_store; }

        public void OpenProfile(Guid id, out INSProfile profile)
        {
            lock (s_lock)
            {
                profile = s_profiles.Find(p => { Guid pid = Guid.Empty; p.GetId(ref pid); return pid == id; });
            }
            if (profile == null)
            {
                throw new COMException("Profile not found: " + id);
            }
        }

        public void SetGlobalProfile(INSProfile profile) { lock (s_lock) { s_globalProfile = profile; } }
        public void GetGlobalProfile(out INSProfile profile) { lock (s_lock) { profile = s_globalProfile; } }

        public void SetUseGlobalProfile(bool useGlobalProfile) { lock (s_lock) { s_useGlobalProfile = useGlobalProfile; } }

        public void AddProfileFromGUID(string name, Guid id, ref INSProfile profile)
        {
            NSProfileClass added = new NSProfileClass(name, id, true);
            lock (s_lock)
            {
                s_profiles.Add(added);
            }
            profile = added;
        }

        public void GetProfileCount(ref int count) { lock (s_lock) { count = s_profiles.Count; } }
        public void GetProfile(int index, ref INSProfile profile) { lock (s_lock) { profile = s_profiles[index]; } }

        public void OpenApplication(string name, out INSApplication application)
        {
            lock (s_lock)
            {
                application = s_applications.Find(a => { string n; a.GetName(out n); return string.Equals(n, name, StringComparison.OrdinalIgnoreCase); });
            }
            if (application == null)
            {
                throw new COMException("Application not found: " + name);
            }
        }

        public void OpenApplicationById(Guid id, out INSApplication application)
        {
            lock (s_lock)
            {
                application = s_applications.Find(a => { Guid aid = Guid.Empty; a.GetId(ref aid); return aid == id; });
            }
            if (application == null)
            {
                throw new COMException("Application not found: " + id);
            }
        }

        public void AddApplicationWithId(string name, Guid id, ref INSApplication application)
        {
            NSApplicationClass added = new NSApplicationClass(name, id);
            lock (s_lock)
            {
                s_applications.Add(added);
            }
            application = added;
            Action<Guid> handler = ApplicationAdded;
            if (handler != null)
            {
                handler(id);
            }
        }

        public void GetApplicationCount(ref int count) { lock (s_lock) { count = s_applications.Count; } }
        public void GetApplication(int index, ref INSApplication application) { lock (s_lock) { application = s_applications[index]; } }
    }
}
