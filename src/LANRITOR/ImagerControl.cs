/*
 * A capture panel for one camera that stays idle until both an imager and an image manager are
 * attached. It then builds its image-process collections once and runs the camera live. Choosing a
 * collection fills the list of process controls and shows the selected one in the side panel.
 * Start initialises each process with the manager's regions and hands the list to the manager with
 * a saver appended. The camera then runs continuously, or in single long exposures that are
 * restarted from the new-image event. The Stop button, a process reporting completion, or a remote
 * Stop all go through one teardown that returns the camera to live, while status events and remote
 * calls are moved onto the control's thread.
 */
namespace LANRITOR
{
    using System;
    using System.Drawing;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.IO;

    using Valvinex.Imager;
    using Valvinex.Imaging;
    using Valvinex.Controls;

    /// <summary>
    /// The panel of a camera: the camera runs live at the live exposure; Start captures through
    /// the chosen image process, at the long exposure (single exposures one after another, with a
    /// countdown) when Long Exp is on. The camera twin of FileImagerControl.
    /// </summary>
    public class ImagerControl : System.Windows.Forms.UserControl, IRemAccImgrCon
    {
        private System.Windows.Forms.Label imageQualityStatusLabel;
        private System.Windows.Forms.Label numImagesStatusLabel;
        private System.Windows.Forms.Label FileSaveInfoLabel;
        private System.Windows.Forms.Button SaveOptionsButton;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ProgressBar busyProgressBar;
        private System.Windows.Forms.ComboBox ImageProcessComboBox;
        private System.Windows.Forms.ListBox ImageProcListBox;
        private System.Windows.Forms.Button StartStopButton;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox ObjNameTextBox;
        private System.Windows.Forms.Panel ImageProcessControlPanel;
        private System.Windows.Forms.Label liveExpLabel;
        private ClockDisplay liveExpClockDisplay;
        private IndicatorButton longExpIndicatorButton;
        private ClockDisplay longExpClockDisplay;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Timer busyTimer;

        /// <summary>
        /// Set when a capture starts; the status handlers show the seconds elapsed since then.
        /// </summary>
        private System.DateTime imageStartTime;
        /// <summary>
        /// Reassigned several times while the processes are built, then set to the ShftAndComb of
        /// whichever collection is chosen; SaCLog reads its counters.
        /// </summary>
        ShftAndComb shiftAndCombFilter;
        Drizzle drizzleFilter;
        TakeDarks takeDarks;
        PhotonXfer photonXfer;

        /// <summary>
        /// Holds the saved collection index and object name that initImageProcess restores, and
        /// records them again as they change.
        /// </summary>
        Valvinex.UserSettings settings;
        ImageProcessingCollection DSprocess;
        SaveOptionsDialogBox SaveOptionsDlg;
        /// <summary>
        /// Null until assigned through TheImager; Ready and every capture path use it.
        /// </summary>
        AImager theImager = null;
        /// <summary>True while the current capture takes single long exposures.</summary>
        private bool longCapture;
        /// <summary>True while the telescope tracks on this panel's imager.</summary>
        private bool scopeLocked;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The setter moves the OnNewImage subscription from the old imager to the new one. A
        /// non-null value calls Ready, which starts live imaging if a manager is already set.
        /// </summary>
        public AImager TheImager
        {
            get { return theImager; }
            set
            {
                if (theImager != null)
                    theImager.OnNewImage -= new AImager.ImageHandler(theImager_OnNewImage);
                theImager = value;
                if (theImager != null)
                {
                    theImager.OnNewImage += new AImager.ImageHandler(theImager_OnNewImage);
                    Ready();
                }
            }
        }
        ImageManagerControl theManager;
        /// <summary>
        /// Setting the manager also calls Ready, so the imager and the manager can be assigned in
        /// either order.
        /// </summary>
        public ImageManagerControl TheManager
        {
            get { return theManager; }
            set
            {
                theManager = value;
                Ready();
            }
        }
        IScopeTracking scopeTrack;
        /// <summary>
        /// The setter unsubscribes from the old tracker and subscribes to the new one, so
        /// scopeTrack_OnLockTrackRegion only runs while scopeTrack is non-null.
        /// </summary>
        public IScopeTracking ScopeTrack
        {
            get { return scopeTrack; }
            set
            {
                if (scopeTrack != null)
                    scopeTrack.OnLockTrackRegion -= new LockTrackRegion(scopeTrack_OnLockTrackRegion);
                scopeTrack = value;
                if (scopeTrack != null)
                    scopeTrack.OnLockTrackRegion += new LockTrackRegion(scopeTrack_OnLockTrackRegion);
            }
        }
        /// <summary>
        /// True from a successful Start until CompleteImageingProcess finishes. While it is set,
        /// live exposure changes are not sent to the imager and remote setters refuse.
        /// </summary>
        public bool Busy;

