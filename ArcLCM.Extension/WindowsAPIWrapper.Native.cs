/*
 * Declares the user32 and kernel32 entry points the wrapper calls: two SendMessage forms, one
 * passing a COPYDATASTRUCT by reference for WM_COPYDATA, plus PostMessage and GetExitCodeProcess.
 */
using System;
using System.Runtime.InteropServices;

namespace ArcLCM.Extension
{
    public static partial class WindowsAPIWrapper
    {
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetExitCodeProcess(IntPtr hProcess, out uint lpExitCode);
    }
}
