/*
 * Connects an imager's frame stream to a set of WinForms picture boxes: a live tab, a preview
 * window and, while a capture runs, a per-object tab. Each new frame arrives through ImageHandler.
 * It tracks a centroid inside the user's box, runs the pre-process, capture and display processor
 * lists in that order, and then passes the result to the UI thread through AssignImage. Mouse
 * drags on the live box set the tracking box (curROI), and drags on the preview window set a zoom
 * region (pvwROI) that the paint handlers use to enlarge part of the frame. TheImager has to be
 * assigned before Images, because the Images setter reads the imager's name.
 */
namespace Valvinex.Imaging {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using Valvinex.Imager;
	using Valvinex.Controls;

	using System.Collections;
	using Crownwood.DotNetMagic.Controls;
	using TabPage = Crownwood.DotNetMagic.Controls.TabPage;
	using TabControl = Crownwood.DotNetMagic.Controls.TabControl;

	public partial class ImageManager {
		/// <summary>
		/// When true, mouse presses on either window are ignored, so neither the tracking box nor
		/// the zoom region can be redrawn.
		/// </summary>
		public bool dontTouch = false;
		private bool currentLive = false;
		public bool track = false;
		private bool darkSpot = false;

		private TabPage LiveImageTab;
		private PictureBox livePictureBox;
		private PictureBox previewWindow;
		private StatsDisplay statsDisp;
		private Valvinex.Imager.AImager theImager = null;
		private string name ;
		private TabControl images ;
		/// <summary>
		/// CreateImageTab sets this when it opens a capture tab without a picture, and
		/// StopTakingImage clears it. While it is true, each frame is also copied into
		/// CurrentPictureBox.
		/// </summary>
		private bool TakingImage = false ;

		public PictureBox PreviewWindow {
			set {
				// Assigning a box also subscribes the drag and paint handlers that build and show
				// pvwROI.
				previewWindow = value;
				previewWindow.MouseDown += new MouseEventHandler(PreviewWindowMouseDown);
				previewWindow.MouseMove += new MouseEventHandler(PreviewWindowMouseMove);
				previewWindow.MouseUp += new MouseEventHandler(PreviewWindowMouseUp);
				previewWindow.Paint += new PaintEventHandler(PreviewWindowPaint);
			}
			get {
				return previewWindow;
			}
		}
		public StatsDisplay StatsDisp {
			set {
				statsDisp = value;
			}
		}

		public string Name {
			get {
				return name; 
			}
			set {
				name = value;
			}
		}

		public TabControl Images {
			get {
				return images;
			}
			set {
				// Setting the control builds the live picture box and its tab and adds them to it.
				// This reads theImager.Name, so TheImager must already be set.
				images = value;

				livePictureBox = new PictureBox();
				
				livePictureBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
				livePictureBox.Cursor = Cursors.Cross;
				livePictureBox.Name = this.theImager.Name;
				livePictureBox.Size = new System.Drawing.Size(640, 480);
				livePictureBox.TabIndex = 0;
				livePictureBox.TabStop = false;
				livePictureBox.MouseDown += new MouseEventHandler(MainWindowMouseDown);
				livePictureBox.MouseMove += new MouseEventHandler(MainWindowMouseMove);
				livePictureBox.MouseUp += new MouseEventHandler(MainWindowMouseUp);
				livePictureBox.Paint += new PaintEventHandler(MainWindowPaint);

				LiveImageTab = new TabPage("Live", livePictureBox);
				LiveImageTab.Enabled = true;
				LiveImageTab.InactiveBackColor = Color.Empty;
				LiveImageTab.InactiveTextBackColor = Color.Empty;
				LiveImageTab.InactiveTextColor = Color.Empty;
				LiveImageTab.Location = new Point(4, 22);
				LiveImageTab.Name = this.theImager.Name;
				LiveImageTab.SelectBackColor = Color.Empty;
				LiveImageTab.SelectTextBackColor = Color.Empty;
				LiveImageTab.SelectTextColor = Color.Empty;
				LiveImageTab.Size = new System.Drawing.Size(720, 478);
				LiveImageTab.Title = string.Format("{0}-Live", this.theImager.Name);
				LiveImageTab.ToolTip = "Live Image";
				images.TabPages.Add(LiveImageTab);
				images.MakePageVisible(LiveImageTab);
				LiveImageTab.AutoScroll = true;
			}
		}

		public void SelectLive() {
			images.SelectedTab = LiveImageTab;
		}

