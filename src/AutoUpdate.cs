/*
 * Checks a server for a newer version of the program named in start.ini, downloads the listed
 * files if so, copies them over the program folder and then launches that program. AutoUpdate_Load
 * runs the whole flow on the UI thread: grant folder rights, open the log, read start.ini, build
 * the WebClient, fetch the update list and branch on the resulting ProcessStatus. Downloads run on
 * a background thread that starts each file with DownloadFileAsync and then polls a flag. That
 * flag is set by the WebClient completion event or by the cancel button. Every exit path goes
 * through enforceKWAH4Start or enforceCloseAll, which close the log, stop the thread, empty the
 * temp folder and call Application.Exit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Text;

namespace AutoSmartUpdater
{
    /// <summary>
    /// Borderless splash window that logs the startup steps, then switches into a download view or
    /// a completion/stop view, depending on displayFormAs and the Change2 methods.
    /// </summary>
    public class AutoUpdate : System.Windows.Forms.Form
    {
        #region Windows Form 디자이너에서 생성한 코드
        /// <summary>
        /// Delegates used to re-invoke label and progress updates on the UI thread when they are
        /// called from the download thread.
        /// </summary>
        private delegate void ShowMessageTotalCallback(string str);
        private delegate void ShowMessageFTCallback(string str);
        private string SERVER_ADDRESS = "http://download.example/app40/44/";
        private string KWAH4_EXE = "KWAH4.exe";

        /// <summary>
        /// Temporary folder that receives downloaded files before they are copied; DeleteAllFiles
        /// empties it of files on exit.
        /// </summary>
        string dnldDirectory = Path.Combine(Path.GetTempPath(), "kwah4\\update", "");
        /// <summary>
        /// Folder of the running executable: the copy target and home of start.ini, the update log
        /// and the version notice, and the folder whose access rules setPermission changes.
        /// </summary>
        string destDirectory = Application.StartupPath;

        /// <summary>
        /// Opened through the shell when the downloaded version notice is missing or cannot be
        /// opened.
        /// </summary>
        string verTorsafenUrl = "http://download.example/archive/notice.asp";
		
		string logoStr = "K-TORSAFEN4";
        /// <summary>
        /// Four-line settings file: server address, update list name, executable name, installed
        /// version, in that order.
        /// </summary>
        string INIT_FILE = Path.Combine(Application.StartupPath, "start.ini");
        /// <summary>
        /// Name of the server list whose first line is the newest version and whose remaining lines
        /// are the files to fetch, relative to SERVER_ADDRESS.
        /// </summary>
        string UPDATE_LIST = "update.txt";
        string VERSION_NOTICE = "version.html";
        string UPDATE_LOG_FILE = "updateLog.txt";
        string KWAH4_CUR_VERSION = "4.3.0.0";
        /// <summary>
        /// Set from the server list by getUpdateStatus and written to start.ini only after all
        /// files were copied, so a failed update is retried on the next run.
        /// </summary>
        string KWAH4_NEW_VERSION = "4.3.0.0";
        /// <summary>
        /// Outcome of getUpdateStatus that selects the branch in AutoUpdate_Load.
        /// </summary>
        enum ProcessStatus {_NONE=0, _ERROR, _GOTO_KWAH,_GOTO_DOWNLOAD, _INFO_SERVER};
        /// <summary>
        /// Result of a whole download pass from DownloadUpdateFile; each value except _NONE maps to
        /// a branch in DownLoadAndCopyToProgramDirectories.
        /// </summary>
        enum DownloadStaus {_NONE=0, _SUCCESS, _STOPPED, _DIRECTORY_ERROR, _FAIL, _TIMEOUT};
        /// <summary>
        /// Current layout of the window; BtnOK_Click reads it back through _fmode to decide between
        /// cancelling and launching.
        /// </summary>
        enum FormType { _NONE = 0, _SPLASH, _DOWNLOAD, _COMPLETE };

        private delegate void _progressBarFileDownloadDel(int no, string fileName);
        private delegate void _progressBarTotalDownloadDel(int n, int max, string msg);
        private delegate void Change2CompleteModeDel();
        private delegate void Change2StopModeDel();
        private delegate void _showLogSplashDel(string msg);

        /// <summary>
        /// Relative file paths from the server list, filled by getUpdateStatus and then read by the
        /// download thread, processAfterDownload and CloseLogFile.
        /// </summary>
        private List<string> m_downloadFileList;
        
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label LbStatus;
        private System.Windows.Forms.Label LbFileTransfer;
        private System.Windows.Forms.Button BtnExit;
        private System.Windows.Forms.ProgressBar TotalDownloadProgressBar;
        private System.Windows.Forms.ProgressBar PartialDownloadProgressBar;
        /// <summary>
        /// Created in prepareNetwork; its progress and completion events drive the per-file bar and
        /// downloadCompltedFlag, and the exit paths dispose it.
        /// </summary>
        public   WebClient m_updateServerObject;   
        private Uri m_updateServerURL;      
        public   Uri m_updateFileURL;
        /// <summary>
        /// Written only by displayFormAs; Change2StopMode leaves it at _DOWNLOAD and disables the
        /// button instead.
        /// </summary>
        private FormType _fmode;
        private bool _DEBUG = false;
        private PictureBox pictureBox1;
        private ListBox lstLog;
        private Panel pnlUpdate;
        
        private Label lbUpdate;
        /// <summary>
        /// Log file stream and writer; both stay null until CreateLogFile succeeds and are nulled
        /// again by CloseLogFile, and AppendLogFile writes only while both are set.
        /// </summary>
        FileStream logFilefs;
		StreamWriter logFilesw;

        /// <summary>
        /// Closes the log before disposing components; CloseLogFile does nothing if an exit path
        /// already closed it, because it nulls the writer. It also removes the Everyone rule added
        /// at load, ignoring platforms without access control lists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CloseLogFile(false);
                try
                {
                    restorePermission();
                }
                catch (PlatformNotSupportedException) { }   // 접근 제어 목록이 없는 플랫폼
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; lstLog and pnlUpdate share the same position and size, and
        /// displayFormAs shows one of them at a time. BtnExit serves as both the cancel and the
        /// confirm button through BtnOK_Click.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoUpdate));
            this.LbStatus = new System.Windows.Forms.Label();
            this.LbFileTransfer = new System.Windows.Forms.Label();
            this.BtnExit = new System.Windows.Forms.Button();
            this.TotalDownloadProgressBar = new System.Windows.Forms.ProgressBar();
            this.PartialDownloadProgressBar = new System.Windows.Forms.ProgressBar();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lstLog = new System.Windows.Forms.ListBox();
            this.pnlUpdate = new System.Windows.Forms.Panel();
            this.lbUpdate = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pnlUpdate.SuspendLayout();
            this.SuspendLayout();
            // 
            // LbStatus
            // 
            this.LbStatus.AutoSize = true;
            this.LbStatus.Location = new System.Drawing.Point(21, 125);
            this.LbStatus.Name = "LbStatus";
            this.LbStatus.Size = new System.Drawing.Size(81, 12);
            this.LbStatus.TabIndex = 9;
            this.LbStatus.Text = "내려받기현황:";
            // 
            // LbFileTransfer
            // 
            this.LbFileTransfer.AutoSize = true;
            this.LbFileTransfer.Location = new System.Drawing.Point(21, 88);
            this.LbFileTransfer.Name = "LbFileTransfer";
            this.LbFileTransfer.Size = new System.Drawing.Size(57, 12);
            this.LbFileTransfer.TabIndex = 8;
            this.LbFileTransfer.Text = "내려받기:";
            // 
            // BtnExit
            // 
            this.BtnExit.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.BtnExit.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.BtnExit.Location = new System.Drawing.Point(424, 112);
            this.BtnExit.Name = "BtnExit";
            this.BtnExit.Size = new System.Drawing.Size(75, 25);
            this.BtnExit.TabIndex = 7;
            this.BtnExit.Text = "확인(&O)";
            this.BtnExit.UseVisualStyleBackColor = true;
            this.BtnExit.Click += new System.EventHandler(this.BtnOK_Click);
            // 
            // TotalDownloadProgressBar
            // 
            this.TotalDownloadProgressBar.Location = new System.Drawing.Point(20, 142);
            this.TotalDownloadProgressBar.Name = "TotalDownloadProgressBar";
            this.TotalDownloadProgressBar.Size = new System.Drawing.Size(375, 11);
            this.TotalDownloadProgressBar.Step = 1;
            this.TotalDownloadProgressBar.TabIndex = 12;
            // 
            // PartialDownloadProgressBar
            // 
            this.PartialDownloadProgressBar.Location = new System.Drawing.Point(20, 105);
            this.PartialDownloadProgressBar.Name = "PartialDownloadProgressBar";
            this.PartialDownloadProgressBar.Size = new System.Drawing.Size(375, 11);
            this.PartialDownloadProgressBar.Step = 1;
            this.PartialDownloadProgressBar.TabIndex = 11;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pictureBox1.ErrorImage = null;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.InitialImage = null;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(523, 85);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 16;
            this.pictureBox1.TabStop = false;
            // 
            // lstLog
            // 
            this.lstLog.BackColor = System.Drawing.Color.AliceBlue;
            this.lstLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lstLog.FormattingEnabled = true;
            this.lstLog.ItemHeight = 12;
            this.lstLog.Location = new System.Drawing.Point(0, 85);
            this.lstLog.Name = "lstLog";
            this.lstLog.Size = new System.Drawing.Size(523, 84);
            this.lstLog.TabIndex = 17;
            // 
            // pnlUpdate
            // 
            this.pnlUpdate.BackColor = System.Drawing.Color.AliceBlue;
            this.pnlUpdate.Controls.Add(this.lbUpdate);
            this.pnlUpdate.Location = new System.Drawing.Point(0, 85);
            this.pnlUpdate.Name = "pnlUpdate";
            this.pnlUpdate.Size = new System.Drawing.Size(523, 84);
            this.pnlUpdate.TabIndex = 18;
            // 
            // lbUpdate
            // 
            this.lbUpdate.AutoSize = true;
            this.lbUpdate.Font = new System.Drawing.Font("맑은 고딕", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lbUpdate.Location = new System.Drawing.Point(100, 29);
            this.lbUpdate.Name = "lbUpdate";
            this.lbUpdate.Size = new System.Drawing.Size(252, 25);
            this.lbUpdate.TabIndex = 0;
            this.lbUpdate.Text = "업데이트가 완료되었습니다.";
            // 
            // AutoUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(523, 169);
            this.Controls.Add(this.BtnExit);
            this.Controls.Add(this.pnlUpdate);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.LbStatus);
            this.Controls.Add(this.LbFileTransfer);
            this.Controls.Add(this.TotalDownloadProgressBar);
            this.Controls.Add(this.PartialDownloadProgressBar);
            this.Controls.Add(this.lstLog);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoUpdate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "K-TORSAFEN4.4 자동 갱신 프로그램";
            this.Load += new System.EventHandler(this.AutoUpdate_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pnlUpdate.ResumeLayout(false);
            this.pnlUpdate.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Only the first argument is examined, case-insensitively, for "/debug"; the title is set
        /// after InitializeComponent because that method assigns its own Text.
        /// </summary>
        public AutoUpdate(string[] arg)
        {
            
            if (arg.Length > 0)
            {
                if (arg[0].ToLower().Equals("/debug"))
                {
                    _DEBUG = true;
                }
            }

            InitializeComponent();           
            this.Text = logoStr + " 자동 갱신 프로그램";

        }

        #region variiables
        /// <summary>
        /// Current file name, shared between the download loop and the progress event handler that
        /// shows it.
        /// </summary>
        private string dnFileName = "";
        private Thread _downloadThread = null;
        /// <summary>
        /// Shared across recursive CopyFolders calls; it starts true and is never reset, so one
        /// failed copy marks the whole update as failed.
        /// </summary>
        private bool copyCompletedFlag = true;
        /// <summary>
        /// Per-file state: set to _DOWNLOADING before each download, changed by the completion
        /// event or the cancel button, and polled by DownloadUpdateFile.
        /// </summary>
        private _downloadStatus downloadCompltedFlag;

        #endregion

        #region permission Process step

        /// <summary>
        /// Adds an Everyone FullControl allow rule that is inherited by files and subfolders of
        /// destDirectory, so files can be replaced during the copy; restorePermission removes the
        /// same rule.
        /// </summary>
        private void setPermission()
        {
            // Add the FileSystemAccessRule to the security settings.
            DirectorySecurity dSecurity = Directory.GetAccessControl(destDirectory);
            SecurityIdentifier everyone = new SecurityIdentifier
                                (WellKnownSidType.WorldSid, null);

            dSecurity.AddAccessRule(
                             new FileSystemAccessRule(everyone,
                             FileSystemRights.FullControl,
                             InheritanceFlags.ObjectInherit |
                             InheritanceFlags.ContainerInherit,
                             PropagationFlags.None,
                             AccessControlType.Allow));

            // Set the new access settings.
            Directory.SetAccessControl(destDirectory, dSecurity);
        }

        /// <summary>
        /// Builds a rule identical to the one setPermission adds so that RemoveAccessRule can match
        /// it; it is called from Dispose.
        /// </summary>
        private void restorePermission()
        {
            // Remove the FileSystemAccessRule that setPermission added.
            DirectorySecurity dSecurity = Directory.GetAccessControl(destDirectory);
            SecurityIdentifier everyone = new SecurityIdentifier
                                (WellKnownSidType.WorldSid, null);

            dSecurity.RemoveAccessRule(
                             new FileSystemAccessRule(everyone,
                             FileSystemRights.FullControl,
                             InheritanceFlags.ObjectInherit |
                             InheritanceFlags.ContainerInherit,
                             PropagationFlags.None,
                             AccessControlType.Allow));

            // Set the new access settings.
            Directory.SetAccessControl(destDirectory, dSecurity);
        }
        #endregion

        /// <summary>
        /// The permission step runs before anything else, and the splash layout is applied before
        /// the log is opened, so early messages appear in the list. The INI values must be loaded
        /// before prepareNetwork because it builds the server Uri from SERVER_ADDRESS.
        /// </summary>
        private void AutoUpdate_Load(object sender, System.EventArgs e)
        {
            try
            {
                setPermission();
            }
            catch (PlatformNotSupportedException) { }   // 접근 제어 목록이 없는 플랫폼
            displayFormAs(FormType._SPLASH);
            CreateLogFile();

            ReadINIFile(_DEBUG);
            prepareNetwork();           // 1 step

            showLogSplash("서버로부터 버전 정보 파일을 가져옵니다.");

            // Downloads the server list; the returned status decides whether to download, launch
            // directly, report an error or show the version notice.
            ProcessStatus uStatus = getUpdateStatus();      // 2 step
           
            switch (uStatus)
            {

                case ProcessStatus._GOTO_DOWNLOAD:      // 3 step
                    showLogSplash("업데이트가 필요합니다.");
                    downloadFiles();
                    break;
                case ProcessStatus._ERROR:
                    showLogSplash("업데이트 과정에서 알 수 없는 오류가 발생하였습니다.");
                    confirmKWAH4Start("업데이트 서버 연결 실패!!");
                    break;
                case ProcessStatus._GOTO_KWAH:
                    showLogSplash("최신 버전입니다.");
                    enforceKWAH4Start();
                    break;
                case ProcessStatus._INFO_SERVER:
                    showLogSplash("공급자가 제공하는 버전 정보를 다운받습니다.");
                    // This branch is taken when the update list cannot be read, so the notice is
                    // fetched instead and the updater closes without launching the program.
                    bool rst = downloadVersionNotice();

                    showVersionNotice(rst);
                    enforceCloseAll();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Always shows the warning box first; it then opens the local version.html through the
        /// shell if it was saved, and falls back to the notice URL if it was not saved or could not
        /// be opened.
        /// </summary>
        private void showVersionNotice(bool rst)
        {
            MessageBox.Show("새로운 " +logoStr + " 버전이 존재하는지 확인하십시오. 이 프로그램은 자동으로 종료됩니다.", "주의", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            if (rst)
            {
                string versionNoticeFile = Path.Combine(destDirectory, VERSION_NOTICE);
                try
                {
                    Process.Start(versionNoticeFile);
                }
                catch
                {
                    Process.Start(verTorsafenUrl);
                }

                
            }
            else
            {
                Process.Start(verTorsafenUrl);
            }

        }

        /// <summary>
        /// Reads the whole notice from the server as text and writes it into destDirectory; it
        /// returns false on any failure, closing whichever of the two streams was opened.
        /// </summary>
        private bool downloadVersionNotice()
        {
            Stream versionInfoFile = null;
            StreamReader reader = null;

            string localFileName = Path.Combine(destDirectory, VERSION_NOTICE);
            try
            {

                versionInfoFile = m_updateServerObject.OpenRead(new Uri(SERVER_ADDRESS + VERSION_NOTICE));
                reader = new StreamReader(versionInfoFile);
                string versionStr = reader.ReadToEnd();
                reader.Close();
                versionInfoFile.Close();
                File.WriteAllText(localFileName, versionStr);

                return true;
            }
            catch
            {
                showLogSplash("공급자가 제공하는 새로운 버전 정보 파일을 가져올 수 없습니다.");

                if (versionInfoFile != null)
                    versionInfoFile.Close();
                if (reader != null)
                    reader.Close();
                return false;
           }

        }

        /// <summary>
        /// Marshals itself to the UI thread when called from the download thread; the message goes
        /// into the list and, prefixed with "&gt;", into the log once the log is open.
        /// </summary>
        private void showLogSplash(string msg)
        {
            
            if (this.InvokeRequired)
            {
                this.Invoke(new _showLogSplashDel(showLogSplash), new object[]{msg});
                return;
            }

            lstLog.Items.Add(msg);
            AppendLogFile(">" + msg);
        }
        

        /// <summary>
        /// Starts a fresh log on each run: any old file is made writable and deleted, then a UTF-16
        /// writer writes a header with today's date. If the delete fails it returns false and
        /// messages reach only the list.
        /// </summary>
        private bool CreateLogFile()
        {
            string logFile = Path.Combine(destDirectory, UPDATE_LOG_FILE);
            if (File.Exists(logFile))
            {
                try
                {
                    if ((File.GetAttributes(logFile) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        File.SetAttributes(logFile, FileAttributes.Normal);
                    
                    File.Delete(logFile);
                }
                catch 
                {
                    showLogSplash("로그 파일을 생성할 수 없습니다.");
                    return false;
                }
                
            }

            try
            {
                logFilefs = new FileStream(logFile, FileMode.OpenOrCreate, FileAccess.Write);
                logFilesw = new StreamWriter(logFilefs, Encoding.Unicode);

                logFilesw.WriteLine("갱신 정보:");                
                // Writes the date only, without the time of day.
                logFilesw.WriteLine("갱신 일자: {0}", DateTime.Today.ToLongDateString());

            }
            catch {
                return false;
            }
            
            return true;
        }


        /// <summary>
        /// startKWAH only chooses the closing line. The writer and stream are nulled after closing,
        /// so a second call, as from Dispose after an exit path, writes nothing.
        /// </summary>
        private void CloseLogFile(bool startKWAH)
        {
            try
            {
                if (logFilesw != null && logFilefs != null)
                {
                    logFilesw.WriteLine("갱신 파일목록:");

                    // m_downloadFileList is null if the updater exits before getUpdateStatus has
                    // run.
                    if (m_downloadFileList != null)
                    {
                        for (int i = 0; i < m_downloadFileList.Count;i++ )
                            logFilesw.WriteLine("{0}",m_downloadFileList[i]);
                    }

                    if (startKWAH)
                        logFilesw.WriteLine(logoStr + "(으)로 제어를 넘기고 AutoUpdater를 종료함");
                    else
                        logFilesw.WriteLine("AutoUpdater를 종료함");
                    logFilesw.Close();
                    logFilefs.Close();

                    logFilesw=null;
                    logFilefs=null;
                    
                }
            }
            catch { 
                if(logFilesw!=null)
                {
                    logFilesw.Close();
                    logFilesw = null;
                }
                if(logFilefs!=null)
                {
                    logFilefs.Close();
                    logFilefs = null;
                }
            }

        }

        /// <summary>
        /// Errors while writing are swallowed so logging never interrupts the update.
        /// </summary>
        private void AppendLogFile(string msg)
        {
            try
            {
                if (logFilesw != null && logFilefs != null)
                {
					logFilesw.WriteLine(msg);
				}
			}
            catch 
            { 
                
            }
        }

        /// <summary>
        /// Touches controls directly for the _DOWNLOAD and _SPLASH layouts, so those must be
        /// requested from the UI thread. _COMPLETE is requested from the download thread and is
        /// routed through Change2CompleteMode, which marshals itself.
        /// </summary>
        private void displayFormAs(FormType fmode)
        {
            _fmode = fmode;
            if (fmode == FormType._DOWNLOAD)    // download mode에서만 변경됨
            {
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                this.Size = new System.Drawing.Size(529, 197);

                PartialDownloadProgressBar.Visible = true;
                PartialDownloadProgressBar.BringToFront();
                TotalDownloadProgressBar.Visible = true;
                TotalDownloadProgressBar.BringToFront();

                BtnExit.Visible = true;
                BtnExit.Text = "취소(&C)";
                BtnExit.BringToFront();

                lstLog.Visible = false;
                LbFileTransfer.Visible = true;
                LbFileTransfer.BringToFront();
                LbStatus.Visible = true;
                LbStatus.BringToFront();

                lbUpdate.Visible = false;
                pnlUpdate.Visible = false;
            }
            else if (fmode == FormType._SPLASH)  // splash mode
            {
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                this.Size = new System.Drawing.Size(523, 169);
                PartialDownloadProgressBar.Visible = false;
                TotalDownloadProgressBar.Visible = false;
                BtnExit.Visible = false;
                lstLog.Visible = true;
                lstLog.BringToFront();
                LbFileTransfer.Visible = false;
                LbStatus.Visible = false;

                lbUpdate.Visible = false;
                pnlUpdate.Visible = false;
            }
            else if (fmode == FormType._COMPLETE)
            {
                Change2CompleteMode();
                
            }
        }

        /// <summary>
        /// Hides progress controls and the log list, shows the completion panel and turns the
        /// button back into a confirm button.
        /// </summary>
        private void Change2CompleteMode()
        {
            if (this.InvokeRequired)            // Controll to same thread as Windows Form
            {
                Change2CompleteModeDel dl = new Change2CompleteModeDel(Change2CompleteMode);
                Invoke(dl);
                return;
            }

            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Size = new System.Drawing.Size(529, 197);
            PartialDownloadProgressBar.Visible = false;
            TotalDownloadProgressBar.Visible = false;
            lstLog.Visible = false;
            LbFileTransfer.Visible = false;
            LbStatus.Visible = false;

            lbUpdate.Visible = true;
            pnlUpdate.Visible = true;
            
            BtnExit.Visible = true;
            BtnExit.Text = "확인(&O)";
            BtnExit.BringToFront();
        }

        /// <summary>
        /// Same layout as the completion view but with the stopped message. The button is disabled,
        /// so the dialog in confirmKWAH4Start that follows alone decides whether to launch or exit.
        /// </summary>
        private void Change2StopMode()
        {

            if (this.InvokeRequired)            // Controll to same thread as Windows Form
            {
                Change2StopModeDel dl = new Change2StopModeDel(Change2StopMode);
                Invoke(dl);
                return;
            }

            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Size = new System.Drawing.Size(529, 197);

            PartialDownloadProgressBar.Visible = false;
            TotalDownloadProgressBar.Visible = false;
            lstLog.Visible = false;
            LbFileTransfer.Visible = false;
            LbStatus.Visible = false;

            lbUpdate.Visible = true;
            pnlUpdate.Visible = true;
            lbUpdate.Text = "강제로 종료되었습니다.";
            
            BtnExit.Visible = true;
            BtnExit.Text = "확인(&O)";
            BtnExit.BringToFront();

            BtnExit.Enabled = false;
        }


       

        #region networking Process step

        /// <summary>
        /// Reads the four settings lines in order. If any read throws, such as a missing file, the
        /// current field values are written out as a new start.ini. The _DEBUG parameter shadows
        /// the field of the same name.
        /// </summary>
        public void ReadINIFile(bool _DEBUG)
        {
            showLogSplash("start.ini 파일을 읽습니다.");
            FileStream fileStream = null;
            StreamReader streamReader = null;
            
            try
            {
                fileStream = new FileStream(INIT_FILE, FileMode.Open, FileAccess.Read);
                streamReader = new StreamReader(fileStream);

                streamReader.BaseStream.Seek(0, SeekOrigin.Begin);

                SERVER_ADDRESS = streamReader.ReadLine();
                UPDATE_LIST = streamReader.ReadLine();
                KWAH4_EXE = streamReader.ReadLine();
                KWAH4_CUR_VERSION = streamReader.ReadLine();

                streamReader.Close();
                fileStream.Close();
            
            }
            catch
            {
                if (fileStream != null)
                    fileStream.Close();
                if (streamReader != null)
                    streamReader.Close();
                
                WriteConfigFile(KWAH4_CUR_VERSION);
            }
        }

        /// <summary>
        /// Rewrites start.ini completely with FileMode.Create. It is used both to restore a missing
        /// file and, after a successful copy, to record the new version.
        /// </summary>
        private void WriteConfigFile(string versionStr)
        {
            FileStream fileStream = null;
            StreamWriter streamWriter = null;

            showLogSplash("start.ini 파일을 새로 생성합니다.");

            Thread.Sleep(100);

            try
            {
                fileStream = new FileStream(INIT_FILE, FileMode.Create, FileAccess.Write);
                streamWriter = new StreamWriter(fileStream);

                streamWriter.BaseStream.Seek(0, SeekOrigin.Begin);

                streamWriter.WriteLine("{0}", SERVER_ADDRESS);
                streamWriter.WriteLine("{0}", UPDATE_LIST);
                streamWriter.WriteLine("{0}", KWAH4_EXE);
                streamWriter.WriteLine("{0}", versionStr);

                streamWriter.Flush();

                streamWriter.Close();
                fileStream.Close();
                showLogSplash("start.ini 생성울 성공하였습니다.");
                
            }
            catch
            {
                showLogSplash("start.ini 파일을 생성할 수 없습니다. 파일이 사용중인지 확인하십시오.");
                if (fileStream != null)
                    fileStream.Close();
                if (streamWriter != null)
                    streamWriter.Close();
            }
        }


        /// <summary>
        /// Subscribes the progress and completion events that DownloadUpdateFile depends on, and
        /// resets both bars to zero.
        /// </summary>
        private void prepareNetwork()
        {
            showLogSplash(SERVER_ADDRESS + "...에 접속을 시도합니다.");

            m_updateServerObject = new WebClient();
            m_updateServerObject.DownloadProgressChanged += new DownloadProgressChangedEventHandler(m_updateServerObject_DownloadProgressChanged);
            m_updateServerObject.DownloadFileCompleted += new AsyncCompletedEventHandler(m_updateServerObject_DownloadFileCompleted);
            m_updateServerURL = new Uri(SERVER_ADDRESS);

            TotalDownloadProgressBar.Value = 0;
            PartialDownloadProgressBar.Value = 0;
        }

        /// <summary>
        /// The first line of the server list must parse as a Version and the rest become trimmed
        /// file entries. Any failure reading the list returns _INFO_SERVER, while an unparsable
        /// installed version returns _ERROR.
        /// </summary>
        private ProcessStatus getUpdateStatus()
        {
            Stream updateListFile = null;
            StreamReader reader = null;
            
            Version newVersion = null;      // 현재 최종버전
            Version curVersion = null;      // pc에 설치된 버전
            m_downloadFileList = new List<string>();
            try
            {
                    updateListFile = m_updateServerObject.OpenRead(new Uri(SERVER_ADDRESS + UPDATE_LIST));
                    reader = new StreamReader(updateListFile);
                    newVersion = new Version(reader.ReadLine());

                    while (!reader.EndOfStream)
                    {
                        m_downloadFileList.Add(reader.ReadLine().Trim());
                    }

                    reader.Close();
                    updateListFile.Close();

            }
            catch
            {
                showLogSplash("서버의 버전 정보를 가져올 수 없습니다. K-TORSAFEN 새버전을 다운받아 설치하십시오.");

                if (updateListFile != null)
                    updateListFile.Close();
                if (reader != null)
                    reader.Close();
                return ProcessStatus._INFO_SERVER;
            }

            showLogSplash("서버로부터 버전 정보를 정상적으로 다운로드했습니다.");
            KWAH4_NEW_VERSION = newVersion.ToString();

            showLogSplash("서버 버전 정보: " + KWAH4_NEW_VERSION);
            
            
            try
            {
                curVersion = new Version(KWAH4_CUR_VERSION);
            }
            catch
            {
                showLogSplash("설치된 " + logoStr +" 의 버전 정보를 확인할 수 없습니다.");
                return ProcessStatus._ERROR;
            }

            showLogSplash("설치 파일 버전 정보: " + curVersion.ToString());

            if (newVersion.CompareTo(curVersion) > 0)
            {
                return ProcessStatus._GOTO_DOWNLOAD;
            }
            else
            {
                return ProcessStatus._GOTO_KWAH;
            }
        }
        #endregion
        #region file downloader

        /// <summary>
        /// A list with no file entries is reported as an error in update.txt. Declining the prompt
        /// launches the installed program without updating, and accepting switches to the download
        /// view and hands the work to a background thread.
        /// </summary>
        private void downloadFiles()
        {
            int updateLength = m_downloadFileList.Count;

            if (updateLength > 0)
            {
                showLogSplash("다운받을 파일 수:" + updateLength.ToString());
                
                DialogResult rst = MessageBox.Show("정확한 진단을 위하여 프로그램 업데이트가 필요합니다. 업데이트를 실행하겠습니까?", "확인", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (rst == DialogResult.Yes)
                {
                    displayFormAs(FormType._DOWNLOAD);
                    Thread.Sleep(100);

                    _downloadThread = new Thread(new ThreadStart(DownLoadAndCopyToProgramDirectories));
                    // Background, so the thread does not keep the process alive after
                    // Application.Exit.
                    _downloadThread.IsBackground = true;
                    _downloadThread.Start();
                }
                else
                {
                    enforceKWAH4Start();
                }
            }
            else
            {
                confirmKWAH4Start("update.txt 내용에 오류가 있음!!");
            }

        }

        /// <summary>
        /// Skips Abort when called on the download thread itself, which happens when
        /// enforceKWAH4Start runs at the end of a successful download.
        /// </summary>
        private void killDownloadThread()
        {
            if (_downloadThread != null)
            {
                if(_downloadThread.IsAlive && _downloadThread != Thread.CurrentThread)
                    _downloadThread.Abort();

                _downloadThread = null;

            }            
        }
        /// <summary>
        /// Runs on the background thread. Only the _SUCCESS branch copies files and launches
        /// without asking; every other outcome shows the stopped view and lets the user choose
        /// between launching and exiting.
        /// </summary>
        private void DownLoadAndCopyToProgramDirectories()
        {
            int updateLength = m_downloadFileList.Count;
            DownloadStaus dnRst = DownloadUpdateFile(updateLength);
            switch (dnRst)
            {
                case DownloadStaus._SUCCESS:
                    showLogSplash("다운로드 파일을 성공적으로 다운로드 받음");
                    processAfterDownload();

                    displayFormAs(FormType._COMPLETE);
                    enforceKWAH4Start();
                    break;
                case DownloadStaus._DIRECTORY_ERROR:
                    Change2StopMode();
                    confirmKWAH4Start("다운로드 디렉토리 생성이 불가능함.");
                    break;
                case DownloadStaus._FAIL:
                    Change2StopMode();
                    confirmKWAH4Start("다운로드 중 오류가 발생함.");
                    break;
                case DownloadStaus._STOPPED:
                    Change2StopMode();
                    confirmKWAH4Start("업데이트를 종료함.");
                    break;
                case DownloadStaus._TIMEOUT:
                    Change2StopMode();
                    confirmKWAH4Start("네트워크가 불안정하여 다운로드를 중지함");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Asks with a Yes/No box; Yes launches the installed program and No exits without
        /// launching. Both paths end the application.
        /// </summary>
        private void confirmKWAH4Start(string msg)
        {
            showLogSplash(msg);
            DialogResult rst = MessageBox.Show(msg + " PC에 설치된 " + logoStr + "을(를) 실행하시겠습니까?", "확인", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (rst == DialogResult.Yes)
                enforceKWAH4Start();
            else
            {
                enforceCloseAll();
            }
        }

        /// <summary>
        /// Closes the log with the hand-off line and releases the WebClient and the download
        /// thread. It then starts the executable from destDirectory, showing any launch exception
        /// in a message box, empties the temp folder and exits.
        /// </summary>
        private void enforceKWAH4Start()
        {
            string kwahExePath = Path.Combine(destDirectory, KWAH4_EXE);
            CloseLogFile(true);

            try
            {
                m_updateServerObject.Dispose();
            }
            catch { }

            killDownloadThread();

            try
            {
                Process.Start(kwahExePath);
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.ToString());
            }
            DeleteAllFiles(dnldDirectory);        // 사용후 tempdirectory 삭제
            Application.Exit();


        }

        /// <summary>
        /// Exit path without launching. Each cleanup step is wrapped separately so that a failure
        /// in one does not skip Application.Exit.
        /// </summary>
        private void enforceCloseAll()
        {

            CloseLogFile(false);

            try
            {
                m_updateServerObject.Dispose();
            }
            catch
            {
                m_updateServerObject = null;
            }


            try
            {
                killDownloadThread();
            }
            catch
            {
                _downloadThread = null;
            }

            try
            {
                DeleteAllFiles(dnldDirectory);        // 사용후 tempdirectory 삭제
            }
            catch { }
            Application.Exit();
        }

        /// <summary>
        /// Handles a new copy of the updater itself, delivered as _AutoUpdater.exe in
        /// destDirectory. If it is not newer than the running assembly it is deleted. If it is
        /// newer, the current AutoUpdater.exe is moved to AutoUpdater.old and the downloaded file
        /// takes its name.
        /// </summary>
        private void updateAutoUpdater()
        {
            Version curVersion = Assembly.GetEntryAssembly().GetName().Version;

            string aup_dnFilePath = Path.Combine(destDirectory, "_AutoUpdater.exe");
            string aup_filePath = Path.Combine(destDirectory, "AutoUpdater.exe");
            string aup_oldFilePath = Path.Combine(destDirectory, "AutoUpdater.old");

            showLogSplash("AutoUpdater 파일버전:" + curVersion);
            if (File.Exists(aup_filePath))
            {
                if (File.Exists(aup_dnFilePath))
                {
                    FileVersionInfo fi = FileVersionInfo.GetVersionInfo(aup_dnFilePath);
                    Version dnVersion = new Version(fi.FileVersion);
                    showLogSplash("다운받은 AutoUpdater 파일버전:" + dnVersion);
                    if (curVersion >= dnVersion)
                    {
                        try
                        {
                            if (File.Exists(aup_dnFilePath))
                            {
                                FileInfo tempF = new FileInfo(aup_dnFilePath);
                                tempF.IsReadOnly = false;
                                tempF.Delete();
                            }
                        }
                        catch { }
                    }
                    else if (curVersion < dnVersion)
                    {
                        try
                        {
                            if(File.Exists(aup_oldFilePath) && (File.GetAttributes(aup_oldFilePath) & FileAttributes.ReadOnly)== FileAttributes.ReadOnly)
                                File.SetAttributes(aup_oldFilePath, FileAttributes.Normal);
                            File.Delete(aup_oldFilePath);
                            Thread.Sleep(200);
                            // The current updater is moved aside first so that the downloaded file
                            // can take its name; any old backup is deleted beforehand so the move
                            // has a free target.
                            File.Move(aup_filePath, aup_oldFilePath);
                            Thread.Sleep(200);
                            if (File.Exists(aup_filePath) && (File.GetAttributes(aup_filePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                File.SetAttributes(aup_filePath, FileAttributes.Normal);
                            File.Move(aup_dnFilePath, aup_filePath);
                            showLogSplash("AutoUpdater 새버전 설치를 성공하였습니다.");
                        }
                        catch { 
                            showLogSplash("AutoUpdater 새버전을 설치하지 못했습니다.");
                        } 
                    }
                }
            }
        }

        #endregion
        #region eventHander
        #region button Click event
        /// <summary>
        /// In download mode it only requests cancellation. The polling loop in DownloadUpdateFile
        /// sees _STOP and ends the pass with _STOPPED. In any other mode except _COMPLETE the click
        /// does nothing.
        /// </summary>
        private void BtnOK_Click(object sender, System.EventArgs e)
        {
            if (_fmode == FormType._COMPLETE)
            {
                enforceKWAH4Start();
            }
            else
            {
                if (_fmode == FormType._DOWNLOAD)
                {
					downloadCompltedFlag = _downloadStatus._STOP;
                    m_updateServerObject.CancelAsync();
                }
            }
        }
        #endregion
        #region downlaod progress change and completed event
        /// <summary>
        /// Raised for the file currently downloading; the percentage drives the per-file bar, and
        /// dnFileName supplies the label text.
        /// </summary>
        private void m_updateServerObject_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            ProgressbarFileDownload(e.ProgressPercentage, dnFileName);
        }

        /// <summary>
        /// The only place that reports the end of a file download to the polling loop. Cancelled is
        /// checked before Error, so a cancel sets _STOP.
        /// </summary>
        private void m_updateServerObject_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
                downloadCompltedFlag = _downloadStatus._STOP;
            else if (e.Error != null)
                downloadCompltedFlag = _downloadStatus._ERROR;
            else
                downloadCompltedFlag = _downloadStatus._COMPLETED;
        }

        #endregion
        
        /// <summary>
        /// Per-file state polled by DownloadUpdateFile; unlike DownloadStaus it describes a single
        /// file, not the whole pass.
        /// </summary>
        enum _downloadStatus {_INIT=0, _DOWNLOADING, _COMPLETED, _STOP, _ERROR};

        #region progress bar
        /// <summary>
        /// Percent is integer division of files started so far. For example, file index 2 of 4
        /// gives 100*2/4 = 50. The bar value is capped at the maximum once the percent reaches 100.
        /// </summary>
        private void ProgressBarTotalDownload(int n, int max, string msg)
        {
            try
            {
                if (TotalDownloadProgressBar.InvokeRequired)
                {
                    _progressBarTotalDownloadDel xProgress = new _progressBarTotalDownloadDel(ProgressBarTotalDownload);
                    this.Invoke(xProgress, new object[] { n, max, msg });
                }
                else
                {
                    int process = 100 * n / max;
                    TotalDownloadProgressBar.Value = ((process < 100) ? process : TotalDownloadProgressBar.Maximum);
                    showMessageTotal(msg +" "+ process.ToString() + "%");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Values of 100 or more are clamped to the bar maximum. Names longer than 30 characters
        /// are cut to their first 30 plus "...", so a 40-character name shows 33 characters.
        /// </summary>
        public void ProgressbarFileDownload(int no, string fileName)
        {
            try
            {
                if (PartialDownloadProgressBar.InvokeRequired)
                {
                    _progressBarFileDownloadDel xProgress = new _progressBarFileDownloadDel(ProgressbarFileDownload);
                    this.Invoke(xProgress, new object[] { no, fileName });
                }
                else
                {
                    PartialDownloadProgressBar.Value = ((no < 100) ? no : PartialDownloadProgressBar.Maximum);
                }

                string fileN = fileName;
                if(fileName.Length>30)
                    fileN = fileName.Remove(30)+"...";
                
                showMessageFT(fileN);
            }
            catch
            {
            }
        }

        private void showMessageTotal(string str)
        {
            try
            {
                if (LbStatus.InvokeRequired)
                {
                    ShowMessageTotalCallback dl = new ShowMessageTotalCallback(showMessageTotal);
                    this.Invoke(dl, new object[] { str });
                }
                else
                {
                    LbStatus.Text = str;
                }
            }
            catch { }
        }

        private void showMessageFT(string str)
        {
            try
            {
                if (LbFileTransfer.InvokeRequired)
                {
                    ShowMessageFTCallback dl = new ShowMessageFTCallback(showMessageFT);
                    this.Invoke(dl, new object[] { str });
                }
                else
                {
                    LbFileTransfer.Text = "파일명: " + str;
                }
            }
            catch { }
        }
        #endregion progress bar

        /// <summary>
        /// Downloads the listed files one at a time into dnldDirectory, keeping their relative
        /// paths, and returns at the first file that fails, is cancelled or takes too long.
        /// Creating the help folder also creates dnldDirectory itself.
        /// </summary>
        private DownloadStaus DownloadUpdateFile(int updateLength)
        {
            
            // 최초 temporary directory 생성
            string hlpPath = Path.Combine(dnldDirectory, "help", "");

            try
            {
                if (!Directory.Exists(hlpPath))
                    Directory.CreateDirectory(hlpPath);
            }
            catch
            {
                return DownloadStaus._DIRECTORY_ERROR;
            }
                
            for (int j = 0; j < updateLength;j++ )
            {
                dnFileName = m_downloadFileList[j];
                showLogSplash("다운하는 파일: " + dnFileName);
                ProgressbarFileDownload(0, dnFileName);
                // The server address and the entry are joined by plain concatenation, so entries
                // are relative to SERVER_ADDRESS.
                Uri file = new Uri(SERVER_ADDRESS + dnFileName);
                string localFile = Path.Combine(dnldDirectory, dnFileName);
                ProgressBarTotalDownload(j, updateLength, "내려받기현황: ");

                // Set before starting the download so that the completion event, which may fire on
                // another thread, can overwrite it and end the wait.
                downloadCompltedFlag = _downloadStatus._DOWNLOADING;

 
                try{

                    m_updateServerObject.DownloadFileAsync(file, localFile);
                }
                catch
                {
                    if (downloadCompltedFlag != _downloadStatus._ERROR)
                        downloadCompltedFlag = _downloadStatus._ERROR;
                }

                // Each pass sleeps 500 ms and the check fails at the 22nd pass, so a file still
                // downloading after about 11 seconds ends the pass with _TIMEOUT. The limit covers
                // the whole file transfer, not only idle time.
                int waitTimeout = 0;
                while (downloadCompltedFlag == _downloadStatus._DOWNLOADING)
                {
                    Thread.Sleep(500);
                    if (waitTimeout++ > 20)
                        return DownloadStaus._TIMEOUT;
                }
                if (downloadCompltedFlag == _downloadStatus._ERROR)
                    return DownloadStaus._FAIL;

                else if (downloadCompltedFlag == _downloadStatus._STOP)
                    return DownloadStaus._STOPPED;

                else if (downloadCompltedFlag == _downloadStatus._COMPLETED)
                {
                    ProgressbarFileDownload(100, dnFileName);
                }
                
            }

            return DownloadStaus._SUCCESS;
        }


        /// <summary>
        /// A file of zero length anywhere in the list stops the copy entirely. In that case
        /// start.ini keeps the old version, so the next run compares against the old version and
        /// downloads again.
        /// </summary>
        private void processAfterDownload()
        {
            int updateLength = m_downloadFileList.Count;

            
            FileInfo[] fInfo= new FileInfo[updateLength+2];
            bool completeFlag = true;
            for (int i = 0; i < updateLength; i++)
            {
                string fname = Path.Combine(dnldDirectory, m_downloadFileList[i]);
                fInfo[i] = new FileInfo(fname);
                
                if (fInfo[i].Length == 0)
                {
                    completeFlag = false;
                    break;
                }
            }

            if (completeFlag)
            {
                                    
                showLogSplash("다운받은 파일을 복사합니다");
                // Copies the whole temp tree, including any folders already there, over
                // destDirectory; copyCompletedFlag reports whether every file copied.
                CopyFolders(dnldDirectory, destDirectory);
                if (copyCompletedFlag)
                {
                    showLogSplash("업데이트 파일을 복사 성공!!");
                    Thread.Sleep(200);

                    // Runs after the copy, so the _AutoUpdater.exe copied into destDirectory is
                    // the one compared with the running version.
                    updateAutoUpdater();

                    Thread.Sleep(200);
                    //타겟버전 작성
                    WriteConfigFile(KWAH4_NEW_VERSION);
                    
                }
                else
                {
                    showLogSplash("업데이트 파일을 복사 실패!!");
                }
            }
        }
       

        /// <summary>
        /// Recursive copy that clears read-only on existing targets, overwrites them and skips
        /// thumbs.db. A failed file clears copyCompletedFlag but the other files in the same folder
        /// are still tried. Later subfolders stop at the flag check on entry.
        /// </summary>
        private void CopyFolders(string sourceFolder, string destFolder)
        {
            if (!copyCompletedFlag)
                return;
            if (!Directory.Exists(sourceFolder))
            {
                copyCompletedFlag = false;
                return;
                
            }
            
            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                if (name.ToLower() != "thumbs.db")
                {
                    try
                    {
                        if (File.Exists(dest) && (File.GetAttributes(dest) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            File.SetAttributes(dest, FileAttributes.Normal);
                        File.Copy(file, dest, true);

                        showLogSplash(name + " 를 성공적으로 복사함");
                    }
                    catch (System.Exception)
                    {
                        copyCompletedFlag = false;
                        showLogSplash(name + " 의 복사중 오류 발생");
                    }
                }
            }
            
            Thread.Sleep(200);
            
            string[] folders = Directory.GetDirectories(sourceFolder);
            if (folders.Length > 0)
            {
                foreach (string folder in folders)
                {
                    string name = Path.GetFileNameWithoutExtension(folder);
                    string dest = Path.Combine(destFolder, name, "");
                    CopyFolders(folder, dest);
                }
            }
            
        }

        /// <summary>
        /// Deletes files recursively but leaves the folders themselves in place; any exception ends
        /// the pass silently, leaving the remaining files.
        /// </summary>
        private void DeleteAllFiles(string path)
        {
            try
            {
               
                DirectoryInfo dif = new DirectoryInfo(path);
                FileInfo[] fif = dif.GetFiles();
                foreach (FileInfo fi in fif)
                {
                    fi.IsReadOnly = false;        // error 발생할 수 있음
                    fi.Delete();
                }

                string[] folders = Directory.GetDirectories(path);
                if (folders.Length > 0)
                {
                    foreach (string folder in folders)
                    {
                        DeleteAllFiles(folder);
                    }
                }
            }
            catch { }
        }
        #endregion


    }
}
