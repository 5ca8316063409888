/*
 * Holds the single-instance lock, then runs the Updater under mono with -sr. It expects the second
 * process to exit with code 0 within 30 seconds. Its last log line must read SoftwareUpdate
 * HandleRunningInstance.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using ZenneVio.RenmeVex.Utils;

namespace ZenneVio.RenmeVex.Updater.Tests
{
    public class StartTests
    {
        [Fact]
        public void SecondUpdaterEndsAtOnce()
        {
            Assert.True(SingleInstance.CreateMutex());
            try
            {
                Process second = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(MainForm).Assembly.Location + "\" -sr") { UseShellExecute = false });
                Assert.True(second.WaitForExit(30000));
                Assert.Equal(0, second.ExitCode);
                string log = Path.Combine(Folder.GetUpdateFolder(), "Updater.log");
                Assert.EndsWith("SoftwareUpdate HandleRunningInstance", File.ReadAllLines(log).Last());
            }
            finally
            {
                // Releasing in finally keeps the lock from outliving this test when an assertion
                // fails.
                SingleInstance.ReleaseMutex();
            }
        }
    }
}