        public ImagerControl()
        {
            InitializeComponent();

            // Both selection handlers are wired here, outside the designer code. The combo's
            // handler then fills the list, and the list's handler shows the chosen control.
            ImageProcessComboBox.SelectedIndexChanged += new EventHandler(ImageProcessComboBox_SelectedIndexChanged);
            ImageProcListBox.SelectedIndexChanged += new EventHandler(ImageProcListBox_SelectedIndexChanged);

            settings = new Valvinex.UserSettings();
        }

        /// <summary>
        /// Once the panel has both its imager and its manager, the processes are built (the first
        /// time) and the camera runs live.
        /// </summary>
        private void Ready()
        {
            // Both references are needed. Building the processes uses theManager.MainROI, and live
            // imaging uses theImager.
            if (theImager == null || theManager == null)
                return;
            // An empty combo means the processes were never built, so setting a new imager or
            // manager later does not rebuild them. TakeDarks and PhotonXfer keep the imager they
            // were built with.
            if (ImageProcessComboBox.Items.Count == 0)
                initImageProcess();
            StartLive();
        }

        private void StartLive()
        {
            // Live runs always use the live exposure. BeginImaging(true) is the continuous mode
            // that Start also uses for short captures.
            theImager.Exposure = liveExpClockDisplay.ExpTime;
            theImager.BeginImaging(true);
        }

