using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SonicStudio3.Tools
{
    /// <summary>
    /// Path, icon and display name of an executable.
    /// </summary>
    public static class ExeDataHelper
    {
        internal const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr OpenProcess(uint access, bool inheritHandle, int processId);

        [DllImport("kernel32.dll")]
        internal static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool QueryFullProcessImageName(IntPtr process, uint flags, StringBuilder exeName, ref int size);

        /// <summary>
        /// Full path of the process image, or null when the process can't be queried. Works for
        /// processes of the other bitness, where MainModule throws.
        /// </summary>
        public static string GetExePath(Process process)
        {
            IntPtr handle = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, process.Id);
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                var buffer = new StringBuilder(1024);
                int size = buffer.Capacity;
                return QueryFullProcessImageName(handle, 0, buffer, ref size) ? buffer.ToString() : null;
            }
            finally
            {
                CloseHandle(handle);
            }
        }

        public static bool Exists(string path)
        {
            return path != null && File.Exists(path);
        }

        /// <summary>
        /// The executable's associated icon, or null when it has none or can't be read.
        /// </summary>
        public static ImageSource IconImageSourceFromExe(string path)
        {
            try
            {
                using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(path))
                {
                    return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The file description of the executable's version resource, or null.
        /// </summary>
        public static string GetDisplayName(string path)
        {
            try
            {
                return FileVersionInfo.GetVersionInfo(path).FileDescription;
            }
            catch
            {
                return null;
            }
        }
    }
}
