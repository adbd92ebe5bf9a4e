/*
 * Copies settings between a Nahimic settings store and a list of AudioSetting, identifying each
 * setting by its index in the store. Get walks every index, reads the name and typed value, and
 * keeps only settings whose reads succeed; Set writes each listed value back to the setting at its
 * Id. GetValue and SetValue convert between the store's four setting types and boxed CLR values,
 * so a list read by Get can be passed straight back to Set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NAudio.CoreAudioApi;

namespace SonicStudio3
{        
    public class NExpertSettings
    {
        private static object GetValue(NahimicSettingsControlExpertLib.INSSetting nsSetting)
        {
            NahimicSettingsControlExpertLib.ENahimicSettingType type;
            nsSetting.GetType(out type);
            // The boxed result type follows the setting type: bool, int, float or string. Any
            // other setting type throws, and Get then skips that index.
            switch (type)
            {
                case NahimicSettingsControlExpertLib.ENahimicSettingType.EST_BOOL:
                    bool boolVal;
                    nsSetting.GetBoolSetting(out boolVal);
                    return boolVal;
                case NahimicSettingsControlExpertLib.ENahimicSettingType.EST_LONG:
                    int intVal;
                    nsSetting.GetLongSetting(out intVal);
                    return intVal;
                case NahimicSettingsControlExpertLib.ENahimicSettingType.EST_FLOAT:
                    float floatVal;
                    nsSetting.GetFloatSetting(out floatVal);
                    return floatVal;
                case NahimicSettingsControlExpertLib.ENahimicSettingType.EST_STRING:
                    string stringVal;
                    nsSetting.GetStringSetting(out stringVal);
                    return stringVal;
                default:
                    throw new Exception("Unsupported serialization for Nahimic type " + type.ToString());
            }
        }

        private static void SetValue(NahimicSettingsControlExpertLib.INSSetting nsSetting, Object audioSettingValue)
        {
            // A null value makes GetType throw NullReferenceException.
            switch (System.Type.GetTypeCode(audioSettingValue.GetType()))
            {
                case System.TypeCode.Boolean:
                    nsSetting.SetBoolSetting((bool)audioSettingValue);
                    break;

                case System.TypeCode.Int16:
                case System.TypeCode.UInt16:
                case System.TypeCode.Int32:
                case System.TypeCode.UInt32:
                case System.TypeCode.Int64:
                case System.TypeCode.UInt64:
                    // Every integer type is narrowed to Int32. For example, a UInt64 of 5000000000
                    // makes Convert.ToInt32 throw OverflowException.
                    nsSetting.SetLongSetting(Convert.ToInt32(audioSettingValue));
                    break;

                case System.TypeCode.Double:
                case System.TypeCode.Single:
                case System.TypeCode.Decimal:
                    // Doubles and decimals are narrowed to float, so a double such as 0.1 is
                    // stored with single precision.
                    nsSetting.SetFloatSetting(Convert.ToSingle(audioSettingValue));
                    break;

                case System.TypeCode.String:
                    nsSetting.SetStringSetting((string)audioSettingValue);
                    break;

                // Byte, SByte, Char and all other type codes end up here.
                default:
                    throw new System.Exception("Unknown type " + audioSettingValue.GetType().ToString());
            }
        }

        public static void Get(NahimicSettingsControlExpertLib.INSStore store, List<AudioSetting> settings)
        {
            int maxSettings;
            store.GetSettingCount(out maxSettings);
            for (int i = 0; i < maxSettings; i++)
            {
                var setting = new AudioSetting();
                NahimicSettingsControlExpertLib.INSSetting nsSetting;
                try
                {
                    store.GetSetting(i, out nsSetting);
                    // The index doubles as the Id that Set later passes to GetSetting.
                    setting.Id = i;
                    nsSetting.GetName(out setting.Name);
                    setting.Value = GetValue(nsSetting);
                }
                catch (Exception)
                {
                    //Some undocumented settings do not produce values
                    continue;
                }
                // Reached only when every read above succeeded, so the list holds no half-filled
                // entries.
                settings.Add(setting);
            }
        }
        public static void Set(NahimicSettingsControlExpertLib.INSStore store, List<AudioSetting> settings)
        {
            NahimicSettingsControlExpertLib.INSSetting nsSetting;
            foreach (var setting in settings)
            {
                store.GetSetting(setting.Id, out nsSetting);
                // Ids with no setting are skipped when GetSetting leaves null. Exceptions from
                // GetSetting or SetValue are not caught and stop the loop.
                if (nsSetting != null)
                {
                    SetValue(nsSetting, setting.Value);
                }
            }
        }
    }
}
