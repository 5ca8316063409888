using System.Net;
using System.Windows.Forms;
using Xunit;

namespace ZenneVio.RenmeVex.Updater.Tests
{
    public class UpdateCheckTests
    {
        [Fact]
        public void CheckAsksForANewerReleaseSaysUpToDateOrUnreachable()
        {
            string releases = Releases.NewFolder();
            Releases.Add(releases, "Software", "1.0.0.0", "PhotoWareSetup.exe", new byte[] { 1 });
            using (HttpListener server = Releases.Serve(releases))
            {
                using (Dialogs dialogs = new Dialogs(DialogResult.OK))
                {
                    new MainForm().HardAndSoftwareUpdate(true);
                    Assert.Equal(new[] { "You're already running the latest version of the product." }, dialogs.Shown);
                }
                using (Dialogs dialogs = new Dialogs(DialogResult.OK))
                {
                    new MainForm().HardAndSoftwareUpdate(false);
                    Assert.Empty(dialogs.Shown);
                }

                Releases.Add(releases, "Software", "1.1.0.0", "PhotoWareSetup.exe", new byte[] { 2 });
                using (Dialogs dialogs = new Dialogs(DialogResult.No))
                {
                    new MainForm().HardAndSoftwareUpdate(true);
                    Assert.Equal(new[] { "A new PhotoWare update is now available. Do you want to get the latest version now?" }, dialogs.Shown);
                }
            }
            // Outside the server's using block nothing listens on the port, so the request fails
            // and connected comes back false.
            using (Dialogs dialogs = new Dialogs(DialogResult.OK))
            {
                new MainForm().HardAndSoftwareUpdate(true);
                Assert.Equal(new[] { "Maybe you cannot access Internet or the target site is maintained." }, dialogs.Shown);
            }
        }
    }
}
