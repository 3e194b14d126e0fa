using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using WELTETIX.BaseControls;
using WELTETIX.Translation;
using WELTETIX.Misc.IO;

namespace WebUpdater
{
    /// <summary>
    /// Wizard page that downloads and installs the selected updates.
    /// </summary>
    public class DownloadInstall : System.Windows.Forms.Form 
    {
        /// <summary>
        /// Created on the first HTTP download with a 32768-byte buffer, then reused for every later
        /// file.
        /// </summary>
        private HttpDownload m_HttpDownLoad;
        /// <summary>
        /// Non-null only while an HTTP transfer is running. The button handler and OnPageCancel
        /// read it to choose between cancelling and starting. OnDownloadDone clears it.
        /// </summary>
        private IAsyncDownloadResult m_AsyncDownloadResult;
        private WebUpdaterWizardPage page;

        private Label ExplainText;
        private PictureBox pictureBox1;
        private GalrozaGroupBox m_GroupBox2;
        private Label galrozaTextControlScanInfo;
        private GalrozaButton buttonStop;
        private ProgressBar progressBar;
        private Label labelDownLoadAction;
        private Label labelDownLoadProgress;

        private string m_Url = string.Empty;
        /// <summary>
        /// Free space in whole megabytes on the destination drive. SetupDestinationFile refreshes
        /// it when combine is true, and OnProgressChanged compares it with the download size.
        /// </summary>
        private int    _freeSpace;
        private Timer _waitTimer;
        /// <summary>
        /// File name without folders of the installer last launched; used in the wait and
        /// completion messages.
        /// </summary>
        private string _patchInstallName = string.Empty;
        /// <summary>
        /// Set by the progress check and by the exception mapping in OnDownloadDone. A message is
        /// shown only when its numeric value is above zero.
        /// </summary>
        private ErrorCodes _lastError;
        /// <summary>
        /// OnActivated reads this to pick the completed view. The code here only ever assigns
        /// false.
        /// </summary>
        private bool bPatchComplete = false;
        /// <summary>
        /// Snapshot of the tasks that were enabled at construction; later changes to the
        /// controller's list are not seen.
        /// </summary>
        private List<UpdateTask> m_UpdateList;
        /// <summary>
        /// Process returned by the last successful Process.Start; the timer polls it.
        /// </summary>
        private System.Diagnostics.Process _proc = null;
        /// <summary>
        /// Position in m_UpdateList, shared by the download chain and then by the install chain. It
        /// is reset to 0 between them.
        /// </summary>
        private int _listIndex = 0;
        /// <summary>
        /// Cleared when any download is attempted, set again only when the last install finishes.
        /// </summary>
        public bool bComplete = true;
        private WELTETIX.BaseControls.GalrozaButton btnDownLoad;
        private Label label3;
        private Label label1;
        private WebUpdaterController m_Controller;
        /// <summary>
        /// Task name and file name joined with no separator; this is the key passed to
        /// SetFeatureUpdateState.
        /// </summary>
        private string key = string.Empty;

        /// <summary>
        /// These write-only properties forward to the wizard page. They work only after
        /// InitializeComponent has created page.
        /// </summary>
        public string HeaderTextForPage 
        {
            set{ page.SetHeaderText(value); }
        }
    
        public string HeaderTitleForPage
        {
            set{ page.SetHeaderTitle(value); }
        }
    
        public bool BackButtonEnabled
        {
            set{page.EnableBackButton(value);}
        }
    
        public bool NextButtonEnabled
        {
            set{page.EnableNextButton(value);}
        }
    
        public bool NextButtonVisible
        {
            set{page.ShowNextButton(value);}
        }
    
        public bool CancelButtonEnabled
        {
            set{page.EnableCancelButton(value);}
        }

