/*
 * Declares the shell32 call that sets the current process's explicit AppUserModelID.
 */
using System.Runtime.InteropServices;

namespace Win32Helpers
{
    public class Shell
    {
        [DllImport("shell32.dll", SetLastError = true)]
        public static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);
    }
}
