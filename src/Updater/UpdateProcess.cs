/*
 * Downloads and installs one update chosen by MainForm, showing a progress bar and a status line.
 * OnLoad picks the path: a non-empty software URL starts the software download, otherwise the
 * firmware download runs, so only one of the two runs per dialog. Each path reuses a file already
 * in the update folder when its checksum matches. Otherwise it starts a DownloadFile whose
 * progress, finish and error events are marshalled onto the UI thread with Invoke. A finished
 * software download is verified and launched, and a finished firmware download is verified,
 * unpacked and copied to the device.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace ZenneVio.RenmeVex.Updater
{
    using ZenneVio.RenmeVex.Controls;
    using ZenneVio.RenmeVex.Utils;
    using ZenneVio.RenmeVex.Utils.HttpDownload;
    using ZenneVio.RenmeVex.ImageLib;
    using Resources;
    using System.IO;
    public class UpdateProcess : System.Windows.Forms.Form
    {
        /// <summary>
        /// Read by MainForm after ShowDialog returns; only FwDownloadDone assigns it, setting
        /// FirmwareUpdate or UpdateFail.
        /// </summary>
        public SoftHardwareUpdate.UpdateCode UpdateCode
        {
            get
            {
                return code;
            }
        }
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private ProgressBar prog;
        /// <summary>
        /// Active downloads, kept so that FormClosing can stop them; each stays null when its path
        /// started no download, including when a cached file matched.
        /// </summary>
        DownloadFile df_sw;
        DownloadFile df_fw;
        /// <summary>
        /// Target paths set by the Start methods and read again by the finish handlers for the
        /// checksum checks.
        /// </summary>
        private string sw_file_path;
        private string fw_file_path;
        SoftHardwareUpdate.UpdateCode code;

        /// <summary>
        /// An empty string means no update of that kind; url_sw also decides which path OnLoad
        /// takes and which caption ExceptionHandle uses.
        /// </summary>
        private string url_sw, url_fw;
        private string firmware_checksum, software_checksum;
        /// <summary>
        /// Becomes true only after the software checksum matched and the installer launch was
        /// attempted; MainForm exits the process when it is set.
        /// </summary>
        private bool m_setupNow = false;
        public UpdateProcess(string firmwareurl, string softwareurl, string firmwareChecksum, string softwareChecksum)
        {
            //
            // Required for Windows Form Designer support
            //
            url_fw = firmwareurl;
            url_sw = softwareurl;
            firmware_checksum = firmwareChecksum;
            software_checksum = softwareChecksum;
            InitializeComponent();
            GetResources();
        }
        public bool SetUpNow
        {
            get
            {
                return m_setupNow;
            }
        }
        private void GetResources()
        {
            ResourceCulture rc = new ResourceCulture();
            Resources.Strings.Culture = rc.CI;
        }


        private void StartSoftwareUpdate()
        {
            if (!string.IsNullOrEmpty(url_sw))
            {
                this.Text = Resources.Strings.notifyIconMiddleText;
                labInfo.Text = Resources.Strings.DownloadingNewPhotowareDesktopApplication;
                // The file name is the text after the last slash with its extension replaced by
                // .exe, so a URL ending in /dl/setup_2.zip gives setup_2.exe; a name with no dot
                // is used unchanged.
                string fileName = url_sw.Substring(url_sw.LastIndexOf('/') + 1);
                int pos = fileName.LastIndexOf('.');
                if (pos != -1)
                {	// ignore file ext, make it exe
                    fileName = fileName.Substring(0, pos) + ".exe";
                }

                sw_file_path = Path.Combine(Folder.GetUpdateFolder(), fileName);
                // A previously downloaded file whose checksum matches skips the download;
                // SwFinished then runs directly on the UI thread with null arguments.
                if (File.Exists(sw_file_path) && software_checksum == Checksum.GetChecksum(sw_file_path))
                {
                    SwFinished(null, null);
                    return;
                }
                df_sw = new DownloadFile(url_sw, sw_file_path);
                df_sw.OverrideFile = true;
                df_sw.Finished += new EventHandler(SwFinished);
                df_sw.DataReceived += new EventHandler<DownLoadEventArgs>(DownloadDataReceived);
                df_sw.ExceptionHandle += new EventHandler(this.DownloadExceptionHandle);
                // Every handler attached here checks InvokeRequired, because the events can be
                // raised away from the UI thread.
                df_sw.Start();
            }
            else
            {
                // With no software URL the dialog simply closes.
                Close();
            }
        }

        private void StartFirmwareUpdate()
        {
            // Unlike the software path, the firmware file keeps its own name and extension, so a
            // URL ending in /fw_100.zip is saved as fw_100.zip in the update folder.
            string fileName = url_fw.Substring(url_fw.LastIndexOf('/') + 1);

            fw_file_path = Path.Combine(Folder.GetUpdateFolder(), fileName);
            this.Text = Resources.Strings.notifyIconMiddleTextFW;
            labInfo.Text = Resources.Strings.DownloadingNewFirmwareVersion;
            if (File.Exists(fw_file_path) && firmware_checksum == Checksum.GetChecksum(fw_file_path))
            {
                FwFinished(null,null);
                return;
            }
            df_fw = new DownloadFile(url_fw, fw_file_path);
            df_fw.OverrideFile = true;
            df_fw.Finished += new EventHandler(FwFinished);
            df_fw.DataReceived += new EventHandler<DownLoadEventArgs>(DownloadDataReceived);
            df_fw.ExceptionHandle += new EventHandler(this.DownloadExceptionHandle);
            df_fw.Start();
        }
        delegate void NotifyDelegate();

        delegate void CloseWindowHandle();

        /// <summary>
        /// Runs on the UI thread. Any failure in verification, unzipping or copying lands in the
        /// catch, and the finally block always closes the dialog.
        /// </summary>
        private void FwDownloadDone()
        {
            TraceMiddleware.Information("download successful:" + fw_file_path);
            try
            {
                // The checksum is checked again here, even for a cached file.
                if (firmware_checksum != Checksum.GetChecksum(fw_file_path))
                {
                    throw new InvalidDataException("Checksum mismatch: " + fw_file_path);
                }
                // FwData is cleared first so that files left from an earlier unpack are not copied
                // to the device.
                string strTargetFolder = Path.Combine(Folder.GetUpdateFolder(), "FwData\\");
                if (Directory.Exists(strTargetFolder))
                {
                    Directory.Delete(strTargetFolder, true);
                }
                UnZipClass.UnZip(fw_file_path, strTargetFolder);

                //write fwver into fwVer.txt in FwData folder
                File.Delete(Path.Combine(strTargetFolder, "FWVer.txt"));
                StreamWriter sw = new StreamWriter(Path.Combine(strTargetFolder, "FWVer.txt"));
                // The version text is the SQFWVER. prefix followed by the version MainForm stored
                // in NewFWVer.
                sw.Write("SQFWVER." + ImageLib.Common.NewFWVer);
                sw.Close();
                //copy bin file to device
                string[] files = Directory.GetFiles(strTargetFolder, "*.bin");
                foreach (string fileName in files)
                {
                    // Each .bin file from the archive is copied to the device, overwriting any
                    // existing file; DevicePath is concatenated directly, so it must end with a
                    // separator.
                    File.Copy(fileName, ImageLib.Common.DevicePath + Path.GetFileName(fileName),true);
                }
                //write fwver into file SQFWVER.txt on device
                string strTargetFile = Path.Combine(ImageLib.Common.DevicePath, "SQFWVER.txt");
                File.Delete(strTargetFile);
                sw = new StreamWriter(strTargetFile);
                sw.Write("SQFWVER." + ImageLib.Common.NewFWVer);
                sw.Close();
                // The version marker on the device is hidden once it is written.
                File.SetAttributes(strTargetFile, FileAttributes.Hidden);
                //remove FWData folder
                if (Directory.Exists(strTargetFolder))
                {
                    Directory.Delete(strTargetFolder, true);
                }
                // The downloaded archive is kept under a version-based name; if a file with that
                // name already exists, the new copy is deleted instead.
                string destFile = Path.Combine(Folder.GetUpdateFolder(), "SQFWVER." + ImageLib.Common.NewFWVer + ".zip");
                if (File.Exists(destFile))
                {
                    File.Delete(fw_file_path); //Existing duplicated fw zip file
                }
                else
                {
                    File.Move(fw_file_path, destFile); //rename to SQFWVER.20080801
                }

                labInfo.Text = Resources.Strings.UpdateFirmwareSuccessfully;
                TraceMiddleware.Information("Update firmware successfully.");
                // Blocks for one second so the success text stays visible before the dialog
                // closes.
                System.Threading.Thread.Sleep(1000);

                code = SoftHardwareUpdate.UpdateCode.FirmwareUpdate;
            }
            catch
            {
                labInfo.Text = Resources.Strings.UpdateFirmwareFail;
                TraceMiddleware.Error("Fail to update firmware");
                code = SoftHardwareUpdate.UpdateCode.UpdateFail;
            }
            finally
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new CloseWindowHandle(CloseWindow));
                }
                else
                {
                    CloseWindow();
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            if (string.IsNullOrEmpty(url_sw))
            {
                StartFirmwareUpdate();
            }
            else
            {
                StartSoftwareUpdate();
            }
            base.OnLoad(e);
        }

        /// <summary>
        /// Shows the connection-problem message with the software or firmware caption, chosen by
        /// url_sw, then closes the dialog; code is not changed.
        /// </summary>
        private void ExceptionHandle()
        {
            FrmDialog frmd = null;
            if (!string.IsNullOrEmpty(url_sw))
            {
                frmd = new FrmDialog(Resources.Strings.notifyIconMiddleText, Resources.Strings.EncounterInternetConnectionProblem,
                Utils.Common.MyDialogType.OK);
            }
            else
            {
                frmd = new FrmDialog(Resources.Strings.notifyIconMiddleTextFW, Resources.Strings.EncounterInternetConnectionProblem,
                Utils.Common.MyDialogType.OK);
            }

            frmd.ShowDialog(this);
            Close();
        }

        /// <summary>
        /// Download errors can be raised away from the UI thread, so the dialog is shown through
        /// Invoke.
        /// </summary>
        private void DownloadExceptionHandle(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new NotifyDelegate(ExceptionHandle));
                return;
            }
            ExceptionHandle();
        }

        delegate void UpdateProgressDelegate(int value, int max);
        /// <summary>
        /// Fills the bar, verifies the checksum, launches the installer and closes the dialog; a
        /// mismatch is logged and reported through ExceptionHandle. If the installer fails to
        /// start, the error is ignored and SetUpNow still becomes true.
        /// </summary>
        private void SwFinished(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateProgressDelegate(updateProgress), 100, 100);
            }
            else
            {
                updateProgress(100, 100);
            }
            try
            {
                if (software_checksum != Checksum.GetChecksum(sw_file_path))
                {
                    throw new InvalidDataException("Checksum mismatch: " + sw_file_path);
                }
                try { System.Diagnostics.Process.Start(sw_file_path); }
                catch{ }                
                m_setupNow = true;
                if (this.InvokeRequired)
                {
                    this.Invoke(new CloseWindowHandle(CloseWindow));
                }
                else
                {
                    CloseWindow();
                }
            }
            catch (Exception er)
            {
                TraceMiddleware.Error("Fail to update  software", er);
                this.Invoke(new NotifyDelegate(ExceptionHandle));
            }
        }

        /// <summary>
        /// Marshals both the bar fill and the install onto the UI thread, so the file work and the
        /// one-second pause in FwDownloadDone run there.
        /// </summary>
        private void FwFinished(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateProgressDelegate(updateProgress), 100, 100);
                this.Invoke(new NotifyDelegate(FwDownloadDone));
            }
            else
            {
                updateProgress(100, 100);
                FwDownloadDone();
            }
        }

        /// <summary>
        /// Adds value to the current position and clamps it at max: chunks of 400 against a total
        /// of 1000 give 400, 800, then 1000 rather than 1200. Finish calls pass (100, 100). Setting
        /// Maximum to 100 pulls a larger Value down to 100, and adding 100 then clamps, so the bar
        /// ends full.
        /// </summary>
        private void updateProgress(int value, int max)
        {
            prog.Maximum = max;
            if ((prog.Value + value) > max)
            {
                prog.Value = max;
            }
            else
            {
                prog.Value += value;
            }
        }
        private void DownloadDataReceived(object obj, DownLoadEventArgs eDown)
        {
            if (this.InvokeRequired)
            {
                // updateProgress adds ReadCount to the bar's current value and uses TotalSize as
                // the maximum.
                this.Invoke(new UpdateProgressDelegate(updateProgress), eDown.ReadCount, eDown.DownFileInfo.TotalSize);
                return;
            }
            updateProgress(eDown.ReadCount, eDown.DownFileInfo.TotalSize);

        }

        /// <summary>
        /// Stops any download still running when the dialog closes, whether it closes after
        /// completion, after an error or at the user's request.
        /// </summary>
        private void UpdateProcess_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (df_fw != null)
            {
                df_fw.Stop();
            }
            if (df_sw != null)
            {
                df_sw.Stop();
            }
        }

        /// <summary>
        /// Target of the CloseWindowHandle delegate, so that Close can be invoked from another
        /// thread.
        /// </summary>
        private void CloseWindow()
        {
            this.Close();
        }
        private void InitializeComponent()
        {
            this.prog = new System.Windows.Forms.ProgressBar();
            this.labInfo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            this.prog.Location = new System.Drawing.Point(8, 48);
            this.prog.Name = "prog";
            this.prog.Size = new System.Drawing.Size(385, 23);
            this.prog.TabIndex = 0;
            this.labInfo.Location = new System.Drawing.Point(2, 9);
            this.labInfo.Name = "labInfo";
            this.labInfo.Size = new System.Drawing.Size(395, 36);
            this.labInfo.TabIndex = 1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(405, 83);
            this.Controls.Add(this.labInfo);
            this.Controls.Add(this.prog);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateProcess";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Downloading...";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpdateProcess_FormClosing);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private System.Windows.Forms.Label labInfo;

    }
}
