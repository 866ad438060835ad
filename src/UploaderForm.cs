/*
 * Runs the uploader's main window. Files and folders dropped on the panel or picked in the file
 * dialog are prepared, zipped into the temp folder when needed, then sent one by one over a single
 * FTP connection that is closed at the end of each batch. All work runs on the UI thread; the long
 * loops call Application.DoEvents so the status bar, progress bar, timer and abort icon keep
 * responding, and the uploading flag turns away a drop that arrives meanwhile. The abort icon sets
 * an AutoResetEvent that the upload loops poll without waiting. ConfigValues, read in the
 * constructor, decides the zip mode, zip prefix, passive mode, target directory and the size limit
 * for unregistered copies.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using FtpLib;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;
using System.Security.Principal;
using FTPMakerClient.Properties;
using System.Text;
using System.Diagnostics;

namespace FTPMakerClient
{
    /// <summary>
    /// FTP Uploader Form.
    /// </summary>
    public class UploaderForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Placeholders that BuildCustomPrefixString replaces in the configured zip prefix.
        /// </summary>
        const string WINUSER_TAG = "%%WIN_USER%%";
        const string FTPUSER_TAG = "%%FTP_USER%%";
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel statusBar;
        private System.Windows.Forms.PictureBox pictLogo;
        private System.Windows.Forms.Panel pnlDrag;
        private System.Windows.Forms.PictureBox pictUpDisabled;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.PictureBox pictUpEnabled;
        private System.Windows.Forms.PictureBox pictAbout;
        private System.Windows.Forms.Label lblFtp;
        private System.Windows.Forms.PictureBox pictAbort;
        private System.Windows.Forms.Label lblDrag;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.ToolStripStatusLabel toolStripTimeLeft;
        private PictureBox pictLogger;
        private ToolTip toolTip;
        private LinkLabel linkSelect;
        private OpenFileDialog openFileDialog;
        private Label lblDrag2;
        private ConfigValues configVal;
        /// <summary>
        /// One FTP session shared by every file of a batch. The first UploadFile of a batch
        /// connects it and DoUploading closes it when the batch ends.
        /// </summary>
        private FTP ftplib;
        /// <summary>
        /// Set by the abort icon and polled with WaitOne(0) in both upload loops. Because it resets
        /// itself automatically, whichever poll sees the signal first also clears it.
        /// </summary>
        private AutoResetEvent reset;
        /// <summary>
        /// Paths of the zips written to the temp folder, deleted by CleanZipFiles after each batch.
        /// The list is never cleared, so later batches check earlier paths again; File.Exists skips
        /// those already deleted.
        /// </summary>
        private List<string> temporaryZipFiles;
        /// <summary>
        /// Recreated for each file; timer_Tick reads it for the remaining-time label, and it stays
        /// set after uploads end.
        /// </summary>
        private UploadTimeLeft utl;
        /// <summary>
        /// True from the start of a drop or pick until its uploads end. The DoEvents calls made
        /// while zipping and uploading can deliver another drop, which is then ignored.
        /// </summary>
        private bool uploading;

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

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UploaderForm));
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusBar = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripTimeLeft = new System.Windows.Forms.ToolStripStatusLabel();
            this.pictLogo = new System.Windows.Forms.PictureBox();
            this.pnlDrag = new System.Windows.Forms.Panel();
            this.lblDrag2 = new System.Windows.Forms.Label();
            this.linkSelect = new System.Windows.Forms.LinkLabel();
            this.pictLogger = new System.Windows.Forms.PictureBox();
            this.lblDrag = new System.Windows.Forms.Label();
            this.lblFtp = new System.Windows.Forms.Label();
            this.pictAbout = new System.Windows.Forms.PictureBox();
            this.pictUpEnabled = new System.Windows.Forms.PictureBox();
            this.pictUpDisabled = new System.Windows.Forms.PictureBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.pictAbort = new System.Windows.Forms.PictureBox();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.statusStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictLogo)).BeginInit();
            this.pnlDrag.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictLogger)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictAbout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictUpEnabled)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictUpDisabled)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictAbort)).BeginInit();
            this.SuspendLayout();
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusBar,
            this.toolStripTimeLeft});
            this.statusStrip.Location = new System.Drawing.Point(0, 375);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(372, 22);
            this.statusStrip.SizingGrip = false;
            this.statusStrip.TabIndex = 0;
            this.statusStrip.Text = "statusStrip";
            // 
            // statusBar
            // 
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(357, 17);
            this.statusBar.Spring = true;
            this.statusBar.Text = "Ready.";
            this.statusBar.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripTimeLeft
            // 
            this.toolStripTimeLeft.Name = "toolStripTimeLeft";
            this.toolStripTimeLeft.Size = new System.Drawing.Size(80, 17);
            this.toolStripTimeLeft.Text = "Time Left: 50s";
            this.toolStripTimeLeft.Visible = false;
            // 
            // pictLogo
            // 
            this.pictLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictLogo.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.pictLogo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pictLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictLogo.Image")));
            this.pictLogo.Location = new System.Drawing.Point(12, 12);
            this.pictLogo.Name = "pictLogo";
            this.pictLogo.Size = new System.Drawing.Size(348, 113);
            this.pictLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictLogo.TabIndex = 1;
            this.pictLogo.TabStop = false;
            // 
            // pnlDrag
            // 
            this.pnlDrag.AllowDrop = true;
            this.pnlDrag.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlDrag.Controls.Add(this.lblDrag2);
            this.pnlDrag.Controls.Add(this.linkSelect);
            this.pnlDrag.Controls.Add(this.pictLogger);
            this.pnlDrag.Controls.Add(this.lblDrag);
            this.pnlDrag.Controls.Add(this.lblFtp);
            this.pnlDrag.Controls.Add(this.pictAbout);
            this.pnlDrag.Controls.Add(this.pictUpEnabled);
            this.pnlDrag.Controls.Add(this.pictUpDisabled);
            this.pnlDrag.Location = new System.Drawing.Point(12, 130);
            this.pnlDrag.Name = "pnlDrag";
            this.pnlDrag.Size = new System.Drawing.Size(348, 216);
            this.pnlDrag.TabIndex = 4;
            this.pnlDrag.DragDrop += new System.Windows.Forms.DragEventHandler(this.pnlDrag_DragDrop);
            this.pnlDrag.DragLeave += new System.EventHandler(this.pnlDrag_DragLeave);
            this.pnlDrag.DragEnter += new System.Windows.Forms.DragEventHandler(this.pnlDrag_DragEnter);
            // 
            // lblDrag2
            // 
            this.lblDrag2.AutoSize = true;
            this.lblDrag2.Location = new System.Drawing.Point(201, 198);
            this.lblDrag2.Name = "lblDrag2";
            this.lblDrag2.Size = new System.Drawing.Size(67, 13);
            this.lblDrag2.TabIndex = 10;
            this.lblDrag2.Text = "to upload...";
            // 
            // linkSelect
            // 
            this.linkSelect.AutoSize = true;
            this.linkSelect.Location = new System.Drawing.Point(148, 198);
            this.linkSelect.Name = "linkSelect";
            this.linkSelect.Size = new System.Drawing.Size(55, 13);
            this.linkSelect.TabIndex = 9;
            this.linkSelect.TabStop = true;
            this.linkSelect.Text = "click here";
            this.linkSelect.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkSelect_LinkClicked);
            // 
            // pictLogger
            // 
            this.pictLogger.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictLogger.Image = ((System.Drawing.Image)(resources.GetObject("pictLogger.Image")));
            this.pictLogger.Location = new System.Drawing.Point(323, 0);
            this.pictLogger.Name = "pictLogger";
            this.pictLogger.Size = new System.Drawing.Size(25, 26);
            this.pictLogger.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictLogger.TabIndex = 8;
            this.pictLogger.TabStop = false;
            this.toolTip.SetToolTip(this.pictLogger, "Show log");
            this.pictLogger.Click += new System.EventHandler(this.pictLogger_Click);
            // 
            // lblDrag
            // 
            this.lblDrag.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblDrag.Location = new System.Drawing.Point(65, 198);
            this.lblDrag.Name = "lblDrag";
            this.lblDrag.Size = new System.Drawing.Size(89, 13);
            this.lblDrag.TabIndex = 7;
            this.lblDrag.Text = "Drag file(s) or ";
            this.lblDrag.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblFtp
            // 
            this.lblFtp.AutoSize = true;
            this.lblFtp.ForeColor = System.Drawing.Color.Gray;
            this.lblFtp.Location = new System.Drawing.Point(0, 4);
            this.lblFtp.Name = "lblFtp";
            this.lblFtp.Size = new System.Drawing.Size(168, 13);
            this.lblFtp.TabIndex = 6;
            this.lblFtp.Text = "ftp://pippo.pluto.net/directory/";
            this.toolTip.SetToolTip(this.lblFtp, "FTP Directory");
            // 
            // pictAbout
            // 
            this.pictAbout.Cursor = System.Windows.Forms.Cursors.Help;
            this.pictAbout.Image = ((System.Drawing.Image)(resources.GetObject("pictAbout.Image")));
            this.pictAbout.Location = new System.Drawing.Point(303, -1);
            this.pictAbout.Name = "pictAbout";
            this.pictAbout.Size = new System.Drawing.Size(20, 26);
            this.pictAbout.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictAbout.TabIndex = 5;
            this.pictAbout.TabStop = false;
            this.toolTip.SetToolTip(this.pictAbout, "Show Info");
            this.pictAbout.Click += new System.EventHandler(this.pictAbout_Click);
            // 
            // pictUpEnabled
            // 
            this.pictUpEnabled.Image = ((System.Drawing.Image)(resources.GetObject("pictUpEnabled.Image")));
            this.pictUpEnabled.Location = new System.Drawing.Point(87, 32);
            this.pictUpEnabled.Name = "pictUpEnabled";
            this.pictUpEnabled.Size = new System.Drawing.Size(168, 164);
            this.pictUpEnabled.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictUpEnabled.TabIndex = 4;
            this.pictUpEnabled.TabStop = false;
            this.pictUpEnabled.Visible = false;
            // 
            // pictUpDisabled
            // 
            this.pictUpDisabled.Image = ((System.Drawing.Image)(resources.GetObject("pictUpDisabled.Image")));
            this.pictUpDisabled.Location = new System.Drawing.Point(87, 32);
            this.pictUpDisabled.Name = "pictUpDisabled";
            this.pictUpDisabled.Size = new System.Drawing.Size(168, 164);
            this.pictUpDisabled.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictUpDisabled.TabIndex = 0;
            this.pictUpDisabled.TabStop = false;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 347);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(316, 23);
            this.progressBar.TabIndex = 5;
            this.progressBar.Visible = false;
            // 
            // pictAbort
            // 
            this.pictAbort.BackColor = System.Drawing.SystemColors.Control;
            this.pictAbort.Image = ((System.Drawing.Image)(resources.GetObject("pictAbort.Image")));
            this.pictAbort.Location = new System.Drawing.Point(334, 347);
            this.pictAbort.Name = "pictAbort";
            this.pictAbort.Size = new System.Drawing.Size(24, 23);
            this.pictAbort.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictAbort.TabIndex = 6;
            this.pictAbort.TabStop = false;
            this.toolTip.SetToolTip(this.pictAbort, "Abort current uploading");
            this.pictAbort.Visible = false;
            this.pictAbort.Click += new System.EventHandler(this.pictAbort_Click);
            // 
            // timer
            // 
            this.timer.Interval = 1000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Multiselect = true;
            // 
            // UploaderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(372, 397);
            this.Controls.Add(this.pictAbort);
            this.Controls.Add(this.pnlDrag);
            this.Controls.Add(this.pictLogo);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.progressBar);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(378, 423);
            this.Name = "UploaderForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "FTP Maker Uploader";
            this.Load += new System.EventHandler(this.UploaderForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UploaderForm_FormClosing);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictLogo)).EndInit();
            this.pnlDrag.ResumeLayout(false);
            this.pnlDrag.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictLogger)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictAbout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictUpEnabled)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictUpDisabled)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictAbort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public UploaderForm(string configurationFilePath)
        {
            InitializeComponent();
            // Runs before the FTP object is created. When no configuration is found, it calls
            // Application.Exit and returns, and the constructor still carries on setting the
            // remaining fields.
            ReadConfiguration(configurationFilePath);

            // initialize FTP service
            ftplib = new FTP();

            // Starts unsignalled, so no upload is aborted until the abort icon is clicked.
            reset = new AutoResetEvent(false);
            temporaryZipFiles = new List<string>();
        }
        #endregion

        #region Controls methods

        /// <summary>
        /// True swaps the drop prompt for the progress bar and abort icon, false swaps them back;
        /// UploadFile toggles this once per file.
        /// </summary>
        private void ShowUploadControls(bool show)
        {
            progressBar.Visible = show;
            pictAbort.Visible = show;
            lblDrag.Visible = !show;
            lblDrag2.Visible = !show;
            linkSelect.Visible = !show;
        }
        #endregion

        #region config values

        /// <summary>
        /// Read configuration by reading the configuration files 
        /// and set form controls accordingly. 
        /// </summary>
        private void ReadConfiguration(string configurationFile)
        {
            // try and load logo image
            try
            {
                // The logo is looked up in the current directory in the order png, jpg, gif, and
                // the first that exists is used. A load failure only shows a message and keeps the
                // designer image.
                if (File.Exists("logo.png"))
                {
                    pictLogo.Image = new Bitmap("logo.png");
                }
                else if (File.Exists("logo.jpg"))
                {
                    pictLogo.Image = new Bitmap("logo.jpg");
                }
                else if (File.Exists("logo.gif"))
                {
                    pictLogo.Image = new Bitmap("logo.gif");
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Cannot load logo image", "FTP Uploader",
                                             MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            configVal = new ConfigValues(configurationFile);
            // When ReadValues returns false, the FTP label keeps its designer text and the
            // application is asked to exit.
            if (!configVal.ReadValues())
            {
                MessageBox.Show("Configuration files not found", "FTP Uploader",
                                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }
            lblFtp.Text = configVal.FtpDestination;

        }
        #endregion

        #region FTP Upload methods

        private void UploadFilesAndDirs(string[] filesAndDirs)
        {
            // The DoEvents calls inside a batch can deliver a second drop or file pick; this guard
            // drops it without queuing.
            if (uploading)
            {
                return;
            }
            uploading = true;
            try
            {
                // The first item's parent folder is the base from which zip entry names are cut in
                // MakeZipFileOutOf.
                string firstFile = filesAndDirs[0];
                string initialDir = Path.GetDirectoryName(firstFile);

                List<string> filesToUpload = PrepareForUploading(filesAndDirs, initialDir);
                // The temp zips are deleted only after DoUploading has finished or stopped the
                // whole batch.
                DoUploading(filesToUpload.ToArray(), initialDir);

                // clean everything
                CleanZipFiles();
            }
            finally
            {
                // Cleared in finally, so an exception while preparing or uploading does not leave
                // the form refusing every later drop.
                uploading = false;
            }
        }

        /// <summary>
        /// Wraps one file's upload. It connects on first use and changes to the configured
        /// directory once per connection, then runs the transfer loop. Any exception is logged,
        /// shown through Alert and reported as ERRORS.
        /// </summary>
        private UploadResult UploadFile(string docPath, AutoResetEvent resetRequest)
        {
            ShowUploadControls(true);
            UploadResult res;
            try
            {

                this.Cursor = Cursors.WaitCursor;
                pictAbort.Cursor = Cursors.Default;

                // connect to ftp
                if (!ftplib.IsConnected)
                {
                    // Connect to FtpLib
                    Program.Log("Trying to connect to " + configVal.Server);
                    BroadcastMessage("Trying to connect...");
                    // Passive mode and credentials are applied only when a new connection is
                    // opened.
                    ftplib.PassiveMode = configVal.PassiveMode;
                    ftplib.Connect(configVal.Server, configVal.User, configVal.Password);
                    Program.Log("Connected");
                    BroadcastMessage("Connected");

                    // change directory if necessary
                    if (configVal.Directory != null && configVal.Directory.Length > 0)
                    {
                        // The directory change happens only right after connecting, so every file
                        // of a batch lands in the same remote directory.
                        ftplib.ChangeDir(configVal.Directory);
                    }
                }

                BroadcastMessage("Uploading...");

                Program.Log("Uploading " + docPath);

                res = UploadFile(ftplib, docPath, resetRequest);
            }
            catch (FtpLibException ftpEx)
            {
                res = UploadResult.ERRORS;
                Program.Log(">>> Exception " + ftpEx.Message);
                Alert(ftpEx);
            }
            catch (Exception ex)
            {
                res = UploadResult.ERRORS;
                Program.Log(">>> Exception " + ex.Message);
                Alert(ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;

                // Puts the drop icon back to its idle look, which DragEnter had switched to the
                // enabled look.
                pictUpDisabled.Visible = true;
                pictUpEnabled.Visible = false;

                ShowUploadControls(false);
            }
            return res;
        }

        private UploadResult UploadFile(FTP ftplib, string docPath, AutoResetEvent resetRequest)
        {
            UploadResult res = UploadResult.OK;

            // Starts the one-second tick that refreshes the time-left label from utl while this
            // file transfers.
            timer.Start();
            toolStripTimeLeft.Visible = true;

            // prepare progress bar
            progressBar.Minimum = 0;
            progressBar.Maximum = 100;
            progressBar.Value = 0;
            // Lets the reset progress bar and status text paint before the transfer starts.
            Application.DoEvents();
            int val;

            // upload the file
            string fileName = Path.GetFileName(docPath);
            string shorterFilename = fileName;
            Program.Log("Uploading " + fileName);
            // The status text keeps only the first 25 characters of the name; the full name is
            // logged and used as the remote name.
            if (shorterFilename.Length > 25)
            {
                shorterFilename = fileName.Substring(0, 25 );
            }

            BroadcastMessage("Uploading " + shorterFilename + " ... ");
            // The remote file takes the local file name inside the server's current directory.
            ftplib.OpenUpload(docPath, fileName);
            long totalSize = ftplib.FileSize;

            utl = new UploadTimeLeft();
            // The abort signal is checked only between DoUpload calls, and a positive check
            // consumes it and ends with ABORTED.
            while (ftplib.DoUpload() > 0)
            {
                // Abort current upload
                if (resetRequest.WaitOne(0, false) == true)
                {
                    res = UploadResult.ABORTED;
                    break;
                }

                // Compute what to show in the progress bar
                utl.BytesRemaining = totalSize - ftplib.BytesTotal;
                // Percentage of bytes sent so far; for example, 300000 of 1200000 bytes gives
                // 30000000 / 1200000 = 25.
                val = (int)((ftplib.BytesTotal * 100) / totalSize);
                progressBar.Value = val;

                BroadcastMessage(UploadCountString(fileName, val));
                // Lets the progress bar repaint and lets an abort click be handled before the next
                // chunk.
                Application.DoEvents();

            }
            // Stops the time-left display on both normal completion and abort.
            timer.Stop();
            toolStripTimeLeft.Visible = false;
            return res;
        }

        /// <summary>
        /// Builds text such as 'Uploading report.pdf... (42%)', cutting the name to 25 characters
        /// like the first status message.
        /// </summary>
        private string UploadCountString(string filename, int percentage)
        {
            StringBuilder sb = new StringBuilder("Uploading ");
            String shortFilename = filename;
            if (shortFilename.Length > 25)
            {
                shortFilename = shortFilename.Substring(0, 25);
            }
            sb.Append(shortFilename);
            sb.Append("... (");
            sb.Append(percentage);
            sb.Append("%)");
            return sb.ToString();
        }


        #endregion


        #region Message Handling

        /// <summary>
        /// Shared error path: it resets the cursor, logs the message, sets the status to 'FTP
        /// Error' and shows a modal box owned by this form.
        /// </summary>
        private void Alert(Exception ex)
        {
            this.Cursor = Cursors.Default;
            Program.Log(ex.Message);
            BroadcastMessage("FTP Error");
            MessageBox.Show(this, ex.Message, "FTP Uploader",
                             MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows messages in the status bar label
        /// </summary>
        /// <param name="message"></param>
        private void BroadcastMessage(string message)
        {
            statusBar.Text = message;
            // Repaints the label at once, but also runs any queued input, such as abort clicks or
            // new drops, inside the caller.
            Application.DoEvents();
        }


        #endregion

        #region Disconnect

        /// <summary>
        /// Close FTP Connection
        /// </summary>
        private void CloseFtp()
        {
            // Disconnect errors are swallowed, so ending a batch or closing the form carries on
            // even when the server is already gone.
            try
            {
                // Called at the end of each batch and again on FormClosing; when nothing is
                // connected, the call does nothing.
                if (ftplib.IsConnected)
                {
                    BroadcastMessage("Disconnetting...");
                    ftplib.Disconnect();
                    Program.Log("Disconnected");
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region 

        /// <summary>
        /// Returns current date in yyyyMMdd_HHmmss format in order to build something
        /// like FTPMaker_20070612_165239.zip. Takes please into account that here the date
        /// is constructed independently of the user language settings.
        /// </summary>
        private string TodayDateTime
        {
            get
            {
                return DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// If the uploader has the non-registered status, it raises an alert
        /// when files bigger than 500 KB have to be uploaded.
        /// </summary>
        /// <param name="filePath">Absolute file path</param>
        /// <returns></returns>
        private bool SizeLimit(string filePath)
        {
            // Registered copies are never limited. Otherwise a file larger than 512000 bytes (500
            // * 1024) is refused, while a file of exactly 512000 bytes still goes through.
            bool ret = false;
            if (!configVal.Registered)
            {
                FileInfo fi = new FileInfo(filePath);
                if (fi.Length > 500 * 1024)
                {
                    ret = true;
                }
            }
            return ret;
        }


        private void ShowLimit()
        {
            MessageBox.Show(this, "This copy of FTP Maker Uploader has been generated" +
                " with a non-registered copy of FTP Maker.\n" +
                    "You are thus allowed to upload files up to 500KB in size." +
                        "\nPlease register FTP Maker to remove this limit."
                , "Non-registered copy",
                          MessageBoxButtons.OK,
                             MessageBoxIcon.Warning
                      );
        }

        /// <summary>
        /// Compute the right resulting custom prefix string according to
        /// the configuration value.
        /// </summary>
        /// <param name="customPrefixTag">String from the configuration file</param>
        /// <returns>The actual string that can be used as a prefix</returns>
        private string BuildCustomPrefixString(string customPrefixTag)
        {
            // For example, 'site_%%FTP_USER%%' with FTP user 'web' gives 'site_web'. Both tags may
            // appear, and each is replaced everywhere it occurs.
            string ret = customPrefixTag;
            if (ret.Contains(FTPUSER_TAG))
            {
                // A null User makes Replace remove the tag.
                ret = ret.Replace(FTPUSER_TAG, configVal.User);
            }
            if (ret.Contains(WINUSER_TAG))
            {
                // retrieve windows user
                WindowsIdentity wi = WindowsIdentity.GetCurrent();
                string fullUserName = wi.Name; // one among DOMAINNAME/Username or MACHINENAME/Username
                // Keeps only the part after the first backslash, so 'HOST\name' gives 'name'. A
                // name with no backslash, or one that starts with one, is used whole.
                int slashPos = fullUserName.IndexOf("\\");
                if (slashPos > 0)
                {
                    fullUserName = fullUserName.Substring(slashPos + 1);
                }

                ret = ret.Replace(WINUSER_TAG, fullUserName);
            }
            return ret;

        }

        /// <summary>
        /// Returns the full-qualified .zip file name depending on the config settings
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        private string GetDirectoryZipName(string dirPath)
        {
            // Without ZipBefore the name is the folder's last segment plus .zip, so 'C:\docs\site'
            // gives 'site.zip'.
            string ret = Path.GetFileName(dirPath) + ".zip";
            if (configVal.ZipBefore)
            {
                string prefix = "FTPMaker_";
                string customPrefix = configVal.CustomPrefix;
                if (customPrefix != null && customPrefix.Length > 0)
                {
                    customPrefix = BuildCustomPrefixString(customPrefix);
                    // A prefix 'team' becomes 'team_', while 'team_' is left as it is.
                    if (!customPrefix.EndsWith("_"))
                    {
                        customPrefix += "_";
                    }
                    prefix = customPrefix;
                }
                // With ZipBefore the folder name is ignored, giving e.g.
                // 'team_yyyyMMdd_HHmmss.zip', or 'FTPMaker_' plus the same stamp when no custom
                // prefix is set.
                ret = prefix + TodayDateTime + ".zip";
            }
            return ret;
        }
        #endregion

        #region File Compression methods

        /// <summary>
        /// Prepare the files and directories in the return list for uploading:
        /// when uploading a directory, this is firstly zipped and then its content
        /// added as single file to the ret list.
        /// </summary>
        /// <param name="files">List of file to be transformed in order to be uploaded.</param>
        /// <param name="initialDir">Directory in which the file files originated.</param>
        /// <returns></returns>
        private List<string> PrepareForUploading(string[] files, string initialDir)
        {
            List<string> ret = new List<string>();

            // ZipBefore puts every dropped file, and every file found under dropped folders, into
            // one zip. The returned list then holds only that zip's path, or null if zipping
            // failed.
            if (configVal.ZipBefore)
            {
                string[] elements;

                // Extract full root file list
                foreach (string theFile in files)
                {
                    if (IsDirectory(theFile))
                    {
                        elements = ExtractFilesFromDir(new DirectoryInfo(theFile));
                        ret.AddRange(elements);
                    }
                    else
                    {
                        ret.Add(theFile);
                    }
                }

                // Zip everything (but maybe some directories) into a single file
                string zippedSingleFile = ZipFiles(ret.ToArray(), initialDir);
                ret.Clear();
                ret.Add(zippedSingleFile);
            }
            else
            {
                // zip every directory (if any) into its own file
                foreach (string theFile in files)
                {
                    // Without ZipBefore each folder becomes its own zip named after the folder,
                    // while plain files are uploaded as they are.
                    if (IsDirectory(theFile))
                    {
                        DirectoryInfo di = new DirectoryInfo(theFile);
                        string[] elements = ExtractFilesFromDir(di);
                        string zippedFileName = Path.GetFileName(di.FullName) + ".zip";
                        // A failed zip adds null here, which DoUploading treats as an error and
                        // stops on.
                        ret.Add(ZipFiles(elements, initialDir, zippedFileName));
                    }
                    else
                    {
                        ret.Add(theFile);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Checks whether a file under a given path is or is not a directory.
        /// </summary>
        /// <param name="fileOrDirectory">The file to be checked</param>
        /// <returns>true if the fileOrDirectory describes a directory, false otherwise.</returns>
        private bool IsDirectory(string fileOrDirectory)
        {
            bool ret = false;
            FileInfo fi = new FileInfo(fileOrDirectory);
            // Reads the attributes through FileInfo, which also works for a folder path.
            if ((fi.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Retrieve the list of the files under a given Directory 
        /// </summary>
        private string[] ExtractFilesFromDir(DirectoryInfo dir)
        {
            string[] sa = null;
            try
            {
                // Copies the full paths of the files that DirectoryElements lists. On an
                // FtpLibException the method returns null.
                DirectoryElements de = new DirectoryElements(dir);

                List<FileInfo> fil = de.Files;
                sa = new string[de.NrOfFiles];
                for (int i = 0; i < de.NrOfFiles; i++)
                {
                    sa[i] = fil[i].FullName;
                }
            }
            catch (FtpLibException)
            {
            }
            return sa;
        }

        private void CleanZipFiles()
        {
            // Status messages appear only when at least one zip has ever been recorded.
            if (temporaryZipFiles.Count > 0)
            {
                BroadcastMessage("Removing temporary zip files...");
                foreach (string path in temporaryZipFiles)
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }

                BroadcastMessage("Done.");
            }
        }

        /// <summary>
        /// Creates a Zip file from some given files with a resulting name depending
        /// on the configuration file.
        /// </summary>
        /// <param name="files">Files to be zipped</param>
        /// <param name="initialDir">The absolute directory of the files.</param>
        /// <returns>The full-qualified name of the resulting .zip file, or null when zipping
        /// failed.</returns>
        private string ZipFiles(string[] files, string initialDir)
        {
            // The zip name comes from the configuration, and the three-argument overload places
            // the file in the temp folder.
            string zippedFileName = GetDirectoryZipName(initialDir);
            return ZipFiles(files, initialDir, zippedFileName);
        }

        /// <param name="zippedFileName"> Just the .zip file name, without path</param>
        private string ZipFiles(string[] files, string initialDir, string zippedFileName)
        {
            string ret = null;
            Program.Log("Zipping files...");
            BroadcastMessage("Zipping files...");

            // Every zip goes to the system temp folder, and FileMode.Create in MakeZipFileOutOf
            // overwrites any earlier zip with the same name.
            ret = Path.Combine(Path.GetTempPath(), zippedFileName);
            // create zip file
            Program.Log("Creating temporary zip file ");
            bool zipped = MakeZipFileOutOf(files, ret, initialDir);
            Program.Log("Temporary zip file created.");
            BroadcastMessage("Done.");
            // Recorded even when zipping failed, so the partial file is removed too. The failure
            // returns null, because MakeZipFileOutOf has already shown its I/O or zip error.
            temporaryZipFiles.Add(ret);
            return zipped ? ret : null;
        }

        /// <summary>
        /// Does the actually files uploading 'foreach' method, taking care as well
        /// of the negvative results of the uploading.
        /// </summary>
        /// <param name="files">The files which have to be uploaded.
        /// Please mind they are expected as full-qualified path names.</param>
        private void DoUploading(string[] files, string initialDir)
        {
            // Starts at OK, so an empty list, or one where every file hits the size limit, ends
            // with 'Done'.
            UploadResult res = UploadResult.OK;
            foreach (string docPath in files)
            {
                // A zip that failed has no path, and its error has been shown.
                if (docPath == null)
                {
                    res = UploadResult.ERRORS;
                    break;
                }

                // On unregistered copies an oversized file is skipped with a warning, and the
                // remaining files still upload.
                if (SizeLimit(docPath))
                {
                    ShowLimit();
                    continue;
                }

                // Any result other than OK stops the batch, leaving the later files unsent.
                res = UploadFile(docPath, reset);

                if (res != UploadResult.OK)
                    break;

                // Catches an abort signal that the transfer loop did not consume, for example one
                // set after that loop's last poll.
                if (reset.WaitOne(0, false) == true)
                {
                    res = UploadResult.ABORTED;
                    break;
                }
            }

            BroadcastMessage("Closing connection...");
            // The connection is closed once per batch, so the next batch connects and changes
            // directory again.
            CloseFtp();
            pictUpDisabled.Visible = true;
            pictUpEnabled.Visible = false;

            // An error shows only a status message, because Alert already showed a box; an abort
            // gets a box of its own.
            switch (res)
            {
                case UploadResult.ERRORS:
                     BroadcastMessage("Done with errors");
                     break;
                case UploadResult.ABORTED:
                     MessageBox.Show(this, "FTP Aborted by user request", "FTP Maker",
                             MessageBoxButtons.OK, MessageBoxIcon.Error);
                     BroadcastMessage("Aborted");
                     break;
                default:
                     BroadcastMessage("Done");
                     break;
            }
        }


        /// <summary>
        /// Creates a Zip file from some given files and restores
        /// relative directories among them; in order to do that
        /// they must be absolute directories without the trailing
        /// directory separator char ('\' e.g. c:\abc\dir1).
        /// </summary>
        /// <param name="files">Source files to be zipped</param>
        /// <param name="zipFileFullName">Full qualified path names of the resulting zip file.</param>
        /// <param name="initialDir">Absolute directory to be compressed: needed to restore the
        /// full hierarchy of the original files, including other possible directories.</param>
        /// <returns>false when an I/O or zip error stopped the zip and was shown.</returns>
        private bool MakeZipFileOutOf(string[] files, string zipFileFullName, string initialDir)
        {
            // One 4 KB buffer is reused to copy every file.
            byte[] buffer = new byte[4096];
            try 
		    {	        
                using (FileStream fileStream = new FileStream(zipFileFullName, FileMode.Create, FileAccess.Write))
                {
                    // This is a static setting of the zip library, so it applies to every zip made
                    // later in the process.
                    ZipConstants.DefaultCodePage = 0; // 0 = system default (speedup).
                    ZipOutputStream zOut = new ZipOutputStream(fileStream); // output stream
                    // Level 1 of the 0 to 9 range favours speed over size.
                    zOut.SetLevel(1); // default = 5 (from 0 to 9)
                    foreach (string fileToBeZipped in files)
                    {
                        using (FileStream fs
                            = new FileStream(fileToBeZipped, FileMode.Open, FileAccess.Read)) // input stream
                        {

                            #region zip entry information

                            string entryName;
                            if (initialDir == null) // Just one file
                            {
                                // With no base folder, only the file name is stored, so the zip
                                // has no folder structure.
                                entryName = ZipEntry.CleanName(Path.GetFileName(fileToBeZipped));
                            }
                            else
                            {
                                // The entry name is the path after initialDir: with initialDir
                                // 'C:\a', the file 'C:\a\sub\x.txt' gives '\sub\x.txt', which
                                // CleanName turns into 'sub/x.txt'.
                                entryName = ZipEntry.CleanName(fileToBeZipped.Substring(initialDir.Length));
                            }
                            ZipEntry ze = new ZipEntry(entryName);
                            ze.DateTime = DateTime.Now;
                            // The size is set up front from the input file's length.
                            ze.Size = fs.Length;

                            #endregion zip entry information

                            #region output operation

                            Program.Log("... adding " + ze.Name);

                            zOut.PutNextEntry(ze); // start compression of file ze.
                            int sourceBytes;
                            do
                            {
                                // The last read returns 0 and writes an empty slice before the
                                // loop ends.
                                sourceBytes = fs.Read(buffer, 0, buffer.Length);
                                zOut.Write(buffer, 0, sourceBytes);
                            } while (sourceBytes > 0);

                            #endregion output operation

                        }
                    }
                    zOut.Finish();
                    zOut.Close();
                }
                // Only IOException and ZipException are caught. Each is shown through Alert and
                // makes the method return false, and the partial zip is left for CleanZipFiles.
                return true;
		    }
		    catch (IOException ioEx)
		    {
                Alert(ioEx);
		    }
            catch (ZipException zEx)
            {
                Alert(zEx);
            }
            return false;
        }
        #endregion

        #region Events


        private void UploaderForm_Load(object sender, EventArgs e)
        {

            // Copy font of the main form to the controls (to allow visualization in Chinese)
            Font myFont = SystemFonts.MessageBoxFont;
            // Uses the family of the system message-box font at 8.25 points, replacing the
            // designer's font.
            this.Font = new System.Drawing.Font(myFont.Name, 8.25F, myFont.Style);


            Point theLocation = Settings.Default.Location;

            // An X of 0 is treated as no saved position and centres the form, so a window saved at
            // the left screen edge is also centred.
            if (theLocation.X == 0)
            {
                StartPosition = FormStartPosition.CenterScreen;
            }
            else
            {
                Location = theLocation;
            }

            // The FTP address label stays visible only when the configuration asks for it.
            if (!configVal.ShowAddress)
            {
                lblFtp.Visible = false;
            }
        }

        /// <summary>
        /// FormClosing Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UploaderForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Disconnects first, then saves the window location. A failed settings save is ignored
            // so that closing is not blocked.
            CloseFtp();
            
            
            try
            {
                Settings.Default.Location = Location;
                Settings.Default.Save();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// DragEnter Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pnlDrag_DragEnter(object sender, DragEventArgs e)
        {
            // The enabled icon is shown for any drag, even when the data is not files and the drop
            // will be refused.
            BringToFront();
            pictUpDisabled.Visible = false;
            pictUpEnabled.Visible = true;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// DragLeave Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pnlDrag_DragLeave(object sender, EventArgs e)
        {
            pictUpDisabled.Visible = true;
            pictUpEnabled.Visible = false;
        }

        /// <summary>
        /// DragDrop Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pnlDrag_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                Array arFiles =
                    (Array)e.Data.GetData(DataFormats.FileDrop);
                int nrFiles = arFiles.Length;
                if (nrFiles > 0)
                {
                    // FileDrop data is a string array. The count check guards the read of the first
                    // item in UploadFilesAndDirs.
                    UploadFilesAndDirs(arFiles as string[]);
                }
            }
        }

        /// <summary>
        /// Click event on the small 'i' icon
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pictAbout_Click(object sender, EventArgs e)
        {
            // Modal; the About dialog reads the registration flag from the shared configuration.
            About about = new About(configVal);
            about.ShowDialog();
        }

        private void pictAbort_Click(object sender, EventArgs e)
        {
            // Only signals the event; the upload loops notice it at their next poll.
            reset.Set();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Nothing is shown until the first upload has created utl.
            if (utl == null) return;

            string timeout = null;
            try
            {
                // If the estimate throws, the label is hidden instead of keeping stale text.
                timeout = "Time left: " + utl.GetRemainingSeconds();
            }
            catch (Exception)
            {
            }
            if (timeout != null)
            {
                toolStripTimeLeft.Text = timeout;
            }
            else
            {
                toolStripTimeLeft.Visible = false;
            }
        }

        #endregion

        private void pictLogger_Click(object sender, EventArgs e)
        {
            // tell Trace object to release the file...
            string logPath = Program.LogFile;
            if(File.Exists(logPath))
            {
                // Closes the trace listeners, which flushes their writers before the dialog reads
                // the log file.
                Trace.Close();
                ShowLog frmShowLog= new ShowLog(logPath);
                frmShowLog.ShowDialog();
            }
        }

        private void linkSelect_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The file dialog picks files only, so this path never has folders to zip; it then
            // follows the same batch path as a drop.
            if (DialogResult.OK == openFileDialog.ShowDialog())
            {
                UploadFilesAndDirs(openFileDialog.FileNames);
            }
        }
    }

    /// <summary>
    /// OK lets DoUploading move to the next file, while ERRORS and ABORTED stop the batch and
    /// choose the final status.
    /// </summary>
    internal enum UploadResult { OK, ERRORS, ABORTED };
}
