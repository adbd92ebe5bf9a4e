namespace DevicePresetsController
{
    public interface IDevicePresetSource
    {
        /// <summary>
        /// Returns null when the source holds no readable preset.
        /// </summary>
        DevicePreset Read();

        void Save(DevicePreset devicePreset);
    }
}
