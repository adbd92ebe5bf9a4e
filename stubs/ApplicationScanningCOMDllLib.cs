// Stands in for ApplicationScanningCOMDllLib, the audio driver maker's COM library that names the
// applications it finds. The stand-in gives the product name written in the executable's version
// information, or null when the file has none or can't be read.
using System.Diagnostics;

namespace ApplicationScanningCOMDllLib
{
    public interface ApplicationScanningCOM
    {
        void GetApplicationName(string exePath, out string name);
    }

    public class ApplicationScanningCOMClass : ApplicationScanningCOM
    {
        public void GetApplicationName(string exePath, out string name)
        {
            try
            {
                name = FileVersionInfo.GetVersionInfo(exePath).ProductName;
            }
            catch (System.Exception)
            {
                name = null;
            }
        }
    }
}
