/*
 * Provides a panel for driving an Autostar telescope and for guiding it from incoming camera
 * frames. The Connect button opens a serial link using the server text and the stored port. The
 * arrow and focus buttons then move the scope while held, with the slew speed set by how far the
 * mouse is dragged from the press point. Choosing an imager registers this control with that image
 * manager as a pre-processor, so each frame goes through ProcessImage to the AutoGuide, which
 * records the frame and the latest reference point for "Track Last". Tracking controls turn on
 * only when the scope is connected and a centroid has been assigned through Cent.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Valvinex.ScopeConnect;
using Valvinex.Imaging;
using Valvinex.Imager;

namespace LANRITOR
{
	/// <summary>
	/// Control panel for the telescope, contains movement buttons and the like.
	/// </summary>
	public partial class TelescopeControl : System.Windows.Forms.UserControl, IImageProcessable, ITrackRegion, IScopeTracking
	{
		/// <summary>
		/// Pixels of drag per slew-speed step: dragging 23 pixels past the press point gives 23/5 =
		/// 4.
		/// </summary>
		private const int SpdTrkGain=5;
		/// <summary>
		/// Upper clamp applied by CheckSlewSpeed.
		/// </summary>
		private const int SpdLimHi=9;
		/// <summary>
		/// Lower clamp, and the speed every slew starts at on mouse down.
		/// </summary>
		private const int SpdLimLo=1;
		
		private System.Windows.Forms.Button UpButton;
		private System.Windows.Forms.Button RightButton;
		private System.Windows.Forms.Button DownButton;
		private System.Windows.Forms.Button LeftButton;
		private System.Windows.Forms.Button ConnectButton;
		private System.Windows.Forms.Button CenterTargetButton;
		private System.Windows.Forms.CheckBox TrackCheckBox;
		private System.Windows.Forms.TextBox serverTextBox;
		private System.Windows.Forms.Label focusLabel;
		private System.Windows.Forms.Button focusOutButton;
		private System.Windows.Forms.Button focusInButton;
		private System.Windows.Forms.Label StatusTitleLabel;
		private System.Windows.Forms.Label StatusBox;
		private System.Windows.Forms.Button setTargButton;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button calButton;
		private System.Windows.Forms.NumericUpDown corrGainUpDown;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox focalLengthTextBox;
		private System.Windows.Forms.ComboBox imagerComboBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button trackLastButton;
		/// <summary>
		/// Raised with true when tracking starts and false when it stops.
		/// </summary>
		private LockTrackRegion lockTrackRegion;   //event handler
		
		/// <summary>
		/// Created unconnected in the constructor; the TheScope setter replaces it and also passes
		/// it to autoTracker.
		/// </summary>
		private Valvinex.ScopeConnect.Autostar theScope;
		/// <summary>
		/// Press point in button coordinates, used as the origin for drag distance while a slew
		/// button is held.
		/// </summary>
		private System.Drawing.Point clickPnt;
		/// <summary>
		/// Last speed sent to the scope; reset to 0 on press so the first CheckSlewSpeed call
		/// always sends a command.
		/// </summary>
		private int slewSpeed;
		/// <summary>
		/// True only between MouseDown and MouseUp on an arrow button; MouseMove ignores drags
		/// otherwise.
		/// </summary>
		private bool spdTrk=false;
		
		private Valvinex.Imaging.AutoGuide autoTracker;
		
		/// <summary>
		/// Holds status text until NewStatus shows it, possibly later on the UI thread.
		/// </summary>
		string newStatus;
		
		/// <summary>
		/// Updated on every ProcessImage call; null until the first frame, which disables Center
		/// Target.
		/// </summary>
		private ValvinexImage lastImage;
		/// <summary>
		/// A value of 0.0 is treated as "no reference recorded" when deciding whether Track Last is
		/// enabled.
		/// </summary>
		private double lastX=0.0;
		private double lastY=0.0;
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Supplies ScopeServer for the text box and ScopePort for Connect; edits to the server box
		/// are written back.
		/// </summary>
		private Valvinex.UserSettings settings= new Valvinex.UserSettings();
		private ProcessingCompleteHandler processComplete;
		/// <summary>
		/// Set to true by the Set Target button.
		/// </summary>
		public bool SetTarget;
		
		private Valvinex.Imager.AImager.StatusHandler statusChanged;
		private Valvinex.Imaging.RedisplayImageHandler redisplay;
		
		public event LockTrackRegion OnLockTrackRegion
		{
			add 
			{ lockTrackRegion += value; }
			remove 
			{ lockTrackRegion -= value; }
		}

		public TelescopeControl()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			// Stays disabled until tracking starts in TrackCheckBox_CheckedChanged.
			CenterTargetButton.Enabled=false;
			UpButton.MouseDown += new MouseEventHandler(UpButton_MouseDown);
			UpButton.MouseUp += new MouseEventHandler(UpButton_MouseUp);
			UpButton.MouseMove += new MouseEventHandler(UpButton_MouseMove);
			DownButton.MouseDown += new MouseEventHandler(DownButton_MouseDown);
			DownButton.MouseUp += new MouseEventHandler(DownButton_MouseUp);
			DownButton.MouseMove += new MouseEventHandler(DownButton_MouseMove);
			LeftButton.MouseDown += new MouseEventHandler(LeftButton_MouseDown);
			LeftButton.MouseUp += new MouseEventHandler(LeftButton_MouseUp);
			LeftButton.MouseMove += new MouseEventHandler(LeftButton_MouseMove);
			RightButton.MouseDown += new MouseEventHandler(RightButton_MouseDown);
			RightButton.MouseUp += new MouseEventHandler(RightButton_MouseUp);
			RightButton.MouseMove += new MouseEventHandler(RightButton_MouseMove);
			focusInButton.MouseDown += new MouseEventHandler(focusInButton_MouseDown);
			focusInButton.MouseUp += new MouseEventHandler(focusInButton_MouseUp);
			
			focusOutButton.MouseDown += new MouseEventHandler(focusOutButton_MouseDown);
			focusOutButton.MouseUp += new MouseEventHandler(focusOutButton_MouseUp);
			
			SetDefaultButtonFaces();
			                                                 
			// Assigning Text raises TextChanged, which writes the same value back into settings.
			serverTextBox.Text=settings.ScopeServer;
            // Must exist before the focal length and gain fields below are filled, because their
            // change handlers write into autoTracker.
            autoTracker = new AutoGuide();
            autoTracker.OnStatus += new AImager.StatusHandler(autoTracker_OnStatus);
			
            autoTracker.OnRedisplay += new Valvinex.Imaging.RedisplayImageHandler(autoTracker_OnRedisplay);
                        
            // Raises focalLengthTextBox_TextChanged, which parses the text and stores the same
            // value back in Fl.
            focalLengthTextBox.Text =""+autoTracker.Fl;
            
            // The gain must lie within the up-down's Minimum and Maximum, or NumericUpDown throws
            // on this assignment.
            corrGainUpDown.Value = (decimal)autoTracker.CorrGain;
			
			theScope = new Valvinex.ScopeConnect.Autostar();
            // Disables every scope control and shows the not-connected status until Connect
            // succeeds.
            EnableAllButtons(false);
        }
		
		
		private void SetDefaultButtonFaces()
		{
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TelescopeControl));
			this.UpButton = new System.Windows.Forms.Button();
			this.RightButton = new System.Windows.Forms.Button();
			this.DownButton = new System.Windows.Forms.Button();
			this.LeftButton = new System.Windows.Forms.Button();
			this.ConnectButton = new System.Windows.Forms.Button();
			this.TrackCheckBox = new System.Windows.Forms.CheckBox();
			this.CenterTargetButton = new System.Windows.Forms.Button();
			this.serverTextBox = new System.Windows.Forms.TextBox();
			this.focusOutButton = new System.Windows.Forms.Button();
			this.focusInButton = new System.Windows.Forms.Button();
			this.focusLabel = new System.Windows.Forms.Label();
			this.StatusTitleLabel = new System.Windows.Forms.Label();
			this.StatusBox = new System.Windows.Forms.Label();
			this.trackLastButton = new System.Windows.Forms.Button();
			this.setTargButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.calButton = new System.Windows.Forms.Button();
			this.corrGainUpDown = new System.Windows.Forms.NumericUpDown();
			this.focalLengthTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.imagerComboBox = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.corrGainUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// UpButton
			// 
			this.UpButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("UpButton.BackgroundImage")));
			this.UpButton.Enabled = false;
			this.UpButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.UpButton.Location = new System.Drawing.Point(24, 32);
			this.UpButton.Name = "UpButton";
			this.UpButton.Size = new System.Drawing.Size(26, 26);
			this.UpButton.TabIndex = 0;
			// 
			// RightButton
			// 
			this.RightButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("RightButton.BackgroundImage")));
			this.RightButton.Enabled = false;
			this.RightButton.Location = new System.Drawing.Point(48, 56);
			this.RightButton.Name = "RightButton";
			this.RightButton.Size = new System.Drawing.Size(26, 26);
			this.RightButton.TabIndex = 1;
			// 
			// DownButton
			// 
			this.DownButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("DownButton.BackgroundImage")));
			this.DownButton.Enabled = false;
			this.DownButton.Location = new System.Drawing.Point(24, 80);
			this.DownButton.Name = "DownButton";
			this.DownButton.Size = new System.Drawing.Size(26, 26);
			this.DownButton.TabIndex = 2;
			// 
			// LeftButton
			// 
			this.LeftButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("LeftButton.BackgroundImage")));
			this.LeftButton.Enabled = false;
			this.LeftButton.Location = new System.Drawing.Point(0, 56);
			this.LeftButton.Name = "LeftButton";
			this.LeftButton.Size = new System.Drawing.Size(26, 26);
			this.LeftButton.TabIndex = 3;
			// 
			// ConnectButton
			// 
			this.ConnectButton.Location = new System.Drawing.Point(80, 0);
			this.ConnectButton.Name = "ConnectButton";
			this.ConnectButton.Size = new System.Drawing.Size(56, 24);
			this.ConnectButton.TabIndex = 4;
			this.ConnectButton.Text = "Connect";
			this.ConnectButton.Click += new System.EventHandler(this.ConnectButton_Click);
			// 
			// TrackCheckBox
			// 
			this.TrackCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
			this.TrackCheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.TrackCheckBox.Enabled = false;
			this.TrackCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.TrackCheckBox.Location = new System.Drawing.Point(8, 168);
			this.TrackCheckBox.Name = "TrackCheckBox";
			this.TrackCheckBox.Size = new System.Drawing.Size(56, 32);
			this.TrackCheckBox.TabIndex = 9;
			this.TrackCheckBox.Text = "Track Here";
			this.TrackCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.TrackCheckBox.CheckedChanged += new System.EventHandler(this.TrackCheckBox_CheckedChanged);
			// 
			// CenterTargetButton
			// 
			this.CenterTargetButton.Enabled = false;
			this.CenterTargetButton.Location = new System.Drawing.Point(8, 248);
			this.CenterTargetButton.Name = "CenterTargetButton";
			this.CenterTargetButton.Size = new System.Drawing.Size(56, 32);
			this.CenterTargetButton.TabIndex = 10;
			this.CenterTargetButton.Text = "Center Target";
			this.CenterTargetButton.Click += new System.EventHandler(this.CenterTargetButton_Click);
			// 
			// serverTextBox
			// 
			this.serverTextBox.Location = new System.Drawing.Point(0, 0);
			this.serverTextBox.Name = "serverTextBox";
			this.serverTextBox.Size = new System.Drawing.Size(80, 20);
			this.serverTextBox.TabIndex = 11;
			this.serverTextBox.Text = "COM1";
			this.serverTextBox.TextChanged += new System.EventHandler(this.serverTextBox_TextChanged);
			// 
			// focusOutButton
			// 
			this.focusOutButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("focusOutButton.BackgroundImage")));
			this.focusOutButton.Enabled = false;
			this.focusOutButton.Location = new System.Drawing.Point(96, 80);
			this.focusOutButton.Name = "focusOutButton";
			this.focusOutButton.Size = new System.Drawing.Size(26, 26);
			this.focusOutButton.TabIndex = 14;
			// 
			// focusInButton
			// 
			this.focusInButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("focusInButton.BackgroundImage")));
			this.focusInButton.Enabled = false;
			this.focusInButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.focusInButton.Location = new System.Drawing.Point(96, 32);
			this.focusInButton.Name = "focusInButton";
			this.focusInButton.Size = new System.Drawing.Size(26, 26);
			this.focusInButton.TabIndex = 13;
			// 
			// focusLabel
			// 
			this.focusLabel.Location = new System.Drawing.Point(88, 64);
			this.focusLabel.Name = "focusLabel";
			this.focusLabel.Size = new System.Drawing.Size(48, 16);
			this.focusLabel.TabIndex = 15;
			this.focusLabel.Text = "Focus";
			this.focusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// StatusTitleLabel
			// 
			this.StatusTitleLabel.Location = new System.Drawing.Point(0, 320);
			this.StatusTitleLabel.Name = "StatusTitleLabel";
			this.StatusTitleLabel.Size = new System.Drawing.Size(120, 16);
			this.StatusTitleLabel.TabIndex = 9;
			this.StatusTitleLabel.Text = "Status:";
            // 
			// StatusBox
			// 
			this.StatusBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.StatusBox.Location = new System.Drawing.Point(0, 336);
			this.StatusBox.Name = "StatusBox";
			this.StatusBox.Size = new System.Drawing.Size(136, 48);
			this.StatusBox.TabIndex = 6;
			this.StatusBox.Text = "test";
			// 
			// trackLastButton
			// 
			this.trackLastButton.Enabled = false;
			this.trackLastButton.Location = new System.Drawing.Point(72, 168);
			this.trackLastButton.Name = "trackLastButton";
			this.trackLastButton.Size = new System.Drawing.Size(56, 32);
			this.trackLastButton.TabIndex = 16;
			this.trackLastButton.Text = "Track Last";
			this.trackLastButton.Click += new System.EventHandler(this.trackLastButton_Click);
			// 
			// setTargButton
			// 
			this.setTargButton.Location = new System.Drawing.Point(8, 288);
			this.setTargButton.Name = "setTargButton";
			this.setTargButton.Size = new System.Drawing.Size(56, 32);
			this.setTargButton.TabIndex = 17;
			this.setTargButton.Text = "Set Target";
			this.setTargButton.Click += new System.EventHandler(this.setTargButton_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(72, 208);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 19;
			this.label1.Text = "Corr Gain";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// calButton
			// 
			this.calButton.Location = new System.Drawing.Point(8, 208);
			this.calButton.Name = "calButton";
			this.calButton.Size = new System.Drawing.Size(56, 32);
			this.calButton.TabIndex = 20;
			this.calButton.Text = "Will Cal";
			this.calButton.Click += new System.EventHandler(this.calButton_Click);
			// 
			// corrGainUpDown
			// 
			this.corrGainUpDown.DecimalPlaces = 2;
			this.corrGainUpDown.Increment = new System.Decimal(new int[] {
																			 1,
																			 0,
																			 0,
																			 131072});
			this.corrGainUpDown.Location = new System.Drawing.Point(72, 224);
			this.corrGainUpDown.Maximum = new System.Decimal(new int[] {
																		   1,
																		   0,
																		   0,
																		   0});
			this.corrGainUpDown.Minimum = new System.Decimal(new int[] {
																		   1,
																		   0,
																		   0,
																		   131072});
			this.corrGainUpDown.Name = "corrGainUpDown";
			this.corrGainUpDown.Size = new System.Drawing.Size(56, 20);
			this.corrGainUpDown.TabIndex = 21;
			this.corrGainUpDown.Tag = "fld";
			this.corrGainUpDown.Value = new System.Decimal(new int[] {
																		 1,
																		 0,
																		 0,
																		 65536});
			this.corrGainUpDown.ValueChanged += new System.EventHandler(this.corrGainUpDown_ValueChanged);
			// 
			// focalLengthTextBox
			// 
			this.focalLengthTextBox.Location = new System.Drawing.Point(72, 264);
			this.focalLengthTextBox.Name = "focalLengthTextBox";
			this.focalLengthTextBox.Size = new System.Drawing.Size(64, 20);
			this.focalLengthTextBox.TabIndex = 22;
			this.focalLengthTextBox.Text = "0";
			this.focalLengthTextBox.TextChanged += new System.EventHandler(this.focalLengthTextBox_TextChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(80, 248);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 16);
			this.label2.TabIndex = 23;
			this.label2.Text = "FL in mm";
			// 
			// imagerComboBox
			// 
			this.imagerComboBox.Location = new System.Drawing.Point(8, 144);
			this.imagerComboBox.MaxDropDownItems = 10;
			this.imagerComboBox.Name = "imagerComboBox";
			this.imagerComboBox.Size = new System.Drawing.Size(121, 21);
			this.imagerComboBox.TabIndex = 24;
			this.imagerComboBox.Text = "No Imager";
			this.imagerComboBox.SelectedIndexChanged += new System.EventHandler(this.imagerComboBox_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 120);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(120, 23);
			this.label3.TabIndex = 25;
			this.label3.Text = "Imager";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TelescopeControl
			// 
			this.Controls.Add(this.label3);
			this.Controls.Add(this.imagerComboBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.focalLengthTextBox);
			this.Controls.Add(this.corrGainUpDown);
			this.Controls.Add(this.calButton);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.setTargButton);
			this.Controls.Add(this.trackLastButton);
			this.Controls.Add(this.focusLabel);
			this.Controls.Add(this.focusOutButton);
			this.Controls.Add(this.focusInButton);
			this.Controls.Add(this.serverTextBox);
			this.Controls.Add(this.CenterTargetButton);
			this.Controls.Add(this.TrackCheckBox);
			this.Controls.Add(this.ConnectButton);
			this.Controls.Add(this.LeftButton);
			this.Controls.Add(this.DownButton);
			this.Controls.Add(this.RightButton);
			this.Controls.Add(this.UpButton);
			this.Controls.Add(this.StatusTitleLabel);
			this.Controls.Add(this.StatusBox);
			this.Name = "TelescopeControl";
			this.Size = new System.Drawing.Size(136, 384);
			((System.ComponentModel.ISupportInitialize)(this.corrGainUpDown)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// So that a program can start tracking
		/// </summary>
		public bool Tracking
		{
            get
            {
                // Requires both the checkbox and calibration, so a checked box on an uncalibrated
                // guider reports false.
                return (TrackCheckBox.Checked && autoTracker.Calibrated);
            }
		}
		
		
		#region OurTracking&Guiding
		/// <summary>
		/// Start the scope tracking our targeted center.
		/// </summary>
		/// <remarks>Event handler, invoked when the TrackCheckBox is'
		/// checked or unchecked.</remarks>
		private void TrackCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if(TrackCheckBox.Checked)
			{
				// A nonzero result counts as failure. Unchecking the box raises CheckedChanged
				// again and runs KillTracking.
				if(autoTracker.InitProcess()!=0)
				{
					TrackCheckBox.Checked = false;
					return;
				}

				CenterTargetButton.Enabled = true;
                setTargButton.Enabled = true;
                trackLastButton.Enabled = false;
				// Tells listeners to lock the tracked region while guiding runs.
				if(this.lockTrackRegion!=null)
					lockTrackRegion(true);
				// The label depends on whether the connected scope can take guide corrections.
				if(this.theScope.DoesGuide)
					TrackCheckBox.Text="Guiding";
				else
					TrackCheckBox.Text="Tracking";
			}
			else
			{
				KillTracking();
			}
		}
		
		/// <summary>
		/// Stops guiding and returns the buttons and labels to the idle state. It runs from the
		/// checkbox handler and before a disconnect.
		/// </summary>
		private void KillTracking()
		{
			autoTracker.GoIdle();
            CenterTargetButton.Enabled = false;
			setTargButton.Enabled = false;
			// Track Last is offered only once a frame has left a nonzero reference X.
			if(lastX!=0.0)
				trackLastButton.Enabled = true;
			else
				trackLastButton.Enabled = false;
			if(this.lockTrackRegion!=null)
				lockTrackRegion(false);
			if(this.theScope.DoesGuide)
			{
				TrackCheckBox.Text="Guide Here";
				trackLastButton.Text="Guide Last";
			}
			else
			{
				TrackCheckBox.Text="Track Here";
				trackLastButton.Text="Track Last";
			}
			// If the box is still checked, for example on disconnect, this raises CheckedChanged,
			// which runs KillTracking once more.
			TrackCheckBox.Checked=false;
			if(theScope!=null)
				theScope.HaltMovement(Autostar.Direction.Idle);
		}
		#endregion

		public Autostar TheScope
		{
			get
			{ return this.theScope; }
			set
			{ this.theScope = value;
              // Keeps the guider commanding the same scope object as this panel.
              this.autoTracker.TheScope = theScope;}
		}
		
		/// <summary>
		/// Event Handler for the ConnectButton - Either connect or disconnect the serial port
		/// </summary>
		private void ConnectButton_Click(object sender, System.EventArgs e)
		{
			if(this.theScope.Connected==false)
			{
				// The server text is passed as the connection target together with the stored
				// port, over a serial client.
				if(theScope.Connect(serverTextBox.Text, ClientType.Serial, settings.ScopePort)==true)
				{
					// Shows product, firmware version and guiding capability on three lines.
					this.StatusBox.Text = string.Format("{0}\nver:{1}\n{2}", theScope.ProdStr, theScope.VerStr, theScope.DoesGuide?"Can Autoguide":"Autotrack Only");
					this.EnableAllButtons(true);
					this.ConnectButton.Text = "Disconn";
					// The guider gets the scope only after a successful connection.
					this.autoTracker.TheScope = this.theScope;
                    // The button caption shows whether a calibration will run.
                    if(autoTracker.Calibrated)
                        calButton.Text = "No Cal";
                    else
                        calButton.Text = "Will Cal";
                    
                    // Non-guiding scopes keep the "Track" captions set at design time or by
                    // KillTracking.
                    if(TheScope.DoesGuide)
                    {
                        TrackCheckBox.Text="Guide Here";
                        trackLastButton.Text="Guide Last";
                    }
				}
				else
				{
					// The error text is set after EnableAllButtons, which would otherwise
					// overwrite it with "Scope NOT Connected".
					EnableAllButtons(false);
					this.StatusBox.Text = "Scope Connect Error";
				}
			}
			else
			{
				// Tracking is stopped and the scope halted before the link is closed.
				this.KillTracking();
				theScope.DisConnect();
				EnableAllButtons(false);
				ConnectButton.Text = "Connect";
			}
		}

		/// <summary>
		/// Enable all the scope buttons.
		/// </summary>
		private void EnableAllButtons(bool enable)
		{
			// Movement and focus buttons follow the flag alone. The tracking controls below also
			// need a centroid from Cent.
			UpButton.Enabled = enable;
			DownButton.Enabled = enable;
			LeftButton.Enabled = enable;
			RightButton.Enabled = enable;
			focusInButton.Enabled = enable;
			focusOutButton.Enabled = enable;
			// Any message already in StatusBox is replaced whenever buttons are disabled.
			if(!enable)
				this.StatusBox.Text = "Scope NOT Connected";
			if(enable && this.Cent!=null)
			{
				this.TrackCheckBox.Enabled=true;
				corrGainUpDown.Enabled = true;
				calButton.Enabled=true;
				// While tracking, Center Target and Set Target are enabled. Otherwise Track Last
				// is enabled only when a reference exists, and is left as it was when lastX is
				// 0.0.
				if(this.Tracking)
				{
					CenterTargetButton.Enabled = true;
                    setTargButton.Enabled = true;
                    trackLastButton.Enabled = false;
				}
                else if(this.lastX!=0.0)
                {
                    trackLastButton.Enabled = true;
                }
            }
            else
            {
                trackLastButton.Enabled = false;
                TrackCheckBox.Enabled=false;
				corrGainUpDown.Enabled = false;
				calButton.Enabled=false;
				CenterTargetButton.Enabled = false;
				setTargButton.Enabled = false;
            }
		}
		
		/// <summary>
		/// A press on an arrow starts the slew at the lowest speed and remembers the press point,
		/// so dragging away from it raises the speed (MouseMove) and the release halts (MouseUp).
		/// </summary>
		private void StartSlew(System.Windows.Forms.MouseEventArgs e, Autostar.Direction dir)
		{
			// Stores the press point as the origin for drag speed, then sends the lowest speed.
			clickPnt = new System.Drawing.Point(e.X, e.Y);
			spdTrk = true;
			slewSpeed = 0;
			// A failed slew command disables the controls, which also shows the not-connected
			// status.
			if(!CheckSlewSpeed(SpdLimLo, dir))
				this.EnableAllButtons(false);
		}
		private void UpButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			StartSlew(e, Autostar.Direction.North);
		}
		private void DownButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			StartSlew(e, Autostar.Direction.South);
		}
		private void LeftButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			StartSlew(e, Autostar.Direction.West);
		}
		private void RightButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			StartSlew(e, Autostar.Direction.East);
		}

		private void UpButton_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Cleared before halting so that later mouse moves cannot restart the slew.
			this.spdTrk = false;
			// A failed halt is handled the same way as a failed slew.
			if(!theScope.HaltMovement(Autostar.Direction.North))
				this.EnableAllButtons(false);
			else
				this.StatusBox.Text = "Halted";
		}

		private void serverTextBox_TextChanged(object sender, System.EventArgs e)
		{
			// Persists every edit, including the one made by the constructor.
			settings.ScopeServer = this.serverTextBox.Text;
		}
		
		private void DownButton_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.spdTrk = false;
			if(!theScope.HaltMovement(Autostar.Direction.South))
				this.EnableAllButtons(false);
			else
				this.StatusBox.Text = "Halted";
		}
		private void LeftButton_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.spdTrk = false;
			if(!theScope.HaltMovement(Autostar.Direction.West))
				this.EnableAllButtons(false);
			else
				this.StatusBox.Text = "Halted";
		}
		private void RightButton_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.spdTrk = false;
			if(!theScope.HaltMovement(Autostar.Direction.East))
				this.EnableAllButtons(false);
			else
				this.StatusBox.Text = "Halted";
		}
		private void UpButton_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(spdTrk==true)
			{
				// Dragging upward reduces e.Y, giving a positive step: press at Y=13, move to
				// Y=-20, (13+20)/5 = 6. Dragging downward gives a negative value, which
				// CheckSlewSpeed clamps to 1.
				int spdAdj = (clickPnt.Y-e.Y)/SpdTrkGain;
				CheckSlewSpeed(spdAdj, Autostar.Direction.North);
			}
		}
		private void DownButton_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(spdTrk==true)
			{
				// Mirror of Up: dragging downward from the press point raises the speed.
				int spdAdj = (e.Y-clickPnt.Y)/SpdTrkGain;
				CheckSlewSpeed(spdAdj, Autostar.Direction.South);
			}
		}
		private void LeftButton_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(spdTrk==true)
			{
				// Dragging left of the press point raises the speed.
				int spdAdj = (clickPnt.X - e.X)/SpdTrkGain;
				CheckSlewSpeed(spdAdj, Autostar.Direction.West);
			}
		}
		private void RightButton_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(spdTrk==true)
			{
				// Dragging right of the press point raises the speed.
				int spdAdj = (e.X - clickPnt.X)/SpdTrkGain;
				CheckSlewSpeed(spdAdj, Autostar.Direction.East);
			}
		}
		/// <summary>
		/// Clamps the request to 1..9 and sends a slew only when the clamped speed differs from
		/// slewSpeed. It returns the scope's result, or true when nothing was sent. For example, a
		/// request of 12 becomes 9, and a second request of 12 then sends nothing.
		/// </summary>
		private bool CheckSlewSpeed(int newSpd, Autostar.Direction dir)
		{
			if(newSpd<SpdLimLo)
				newSpd = SpdLimLo;
			if(newSpd>SpdLimHi)
				newSpd = SpdLimHi;
			if(newSpd != slewSpeed)
			{
				slewSpeed = newSpd;
				this.StatusBox.Text = String.Format("slew:{0}@{1}", dir, slewSpeed);
				return theScope.Slew(dir, slewSpeed, 0);
			}
			return true;
		}

		#region AutoTrackCode
		/// <summary>
		/// The autoguider that does the tracking.
		/// </summary>	
            public AutoGuide AutoTracker
            {
                get
                {
                    return autoTracker;
                }
            }
		/// <summary>
		/// We forward along the autoTracker's status.
		/// </summary>
		/// <param name="stat"></param>
        private void autoTracker_OnStatus(string stat)
        {
            // The text is kept in a field because NewStatus may run later on the UI thread.
            newStatus=stat;
            this.NewStatus();
        }
        
        

        private void NewStatus()
        {
            // Status can arrive off the UI thread, so the call is reposted. The reposted call
            // reads newStatus when it runs, so it shows the newest text.
            if(this.StatusBox.InvokeRequired)
            {
                this.StatusBox.BeginInvoke(new NewStatusDelegate(this.NewStatus), new object[]{});
            }
            else
                this.StatusBox.Text = this.newStatus;
        }
        

        /// <summary>
        /// Entry point for each frame from the image manager this control is registered with.
        /// </summary>
        public void ProcessImage(ref ValvinexImage image, ROI roi)
        {
            // Keeps the reference passed in, taken before autoTracker can replace it through ref.
            lastImage = image;
            autoTracker.ProcessImage(ref image, roi);
            // Copies the guider's reference point after every frame, so Track Last restores the
            // last position used.
            lastX = autoTracker.RefX;
            lastY = autoTracker.RefY;
        }



        public event ProcessingCompleteHandler OnProcessComplete
        {
            add
            {
                processComplete+=value;
            }
            remove
            {
                processComplete-=value;
            }
        }

        /// <summary>
        /// Make sure that we can become active
        /// </summary>
        /// <returns></returns>
        public int InitProcess()
        {
            // Zero is the success value in the convention TrackCheckBox_CheckedChanged applies to
            // the guider's InitProcess.
            return 0;
        }
		
		/// <summary>
		/// Center the target on the image center.
		/// </summary>
		private void CenterTargetButton_Click(object sender, System.EventArgs e)
		{
			if(lastImage != null)
			{
				// Integer halves of the frame size: a 641x481 frame gives (320, 240).
				autoTracker.RefX = (double)(lastImage.Width/2);
				autoTracker.RefY = (double)(lastImage.Height/2);
			}
		}
		
		private void setTargButton_Click(object sender, System.EventArgs e)
		{
			// Sets the public SetTarget flag to true.
			SetTarget=true;
		}
		
		private void corrGainUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			// Converts the decimal from the up-down into the guider's double gain.
			autoTracker.CorrGain = (double)corrGainUpDown.Value;
		}

		private void calButton_Click(object sender, System.EventArgs e)
		{
			// Clears the guider's calibrated state; autoTracker_OnRedisplay changes the caption to
			// "No Cal" once autoTracker reports Calibrated again.
			autoTracker.Calibrated = false;
            calButton.Text = "Will Cal";
		}
		
		public ValvinexImage LastImage
		{
			get
			{
				return this.lastImage;
			}
		}
		
	#endregion

        #region IImageProcessable Members
        public event AImager.StatusHandler OnStatus
        {
            add
            {
                // Stored in its own delegate, separate from autoTracker's OnStatus.
                statusChanged += value;
            }
            remove
            {
                statusChanged -= value;
            }
        }

        #endregion

        #region ITrackRegion Members

        public event RedisplayImageHandler OnRedisplay
        {
            add
            {
                redisplay += value;
            }
            remove
            {
                redisplay -= value;
            }
        }

        public Centroid Cent
        {
            get
            {
                return autoTracker.Cent;
            }
            set
            {
                autoTracker.Cent = value;
                // Tracking controls depend on Cent being set, so the button states are
                // re-evaluated with the current connection state.
                EnableAllButtons(theScope==null?false:theScope.Connected);
            }
        }

        public ROI Roi
        {
            get
            {
                return autoTracker.Roi;
            }
            set
            {
                // Passed straight to the guider.
                autoTracker.Roi = value;
            }
        }

        #endregion

		#region ROIMethods
		
		/// <summary>
		/// OnRedisplay event handler from the autoTracker
		/// 
		/// Is used to determine if the scope in calibrated or not.
		/// </summary>
		
		private void autoTracker_OnRedisplay(object source, Valvinex.Imager.ImageEventArgs e)
		{
			// Each redisplay refreshes the button text from the autoguider's calibration state.
			// The autoguider raises it on the frame thread, so it is re-posted to the UI thread.
			if(calButton.InvokeRequired)
			{
				// Reposts the same handler with its arguments and returns, so the caption is
				// updated only on the UI thread.
				calButton.BeginInvoke(new RedisplayImageHandler(autoTracker_OnRedisplay), new object[]{source, e});
				return;
			}
			if(autoTracker.Calibrated)
				this.calButton.Text = "No Cal";
			else 
				this.calButton.Text = "Will Cal";
		}
		#endregion


		#region FocusStuff
		private void focusInButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Focusing runs at rate 1 while the button is held; the matching MouseUp calls
			// FocusHalt.
			theScope.Focus(true, 1, 0);
		}
		private void focusInButton_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			theScope.FocusHalt();
		}
		private void focusOutButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			theScope.Focus(false, 1, 0);
		}
		private void focusOutButton_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			theScope.FocusHalt();
		}
		#endregion

		private void focalLengthTextBox_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Empty, non-numeric or out-of-range text makes int.Parse throw. Fl then keeps its
				// previous value and focus returns to the box.
				AutoTracker.Fl = int.Parse(focalLengthTextBox.Text);
			}
            catch
			{
				focalLengthTextBox.Focus();
			}
		}

        /// <summary>
        /// List of all the image managers (any of which might have a registration mark tracker)
        /// </summary>
        public ImageManagerControl[] AllManagers
        {
            get
            {
                return allManagers;
            }
            set
            {
                // Rebuilds the imager list from the names of the given managers, leaving out
                // "Image Files". Any exception during the rebuild is swallowed.
                allManagers = value;
                imagerComboBox.Items.Clear();
                if(allManagers!=null)
                {
                    try
                    {
                        foreach(ImageManagerControl imCon in allManagers)
                        {
                            if(imCon.Name != "Image Files")
                                imagerComboBox.Items.Add(imCon.Name);
                        }
                        // Setting SelectedIndex raises SelectedIndexChanged, which attaches the
                        // first listed imager.
                        if(imagerComboBox.Items.Count > 0)
                        imagerComboBox.SelectedIndex = 0;
                    }
                    catch(Exception)
                    {}
                }
            }
        }
        private void imagerComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Detaches from the previous manager before attaching to the newly selected one.
            if(currentManager != null)
            {
                currentManager.preProcRemove(this);
                currentManager.ScopeControl = null;
            }
            foreach(ImageManagerControl imCon in allManagers)
            {
                // Matches by display name; the first manager with that name is used.
                if(imCon.Name == (string)imagerComboBox.SelectedItem)
                {
                    currentManager = imCon;
                    currentManager.ScopeControl = this;
                    currentManager.preProcAdd(this);
                    break;
                }
            }
            
        }

        private ImageManagerControl[] allManagers;
        private ImageManagerControl currentManager=null;

        #region IScopeTracking Members

        public void SetTargetLocation(double x, double y)
        {
            // Sets the guider's reference point directly; this is also how Center Target and Track
            // Last set it.
            autoTracker.RefX = x;
            autoTracker.RefY = y;
        }

        #endregion

        private void trackLastButton_Click(object sender, System.EventArgs e)
        {
            // Both coordinates must be nonzero. Checking the box runs CheckedChanged first, and
            // then the saved reference replaces the guider's.
            if(lastX!=0.0 && lastY!=0.0)
            {
                TrackCheckBox.Checked = true;
                autoTracker.RefX = lastX;
                autoTracker.RefY = lastY;
            }
        }

        public double CurX
        {
            get
            {
                // Reads through autoTracker.Cent without a null check.
                return autoTracker.Cent.XCentroid;
            }
        }

        public double CurY
        {
            get
            {
                return autoTracker.Cent.YCentroid;
            }
        }

        public double TargetX
        {
            get
            {
                return autoTracker.RefX;
            }
        }

        public double TargetY
        {
            get
            {
                return autoTracker.RefY;
            }
        }
        
        public double TargetDistance
        {
            get
            {
                // Reports the guider's DifPix value.
                return autoTracker.DifPix;
            }
        }
        
        public string SelectedImagerName
        {
            get
            {
                if(currentManager != null)
                    return currentManager.Name;
                // Returns an empty string when no imager is attached.
                return "";
            }
        }
        
        /// <summary>
        /// Signature used to repost NewStatus through BeginInvoke.
        /// </summary>
        private delegate void NewStatusDelegate();
    }
}
