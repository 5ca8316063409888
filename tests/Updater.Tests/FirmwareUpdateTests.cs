/*
 * Drives the firmware path of UpdateProcess against a local HTTP server that serves a zipped
 * firmware release. A temporary folder plays the camera through ImageLib.Common.DevicePath and
 * holds an older SQFWVER.txt. The tests check what lands in that folder, the update code the
 * dialog ends with, and the copy of the zip kept in the update folder. Dialogs answers OK to any
 * FrmDialog that appears while the modal UpdateProcess runs.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows.Forms;
using Xunit;
using ZenneVio.RenmeVex.Utils;
using Camera = ZenneVio.RenmeVex.ImageLib.Common;

namespace ZenneVio.RenmeVex.Updater.Tests
{
    public class FirmwareUpdateTests
    {
        [Fact]
        public void FirmwareIsCopiedOntoTheCameraAndTheZipKept()
        {
            string releases = Releases.NewFolder();
            string source = Releases.NewFolder();
            File.WriteAllText(Path.Combine(source, "KIDCAM.bin"), "firmware");
            string zip = Path.Combine(Directory.CreateDirectory(Path.Combine(releases, "Firmware", "20090101")).FullName, "KidCamFW.zip");
            ZipFile.CreateFromDirectory(source, zip);
            string camera = Releases.NewFolder() + Path.DirectorySeparatorChar;
            // 20080801 is older than the 20090101 release, and the test expects SQFWVER.txt to
            // name the newer version afterwards.
            File.WriteAllText(camera + "SQFWVER.txt", "SQFWVER.20080801");
            string kept = Path.Combine(Folder.GetUpdateFolder(), "SQFWVER.20090101.zip");
            // Deleting the kept zip first lets the last assertion show that this run wrote it,
            // since the update folder persists between runs.
            File.Delete(kept);
            Camera.DevicePath = camera;
            Camera.NewFWVer = "20090101";
            using (HttpListener server = Releases.Serve(releases))
            using (Dialogs dialogs = new Dialogs(DialogResult.OK))
            {
                // The first and third arguments carry the firmware URL and checksum, and the
                // software ones stay empty. The checksum is the served zip's own, so verification
                // passes.
                UpdateProcess process = new UpdateProcess(Releases.Prefix + "files/Firmware/20090101/KidCamFW.zip", "", Checksum.GetChecksum(zip), "");
                process.ShowDialog();
                Assert.Equal(SoftHardwareUpdate.UpdateCode.FirmwareUpdate, process.UpdateCode);
            }
            Assert.Equal("firmware", File.ReadAllText(camera + "KIDCAM.bin"));
            Assert.Equal("SQFWVER.20090101", File.ReadAllText(camera + "SQFWVER.txt"));
            Assert.Equal("20090101", Camera.GetFWVersionInfo());
            Assert.Equal(Checksum.GetChecksum(zip), Checksum.GetChecksum(kept));
        }

        [Fact]
        public void FirmwareWhoseChecksumDiffersIsNotCopied()
        {
            string releases = Releases.NewFolder();
            string zip = Path.Combine(Directory.CreateDirectory(Path.Combine(releases, "Firmware", "20090101")).FullName, "KidCamFW.zip");
            // A zip of an empty folder is still served; only the checksum 0123 fails to match it.
            ZipFile.CreateFromDirectory(Releases.NewFolder(), zip);
            string camera = Releases.NewFolder() + Path.DirectorySeparatorChar;
            File.WriteAllText(camera + "SQFWVER.txt", "SQFWVER.20080801");
            Camera.DevicePath = camera;
            Camera.NewFWVer = "20090101";
            using (HttpListener server = Releases.Serve(releases))
            using (Dialogs dialogs = new Dialogs(DialogResult.OK))
            {
                UpdateProcess process = new UpdateProcess(Releases.Prefix + "files/Firmware/20090101/KidCamFW.zip", "", "0123", "");
                process.ShowDialog();
                Assert.Equal(SoftHardwareUpdate.UpdateCode.UpdateFail, process.UpdateCode);
            }
            // The camera's version staying at 20080801 shows that no firmware was written.
            Assert.Equal("20080801", Camera.GetFWVersionInfo());
        }

        [Fact]
        public void FirmwareVersionIsEmptyWithoutSQFWVER()
        {
            // A fresh empty folder has no SQFWVER.txt, so GetFWVersionInfo returns early with "".
            Camera.DevicePath = Releases.NewFolder() + Path.DirectorySeparatorChar;
            Assert.Equal("", Camera.GetFWVersionInfo());
        }
    }
}
