/*
 * Callback signature giving a default device's id, hardware id and compatibility.
 */
namespace SonicStudio3
{
    public delegate void DefaultDeviceChangedHandler(string defaultDeviceId, string defaultDeviceHWID, bool isCompatible);
}
