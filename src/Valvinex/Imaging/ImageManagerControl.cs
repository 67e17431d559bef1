/*
 * A Windows Forms control that shows live camera frames and tracks up to two drawn boxes by
 * centroid. It runs each frame through ordered processor lists and keeps tabs for the capture in
 * progress and for saved images. Frames arrive through the imager's OnNewImage event into
 * ImageHandler. Under lock(this), that method centres the boxes on their centroids and runs the
 * pre, take and display lists, then hands the result to AssignImage, which updates the picture
 * boxes on the UI thread. The paint handler records the zoom offset and scale, and mouse and
 * overlay code rely on them to convert between screen and image pixels. Images must be assigned
 * before CreateImageTab, and TheImager before frames can arrive.
 */
namespace Valvinex.Imaging
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Valvinex.Controls;
	using LANRITOR;
	using Valvinex.Imager;

	public partial class ImageManagerControl : System.Windows.Forms.UserControl, LANRITOR.IRemAccImgMgr
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label QualityLabel;
		private System.Windows.Forms.CheckBox darkSpotCheckBox;
		private System.Windows.Forms.PictureBox livePictureBox;
		private System.Windows.Forms.CheckBox zoomRoiCheckbox;
		private System.Windows.Forms.NumericUpDown zoomUpDown;
		/// <summary>
		/// Set by MainWindowPaint on every paint and read by the Scl/UnScl helpers, so a mouse
		/// point is converted with whatever zoom the last paint used.
		/// </summary>
		private int xScrnOffset=0;
		private int yScrnOffset=0;
		private double scrnScale = 1;

		private Valvinex.UserSettings settings;

		/// <summary>
		/// While true, dragging on either picture box starts no box, and TrackBox returns Error.
		/// </summary>
		public bool dontTouch = false;

		public bool track	= false;
		private bool darkSpot	= false;

		// for stretch settings;
		private StretchVals LiveStretchVals;
		private StretchVals CurrentStretchVals;
		/// <summary>
		/// A snapshot of display stretch settings; being a struct, assigning it copies the values,
		/// so live and capture settings change independently.
		/// </summary>
		public struct StretchVals
		{
			/// <summary>
			/// False until filled from an image or histogram; pushing uninitialised values throws.
			/// </summary>
			public bool		Initialized;
			public int		MaxIntensity;
			public int		LoStretch;
			public int		HiStretch;
			public double	Gamma;
			public bool		AutoStretch;
			public int		AutoStretchVal;
		}

		/// <summary>
		/// Mouse and paint handlers are wired here after InitializeComponent creates the live
		/// picture box; the stretch snapshots start uninitialised until the first frame.
		/// </summary>
		public ImageManagerControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// properly register events
			this.livePictureBox.MouseDown  += new MouseEventHandler(this.MainWindowMouseDown);
			this.livePictureBox.MouseMove  += new MouseEventHandler(this.MainWindowMouseMove);
			this.livePictureBox.MouseUp    += new MouseEventHandler(this.MainWindowMouseUp);
			this.livePictureBox.Paint    += new PaintEventHandler(this.MainWindowPaint);

			this.pics = new ValvinexImageCollection();
			this.pBoxes = new PictureBoxCollection();
			this.FileType = ValvinexImage.FileType._AUTO;
			settings = new Valvinex.UserSettings();

			LiveStretchVals = new StretchVals();
			CurrentStretchVals = new StretchVals();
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.zoomUpDown = new System.Windows.Forms.NumericUpDown();
			this.zoomRoiCheckbox = new System.Windows.Forms.CheckBox();
			this.QualityLabel = new System.Windows.Forms.Label();
			this.darkSpotCheckBox = new System.Windows.Forms.CheckBox();
			this.livePictureBox = new System.Windows.Forms.PictureBox();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.zoomUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.zoomUpDown);
			this.groupBox1.Controls.Add(this.zoomRoiCheckbox);
			this.groupBox1.Controls.Add(this.QualityLabel);
			this.groupBox1.Controls.Add(this.darkSpotCheckBox);
			this.groupBox1.Location = new System.Drawing.Point(8, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(624, 48);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Tracking";
			// 
			// zoomUpDown
			// 
			this.zoomUpDown.Increment = new System.Decimal(new int[] {
																		 50,
																		 0,
																		 0,
																		 0});
			this.zoomUpDown.Location = new System.Drawing.Point(144, 16);
			this.zoomUpDown.Maximum = new System.Decimal(new int[] {
																	   500,
																	   0,
																	   0,
																	   0});
			this.zoomUpDown.Minimum = new System.Decimal(new int[] {
																	   100,
																	   0,
																	   0,
																	   0});
			this.zoomUpDown.Name = "zoomUpDown";
			this.zoomUpDown.Size = new System.Drawing.Size(48, 20);
			this.zoomUpDown.TabIndex = 7;
			this.zoomUpDown.Value = new System.Decimal(new int[] {
																	 100,
																	 0,
																	 0,
																	 0});
			this.zoomUpDown.ValueChanged += new System.EventHandler(this.zoomUpDown_ValueChanged);
			// 
			// zoomRoiCheckbox
			// 
			this.zoomRoiCheckbox.Location = new System.Drawing.Point(88, 16);
			this.zoomRoiCheckbox.Name = "zoomRoiCheckbox";
			this.zoomRoiCheckbox.Size = new System.Drawing.Size(56, 24);
			this.zoomRoiCheckbox.TabIndex = 6;
			this.zoomRoiCheckbox.Text = "Zoom";
			this.zoomRoiCheckbox.CheckedChanged += new System.EventHandler(this.zoomRoiCheckbox_CheckedChanged);
			// 
			// QualityLabel
			// 
			this.QualityLabel.Location = new System.Drawing.Point(208, 16);
			this.QualityLabel.Name = "QualityLabel";
			this.QualityLabel.Size = new System.Drawing.Size(408, 24);
			this.QualityLabel.TabIndex = 5;
			this.QualityLabel.Text = "Quality";
			this.QualityLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// darkSpotCheckBox
			// 
			this.darkSpotCheckBox.Location = new System.Drawing.Point(8, 16);
			this.darkSpotCheckBox.Name = "darkSpotCheckBox";
			this.darkSpotCheckBox.Size = new System.Drawing.Size(80, 24);
			this.darkSpotCheckBox.TabIndex = 4;
			this.darkSpotCheckBox.Text = "Dark Spot";
			this.darkSpotCheckBox.CheckedChanged += new System.EventHandler(this.darkSpotCheckBox_CheckedChanged);
			// 
			// livePictureBox
			// 
			this.livePictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.livePictureBox.Cursor = System.Windows.Forms.Cursors.Cross;
			this.livePictureBox.Location = new System.Drawing.Point(0, 48);
			this.livePictureBox.Name = "livePictureBox";
			this.livePictureBox.Size = new System.Drawing.Size(640, 480);
			this.livePictureBox.TabIndex = 7;
			this.livePictureBox.TabStop = false;
			// 
			// ImageManagerControl
			// 
			this.Controls.Add(this.livePictureBox);
			this.Controls.Add(this.groupBox1);
			this.Name = "ImageManagerControl";
			this.Size = new System.Drawing.Size(640, 528);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.zoomUpDown)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Assigning a box hooks the preview mouse and paint handlers to it; the preview drag
		/// shares the drag state with the live box.
		/// </summary>
		public System.Windows.Forms.PictureBox PreviewWindow
		{
			get
			{
				return previewWindow;
			}

			set
			{
				previewWindow = value;
				this.previewWindow.MouseDown  += new MouseEventHandler(this.PreviewWindowMouseDown);
				this.previewWindow.MouseMove  += new MouseEventHandler(this.PreviewWindowMouseMove);
				this.previewWindow.MouseUp    += new MouseEventHandler(this.PreviewWindowMouseUp);
				this.previewWindow.Paint     += new PaintEventHandler(this.PreviewWindowPaint);
			}
		}

		public StatsDisplay StatsDisp
		{
			set
			{
				statsDisp = value;
			}
		}

		/// <summary>
		/// Assigning the tab control also creates the live tab hosting this control; its Name and
		/// Title equal this.Name, which is what dispProcAdd and DoesControl compare against to
		/// detect the live tab.
		/// </summary>
		public Crownwood.DotNetMagic.Controls.TabControl Images
		{
			get
			{
				return images;
			}
			set
			{
				images = value;

				// Create one tab to display
				LiveImageTab = new Crownwood.DotNetMagic.Controls.TabPage(this.Name, this);
				LiveImageTab.Name			= LiveImageTab.Title			= this.Name;
				LiveImageTab.Enabled		= true;
				LiveImageTab.InactiveBackColor	= System.Drawing.Color.Empty;
				LiveImageTab.InactiveTextBackColor	= System.Drawing.Color.Empty;
				LiveImageTab.InactiveTextColor	= System.Drawing.Color.Empty;
				LiveImageTab.Location			= new System.Drawing.Point(4, 22);
				LiveImageTab.SelectBackColor	= this.BackColor;
				LiveImageTab.SelectTextBackColor	= System.Drawing.Color.Empty;
				LiveImageTab.SelectTextColor	= System.Drawing.Color.Empty;
				LiveImageTab.Size				= new System.Drawing.Size(720, 478);
				LiveImageTab.ToolTip			= "Live Image";

				images.TabPages.Add(LiveImageTab);
				images.MakePageVisible(LiveImageTab);
				LiveImageTab.AutoScroll			= true;
			}
		}

		/// <summary>
		/// Does nothing until Images has been assigned and the live tab exists.
		/// </summary>
		public void SelectLive()
		{
			if(LiveImageTab!=null)
			{
				images.SelectedTab = LiveImageTab;
			}
		}


		public Centroid Cent
		{
			get
			{
				return m_Cent;
			}
		}
		
		public Centroid Cent2
		{
			get
			{
				return m_Cent2;
			}
		}

		// define a delegate for a tracking event so others are informed.
		public delegate void TrackingStatus(string stat);
		// define the OnAutoTracking event.
		public event TrackingStatus OnTrackingStatus;

		/// <summary>
		/// Draws the frame, then the box, centroid crosshairs, quality text and tracking reticle on
		/// top; it also sets the offset and scale used by every coordinate helper.
		/// </summary>
		public void MainWindowPaint(object sender, PaintEventArgs pea)
		{
			Graphics g = pea.Graphics;

			// draw the image
			if(livePictureBox.Image != null)
			{
				// With zoom on, a centred window of image/factor pixels, shifted toward the
				// primary box, is stretched over the largest area of the client with the image's
				// aspect ratio.
				if(zoomRoiCheckbox.Checked)
				{
					// zooming

					Point ptA,ptB,ptC;
					ptA = new Point(0,0);

					// Zoom 100 to 500 in steps of 50 gives a factor of 1.0 to 5.0; 200 gives 2.0.
					double factor = (double) zoomUpDown.Value/100.0;
					double ratio,fx,fy;
					Size win;					

					ratio = (double)livePictureBox.Image.Width/livePictureBox.Image.Height;
					// Example: a 640x480 image has ratio 1.333; in a 640x480 client, 640/1.333 =
					// 480 is not less than 480, so the else branch fills the height: ptB =
					// (640,0), ptC = (0,480).
					if(livePictureBox.ClientSize.Width/ratio < livePictureBox.ClientSize.Height)
					{
						win = livePictureBox.ClientSize;
						ptB = new Point(win.Width,0);
						ptC = new Point(0,(int)(win.Width/ratio));
					}
					else
					{
						win = livePictureBox.ClientSize;
						ptB = new Point((int)(win.Height*ratio),0);
						ptC = new Point(0,win.Height);
					}

					Point[] dest = new Point[3];

					dest[0]=ptA;dest[1]=ptB;dest[2]=ptC;

					int no_x,no_y,x,y;

					// At factor 2 on a 640x480 image the window is 320x240, starting centred at
					// (160,120).
					no_x = (int) (livePictureBox.Image.Width / factor);
					no_y = (int) (livePictureBox.Image.Height / factor);

					x=(livePictureBox.Image.Width-no_x)/2;
					y=(livePictureBox.Image.Height-no_y)/2;

					// The window follows the primary box but is clamped inside the image; with the
					// box centred at x=600, xc = 600-320 = 280, and 160+280+320 > 640, so x
					// becomes 640-320 = 320.
					if(curROI!=null)
					{
						int xc = curROI.XCent - (x + no_x/2);
						int yc = curROI.YCent - (y + no_y/2);

						if(x+xc+no_x > livePictureBox.Image.Width)
							x = livePictureBox.Image.Width-no_x;
						else if(x+xc < 0)
							x = 0;
						else
							x += xc;
			
						if(y+yc+no_y > livePictureBox.Image.Height)
							y = livePictureBox.Image.Height-no_y;
						else if(y+yc < 0)
							y = 0;
						else
							y += yc;
					}

					xScrnOffset = x; yScrnOffset = y;
					// Screen pixels per image pixel, e.g. 640/320 = 2, used with the offsets to
					// map image coordinates to the screen.
					scrnScale = (double)ptB.X/no_x;

					Rectangle src = new Rectangle(x,y,no_x,no_y);
					g.DrawImage(livePictureBox.Image,dest,src, GraphicsUnit.Pixel);
				}
				else
				{
					// no zooming
					xScrnOffset= yScrnOffset=0;
					// Unzoomed frames draw at 1:1 with no offset, so screen and image pixels
					// coincide.
					scrnScale = 1;
					g.DrawImageUnscaled(livePictureBox.Image, 0,0);
				}
			}
			// A settled box is drawn from its image coordinates; during a drag the raw screen
			// rectangle is drawn instead.
			if(curROI!=null)
			{
				Point ptBeg = new Point(SclOffX(curROI.XMin),SclOffY(curROI.YMin));
				Size szBox = new Size(Scl(curROI.XSize), Scl(curROI.YSize));

				g.DrawRectangle(Pens.Red, new Rectangle(ptBeg, szBox));
			}
			else if(bBlocking)
			{
				g.DrawRectangle(Pens.Red, Rect(ptBeg, ptEnd));
			}
			// Label text and the OnTrackingStatus event are refreshed on every paint while a
			// primary centroid exists.
			if(m_Cent!=null)
			{
				DrawCent(g, curROI, m_Cent);

				string Qual = string.Format("1st Qual : {0}%", m_Cent.Quality);

				if(m_Cent2!=null)
				{
					DrawCent(g, curROI2, m_Cent2);
					g.DrawLine(Pens.Turquoise, SclOffX(m_Cent.XCentroid),SclOffY(m_Cent.YCentroid),SclOffX(m_Cent2.XCentroid),SclOffY(m_Cent2.YCentroid));
					Qual = string.Format("{0}      2nd Qual : {1}%",Qual, m_Cent2.Quality);
				}
				else
				{
					Qual += "     In drizzle you can draw another box for de-rotation";
				}
			
				QualityLabel.Text = Qual;
				if(OnTrackingStatus!=null)
					OnTrackingStatus(Qual);
			}
			else
			{
				QualityLabel.Text = "Draw box around object for tracking";
			}

			// The gold reticle marks the autotracker reference point, 15 image pixels in radius
			// scaled to the screen.
			if(ScopeControl!=null && ScopeControl.Tracking)
			{
				int center_x = SclOffX(ScopeControl.AutoTracker.RefX);
				int center_y = SclOffY(ScopeControl.AutoTracker.RefY);
				int box_size = Scl(15);
		
				g.DrawEllipse(Pens.Gold, center_x - box_size,center_y-box_size, box_size*2, box_size*2);
				g.DrawLine(Pens.Gold,center_x, center_y-box_size,center_x, center_y+box_size);
				g.DrawLine(Pens.Gold,center_x-box_size, center_y, center_x+box_size, center_y);
			}
		}

		private Point SclOff(Point pt)
		{
			return new Point(SclOffX(pt.X),SclOffY(pt.Y));
		}

		/// <summary>
		/// Image to screen: (400-320)*2 = 160 at offset 320 and scale 2; UnSclOffX reverses it:
		/// 160/2+320 = 400.
		/// </summary>
		private int SclOffX(int val)
		{
			return (int)((val-xScrnOffset)*scrnScale);
		}

		private int UnSclOffX(int val)
		{
			return (int)(val/scrnScale+xScrnOffset);
		}
		private int UnSclOffY(int val)
		{
			return (int)(val/scrnScale+yScrnOffset);
		}

		private int SclOffY(int val)
		{
			return (int)((val-yScrnOffset)*scrnScale);
		}

		private int Scl(int val)
		{
			return (int)(val*scrnScale);
		}

		private int SclOffX(double val)
		{
			return (int)((val-xScrnOffset)*scrnScale);
		}

		private int SclOffY(double val)
		{
			return (int)((val-yScrnOffset)*scrnScale);
		}


		/// <summary>
		/// Crosshair lines through the centroid span only the box's extent in each direction.
		/// </summary>
		private void DrawCent(Graphics grfx, ROI roi, Centroid cent)
		{
			grfx.DrawLine(Pens.GreenYellow, new Point(SclOffX(cent.XCentroid),SclOffY(roi.YMin)), new Point(SclOffX(cent.XCentroid),SclOffY(roi.YMax)));
			grfx.DrawLine(Pens.GreenYellow, new Point(SclOffX(roi.XMin),SclOffY(cent.YCentroid)), new Point(SclOffX(roi.XMax),SclOffY(cent.YCentroid)));
		}

		#region Drawing helper methods
		// Once the the current image picturebox is paint refresh when needed
		public void CurrentImagePaint(object sender, PaintEventArgs pea)
		{
			Graphics g = pea.Graphics;

			// draw the image
			if(CurrentPictureBox.Image != null)
			{
				g.DrawImageUnscaled(CurrentPictureBox.Image, 0,0);
			}
		}

		/// <summary>
		/// Builds a rectangle from the press point held in ptBeg to ptEnd with non-negative sides;
		/// (50,40) to (10,20) gives X=10, Y=20, W=40, H=20.
		/// </summary>
		private Rectangle Rect(Point btBeg, Point ptEnd)
		{
			return new Rectangle(Math.Min(ptBeg.X, ptEnd.X),
				Math.Min(ptBeg.Y, ptEnd.Y),
				Math.Abs(ptEnd.X-ptBeg.X),
				Math.Abs(ptEnd.Y-ptBeg.Y));
		}

		private Rectangle Rect(ROI roi)
		{
			return new Rectangle(roi.XMin, roi.YMin, roi.XSize, roi.YSize);
		}

		#endregion

		public ROI MainROI
		{
			get	{ return curROI; }
		}
		public ROI SecondROI
		{
			get { return curROI2; }
		}
		#region Mouse Handler
		/// <summary>
		/// A press starts a box, unless the box is locked. When the telescope panel asked for a
		/// target (Set Target), the press instead sets the target at that image point.
		/// </summary>
		public void MainWindowMouseDown(object sender, MouseEventArgs mea)
		{
			// When the telescope control is waiting for a target, the press sets it in image
			// pixels, clears the request and starts no box.
			if(ScopeControl!=null && ScopeControl.SetTarget)
			{
				ScopeControl.SetTargetLocation(UnSclOffX(mea.X), UnSclOffY(mea.Y));
				ScopeControl.SetTarget = false;
				return;
			}
			if(dontTouch)
				return;
			// Begins a drag: MouseMove updates ptEnd and repaints, MouseUp settles the box.
			bBlocking = true;
			ptBeg = ptEnd = new Point(mea.X, mea.Y);
		}

		public void MainWindowMouseMove(object sender, MouseEventArgs mea)
		{
			if(bBlocking)
			{
				ptEnd = new Point(mea.X, mea.Y);
				livePictureBox.Invalidate();
			}
		}

		public void MainWindowMouseUp(object sender, MouseEventArgs mea)
		{
			if(bBlocking)
			{
				// The final rectangle is drawn at once on a temporary Graphics, which is disposed
				// here.
				Graphics g = this.livePictureBox.CreateGraphics();
				// Draw the last rectangle, clipping the borders to the picture box

				rectBox = Rect(ptBeg, new Point(mea.X, mea.Y));

				g.DrawRectangle(Pens.Red, rectBox);
				g.Dispose();
				bBlocking = false;
				bValidBox = true;
				// A box is kept only if both sides exceed 5 screen pixels and its top-left lies
				// above and left of the displayed image edge, or inside 640x480 with no frame yet;
				// anything smaller clears tracking.
				if(rectBox.Width>5 && rectBox.Height>5 && 
					rectBox.Top < (currentImage!=null ? SclOffY(currentImage.Height):480) && 
					rectBox.Left < (currentImage!=null ? SclOffX(currentImage.Width):640))
				{
					// The screen rectangle is turned back into image pixels through the current
					// zoom before it becomes a tracking region.
					SetTrackBoxes(Rectangle.FromLTRB(UnSclOffX(rectBox.Left), UnSclOffY(rectBox.Top), UnSclOffX(rectBox.Right), UnSclOffY(rectBox.Bottom)));
				}
				else
				{
					// Clearing both boxes and centroids, then updating the processors, means a
					// click-sized drag turns tracking off.
					lock(this)
					{
						curROI = null;
						m_Cent = null;
						curROI2 = null;
						m_Cent2 = null;
						UpdateTrackRegionsInProcessLists();
					}
				}
				livePictureBox.Invalidate();
			}
		}
		/// <summary>
		/// Each box, in image pixels, becomes the primary tracking region while none is set, and
		/// otherwise replaces the second one, so the primary box stays until a click clears both.
		/// </summary>
		private void SetTrackBoxes(params Rectangle[] boxes)
		{
			// The lock keeps ImageHandler from using a half-replaced pair of box and centroid.
			lock(this)
			{
				foreach(Rectangle box in boxes)
				{
					// Each region is bounded by the current frame size, or by 640x480 when no
					// frame has arrived.
					ROI roi = new ROI(box.Left, box.Top, box.Right, box.Bottom, currentImage!=null?currentImage.Width:640, currentImage!=null?currentImage.Height:480);
					if(curROI == null)
					{
						curROI = roi;
						m_Cent = new Centroid();
					}
					else
					{
						curROI2 = roi;
						m_Cent2 = new Centroid();
					}
				}
				// Only the primary box and centroid are handed to the track-region processors.
				UpdateTrackRegionsInProcessLists();
			}
			// The call runs outside this lock; ImageHandler takes the same lock itself.
			if(currentImage!=null)
			{	
				// The frame is reprocessed straight away, so the new centroids show up
				// without waiting for the next frame.
				ImageHandler(null, new Imager.ImageEventArgs(currentImage, true));
			}
		}
		/// <summary>
		/// Every pre-processor that implements ITrackRegion gets the primary centroid and box; null
		/// values turn their tracking off.
		/// </summary>
		private void UpdateTrackRegionsInProcessLists()
		{
			if(thePreImageProcessorList!=null)
			{
				foreach(object obj in thePreImageProcessorList)
				{
					if(obj is ITrackRegion)
					{
						((ITrackRegion)obj).Cent = m_Cent;
						((ITrackRegion)obj).Roi = curROI;
					}
				}
			}
		}
		#endregion

		#region PreviewWindow methods

		// Once the the PreviewWindow is paint refresh when needed
		public void PreviewWindowPaint(object sender, PaintEventArgs pea)
		{
			Graphics g = pea.Graphics;
		
			/* Do Nothing */
		}

		/// <summary>
		/// Shares bBlocking, ptBeg and ptEnd with the live box, so a drag on either box moves the
		/// same state.
		/// </summary>
		public void PreviewWindowMouseDown(object sender, MouseEventArgs mea)
		{
			if(dontTouch)
				return;
			bBlocking = true;
			ptBeg = ptEnd = new Point(mea.X, mea.Y);
		}

		public void PreviewWindowMouseMove(object sender, MouseEventArgs mea)
		{
			if(bBlocking)
			{
				ptEnd = new Point(mea.X, mea.Y);
				previewWindow.Invalidate();
			}
		}

		/// <summary>
		/// A preview drag only records rectBox and marks it valid; unlike the live box it sets no
		/// tracking region.
		/// </summary>
		public void PreviewWindowMouseUp(object sender, MouseEventArgs mea)
		{
			if(bBlocking)
			{
				Graphics g = this.previewWindow.CreateGraphics();
				// Draw the last rectangle, clipping the borders to the picture box

				rectBox = Rect(ptBeg, ptEnd);

				g.DrawRectangle(Pens.Red, rectBox);
				g.Dispose();
				bBlocking = false;
				bValidBox = true;
				if(this.previewWindow != null) previewWindow.Invalidate();
				if(this.livePictureBox != null) livePictureBox.Invalidate();
			}
		}
		#endregion

		/// <summary>
		/// Runs each processor in list order on the shared currentImage, passing the primary box;
		/// each receives the image by reference and may replace it.
		/// </summary>
		private void ProcessImage(ArrayList ProcessList)
		{

			if (ProcessList!=null && currentImage!=null)
			{
				lock(this)
				{
					// Every entry must be an IImageProcessable, because the foreach casts each
					// one.
					foreach (IImageProcessable proc in ProcessList)
					{
						proc.ProcessImage(ref currentImage, curROI);

						if(currentImage == null) break;	// process list destroyed the image
					}
				}
			}
		
		}

		/// <summary>
		/// Setting this also updates the primary centroid at once; the checkbox handler sets only
		/// the field, which ImageHandler copies to both centroids on the next frame.
		/// </summary>
		public bool DarkSpot
		{
			get
			{
				return darkSpot;
			}
			set
			{
				darkSpot = value;
				if(m_Cent!=null)
					m_Cent.Inverse	= darkSpot;
			}
		}

		/// <summary>
		/// The ImageEvent handler delegate. Called when new images are available
		/// in the ImagerLibrary. This is the core routine where these images are then acted
		/// upon by image processing programs and displayed.
		/// </summary>
		/// <param name="iTech">The imager technology that produced the event.</param>
		/// <param name="imageRef">The image event argument containing the image.</param>
		/// <returns>nothing</returns>
		public void ImageHandler(object iTech, Imager.ImageEventArgs imageRef)
		{
			// Frames without an image are ignored.
			if(imageRef==null || imageRef.theImage==null)
				return;

			// get this image ready for processing

			lock(this) 	// single thread the imaging
			{
				// From here until AssignImage the frame is shared state, so all steps run under
				// the lock.
				currentImage = lastImage = imageRef.theImage;

				// The first frame seeds both stretch snapshots from its own settings.
				if(!LiveStretchVals.Initialized)
				{
					this.SetStretchVals(ref LiveStretchVals, currentImage);
					this.SetStretchVals(ref CurrentStretchVals, currentImage);
				}
				if(m_Cent!=null && curROI!=null)
				{
					m_Cent.Inverse = darkSpot;

					// The box is moved to its centroid and the centroid recomputed until it lies
					// within 0.7 pixel of the box centre; the counter check allows at most 12
					// passes, ending when it has fallen below zero.
					int iterations = 10;

					do
					{
						m_Cent.ProcessImage(ref currentImage, curROI);

						if(iterations-- <0 || (Math.Abs(m_Cent.XCentroid - (curROI.XMax-curROI.XSize/2))<=.7 && Math.Abs(m_Cent.YCentroid - (curROI.YMax-curROI.YSize/2))<=.7))
							break;
						else
						{
							// A centroid outside the box leaves the box where it is, so the loop
							// runs out its passes.
							if(curROI.IsWithin((int)m_Cent.XCentroid, (int)m_Cent.YCentroid))
							{
								curROI.MoveTo((int)m_Cent.XCentroid, (int)m_Cent.YCentroid);
							}
						}
					}while(true);

				}
				if(m_Cent2!=null && curROI2!=null)
				{
					m_Cent2.Inverse = darkSpot;

					int iterations = 10;

					do
					{
						m_Cent2.ProcessImage(ref currentImage, curROI2);

						if(iterations-- <0 || (Math.Abs(m_Cent2.XCentroid - (curROI2.XMax-curROI2.XSize/2))<=.7 && Math.Abs(m_Cent2.YCentroid - (curROI2.YMax-curROI2.YSize/2))<=.7))
							break;
						else
						{
							if(curROI2.IsWithin((int)m_Cent2.XCentroid, (int)m_Cent2.YCentroid))
							{
								curROI2.MoveTo((int)m_Cent2.XCentroid, (int)m_Cent2.YCentroid);
							}
						}
					}while(true);

				}
				// Order matters: pre-processors see the raw tracked frame, then capture stretch is
				// applied, then the take list, then the display list.
				ProcessImage(thePreImageProcessorList);

				// While capturing, the capture tab's stretch settings are written into the frame
				// before the take list processes it.
				if (TakingImage && currentImage!=null)
					SetStretchVals(currentImage, CurrentStretchVals);

				// The take list runs on every frame, capturing or not.
				ProcessImage(TakeImageProcessorList);

				// Display processors run on this frame only while the capture tab is the selected
				// one.
				if(currentImageSelected)
					ProcessImage(theImageProcessorList);

				if (TakingImage)
				{
					if(currentImage!=null)
						lastCurrentImage = currentImage;

					// The last entry of the take list must be a ContinSave, since the cast throws
					// otherwise; its file name becomes the capture tab's title.
					ContinSave csave = (ContinSave) takeImageProcessorList[takeImageProcessorList.Count-1];
					if(csave != null)
					{
						CurrentImageName = csave.FileName;
					}
				}

				AssignImage();
			}
		} // End of ImageHandler

		/// <summary>
		/// Moves the processed frame to the capture box and the imager's current image to the live
		/// box; it must run on the UI thread.
		/// </summary>
		private void AssignImage()
		{
			// From another thread the call is queued and returns at once, so the display update
			// runs later, outside the caller's lock.
			if (this.livePictureBox.InvokeRequired)
			{
				// This is a worker thread so delegate the task.
				this.livePictureBox.BeginInvoke(new AssignImageDelegate(this.AssignImage));
				return;
			}

			// Taken as the frame thread takes it, so the frame is read whole, not while a chain
			// works on it.
			lock(this)
			if(TakingImage && currentImage!=null)
			{
				// The capture box gets its own copy of the bitmap and frees the previous copy, so
				// it never shares a bitmap that later processing changes.
				Bitmap imageBitmap = new Bitmap(currentImage.TheBitmap);
				if(imageBitmap!=null)
				{
					if(this.CurrentPictureBox.Image!=null)
						this.CurrentPictureBox.Image.Dispose();
					CurrentPictureBox.Image = imageBitmap;
					CurrentPictureBox.Size = new Size(currentImage.Width, currentImage.Height);
					ContinSave csave = (ContinSave) takeImageProcessorList[takeImageProcessorList.Count-1];
					if(csave != null)
					{
						if(!CurrentImageTab.Font.Bold)
							CurrentImageTab.Font = new Font(CurrentImageTab.Font, CurrentImageTab.Font.Style | FontStyle.Bold);
						CurrentImageTab.Title = CurrentImageTab.Name = CurrentImageName;
					}
				}

			}

			// The live view takes the imager's current image, not the tracked frame.
			LiveImage = theImager.CurrentImage;
			// The live image gets the live stretch settings and is passed through the first
			// display processor, so the display list must hold at least one entry here.
			if(liveSelected && LiveImage!=null && LiveStretchVals.Initialized)
			{
				SetStretchVals(LiveImage, LiveStretchVals);
				// use the first process always for the live image
				IImageProcessable proc = (IImageProcessable) theImageProcessorList[0];
				proc.ProcessImage(ref LiveImage, null);
			}
			livePictureBox.Image = LiveImage.TheBitmap;

			
		}

		// Properties

		public ArrayList TakeImageProcessorList
		{
			get
			{
				return takeImageProcessorList;
			}
			set
			{
				takeImageProcessorList = value;
			}
		}
		/// <summary>
		/// Swapping lists moves the OnRedisplay subscriptions from the old processors to the new
		/// ones under the lock.
		/// </summary>
		public ArrayList TheImageProcessorList
		{
			get
			{
				return theImageProcessorList;
			}
			set
			{
				lock(this)
				{
					if(theImageProcessorList!=null)
					{
						// Delete the subscriptions of the IImageProcessable
						// objects in this list.
						foreach(IImageProcessable proc in theImageProcessorList)
						{
							proc.OnRedisplay -= new RedisplayImageHandler(OnRedisplayHandler);
						}
					}
					theImageProcessorList = value;
					if(value != null)
					{
						foreach(IImageProcessable proc in theImageProcessorList)
						{
							proc.OnRedisplay += new RedisplayImageHandler(OnRedisplayHandler);
						}
					}
				}
			}
		}
		

		/// <summary>
		/// Same subscription handling as TheImageProcessorList, for the processors run before
		/// tracking results are used.
		/// </summary>
		public ArrayList ThePreImageProcessorList
		{
			get
			{
				return thePreImageProcessorList;
			}
			set
			{
				lock(this)
				{
					if(thePreImageProcessorList!=null)
					{
						// Delete the subscriptions of the IImageProcessable
						// objects in this list.
						foreach(IImageProcessable proc in thePreImageProcessorList)
						{
							proc.OnRedisplay -= new RedisplayImageHandler(OnRedisplayHandler);
						}
					}
					thePreImageProcessorList = value;
					if(value != null)
					{
						foreach(IImageProcessable proc in thePreImageProcessorList)
						{
							proc.OnRedisplay += new RedisplayImageHandler(OnRedisplayHandler);
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates the list on first use; the new processor gets no OnRedisplay subscription here.
		/// </summary>
		public void preProcAdd(IImageProcessable iProc)
		{
			lock(this)
			{
				if(thePreImageProcessorList==null)
				{
					thePreImageProcessorList = new ArrayList();
				}
				thePreImageProcessorList.Add(iProc);
			}
		}

		public void preProcRemove(IImageProcessable iProc)
		{
			lock(this)
			{
				if(thePreImageProcessorList==null)
					return;
				thePreImageProcessorList.Remove(iProc);
			}
		}


		/// <summary>
		/// Recognises the live tab, the capture tab while capturing, and any saved image name.
		/// </summary>
		public bool DoesControl(string name)
		{
			if(name == this.Name) return true;
			if(TakingImage && name==this.CurrentImageTab.Title) return true;
			if(pics.Contains(name)) return true;

			return false;
		}

		// subscriptions occur when a user selects an image to display
		public void dispProcAdd(IImageProcessable iProc, string name)
		{
			// Called when a tab is chosen: the name selects a saved image, the live image or the
			// current capture, and that image's stored stretch settings are applied before
			// display.
			ValvinexImage image=null;
			selectedImage = name;
			// The live tab's name is this.Name, set in the Images setter.
			liveSelected = selectedImage==this.Name?true:false;

			currentImageSelected = TakingImage && selectedImage==this.CurrentImageTab.Name?true:false;

			// A saved image takes precedence, and it also becomes the target of later redisplays.
			if(pics.Contains(name))
			{
				editImage = pics[name];
				image = editImage;
			}

			// Handle processing of live image
			else if(this.liveSelected && LiveImage!=null)
			{
				image = LiveImage;
				SetStretchVals(LiveImage, LiveStretchVals);
			}

			// Handle processing of current image
			else if (this.currentImageSelected && this.lastCurrentImage!=null)
			{
				image = lastCurrentImage;
				SetStretchVals(lastCurrentImage,	CurrentStretchVals);
			}

			lock(this)
			{
				// The histogram is primed with the chosen image's stretch settings and run on it
				// at once, so it shows data before the next frame.
				if(iProc is HistogramDisplay) // only one histogram in Drizzle
				{
					hist = (HistogramDisplay)iProc;
					hist.InitProcess();
					if(image!=null) // if we have already an image stored do the data processing to let the histogram update immediately
					{
						this.hist.TheMax = image.MaxIntensity;
						this.hist.LoStretchNum = image.LoStretch;
						this.hist.HiStretchNum = image.HiStretch;
						this.hist.Gamma = image.Gamma;
						this.hist.AutoStretchValue = image.AutoStretchVal;
						this.hist.AutoStretch = image.AutoStretch;
						hist.ProcessImage(ref image,null);
					}
				}

				// Only live or capture selections join the per-frame display list; a saved image's
				// processor is only subscribed for redisplay.
				if(liveSelected || currentImageSelected)
				{
					if(theImageProcessorList==null)
					{
						theImageProcessorList = new ArrayList();
					}
					theImageProcessorList.Add(iProc);
				}

				iProc.OnRedisplay += new RedisplayImageHandler(OnRedisplayHandler);
			}

			// Live and capture views refresh through AssignImage; a saved image is shown directly
			// in its own box.
			if(image!=null)
			{
				if(liveSelected || currentImageSelected)
					AssignImage();
				else if(pBoxes.Contains(name))
					pBoxes[name].Image = image.TheBitmap;
			}
		}

		/// <summary>
		/// Copy settings from an image into a snapshot and mark it initialised.
		/// </summary>
		private void SetStretchVals(ref StretchVals vals, ValvinexImage image)
		{
			vals.Initialized = true;
			vals.MaxIntensity = image.MaxIntensity;
			vals.HiStretch = image.HiStretch;
			vals.LoStretch = image.LoStretch;
			vals.Gamma = image.Gamma;
			vals.AutoStretch = image.AutoStretch;
			vals.AutoStretchVal = image.AutoStretchVal;
		}
		
		/// <summary>
		/// Push a snapshot back into an image; throws if the snapshot was never filled.
		/// </summary>
		private void SetStretchVals(ValvinexImage image, StretchVals vals)
		{
			if(!vals.Initialized)
				throw new Exception("StretchVal Not Initialized");
			image.MaxIntensity = vals.MaxIntensity;
			image.HiStretch = vals.HiStretch;
			image.LoStretch = vals.LoStretch;
			image.Gamma = vals.Gamma;
			image.AutoStretch = vals.AutoStretch;
			image.AutoStretchVal = vals.AutoStretchVal;
		}
		/// <summary>
		/// Copy settings from a histogram into a snapshot, used when the user changes the
		/// histogram.
		/// </summary>
		private void SetStretchVals(ref StretchVals vals, HistogramDisplay histo)
		{
			vals.Initialized = true;
			vals.MaxIntensity = histo.TheMax;
			vals.HiStretch = histo.HiStretchNum;
			vals.LoStretch = histo.LoStretchNum;
			vals.Gamma = histo.Gamma;
			vals.AutoStretch = histo.AutoStretch;
			vals.AutoStretchVal= histo.AutoStretchValue;
		}

		/// <summary>
		/// Push a snapshot into a histogram; throws if the snapshot was never filled.
		/// </summary>
		private void SetStretchVals(HistogramDisplay histo, StretchVals vals)
		{
			if(!vals.Initialized)
				throw new Exception("StretchVal Not Initialized");
			histo.TheMax = vals.MaxIntensity;
			histo.HiStretchNum = vals.HiStretch;
			histo.LoStretchNum = vals.LoStretch;
			histo.Gamma = vals.Gamma;
			histo.AutoStretch = vals.AutoStretch;
			histo.AutoStretchValue = vals.AutoStretchVal;
		}

		/// <summary>
		/// Also clears the live selection; with no display list the processor's OnRedisplay
		/// subscription is left in place.
		/// </summary>
		public void dispProcRemove(IImageProcessable iProc)
		{
			lock(this)
			{
				liveSelected = false;
				if(theImageProcessorList==null)
					return;
				theImageProcessorList.Remove(iProc);
				iProc.OnRedisplay -= new RedisplayImageHandler(OnRedisplayHandler);
			}
		}

		private void SendSettingsToImager(ValvinexImage image)
		{
			// Make image and imager's stretch params the same.
			TheImager.LoStretch = image.LoStretch;
			TheImager.HiStretch = image.HiStretch;
			TheImager.Gamma = image.Gamma;
			TheImager.AutoStretch = image.AutoStretch;
			TheImager.AutoStretchVal = image.AutoStretchVal;

		}

		/// <summary>
		/// Handles redisplay requests from processors and from the zoom controls, which pass nulls.
		/// It stores histogram changes, then repaints the live, capture or saved view.
		/// </summary>
		public void OnRedisplayHandler(object source, ImageEventArgs eventArgs)
		{
			// Histogram changes are saved into whichever snapshot matches the selected view, so
			// the next frame keeps them.
			if(eventArgs!=null && source is HistogramDisplay)
			{
				HistogramDisplay hd = (HistogramDisplay) source;
				if(liveSelected)
				{
					SetStretchVals(ref LiveStretchVals, hd);
				}
				else if (currentImageSelected)
				{
					SetStretchVals(ref CurrentStretchVals, hd);
				}
			}

			// The live box is repainted here only when no drag is in progress and the imager is
			// not live or can be aborted; otherwise frames refresh it.
			if(!bBlocking && liveSelected && (!TheImager.Live || TheImager.Abortable))
			{
				Bitmap newBitmap;
				if(LiveImage!=null)
					newBitmap = LiveImage.TheBitmap;
				else return;

				livePictureBox.Image = newBitmap;
				livePictureBox.Refresh();
				if(source is UserControl)
					((UserControl)source).Invalidate();
				if(previewWindow!=null)
				{
					previewWindow.Image = newBitmap;
					previewWindow.Refresh();
				}
			}
			// For the capture view a fresh bitmap copy is shown; the return skips the saved-image
			// branch.
			if(!bBlocking && currentImageSelected && TheImager.Abortable)
			{
				Bitmap newBitmap;
				if(lastCurrentImage!=null)
					newBitmap = new Bitmap(lastCurrentImage.TheBitmap);
				else
					return;

				// The copy shown before is the box's own, so it is freed.
				if(CurrentPictureBox.Image!=null)
					CurrentPictureBox.Image.Dispose();
				CurrentPictureBox.Image = newBitmap;
				CurrentPictureBox.Refresh();
				if(source is UserControl)
					((UserControl)source).Invalidate();
				if(previewWindow!=null)
				{
					previewWindow.Image = newBitmap;
					previewWindow.Refresh();
				}
				return;
			}

			// Outside a capture the edited saved image is shown in its own box.
			if(!TakingImage)
			{
				Bitmap newEditedImage;

				if(editImage!=null)
					newEditedImage = editImage.TheBitmap;
				else return;
				
				if(pBoxes.Contains(selectedImage))
				{
					pBoxes[selectedImage].Image = newEditedImage;
					pBoxes[selectedImage].Refresh();

					if(source is UserControl) ((UserControl)source).Invalidate();
				}
			}
		}

		/// <summary>
		/// The file type is read from settings at each save; the path is ImageDir, a backslash, the
		/// name and the type's extension.
		/// </summary>
		public void SaveImage(string name)
		{
			// Saves the file in the settings.FileType type (compressed or not)
			FileType = settings.FileType;
			if(pics.Contains(name))
				pics[name].SaveToFile(settings.ImageDir+"\\"+name+ValvinexImage.FileTypeExt(FileType), FileType);
		}

		/// <summary>
		/// Assigning the imager subscribes ImageHandler to its new-image event, which is what
		/// starts frame processing.
		/// </summary>
		public AImager TheImager
		{
			get
			{
				return theImager;
			}
			set
			{
				theImager = value;
				theImager.OnNewImage					+= new AImager.ImageHandler(ImageHandler);
			}
		}
		AImager theImager=null;

		/// <summary>
		/// A null picture makes a capture tab in progress; a picture makes a saved-image tab
		/// registered under ObjName.
		/// </summary>
		public void CreateImageTab(string ObjName, ValvinexImage pic)
		{
		
			System.Windows.Forms.PictureBox ImageBox = new System.Windows.Forms.PictureBox();

			ImageBox.SuspendLayout();
			ImageBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
			ImageBox.Cursor = System.Windows.Forms.Cursors.Cross;
			ImageBox.Name = ObjName+"PictureBox";
			if(pic!=null)
				ImageBox.Size = new System.Drawing.Size(pic.Width, pic.Height);
			else
				ImageBox.Size = new System.Drawing.Size(640, 480);
			ImageBox.TabIndex = 0;
			ImageBox.TabStop = false;

			Crownwood.DotNetMagic.Controls.TabPage objPage = new Crownwood.DotNetMagic.Controls.TabPage();
			objPage.SuspendLayout();
			objPage.Controls.Add(ImageBox);
			objPage.Location = new System.Drawing.Point(4, 22);
			objPage.Name = objPage.Title = ObjName;
			// Saved-image tabs are 80 pixels wider than the picture; capture tabs default to
			// 720x480.
			if(pic!=null)
				objPage.Size = new System.Drawing.Size(pic.Width+80, pic.Height);
			else
				objPage.Size = new System.Drawing.Size(720, 480);
			objPage.TabIndex = 0;
			objPage.AutoScroll = true;

			
			images.TabPages.Add(objPage);

			// Starting a capture resets the frame references and copies the live stretch values as
			// the capture's starting settings.
			if(pic==null)
			{
				CurrentImageTab = objPage;
				CurrentPictureBox = ImageBox;
				CurrentObjName = ObjName;
				TakingImage = true;

				CurrentPictureBox.Paint     += new PaintEventHandler(this.CurrentImagePaint);
				defFont = CurrentImageTab.Font;

				// make the title bold while the image is being taken
				CurrentImageTab.Font = new Font(CurrentImageTab.Font, CurrentImageTab.Font.Style | FontStyle.Bold);
				objPage.Title = ObjName;

				currentImage=null;
				lastImage=null;
				lastCurrentImage=null;

				CurrentStretchVals = LiveStretchVals;
			}
			else
			{
				// The picture and its box are registered under the same name, which DoesControl,
				// SaveImage and RemoveImage look up.
				ImageBox.Image = pic.TheBitmap;
				pics.Add(ObjName, pic);
				pBoxes.Add(ObjName, ImageBox);
			}

            images.SelectedTab = objPage;
			objPage.ResumeLayout(true);
			ImageBox.ResumeLayout(true);
		}
		/// <summary>
		/// The box's image is cleared before the picture is disposed, then both entries are
		/// removed.
		/// </summary>
		public void RemoveImage(string name)
		{
			// Safely remove an image from the collection
			if(pics.Contains(name))
			{
				// The closed tab's picture box may still be painted after its image is gone.
				pBoxes[name].Image = null;
				pics[name].Dispose();
				pics.Remove(name);
				pBoxes.Remove(name);
			}
		}

		/// <summary>
		/// Ends the capture, restores the tab font and, if any frame was captured, turns the last
		/// one into a saved image under the capture name with the capture stretch settings.
		/// </summary>
		public void StopTakingImage()
		{
			TakingImage = false;
			CurrentImageTab.Font = defFont;

			if(lastCurrentImage!=null)
			{	
				CurrentPictureBox.Paint     -= new PaintEventHandler(this.CurrentImagePaint);

				// A new image is built from the last frame, so later frames cannot change the
				// saved copy.
				ValvinexImage newImage = new ValvinexImage(lastCurrentImage);

				this.SetStretchVals(newImage, CurrentStretchVals);

				CurrentImageTab.Title = CurrentImageTab.Name = CurrentImageName;

				pics.Add(CurrentImageTab.Title, newImage);
				pBoxes.Add(CurrentImageTab.Title, CurrentPictureBox);
				CurrentPictureBox.Image = newImage.TheBitmap;
				this.CurrentPictureBox.Refresh();
				// When the tab is already selected, selection passes through the live tab so it
				// changes again.
				if(images.SelectedTab!=CurrentImageTab)
					images.SelectedTab = CurrentImageTab;
				else
				{
					images.SelectedTab = LiveImageTab;
					images.SelectedTab = CurrentImageTab;
				}
            }
		}

		private void darkSpotCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			darkSpot = darkSpotCheckBox.Checked;
		}

		/// <summary>
		/// Both zoom controls trigger a redisplay with no source, which repaints the selected view.
		/// </summary>
		private void zoomRoiCheckbox_CheckedChanged(object sender, System.EventArgs e)
		{
			OnRedisplayHandler(null, null);
		}

		private void zoomUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			OnRedisplayHandler(null, null);
		}

		// Private variables used in imaging

		private Bitmap remBitmap;
		private ValvinexImageCollection pics;
		private PictureBoxCollection pBoxes;
		/// <summary>
		/// True between a press and release on either picture box; redisplays skip repainting while
		/// it is set.
		/// </summary>
		private bool bBlocking;
		private bool bValidBox;
		private Point ptBeg;
		private Point ptEnd;
		private Rectangle rectBox;
		private double windowScale;
		public Centroid sacCent;
		private Centroid m_Cent;
		private Centroid m_Cent2;
		public LANRITOR.TelescopeControl ScopeControl;
		private ROI curROI;
		private ROI curROI2;
		/// <summary>
		/// The frame being processed, shared by ImageHandler, ProcessImage and AssignImage under
		/// lock(this).
		/// </summary>
		private ValvinexImage currentImage;
		public ShftAndComb sac;
		private ValvinexImage lastCurrentImage;
		private ValvinexImage LiveImage;

		private RedisplayImageHandler RedisplayHandler;

		private ArrayList takeImageProcessorList;
		private ArrayList theImageProcessorList;
		private ArrayList thePreImageProcessorList;

		private HistogramDisplay hist;

		private ValvinexImage editImage;
		private string selectedImage;
		delegate void AssignImageDelegate();

		// image stuff
		public ValvinexImage.FileType	FileType;

		private bool liveSelected;
		private bool currentImageSelected;

		ValvinexImage lastImage;

		/// <summary>
		/// True from CreateImageTab with no picture until StopTakingImage.
		/// </summary>
		bool TakingImage = false;
		public string CurrentImageName = "";
		
		// ImageBox stuff
		private Crownwood.DotNetMagic.Controls.TabPage LiveImageTab;
		private Crownwood.DotNetMagic.Controls.TabPage CurrentImageTab;
		public System.Windows.Forms.PictureBox CurrentPictureBox;
		private System.Windows.Forms.PictureBox previewWindow;
		private StatsDisplay statsDisp;
		private Crownwood.DotNetMagic.Controls.TabControl images;

		private string CurrentObjName;
		private System.Drawing.Font defFont;

		// remote access

		public LANRITOR.RemAccess.Status ImageLive(string filename)
		{
			// Writes the live image as JPEG through the reusable remBitmap; any exception drops
			// that bitmap and reports ImageNotAvailable.
			if(LiveImage!=null)
			{
				lock(this)
				{
					try
					{					
						LiveImage.ConvToBitmap(ref remBitmap);
						remBitmap.Save(filename,System.Drawing.Imaging.ImageFormat.Jpeg);
						return LANRITOR.RemAccess.Status.OK;
					}
					catch(Exception)
					{
						remBitmap = null;						
						return LANRITOR.RemAccess.Status.ImageNotAvailable;
					}
				}
			}

			return LANRITOR.RemAccess.Status.ImageNotAvailable;
		}
		/// <summary>
		/// Exports the last captured frame in the configured bitmap format.
		/// </summary>
		public LANRITOR.RemAccess.Status ImageNow(string filename)
		{
			if(lastCurrentImage!=null)
			{
				lock(this)
				{	
					try
					{						
						// Only the bitmap file types, those before float32, are served. Any other
						// type falls through and reports that no image is available.
						if(settings.FileType < ValvinexImage.FileType.float32)			// if the images do not need a conversion
						{											// used for faster remote live screening
							lastCurrentImage.ConvToBitmap(ref remBitmap);
							remBitmap.Save(filename,convertFT(settings.FileType));
							return LANRITOR.RemAccess.Status.OK;
						}
					}
					catch(Exception)
					{
						remBitmap = null;						
						return LANRITOR.RemAccess.Status.ImageNotAvailable;
					}
				}
			}

			return LANRITOR.RemAccess.Status.ImageNotAvailable;
		}

		/// <summary>
		/// Sets both tracking boxes as drawing them does: square boxes of the given sides centred
		/// on the given image points. Refused while the boxes are locked.
		/// </summary>
		public LANRITOR.RemAccess.Status TrackBox(int Size1, int X1, int Y1, int Size2, int X2, int Y2)
		{
			// Refused while boxes are locked; otherwise both boxes are cleared first so the first
			// square becomes the primary box and the second the other one.
			if(dontTouch)
				return LANRITOR.RemAccess.Status.Error;
			lock(this)
			{
				curROI = curROI2 = null;
				m_Cent = m_Cent2 = null;
			}
			// Each square is centred on its point: size 20 at (100,80) gives a rectangle at
			// (90,70) with sides 20.
			SetTrackBoxes(new Rectangle(X1 - Size1/2, Y1 - Size1/2, Size1, Size1), new Rectangle(X2 - Size2/2, Y2 - Size2/2, Size2, Size2));
			// The repaint is queued on the UI thread, and only once the box has a window handle.
			if(livePictureBox.IsHandleCreated)
				livePictureBox.BeginInvoke(new MethodInvoker(livePictureBox.Invalidate));
			return LANRITOR.RemAccess.Status.OK;
		}

		/// <summary>
		/// Maps bitmap file types to GDI+ formats; any other type falls back to BMP.
		/// </summary>
		System.Drawing.Imaging.ImageFormat convertFT(ValvinexImage.FileType ftIn)
		{
			switch(ftIn)
			{
				case ValvinexImage.FileType.BITMAP:
					return ImageFormat.Bmp;
				
				case ValvinexImage.FileType.GIF:
					return ImageFormat.Gif;
				
				case ValvinexImage.FileType.JPEG:
						return ImageFormat.Jpeg;
				
				case ValvinexImage.FileType.PNG:
					return ImageFormat.Png;
				
				case ValvinexImage.FileType.TIFF:
					return ImageFormat.Tiff;
			}

			return ImageFormat.Bmp;
		}
	}
}
