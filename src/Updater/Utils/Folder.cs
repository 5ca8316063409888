using System;
using System.IO;
namespace ZenneVio.RenmeVex.Utils
{
    public static class Folder
    {
        /// <summary>
        /// The current user's folder for downloaded updates, created when missing.
        /// </summary>
        public static string GetUpdateFolder()
        {
            // CreateDirectory also makes missing parents and returns an existing folder unchanged,
            // so callers may rely on it existing.
            return Directory.CreateDirectory(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenneVio", "RenmeVex", "Update")).FullName;
        }
    }
}
