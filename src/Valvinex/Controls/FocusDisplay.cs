/*
 * A focus-meter control that takes each processed frame, gets a focus score from a Focus processor
 * and draws it as a bar graph on a panel. ProcessImage picks the running average or the latest
 * score, depending on the Avg checkbox, folds it into a small range and asks for a repaint.
 * OnPaint shifts a whole-unit scale so the value fits, tracks a peak marker and draws both off
 * screen before copying them to the panel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Valvinex.Imager;
using Valvinex.Imaging;

namespace Valvinex.Controls
{
	public class FocusDisplay : System.Windows.Forms.UserControl, IImageProcessable
	{
		public event RedisplayImageHandler OnRedisplay;
		public event ProcessingCompleteHandler OnProcessComplete;
		public event AImager.StatusHandler OnStatus;

		private ValvinexImage theImage;
		private Focus focusBoy;
		private ROI theROI;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label FocusValue;
		private System.Windows.Forms.Panel FocusPanel;
		private System.Windows.Forms.CheckBox AvgCheckBox;
		private System.Windows.Forms.Button ResetButton;
		private System.Drawing.Bitmap offScreenBmp;
		private System.Windows.Forms.Label FocusMax;
		private System.Windows.Forms.Label label2;
		private System.Drawing.Graphics offScreenGfx;

		public ValvinexImage LastImage
		{
			get
			{
				return theImage;
			}
		}

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private double currentFocusValue = 0.0;
		private double maxFocusValue = 5.0;
		private float scaleOffset = 0.0F;
		private bool indicatorOn = false;
		private double indicatorVal = 0.0;
		private double lastFocusValue = 0.0;
			

		public FocusDisplay()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			focusBoy = new Focus();
			// The off-screen buffer is sized once from the panel's designer size, so each paint
			// builds the picture here and then copies it to the screen in one step.
			offScreenBmp = new Bitmap(FocusPanel.Width, FocusPanel.Height);
			offScreenGfx = Graphics.FromImage(offScreenBmp);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// These were created in the constructor rather than by the designer, so they are
				// released here by hand.
				offScreenGfx.Dispose();
				offScreenBmp.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.FocusValue = new System.Windows.Forms.Label();
			this.FocusPanel = new System.Windows.Forms.Panel();
			this.AvgCheckBox = new System.Windows.Forms.CheckBox();
			this.ResetButton = new System.Windows.Forms.Button();
			this.FocusMax = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(128, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Magic Eye Focus";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// FocusValue
			// 
			this.FocusValue.Location = new System.Drawing.Point(8, 80);
			this.FocusValue.Name = "FocusValue";
			this.FocusValue.Size = new System.Drawing.Size(40, 16);
			this.FocusValue.TabIndex = 3;
			this.FocusValue.Text = "0";
			this.FocusValue.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// FocusPanel
			// 
			this.FocusPanel.BackColor = System.Drawing.SystemColors.ControlDark;
			this.FocusPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.FocusPanel.Location = new System.Drawing.Point(0, 24);
			this.FocusPanel.Name = "FocusPanel";
			this.FocusPanel.Size = new System.Drawing.Size(136, 48);
			this.FocusPanel.TabIndex = 4;
			// 
			// AvgCheckBox
			// 
			this.AvgCheckBox.Location = new System.Drawing.Point(8, 96);
			this.AvgCheckBox.Name = "AvgCheckBox";
			this.AvgCheckBox.Size = new System.Drawing.Size(56, 24);
			this.AvgCheckBox.TabIndex = 5;
			this.AvgCheckBox.Text = "Avg";
			this.AvgCheckBox.CheckedChanged += new System.EventHandler(this.AvgCheckBox_CheckedChanged);
			// 
			// ResetButton
			// 
			this.ResetButton.Location = new System.Drawing.Point(80, 96);
			this.ResetButton.Name = "ResetButton";
			this.ResetButton.Size = new System.Drawing.Size(48, 24);
			this.ResetButton.TabIndex = 6;
			this.ResetButton.Text = "Reset";
			this.ResetButton.Click += new System.EventHandler(this.ResetButton_Click);
			// 
			// FocusMax
			// 
			this.FocusMax.ImageAlign = System.Drawing.ContentAlignment.TopRight;
			this.FocusMax.Location = new System.Drawing.Point(88, 80);
			this.FocusMax.Name = "FocusMax";
			this.FocusMax.Size = new System.Drawing.Size(40, 16);
			this.FocusMax.TabIndex = 7;
			this.FocusMax.Text = "0";
			this.FocusMax.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(48, 80);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.TabIndex = 8;
			this.label2.Text = "Max";
			this.label2.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// FocusDisplay
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.label2);
			this.Controls.Add(this.FocusMax);
			this.Controls.Add(this.ResetButton);
			this.Controls.Add(this.AvgCheckBox);
			this.Controls.Add(this.FocusPanel);
			this.Controls.Add(this.FocusValue);
			this.Controls.Add(this.label1);
			this.Name = "FocusDisplay";
			this.Size = new System.Drawing.Size(136, 120);
			this.ResumeLayout(false);

		}
		#endregion
		
		public int InitProcess() 
		{
			return 0;
		}

		public void ProcessImage(ref ValvinexImage image, ROI roi) 
		{
			theImage = image;
			theROI = roi;
			focusBoy.ProcessImage(ref image, roi);
			if (AvgCheckBox.Checked) 
			{
				currentFocusValue = focusBoy.AvgFocusValue;
			}
			else
			{
				currentFocusValue = focusBoy.FocusValue;
			}

			// Zero is skipped because multiplying it never reaches the lower bound. Example: 45
			// becomes 15, since 15 is no longer above the limit of 15 once it is within 5 of 20.
			// Example: 0.3 becomes 1.5, then 7.5.
			if (currentFocusValue != 0) 
			{
			    while (currentFocusValue > ((Math.Abs(currentFocusValue - 20.0) > 5) ? 20 : 15)) 
				{
					currentFocusValue /= 3.0;
				}
			    while (currentFocusValue < ((Math.Abs(currentFocusValue - 2.0) > .5) ? 2 : 3)) 
				{
					currentFocusValue *= 5.0;
				}
			}

			Invalidate(false);
		}

		protected override void OnPaint(PaintEventArgs pea) 
		{
			// The drawing goes onto the panel's own surface, not onto pea.Graphics, so this handle
			// is disposed at the end.
			Graphics gfx = FocusPanel.CreateGraphics();
			offScreenGfx.Clear(SystemColors.ControlDark);

			FocusValue.Text = currentFocusValue.ToString("F2");
			FocusMax.Text = indicatorVal.ToString("F2");

			Rectangle r = FocusPanel.ClientRectangle;
			int h = r.Height / 2;
			int w = r.Width / 2;
			// The window covers maxFocusValue units starting at scaleOffset. Example: a value of
			// 7.5 with an offset of 0 steps the offset up to 3. Each shift clears the peak marker.
			while ((currentFocusValue + .5) > maxFocusValue + scaleOffset) 
			{
				scaleOffset++;
				indicatorVal = 0; 
				lastFocusValue = 0;
			}
			while (scaleOffset > (currentFocusValue)) 
			{
				scaleOffset--;
				indicatorVal = 0; 
				lastFocusValue = 0;
			}

			// Each column, counted in from either edge toward the centre, stands for dx units of
			// value.
			double dx = maxFocusValue / w;	// the value in the image vs units on display
			double slope = (float)h / (float)w;	// used for triangles
			// The peak is recorded the first time the value drops. After that it rises with any
			// higher value until Reset clears it.
			if ((indicatorVal == 0.0) && (lastFocusValue != 0.0) && (currentFocusValue < lastFocusValue)) 
			{
				indicatorVal = lastFocusValue;
			}
			if ((indicatorVal != 0.0) && (indicatorVal < currentFocusValue)) 
			{
				indicatorVal = currentFocusValue;
			}
			lastFocusValue = currentFocusValue;

			for (int i = 0; i < w; i++) 
			{
				if (((float)i * dx) < (currentFocusValue - scaleOffset)) 
				{
					offScreenGfx.DrawLine(Pens.Orange, (float)i, (float)(h - (i * slope)), (float)i, (float)(h + (i * slope)));
					offScreenGfx.DrawLine(Pens.Orange, (float)(r.Width - i), (float)(h - (i * slope)), (float)(r.Width - i), (float)(h + (i * slope)));
				}
				// The red marker fills only the single column whose range holds the peak.
				if ((indicatorVal > 0) && ((i * dx) < (indicatorVal - scaleOffset)) && (((i + 1) * dx) > (indicatorVal - scaleOffset))) 
				{
					offScreenGfx.DrawLine(Pens.Red, (float)i, (float)(h - (i * slope)), (float)i, (float)(h + (i * slope)));
					offScreenGfx.DrawLine(Pens.Red, (float)(r.Width - i), (float)(h - (i * slope)), (float)(r.Width - i), (float)(h + (i * slope)));
				}
			}
			// This draw line makes it appear on the screen, must be the visible graphics
			gfx.DrawImageUnscaled(offScreenBmp, 0, 0);
			gfx.Dispose();
		}

		private void AvgCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
		}

		private void ResetButton_Click(object sender, System.EventArgs e)
		{
			// Clearing both fields means the next drop in value sets a new peak.
			indicatorVal = 0;
			lastFocusValue = 0;
		}
		
	}
}
