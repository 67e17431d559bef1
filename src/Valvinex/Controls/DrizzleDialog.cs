/*
 * Edits three drizzle settings (resolution scale, mosaic scale and pixel fraction) in a modal form
 * and exposes them as properties, with the resolution given as its reciprocal IScale. Changing
 * either scale invalidates the picture box, whose Paint handler draws the background enlarged by
 * the resolution factor, outlines the drizzled frame and the mosaic, and writes both pixel sizes
 * to resLabel. ImagerWidth and ImagerAspect are read only while painting, so they should be set
 * before the form is shown. Zero in either falls back to 640 pixels or an aspect of 0.75.
 */
namespace Valvinex.Controls
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Dialog containing drizzle settings
	/// </summary>
	public class DrizzleDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown mScaleNumericUpDown;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown scaleNumericUpDown1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown pixFracNumericUpDown;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.PictureBox backPictureBox;
		private System.Windows.Forms.Label resLabel;
		private System.Drawing.Image background;
		/// <summary>
		/// Pixel width behind the reported sizes; zero means unset.
		/// </summary>
		private int imagerWidth;
		/// <summary>
		/// Height-to-width ratio that turns every width into a height; zero means unset.
		/// </summary>
		private double imagerAspect;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DrizzleDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// If the background fails to load, the Paint handler is never attached, so the preview
			// stays blank and resLabel keeps its designer text.
			try
			{
				// A relative path resolves against the process's current directory, not the
				// executable's folder.
				background = Image.FromFile("bGround.jpg");
				backPictureBox.Paint += new PaintEventHandler(backPictureBox_Paint);
			}
			catch
			{
				MessageBox.Show("Background Image Missing", "Drizzle Dialog Error");
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The background image belongs to this form, so it is released here along with the
			// designer components.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if(background != null)
					background.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label5 = new System.Windows.Forms.Label();
			this.mScaleNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.scaleNumericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.pixFracNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.button1 = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.backPictureBox = new System.Windows.Forms.PictureBox();
			this.resLabel = new System.Windows.Forms.Label();

			((System.ComponentModel.ISupportInitialize)(this.mScaleNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.scaleNumericUpDown1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pixFracNumericUpDown)).BeginInit();
			this.SuspendLayout();

			this.label5.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label5.Location = new System.Drawing.Point(72, 40);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(88, 24);
			this.label5.TabIndex = 25;
			this.label5.Text = "Extended View";
			this.mScaleNumericUpDown.DecimalPlaces = 2;
			this.mScaleNumericUpDown.Increment = new decimal(new int[] {5,
														  0,
														  0,
														  131072});
			this.mScaleNumericUpDown.Location = new System.Drawing.Point(16, 40);
			this.mScaleNumericUpDown.Maximum = new decimal(new int[] {2,
														  0,
														  0,
														  0});
			this.mScaleNumericUpDown.Minimum = new decimal(new int[] {1,
														  0,
														  0,
														  0});
			this.mScaleNumericUpDown.Name = "mScaleNumericUpDown";
			this.mScaleNumericUpDown.Size = new System.Drawing.Size(48, 20);
			this.mScaleNumericUpDown.TabIndex = 24;
			this.mScaleNumericUpDown.Value = new decimal(new int[] {1,
														  0,
														  0,
														  0});
			this.mScaleNumericUpDown.ValueChanged += new System.EventHandler(this.mScaleNumericUpDown_ValueChanged);

			this.label4.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label4.Location = new System.Drawing.Point(72, 16);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(96, 24);
			this.label4.TabIndex = 23;
			this.label4.Text = "Drizzle Resolution";
			this.scaleNumericUpDown1.DecimalPlaces = 2;
			this.scaleNumericUpDown1.Increment = new decimal(new int[] {5,
															0,
															0,
															131072});
			this.scaleNumericUpDown1.Location = new System.Drawing.Point(16, 16);
			this.scaleNumericUpDown1.Maximum = new decimal(new int[] {2,
															0,
															0,
															0});
			this.scaleNumericUpDown1.Minimum = new decimal(new int[] {1,
															0,
															0,
															0});
			this.scaleNumericUpDown1.Name = "scaleNumericUpDown1";
			this.scaleNumericUpDown1.Size = new System.Drawing.Size(48, 20);
			this.scaleNumericUpDown1.TabIndex = 22;
			this.scaleNumericUpDown1.Value = new decimal(new int[] {1,
															0,
															0,
															0});
			this.scaleNumericUpDown1.ValueChanged += new System.EventHandler(this.scaleNumericUpDown1_ValueChanged);

			this.label3.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label3.Location = new System.Drawing.Point(72, 64);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(88, 24);
			this.label3.TabIndex = 21;
			this.label3.Text = "Pixel Fraction";
			this.pixFracNumericUpDown.DecimalPlaces = 2;
			this.pixFracNumericUpDown.Increment = new decimal(new int[] {5,
														 0,
														 0,
														 131072});
			this.pixFracNumericUpDown.Location = new System.Drawing.Point(16, 64);
			this.pixFracNumericUpDown.Maximum = new decimal(new int[] {1,
														 0,
														 0,
														 0});
			this.pixFracNumericUpDown.Minimum = new decimal(new int[] {2,
														 0,
														 0,
														 65536});
			this.pixFracNumericUpDown.Name = "pixFracNumericUpDown";
			this.pixFracNumericUpDown.Size = new System.Drawing.Size(48, 20);
			this.pixFracNumericUpDown.TabIndex = 20;
			this.pixFracNumericUpDown.TabStop = false;
			this.pixFracNumericUpDown.Value = new decimal(new int[] {7,
														 0,
														 0,
														 65536});
			this.pixFracNumericUpDown.ValueChanged += new System.EventHandler(this.pixFracNumericUpDown_ValueChanged);

			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(176, 16);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(72, 23);
			this.button1.TabIndex = 27;
			this.button1.Text = "OK";
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(176, 48);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 29;
			this.cancelButton.Text = "Cancel";
			this.backPictureBox.BackColor = System.Drawing.Color.Transparent;
			this.backPictureBox.Location = new System.Drawing.Point(0, 144);
			this.backPictureBox.Name = "backPictureBox";
			this.backPictureBox.Size = new System.Drawing.Size(256, 184);
			this.backPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.backPictureBox.TabIndex = 1;
			this.backPictureBox.TabStop = false;
			this.resLabel.Location = new System.Drawing.Point(16, 88);
			this.resLabel.Name = "resLabel";
			this.resLabel.Size = new System.Drawing.Size(232, 48);
			this.resLabel.TabIndex = 30;
			this.resLabel.Text = "resolution";

			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(256, 326);
			this.ControlBox = false;
			this.Controls.Add(this.resLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.mScaleNumericUpDown);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.scaleNumericUpDown1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.pixFracNumericUpDown);
			this.Controls.Add(this.backPictureBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DrizzleDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Drizzle Settings";
			this.TopMost = true;

			((System.ComponentModel.ISupportInitialize)(this.mScaleNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.scaleNumericUpDown1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pixFracNumericUpDown)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void scaleNumericUpDown1_ValueChanged(object sender, System.EventArgs e)
		{
			// Invalidate(false) leaves child controls alone, so the picture box has to be
			// invalidated on its own to redraw the outlines.
			this.Invalidate(false);
			this.backPictureBox.Invalidate();
		}

		#region Drawing

		/// <summary>
		/// Draws with an 80-pixel base frame centred in the picture box and reports sizes from the
		/// imager width, so the outlines are a scaled sketch and the label gives the real numbers.
		/// </summary>
		private void backPictureBox_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			int size = 80;
	
			// Supplied Aspect
			double aspect = 0.75;
			// Zero means no aspect was supplied, so 0.75 is kept.
			if(imagerAspect != 0)
				aspect = imagerAspect;

			// Supplied Image Size
			int imagerPixels = 640;
			// Zero means no width was supplied, so 640 pixels are assumed.
			if(imagerWidth != 0)
				imagerPixels = imagerWidth;

			// offsets
			int xoffset = 10;
			int xshift = 0;
			int yshift = 0;

			int originx = backPictureBox.Width / 2;
			int originy = backPictureBox.Height / 2;

			// drizzled frame size, max is twice a normal frame size
			double driz_size  = size * (1.0 + ((double)scaleNumericUpDown1.Value-1.0) / 2);
			// At resolution 1.5 the drizzled outline is 80 * 1.25 = 100 wide and 75 high with
			// aspect 0.75.
			double driz_width = driz_size * aspect;

			// mosaic size
			double mosaic_size  = driz_size * (1.0 + ((double)mScaleNumericUpDown.Value-1.0));
			// With mosaic 2 the outer outline doubles to 200 by 150.
			double mosaic_width = mosaic_size * aspect;

			// Drizzled frame is drawn with black background outside this image, so we need to
			// draw this slightly bigger to see it
			xoffset -=  (int)((mosaic_width - driz_width) / 3);
			// For the case above 10 - (150 - 75) / 3 = -15, so the padding is clamped to 0.
			if(xoffset < 0)
				xoffset = 0;


			// Extended size
			int ext_size  = (int)(imagerPixels * (double)scaleNumericUpDown1.Value);
			// 640 pixels at resolution 1.5 give 960 by 720.
			int ext_width = (int)(ext_size * aspect);

			// Mosaic size
			int mosaic_size_x  = (int)(ext_size  * (double)mScaleNumericUpDown.Value);
			// Mosaic 2 doubles this to 1920 by 1440.
			int mosaic_size_y = (int)(mosaic_size_x * aspect);

			// Calculate the rectangle dimensions
			Size sz = new Size((int)mosaic_size + xoffset, (int)mosaic_width + xoffset); 

			// position is half the size away from the origin
			Point pLoc = new Point(originx - sz.Width / 2 + xshift, originy - sz.Height / 2 + yshift); 

			string mosaic_size_string = string.Format("{0}, {1}   Final Image Size", mosaic_size_x.ToString(), mosaic_size_y.ToString()); 


			// Calculate the rectangle dimensions
			Size sz2 = new Size((int)driz_size, (int)driz_width); 

			// position is half the size away from the origin
			Point pLoc2 = new Point((int)(originx - driz_size / 2), (int)(originy - driz_width / 2)); 

			// ext_size and ext_width are ints, so "F0" prints them unchanged.
			string driz_size_string = string.Format("{0}, {1}   Drizzle Size", ext_size.ToString("F0"), ext_width.ToString("F0"));

			// The background is enlarged by the same factor and centred. A 256-wide box at 1.5 is
			// drawn 384 wide from x = -64.
			double factor = 1.0 + ((double)scaleNumericUpDown1.Value-1.0) / 2;
			double w = backPictureBox.Width  * factor;
			double h = backPictureBox.Height * factor;
			int xx = (int)-((w - backPictureBox.Width) / 2);
			int yy = (int)-((h - backPictureBox.Height) / 2);
			// background is non-null here, because this handler is attached only after the image
			// loaded.
			g.DrawImage(background, xx, yy, (int)w, (int)h);

			// Draw the frames over the background
			g.DrawRectangle(Pens.White, pLoc.X, pLoc.Y, sz.Width, sz.Height);
			// Both rectangles share the picture box centre; the outer one is drawn first, and both
			// sit on top of the background.
			g.DrawRectangle(Pens.White, pLoc2.X, pLoc2.Y, sz2.Width, sz2.Height);

			// Report
			resLabel.Text = string.Format("{0}\n{1}", driz_size_string, mosaic_size_string);
		}

		/// <summary>
		/// Setting this does not repaint; the new width shows at the next paint.
		/// </summary>
		public int ImagerWidth
		{
			get { return imagerWidth; }
			set { imagerWidth = value; }
		}

		public double ImagerAspect
		{
			get { return imagerAspect; }
			set { imagerAspect = value; }
		}

		#endregion

		private void mScaleNumericUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			this.Invalidate(false);
			this.backPictureBox.Invalidate();
		}

		/// <summary>
		/// The pixel fraction takes no part in the drawing, so the picture box is not invalidated.
		/// </summary>
		private void pixFracNumericUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			this.Invalidate(false);
		}

		/// <summary>
		/// The control holds the enlargement and this property its reciprocal: 1.5 reads as about
		/// 0.667, and setting 0.5 stores 2.
		/// </summary>
		public double IScale
		{
			get
			{
				return 1.0 / (double)scaleNumericUpDown1.Value;
			}
			set
			{
				// Value must lie in 0.5..1, or NumericUpDown rejects the reciprocal. A zero gives
				// infinity, which the decimal cast rejects.
				scaleNumericUpDown1.Value = (decimal)(1.0 / value);
			}
		}


		/// <summary>
		/// Read and written as the control's value unchanged, so 1.5 in the box is 1.5 here.
		/// </summary>
		public double MosaicScale
		{
			get
			{
				return (double)mScaleNumericUpDown.Value;
			}
			set
			{
				// Values outside 1..2 are rejected by the control.
				mScaleNumericUpDown.Value = (decimal)value;
			}
		}

		/// <summary>
		/// A decimal-to-double round trip, so 0.7 may read back with tiny binary error.
		/// </summary>
		public double PixFrac
		{
			get
			{
				return (double)pixFracNumericUpDown.Value;
			}
			set
			{
				// Values outside 0.2..1 are rejected by the control.
				pixFracNumericUpDown.Value = (decimal)value;
			}
		}
	}
}
