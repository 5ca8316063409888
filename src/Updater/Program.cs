/*
 * Starts the updater: sets the resource culture, refuses to run for a guest account on XP, then
 * runs one update check under a single-instance mutex. The first argument selects the mode: -sr
 * skips the check, -n checks without informational dialogs, and anything else or no argument
 * checks interactively. A second instance that cannot take the mutex only logs and exits.
 */
using System;
using System.Windows.Forms;
namespace ZenneVio.RenmeVex.Updater
{
    using ZenneVio.RenmeVex.Controls;
    using ZenneVio.RenmeVex.Utils;
    using Resources;

    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            ResourceCulture rc = new ResourceCulture();
            Resources.Strings.Culture = rc.CI;
            SysParas.GetSystemInfo();
            // The XP test is a case-insensitive substring match on the OS description.
            if (SysParas.OSInfo.ToLower().IndexOf("xp") != -1 && DetectPermissions.GetGuestRole())
            {
                FrmDialog frmd = new FrmDialog(Resources.Strings.notifyIconMiddleText, Resources.Strings.YouDoNotHaveAdministratorRightToRunThisProgram,
                Utils.Common.MyDialogType.OK);
                frmd.ShowDialog();
                return;
            }
            TraceMiddleware.Information("SoftwareUpdate start");
            if (SingleInstance.CreateMutex())
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                if (args.Length == 0 || args[0] != "-sr")
                {
                    if (args.Length != 0 && args[0] == "-n")
                    {
                        // silent check
                        new MainForm().HardAndSoftwareUpdate(false);
                    }
                    else
                    {
                        new MainForm().HardAndSoftwareUpdate(true);
                    }
                }
                // Released on every path that obtained the mutex, including the -sr case where no
                // check ran.
                SingleInstance.ReleaseMutex();
                return;
            }
            TraceMiddleware.Information("SoftwareUpdate HandleRunningInstance");
        }
    }
}
