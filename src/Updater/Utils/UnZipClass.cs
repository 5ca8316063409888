using System.IO.Compression;
namespace ZenneVio.RenmeVex.Utils
{
    public static class UnZipClass
    {
        /// <summary>
        /// Unpacks every entry of the zip file into the folder.
        /// </summary>
        public static void UnZip(string zipFile, string folder)
        {
            // ExtractToDirectory throws when a file of an entry already exists in the folder.
            ZipFile.ExtractToDirectory(zipFile, folder);
        }
    }
}
