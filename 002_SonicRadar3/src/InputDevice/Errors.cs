namespace InputDevice
{
    /// <summary>
    /// Outcome of a shortcut capture, shown by ShortcutErrorToMessageConverter.
    /// </summary>
    public enum Errors
    {
        OK,
        InvalidShortcut,
        EngineIsNotReady
    }
}
