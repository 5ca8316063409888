using System;
using System.Net;
namespace ZenneVio.RenmeVex.Utils
{
    using ZenneVio.RenmeVex.Updater.Properties;

    public enum UpdateType
    {
        Firmware,
        Software
    }

    public class SoftHardwareUpdate
    {
        public enum UpdateCode
        {
            None,
            FirmwareUpdate,
            UpdateFail
        }

        /// <summary>
        /// Asks the update server (setting UpdateServerUrl) for a release of the type newer than version.
        /// Returns &lt;Update NewVersion="..." URL="..." Checksum="..." /&gt; or &lt;UpToDate /&gt;;
        /// connected is false when the server could not be reached.
        /// </summary>
        public string GetLatestVersionInfo(string version, UpdateType type, ref bool connected)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The type goes in as its enum name, "Firmware" or "Software". Only the
                    // version is escaped: "1.0 beta" becomes "1.0%20beta".
                    string info = client.DownloadString(Settings.Default.UpdateServerUrl + "?type=" + type + "&version=" + Uri.EscapeDataString(version));
                    // connected becomes true only once an answer has arrived.
                    connected = true;
                    return info;
                }
            }
            catch (WebException e)
            {
                TraceMiddleware.Error("Fail to reach the update server", e);
                connected = false;
                return string.Empty;
            }
        }
    }
}
