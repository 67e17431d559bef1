/*
 * A user control that shows pixel statistics and the centroid of an image within a rectangular
 * region, and lets the user edit that region in four numeric boxes. ProcessImage copies the given
 * region into the boxes, keeps the region and image, runs Stats and Centroid on them and writes
 * the results into the read-only text box. After that, any edit to a box, whether typed or made
 * through SetXY or SetWH, writes into the kept region object and raises OnRedisplay with the kept
 * image so a host can redraw it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Valvinex.Imaging;
using Valvinex.Imager;

namespace Valvinex.Controls
{
	/// <summary>
	/// Summary description for StatsDisplay.
	/// </summary>
	public class StatsDisplay : System.Windows.Forms.UserControl, Valvinex.Imaging.IImageProcessable
	{
		/// <summary>
		/// One Stats instance serves every call; its MaxValue, MinValue, Avg and StdDev are read
		/// right after its ProcessImage call.
		/// </summary>
		private Valvinex.Imaging.Stats statBoy;
		private Valvinex.Imaging.Centroid centroidBoy;
		private System.Windows.Forms.TextBox dataText;
		private System.Windows.Forms.NumericUpDown roiX;
		private System.Windows.Forms.NumericUpDown roiY;
		private System.Windows.Forms.NumericUpDown roiW;
		private System.Windows.Forms.NumericUpDown roiH;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Image from the last ProcessImage call, sent with redisplay events and exposed as
		/// LastImage.
		/// </summary>
		private Valvinex.Imaging.ValvinexImage curImage;
		public ValvinexImage LastImage
		{
			get{return curImage;}
		}
		public event Valvinex.Imaging.RedisplayImageHandler OnRedisplay;
		public event Valvinex.Imaging.ProcessingCompleteHandler OnProcessComplete;
		public event Valvinex.Imager.AImager.StatusHandler OnStatus;
		/// <summary>
		/// The region the boxes edit. It is null before the first call, while the boxes are synced,
		/// and whenever ProcessImage got no region.
		/// </summary>
		private Valvinex.Imaging.ROI curROI;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public StatsDisplay()
		{
			// This call is required by the Designer.
			InitializeComponent();
			statBoy = new Valvinex.Imaging.Stats();
			centroidBoy = new Valvinex.Imaging.Centroid();
		}
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region IImageProcessable Members

		public int InitProcess()
		{
			return 0;
		}

		public void ProcessImage(ref Valvinex.Imaging.ValvinexImage image, Valvinex.Imaging.ROI roi)
		{
			// curROI is cleared while the boxes are synced, so their change handlers find it null.
			// They then neither write partial values into the region nor ask for redisplays.
			curROI = null;
			if (roi!= null)
			{
				// Each coordinate must lie between 0 and 65536, or the assignment throws.
				if (roiH.Value != roi.YSize) roiH.Value = roi.YSize;
				if (roiW.Value != roi.XSize) roiW.Value = roi.XSize;
				if (roiX.Value != roi.XMin) roiX.Value = roi.XMin;
				if (roiY.Value != roi.YMin) roiY.Value = roi.YMin;
			}
			// From here on, edits in the boxes write straight into this ROI object.
			curROI = roi;
			curImage = image;
			if (image != null)
			{
				// Without a region both work on the whole image.
				statBoy.ProcessImage(ref image, roi);
				centroidBoy.ProcessImage(ref image, roi);
				// With no region, a full-frame ROI is built for the text only. For a 640 by 480
				// image it starts at 0,0 and is 640 wide and 480 high.
				ROI r = roi;
				if (r == null)
					r = new ROI(0, 0, image.Width, image.Height, image.Width, image.Height);
				// Area shows the region through its ToString. Diagonal is rounded to a whole
				// number; Avg, Std Dev and both centroids are shown to two decimals.
				dataText.Text = string.Format("Area\t{0}\r\nDiagonal\t{1:N0}\r\nPixels\t{2}\r\nMax\t{3}\r\nMin\t{4}\r\nAvg\t{5:N2}" +
					"\r\nStd Dev\t{6:N2}\r\nX Cent\t{7:N2}\r\nY Cent\t{8:N2}", 
					r, r.Diag, r.NumPix, statBoy.MaxValue, statBoy.MinValue, statBoy.Avg, statBoy.StdDev, 
					centroidBoy.XCentroid, centroidBoy.YCentroid);
			}
			else
				dataText.Text = "No Image";
		}

		public void SetXY(int X, int Y)
		{
			// When a region is set, each write changes it and asks for a redisplay, so one call
			// can cause two redisplays.
			roiX.Value = X;
			roiY.Value = Y;
		}
		/// <summary>
		/// Width is written before height. With a region set, each write raises its own redisplay,
		/// as in SetXY.
		/// </summary>
		public void SetWH(int W, int H)
		{
			roiW.Value = W;
			roiH.Value = H;
		}

		#endregion
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.dataText = new System.Windows.Forms.TextBox();
			this.roiX = new System.Windows.Forms.NumericUpDown();
			this.roiY = new System.Windows.Forms.NumericUpDown();
			this.roiW = new System.Windows.Forms.NumericUpDown();
			this.roiH = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.roiX)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.roiY)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.roiW)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.roiH)).BeginInit();
			this.SuspendLayout();
			// 
			// dataText
			// 
			this.dataText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.dataText.Location = new System.Drawing.Point(8, 56);
			this.dataText.Multiline = true;
			this.dataText.Name = "dataText";
			this.dataText.ReadOnly = true;
			this.dataText.Size = new System.Drawing.Size(240, 160);
			this.dataText.TabIndex = 0;
			this.dataText.Text = "the data";
			// 
			// roiX
			// 
			this.roiX.Location = new System.Drawing.Point(16, 24);
			this.roiX.Maximum = new System.Decimal(new int[] {
																 65536,
																 0,
																 0,
																 0});
			this.roiX.Name = "roiX";
			this.roiX.Size = new System.Drawing.Size(48, 20);
			this.roiX.TabIndex = 1;
			this.roiX.ValueChanged += new System.EventHandler(this.roiX_ValueChanged);
			// 
			// roiY
			// 
			this.roiY.Location = new System.Drawing.Point(72, 24);
			this.roiY.Maximum = new System.Decimal(new int[] {
																 65536,
																 0,
																 0,
																 0});
			this.roiY.Name = "roiY";
			this.roiY.Size = new System.Drawing.Size(48, 20);
			this.roiY.TabIndex = 2;
			this.roiY.ValueChanged += new System.EventHandler(this.roiY_ValueChanged);
			// 
			// roiW
			// 
			this.roiW.Location = new System.Drawing.Point(128, 24);
			this.roiW.Maximum = new System.Decimal(new int[] {
																 65536,
																 0,
																 0,
																 0});
			this.roiW.Name = "roiW";
			this.roiW.Size = new System.Drawing.Size(48, 20);
			this.roiW.TabIndex = 3;
			this.roiW.ValueChanged += new System.EventHandler(this.roiW_ValueChanged);
			// 
			// roiH
			// 
			this.roiH.Location = new System.Drawing.Point(184, 24);
			this.roiH.Maximum = new System.Decimal(new int[] {
																 65536,
																 0,
																 0,
																 0});
			this.roiH.Name = "roiH";
			this.roiH.Size = new System.Drawing.Size(48, 20);
			this.roiH.TabIndex = 4;
			this.roiH.ValueChanged += new System.EventHandler(this.roiH_ValueChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(232, 16);
			this.label1.TabIndex = 5;
			this.label1.Text = "ROI: X              Y                W                H";
			// 
			// StatsDisplay
			// 
			this.Controls.Add(this.label1);
			this.Controls.Add(this.roiH);
			this.Controls.Add(this.roiW);
			this.Controls.Add(this.roiY);
			this.Controls.Add(this.roiX);
			this.Controls.Add(this.dataText);
			this.Name = "StatsDisplay";
			this.Size = new System.Drawing.Size(256, 224);
			((System.ComponentModel.ISupportInitialize)(this.roiX)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.roiY)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.roiW)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.roiH)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		private void reDisplayImage()
		{
			// The event is raised only when there is an image and at least one subscriber.
			if (curImage != null && OnRedisplay != null)
			{
				ImageEventArgs e = new ImageEventArgs(curImage, true);
				OnRedisplay(this, e);
			}
		}
		/// <summary>
		/// The box value goes into the same ROI object passed to ProcessImage, so the caller's
		/// region changes too.
		/// </summary>
		private void roiH_ValueChanged(object sender, System.EventArgs e)
		{
			if (curROI != null)
			{
				curROI.YSize = (int)roiH.Value;
				reDisplayImage();
			}
		}

		private void roiX_ValueChanged(object sender, System.EventArgs e)
		{
			if (curROI != null)
			{
				curROI.XMin = (int)roiX.Value;
				reDisplayImage();
			}
		}

		private void roiY_ValueChanged(object sender, System.EventArgs e)
		{
			if (curROI != null)
			{
				curROI.YMin = (int)roiY.Value;
				reDisplayImage();
			}
		}

		private void roiW_ValueChanged(object sender, System.EventArgs e)
		{
			if (curROI != null)
			{
				curROI.XSize = (int)roiW.Value;
				reDisplayImage();
			}
		}
	}
}
