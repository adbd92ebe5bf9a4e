/*
 * Declares the native entry points of the overlay display library so managed code can call them
 * directly. Every import uses the C calling convention and Unicode strings, and every one returns
 * an IntPtr. Init returns a client handle. The other functions, apart from OnPaint, take that
 * handle as their first argument. SetTarget binds the client to window handles and a size.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;

namespace PellaRen
{
    public class SonicMapperDisplay
    {
        /// <summary>
        /// The library is located through the standard DLL search on the first call into any
        /// import. A missing file therefore raises DllNotFoundException at that call, not when the
        /// class loads.
        /// </summary>
        private const string SMDisplayDLLName = @"SR1SMDisplayClient.dll";

        /// <summary>
        /// bFitToClient is marshalled as a 4-byte Win32 BOOL, the P/Invoke default for bool.
        /// </summary>
        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Init(bool bFitToClient);

        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Uninit(IntPtr pgfxClient);

        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Start(IntPtr pgfxClient);

        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Stop(IntPtr pgfxClient);

        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr OnPaint();

        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetTarget(IntPtr pgfxClient, IntPtr hWnd, IntPtr ParenthWnd, int Width, int Height);

        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetBackground(IntPtr pgfxClient, IntPtr pImageData, int Width, int Height);

        /// <summary>
        /// The ref ints pass the caller's width and height by reference, so the native side can
        /// read them and write them back.
        /// </summary>
        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetCurrentImage(IntPtr pgfxClient, ref int puWidth, ref int puHeight, IntPtr pImageData);

        /// <summary>
        /// puBytes is passed by reference so the native side can report a byte count in it.
        /// </summary>
        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetCurrentImageBytes(IntPtr pgfxClient, ref int puBytes);

        /// <summary>
        /// Position, size and opacity cross as 32-bit floats. Double values such as
        /// Parameters.Opacity need a cast to float before the call.
        /// </summary>
        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetPosition(IntPtr pgfxClient, float fXPosRatio, float fYPosRatio);

        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetSize(IntPtr pgfxClient, float fSizeRatio);

        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetOpacity(IntPtr pgfxClient, float fOpacity);

        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetBarModel(IntPtr pgfxClient, int uBarModel);

        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetBarOpacity(IntPtr pgfxClient, float fBarOpacity);

        /// <summary>
        /// The bar colour crosses as one int, while Parameters keeps it as three separate
        /// components, so a caller has to combine them into this single value.
        /// </summary>
        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetBarColor(IntPtr pgfxClient, int uBarRGBColor);

        /// <summary>
        /// With CharSet.Unicode, the application name is marshalled as a UTF-16 wide string.
        /// </summary>
        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ApplicationDetected(IntPtr pgfxClient, string szApplicationName);

        /// <summary>
        /// The two out ints return the bound action ID and the captured keys, so callers need not
        /// set them first.
        /// </summary>
        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CaptureShortcut(IntPtr pgfxClient, int uBindActionId, out int uBoundActionId, out int uKeys);

        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CaptureShortcutCancel(IntPtr pgfxClient);

        /// <summary>
        /// Keys cross as a single int here, whereas Parameters stores each shortcut as an array of
        /// four ints.
        /// </summary>
        [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BindShortcut(IntPtr pgfxClient, int uKeys, int uBindActionId, out int uBoundActionId);
    }
}