		/// <summary>
		/// True between a mouse press and release on either the live box or the preview window.
		/// Both windows share this flag and ptBeg/ptEnd, so a drag in one also shows in the other's
		/// paint when that window has no box set.
		/// </summary>
		private bool bBlocking;
		private bool bValidBox = false;
		private Point ptBeg, ptEnd;
		private Rectangle rectBox;
		/// <summary>
		/// Ratio of frame width to preview client width, recomputed at each paint. For example, a
		/// 640-pixel frame and a 160-pixel preview give 4.
		/// </summary>
		private double windowScale;

		public Centroid Cent { get { return m_Cent; } }

		public delegate void TrackingStatus(string stat);
		/// <summary>
		/// Raised from MainWindowPaint on every repaint, carrying either the centroid quality or a
		/// prompt to draw a box.
		/// </summary>
		public event TrackingStatus OnTrackingStatus;

		public void MainWindowPaint(object sender, PaintEventArgs pea) {
			Graphics g = pea.Graphics;
			if (livePictureBox.Image != null) {
				// With a zoom region, the region is scaled from preview coordinates to frame
				// pixels and stretched over the whole client area. The three points are the
				// top-left, top-right and bottom-left corners of the destination.
				if (pvwROI != null) { 
					
					Point a = new Point(0, 0);
					Point b = new Point(livePictureBox.ClientSize.Width, 0);
					Point c = new Point(0, livePictureBox.ClientSize.Height);
					Point [] roiPl = {a, b, c};
                

					// Example: a frame 640 wide and a preview 160 wide give scale 4, so a preview
					// box at (10,20) sized 30x15 reads frame pixels (40,80) sized 120x60.
					windowScale = ((double) livePictureBox.Image.Width/ previewWindow.ClientSize.Width);
					Rectangle srcRect = new Rectangle(
						(int) (pvwROI.XMin * windowScale),
						(int) (pvwROI.YMin * windowScale),
						(int) (pvwROI.XSize * windowScale),
						(int) (pvwROI.YSize * windowScale)
						);
        
					GraphicsUnit units = GraphicsUnit.Pixel;
					g.DrawImage(
						livePictureBox.Image,
						roiPl,
						srcRect,
						units);
				}
				else {
					g.DrawImageUnscaled(livePictureBox.Image, 0, 0);
				}
			}
			// The tracking box takes priority over an in-progress drag outline.
			if (curROI != null) {
				g.DrawRectangle(Pens.Red, Rect(curROI));
			}
			else if (bBlocking) {
				g.DrawRectangle(Pens.Red, Rect(ptBeg, ptEnd));
			}

			// The crosshair lines run the full client width and height through the centroid
			// position.
			if (m_Cent != null) {
				g.DrawLine(System.Drawing.Pens.GreenYellow, new Point((int) m_Cent.XCentroid, 0), new Point((int) m_Cent.XCentroid, livePictureBox.ClientSize.Height));
				g.DrawLine(System.Drawing.Pens.GreenYellow, new Point(0, (int) m_Cent.YCentroid), new Point(livePictureBox.ClientSize.Width, (int) m_Cent.YCentroid));
				if (OnTrackingStatus != null) {
					OnTrackingStatus(string.Format("Quality : {0}%", m_Cent.Quality));
				}
			} else if (OnTrackingStatus != null) {
				OnTrackingStatus("Draw box around object to begin tracking");
			}
			// The scope auto tracker's reference point is shown as a 30-pixel gold circle with a
			// cross.
			if ((ScopeControl != null) && (ScopeControl.Tracking)) {
				int rx = (int) ScopeControl.AutoTracker.RefX;
				int ry = (int) ScopeControl.AutoTracker.RefY;
				g.DrawEllipse(System.Drawing.Pens.Gold, rx - 15, ry - 15, 30, 30);
				g.DrawLine(System.Drawing.Pens.Gold, rx, ry - 15, rx, ry + 15);
				g.DrawLine(System.Drawing.Pens.Gold, rx - 15, ry, rx + 15, ry);
			}
		}

