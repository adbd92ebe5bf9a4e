/*
 * Copies audio settings between an INSStore and a list of AudioSetting. Get opens each requested
 * setting id and reads it with the typed getter that matches the setting's reported type. It then
 * appends an AudioSetting holding the numeric id, the enum name and the boxed value. Set opens
 * each setting by its stored id and chooses the typed setter from the runtime type of the value.
 * Get skips any setting that fails. Set has no handler, so one failure ends the loop with the
 * earlier settings already written.
 */
using System;
using System.Collections.Generic;
using NahimicSettingsControlLib;

namespace SonicStudio3
{
    public class NSettings
    {
        private static object GetValue(INSSetting nsSetting)
        {
            ENahimicSettingType type;
            // The store reports its own type for the setting, and that type alone picks the
            // getter. A LONG setting is read into an int.
            nsSetting.GetType(out type);
            switch (type)
            {
                case ENahimicSettingType.NAHIMIC_SETTING_TYPE_BOOL:
                    {
                        bool value;
                        nsSetting.GetBoolSetting(out value);
                        return value;
                    }
                case ENahimicSettingType.NAHIMIC_SETTING_TYPE_LONG:
                    {
                        int value;
                        nsSetting.GetLongSetting(out value);
                        return value;
                    }
                case ENahimicSettingType.NAHIMIC_SETTING_TYPE_FLOAT:
                    {
                        float value;
                        nsSetting.GetFloatSetting(out value);
                        return value;
                    }
                case ENahimicSettingType.NAHIMIC_SETTING_TYPE_STRING:
                    {
                        string value;
                        nsSetting.GetStringSetting(out value);
                        return value;
                    }
                default:
                    throw new Exception("Unsupported serialization for Nahimic type " + type.ToString());
            }
        }

        private static void SetValue(INSSetting nsSetting, object audioSettingValue)
        {
            // The runtime type code of the boxed value chooses the setter. A null value throws a
            // NullReferenceException from GetType before any setter runs.
            TypeCode tc = Type.GetTypeCode(audioSettingValue.GetType());
            switch (tc)
            {
                case TypeCode.Boolean:
                    nsSetting.SetBoolSetting((bool)audioSettingValue);
                    break;
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    // All integer types are sent through Convert.ToInt32, which throws
                    // OverflowException when the value is out of range, for example a UInt32 of
                    // 3000000000.
                    nsSetting.SetLongSetting(Convert.ToInt32(audioSettingValue));
                    break;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // Double and Decimal values are narrowed to float, so extra precision is lost;
                    // for example, 0.1m is stored as the nearest float.
                    nsSetting.SetFloatSetting(Convert.ToSingle(audioSettingValue));
                    break;
                case TypeCode.String:
                    nsSetting.SetStringSetting((string)audioSettingValue);
                    break;
                default:
                    throw new Exception("Unknown type " + audioSettingValue.GetType().ToString());
            }
        }

        public static void Get(INSStore store, List<AudioSetting> settings, List<ENahimicSetting> settingsModel)
        {
            INSSetting nsSetting;
            // Results are appended to the caller's list, in the order of settingsModel.
            foreach (ENahimicSetting id in settingsModel)
            {
                try
                {
                    store.OpenSetting(id, out nsSetting);             
                    object value = GetValue(nsSetting);
                    AudioSetting setting = new AudioSetting();
                    setting.Id = (int)id;
                    setting.Name = id.ToString();
                    setting.Value = value;
                    settings.Add(setting);
                }
                catch (Exception)
                {

                }
            }
        }

        public static void Set(INSStore store, List<AudioSetting> settings)
        {
            INSSetting nsSetting;
            foreach (AudioSetting setting in settings)
            {
                // The int Id is cast back to ENahimicSetting, so it must be a value produced by
                // Get or otherwise valid for that enum.
                store.OpenSetting((ENahimicSetting)setting.Id, out nsSetting);
                if (null!= nsSetting)
                {
                    SetValue(nsSetting, setting.Value);
                }
            }
        }
    }
}
