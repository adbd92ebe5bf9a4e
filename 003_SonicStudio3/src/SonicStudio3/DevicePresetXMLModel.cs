/*
 * Carries a preset and its editable flag through snapshot XML. GetDevicePreset returns the stored
 * preset, or, when none was stored, a new Custom preset for all three form factors.
 */
using System;
using System.Collections.Generic;
using DevicePresetsController;

namespace SonicStudio3
{
    /// <summary>
    /// A device preset as a snapshot keeps it. Without a preset it stands for the "Custom" preset
    /// (Guid.Empty).
    /// </summary>
    public class DevicePresetXMLModel
    {
        public DevicePreset Preset;

        public bool IsEditable;

        public bool EQState;

        public Guid ID
        {
            get { return Preset != null ? Preset.ID : Guid.Empty; }
        }

        /// <summary>
        /// The parameterless form lets XmlSerializer build the object.
        /// </summary>
        public DevicePresetXMLModel()
        {
        }

        public DevicePresetXMLModel(DevicePreset devicePreset)
        {
            Preset = devicePreset;
            IsEditable = devicePreset.IsEditable;
        }

        public DevicePreset GetDevicePreset()
        {
            DevicePreset devicePreset = Preset ?? new DevicePreset()
            {
                Name = "Custom",
                FormFactors = new List<FormFactor>() { FormFactor.HEADPHONE, FormFactor.SPEAKER, FormFactor.INTERNAL_SPEAKER }
            };
            // The stored Preset object itself is changed and returned, not a copy, so IsEditable
            // overrides whatever that preset held.
            devicePreset.IsEditable = IsEditable;
            return devicePreset;
        }
    }
}