		/// <summary>
		/// Paints the capture tab the same way as the live view, but draws the centroid crosshair
		/// only while a capture is running. The line lengths come from the live box's size.
		/// </summary>
		public void CurrentImagePaint(object sender, PaintEventArgs pea) {
			Graphics g = pea.Graphics;
			if (CurrentPictureBox.Image != null) {
				if (pvwROI != null) { 
					
					Point a = new Point(0, 0);
					Point b = new Point(CurrentPictureBox.ClientSize.Width, 0);
					Point c = new Point(0, CurrentPictureBox.ClientSize.Height);
					Point [] roiPl = {a, b, c};
                

					windowScale = ((double) CurrentPictureBox.Image.Width/ previewWindow.ClientSize.Width);
					Rectangle srcRect = new Rectangle(
						(int) (pvwROI.XMin * windowScale),
						(int) (pvwROI.YMin * windowScale),
						(int) (pvwROI.XSize * windowScale),
						(int) (pvwROI.YSize * windowScale)
						);
        
					GraphicsUnit units = GraphicsUnit.Pixel;
					g.DrawImage(
						CurrentPictureBox.Image,
						roiPl,
						srcRect,
						units);
				}
				else {
					g.DrawImageUnscaled(CurrentPictureBox.Image, 0, 0);
				}
			}
			if ((TakingImage) && (m_Cent != null)) {
				g.DrawLine(System.Drawing.Pens.GreenYellow, new Point((int) m_Cent.XCentroid, 0), new Point((int) m_Cent.XCentroid, livePictureBox.ClientSize.Height));
				g.DrawLine(System.Drawing.Pens.GreenYellow, new Point(0, (int) m_Cent.YCentroid), new Point(livePictureBox.ClientSize.Width, (int) m_Cent.YCentroid));
				
			}
		}


		/// <summary>
		/// Normalizes two corners dragged in any direction. For example, (50,80) to (20,30) gives x
		/// 20, y 30, width 30, height 50.
		/// </summary>
		private Rectangle Rect(Point ptBeg, Point ptEnd) {
			return new Rectangle(
				Math.Min(ptBeg.X, ptEnd.X),
				Math.Min(ptBeg.Y, ptEnd.Y),
				Math.Abs(ptEnd.X - ptBeg.X),
				Math.Abs(ptEnd.Y - ptBeg.Y));
		}

		private Rectangle Rect(ROI roi) {
			return new Rectangle(roi.XMin, roi.YMin, roi.XSize, roi.YSize);
		}

		public ROI MainROI { get { return curROI; } }

		/// <summary>
		/// Tracking box in live-box coordinates, or null when no valid box was drawn. ImageHandler
		/// moves it each frame to follow the centroid.
		/// </summary>
		private ROI curROI = null;

		/// <summary>
		/// Zoom region in preview-window coordinates; null means frames are drawn unscaled.
		/// </summary>
		private ROI pvwROI = null;

		/// <summary>A press starts a box unless the box is locked; moving with the button held stretches it.</summary>
		public void MainWindowMouseDown(object sender, MouseEventArgs mea) {
			if (dontTouch)
				return;
			bBlocking = true;
			ptBeg = ptEnd = new Point(mea.X, mea.Y);
		}

		public void MainWindowMouseMove(object sender, MouseEventArgs mea) {
			if (bBlocking) {
				ptEnd = new Point(mea.X, mea.Y);
				livePictureBox.Invalidate();
			}
		}

		public void MainWindowMouseUp(object sender, MouseEventArgs mea) {
			if (bBlocking) {
				System.Drawing.Graphics g = livePictureBox.CreateGraphics();
				// The outline is drawn at once with CreateGraphics, and then the box is checked.
				// Example: a drag from (100,100) to (103,150) is 3 wide, so the box and centroid
				// are cleared and tracking stops. A box starting past the frame is also cleared;
				// the frame is taken as 640x480 when none has arrived yet.
				rectBox = Rect(ptBeg, new Point(mea.X, mea.Y));
				g.DrawRectangle(Pens.Red, rectBox);
				g.Dispose();
				bBlocking = false;
				bValidBox = true;

				// If box is too small or invalid, invalidate ROI
				if (rectBox.Width < 5 || rectBox.Height < 5 || (rectBox.Top > ((currentImage != null) ? currentImage.Height : 480) || (rectBox.Left > ((currentImage != null) ? currentImage.Width : 640)))) {
					curROI = null;
					m_Cent = null;
				}
				else {
					// Each new box gets a fresh Centroid, and both are handed to every
					// ITrackRegion processor in the pre-process list.
					curROI = new ROI(rectBox.Left, rectBox.Top, rectBox.Right, rectBox.Bottom,
						(currentImage != null) ? currentImage.Width : 640, (currentImage != null) ? currentImage.Height : 480);
					m_Cent = new Centroid();
					this.UpdateTrackRegionsInProcessLists();
				}
            
				livePictureBox.Invalidate();
			}
		}

		public Centroid sacCent;

