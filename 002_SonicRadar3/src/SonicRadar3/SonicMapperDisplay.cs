/*
 * Static P/Invoke declarations for functions exported by SMDisplayClient.dll, all cdecl with
 * Unicode string marshalling. Every function returns an IntPtr. Every one except Init and OnPaint
 * takes a client pointer as its first argument.
 */
using System;
using System.Runtime.InteropServices;

namespace SonicRadar3
{
    public class SonicMapperDisplay
    {
        #region DLL Methods declaration
        /// <summary>
        /// The DLL is loaded through the normal Windows search path on the first call to any of
        /// these functions.
        /// </summary>
        private const string SMDisplayDLLName = "SMDisplayClient.dll";

        /// <summary>
        /// A C# bool is marshalled by default as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(SMDisplayDLLName, EntryPoint = "Init", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Init(bool bFitToClient);

        [DllImport(SMDisplayDLLName, EntryPoint = "Uninit", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Uninit(IntPtr pgfxClient);

        [DllImport(SMDisplayDLLName, EntryPoint = "Start", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Start(IntPtr pgfxClient);

        [DllImport(SMDisplayDLLName, EntryPoint = "Stop", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Stop(IntPtr pgfxClient);

        [DllImport(SMDisplayDLLName, EntryPoint = "OnPaint", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr OnPaint();

        [DllImport(SMDisplayDLLName, EntryPoint = "SetTarget", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetTarget(IntPtr pgfxClient, IntPtr hWnd, IntPtr ParenthWnd, int Width, int Height);

        [DllImport(SMDisplayDLLName, EntryPoint = "SetBackground", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetBackground(IntPtr pgfxClient, IntPtr pImageData, int Width, int Height);
 
        /// <summary>
        /// The width and height are passed by reference so the native side can write them, and the
        /// caller supplies the pImageData buffer pointer.
        /// </summary>
        [DllImport(SMDisplayDLLName, EntryPoint = "GetCurrentImage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetCurrentImage(IntPtr pgfxClient, ref int puWidth, ref int puHeight, IntPtr pImageData);

        /// <summary>
        /// The byte count is passed by reference so the native function can write it back.
        /// </summary>
        [DllImport(SMDisplayDLLName, EntryPoint = "GetCurrentImageBytes", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetCurrentImageBytes(IntPtr pgfxClient, ref int puBytes);
      
        #endregion
    }
}
