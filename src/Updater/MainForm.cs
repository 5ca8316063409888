/*
 * Checks an update service for newer firmware and newer application software, asks the user
 * whether to install, and hands the chosen downloads to an UpdateProcess dialog.
 * HardAndSoftwareUpdate is the single entry point. It queries firmware only when an import drive
 * is present and the device reports a version, then queries software, reading URL and checksum
 * from each reply's Update element. The firmware version it finds is stored in the shared
 * ImageLib.Common.NewFWVer, which the firmware install reads later. A re-entry flag drops
 * overlapping calls.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
namespace ZenneVio.RenmeVex.Updater
{
    using ZenneVio.RenmeVex.Controls;
    using ZenneVio.RenmeVex.Utils;
    using ZenneVio.RenmeVex.ImageLib;
    using Resources;

    public class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private DigitalCameraDevice _driverDetector;
        /// <summary>
        /// Set for the duration of HardAndSoftwareUpdate, so a second call that arrives while its
        /// dialogs are open returns at once without checking.
        /// </summary>
        private bool updating = false;
        /// <summary>
        /// Queries the update service; one instance serves both the firmware check and the software
        /// check.
        /// </summary>
        private SoftHardwareUpdate m_update = new SoftHardwareUpdate();

        public MainForm()
        {
            InitializeComponent();
            _driverDetector = new DigitalCameraDevice();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 268);
            this.Name = "MainForm";
            this.Text = "MainForm";
            this.ResumeLayout(false);
        }

        // the form stays hidden, it only hosts the update dialogs
        protected override void SetVisibleCore(bool value)
        {
            // base.SetVisibleCore is not called, so a visibility request only re-applies the
            // resource culture.
            GetResources();
        }

        private void GetResources()
        {
            ResourceCulture rc = new ResourceCulture();
            // Pointing the generated Strings resources at the culture from ResourceCulture makes
            // every later dialog text come from that language.
            Resources.Strings.Culture = rc.CI;
        }

        /// <summary>
        /// bShowMessage controls only the informational dialogs: with false, the no-internet and
        /// up-to-date notices are suppressed, but the update prompt still appears when a URL was
        /// found.
        /// </summary>
        public void HardAndSoftwareUpdate(bool bShowMessage)
        {
            if (updating)
            {
                return;
            }
            bool connected = false;
            updating = true;
            string firmwareUrl = string.Empty;
            string softwareUrl = string.Empty;
            string firmwareChecksum = string.Empty;
            string softwareChecksum = string.Empty;
            TraceMiddleware.Information("Common.GetImportDrives().Count:" + ImageLib.Common.GetImportDrives().Count.ToString());
            // Firmware is checked only when at least one import drive is attached and
            // GetFWVersionInfo returns a non-empty version; otherwise firmwareUrl stays empty.
            if (ImageLib.Common.GetImportDrives().Count >= 1)
            {
                string fwVersion = ImageLib.Common.GetFWVersionInfo();
                if (fwVersion != "")
                {
                    // connected is set by reference, which separates an unreachable service from a
                    // reply that offers nothing.
                    string fwInfo = m_update.GetLatestVersionInfo(fwVersion, UpdateType.Firmware, ref connected);
                    if (connected)
                    {
                        try
                        {
                            XmlDocument doc = new XmlDocument();
                            // A null resolver stops the parser from fetching external resources
                            // named in the reply.
                            doc.XmlResolver = null;
                            // The reply is a fragment with no XML declaration, so one is
                            // prepended; a missing Update element or attribute throws and is
                            // caught below.
                            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + fwInfo);
                            XmlNode node = doc.SelectSingleNode("//Update");
                            ImageLib.Common.NewFWVer = node.Attributes["NewVersion"].Value;
                            firmwareUrl = node.Attributes["URL"].Value;
                            firmwareChecksum = node.Attributes["Checksum"].Value;
                        }
                        catch
                        {
                            // Any parse failure is treated as no firmware update being available.
                            firmwareUrl = "";
                        }
                    }
                    else if (bShowMessage)
                    {
                        FrmDialog frmd = new FrmDialog(Resources.Strings.notifyIconMiddleText, Resources.Strings.MaybeNoInternetAccess,
                        Utils.Common.MyDialogType.OK);
                        frmd.ShowDialog(this);
                    }
                }
            }

            string swVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Reset so that the up-to-date branch further down reflects only the software query.
            connected = false;
            string swInfo = m_update.GetLatestVersionInfo(swVersion, UpdateType.Software, ref connected);
            if (connected)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + swInfo);
                    XmlNode node = doc.SelectSingleNode("//Update");
                    softwareUrl = node.Attributes["URL"].Value;
                    softwareChecksum = node.Attributes["Checksum"].Value;
                }
                catch
                {
                    softwareUrl = "";
                }
            }
            else if (bShowMessage)
            {
                FrmDialog frmd = new FrmDialog(Resources.Strings.notifyIconMiddleText, Resources.Strings.MaybeNoInternetAccess,
                Utils.Common.MyDialogType.OK);
                frmd.ShowDialog(this);
            }

            // Either URL triggers the prompt; when both exist, the software wording is used and
            // both URLs are passed to UpdateProcess.
            if (!string.IsNullOrEmpty(softwareUrl) || !string.IsNullOrEmpty(firmwareUrl))
            {
                FrmDialog frmAsk = null;
                if (!string.IsNullOrEmpty(softwareUrl))
                {
                    frmAsk = new FrmDialog(Resources.Strings.notifyIconMiddleText, Resources.Strings.HasNewVersionUpdateNow,
                    Utils.Common.MyDialogType.YesNo);
                }
                else
                {
                    frmAsk = new FrmDialog(Resources.Strings.notifyIconMiddleTextFW, Resources.Strings.HasNewVersionUpdateNowFW,
                    Utils.Common.MyDialogType.YesNo);
                }
                if (frmAsk.ShowDialog(this) == DialogResult.Yes)
                {
                    UpdateProcess process = new UpdateProcess(firmwareUrl, softwareUrl, firmwareChecksum, softwareChecksum);
                    process.ShowDialog();
                    // SetUpNow means the software installer was started, so the whole process
                    // exits with code -1 instead of returning.
                    if (process.SetUpNow)
                    {
                        this.Hide();
                        Environment.Exit(-1);
                    }
                    // A completed firmware install gets its own confirmation, shown in the
                    // firmware dialog style.
                    if (process.UpdateCode == SoftHardwareUpdate.UpdateCode.FirmwareUpdate)
                    {
                        FrmDialog frmDone = new FrmDialog(Resources.Strings.notifyIconMiddleTextFW, Resources.Strings.UpdateFirmwareSuccessfully,
                        Utils.Common.MyDialogType.OK);
                        frmDone.Change2FirmwareStyle();
                        frmDone.ShowDialog(this);
                    }
                }
            }
            else if (connected)
            {
                // Reached only when no URL was found and the software query reached the service;
                // the notice is shown only for interactive checks.
                if (bShowMessage)
                {
                    FrmDialog frmd = new FrmDialog(Resources.Strings.notifyIconMiddleText, Resources.Strings.UpToDate,
                    Utils.Common.MyDialogType.OK);
                    frmd.ShowDialog(this);
                    TraceMiddleware.Information("Up to date");
                }
            }
            // Cleared at the end so that later calls can check again.
            updating = false;
        }
    }
}