		private Centroid m_Cent = null;

		/// <summary>
		/// Only processors that implement ITrackRegion are updated. Processors added later through
		/// preProcAdd get the box only at the next valid drag.
		/// </summary>
		private void UpdateTrackRegionsInProcessLists() {
			if (ThePreImageProcessorList != null) {
				foreach (object aProc in ThePreImageProcessorList) {
					if (aProc is ITrackRegion) {
						((ITrackRegion)aProc).Cent = m_Cent;
						((ITrackRegion)aProc).Roi = curROI;
					}
				}
			}
		}

		/// <summary>
		/// Draws the zoom region, or the drag outline while no region is set.
		/// </summary>
		public void PreviewWindowPaint(object sender, PaintEventArgs pea) {
			Graphics g = pea.Graphics;
			if (pvwROI != null) {
				g.DrawRectangle(Pens.Red, Rect(pvwROI));
			}
			else if (bBlocking) {
				g.DrawRectangle(Pens.Red, Rect(ptBeg, ptEnd));
			}
		}

		public void PreviewWindowMouseDown(object sender, MouseEventArgs mea) {
			if (dontTouch)
				return;
			bBlocking = true;
			ptBeg = ptEnd = new Point(mea.X, mea.Y);
		}

		public void PreviewWindowMouseMove(object sender, MouseEventArgs mea) {
			if (bBlocking) {
				ptEnd = new Point(mea.X, mea.Y);
				previewWindow.Invalidate();
			}
		}

		public void PreviewWindowMouseUp(object sender, MouseEventArgs mea) {
			if (bBlocking) {
				System.Drawing.Graphics g = previewWindow.CreateGraphics();
				// Unlike the live box, this does not read the release point; it uses the last
				// mouse-move point.
				rectBox = Rect(ptBeg, ptEnd);
				g.DrawRectangle(Pens.Red, rectBox);
				g.Dispose();
				bBlocking = false;
				bValidBox = true;

				// Only a zero-by-zero box, such as a click without movement, clears the zoom
				// region; there is no minimum size.
				if (rectBox.Size.IsEmpty) { 
					pvwROI = null;
				}
				else {
					pvwROI = new ROI(rectBox.Left, rectBox.Top, rectBox.Right, rectBox.Bottom,
						(currentImage != null) ? currentImage.Width : 640, (currentImage != null) ? currentImage.Height : 480);
				}          
				previewWindow?.Invalidate();
				// The live box repaints too, because its paint handler uses pvwROI to enlarge the
				// frame.
				livePictureBox.Invalidate();
			}
		}

		/// <summary>
		/// Runs each processor in list order on the shared currentImage, under the same lock that
		/// the list setters and add/remove methods take. A processor may replace the frame through
		/// the ref argument. If it sets the frame to null, the rest of this list is skipped and
		/// later lists do nothing.
		/// </summary>
		private void ProcessImage(ArrayList ProcessList) {
			if ((ProcessList != null) && (currentImage != null)) {
				lock(this) {
					foreach (IImageProcessable iProc in ProcessList) {
						iProc.ProcessImage(ref currentImage, curROI);
						if (currentImage == null) {
							break;
						}
					}
				}
			}
		}

		private void Images_SelectedIndexChanged(object sender, EventArgs e) {}

		/// <summary>
		/// Stored here and also pushed to the current centroid. ImageHandler copies it onto the
		/// centroid before each frame, so a centroid created later picks it up as well.
		/// </summary>
		public bool DarkSpot {
			get { return darkSpot;}
			set {
				darkSpot = value;
				if (m_Cent != null) {
					m_Cent.Inverse = darkSpot;
				}
			}
		}
		
		private ValvinexImage currentImage = null;

		/// <summary>
		/// Last frame that survived the pre-process list, kept before the capture and display lists
		/// run. OnRedisplayHandler falls back to it when currentImage is null.
		/// </summary>
		private ValvinexImage lastImage;
		
		/// <summary>
		/// Runs on the imager's event thread. It computes the centroid in the box and moves the box
		/// to it. It then runs the pre-process list, remembers lastImage, runs the capture and
		/// display lists, and hands off to the UI.
		/// </summary>
		public void ImageHandler(object iTech, Valvinex.Imager.ImageEventArgs imageRef) {
			currentImage = imageRef.theImage;
			if (m_Cent != null && curROI != null) { 
				m_Cent.Inverse = this.darkSpot;
				m_Cent.ProcessImage(ref currentImage, curROI);
				// The box follows the centroid only when the centroid lies inside it, so a lost
				// target leaves the box where it was.
				if (curROI.IsWithin((int) m_Cent.XCentroid, (int) m_Cent.YCentroid)) {
					curROI.MoveTo((int) m_Cent.XCentroid, (int) m_Cent.YCentroid);
				}
			}
			ProcessImage(thePreImageProcessorList);
			if (currentImage != null) {
				lastImage = currentImage;
			}
			ProcessImage(TakeImageProcessorList);
			ProcessImage(theImageProcessorList);
			AssignImage();
		}

