using System.Collections.Generic;
using System.IO;
namespace ZenneVio.RenmeVex.ImageLib
{
    public static class Common
    {
        /// <summary>
        /// The root of the attached camera, ending with the directory separator.
        /// </summary>
        public static string DevicePath = string.Empty;
        /// <summary>
        /// The firmware version the update server offers.
        /// </summary>
        public static string NewFWVer = string.Empty;

        /// <summary>
        /// The attached cameras: ready drives whose root holds a DCIM folder. DevicePath becomes the first one's root.
        /// </summary>
        public static List<string> GetImportDrives()
        {
            List<string> drives = new List<string>();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && Directory.Exists(Path.Combine(drive.RootDirectory.FullName, "DCIM")))
                {
                    // Trimming first leaves exactly one trailing separator, so "E:\" stays "E:\"
                    // and file names can be appended directly.
                    drives.Add(drive.RootDirectory.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
                }
            }
            // When no camera is found, DevicePath keeps whatever value it had before.
            if (drives.Count > 0)
            {
                DevicePath = drives[0];
            }
            return drives;
        }

        /// <summary>
        /// The camera's firmware version: the text after "SQFWVER." in SQFWVER.txt on the camera, "" when there is none.
        /// </summary>
        public static string GetFWVersionInfo()
        {
            // With DevicePath empty, this looks for SQFWVER.txt relative to the current directory.
            string file = Path.Combine(DevicePath, "SQFWVER.txt");
            if (!File.Exists(file))
            {
                return "";
            }
            string text = File.ReadAllText(file).Trim();
            // "SQFWVER.20080801" gives "20080801". Text before the marker is dropped; everything
            // after it is kept, later lines included.
            int pos = text.IndexOf("SQFWVER.");
            return pos == -1 ? "" : text.Substring(pos + "SQFWVER.".Length);
        }
    }
}