        /// <summary>
        /// Filters the tasks first, then builds the controls. The navigation setters and event
        /// hooks below need page, so they must follow InitializeComponent.
        /// </summary>
        public DownloadInstall(WebUpdaterController controller, string url)
        {
            m_Url = url;
            m_Controller = controller;
            m_UpdateList = new List<UpdateTask>();
            foreach (UpdateTask task in controller.UpdateList)
            {
                // filter tse entries we are selecting from 
                if (task.Enabled)
                    m_UpdateList.Add(task);
            }
            
            InitializeComponent();

            Text = Translator.Global.Localize("WIZARD_TITLE");
            WebUpdaterMain.LocalizeControl(this, true);
            BackButtonEnabled = true;
            NextButtonEnabled = true;
            // The page raises these delegates for its Next and Cancel buttons, and their return
            // value decides whether it proceeds.
            page.Next  += new CanProceedHandler(this.OnNext);    
            page.Cancel += new CanProceedHandler(this.OnPageCancel);
            ExplainText.Text = Translator.Global.Localize("DOWNLOAD");
            m_GroupBox2.Text = Translator.Global.Localize("DOWNLOAD_PROGRESS");
            btnDownLoad.Text = Translator.Global.Localize("btnDownload.Text");
            page.FooterTextForPage(string.Empty);
        }
        /// <summary>
        /// Converts bytes to kilobytes and divides by kBits/8, the rate in kilobytes per second,
        /// using integer division. For example, 7340032 bytes at 56 gives 7168 / 7 = 1024 seconds,
        /// shown as "00:17:04". A zero length or zero rate yields an empty string.
        /// </summary>
        string GetDownloadTime(long length, int kBits) 
        {
            if (length == 0 || kBits == 0)
                return "";
            
            long remains = (length / 1024 / (kBits/8));

            DateTime dt = new DateTime( TimeSpan.FromSeconds(remains).Ticks );
            string estTime = dt.ToString("HH:mm:ss");
            return estTime;
        }
        /// <summary>
        /// Sets the wait cursor and turns the button into Cancel before the bounds check. It
        /// returns false only when index is past the end, which the caller treats as "all downloads
        /// done".
        /// </summary>
        bool StartDownloadFromList(int index)
        {
            Cursor.Current  = Cursors.WaitCursor;
            btnDownLoad.Text = Translator.Global.Localize("btnCancel.Text");
            int nCount = m_UpdateList.Count;
            if (index >= nCount)
            {
                return false;
            }

            progressBar.Visible = true;

            // get task from list 
            UpdateTask task = m_UpdateList[index];
            // The label shows the file name with its leading folders stripped and no download
            // folder added.
            labelDownLoadAction.Text = string.Format(Translator.Global.Localize("DOWNLOADING_FILE"), SetupDestinationFile(task.TaskFile, false ) );

            // A task URL is only opened in the browser. The chain continues through
            // OnDownloadDone, which only Download leads to.
            if (task.TaskUrl != null)
            {
                OpenInBrowser(task.TaskUrl);
            }
                
            if (task.TaskFile != null)
            {
                Download(task.TaskFile);
            }
            return true;
        }

        /// <summary>
        /// On platforms whose separator is '/', DriveInfo gives the value. Otherwise free clusters
        /// × bytes per sector × sectors per cluster is used, with each factor cast to ulong first.
        /// For example, 1000000 × 512 × 8 = 4096000000, which would not fit in an int. The result
        /// is 0 when the helper reports failure.
        /// </summary>
        public static ulong GetDiskFreeSpace(string path)
        {
            if (System.IO.Path.DirectorySeparatorChar == '/') return (ulong)new System.IO.DriveInfo(path).AvailableFreeSpace;
            int SectorsPerCluster, BytesPerSector, NumberOfFreeClusters, TotalNumberOfClusters;
            if (WELTETIX.Misc.IO.FileSystemHelper.GetDiskFreeSpace(path, out SectorsPerCluster, out BytesPerSector, out NumberOfFreeClusters, out TotalNumberOfClusters))
                return (ulong)NumberOfFreeClusters * (ulong)BytesPerSector * (ulong)SectorsPerCluster;
            return 0;
        }