		private void AssignImage() {
			// When called from another thread, this re-queues itself on the live box's UI thread
			// with BeginInvoke, so the frame thread does not wait for the UI.
			if (livePictureBox.InvokeRequired) {
				livePictureBox.BeginInvoke(new AssignImageDelegate(AssignImage));
			}
			else {
				if ((TakingImage) && (currentImage != null)) {
					if (CurrentPictureBox.Image != null) {
						CurrentPictureBox.Image.Dispose();
					}
					// The capture tab gets its own Bitmap copy and the previous one is disposed,
					// so later frames do not change what it shows.
					CurrentPictureBox.Image = new System.Drawing.Bitmap(currentImage.TheBitmap);
					CurrentPictureBox.Size = new System.Drawing.Size(currentImage.Width, currentImage.Height);
					// The last entry in the capture list is read as the saver. Its file name
					// becomes the tab title, and the title is bolded if it is not already.
					ContinSave contsave = (ContinSave) takeImageProcessorList[takeImageProcessorList.Count-1];
					if (contsave != null) {
						if (!CurrentImageTab.Font.Bold)
							CurrentImageTab.Font = new Font(CurrentImageTab.Font, CurrentImageTab.Font.Style | FontStyle.Bold);
						CurrentImageTab.Title = contsave.FileName;
					}

				}
				// The live box shows the imager's current bitmap, not the processed currentImage.
				livePictureBox.Image = theImager.CurrentImage.TheBitmap;
			}
		}

		private delegate void AssignImageDelegate();

		private ArrayList takeImageProcessorList;

		public ArrayList TakeImageProcessorList {
			get { return takeImageProcessorList; }
			set {
				takeImageProcessorList = value;
			}
		}

		private ArrayList theImageProcessorList;

		public ArrayList TheImageProcessorList {
			get { return theImageProcessorList; }
			set {
				// Replacing a list moves the OnRedisplay subscription from the old list's
				// processors to the new list's. The -= with a new delegate instance works because
				// delegates compare by target and method.
				lock (this) {
					if (theImageProcessorList != null) {
						foreach (IImageProcessable iProc in theImageProcessorList) {
							iProc.OnRedisplay -= 
								new RedisplayImageHandler(this.OnRedisplayHandler); 
						}
					}
					theImageProcessorList = value;
					if (value != null) {
						foreach (IImageProcessable iProc in theImageProcessorList) {
							iProc.OnRedisplay += 
								new RedisplayImageHandler(this.OnRedisplayHandler); 
						}
					}
				}
			}
		}

		private ArrayList thePreImageProcessorList;

		public ArrayList ThePreImageProcessorList {
			get { return thePreImageProcessorList; }
			set {
				lock (this) {
					if (thePreImageProcessorList != null) {
						foreach (IImageProcessable iProc in thePreImageProcessorList) {
							iProc.OnRedisplay -= 
								new RedisplayImageHandler(this.OnRedisplayHandler); 
						}
					}
					thePreImageProcessorList = value;
					if (value != null) {
						foreach (IImageProcessable iProc in thePreImageProcessorList) {
							iProc.OnRedisplay += 
								new RedisplayImageHandler(this.OnRedisplayHandler); 
						}
					}
				}
			}
		}

		/// <summary>
		/// These add and remove methods change the lists directly and do not hook OnRedisplay. Only
		/// filters handed over through the list setters trigger redisplay. They take the lock that
		/// a frame holds while it goes through the lists.
		/// </summary>
		public void preProcAdd(IImageProcessable iProc) {
			lock (this) {
				if (thePreImageProcessorList == null) {
					thePreImageProcessorList = new ArrayList();
				}
				thePreImageProcessorList.Add(iProc);
			}
		}

		public void preProcRemove(IImageProcessable iProc) {
			lock (this) {
				if (thePreImageProcessorList == null) {
					return;
				}
				thePreImageProcessorList.Remove(iProc);
			}
		}

