namespace DevicePresetsController
{
    /// <summary>
    /// The device kinds a preset is made for; a selection keeps one preset id per form factor.
    /// </summary>
    public enum FormFactor
    {
        HEADPHONE,
        SPEAKER,
        INTERNAL_SPEAKER
    }
}