        /// <summary>
        /// Drops at most two leading segments ending in '/'. For example, "/patches/fix.exe"
        /// becomes "patches/fix.exe" and then "fix.exe", while "a/b/c/d.exe" stops at "c/d.exe".
        /// </summary>
        private string SetupDestinationFile(string filename, bool combine)
        {
            string safeFilename = filename;
            int end = filename.IndexOf("/");
            if (end != -1)
            {
                safeFilename = filename.Substring(end+1, filename.Length - (end+1));
                end = safeFilename.IndexOf("/");
                if (end != -1)
                    safeFilename = safeFilename.Substring(end+1, safeFilename.Length - (end+1));
            }
            // Joins the name with the controller's download folder, or the temp folder when there
            // is no controller. As a side effect it refreshes _freeSpace for that drive:
            // 4096000000 bytes becomes 3906.25 MB, truncated to 3906.
            if (combine)
            {
                if (m_Controller != null)
                    safeFilename = System.IO.Path.Combine(m_Controller.DownloadFolder, safeFilename);
                else
                    safeFilename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), safeFilename);

                _freeSpace = (int)((decimal)GetDiskFreeSpace(System.IO.Path.GetPathRoot(safeFilename))/(decimal)1024/(decimal)1024);
            }
            return safeFilename;
        }
        /// <summary>
        /// Acts only on absolute http or https URIs and silently ignores everything else. The
        /// normalised AbsoluteUri is handed to the shell URL handler, which opens it in the default
        /// browser.
        /// </summary>
        private void OpenInBrowser(string url)
        {
            Uri target;
            if (!Uri.TryCreate(url, UriKind.Absolute, out target) || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps))
                return;
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("rundll32.exe");
            psi.Arguments = "url.dll,FileProtocolHandler " + target.AbsoluteUri;
            psi.UseShellExecute = true;
            System.Diagnostics.Process.Start(psi);
        }
        /// <summary>
        /// Clears the bar and locks Back and Next while the file is fetched; the done or error path
        /// unlocks them.
        /// </summary>
        private void Download(string filename)
        {
            progressBar.Minimum = 0;
            progressBar.Maximum = 0;
            progressBar.Value   = 0;
            NextButtonEnabled   = false; 
            BackButtonEnabled   = false;  

            string safeFilename = SetupDestinationFile(filename, true);
                
            string uri = m_Url;

            int start = filename.IndexOf("/");
            if (start == 0)//starts with a /
            {
                uri += filename;
            }
            else
            {
                uri = uri + "/" + filename;
            }

            try
            {
                if (m_Url.ToLower().StartsWith("file://"))
                {
                    // File.Copy without overwrite throws when the target exists, so any earlier
                    // copy is deleted first.
                    if (System.IO.File.Exists(safeFilename))
                        System.IO.File.Delete(safeFilename);
                    System.IO.File.Copy(uri.Substring(7), safeFilename);
                    // Called synchronously with null, which OnDownloadDone treats as a success
                    // with no result to end.
                    OnDownloadDone(null);
                }
                else
                {
                    if (m_HttpDownLoad == null)
                    {
                        m_HttpDownLoad = new HttpDownload();
                        m_HttpDownLoad.BufferSize = 32768;
                    }

                    // Progress and completion arrive on the callbacks below, possibly from another
                    // thread.
                    m_AsyncDownloadResult = m_HttpDownLoad.BeginDownload(new Uri(uri), safeFilename, new HttpDownloadProgressCallback(OnProgressChanged), new HttpDownloadDoneCallback(OnDownloadDone));
                }
            }
            catch
            {
                // Any exception here, including a failed local copy, is reported as not connected,
                // and navigation is unlocked again.
                string str1 = Translator.Global.Localize("ERR_NOT_CONNECTED");
                string str2 = Translator.Global.Localize("WIZARD_TITLE") + " " + Translator.Global.Localize("ERROR");
                MessageBox.Show(str1, str2);
                btnDownLoad.Text = Translator.Global.Localize("btnDownload.Text");
                NextButtonEnabled = BackButtonEnabled = true;
            }
            // Runs after the catch too, so even a failed attempt clears bComplete.
            bComplete = false;
        }
        private void CancelDownload()
        {
            if(m_AsyncDownloadResult != null)
                m_AsyncDownloadResult.Cancel();
        }
        /// <summary>
        /// Re-posts itself through BeginInvoke when called off the UI thread, so every control
        /// update happens on the UI thread.
        /// </summary>
        private void OnProgressChanged(IAsyncDownloadResult downloadResult, long totalBytes, long bytesSoFar, DateTime startTime)
        {
            if (InvokeRequired)
            {
                HttpDownloadProgressCallback callback = new HttpDownloadProgressCallback(this.OnProgressChanged);
                BeginInvoke(callback, new object[]{downloadResult, totalBytes, bytesSoFar, startTime});
                return;
            }
            // Reset on each callback so only the latest space check counts. When the size in MB
            // exceeds _freeSpace, the transfer is cancelled and the done handler later reports
            // ERR_DISC_FULL.
            _lastError = ErrorCodes.ERR_NOERROR;
            if((_freeSpace) < ((totalBytes/1024/1024)))
            {
                _lastError = ErrorCodes.ERR_DISC_FULL;
                CancelDownload();
            }

            // A total of -1 marks an unknown length, so the bar is hidden and no estimate is
            // shown.
            if (totalBytes == -1)
            {
                progressBar.Visible = false;
            }
            else
            {
                // Despite its name, this value holds the average rate in bytes per second. It is
                // zero until data arrives, and the early return avoids dividing by it.
                double elapsedSeconds = ((double)bytesSoFar / DateTime.Now.Subtract(startTime).TotalSeconds);
                if (elapsedSeconds == 0.0)
                    return;
                       
                // Remaining bytes divided by the rate gives the remaining time. For example,
                // 262144 of 1048576 bytes after 2 s is 131072 B/s, so 786432 / 131072 = 6 s, shown
                // with "256" KB received and "128" KB/s.
                TimeSpan ts = TimeSpan.FromSeconds((totalBytes - bytesSoFar)/elapsedSeconds);
                DateTime dt = new DateTime( ts.Ticks );
                string msgFirst = Translator.Global.Localize("RECEIVED_SOFAR");
                labelDownLoadProgress.Text = string.Format(msgFirst, (bytesSoFar / 1024).ToString("#,#0"), (elapsedSeconds / 1024.0).ToString("#,#0"), dt.ToString("HH:mm:ss"));
                string msgSecond = Translator.Global.Localize("ESTIMATED_TIME");
                // The three estimates assume fixed line speeds of 56, 64 and 1000 kbit/s, computed
                // from the full file size.
                label3.Text = string.Format(msgSecond, GetDownloadTime(totalBytes, 56), GetDownloadTime(totalBytes, 64), GetDownloadTime(totalBytes, 1000) );
                // Integer percentage: 262144 × 100 / 1048576 = 25.
                label1.Text = string.Format("{0}%", bytesSoFar * 100 / totalBytes);
                progressBar.Visible = true;
                progressBar.Minimum = 0;
                progressBar.Maximum = (int)totalBytes;
                progressBar.Value = (int)bytesSoFar;
            }
        }

        /// <summary>
        /// Clears the in-flight handle before marshalling, so a button click from here on starts a
        /// new download instead of cancelling.
        /// </summary>
        private void OnDownloadDone(IAsyncDownloadResult downloadResult)
        {
            m_AsyncDownloadResult = null;
            if (InvokeRequired)
            {
                HttpDownloadDoneCallback callback = new HttpDownloadDoneCallback(this.OnDownloadDone);
                BeginInvoke(callback, new object[]{downloadResult});
                return;
            }
            // EndDownload runs on the UI thread and returns the transfer's exception, if any. A
            // null result from the file copy skips it.
            Exception ex = downloadResult != null ? m_HttpDownLoad.EndDownload(downloadResult) : null;
            // A success moves to the next task. When StartDownloadFromList reports the end of the
            // list, the UI is reset, the index returns to 0 and installing begins with the first
            // task.
            if (downloadResult == null || (!downloadResult.WasCanceled && !downloadResult.Failed))
            {
                _listIndex ++;
                if (StartDownloadFromList(_listIndex))
                {
                    return;
                }
                labelDownLoadAction.Text = "Download is completed.";
                labelDownLoadProgress.Text = string.Empty;
                label3.Text = string.Empty;
                label1.Text = string.Empty;
                progressBar.Visible = false;
                progressBar.Minimum = 0;
                progressBar.Maximum = 1;
                progressBar.Value   = 1;
                NextButtonEnabled   = true;
                BackButtonEnabled   = true;
                bPatchComplete = false;
                _listIndex = 0;
                StartPatchInstall(_listIndex);
            }
            else
            {
                // Maps the exception text to an error code, and any unmatched message counts as
                // not connected. A plain cancel with no exception keeps whatever the progress
                // check last set.
                if(ex != null)
                {
                    if(ex.Message.IndexOf("underlying connection was closed: The remote name could not be resolved") >= 0)
                    {
                        _lastError = ErrorCodes.ERR_NOT_CONNECTED;
                    }
                    else if(ex.Message.IndexOf("The underlying connection was closed: The remote name could not be resolved.") >= 0)
                    {
                        _lastError = ErrorCodes.ERR_NOT_CONNECTED;
                    }
                    else if(ex.Message.IndexOf("(404) Not Found.") >= 0)
                    {
                        _lastError = ErrorCodes.ERR_FILE_NOT_FOUND;
                    }
                    else
                    {
                        _lastError = ErrorCodes.ERR_NOT_CONNECTED;
                    }
                }
                labelDownLoadAction.Text = Translator.Global.Localize("DOWNLOAD_ABORTED");
                labelDownLoadProgress.Text = label3.Text = label1.Text = string.Empty;
                btnDownLoad.Text = Translator.Global.Localize("btnDownload.Text");
                progressBar.Visible = false;
                progressBar.Minimum = 0;
                progressBar.Maximum = 0;
                progressBar.Value   = 0;
                NextButtonEnabled   = true;
                BackButtonEnabled   = true;
                if((int)_lastError > 0)
                {
                    string msg   = Translator.Global.Localize(_lastError.ToString() );
                    string title = Translator.Global.Localize("WIZARD_TITLE") + " " + Translator.Global.Localize("ERROR");
                    System.Windows.Forms.MessageBox.Show(msg, title);
                }
                // The task at the current index is marked as having an unknown state after the
                // failure or cancel.
                UpdateTask task = m_UpdateList[_listIndex];
                key = task.TaskName + task.TaskFile;
                WebUpdaterController.SetFeatureUpdateState(key, UpdateStates.STATUS_UNKNOWN);
            }
        }

        /// <summary>
        /// Creates a single one-second timer on first use; later calls only restart it.
        /// </summary>
        private void SetupWaitTimer()
        {   
            if(_waitTimer != null)
            {
                _waitTimer.Start();
                return;
            }

            _waitTimer          = new Timer();
            _waitTimer.Interval = 1000;
            _waitTimer.Tick    += new EventHandler(_waitTimer_Tick);
            _waitTimer.Start();
        }

        /// <summary>
        /// Returns false only when index is past the end. Otherwise it returns true, even if
        /// launching failed, so the timer chain keeps moving.
        /// </summary>
        private bool StartPatchInstall(int index)
        {
            string sFilename = string.Empty;
            try
            {
                int nCount = m_UpdateList.Count;
                if (index >= nCount)
                {
                    return false;
                }

                // get task from list 
                UpdateTask task = m_UpdateList[index];
                sFilename = task.TaskFile;

                // The full downloaded path is what gets executed; the stripped name is kept only
                // for display.
                string sfile = SetupDestinationFile(sFilename, true);
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(sfile);
                psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;

                _patchInstallName            = SetupDestinationFile(sFilename, false);
                labelDownLoadAction.Text     = string.Format(Translator.Global.Localize("INSTALL_UPDATE"), _patchInstallName);
                labelDownLoadProgress.Text   = label3.Text = label1.Text = "";
                progressBar.Visible    = false;        
                // Forces a repaint because the following steps run on the UI thread without
                // returning to the message loop.
                Refresh();
                key = task.TaskName + task.TaskFile;
                // Marked downloaded before launch and upgraded to installed only if Process.Start
                // did not throw.
                WebUpdaterController.SetFeatureUpdateState(key, UpdateStates.STATUS_DOWNLOADED);
                bool bSuccess = false;
                try{
                    _proc = System.Diagnostics.Process.Start(psi);
                    bSuccess = true;
                }
                catch
                {
                }
                if(bSuccess)
                { 
                    WebUpdaterController.SetFeatureUpdateState(key, UpdateStates.STATUS_INSTALLED);
                }

                labelDownLoadAction.Text = string.Format(Translator.Global.Localize("WAIT_UPDATE"), _patchInstallName);
                Refresh();
                // The timer is started whether or not the launch worked. Cancel, Next and Back
                // stay locked until the timer sees the last install end.
                SetupWaitTimer();
                CancelButtonEnabled = NextButtonEnabled = BackButtonEnabled = false;
            }
            catch
            {
                Console.WriteLine("failed to start: " + sFilename);
            }
            return true;
        }
        /// <summary>
        /// Reports not running when the process has exited or no process with its name is found. If
        /// the process cannot be inspected, the catch treats it as still running.
        /// </summary>
        private bool CheckRunningInstall(System.Diagnostics.Process  proc)
        {
            try
            {
                if (proc.HasExited) return false;
                System.Diagnostics.Process[] pa = System.Diagnostics.Process.GetProcessesByName(proc.ProcessName);
                if (pa.Length == 0)
                {
                    return false;
                }
            }
            catch
            {
                //Don't add because we running inside another process and viewing other process isn't allowed.
            }
            return true;
        }

        /// <summary>
        /// Unless bPatchComplete is set, shows the ready-to-install text and clears the progress
        /// labels and footer.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated (e);
            if(bPatchComplete)
            {
                labelDownLoadAction.Text   = Translator.Global.Localize("INSTALL_COMPLETE");
                page.FooterTextForPage(Translator.Global.Localize("INSTALL_COMPLETE_NEXT"));
            }
            else
            {
                progressBar.Visible  = false;
                labelDownLoadProgress.Text = label3.Text = label1.Text = "";
                labelDownLoadAction.Text = Translator.Global.Localize("INSTALL_TOSTART");
                page.FooterTextForPage("");
            }
        }

        /// <summary>
        /// return false to disable progress
        /// </summary>
        /// <returns></returns>
        private bool OnNext()
        {

            // Always lets the wizard move on.
            return true;
        }
        /// <summary>
        /// return false to disable cancel
        /// </summary>
        /// <returns></returns>
        private bool OnPageCancel()
        {
            // Requests cancellation and lets the page close only if the transfer already counts as
            // completed. With no transfer running, cancel is always allowed.
            if (m_AsyncDownloadResult != null)
            {
                m_AsyncDownloadResult.Cancel();
                return m_AsyncDownloadResult.IsCompleted;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Builds and positions the controls and wires the button click and page load handlers.
        /// page is created here, which the forwarding properties depend on.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadInstall));
            this.ExplainText = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.m_GroupBox2 = new WELTETIX.BaseControls.GalrozaGroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelDownLoadProgress = new System.Windows.Forms.Label();
            this.btnDownLoad = new WELTETIX.BaseControls.GalrozaButton();
            this.labelDownLoadAction = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();

            this.galrozaTextControlScanInfo = new System.Windows.Forms.Label();
            this.buttonStop = new WELTETIX.BaseControls.GalrozaButton();
            this.page = new WebUpdaterWizardPage();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.m_GroupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // ExplainText
            // 
            this.ExplainText.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(202)), ((System.Byte)(202)), ((System.Byte)(204)));
            this.ExplainText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.ExplainText.Location = new System.Drawing.Point(152, 24);
            this.ExplainText.Name = "ExplainText";
            this.ExplainText.Size = new System.Drawing.Size(376, 40);
            this.ExplainText.TabIndex = 1;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.Location = new System.Drawing.Point(8, 80);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(160, 160);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // m_GroupBox2
            // 
            this.m_GroupBox2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(202)), ((System.Byte)(202)), ((System.Byte)(204)));
            this.m_GroupBox2.Controls.Add(this.label1);
            this.m_GroupBox2.Controls.Add(this.label3);
            this.m_GroupBox2.Controls.Add(this.labelDownLoadProgress);
            this.m_GroupBox2.Controls.Add(this.btnDownLoad);
            this.m_GroupBox2.Controls.Add(this.labelDownLoadAction);
            this.m_GroupBox2.Controls.Add(this.progressBar);
            this.m_GroupBox2.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.m_GroupBox2.Location = new System.Drawing.Point(152, 96);
            this.m_GroupBox2.Name = "m_GroupBox2";
            this.m_GroupBox2.Selectable = false;
            this.m_GroupBox2.Size = new System.Drawing.Size(448, 176);
            this.m_GroupBox2.TabIndex = 3;
            this.m_GroupBox2.Text = "Download progress";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.Location = new System.Drawing.Point(402, 68);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(30, 16);
            this.label1.TabIndex = 8;
            this.label1.Text = "%";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label3.Location = new System.Drawing.Point(224, 95);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(210,72);
            this.label3.TabIndex = 7;
            this.label3.Text = "label3";
            // 
            // labelDownLoadProgress
            // 
            this.labelDownLoadProgress.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelDownLoadProgress.Location = new System.Drawing.Point(16, 95);
            this.labelDownLoadProgress.Name = "labelDownLoadProgress";
            this.labelDownLoadProgress.Size = new System.Drawing.Size(210,72);
            this.labelDownLoadProgress.TabIndex = 6;
            this.labelDownLoadProgress.Text = "label2";
            // 
            // btnDownLoad
            // 
			this.btnDownLoad.BackColor = System.Drawing.Color.Transparent;
            this.btnDownLoad.ControlID = null;
            this.btnDownLoad.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnDownLoad.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDownLoad.Font = new System.Drawing.Font("Tahoma", 8.75F, System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnDownLoad.Location = new System.Drawing.Point(314, 16);
            this.btnDownLoad.Name = "btnDownLoad";
            this.btnDownLoad.Size = new System.Drawing.Size(126, 29);
            this.btnDownLoad.TabIndex = 15;
            this.btnDownLoad.Text = "Download";
            this.btnDownLoad.UseVisualStyleBackColor = false;
            this.btnDownLoad.Click += new System.EventHandler(this.btnDownLoad_Click);
            // 
            // labelDownLoadAction
            // 
            this.labelDownLoadAction.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelDownLoadAction.Location = new System.Drawing.Point(16, 22);
            this.labelDownLoadAction.Name = "labelDownLoadAction";
            this.labelDownLoadAction.Size = new System.Drawing.Size(224, 40);
            this.labelDownLoadAction.TabIndex = 5;
            this.labelDownLoadAction.Text = "label1";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(16, 64);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(368, 19);
            this.progressBar.TabIndex = 4;
            // 
            // galrozaTextControlScanInfo
            // 
            this.galrozaTextControlScanInfo.BackColor = System.Drawing.Color.Transparent;
            this.galrozaTextControlScanInfo.Location = new System.Drawing.Point(96, 24);
            this.galrozaTextControlScanInfo.Name = "galrozaTextControlScanInfo";
            this.galrozaTextControlScanInfo.Size = new System.Drawing.Size(152, 23);
            this.galrozaTextControlScanInfo.TabIndex = 3;
            this.galrozaTextControlScanInfo.Text = "galrozaTextControl1";
            // 
            // buttonStop
            // 
            this.buttonStop.BackColor = System.Drawing.Color.Transparent;
            this.buttonStop.DialogResult = System.Windows.Forms.DialogResult.None;
            this.buttonStop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonStop.Location = new System.Drawing.Point(232, 128);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Size = new System.Drawing.Size(104, 32);
            this.buttonStop.TabIndex = 4;
            this.buttonStop.Text = "Stop";
            this.buttonStop.UseVisualStyleBackColor = false;
            // 
            // page
            // 
            this.page.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(202)), ((System.Byte)(202)), ((System.Byte)(204)));
            this.page.Font = new System.Drawing.Font("Tahoma",9F,System.Drawing.FontStyle.Regular,System.Drawing.GraphicsUnit.Point,((System.Byte)(0)));
            this.page.Location = new System.Drawing.Point(0, 0);
            this.page.Name = "page";
            this.page.Size = new System.Drawing.Size(608, 376);
            this.page.TabIndex = 0;
            this.page.Load += new System.EventHandler(this.WebUpdateWizardPage_Load); 
            // 
            // DownloadInstall
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(608, 371);
            this.Controls.Add(this.m_GroupBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.page);
            this.Controls.Add(this.ExplainText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "DownloadInstall";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DownloadInstall";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.m_GroupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        private void WebUpdateWizardPage_Load(object sender, System.EventArgs e)
        {
            Cursor.Current = Cursors.Default;
            OnActivated(e); // without a window manager (Xvfb) the form is never activated
        }

        /// <summary>
        /// The same button toggles: it cancels a running transfer, or else restarts the whole
        /// download list from the first task.
        /// </summary>
        private void btnDownLoad_Click(object sender, System.EventArgs e)
        {
            if(m_AsyncDownloadResult != null)
            {
                CancelDownload();
            }
            else
            {
                _listIndex = 0;
                StartDownloadFromList(_listIndex);
            }
        }

        /// <summary>
        /// Does nothing until a process has been started. While the process runs, it refreshes the
        /// wait text.
        /// </summary>
        private void _waitTimer_Tick(object sender, EventArgs e)
        {
            if(_proc != null)
            {
                bool bRun = CheckRunningInstall(_proc);
                if(bRun)
                {
                    labelDownLoadAction.Text = string.Format(Translator.Global.Localize("WAIT_UPDATE"), _patchInstallName);
                }
                else
                {
                    // Tries the next task. On true, the index advances and the timer keeps polling
                    // the new process. On false, all installs are done, so navigation is unlocked
                    // and the timer stops.
                    if (StartPatchInstall(_listIndex + 1))
                    {
                        _listIndex++;
                        return;
                    }
                    labelDownLoadAction.Text = string.Format(Translator.Global.Localize("WAIT_UPDATE_COMPLETE"), _patchInstallName);
                    CancelButtonEnabled = NextButtonEnabled = BackButtonEnabled = true;
                    page.FooterTextForPage(Translator.Global.Localize("INSTALL_COMPLETE_NEXT"));
                    bPatchComplete = false;
                    bComplete = true;
                    btnDownLoad.Text = Translator.Global.Localize("btnDownload.Text");
                    _waitTimer.Stop();
                }
                Refresh();
            }
        }
        delegate void UpdateUIMethod();
    }
    /// <summary>
    /// Data for one update. Only Enabled can change after construction, and the download page keeps
    /// only tasks where it is true.
    /// </summary>
    public class UpdateTask
    {
        private string _TaskName;
        private string _TaskFile;
        private string _TaskUrl;
        private string _UpdateVersion;
        private bool _bEnabled;
        private string m_Severity;
        public UpdateTask(string taskName, string taskFile, string TaskUrl, bool bEnabled, string updateVersion, string severity)
        {
            _TaskName   = taskName;
            _TaskFile   = taskFile;
            _TaskUrl    = TaskUrl;
            _bEnabled   = bEnabled;
            _UpdateVersion = updateVersion;
            m_Severity = severity;
        }
        public string TaskName
        {
            get {return _TaskName;}
        }
        public string TaskFile
        {
            get {return _TaskFile;}
        }
        public string TaskUrl
        {
            get {return _TaskUrl;}
        }

        public string UpdateVersion
        {
            get { return _UpdateVersion; }
        }

        public string Severity
        {
            get { return m_Severity; }
        }

        public bool Enabled
        {
            get {return _bEnabled;}
            set {_bEnabled = value;}
        }
    }
    /// <summary>
    /// Holds a task list and a string-to-string translation table, both created empty, never null,
    /// and filled through the returned references.
    /// </summary>
    public class UpdateData
    {
        public List<UpdateTask> UpdateList
        {
            get
            {
                return m_UpdateList;
            }
        }
        public Dictionary<string, string> Translations
        {
            get
            {
                return m_Translations;
            }
        }
        private List<UpdateTask> m_UpdateList = new List<UpdateTask>();
        private Dictionary<string, string> m_Translations = new Dictionary<string, string>();
    }


}
