// Stands in for CheckDevicesCOMLib, the audio driver maker's COM library that tells whether an audio
// device's hardware is one its effects support. The stand-in accepts a hardware id that names its
// vendor (PCI "VEN_" or USB "VID_" part) and refuses any other, null included.
using System.Text.RegularExpressions;

namespace CheckDevicesCOMLib
{
    public class CheckDevicesCOMClass
    {
        private static readonly Regex s_vendor = new Regex(@"(^|[\\&_])(VEN|VID)_[0-9A-F]{4}", RegexOptions.IgnoreCase);

        public void IsDeviceValid(string hwid, out bool valid)
        {
            valid = hwid != null && s_vendor.IsMatch(hwid);
        }
    }
}
