using System;
using Microsoft.Win32;

namespace ArcLCM.Extension
{
    // The install path and the window handles (SysValue1, SysValue2) live under one registry key,
    // so that the ArcMap process and the client's process share them.
    public static class Utilities
    {
        public const string RegistryKey = @"HKEY_CURRENT_USER\Software\ArcLCM";
        public const string InstallPathValue = "InstallPath";

        /// <summary>
        /// The folder the installer recorded, ending in a separator; null when none was recorded.
        /// </summary>
        public static string GetLCMRegisterdPath()
        {
            string path = Registry.GetValue(RegistryKey, InstallPathValue, null) as string;
            if (path == null || path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                return path;
            return path + System.IO.Path.DirectorySeparatorChar;
        }

        public static void SaveWinHandle(IntPtr Handle, String Name)
        {
            Registry.SetValue(RegistryKey, Name, Handle.ToString());
        }

        public static String GetWinHandle(String Name)
        {
            return Registry.GetValue(RegistryKey, Name, null) as String;
        }
    }
}