		public void dispProcAdd(IImageProcessable iProc) {
			lock (this) {
				if (theImageProcessorList == null) {
					theImageProcessorList = new ArrayList();
				}
				theImageProcessorList.Add(iProc);
			}
		}

		public void dispProcRemove(IImageProcessable iProc) {
			lock (this) {
				if (theImageProcessorList == null) {
					return;
				}
				theImageProcessorList.Remove(iProc);
			}
		}


		public ShftAndComb sac;

		private RedisplayImageHandler RedisplayHandler = null;

		/// <summary>
		/// Called by processors in the hooked lists: copies stretch and gamma onto the imager, then
		/// repaints from the current or last frame unless a drag is in progress. It repaints only
		/// when the imager is not live or is abortable, and does nothing if no frame has arrived.
		/// </summary>
		public void OnRedisplayHandler(Object source, ImageEventArgs eventArgs) {
			if (eventArgs != null) {
				TheImager.LoStretch = eventArgs.theImage.LoStretch;
				TheImager.HiStretch = eventArgs.theImage.HiStretch;
				TheImager.Gamma = eventArgs.theImage.Gamma;
			}
			if (!bBlocking) {
				if (!TheImager.Live || TheImager.Abortable) {
					Bitmap disp;
					if (currentImage != null) {
						disp = currentImage.TheBitmap;
					}
					else if (lastImage != null) {
						disp = lastImage.TheBitmap;
					}
					else {
						return;
					}
					livePictureBox.Image = disp;
					livePictureBox.Refresh();
					if (source is UserControl) {
						((UserControl)source).Invalidate();
					}
					if (previewWindow != null) { 
						previewWindow.Image = disp;
						previewWindow.Refresh();
					}
				}
			}
		}


		public Valvinex.Imager.AImager TheImager {
			// Setting the imager subscribes ImageHandler to its new-frame event, which drives all
			// frame processing here.
			set {
				theImager = value; 
				theImager.OnNewImage += new Valvinex.Imager.AImager.ImageHandler(this.ImageHandler); 
			}
			get { 
				return theImager;
			}
		}

		public LANRITOR.TelescopeControl ScopeControl;

		/// <summary>
		/// With a picture, the new tab just shows it. With null, the tab becomes the capture
		/// target: frames are copied into it, and its title is bolded after the previous font is
		/// saved for StopTakingImage. Either way the new tab is selected.
		/// </summary>
		public void CreateImageTab(string ObjName, Bitmap pic) {
			PictureBox newPictureBox = new PictureBox();
			newPictureBox.SuspendLayout();
			
			newPictureBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			newPictureBox.Cursor = Cursors.Cross;
			newPictureBox.Name = ObjName + "PictureBox";
			newPictureBox.Size = new System.Drawing.Size(640, 480);
			newPictureBox.TabIndex = 0;
			newPictureBox.TabStop = false;

			TabPage newTab = new TabPage();
			newTab.SuspendLayout();
			newTab.Controls.Add(newPictureBox);
			newTab.Location = new Point(4, 22);
			newTab.Name = ObjName;
			newTab.Size = new System.Drawing.Size(720, 478);
			newTab.TabIndex = 0;
			newTab.Title = ObjName;
			newTab.AutoScroll = true;
			
			images.TabPages.Add(newTab);
			if (pic == null) {
				CurrentImageTab = newTab;
				this.CurrentPictureBox = newPictureBox;
				this.CurrentObjName = ObjName;
				this.TakingImage = true;
				CurrentPictureBox.Paint += new PaintEventHandler(CurrentImagePaint);
				defFont = newTab.Font;
				newTab.Font = new Font(newTab.Font, newTab.Font.Style | FontStyle.Bold);
				newTab.Title = ObjName ;
			}
			else {
				newPictureBox.Image = pic;
			}
			images.SelectedTab = newTab;


			newTab.ResumeLayout(true);
			newPictureBox.ResumeLayout(true);
		}

		TabPage CurrentImageTab = null;
		public PictureBox CurrentPictureBox = null;
		string CurrentObjName = null;
		Font defFont;

		/// <summary>
		/// Needs an earlier CreateImageTab call with a null picture, because it uses the capture
		/// tab and box that call set. It restores the saved font and removes the crosshair paint
		/// handler.
		/// </summary>
		public void StopTakingImage() { 
			TakingImage = false;
			CurrentImageTab.Font = defFont;
			CurrentPictureBox.Paint -= new PaintEventHandler(CurrentImagePaint);
			CurrentPictureBox.Refresh();
		}



	}
}
