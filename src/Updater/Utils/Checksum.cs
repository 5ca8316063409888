using System;
using System.IO;
using System.Security.Cryptography;
namespace ZenneVio.RenmeVex.Utils
{
    public static class Checksum
    {
        /// <summary>
        /// The file's MD5 in lowercase hex, as the update server gives it.
        /// </summary>
        public static string GetChecksum(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = File.OpenRead(path))
            {
                // BitConverter writes "0A-1B-…". Dropping the dashes and lowering gives 32 hex
                // characters, which compare as plain strings.
                return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
