using System;
using System.Runtime.InteropServices;

namespace ArcLCM.Extension
{
    // The window messages and process calls of user32 and kernel32; the calls themselves are in
    // WindowsAPIWrapper.Native.cs.
    public static partial class WindowsAPIWrapper
    {
        public const int WM_COPYDATA = 0x004A;
        public const uint STILL_ACTIVE = 259;

        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        /// <summary>
        /// Sends the string to the window as WM_COPYDATA, with the request code in wParam.
        /// </summary>
        public static int SendWindowsStringMessage(IntPtr hWnd, int wParam, String msg)
        {
            COPYDATASTRUCT cds = new COPYDATASTRUCT();
            cds.lpData = msg;
            cds.cbData = System.Text.Encoding.Default.GetByteCount(msg) + 1;
            return SendMessage(hWnd, WM_COPYDATA, wParam, ref cds);
        }
    }
}
