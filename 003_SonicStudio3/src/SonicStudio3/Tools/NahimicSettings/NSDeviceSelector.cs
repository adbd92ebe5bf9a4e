/*
 * Finds the driver device that holds an audio endpoint's settings by walking every device the
 * control reports. A device that carries a hardware id is returned at once when that id appears,
 * ignoring case, inside the endpoint's hardware id. Among devices without a hardware id, the first
 * whose form factor equals the endpoint's is kept as the fallback. ToFormFactor gives that form
 * factor, and any endpoint type it does not list maps to the automatic form factor.
 */
using System.Runtime.InteropServices;
using AudioDeviceManager;
using NahimicSettingsControlExpertLib;

namespace SonicStudio3.Tools.NahimicSettings
{
    /// <summary>
    /// Finds the driver's device that holds the settings of an audio endpoint.
    /// </summary>
    public static class NSDeviceSelector
    {
        /// <summary>
        /// The device made for this hardware id when there is one, else the driver's device of
        /// the endpoint's form factor. Throws a COMException when there is neither.
        /// </summary>
        public static INSDevice SelectNSDevice(INSControlExpert controlExpert, EAudioDeviceType type, string hwid)
        {
            // Worked out once before the loop, because every device without a hardware id is
            // compared against the same value.
            ENahimicFormFactorOverride formFactor = ToFormFactor(type);
            INSDevice generic = null;
            int count;
            controlExpert.GetDeviceCount(out count);
            for (int index = 0; index < count; index++)
            {
                INSDevice device = null;
                // The raw device is what gets returned; the NSDevice wrapper is only used to read
                // its hardware id and form factor.
                controlExpert.GetDevice(index, ref device);
                NSDevice nsDevice = new NSDevice(device);
                if (!string.IsNullOrEmpty(nsDevice.HWID))
                {
                    // This is a containment test, not an equality test. For example, an endpoint
                    // id "X\ABC_1&DEF_2" matches a device id "abc_1" after both are upper-cased. A
                    // null hwid never matches, so only the form-factor fallback can be returned.
                    if (hwid != null && hwid.ToUpper().Contains(nsDevice.HWID.ToUpper()))
                    {
                        return device;
                    }
                }
                else if (generic == null && nsDevice.ENSFormFactor == formFactor)
                {
                    // The `generic == null` test keeps the first match only. A device whose
                    // hardware id is set but does not match never becomes the fallback.
                    generic = device;
                }
            }
            // This is reached when no hardware id matched. It is also reached when the count is 0,
            // and in both cases the method throws unless a fallback was found.
            if (generic == null)
            {
                throw new COMException("No Nahimic device for " + type);
            }
            return generic;
        }

        private static ENahimicFormFactorOverride ToFormFactor(EAudioDeviceType type)
        {
            switch (type)
            {
                case EAudioDeviceType.Headphones:
                case EAudioDeviceType.Headset:
                    return ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_HEADPHONE;
                case EAudioDeviceType.Speakers:
                    return ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_SPEAKER;
                case EAudioDeviceType.InternalSpeakers:
                    return ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_INTERNAL_SPEAKER;
                case EAudioDeviceType.Microphone:
                    return ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_MICROPHONE;
                case EAudioDeviceType.InternalMicrophone:
                    return ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_INTERNAL_MICROPHONE;
                case EAudioDeviceType.LineLevel:
                    return ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_LINE_LEVEL;
                case EAudioDeviceType.HiFiHeadphones:
                    return ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_HIFI_HEADPHONE;
                case EAudioDeviceType.HiFiSpeakers:
                    return ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_HIFI_SPEAKER;
                // An unlisted type maps to automatic, so it can only be matched by a device whose
                // form factor is automatic.
                default:
                    return ENahimicFormFactorOverride.NAHIMIC_FORM_FACTOR_AUTOMATIC;
            }
        }
    }
}
