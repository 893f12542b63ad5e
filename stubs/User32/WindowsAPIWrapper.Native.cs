// Stand-in for user32 and kernel32 under Mono, where those DLLs do not exist: window messages go to
// the windows of this process (SendMessage at once, PostMessage through the message loop), and a
// process's exit code comes from Mono's own process API (259 while it runs).
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ArcLCM.Extension
{
    public static partial class WindowsAPIWrapper
    {
        private static readonly MethodInfo WndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo MonoGetExitCodeProcess = typeof(System.Diagnostics.Process).Assembly.GetType("Microsoft.Win32.NativeMethods")
            .GetMethod("GetExitCodeProcess", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                       null, new Type[] { typeof(IntPtr), typeof(int).MakeByRefType() }, null);

        public static int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam)
        {
            return Deliver(hWnd, Msg, wParam, new IntPtr(lParam));
        }

        public static int SendMessage(IntPtr hWnd, uint Msg, int wParam, ref COPYDATASTRUCT lParam)
        {
            IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(lParam));
            Marshal.StructureToPtr(lParam, data, false);
            try
            {
                return Deliver(hWnd, Msg, wParam, data);
            }
            finally
            {
                Marshal.DestroyStructure(data, typeof(COPYDATASTRUCT));
                Marshal.FreeHGlobal(data);
            }
        }

        public static bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam)
        {
            Control window = Control.FromHandle(hWnd);
            if (window == null) return false;
            window.BeginInvoke(new Action(() => Deliver(hWnd, Msg, wParam, new IntPtr(lParam))));
            return true;
        }

        // The handle is one that System.Diagnostics.Process.Handle returned; the null handle is no process's.
        public static bool GetExitCodeProcess(IntPtr hProcess, out uint lpExitCode)
        {
            lpExitCode = 0;
            if (hProcess == IntPtr.Zero) return false;
            object[] args = { hProcess, 0 };
            bool result = (bool)MonoGetExitCodeProcess.Invoke(null, args);
            lpExitCode = (uint)(int)args[1];
            return result;
        }

        // Hands the message to the window's WndProc; what the window throws goes to its thread's
        // exception handling, as on Windows, and not back to the sender.
        private static int Deliver(IntPtr hWnd, uint Msg, int wParam, IntPtr lParam)
        {
            Control window = Control.FromHandle(hWnd);
            if (window == null) return 0;
            object[] args = { Message.Create(hWnd, (int)Msg, new IntPtr(wParam), lParam) };
            try
            {
                WndProc.Invoke(window, args);
            }
            catch (TargetInvocationException e)
            {
                Application.OnThreadException(e.InnerException);
            }
            return ((Message)args[0]).Result.ToInt32();
        }
    }
}
