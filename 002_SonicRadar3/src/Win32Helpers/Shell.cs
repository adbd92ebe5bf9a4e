/*
 * P/Invoke wrapper for the shell32 function that sets an explicit AppUserModelID for the current
 * process, which Windows uses to group taskbar windows.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Win32Helpers
{
    public class Shell
    {
        // Declarations required for using the SHAppUserModelProperty API:

        [DllImport("shell32.dll", SetLastError = true)]
        public static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);
    }
}
