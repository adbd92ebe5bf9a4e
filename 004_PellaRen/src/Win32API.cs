using System;
using System.Runtime.InteropServices;

namespace PellaRen
{
    /// <summary>
    /// Win32 structures exchanged with the launcher window.
    /// </summary>
    public static class Win32API
    {
        /// <summary>
        /// Mirrors the Win32 COPYDATASTRUCT layout, so the field order and the sequential layout must
        /// stay as they are for marshalling to work.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            /// <summary>
            /// Pointer-sized value that carries the command code on both 32-bit and 64-bit processes.
            /// </summary>
            public IntPtr dwData;
            public int cbData;// cbData = Len
            /// <summary>
            /// Points at the payload of cbData bytes. It is only valid while the sending side is
            /// blocked in its send call.
            /// </summary>
            public IntPtr lpData;
        }
    }
}