        /// <summary>
        /// The order of the Items.Add calls fixes the combo indices that settings.ObjectSel stores:
        /// Drizzle 0, Terrestrial 1, Moon 2, Planet 3, Deep Sky 4, Auto Guide 5, Take Darks 6,
        /// Photon Xfer 7. Reordering them changes which collection a saved index selects.
        /// </summary>
        public void initImageProcess()
        {
            // This first ShftAndComb has no region and does not track; only the Terrestrial
            // collection uses it.
            shiftAndCombFilter = new ShftAndComb();
            shiftAndCombFilter.Quality = 50d;
            shiftAndCombFilter.Settle = 10;
            shiftAndCombFilter.OnStatus += new AImager.StatusHandler(this.SaCLog);
            shiftAndCombFilter.Name = "Align&Combine";
            shiftAndCombFilter.Track = false;
            ShftAndCombControl sac = new ShftAndCombControl(shiftAndCombFilter);
            drizzleFilter = new Drizzle();
            drizzleFilter.Quality = 0.0;
            drizzleFilter.Settle = 1;
            drizzleFilter.Scale = 1.0;
            drizzleFilter.PixFrac = 1.0;
            drizzleFilter.MosaicScale = 1.0;
            drizzleFilter.OnStatus += new AImager.StatusHandler(this.drizzleFilter_OnStatus);
            // When drizzling reports completion, the whole capture ends through
            // process_OnProcessComplete.
            drizzleFilter.OnProcessComplete += new Valvinex.Imaging.ProcessingCompleteHandler(process_OnProcessComplete);
            drizzleFilter.Name = "Drizzle";

            ImageProcessingCollection iPC;
            DrizzleControl dzCont = new DrizzleControl();
            dzCont.theDriz = drizzleFilter;
            iPC = new ImageProcessingCollection("Drizzle");
            iPC.Add(dzCont);
            ImageProcessComboBox.Items.Add(iPC);

            iPC = new ImageProcessingCollection("Terrestrial");
            iPC.Add(sac);
            iPC.Add(new KernelFilterControl(new Valvinex.Imaging.KernelFilter(Valvinex.Imaging.KernelFilter.filterType.Sharpen, 10)));
            ImageProcessComboBox.Items.Add(iPC);

            // A tracking ShftAndComb on the manager's main region. One control wrapping it is
            // added to both Moon and Planet, so the two collections share its settings and
            // counters.
            shiftAndCombFilter = new ShftAndComb(theManager.MainROI);
            shiftAndCombFilter.Quality = 50d;
            shiftAndCombFilter.Settle = 10;
            shiftAndCombFilter.OnStatus += new AImager.StatusHandler(this.SaCLog);
            shiftAndCombFilter.Name = "Align&Combine";
            shiftAndCombFilter.Track = true;
            sac = new ShftAndCombControl(shiftAndCombFilter);
            iPC = new ImageProcessingCollection("Moon");
            iPC.Add(sac);
            iPC.Add(new KernelFilterControl(new Valvinex.Imaging.KernelFilter(Valvinex.Imaging.KernelFilter.filterType.Sketch, 10)));
            ImageProcessComboBox.Items.Add(iPC);

            iPC = new ImageProcessingCollection("Planet");
            iPC.Add(sac);
            iPC.Add(new KernelFilterControl(new Valvinex.Imaging.KernelFilter(Valvinex.Imaging.KernelFilter.filterType.EeeCancel, 10)));
            ImageProcessComboBox.Items.Add(iPC);

            // The Deep Sky combiner accepts lower quality (30) and settles after 5 frames instead
            // of 10, with EvalOnly off.
            shiftAndCombFilter = new ShftAndComb(theManager.MainROI);
            shiftAndCombFilter.Quality = 30d;
            shiftAndCombFilter.Settle = 5;
            shiftAndCombFilter.OnStatus += new AImager.StatusHandler(this.SaCLog);
            shiftAndCombFilter.Name = "Combine";
            shiftAndCombFilter.Track = false;
            shiftAndCombFilter.EvalOnly = false;
            sac = new ShftAndCombControl(shiftAndCombFilter);
            DSprocess = new ImageProcessingCollection("Deep Sky");
            DSprocess.Add(sac);
            ImageProcessComboBox.Items.Add(DSprocess);

            AutoGuide autoGuide = new AutoGuide();
            autoGuide.OnStatus += new AImager.StatusHandler(this.process_OnStatus);
            AutoGuideControl agCont = new AutoGuideControl(autoGuide);
            agCont.Name = "Auto Guide";
            iPC = new ImageProcessingCollection("Auto Guide");
            iPC.Add(agCont);
            ImageProcessComboBox.Items.Add(iPC);

            // TakeDarks and PhotonXfer are the only processes here that are given the imager
            // itself.
            takeDarks = new TakeDarks(theImager);
            takeDarks.OnStatus += new AImager.StatusHandler(this.process_OnStatus);
            takeDarks.OnProcessComplete += new Valvinex.Imaging.ProcessingCompleteHandler(process_OnProcessComplete);
            TakeDarksControl tdCont = new TakeDarksControl();
            tdCont.Name = "Take Darks";
            tdCont.TakeD = takeDarks;
            iPC = new ImageProcessingCollection("Take Darks");
            iPC.Add(tdCont);
            ImageProcessComboBox.Items.Add(iPC);

            photonXfer = new PhotonXfer(theImager);
            photonXfer.OnStatus += new AImager.StatusHandler(this.process_OnStatus);
            photonXfer.OnProcessComplete += new Valvinex.Imaging.ProcessingCompleteHandler(process_OnProcessComplete);
            iPC = new ImageProcessingCollection("Photon Xfer");
            iPC.Add(new PhotonXferControl(photonXfer));
            ImageProcessComboBox.Items.Add(iPC);

            // Created only here. UpdateFileSaveInfo, the Save Proc button and Start all read its
            // settings.
            SaveOptionsDlg = new SaveOptionsDialogBox();
            UpdateFileSaveInfo();

            // A saved index past the last item is ignored. Setting SelectedIndex raises
            // SelectedIndexChanged, which fills the process list and renames the object.
            if (settings.ObjectSel < ImageProcessComboBox.Items.Count)
                ImageProcessComboBox.SelectedIndex = settings.ObjectSel;
            // This runs after the selection, so the saved object name replaces the collection name
            // that the selection wrote.
            ObjNameTextBox.Text = settings.ObjectName;
            TheManager.FileType = SaveOptionsDlg.settings.FileType;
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

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.imageQualityStatusLabel = new System.Windows.Forms.Label();
            this.numImagesStatusLabel = new System.Windows.Forms.Label();
            this.FileSaveInfoLabel = new System.Windows.Forms.Label();
            this.SaveOptionsButton = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.busyProgressBar = new System.Windows.Forms.ProgressBar();
            this.ImageProcessComboBox = new System.Windows.Forms.ComboBox();
            this.ImageProcListBox = new System.Windows.Forms.ListBox();
            this.StartStopButton = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.ObjNameTextBox = new System.Windows.Forms.TextBox();
            this.ImageProcessControlPanel = new System.Windows.Forms.Panel();
            this.liveExpLabel = new System.Windows.Forms.Label();
            this.liveExpClockDisplay = new Valvinex.Controls.ClockDisplay();
            this.longExpIndicatorButton = new Valvinex.Controls.IndicatorButton();
            this.longExpClockDisplay = new Valvinex.Controls.ClockDisplay();
            this.statusLabel = new System.Windows.Forms.Label();
            this.busyTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // imageQualityStatusLabel
            // 
            this.imageQualityStatusLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.imageQualityStatusLabel.Location = new System.Drawing.Point(784, 96);
            this.imageQualityStatusLabel.Name = "imageQualityStatusLabel";
            this.imageQualityStatusLabel.Size = new System.Drawing.Size(72, 23);
            this.imageQualityStatusLabel.TabIndex = 56;
            this.imageQualityStatusLabel.Text = "Image Qual";
            // 
            // numImagesStatusLabel
            // 
            this.numImagesStatusLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.numImagesStatusLabel.Location = new System.Drawing.Point(648, 96);
            this.numImagesStatusLabel.Name = "numImagesStatusLabel";
            this.numImagesStatusLabel.Size = new System.Drawing.Size(128, 23);
            this.numImagesStatusLabel.TabIndex = 55;
            this.numImagesStatusLabel.Text = "Num Images";
            // 
            // FileSaveInfoLabel
            // 
            this.FileSaveInfoLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.FileSaveInfoLabel.Location = new System.Drawing.Point(648, 48);
            this.FileSaveInfoLabel.Name = "FileSaveInfoLabel";
            this.FileSaveInfoLabel.Size = new System.Drawing.Size(128, 40);
            this.FileSaveInfoLabel.TabIndex = 54;
            this.FileSaveInfoLabel.Text = "File Save Info";
            // 
            // SaveOptionsButton
            // 
            this.SaveOptionsButton.Location = new System.Drawing.Point(784, 8);
            this.SaveOptionsButton.Name = "SaveOptionsButton";
            this.SaveOptionsButton.TabIndex = 53;
            this.SaveOptionsButton.Text = "Save Proc...";
            this.SaveOptionsButton.Click += new System.EventHandler(this.SaveOptionsButton_Click);
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(336, 56);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(100, 16);
            this.label6.TabIndex = 52;
            this.label6.Text = "Image Process";
            // 
            // busyProgressBar
            // 
            this.busyProgressBar.Location = new System.Drawing.Point(784, 72);
            this.busyProgressBar.Name = "busyProgressBar";
            this.busyProgressBar.Size = new System.Drawing.Size(72, 16);
            this.busyProgressBar.TabIndex = 51;
            // 
            // ImageProcessComboBox
            // 
            this.ImageProcessComboBox.Location = new System.Drawing.Point(336, 72);
            this.ImageProcessComboBox.Name = "ImageProcessComboBox";
            this.ImageProcessComboBox.Size = new System.Drawing.Size(121, 21);
            this.ImageProcessComboBox.TabIndex = 49;
            this.ImageProcessComboBox.Text = "Select Object";
            // 
            // ImageProcListBox
            // 
            this.ImageProcListBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ImageProcListBox.Location = new System.Drawing.Point(336, 8);
            this.ImageProcListBox.Name = "ImageProcListBox";
            this.ImageProcListBox.Size = new System.Drawing.Size(120, 39);
            this.ImageProcListBox.TabIndex = 48;
            // 
            // StartStopButton
            // 
            this.StartStopButton.Location = new System.Drawing.Point(784, 40);
            this.StartStopButton.Name = "StartStopButton";
            this.StartStopButton.Size = new System.Drawing.Size(75, 24);
            this.StartStopButton.TabIndex = 47;
            this.StartStopButton.Text = "Start";
            this.StartStopButton.Click += new System.EventHandler(this.StartStopButton_Click);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(648, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(100, 16);
            this.label5.TabIndex = 46;
            this.label5.Text = "Object Name";
            // 
            // ObjNameTextBox
            // 
            this.ObjNameTextBox.Location = new System.Drawing.Point(648, 16);
            this.ObjNameTextBox.Name = "ObjNameTextBox";
            this.ObjNameTextBox.Size = new System.Drawing.Size(128, 20);
            this.ObjNameTextBox.TabIndex = 45;
            this.ObjNameTextBox.Text = "Image";
            // 
            // ImageProcessControlPanel
            // 
            this.ImageProcessControlPanel.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.ImageProcessControlPanel.Location = new System.Drawing.Point(456, 0);
            this.ImageProcessControlPanel.Name = "ImageProcessControlPanel";
            this.ImageProcessControlPanel.Size = new System.Drawing.Size(184, 96);
            this.ImageProcessControlPanel.TabIndex = 50;
            // 
            // liveExpLabel
            // 
            this.liveExpLabel.Location = new System.Drawing.Point(8, 0);
            this.liveExpLabel.Name = "liveExpLabel";
            this.liveExpLabel.Size = new System.Drawing.Size(80, 16);
            this.liveExpLabel.TabIndex = 57;
            this.liveExpLabel.Text = "Live Exp";
            // 
            // liveExpClockDisplay
            // 
            this.liveExpClockDisplay.ExpTime = 0.1;
            this.liveExpClockDisplay.Location = new System.Drawing.Point(8, 16);
            this.liveExpClockDisplay.Name = "liveExpClockDisplay";
            this.liveExpClockDisplay.Size = new System.Drawing.Size(80, 20);
            this.liveExpClockDisplay.TabIndex = 58;
            this.liveExpClockDisplay.OnExposureChange += new Valvinex.Controls.ClockDisplay.ExposureChangeHandler(this.liveExpClockDisplay_OnExposureChange);
            // 
            // longExpIndicatorButton
            // 
            this.longExpIndicatorButton.Location = new System.Drawing.Point(8, 48);
            this.longExpIndicatorButton.Name = "longExpIndicatorButton";
            this.longExpIndicatorButton.Size = new System.Drawing.Size(80, 24);
            this.longExpIndicatorButton.TabIndex = 59;
            this.longExpIndicatorButton.Text = "Long Exp";
            this.longExpIndicatorButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // longExpClockDisplay
            // 
            this.longExpClockDisplay.ExpTime = 5.0;
            this.longExpClockDisplay.Location = new System.Drawing.Point(96, 50);
            this.longExpClockDisplay.Name = "longExpClockDisplay";
            this.longExpClockDisplay.Size = new System.Drawing.Size(80, 20);
            this.longExpClockDisplay.TabIndex = 60;
            // 
            // statusLabel
            // 
            this.statusLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.statusLabel.Location = new System.Drawing.Point(8, 96);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(632, 23);
            this.statusLabel.TabIndex = 61;
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // busyTimer
            // 
            this.busyTimer.Interval = 200;
            this.busyTimer.Tick += new System.EventHandler(this.busyTimer_Tick);
            // 
            // ImagerControl
            // 
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.longExpClockDisplay);
            this.Controls.Add(this.longExpIndicatorButton);
            this.Controls.Add(this.liveExpClockDisplay);
            this.Controls.Add(this.liveExpLabel);
            this.Controls.Add(this.imageQualityStatusLabel);
            this.Controls.Add(this.numImagesStatusLabel);
            this.Controls.Add(this.FileSaveInfoLabel);
            this.Controls.Add(this.SaveOptionsButton);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.busyProgressBar);
            this.Controls.Add(this.ImageProcessComboBox);
            this.Controls.Add(this.ImageProcListBox);
            this.Controls.Add(this.StartStopButton);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.ObjNameTextBox);
            this.Controls.Add(this.ImageProcessControlPanel);
            this.Name = "ImagerControl";
            this.Size = new System.Drawing.Size(864, 120);
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>The exposure settings stay as they are while a capture runs.</summary>
        public void DisableControls()
        {
            liveExpClockDisplay.Enabled = false;
            longExpIndicatorButton.Enabled = false;
            longExpClockDisplay.Enabled = false;
        }
        /// <summary>
        /// Called by CompleteImageingProcess, which undoes DisableControls once the capture has
        /// ended.
        /// </summary>
        public void EnableControls()
        {
            liveExpClockDisplay.Enabled = true;
            longExpIndicatorButton.Enabled = true;
            longExpClockDisplay.Enabled = true;
        }

