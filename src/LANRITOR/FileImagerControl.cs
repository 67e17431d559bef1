/*
 * Runs a list of image files through a chosen chain of image processors and saves the results. The
 * user adds files, picks an object preset from a combo box whose entries initImageProcess builds
 * once the manager is assigned, and presses Start. Starting prepares each processor of the preset,
 * appends a continuous saver, hands that list to the manager and the file names to the imager.
 * Filter status events are marshalled to the UI thread to show counts, elapsed time and quality,
 * while a background thread animates a busy bar. CompleteImageingProcess ends a run, restores the
 * controls and disposes the processors; the Start/Stop button text doubles as the run state.
 */
namespace LANRITOR
{
    using System;
    using System.Threading;
    using System.Drawing;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Crownwood.DotNetMagic.Common;
    using Crownwood.DotNetMagic.Controls;
    using System.IO;

    using Valvinex.Imager;
    using Valvinex.Imaging;
    using Valvinex.Controls;

    public class FileImagerControl : System.Windows.Forms.UserControl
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
        private ButtonWithStyle BrowseButton;
        private System.Windows.Forms.ListView fileListView;

        private System.DateTime imageStartTime;
        /// <summary>
        /// Filter whose image count, settle count and quality SaCLog shows; it is replaced whenever
        /// a preset containing a ShftAndComb is selected.
        /// </summary>
        ShftAndComb shiftAndCombFilter;
        Drizzle drizzleFilter;

        Valvinex.UserSettings settings;
        ImageProcessingCollection DSprocess;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private ButtonWithStyle removeButton;
        private System.Windows.Forms.Label currentImageNameLabel;
        SaveOptionsDialogBox SaveOptionsDlg;
        /// <summary>
        /// Only ever holds a FileImager, because the TheImager setter ignores any other kind of
        /// imager.
        /// </summary>
        FileImager theImager = null;

        private System.ComponentModel.Container components = null;

        public AImager TheImager
        {
            get { return theImager; }
            // Null and non-FileImager values are ignored and leave the current imager in place;
            // each accepted value subscribes the new-image handler again.
            set
            {
                if (value != null)
                    if (value is FileImager)
                    {
                        theImager = (FileImager)value;
                        theImager.InitImager("0");
                        theImager.OnNewImage += new AImager.ImageHandler(theImager_OnNewImage);
                    }
            }
        }
        ImageManagerControl theManager;
        public ImageManagerControl TheManager
        {
            get { return theManager; }
            // The first non-null assignment builds the presets, which read MainROI from the
            // manager, so the manager must be set before any preset is used; later assignments
            // only replace the reference.
            set
            {
                if (theManager == null && value != null)
                {
                    theManager = value;
                    initImageProcess();
                }
                else
                    theManager = value;
            }
        }
        /// <summary>
        /// Set true once a run has started and false by CompleteImageingProcess.
        /// </summary>
        public bool Busy;

        public FileImagerControl()
        {
            InitializeComponent();

            ImageProcessComboBox.SelectedIndexChanged += new EventHandler(ImageProcessComboBox_SelectedIndexChanged);
            ImageProcListBox.SelectedIndexChanged += new EventHandler(ImageProcListBox_SelectedIndexChanged);

            settings = new Valvinex.UserSettings();
            this.fileListView.SelectedIndexChanged += new EventHandler(this.fileListView_SelectedIndexChanged);
        }

