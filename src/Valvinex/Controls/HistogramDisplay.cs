/*
 * Shows the intensity histogram of the latest image and sets the low and high stretch limits
 * written onto it, by track bar, numeric box or automatic contrast. ProcessImage stores the image
 * and fills the Histogram counts; CheckAutoStretch picks limits from them, and ChangeControlValues
 * clamps the limits to 0..MaxIntensity and copies them to the controls and the image. User edits
 * update loStretchNum, hiStretchNum and the image, then raise OnRedisplay. Painting draws the
 * counts through an off-screen bitmap onto the panel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Valvinex.Imaging;
using Valvinex.Imager;

namespace Valvinex.Controls {
	public class HistogramDisplay : System.Windows.Forms.UserControl, IImageProcessable {
		public event RedisplayImageHandler OnRedisplay;
		public event ProcessingCompleteHandler OnProcessComplete;
		public event AImager.StatusHandler OnStatus;

	

        private ValvinexImage theImage;
		private Histogram histoBoy;
		private System.Windows.Forms.Label HistorgramLabel;
		private System.Windows.Forms.Label PeakCount;
		private System.Windows.Forms.TrackBar LoStretch;
		private System.Windows.Forms.TrackBar HiStretch;
        private System.Windows.Forms.Panel histogramPanel;
		private System.Windows.Forms.CheckBox AutoStretchCheckbox;
        private System.Windows.Forms.Label MaxIntensity;
        private System.Windows.Forms.NumericUpDown Minimum;
        private System.Windows.Forms.NumericUpDown Maximum;
		private Bitmap offScreenBmp;
        private System.Windows.Forms.Label MinIntensity;
		private NumericUpDown autoStretchUpDown;
		private Label label1;
		private NumericUpDown gammaUpDown;
		private Graphics offScreenGfx;
		/// <summary>
		/// Current limits; ChangeControlValues keeps the controls and the image's LoStretch and
		/// HiStretch equal to these.
		/// </summary>
		private int loStretchNum = 0;
		private int hiStretchNum = 0;
		// Required designer variable.
		private System.ComponentModel.Container components = null;
		private int theMax = UInt16.MaxValue;
		private int theMin = 0;
		private ROI theROI;
		/// <summary>
		/// Pixels to cut below the low and above the high limit; set by CheckAutoStretch and on a
		/// manual scroll.
		/// </summary>
		private int loCount=0;
		private int hiCount=0;
		private bool autoChanging=false;
		private delegate void ChangeControlValuesDelegate();

		public ValvinexImage LastImage{
			get{
				return theImage;
			}
		}

		public HistogramDisplay()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.histoBoy = new Histogram();
			this.theImage = null;
            this.LoStretch.Scroll += new EventHandler(this.trackBar_Scroll);
            this.HiStretch.Scroll += new EventHandler(this.trackBar_Scroll);
			this.AutoStretchCheckbox.CheckedChanged += new EventHandler(CheckChangedHandler);
			this.HiStretch.Value = this.hiStretchNum = this.HiStretch.Maximum;
			this.Maximum.Value = 	this.HiStretch.Maximum;
			// add double buffer to panel
			offScreenBmp = new Bitmap(histogramPanel.Width, histogramPanel.Height);
			// The bitmap is sized to the panel once, here; OnPaint draws into it and copies it out
			// whole.
			offScreenGfx = Graphics.FromImage(offScreenBmp);
			// Pressing the mouse on any manual limit control turns auto contrast off, so later
			// automatic passes leave the hand-set limits alone.
			this.LoStretch.MouseDown += new MouseEventHandler(this.CancelAutoStretch);
			this.HiStretch.MouseDown += new MouseEventHandler(this.CancelAutoStretch);
			this.Minimum.MouseDown += new MouseEventHandler(this.CancelAutoStretch);
			this.Maximum.MouseDown += new MouseEventHandler(this.CancelAutoStretch);
		}

		#region event handlers
		private   void CheckChangedHandler(object sender, System.EventArgs e)		
		{
			Invalidate(false);
		}

        private void reDisplayImage() {
            if (theImage != null && OnRedisplay != null) {
                ImageEventArgs ie = new ImageEventArgs(theImage);
                OnRedisplay(this, ie);
            }
        }

		#endregion

		public int LoStretchNum{
			get{
				return this.loStretchNum;
			}
			// Goes through ChangeControlValues, which clamps the value and copies it to the
			// controls and image.
			set{
				this.loStretchNum = value;
				ChangeControlValues();
			}
		}

		public int HiStretchNum{
			get{
				return this.hiStretchNum;
			}
			set{
				this.hiStretchNum = value;
				ChangeControlValues();
			}
		}

		public bool AutoStretch{
			get{
				return this.AutoStretchCheckbox.Checked;
			}
			set{
				this.AutoStretchCheckbox.Checked = value;
				CheckAutoStretch();
				reDisplayImage();
			}
		}

		public int AutoStretchValue{
			get{
				return (int)this.autoStretchUpDown.Value;
			}
			set{
				this.autoStretchUpDown.Value = value;
				CheckAutoStretch();
				reDisplayImage();
			}
		}

		/// <summary>
		/// Shared by both track bars. Setting the numeric box also fires its ValueChanged handler,
		/// which writes the limit again and redisplays.
		/// </summary>
		private void trackBar_Scroll(object sender, System.EventArgs e) {
			TrackBar tb = (TrackBar) sender;
			if(tb == LoStretch) {
				Minimum.Value = this.LoStretchNum = LoStretch.Value;
				if(theImage != null){ theImage.LoStretch = LoStretch.Value;}
				int i=0;
				// Sums bins 1 up to the limit minus one, leaving out bin 0: with the limit at 3,
				// loCount is MonoTable[1] + MonoTable[2].
				for(int j=1;j<this.LoStretchNum;j++){
					i=i+this.histoBoy.MonoTable[j];
				}
				this.loCount = i;
			} else {
				this.Maximum.Value = this.HiStretchNum = HiStretch.Value;
				if(theImage != null) theImage.HiStretch = HiStretch.Value;
				int i=0;
				// Sums bins strictly above the high limit: with 256 bins and the limit at 250,
				// bins 251 to 255.
				for(int j = this.histoBoy.MonoTable.Length - 1;j>this.HiStretchNum;j--){
					i=i+this.histoBoy.MonoTable[j];
				}
				this.hiCount = i;
			}
			reDisplayImage();

		}



		#region code for the designer
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				offScreenGfx.Dispose();
				offScreenBmp.Dispose();
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.HistorgramLabel = new System.Windows.Forms.Label();
			this.PeakCount = new System.Windows.Forms.Label();
			this.LoStretch = new System.Windows.Forms.TrackBar();
			this.HiStretch = new System.Windows.Forms.TrackBar();
			this.histogramPanel = new System.Windows.Forms.Panel();
			this.AutoStretchCheckbox = new System.Windows.Forms.CheckBox();
			this.MaxIntensity = new System.Windows.Forms.Label();
			this.Minimum = new System.Windows.Forms.NumericUpDown();
			this.Maximum = new System.Windows.Forms.NumericUpDown();
			this.MinIntensity = new System.Windows.Forms.Label();
			this.autoStretchUpDown = new System.Windows.Forms.NumericUpDown();
			this.gammaUpDown = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.LoStretch)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.HiStretch)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.Minimum)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.Maximum)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.autoStretchUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gammaUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// HistorgramLabel
			// 
			this.HistorgramLabel.Location = new System.Drawing.Point(0, 0);
			this.HistorgramLabel.Name = "HistorgramLabel";
			this.HistorgramLabel.Size = new System.Drawing.Size(72, 24);
			this.HistorgramLabel.TabIndex = 1;
			this.HistorgramLabel.Text = "Histogram";
			this.HistorgramLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// PeakCount
			// 
			this.PeakCount.Location = new System.Drawing.Point(80, 0);
			this.PeakCount.Name = "PeakCount";
			this.PeakCount.Size = new System.Drawing.Size(56, 24);
			this.PeakCount.TabIndex = 2;
			this.PeakCount.Text = "999999";
			this.PeakCount.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// LoStretch
			// 
			this.LoStretch.AutoSize = false;
			this.LoStretch.BackColor = System.Drawing.SystemColors.ControlText;
			this.LoStretch.Location = new System.Drawing.Point(0, 120);
			this.LoStretch.Maximum = 255;
			this.LoStretch.Name = "LoStretch";
			this.LoStretch.Size = new System.Drawing.Size(136, 16);
			this.LoStretch.TabIndex = 3;
			this.LoStretch.TickStyle = System.Windows.Forms.TickStyle.None;
			this.LoStretch.Scroll += new System.EventHandler(this.LoStretch_Scroll);
			// 
			// HiStretch
			// 
			this.HiStretch.AutoSize = false;
			this.HiStretch.BackColor = System.Drawing.SystemColors.HighlightText;
			this.HiStretch.Location = new System.Drawing.Point(0, 136);
			this.HiStretch.Maximum = 255;
			this.HiStretch.Name = "HiStretch";
			this.HiStretch.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.HiStretch.Size = new System.Drawing.Size(136, 16);
			this.HiStretch.TabIndex = 4;
			this.HiStretch.TickStyle = System.Windows.Forms.TickStyle.None;
			this.HiStretch.Value = 255;
			// 
			// histogramPanel
			// 
			this.histogramPanel.BackColor = System.Drawing.SystemColors.GrayText;
			this.histogramPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.histogramPanel.ForeColor = System.Drawing.SystemColors.InfoText;
			this.histogramPanel.Location = new System.Drawing.Point(8, 24);
			this.histogramPanel.Name = "histogramPanel";
			this.histogramPanel.Size = new System.Drawing.Size(120, 72);
			this.histogramPanel.TabIndex = 7;
			// 
			// AutoStretchCheckbox
			// 
			this.AutoStretchCheckbox.Checked = true;
			this.AutoStretchCheckbox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.AutoStretchCheckbox.Location = new System.Drawing.Point(8, 176);
			this.AutoStretchCheckbox.Name = "AutoStretchCheckbox";
			this.AutoStretchCheckbox.Size = new System.Drawing.Size(72, 32);
			this.AutoStretchCheckbox.TabIndex = 8;
			this.AutoStretchCheckbox.Text = "Auto Contrast";
			this.AutoStretchCheckbox.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.AutoStretchCheckbox.CheckedChanged += new System.EventHandler(this.AutoStretchCheckbox_CheckedChanged);
			// 
			// MaxIntensity
			// 
			this.MaxIntensity.Location = new System.Drawing.Point(72, 104);
			this.MaxIntensity.Name = "MaxIntensity";
			this.MaxIntensity.Size = new System.Drawing.Size(56, 16);
			this.MaxIntensity.TabIndex = 9;
			this.MaxIntensity.Text = "65535";
			this.MaxIntensity.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// Minimum
			// 
			this.Minimum.Location = new System.Drawing.Point(8, 152);
			this.Minimum.Maximum = new System.Decimal(new int[] {
																	255,
																	0,
																	0,
																	0});
			this.Minimum.Name = "Minimum";
			this.Minimum.Size = new System.Drawing.Size(56, 20);
			this.Minimum.TabIndex = 10;
			this.Minimum.ValueChanged += new System.EventHandler(this.Minimum_ValueChanged);
			// 
			// Maximum
			// 
			this.Maximum.Location = new System.Drawing.Point(72, 152);
			this.Maximum.Maximum = new System.Decimal(new int[] {
																	255,
																	0,
																	0,
																	0});
			this.Maximum.Name = "Maximum";
			this.Maximum.Size = new System.Drawing.Size(56, 20);
			this.Maximum.TabIndex = 11;
			this.Maximum.Value = new System.Decimal(new int[] {
																  255,
																  0,
																  0,
																  0});
			this.Maximum.ValueChanged += new System.EventHandler(this.Maximum_ValueChanged);
			// 
			// MinIntensity
			// 
			this.MinIntensity.Location = new System.Drawing.Point(8, 104);
			this.MinIntensity.Name = "MinIntensity";
			this.MinIntensity.Size = new System.Drawing.Size(48, 16);
			this.MinIntensity.TabIndex = 13;
			this.MinIntensity.Text = "0";
			this.MinIntensity.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// autoStretchUpDown
			// 
			this.autoStretchUpDown.Location = new System.Drawing.Point(8, 208);
			this.autoStretchUpDown.Maximum = new System.Decimal(new int[] {
																			  10,
																			  0,
																			  0,
																			  0});
			this.autoStretchUpDown.Minimum = new System.Decimal(new int[] {
																			  1,
																			  0,
																			  0,
																			  0});
			this.autoStretchUpDown.Name = "autoStretchUpDown";
			this.autoStretchUpDown.Size = new System.Drawing.Size(56, 20);
			this.autoStretchUpDown.TabIndex = 14;
			this.autoStretchUpDown.Value = new System.Decimal(new int[] {
																			1,
																			0,
																			0,
																			0});
			this.autoStretchUpDown.ValueChanged += new System.EventHandler(this.autoStretchUpDown_ValueChanged);
			// 
			// gammaUpDown
			// 
			this.gammaUpDown.Location = new System.Drawing.Point(72, 208);
			this.gammaUpDown.Maximum = new System.Decimal(new int[] {
																		50,
																		0,
																		0,
																		0});
			this.gammaUpDown.Minimum = new System.Decimal(new int[] {
																		1,
																		0,
																		0,
																		0});
			this.gammaUpDown.Name = "gammaUpDown";
			this.gammaUpDown.Size = new System.Drawing.Size(56, 20);
			this.gammaUpDown.TabIndex = 15;
			this.gammaUpDown.Value = new System.Decimal(new int[] {
																	  1,
																	  0,
																	  0,
																	  0});
			this.gammaUpDown.ValueChanged += new System.EventHandler(this.gammaUpDown_ValueChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(72, 176);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 32);
			this.label1.TabIndex = 16;
			this.label1.Text = "Shadow Enhance";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// HistogramDisplay
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.gammaUpDown);
			this.Controls.Add(this.autoStretchUpDown);
			this.Controls.Add(this.MinIntensity);
			this.Controls.Add(this.Maximum);
			this.Controls.Add(this.Minimum);
			this.Controls.Add(this.MaxIntensity);
			this.Controls.Add(this.AutoStretchCheckbox);
			this.Controls.Add(this.histogramPanel);
			this.Controls.Add(this.HiStretch);
			this.Controls.Add(this.LoStretch);
			this.Controls.Add(this.HistorgramLabel);
			this.Controls.Add(this.PeakCount);
			this.Location = new System.Drawing.Point(0, 24);
			this.Name = "HistogramDisplay";
			this.Size = new System.Drawing.Size(136, 232);
			((System.ComponentModel.ISupportInitialize)(this.LoStretch)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.HiStretch)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.Minimum)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.Maximum)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.autoStretchUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gammaUpDown)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		public int TheMax{
			get{
				return this.theMax;
			}
			// Values of 254 or less are ignored; ChangeControlValues replaces theMax with the
			// image's MaxIntensity anyway.
			set{
				if(value >254){
					this.theMax = value;
				}
			}
		}

		public int TheMin{
			get{
				return this.theMin;
			}
			set{
				this.theMin = value;
			}
		}

		/// <summary>
		/// From another thread this only queues itself on the UI thread with BeginInvoke and
		/// returns before any control changes.
		/// </summary>
		private void ChangeControlValues(){
            if (InvokeRequired) {
                BeginInvoke(new ChangeControlValuesDelegate(ChangeControlValues));
            } else {
                try {
                    if (this.theImage != null) {
                        this.theMax = this.theImage.MaxIntensity;
                        this.theMin = 0;
                    }
                    if (this.loStretchNum < this.theMin) {
                        this.loStretchNum = this.theMin;
                    } else if (this.loStretchNum > this.theMax) {
                        this.loStretchNum = this.theMax;
                    }
                    if (this.hiStretchNum > this.theMax) {
                        this.hiStretchNum = this.theMax;
                    } else if (this.hiStretchNum < this.theMin) {
                        this.hiStretchNum = this.theMin;
                    }
                    // Changing the ranges below can clamp a control's Value and fire its
                    // ValueChanged handler, which writes back through LoStretchNum or
                    // HiStretchNum; the saved pair restores the limits.
                    int savehi = this.hiStretchNum;
                    int savelo = loStretchNum;
                    this.SuspendLayout();
                    this.Minimum.Maximum = this.Maximum.Maximum = this.LoStretch.Maximum = this.HiStretch.Maximum = this.theMax;
                    this.Minimum.Minimum = this.Maximum.Minimum = this.LoStretch.Minimum = this.HiStretch.Minimum = this.theMin;
                    this.Minimum.Value = this.LoStretch.Value = loStretchNum = savelo;
                    this.Maximum.Value = this.HiStretch.Value = hiStretchNum = savehi;
                    // Spin step grows with the range by integer division: 255 gives 1, 65535 gives
                    // 51.
                    this.Minimum.Increment = this.Maximum.Increment = theMax / 1300 + 1;
                    this.ResumeLayout(true);
                    if (this.theImage != null) {
                        this.theImage.HiStretch = hiStretchNum;
                        this.theImage.LoStretch = loStretchNum;
                    }
                } catch(Exception) {
                }
            }
        }


		public int InitProcess(){
			this.theImage = null;
			return 0;
		}

		public void ProcessImage(ref ValvinexImage image, ROI roi){
			this.theImage = image;	
			this.theROI = roi;	
			runImage();
		}

		private void runImage(){
			if(theImage != null){
				// Counts first, since CheckAutoStretch and OnPaint read them; the null box counts
				// the whole image rather than the stored one.
				this.histoBoy.ProcessImage(ref theImage, null);;
			
				theImage.AutoStretch = AutoStretchCheckbox.Checked;
				theImage.AutoStretchVal = (int)autoStretchUpDown.Value;
				// The box's 1..50 becomes a gamma of 1.0..5.9, so 11 gives 2.0.
				theImage.Gamma = 1.0 + (((double)gammaUpDown.Value - 1.0) * 0.1);
				CheckAutoStretch();
				theImage.LoStretch = LoStretchNum;
				theImage.HiStretch = HiStretchNum;
				ChangeControlValues();
			}
			Invalidate(false);
		}

		// Auto size the stretch based on the histogram
		protected void CheckAutoStretch(){
			// Limits are chosen so about loCount pixels lie below and hiCount above them; for a
			// 640x480 image, strength 10 cuts npix/20 = 15360 at each end.
			int npix = 640*480;
			if(this.LastImage != null){
				npix = this.LastImage.Width * this.LastImage.Height;
			}
			if(AutoStretchCheckbox.Checked && theImage != null){
				// Strengths 5 to 10 cut a twentieth of the pixels at the dark end, 1 to 4 only
				// 100; the bright-end cut runs from 100 at strength 1 to npix/20 at 10.
				switch((int)autoStretchUpDown.Value){
					case 10:
						this.loCount = npix/20;
						this.hiCount = npix/20;
						break;
					case 9:
						this.loCount = npix/20;
						this.hiCount = npix/30;
						break;
					case 8:
						this.loCount = npix/20;
						this.hiCount = npix/40;
						break;
					case 7:
						this.loCount = npix/20;
						this.hiCount = npix/60;
						break;
					case 6:
						this.loCount = npix/20;
						this.hiCount = npix/80;
						break;
					case 5:
						this.loCount = npix/20;
						this.hiCount = 1600;
						break;
					case 4:
						this.loCount = 100;
						this.hiCount = 800;
						break;
					case 3:
						this.loCount = 100;
						this.hiCount = 400;
						break;
					case 2:
						this.loCount = 100;
						this.hiCount = 200;
						break;
					case 1:
						this.loCount = 100;
						this.hiCount = 100;
						break;
				}
				int j = 0;
				// Walks up from bin 1 to the first bin where the running total passes loCount:
				// counts 50, 30, 40 in bins 1 to 3 with loCount 100 give totals 50, 80, 120, so
				// the limit is 3. If it never passes, the limit is unchanged.
				for(int i = 1;i<this.histoBoy.MonoTable.Length;i++){
					j=j+this.histoBoy.MonoTable[i];
					if(j>loCount){
						this.LoStretchNum = i;
						break;
					}
				}
				j = 0;
				for(int i = this.histoBoy.MonoTable.Length - 1;i>0;i--){
					j=j+this.histoBoy.MonoTable[i];
					if(j>hiCount){
						this.HiStretchNum = i;					
						break;
					}
				}
				// fail safety check
				if(this.LoStretchNum < histoBoy.MinMonoTableValue) this.LoStretchNum = histoBoy.MinMonoTableValue;
				if(this.HiStretchNum > histoBoy.MaxMonoTableValue) this.HiStretchNum = histoBoy.MaxMonoTableValue;

				ChangeControlValues();
			}
		
		}	


		/// <summary>
		/// Draws on the panel through its own Graphics, not the paint arguments, building the
		/// picture off screen first.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pea){
			Graphics graph = this.histogramPanel.CreateGraphics();
			if (theImage != null) {
				offScreenGfx.Clear(SystemColors.GrayText);
				bool logScale = true;
				int[] tb = histoBoy.MonoTable;
				Pen thePen = new Pen(SystemColors.InfoText);
				Rectangle clientRect = histogramPanel.ClientRectangle;
				this.PeakCount.Text = histoBoy.MaxSlotValue.ToString();
				this.MaxIntensity.Text = theMax.ToString();
				this.MinIntensity.Text = theMin.ToString();
				// Log scale: lim maps log10 of the peak count to the panel height, so the peak
				// bar's row comes out negative and is clamped to 0, the top.
				double lim = (clientRect.Bottom) / (logScale ? Math.Log10(histoBoy.MaxSlotValue) : (double)histoBoy.MaxSlotValue);
				// Intensities per column: with theMin 0, theMax 255 and a 116-pixel client width,
				// skip is about 2.198, so column 50 shows bin 109.
				double skip = (double)(theMax - theMin) / (double)clientRect.Right;
				int last = this.theMax;
				int r = 0;
				double track = 0;
				for (int i = 0; i < clientRect.Right; i++) {
					int j = (int)(i * skip) + theMin;
					// Repeats of an empty bin draw nothing; repeats of a filled bin redraw the
					// previous height, so one bin can span several columns.
					if (j == last && track == 0) continue;
					if (j >= tb.Length) continue;
					if (j != last) {
						last = j;
						track = tb[j];
						// When a bin spans more than one column, steps back through lower bins
						// keeping the largest count.
						while (skip < 1.0 && j != 0 && (j - theMin) * skip > (double)i -1) {
							j = j - 1;
							if(tb[j]>track) track = tb[j];
						}
						if (track == 0) continue;
						r = (clientRect.Bottom) - 2 - (int)(Math.Log10(track) * lim);
					}
					if (r < 0) r = 0;
					// Black for bins below the image's low limit, white above its high limit,
					// green between.
					if (j < theImage.LoStretch) {
						offScreenGfx.DrawLine(Pens.Black, i, clientRect.Bottom, i, r);
					} else if (j > theImage.HiStretch) {
						offScreenGfx.DrawLine(Pens.White, i, clientRect.Bottom, i, r);
					} else {
						offScreenGfx.DrawLine(Pens.Green, i, clientRect.Bottom, i, r);
					}
				}
				thePen.Dispose();
				graph.DrawImageUnscaled(offScreenBmp, 0, 0);
			} else {
				graph.Clear(SystemColors.GrayText);
			}
			graph.Dispose();
		}

		private void Minimum_ValueChanged(object sender, System.EventArgs e) {
			NumericUpDown thisUpDown = (NumericUpDown) sender;
			this.LoStretch.Value = this.LoStretchNum = (int) thisUpDown.Value;
			if(theImage != null) {
                this.theImage.LoStretch = (int) thisUpDown.Value;
                reDisplayImage();
            }
		}

		private void Maximum_ValueChanged(object sender, System.EventArgs e) {
			NumericUpDown thisUpDown = (NumericUpDown) sender;
			this.HiStretch.Value = this.HiStretchNum = (int) thisUpDown.Value;
			if(theImage != null) {
                this.theImage.HiStretch = (int) thisUpDown.Value;
                reDisplayImage();
			}
		}

		private void ROICheck_CheckedChanged(object sender, System.EventArgs e) {
			runImage();
			Invalidate(false);
		}

		/// <summary>
		/// Unchecking only stops CheckAutoStretch from acting; the limits it last chose stay.
		/// </summary>
		private void AutoStretchCheckbox_CheckedChanged(object sender, System.EventArgs e) {
			CheckAutoStretch();
			if(theImage != null) {
                this.theImage.AutoStretch = this.AutoStretchCheckbox.Checked;
                reDisplayImage();
            }
		}

		private void LoStretch_Scroll(object sender, System.EventArgs e) {

		}

		/// <summary>
		/// Choosing a strength always switches auto contrast on. That change can also fire
		/// AutoStretchCheckbox_CheckedChanged.
		/// </summary>
		private void autoStretchUpDown_ValueChanged(object sender, System.EventArgs e) {
			this.AutoStretchCheckbox.Checked = true;
			CheckAutoStretch();
			if(theImage != null) {
                this.theImage.AutoStretchVal = (int)autoStretchUpDown.Value;
                reDisplayImage();
            }
		}

		/// <summary>
		/// The box's 1..50 maps to 1.0..5.9; the setter inverts this, so 2.0 sets the box to about
		/// 11. Values outside 1.0..5.9 fall outside the box range, which NumericUpDown rejects with
		/// an exception.
		/// </summary>
		public double Gamma{
			get{
				return 1.0 + (((double)this.gammaUpDown.Value-1.0)*0.1);
			}
			set{
				this.gammaUpDown.Value = (decimal)((value-0.9)/0.1);
			}
		}

		private void gammaUpDown_ValueChanged(object sender, System.EventArgs e) {
			if(theImage != null) {
				this.theImage.Gamma = 1.0 + (((double)this.gammaUpDown.Value-1.0)*0.1);
                reDisplayImage();
            }
		}

		/// <summary>
		/// If the box was checked, clearing it fires both CheckedChanged handlers, which clear the
		/// image's AutoStretch flag and redisplay.
		/// </summary>
		private void CancelAutoStretch(object sender, MouseEventArgs e) {
			this.AutoStretchCheckbox.Checked = false;		
		}


    }
}
