using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DevicePresetsController
{
    /// <summary>
    /// An equalizer preset as kept in its file. The "Custom" preset has Guid.Empty as ID.
    /// </summary>
    public class DevicePreset
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        public bool IsEditable { get; set; }

        public bool UseDeviceOptimizationFilter { get; set; }

        /// <summary>
        /// The form factors whose preset list shows this preset.
        /// </summary>
        public List<FormFactor> FormFactors { get; set; }

        /// <summary>
        /// Gain values by device setting id.
        /// </summary>
        public List<DevicePresetGain> EQGains { get; set; }

        public DevicePreset()
        {
            FormFactors = new List<FormFactor>();
            EQGains = new List<DevicePresetGain>();
        }
    }

    public class DevicePresetGain
    {
        [XmlAttribute]
        public int Setting;

        [XmlAttribute]
        public float Value;
    }
}