        /// <summary>
        /// After each single long exposure the next one starts, at the imager's exposure (a process
        /// may have changed it).
        /// </summary>
        private void theImager_OnNewImage(object Imager, ImageEventArgs imageRef)
        {
            // Only long captures restart here. Live frames, continuous captures and empty images
            // are ignored. BeginInvoke queues the restart for the control's thread instead of
            // running it inside the event.
            if (Busy && longCapture && !theImager.Live && imageRef.theImage != null)
                BeginInvoke(new MethodInvoker(NextLongExposure));
        }

        private void NextLongExposure()
        {
            // The capture may have been stopped between the queued call and now, so the check is
            // repeated before the next exposure begins.
            if (!Busy || !longCapture)
                return;
            theImager.BeginImaging(false);
            // The countdown uses the imager's exposure, not the clock's setting, because a process
            // may have changed it.
            longExpClockDisplay.StartCountDown(theImager.Exposure);
        }

        private void liveExpClockDisplay_OnExposureChange(object ClDisp, EventArgs args)
        {
            // During a capture the new value stays on the clock display only. It reaches the
            // imager at the next StartLive or Start.
            if (theImager != null && !Busy)
                theImager.Exposure = liveExpClockDisplay.ExpTime;
        }

        private void scopeTrack_OnLockTrackRegion(bool lockit)
        {
            // The lock counts only when tracking starts on this panel's own imager. For example,
            // lockit true with another imager selected gives false, and lockit false always clears
            // it.
            scopeLocked = lockit && theImager != null && scopeTrack.SelectedImagerName == theImager.Name;
            if (theManager != null)
                theManager.dontTouch = scopeLocked;
        }

