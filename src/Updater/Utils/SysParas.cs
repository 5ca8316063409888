using System;
using Microsoft.Win32;
namespace ZenneVio.RenmeVex.Utils
{
    public static class SysParas
    {
        /// <summary>
        /// The operating system's name, e.g. "Microsoft Windows XP".
        /// </summary>
        public static string OSInfo = string.Empty;

        public static void GetSystemInfo()
        {
            // GetValue gives null when the key or value is missing, and "as" gives null for a
            // non-string; the .NET version string is used then.
            OSInfo = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", null) as string
                ?? Environment.OSVersion.VersionString;
        }
    }
}
