using System;
using System.Collections.Generic;

namespace DevicePresetsController
{
    /// <summary>
    /// The chosen preset id per form factor; a form factor with no choice gives Guid.Empty
    /// ("Custom").
    /// </summary>
    public class DevicePresetSelection
    {
        private readonly Dictionary<FormFactor, Guid> _presetIds = new Dictionary<FormFactor, Guid>();

        public Guid this[FormFactor formFactor]
        {
            get
            {
                Guid presetId;
                return _presetIds.TryGetValue(formFactor, out presetId) ? presetId : Guid.Empty;
            }
            set
            {
                _presetIds[formFactor] = value;
            }
        }
    }
}
