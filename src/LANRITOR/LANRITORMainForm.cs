/*
 * The main window of an imaging application. At construction it asks the DSI and CMos imager types
 * for their device names, creates and initializes one imager per name, and appends a FileImager in
 * the last slot. For every imager that opens, it builds a tab holding a control and an
 * ImageManagerControl. Selecting a tab in the imager strip or the image strip selects the tab with
 * the same page name in the other strip. Selecting an image also moves the histogram and focus
 * displays to the manager that owns it. Dispose stops remote access, then aborts and disposes
 * every imager.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Valvinex;
using Valvinex.Imaging;
using Valvinex.Imager;
using Valvinex.Controls;
using Crownwood.DotNetMagic.Controls;
using System.IO;
using TabControl = Crownwood.DotNetMagic.Controls.TabControl;
using TabPage = Crownwood.DotNetMagic.Controls.TabPage;


namespace LANRITOR
{
	public class LANRITORMainForm : System.Windows.Forms.Form
	{
		public LANRITORMainForm()
		{
			//
			// Required for Windows Form Designer support
			//

			InitializeComponent();

			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LANRITORMainForm));
			// Loads the icon from the embedded "App.ico" resource, replacing the icon that
			// InitializeComponent set from the form's resources.
			this.Icon = new System.Drawing.Icon(this.GetType(), "App.ico");

			mainPanel.Parent = this;



            //
            //  **** Add your callable functions to this ArrayList ****
            //
            preImageList = new ArrayList();
			preImageList.Add(focusDisplay1);

            displayImageProcessList = new ArrayList();
			displayImageProcessList.Add(histogramDisplay1);

            imageTabControl.Appearance = VisualAppearance.MultiDocument;
            imageTabControl.HideTabsMode = HideTabsModes.ShowAlways;
			// Closing a document tab runs UnloadButton_Click, which keeps tabs named after an
			// imager open.
			imageTabControl.ClosePressed += new EventHandler(this.UnloadButton_Click);
            imagerTabControl.SelectionChanged += new SelectTabHandler(this.imagerTabControl_SelectionChanged);
            imageTabControl.SelectionChanged += new SelectTabHandler(this.imageTabControl_SelectionChanged);


			histogramDisplay1.BackColor = this.focusDisplay1.BackColor = this.telescopeControl1.BackColor = this.leftTabControl.BackColor;
			// These temporary instances only enumerate device names and are disposed before the
			// per-device imagers are created.
			theImager = new DSI();
			string[] dsiNames = theImager.ImagerList();
			theImager.Dispose();
			theImager = new CMos();
			string[] CMosNames = theImager.ImagerList();
			theImager.Dispose();
			// One extra slot holds the file imager; for example, 2 DSI and 1 CMos names give 4
			// slots: 0–1 DSI, 2 CMos, 3 FileImager.
			imagersCount = dsiNames.Length +CMosNames.Length + 1;
			allImagers = new AImager[imagersCount];
			allManagers = new ImageManagerControl[imagersCount];
			for(int i = 0; i< dsiNames.Length; i++)
			{
				allImagers[i] = new DSI();
				allImagers[i].InitImager(dsiNames[i]);
			}
			// With a chip number from the command line, each DSI gets CCDNumber set and is
			// initialized a second time.
			if (forceChipNum)
			{
				for(int i = 0; i< dsiNames.Length; i++)
				{
					this.allImagers[i].CCDNumber = chipNum;
					allImagers[i].InitImager(dsiNames[i]);
				}
				
			}
			
			// CMos names are offset by the DSI count; with 2 DSI names, slot 2 takes CMosNames[0].
			for(int i = dsiNames.Length; i< (imagersCount -1); i++)
			{
				allImagers[i] = new CMos();
				allImagers[i].InitImager(CMosNames[i - dsiNames.Length]);
			}
			// Tab colors cycle by slot index modulo 4, so slot 5 gets DarkGray.
			Color[] colors =
				{
					Color.Silver,
					Color.DarkGray,
					Color.Gray,
					Color.DimGray,
				}; 
			// An imager that fails to open keeps its slot but gets no tab, and its allManagers
			// entry stays null; later loops over allManagers test for null for this reason.
			for(int i = 0; i< (imagersCount - 1); i++)
			{

				if (allImagers[i].ImagerStatus == AImager.ImagerStatusType.Open)
				{
					// An unnamed device prompts for a name that defaults to "DSI" plus the
					// one-based slot, so slot 0 offers "DSI1". With a forced chip number there is
					// no dialog and AImager.NoName plus the slot number is used.
					if (allImagers[i].Name == "None")
					{
						if (!forceChipNum)
						{
							NameDialog nameDlg = new NameDialog();
							nameDlg.Name = String.Format("{0}{1}","DSI",(i+1));
							nameDlg.ShowDialog(this);
							allImagers[i].Name = nameDlg.Name;
							
						}
						else
						{
							allImagers[i].Name = String.Format("{0}{1}",AImager.NoName, (i+1));
						}
					}
					createImagerTab(allImagers[i],i, colors[i%colors.Length]);
				}//ImagerStatus
				else
				{
					MessageBox.Show(String.Format("Imager {0} did not intialize",allImagers[i].Name), "Imager Error");
				}
			}
			// The file imager is created without InitImager and always gets a tab in the last
			// slot.
			allImagers[imagersCount-1] = new FileImager();
			createImagerTab(allImagers[imagersCount-1], (imagersCount-1),colors[(imagersCount-1)%colors.Length]);
			// The telescope control receives the same array, including any null entries.
			this.telescopeControl1.AllManagers = this.allManagers;
			settings = new UserSettings();
		}

		#region Constructor Func
		/// <summary>
		/// Adds a page for the imager to imagerTabControl and creates allManagers[i], which shows
		/// its images in imageTabControl. A FileImager gets a FileImagerControl; any other imager
		/// gets an ImagerControl wired to the telescope control. The page and the manager both take
		/// the imager's name, and the selection handlers match tabs on that name.
		/// </summary>
		private void createImagerTab(AImager theImager, int i, Color color)
		{
			Control control;
			TabPage page = new TabPage();	
			page.Name = theImager.Name;
			imagerTabControl.TabPages.Add(page);
			allManagers[i] = new ImageManagerControl();
			allManagers[i].Name = theImager.Name;
			allManagers[i].BackColor = color;
			if (theImager is FileImager)
			{
				FileImagerControl fileImagerControl = new FileImagerControl();
				fileImagerControl.TheImager = theImager;
				fileImagerControl.TheManager = allManagers[i];
				control = fileImagerControl;
			}
			else
			{
				ImagerControl imagerControl = new ImagerControl();
				imagerControl.TheImager = theImager;
				imagerControl.TheManager = allManagers[i];
				imagerControl.ScopeTrack = telescopeControl1;
				control = imagerControl;
			}
			allManagers[i].TheImager = theImager;
			allManagers[i].Images = imageTabControl;

			page.Controls.Add(control);
			page.InactiveBackColor = Color.Empty;
			page.InactiveTextBackColor = Color.Empty;
			page.InactiveTextColor = Color.Empty;
			page.Location = new System.Drawing.Point(0, 0);
			page.Name = theImager.Name;
			page.SelectBackColor = color;
			page.SelectTextBackColor = Color.Empty;
			page.SelectTextColor = Color.Empty;
			page.Size = new System.Drawing.Size(864, 119);
			page.TabIndex = 3;
			page.Title = theImager.Name;
			page.ToolTip = "Imager controls";
		
			
			control.Location = new System.Drawing.Point(0, 0);
			control.Name = theImager.Name;
			control.Size = new System.Drawing.Size(864, 120);
			control.TabIndex = 0;
			control.BackColor = color;
			control.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
			
		}
		#endregion

		#region Private Func
		/// <summary>
		/// Remote listening stops before the imagers are aborted and disposed, so the listener is
		/// already stopped while the imagers shut down.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (rm != null) rm.StopListening();
				if (allImagers != null)
				{
					for(int i = 0; i < allImagers.Length; i++)
					{
						this.allImagers[i].AbortImaging();
						this.allImagers[i].Dispose();
					}
				}
			
				if (components != null) 
				{
					components.Dispose();
				}
				allDone = true;

			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LANRITORMainForm));
			this.imageTabControl = new Crownwood.DotNetMagic.Controls.TabControl();
			this.mainPanel = new System.Windows.Forms.Panel();
			this.imagerTabControl = new Crownwood.DotNetMagic.Controls.TabControl();
			this.leftTabControl = new Crownwood.DotNetMagic.Controls.TabControl();
			this.statsTabPage = new Crownwood.DotNetMagic.Controls.TabPage();
			this.focusDisplay1 = new Valvinex.Controls.FocusDisplay();
			this.histogramDisplay1 = new Valvinex.Controls.HistogramDisplay();
			this.TelescopeControl = new Crownwood.DotNetMagic.Controls.TabPage();
			this.telescopeControl1 = new TelescopeControl();
			this.DarkFramesBrowseButton = new System.Windows.Forms.Button();
			this.ImageDirBrowseButton = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.DarkFramesTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.ImageDirTextBox = new System.Windows.Forms.TextBox();
			this.InitTimer = new System.Windows.Forms.Timer(this.components);
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.RemAcc = new System.Windows.Forms.MenuItem();
			this.mainPanel.SuspendLayout();
			this.leftTabControl.SuspendLayout();
			this.statsTabPage.SuspendLayout();
			this.TelescopeControl.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageTabControl
			// 
			this.imageTabControl.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.imageTabControl.Appearance = Crownwood.DotNetMagic.Controls.VisualAppearance.MultiDocument;
			this.imageTabControl.BackColor = System.Drawing.Color.Gainsboro;
			this.imageTabControl.Location = new System.Drawing.Point(144, 144);
			this.imageTabControl.Name = "imageTabControl";
			this.imageTabControl.OfficeDockSides = false;
			this.imageTabControl.Size = new System.Drawing.Size(720, 520);
			this.imageTabControl.TabIndex = 2;
			this.imageTabControl.TextTips = true;
			// 
			// mainPanel
			// 
			this.mainPanel.AutoScroll = true;
			this.mainPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.mainPanel.Controls.Add(this.imagerTabControl);
			this.mainPanel.Controls.Add(this.imageTabControl);
			this.mainPanel.Controls.Add(this.leftTabControl);
			this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainPanel.Location = new System.Drawing.Point(0, 0);
			this.mainPanel.Name = "mainPanel";
			this.mainPanel.Size = new System.Drawing.Size(872, 681);
			this.mainPanel.TabIndex = 3;
			// 
			// imagerTabControl
			// 
			this.imagerTabControl.BackColor = System.Drawing.Color.Gainsboro;
			this.imagerTabControl.Location = new System.Drawing.Point(0, 0);
			this.imagerTabControl.Name = "imagerTabControl";
			this.imagerTabControl.OfficeDockSides = false;
			this.imagerTabControl.Size = new System.Drawing.Size(864, 144);
			this.imagerTabControl.TabIndex = 6;
			this.imagerTabControl.TextTips = true;
			// 
			// leftTabControl
			// 
			this.leftTabControl.Appearance = Crownwood.DotNetMagic.Controls.VisualAppearance.MultiDocument;
			this.leftTabControl.BackColor = System.Drawing.Color.Gainsboro;
			this.leftTabControl.Location = new System.Drawing.Point(0, 144);
			this.leftTabControl.Name = "leftTabControl";
			this.leftTabControl.OfficeDockSides = false;
			this.leftTabControl.SelectedIndex = 0;
			this.leftTabControl.ShowArrows = false;
			this.leftTabControl.ShowClose = false;
			this.leftTabControl.Size = new System.Drawing.Size(144, 504);
			this.leftTabControl.TabIndex = 1;
			this.leftTabControl.TabPages.AddRange(new Crownwood.DotNetMagic.Controls.TabPage[] {
																								   this.statsTabPage,
																								   this.TelescopeControl});
			this.leftTabControl.TextTips = true;
			// 
			// statsTabPage
			// 
			this.statsTabPage.BackColor = System.Drawing.Color.Gainsboro;
			this.statsTabPage.Controls.Add(this.focusDisplay1);
			this.statsTabPage.Controls.Add(this.histogramDisplay1);
			this.statsTabPage.InactiveBackColor = System.Drawing.Color.Empty;
			this.statsTabPage.InactiveTextBackColor = System.Drawing.Color.Empty;
			this.statsTabPage.InactiveTextColor = System.Drawing.Color.Empty;
			this.statsTabPage.Location = new System.Drawing.Point(1, 24);
			this.statsTabPage.Name = "statsTabPage";
			this.statsTabPage.SelectBackColor = System.Drawing.Color.Empty;
			this.statsTabPage.SelectTextBackColor = System.Drawing.Color.Empty;
			this.statsTabPage.SelectTextColor = System.Drawing.Color.Empty;
			this.statsTabPage.Size = new System.Drawing.Size(142, 479);
			this.statsTabPage.TabIndex = 0;
			this.statsTabPage.Text = "Stats";
			this.statsTabPage.Title = "Stats";
			this.statsTabPage.ToolTip = "Page";
			this.statsTabPage.Visible = false;
			// 
			// focusDisplay1
			// 
			this.focusDisplay1.BackColor = System.Drawing.SystemColors.Control;
			this.focusDisplay1.Location = new System.Drawing.Point(0, 248);
			this.focusDisplay1.Name = "focusDisplay1";
			this.focusDisplay1.Size = new System.Drawing.Size(136, 120);
			this.focusDisplay1.TabIndex = 1;
			// 
			// histogramDisplay1
			// 
			this.histogramDisplay1.AutoStretch = true;
			this.histogramDisplay1.AutoStretchValue = 1;
			this.histogramDisplay1.BackColor = System.Drawing.Color.Gainsboro;
			this.histogramDisplay1.Gamma = 1;
			this.histogramDisplay1.HiStretchNum = 255;
			this.histogramDisplay1.Location = new System.Drawing.Point(0, 0);
			this.histogramDisplay1.LoStretchNum = 0;
			this.histogramDisplay1.Name = "histogramDisplay1";
			this.histogramDisplay1.Size = new System.Drawing.Size(136, 248);
			this.histogramDisplay1.TabIndex = 0;
			this.histogramDisplay1.TheMax = 65535;
			this.histogramDisplay1.TheMin = 0;
			// 
			// TelescopeControl
			// 
			this.TelescopeControl.Controls.Add(this.telescopeControl1);
			this.TelescopeControl.InactiveBackColor = System.Drawing.Color.Empty;
			this.TelescopeControl.InactiveTextBackColor = System.Drawing.Color.Empty;
			this.TelescopeControl.InactiveTextColor = System.Drawing.Color.Empty;
			this.TelescopeControl.Location = new System.Drawing.Point(1, 24);
			this.TelescopeControl.Name = "TelescopeControl";
			this.TelescopeControl.SelectBackColor = System.Drawing.Color.Empty;
			this.TelescopeControl.Selected = false;
			this.TelescopeControl.SelectTextBackColor = System.Drawing.Color.Empty;
			this.TelescopeControl.SelectTextColor = System.Drawing.Color.Empty;
			this.TelescopeControl.Size = new System.Drawing.Size(142, 479);
			this.TelescopeControl.TabIndex = 1;
			this.TelescopeControl.Text = "Telescope";
			this.TelescopeControl.Title = "Telescope";
			this.TelescopeControl.ToolTip = "Page";
			this.TelescopeControl.Visible = false;
			// 
			// telescopeControl1
			// 
			this.telescopeControl1.AllManagers = null;
			this.telescopeControl1.Cent = null;
			this.telescopeControl1.Location = new System.Drawing.Point(0, 0);
			this.telescopeControl1.Name = "telescopeControl1";
			this.telescopeControl1.Roi = null;
			this.telescopeControl1.Size = new System.Drawing.Size(136, 384);
			this.telescopeControl1.TabIndex = 0;
			// 
			// DarkFramesBrowseButton
			// 
			this.DarkFramesBrowseButton.Location = new System.Drawing.Point(0, 0);
			this.DarkFramesBrowseButton.Name = "DarkFramesBrowseButton";
			this.DarkFramesBrowseButton.TabIndex = 0;
			// 
			// ImageDirBrowseButton
			// 
			this.ImageDirBrowseButton.Location = new System.Drawing.Point(0, 0);
			this.ImageDirBrowseButton.Name = "ImageDirBrowseButton";
			this.ImageDirBrowseButton.TabIndex = 0;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(0, 0);
			this.label4.Name = "label4";
			this.label4.TabIndex = 0;
			// 
			// DarkFramesTextBox
			// 
			this.DarkFramesTextBox.Location = new System.Drawing.Point(0, 0);
			this.DarkFramesTextBox.Name = "DarkFramesTextBox";
			this.DarkFramesTextBox.TabIndex = 0;
			this.DarkFramesTextBox.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(0, 0);
			this.label2.Name = "label2";
			this.label2.TabIndex = 0;
			// 
			// ImageDirTextBox
			// 
			this.ImageDirTextBox.Location = new System.Drawing.Point(0, 0);
			this.ImageDirTextBox.Name = "ImageDirTextBox";
			this.ImageDirTextBox.TabIndex = 0;
			this.ImageDirTextBox.Text = "";
			// 
			// InitTimer
			// 
			this.InitTimer.Tick += new System.EventHandler(this.InitTimer_Tick);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem1,
																					  this.menuItem3,
																					  this.menuItem4,
																					  this.RemAcc});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem2,
																					  this.menuItem5});
			this.menuItem1.Text = "File";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 0;
			this.menuItem2.Text = "Open ...";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 1;
			this.menuItem5.Text = "Save";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.Text = "Settings...";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 2;
			this.menuItem4.Text = "About...";
			this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
			// 
			// RemAcc
			// 
			this.RemAcc.Index = 3;
			this.RemAcc.Text = "Remote Access...";
			this.RemAcc.Visible = false;
			this.RemAcc.Click += new System.EventHandler(this.RemAcc_Click);
			// 
			// LANRITORMainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Gainsboro;
			this.ClientSize = new System.Drawing.Size(872, 681);
			this.Controls.Add(this.mainPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "LANRITORMainForm";
			this.Text = "AutoStar Envisage";
			this.mainPanel.ResumeLayout(false);
			this.leftTabControl.ResumeLayout(false);
			this.statsTabPage.ResumeLayout(false);
			this.TelescopeControl.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Private Members
		/// <summary>
		/// Static so that Main can set it from the command line before the form is constructed.
		/// </summary>
		private static bool forceChipNum = false;

		private Crownwood.DotNetMagic.Controls.TabControl imageTabControl;
		/// <summary>
		/// Holds the temporary DSI and CMos instances the constructor uses for name enumeration.
		/// </summary>
		AImager theImager;
		/// <summary>
		/// Indexed by slot: DSI first, then CMos, with the FileImager last; allManagers uses the
		/// same indexes.
		/// </summary>
		private AImager[] allImagers;
		private ImageManagerControl[] allManagers;
		private int imagersCount;
		private System.Windows.Forms.Panel mainPanel;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox ImageDirTextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox DarkFramesTextBox;
		
		private System.Windows.Forms.Button ImageDirBrowseButton;
		private System.Windows.Forms.Button DarkFramesBrowseButton;


		/// <summary>
		/// Command-line chip number that the constructor assigns to each DSI when forceChipNum is
		/// set.
		/// </summary>
		private static string chipNum;
		private System.Windows.Forms.Timer InitTimer;
		private ArrayList displayImageProcessList;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private Crownwood.DotNetMagic.Controls.TabPage statsTabPage;
		private Crownwood.DotNetMagic.Controls.TabControl leftTabControl;
		private Crownwood.DotNetMagic.Controls.TabPage Help;
		
		private UserSettings settings;
	    	private Crownwood.DotNetMagic.Controls.TabPage TelescopeControl;
		private Valvinex.Controls.HistogramDisplay histogramDisplay1;
		private Valvinex.Controls.FocusDisplay focusDisplay1;
		private bool  allDone = false; 
		private TelescopeControl telescopeControl1;
		private System.Windows.Forms.MenuItem menuItem4;
		private Crownwood.DotNetMagic.Controls.TabControl imagerTabControl;
		private SaveOptionsDialogBox SaveOptionsDlg;
		private ArrayList preImageList;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem RemAcc;
		private RemAccess rm;
		#endregion
		#region Private Func
 		[STAThread]
		static void Main(String[] args) 
		{
			// Only the first argument is read, as the chip number.
			if (args.Length > 0)
			{
				forceChipNum = true;
				chipNum = args[0];
			}
			System.Windows.Forms.Application.Run(new LANRITORMainForm());
		}
		private void textBox1_TextChanged(object sender, System.EventArgs e)
		{

		}
		/// <summary>
		/// Trims trailing backslashes from the caller's string through ref, even when it then
		/// returns false; "C:\Images\" becomes "C:\Images". It reports only the first invalid
		/// character it finds.
		/// </summary>
		private bool PathValid(ref string pth)
		{
			pth = pth.TrimEnd("\\".ToCharArray());
			int invalidCharPos = pth.IndexOfAny(System.IO.Path.InvalidPathChars);
			if (invalidCharPos != -1)
			{
				MessageBox.Show("Invalid Character in fileName : " + pth[invalidCharPos]);
				return false;
			}
			return true;
		}

		/// <summary>
		/// One-shot: the timer disables itself, then requests color balancing on the next image.
		/// </summary>
		private void InitTimer_Tick(object sender, System.EventArgs e)
		{
			InitTimer.Enabled = false;
			theImager.ColorBalNextImage = true;
		}

		#region Menu Funcs
		/// <summary>
		/// The image goes to the file imager's manager in the last slot, and the file name without
		/// its extension becomes the tab name. Any exception while loading, such as an unreadable
		/// file, is shown in an error box.
		/// </summary>
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog od = new OpenFileDialog();
			od.InitialDirectory = settings.ImageDir;
			if (od.ShowDialog() == DialogResult.OK)
			{
				try
				{
					ValvinexImage mi = new ValvinexImage(od.FileName);
					allManagers[imagersCount-1].CreateImageTab(Path.GetFileNameWithoutExtension(od.FileName), mi);
				}
				catch(System.Exception err)
				{
					MessageBox.Show(err.ToString(), "ERROR");
				}
			}
		}
	
		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			SettingsDialogBox sdb = new SettingsDialogBox();
			sdb.ShowDialog();
		}
	
		#endregion menu funcs
		/// <summary>
		/// Tabs named after an imager are left open. Otherwise the first manager that controls the
		/// tab releases the image, then the tab is removed.
		/// </summary>
		private void UnloadButton_Click(object sender, System.EventArgs e)
		{
			foreach (Valvinex.Imager.AImager img in allImagers)
			{
				if (imageTabControl.SelectedTab.Name == img.Name)
					return;
			}
			foreach (Valvinex.Imaging.ImageManagerControl man in allManagers)
			{
				if (man != null && man.DoesControl(imageTabControl.SelectedTab.Name))
				{
					man.RemoveImage(imageTabControl.SelectedTab.Name);
					break;
				}
			}
			imageTabControl.TabPages.Remove(imageTabControl.SelectedTab);
		}
	
		private void menuItem4_Click(object sender, System.EventArgs e)
		{
			AboutDialog ad = new AboutDialog();
			ad.ShowDialog();
		}
		#region sync Image and Imager tabs
		/// <summary>
		/// Matches by Name and stops at the first image tab found; if none matches, the image
		/// selection is left unchanged.
		/// </summary>
		private void imagerTabControl_SelectionChanged(TabControl sender, TabPage oldPage, TabPage newPage)
		{
			foreach (TabPage tp in imageTabControl.TabPages)
			{
				if (tp != null && tp.Name == newPage.Name)
				{
					if (imageTabControl.SelectedTab != tp)
						imageTabControl.SelectedTab = tp;
					break;
				}
			}
		}
		/// <summary>
		/// The displays are removed from every manager first so that only one manager feeds them.
		/// They are then added to the first manager controlling the new page's Title, while the
		/// imager tab is matched by Name.
		/// </summary>
		private void imageTabControl_SelectionChanged(TabControl sender, TabPage oldPage, TabPage newPage)
		{
			foreach (ImageManagerControl imgMan in allManagers)
			{
				if (imgMan != null)
				{
					imgMan.dispProcRemove(histogramDisplay1);
					imgMan.preProcRemove(focusDisplay1);
				}
			}
			foreach (ImageManagerControl imgMan in allManagers)
			{
				if (imgMan != null)
				{
					if (imgMan.DoesControl(newPage.Title))
					{
						imgMan.dispProcAdd(histogramDisplay1, newPage.Title);
						imgMan.preProcAdd(focusDisplay1);
						break;
					}
				}
			}
			foreach (TabPage tp in imagerTabControl.TabPages)
			{
				if (tp != null && tp.Name == newPage.Name)
				{
					if (imagerTabControl.SelectedTab != tp)
					{
						imagerTabControl.SelectedTab = tp;
											
					}
				}
			}
		}


		#endregion
		#endregion

		#region Menu funcs
		/// <summary>
		/// Every non-null manager receives the selected tab's title, so saving is left to whichever
		/// manager holds that image.
		/// </summary>
		private void menuItem5_Click(object sender, EventArgs e)
		{
			if (imageTabControl.SelectedTab == null)
				return;
			foreach (ImageManagerControl man in allManagers)
			{
				if (man != null)
					man.SaveImage(imageTabControl.SelectedTab.Title);
			}
		}
		#endregion menu funcs

		#region Remote Access
		/// <summary>
		/// The remote listener is created on first use, bound to the slot-0 manager and the first
		/// imager tab's control. That control must implement IRemAccImgrCon or the cast throws.
		/// Each click toggles listening; the menu item is hidden in InitializeComponent.
		/// </summary>
		private void RemAcc_Click(object sender, EventArgs e)
		{
			if (rm == null)
			{
				rm = new RemAccess();
				rm.ImgMgr = this.allManagers[0];
				rm.ImgrCon = (IRemAccImgrCon)this.imagerTabControl.TabPages[0].Controls[0];
			}
	
			if (rm.Listening == false)
			{
				rm.StartListening();
				MessageBox.Show(this,"Listening", "Remote Access");
				
			}
			else
			{
				rm.StopListening();
				MessageBox.Show(this,"STOPPED Listening", "Remote Access");
			}

		}		
		#endregion
	}
}
