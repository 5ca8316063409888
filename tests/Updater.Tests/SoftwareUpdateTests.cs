/*
 * Checks the software installer path of UpdateProcess. A release file with a known MD5 is served.
 * The tests expect it to be saved as PhotoWareSetup.exe in the update folder with SetUpNow set. On
 * a failed or mismatched download, they expect a single connection-problem dialog and SetUpNow
 * false.
 */
using System.IO;
using System.Net;
using System.Windows.Forms;
using Xunit;
using ZenneVio.RenmeVex.Utils;

namespace ZenneVio.RenmeVex.Updater.Tests
{
    public class SoftwareUpdateTests
    {
        [Fact]
        public void InstallerIsDownloadedAsExeOnceAndStarted()
        {
            string releases = Releases.NewFolder();
            byte[] content = new byte[100000];
            // A fixed seed gives the same 100,000 bytes on every run, more than twelve 8192-byte
            // buffers' worth.
            new System.Random(1).NextBytes(content);
            string checksum = Checksum.GetChecksum(Releases.Add(releases, "Software", "1.1.0.0", "PhotoWareSetup.msi", content));
            string url = Releases.Prefix + "files/Software/1.1.0.0/PhotoWareSetup.msi";
            // The .msi is expected under an .exe name. Deleting it first stops a file left by an
            // earlier run from passing the test.
            string installer = Path.Combine(Folder.GetUpdateFolder(), "PhotoWareSetup.exe");
            File.Delete(installer);
            // a dialog, which the update must not show, is answered
            using (Dialogs dialogs = new Dialogs(DialogResult.OK))
            {
                using (HttpListener server = Releases.Serve(releases))
                {
                    UpdateProcess process = new UpdateProcess("", url, "", checksum);
                    process.ShowDialog();
                    Assert.True(process.SetUpNow);
                    Assert.Equal(content, File.ReadAllBytes(installer));
                }
                // the server is gone: the installer already there is taken
                UpdateProcess again = new UpdateProcess("", url, "", checksum);
                // With the listener disposed, this run can only succeed by reusing the installer
                // saved above.
                again.ShowDialog();
                Assert.True(again.SetUpNow);
            }
        }

        [Theory]
        [InlineData("Missing.msi")]
        [InlineData("PhotoWareSetup.msi")] // served, but not the file that the checksum names
        public void FailedDownloadShowsTheConnectionProblemAndStartsNothing(string name)
        {
            string releases = Releases.NewFolder();
            // Missing.msi gets a 404, while PhotoWareSetup.msi downloads but its MD5 is not 0123.
            Releases.Add(releases, "Software", "1.1.0.0", "PhotoWareSetup.msi", new byte[] { 1, 2, 3 });
            using (HttpListener server = Releases.Serve(releases))
            using (Dialogs dialogs = new Dialogs(DialogResult.OK))
            {
                UpdateProcess process = new UpdateProcess("", Releases.Prefix + "files/Software/1.1.0.0/" + name, "", "0123");
                process.ShowDialog();
                Assert.False(process.SetUpNow);
                Assert.Equal(new[] { "You have encountered a problem with your Internet connection. Please make sure you are connected and try again." }, dialogs.Shown);
            }
        }
    }
}