        public void initImageProcess()
        {
            // Five presets are built: Drizzle, Terrestrial, Moon, Planet and Deep Sky; each is an
            // ImageProcessingCollection of control objects that expose their processor.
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
            drizzleFilter.OnProcessComplete += new Valvinex.Imaging.ProcessingCompleteHandler(drizzleFilter_OnProcessComplete);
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

            // Moon and Planet share this one tracking filter and its control, so a setting changed
            // under either preset applies to both.
            shiftAndCombFilter = new ShftAndComb(theManager.MainROI);
            shiftAndCombFilter.Quality = 50d;
            shiftAndCombFilter.Settle = 10;
            shiftAndCombFilter.OnStatus += new AImager.StatusHandler(this.SaCLog);
            shiftAndCombFilter.Name = "Align&Combine";
            shiftAndCombFilter.Track = true;
            shiftAndCombFilter.OnStatus += new AImager.StatusHandler(this.SaCLog);
            sac = new ShftAndCombControl(shiftAndCombFilter);
            iPC = new ImageProcessingCollection("Moon");
            iPC.Add(sac);
            iPC.Add(new KernelFilterControl(new Valvinex.Imaging.KernelFilter(Valvinex.Imaging.KernelFilter.filterType.Sketch, 10)));
            ImageProcessComboBox.Items.Add(iPC);

            iPC = new ImageProcessingCollection("Planet");
            iPC.Add(sac);
            iPC.Add(new KernelFilterControl(new Valvinex.Imaging.KernelFilter(Valvinex.Imaging.KernelFilter.filterType.EeeCancel, 10)));
            
            ImageProcessComboBox.Items.Add(iPC);

            // This Deep Sky filter is the one left in shiftAndCombFilter until the combo box
            // selection handler replaces it.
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

            SaveOptionsDlg = new SaveOptionsDialogBox();
            UpdateFileSaveInfo();

            // Restoring the saved selection fires the combo box handler subscribed in the
            // constructor, which rewrites the object name; the saved name is applied afterwards so
            // it wins.
            if (settings.ObjectSel < ImageProcessComboBox.Items.Count)
                ImageProcessComboBox.SelectedIndex = settings.ObjectSel;
            ObjNameTextBox.Text = settings.ObjectName;
            // Keeps the manager's file type in step with the save dialog's stored setting from the
            // start.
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
            this.fileListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.BrowseButton = new Crownwood.DotNetMagic.Controls.ButtonWithStyle();
            this.removeButton = new Crownwood.DotNetMagic.Controls.ButtonWithStyle();
            this.currentImageNameLabel = new System.Windows.Forms.Label();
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
            // fileListView
            // 
            this.fileListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.fileListView.Location = new System.Drawing.Point(96, 8);
            this.fileListView.Name = "fileListView";
            this.fileListView.Size = new System.Drawing.Size(232, 104);
            this.fileListView.TabIndex = 57;
            this.fileListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "File name";
            this.columnHeader1.Width = 228;
            // 
            // BrowseButton
            // 
            this.BrowseButton.BackColor = System.Drawing.Color.Gainsboro;
            this.BrowseButton.Location = new System.Drawing.Point(8, 8);
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.Size = new System.Drawing.Size(75, 23);
            this.BrowseButton.Style = Crownwood.DotNetMagic.Common.VisualStyle.IDE;
            this.BrowseButton.TabIndex = 58;
            this.BrowseButton.Text = "Add";
            this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            // 
            // removeButton
            // 
            this.removeButton.BackColor = System.Drawing.Color.Gainsboro;
            this.removeButton.Location = new System.Drawing.Point(8, 40);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(75, 23);
            this.removeButton.Style = Crownwood.DotNetMagic.Common.VisualStyle.IDE;
            this.removeButton.TabIndex = 59;
            this.removeButton.Text = "Remove";
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // currentImageNameLabel
            // 
            this.currentImageNameLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.currentImageNameLabel.Location = new System.Drawing.Point(360, 96);
            this.currentImageNameLabel.Name = "currentImageNameLabel";
            this.currentImageNameLabel.Size = new System.Drawing.Size(280, 23);
            this.currentImageNameLabel.TabIndex = 60;
            this.currentImageNameLabel.Text = "File Name";
            this.currentImageNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // FileImagerControl
            // 
            this.Controls.Add(this.currentImageNameLabel);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.BrowseButton);
            this.Controls.Add(this.fileListView);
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
            this.Name = "FileImagerControl";
            this.Size = new System.Drawing.Size(864, 120);
            this.ResumeLayout(false);

        }
        #endregion
        public void DisableControls() { }
        public void EnableControls() { }

        private void theImager_OnNewImage(object Imager, ImageEventArgs imageRef)
        {
            // A new image that arrives while the imager is no longer live and a run is in progress
            // ends that run.
            if (!theImager.Live && StartStopButton.Text != "Start")
                CompleteImageingProcess();
            currentImageNameLabel.Text = theImager.CurrentImageName;
        }

        private void SaCLog(string str)
        {
            SaCLog();
        }
        private delegate void SaCLogDelegate();
        /// <summary>
        /// Status events can arrive off the UI thread, so the call is re-posted with BeginInvoke
        /// and the labels are only touched on the control's own thread.
        /// </summary>
        private void SaCLog()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new SaCLogDelegate(SaCLog), new object[] { });
                return;
            }

            // Elapsed time is measured from imageStartTime, which StartStopButton_Click sets when
            // a run begins.
            TimeSpan t = DateTime.Now - imageStartTime;

            if (shiftAndCombFilter != null)
            {
                numImagesStatusLabel.Text = shiftAndCombFilter.ImageCount.ToString() + " Images " +  t.TotalSeconds.ToString("F0") + " Secs";
                // While the filter is still settling the label shows the remaining evaluation
                // count; after that it shows quality in at least two digits, so a quality of 7
                // reads 07% Qual.
                if (shiftAndCombFilter.SettleCnt > 0)
                    imageQualityStatusLabel.Text = String.Format("Eval:{0}", shiftAndCombFilter.SettleCnt.ToString());
                else
                    imageQualityStatusLabel.Text = shiftAndCombFilter.IQual.ToString("00") + "% Qual";
            }
        }

        private void BrowseButton_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog of = new OpenFileDialog();
            of.Filter = "All Image Files|*.bmp;*.jpg;*.tif;*.png;*.fit;*.fts";
            of.Multiselect = true;
            // With a single selected file it is added at once; with several, the first is held in
            // fixit and added after the rest, so selecting A, B and C lists B, C, A.
            bool add = false;
            string fixit = "";

            DialogResult res = DialogResult.Cancel;
            // If the dialog throws InvalidOperationException the message is shown, res stays
            // Cancel and nothing is added.
            try { res = of.ShowDialog(); }
            catch (System.InvalidOperationException ex) 
            { 
                MessageBox.Show(String.Format("{0}\nAdd files in smaller groups", ex.Message),"File Add Error");
            }

            if (res == DialogResult.OK)
            {
                if (of.FileNames.Length < 2) add = true;
                fileListView.BeginUpdate();
                foreach (string fn in of.FileNames)
                    if (add)
                        fileListView.Items.Add(new ListViewItem(fn));
                    else
                    {
                        fixit = fn; add = true;
                    }

                if (fixit.Length != 0)
                    fileListView.Items.Add(new ListViewItem(fixit));
                fileListView.EndUpdate();
            }
        }

        /// <summary>
        /// Trims trailing backslashes, hands the trimmed text back through the ref parameter, and
        /// reports the first invalid path character found, returning false.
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
            // The button text is the run state: "Start" means idle, and any start below leaves it
            // reading "Stop".
            if (StartStopButton.Text == "Start")
            {
                string dirPath = ObjNameTextBox.Text;

                if (!PathValid(ref dirPath))
                {
                    ObjNameTextBox.Focus();
                    return;
                }

                // make sure we have files to process
                if (fileListView.Items.Count == 0)
                    return;

                // StartStopButton_Click uses PathValid only as a yes or no test; the text box
                // value itself is stored and passed on.
                settings.ObjectName = ObjNameTextBox.Text;
                ArrayList iProcessCollection = new ArrayList();

                theManager.sacCent = null;

                // Each processor of the selected preset gets the manager's region and centre
                // before InitProcess; a non-zero result abandons the start with the button still
                // reading Start, while processors earlier in the list stay initialised.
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
                    if (igIP.IProc.InitProcess() != 0) return;
                    iProcessCollection.Add(igIP.IProc);
                }

                // The continuous saver is added after every listed processor and writes under the
                // object name in the file type chosen in the save dialog.
                ContinSave cs = new ContinSave(ObjNameTextBox.Text, SaveOptionsDlg.settings.FileType, true);
                iProcessCollection.Add(cs);

                theManager.CreateImageTab(ObjNameTextBox.Text,null);
                theManager.TakeImageProcessorList = iProcessCollection;
                StartStopButton.Text = "Stop";
                // The busy bar thread loops until the button text returns to Start, so
                // CompleteImageingProcess is what stops it.
                Thread busyThread = new Thread(new ThreadStart(this.RunBusyBar));
                busyThread.IsBackground = true;
                busyThread.Start();
                ImageProcessComboBox.Enabled = false;
                ObjNameTextBox.Enabled = false;
                DisableControls();

                {
                    // The list view text is copied into an array in display order, which becomes
                    // the imager's file list for the run.
                    string[] files = new string[fileListView.Items.Count];
                    for (int i = 0; i < fileListView.Items.Count; i++)
                        files[i] = fileListView.Items[i].Text;
                    theImager.FileList = files;
                    theImager.BeginImaging(true);
                }
                // Set after BeginImaging; the status handlers read it to show elapsed seconds.
                imageStartTime = DateTime.Now;
                Busy = true;
            }
            else if (StartStopButton.Text == "Stop")
            {
                CompleteImageingProcess();
            }
        }

        private void ImageProcessComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ImageProcessingCollection iPC = (ImageProcessingCollection) ImageProcessComboBox.SelectedItem;
            if (iPC != null)
            {
                // Rebuilds the processor list from the chosen preset and publishes any ShftAndComb
                // it finds to both this control and the manager, so status and tracking follow the
                // active preset.
                ImageProcListBox.Items.Clear();
                foreach (IGetIProc igIP in iPC)
                {
                    ImageProcListBox.Items.Add(igIP);
                    if (igIP.IProc is ShftAndComb)
                        shiftAndCombFilter = theManager.sac = (ShftAndComb)(igIP.IProc);

                }
                // Only the last path segment of the object name is replaced, so "scope\Moon"
                // becomes "scope\Planet" when Planet is chosen, while a name without a backslash
                // becomes just the preset name.
                if (ObjNameTextBox.Text.LastIndexOf('\\') == -1)
                    ObjNameTextBox.Text = iPC.Name;
                else
                    ObjNameTextBox.Text = ObjNameTextBox.Text.Substring(
                        0, ObjNameTextBox.Text.LastIndexOf('\\') + 1) + iPC.Name;
                // Selecting the first entry shows its settings panel through the list box handler;
                // a preset with no entries would make this assignment throw.
                ImageProcListBox.SelectedIndex = 0;
                settings.ObjectSel = ImageProcessComboBox.SelectedIndex;
            }
        }
        private UserControl lastCont = null;
        private void ImageProcListBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Only one processor control is visible at a time: the previous one is hidden before
            // the new one is moved into the panel and sized to fill it.
            if (lastCont != null)  lastCont.Visible = false;
            UserControl cont = (UserControl) ImageProcListBox.SelectedItem;
            if (cont == null) return;
            cont.Parent = ImageProcessControlPanel;
            cont.Location = new System.Drawing.Point(0, 0);
            cont.Size = ImageProcessControlPanel.Size;
            cont.Visible = true;
            lastCont = cont;
        }
        /// <summary>
        /// Runs on its own thread; the button and the bar are read and set on the control's thread,
        /// for as long as the control has its window.
        /// </summary>
        public  void RunBusyBar()
        {
            int i = busyProgressBar.Minimum;
            // Each read and write of a control goes through Invoke, so this background thread
            // waits on the UI thread every step; it also stops once the window handle is gone.
            while (IsHandleCreated && (string)Invoke(new Func<string>(() => StartStopButton.Text)) != "Start")
            {
                Invoke(new MethodInvoker(() => busyProgressBar.Value = i));
                i += busyProgressBar.Step;
                // With the defaults Minimum 0, Maximum 100 and Step 10 the bar shows 0, 10, up to
                // 100, then 110 exceeds the maximum and wraps back to 0.
                if (i > busyProgressBar.Maximum) i = busyProgressBar.Minimum;
                Thread.Sleep(200);
            }
            if (IsHandleCreated) Invoke(new MethodInvoker(() => busyProgressBar.Value = 0));
        }

        private void SaveOptionsButton_Click(object sender, System.EventArgs e)
        {
            // Whatever the dialog result, the label and the manager's file type are refreshed from
            // the dialog's settings.
            SaveOptionsDlg.ShowDialog();
            UpdateFileSaveInfo();
            TheManager.FileType = SaveOptionsDlg.settings.FileType; 
        }

        private void UpdateFileSaveInfo()
        {
            FileSaveInfoLabel.Text = String.Format("{0}\n{1}", SaveOptionsDlg.settings.FileType, SaveOptionsDlg.SaveTypeStr());
        }
        private delegate void CompleteImageingProcessDelegate();
        private void CompleteImageingProcess()
        {
            // Callers include filter and imager events, so the work is re-posted to the thread
            // that owns the manager's picture box before any control is changed.
            if (theManager.CurrentPictureBox.InvokeRequired)
            {
                theManager.CurrentPictureBox.BeginInvoke(
                    new CompleteImageingProcessDelegate(CompleteImageingProcess));
                return;
            }
            // Setting Start first also ends the busy bar loop in RunBusyBar.
            StartStopButton.Text = "Start";
            theImager.AbortImaging();
            theManager.StopTakingImage();
            theManager.sacCent = null;
            theManager.dontTouch = false;
            // Processors that implement IDisposable, the continuous saver among any such, are
            // disposed before the manager and imager lists are cleared.
            foreach (object o in theManager.TakeImageProcessorList)
                if (o is IDisposable)
                {
                    IDisposable d = (IDisposable) o;
                    d.Dispose();
                }
            theManager.TakeImageProcessorList = null;
            theImager.TheRawImageProcessorList = null;
            theImager.TheImageProcessorList = null;
            ImageProcessComboBox.Enabled = true;
            ObjNameTextBox.Enabled = true;
            EnableControls();
            Busy = false;
            UpdateFileSaveInfo();
        }
        private delegate void drizzleStatDelegate();
        private void drizzleFilter_OnStatus(string stat) {drizzleStat();}
        private void drizzleStat()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new drizzleStatDelegate(drizzleStat), new object[] { });
                return;
            }

            // Same marshalling and elapsed-time rule as SaCLog, with the drizzle filter's count
            // and quality and no settle stage.
            TimeSpan t = DateTime.Now - imageStartTime;
            if (drizzleFilter != null)
            {
                numImagesStatusLabel.Text = drizzleFilter.ImageCount.ToString() + " Images " + t.TotalSeconds.ToString("F0") + " Secs";
                imageQualityStatusLabel.Text = drizzleFilter.IQual.ToString() + "% Qual";
            }
        }
        private void fileListView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Picking a file in the list hands the imager a one-element list with the first
            // selected file and starts imaging it, without changing the Start/Stop state.
            if (fileListView.SelectedIndices.Count == 0) return;
            string [] str = new string [1];
            int sel = fileListView.SelectedIndices[0];
            str[0] = fileListView.Items[sel].Text;
            theImager.FileList = str;
            theImager.BeginImaging(true);
        }

        private void removeButton_Click(object sender, System.EventArgs e)
        {
            // Only the selected entries are removed; the rest keep their order.
            if (fileListView.SelectedIndices.Count == 0) return;
            foreach (ListViewItem lvi in fileListView.SelectedItems)
                fileListView.Items.Remove(lvi);
        }

        /// <summary>
        /// When the drizzle processor reports it is done, the run is ended the same way as pressing
        /// Stop.
        /// </summary>
        private void drizzleFilter_OnProcessComplete(object source, ImageEventArgs e)
        {
            CompleteImageingProcess();
        }
    }
}