        /// <summary>
        /// The status text is ignored; the labels are built from the filter's counters instead.
        /// </summary>
        private void SaCLog(string str)
        {
            SaCLog();
        }
        private delegate void SaCLogDelegate();
        private void SaCLog()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new SaCLogDelegate(SaCLog), new object[] { });
                return;
            }

            TimeSpan t = DateTime.Now - imageStartTime;

            if (shiftAndCombFilter != null)
            {
                // For example, 12 frames 34.4 seconds after Start shows "12 Images 34 Secs".
                numImagesStatusLabel.Text = shiftAndCombFilter.ImageCount.ToString() + " Images " +  t.TotalSeconds.ToString("F0") + " Secs";
                // While the filter is still settling, the label shows the remaining count, such as
                // "Eval:3". After that it shows the quality padded to two digits, so 7 shows as
                // "07% Qual".
                if (shiftAndCombFilter.SettleCnt > 0)
                    imageQualityStatusLabel.Text = String.Format("Eval:{0}", shiftAndCombFilter.SettleCnt.ToString());
                else
                    imageQualityStatusLabel.Text = shiftAndCombFilter.IQual.ToString("00") + "% Qual";
            }
        }

        /// <summary>Shows the status of Auto Guide, Take Darks and Photon Xfer.</summary>
        private void process_OnStatus(string status)
        {
            if (this.InvokeRequired)
            {
                // Queued with the same text, so the label is always written on the control's
                // thread.
                this.BeginInvoke(new AImager.StatusHandler(process_OnStatus), new object[] { status });
                return;
            }
            statusLabel.Text = status;
        }

        /// <summary>
        /// Trailing backslashes are removed through the ref argument, so "Moon\\" becomes "Moon". A
        /// name with any invalid path character is refused, and the character is shown in a message
        /// box.
        /// </summary>
        private bool PathValid(ref string pth)
        {
            pth = pth.TrimEnd("\\".ToCharArray());
            int indexOfInvalidChar = pth.IndexOfAny(Path.InvalidPathChars);
            if (indexOfInvalidChar != -1)
            {
                MessageBox.Show("Invalid Character in fileName : " + pth[indexOfInvalidChar]);
                return false;
            }
            return true;
        }
        private void StartStopButton_Click(object sender, System.EventArgs e)
        {
            // The button's caption is the capture state: "Start" begins a capture and "Stop" ends
            // one.
            if (StartStopButton.Text == "Start")
            {
                string dirPath = ObjNameTextBox.Text;

                if (!PathValid(ref dirPath))
                {
                    ObjNameTextBox.Focus();
                    return;
                }

                settings.ObjectName = ObjNameTextBox.Text;
                ArrayList iProcessCollection = new ArrayList();

                // Processes may set the exposure in InitProcess, so it is set before them.
                longCapture = longExpIndicatorButton.Checked;
                // The live run is aborted first, so the capture's exposure does not apply to a
                // frame already in progress.
                theImager.AbortImaging();
                theImager.Exposure = longCapture ? longExpClockDisplay.ExpTime : liveExpClockDisplay.ExpTime;
                theManager.sacCent = null;

                // Each process in the list gets the manager's main region and centre if it tracks
                // a region. Drizzle also gets the second region and centre.
                foreach (IGetIProc igIP in ImageProcListBox.Items)
                {
                    if (igIP.IProc is Valvinex.Imaging.ITrackRegion)
                    {
                        ((Valvinex.Imaging.ITrackRegion)igIP.IProc).Roi = theManager.MainROI;
                        ((Valvinex.Imaging.ITrackRegion)igIP.IProc).Cent = theManager.Cent;
                    }
                    if (igIP.IProc is Drizzle)
                    {
                        Drizzle d = (Drizzle)igIP.IProc;
                        d.Cent2 = theManager.Cent2;
                        d.Roi2 = theManager.SecondROI;
                    }
                    // A process that fails to initialise stops the setup and returns the camera to
                    // live. Busy stays false and the controls stay enabled, which is how Start
                    // reports Error to remote callers.
                    if (igIP.IProc.InitProcess() != 0)
                    {
                        StartLive();
                        return;
                    }
                    iProcessCollection.Add(igIP.IProc);
                }

                ValvinexImage.FileType fileType = SaveOptionsDlg.settings.FileType;
                // The saver is appended after every process, so it receives what the whole chain
                // produces.
                ContinSave cs = new ContinSave(ObjNameTextBox.Text, fileType, true);
                iProcessCollection.Add(cs);
                // Depending on the save option, a second saver is attached to the imager's raw or
                // uncombined output; other options attach none.
                if (SaveOptionsDlg.settings.SaveType == Valvinex.UserSettings.SaveOpType.SaveRawImages)
                    theImager.TheRawImageProcessorList = new ArrayList(new object[] { new ContinSave(ObjNameTextBox.Text, fileType, false) });
                else if (SaveOptionsDlg.settings.SaveType == Valvinex.UserSettings.SaveOpType.SaveUncombinedImages)
                    theImager.TheImageProcessorList = new ArrayList(new object[] { new ContinSave(ObjNameTextBox.Text, fileType, false) });

                // A frame still in flight may reach the manager once the tab marks the image as taken.
                theManager.TakeImageProcessorList = iProcessCollection;
                // The tab is created only after the process list is set.
                theManager.CreateImageTab(ObjNameTextBox.Text,null);
                StartStopButton.Text = "Stop";
                busyTimer.Start();
                ImageProcessComboBox.Enabled = false;
                ObjNameTextBox.Enabled = false;
                DisableControls();

                // Handled after the manager's handler, so a long exposure starts only once the
                // last frame went through the processes, which may change the exposure.
                theImager.OnNewImage -= new AImager.ImageHandler(theImager_OnNewImage);
                // Removing the handler before adding it means it is attached exactly once, now at
                // the end of the invocation list.
                theImager.OnNewImage += new AImager.ImageHandler(theImager_OnNewImage);
                imageStartTime = DateTime.Now;
                // Busy is set before imaging begins, so the handler already sees a running capture
                // on the first frame.
                Busy = true;
                // Short captures run continuously. A long capture takes one exposure here, and
                // each later one comes from theImager_OnNewImage.
                theImager.BeginImaging(!longCapture);
                if (longCapture)
                    longExpClockDisplay.StartCountDown(theImager.Exposure);
            }
            else if (StartStopButton.Text == "Stop")
            {
                CompleteImageingProcess();
            }
        }

        /// <summary>
        /// Choosing a collection lists its process controls and, if it has a ShftAndComb, shares
        /// that filter with the manager.
        /// </summary>
        private void ImageProcessComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ImageProcessingCollection iPC = (ImageProcessingCollection) ImageProcessComboBox.SelectedItem;
            if (iPC != null)
            {
                ImageProcListBox.Items.Clear();
                foreach (IGetIProc igIP in iPC)
                {
                    ImageProcListBox.Items.Add(igIP);
                    // Collections without a ShftAndComb, such as Drizzle, leave both this field
                    // and the manager's sac at their previous values.
                    if (igIP.IProc is ShftAndComb)
                        shiftAndCombFilter = theManager.sac = (ShftAndComb)(igIP.IProc);

                }
                // The folder part of the object name is kept, and the last part becomes the
                // collection name. "C:\\Obs\\Moon" with Planet chosen becomes "C:\\Obs\\Planet",
                // while "Image" becomes "Planet".
                if (ObjNameTextBox.Text.LastIndexOf('\\') == -1)
                    ObjNameTextBox.Text = iPC.Name;
                else
                    ObjNameTextBox.Text = ObjNameTextBox.Text.Substring(
                        0, ObjNameTextBox.Text.LastIndexOf('\\') + 1) + iPC.Name;
                // Every collection built here has at least one control, so index 0 exists.
                // Selecting it shows that control in the panel.
                ImageProcListBox.SelectedIndex = 0;
                settings.ObjectSel = ImageProcessComboBox.SelectedIndex;
            }
        }
        private UserControl lastCont = null;
        private void ImageProcListBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Only one process control is visible at a time. The previous one is hidden, and the
            // new one is moved into the panel and sized to fill it.
            if (lastCont != null)  lastCont.Visible = false;
            UserControl cont = (UserControl) ImageProcListBox.SelectedItem;
            if (cont == null) return;
            cont.Parent = ImageProcessControlPanel;
            cont.Location = new System.Drawing.Point(0, 0);
            cont.Size = ImageProcessControlPanel.Size;
            cont.Visible = true;
            lastCont = cont;
        }
        private void busyTimer_Tick(object sender, System.EventArgs e)
        {
            // The bar steps each timer tick (200 ms) and wraps to Minimum once a step would pass
            // Maximum. With 0 to 100 and step 10, it goes 90, 100, then 0.
            int i = busyProgressBar.Value + busyProgressBar.Step;
            busyProgressBar.Value = i > busyProgressBar.Maximum ? busyProgressBar.Minimum : i;
        }

        private void SaveOptionsButton_Click(object sender, System.EventArgs e)
        {
            // The dialog is modal, so the label and the manager's file type are refreshed only
            // after it closes.
            SaveOptionsDlg.ShowDialog();
            UpdateFileSaveInfo();
            TheManager.FileType = SaveOptionsDlg.settings.FileType; 
        }

        private void UpdateFileSaveInfo()
        {
            // Two lines: the file type, then the dialog's save-type text.
            FileSaveInfoLabel.Text = String.Format("{0}\n{1}", SaveOptionsDlg.settings.FileType, SaveOptionsDlg.SaveTypeStr());
        }

        /// <summary>Ends the capture as FileImagerControl does; then the camera runs live again.</summary>
        private void CompleteImageingProcess()
        {
            // The call can come from process events on other threads, so it is moved to the
            // control's thread.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(CompleteImageingProcess));
                return;
            }
            // The Busy check means a second call, such as the button and a completion event
            // together, does nothing.
            if (!Busy)
                return;
            StartStopButton.Text = "Start";
            busyTimer.Stop();
            busyProgressBar.Value = busyProgressBar.Minimum;
            // The countdown and the imaging are stopped before the manager, so no new frame starts
            // while it stops.
            longExpClockDisplay.AbortCountDown();
            theImager.AbortImaging();
            theManager.StopTakingImage();
            theManager.sacCent = null;
            // The manager's dontTouch returns to the telescope lock state tracked in scopeLocked.
            theManager.dontTouch = scopeLocked;
            // Every disposable in the list, including the appended saver, is disposed before the
            // list is cleared.
            foreach (object o in theManager.TakeImageProcessorList)
                if (o is IDisposable)
                {
                    IDisposable d = (IDisposable) o;
                    d.Dispose();
                }
            // Waits for a frame that the manager took in while the image was still being taken.
            lock (theManager)
                theManager.TakeImageProcessorList = null;
            theImager.TheRawImageProcessorList = null;
            theImager.TheImageProcessorList = null;
            ImageProcessComboBox.Enabled = true;
            ObjNameTextBox.Enabled = true;
            EnableControls();
            // Busy is cleared only after the teardown. Remote Start stays refused until the panel
            // is fully back to idle.
            Busy = false;
            UpdateFileSaveInfo();
            StartLive();
        }
        private delegate void drizzleStatDelegate();
        private void drizzleFilter_OnStatus(string stat) {drizzleStat();}
        /// <summary>
        /// The drizzle counterpart of SaCLog, with no settling stage; it shows the quality
        /// unpadded.
        /// </summary>
        private void drizzleStat()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new drizzleStatDelegate(drizzleStat), new object[] { });
                return;
            }

            TimeSpan t = DateTime.Now - imageStartTime;
            if (drizzleFilter != null)
            {
                numImagesStatusLabel.Text = drizzleFilter.ImageCount.ToString() + " Images " + t.TotalSeconds.ToString("F0") + " Secs";
                imageQualityStatusLabel.Text = drizzleFilter.IQual.ToString() + "% Qual";
            }
        }

        /// <summary>
        /// TakeDarks, PhotonXfer and Drizzle end the capture through this handler when they finish.
        /// </summary>
        private void process_OnProcessComplete(object source, ImageEventArgs e)
        {
            CompleteImageingProcess();
        }

        #region IRemAccImgrCon Members
        // The exposure settings cannot be changed while a capture runs, as their controls are disabled then.
        private delegate RemAccess.Status RemoteCall();

        /// <summary>Runs a remote request on the control's thread; a failure is reported, not thrown.</summary>
        private RemAccess.Status OnControlThread(RemoteCall call)
        {
            // Invoke blocks until the control's thread has run the call, so its status can be
            // returned. Any exception, from the call or from Invoke, becomes Error.
            try
            {
                if (this.InvokeRequired)
                    return (RemAccess.Status)this.Invoke(call);
                return call();
            }
            catch (Exception)
            {
                return RemAccess.Status.Error;
            }
        }

        public RemAccess.Status LongExpEnable(bool ena)
        {
            return OnControlThread(delegate
            {
                // Long exposure can only be switched while no capture runs.
                if (Busy) return RemAccess.Status.Error;
                longExpIndicatorButton.Checked = ena;
                return RemAccess.Status.OK;
            });
        }

        public RemAccess.Status LiveExp(double exp)
        {
            return OnControlThread(delegate
            {
                if (Busy) return RemAccess.Status.Error;
                liveExpClockDisplay.ExpTime = exp;
                // The change handler is called directly, so the new live exposure reaches the
                // imager when the panel is idle.
                liveExpClockDisplay_OnExposureChange(liveExpClockDisplay, null);
                return RemAccess.Status.OK;
            });
        }

        public RemAccess.Status LongExp(double exp)
        {
            return OnControlThread(delegate
            {
                if (Busy) return RemAccess.Status.Error;
                longExpClockDisplay.ExpTime = exp;
                return RemAccess.Status.OK;
            });
        }

        public RemAccess.Status Start()
        {
            return OnControlThread(delegate
            {
                if (Busy) return RemAccess.Status.Error;
                // The click handler does the work. An invalid name shows a message box on the
                // control's thread, and a failing process returns the camera to live.
                StartStopButton_Click(StartStopButton, EventArgs.Empty);
                // Success is judged by Busy, because each failed path in the click handler returns
                // without setting it.
                return Busy ? RemAccess.Status.OK : RemAccess.Status.Error;
            });
        }

        public RemAccess.Status Stop()
        {
            return OnControlThread(delegate
            {
                // Stopping an idle panel reports Error rather than running the teardown.
                if (!Busy) return RemAccess.Status.Error;
                CompleteImageingProcess();
                return RemAccess.Status.OK;
            });
        }
        #endregion
    }
}
