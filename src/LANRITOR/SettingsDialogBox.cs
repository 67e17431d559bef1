/*
 * Shows and edits one UserSettings instance in a modal settings form. The constructor copies each
 * stored value into a control. The directory boxes are trimmed and checked for invalid path
 * characters whenever they lose focus or are filled from a browse dialog. The Fahrenheit and
 * Celsius boxes update each other through their ValueChanged handlers. Control values are written
 * back into the same settings object only when OK is clicked, and both buttons close the dialog by
 * setting DialogResult.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Valvinex;

namespace LANRITOR
{
	public class SettingsDialogBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button DarkFramesBrowseButton;
		private System.Windows.Forms.Button ImageDirBrowseButton;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox DarkFramesTextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox ImageDirTextBox;
		private System.Windows.Forms.Button OKButton;
		/// <summary>
		/// Created in the constructor, read into the controls there, and written to only by
		/// OKButton_Click.
		/// </summary>
		private UserSettings settings;
		private System.Windows.Forms.Button CancelButton;
		private System.Windows.Forms.Label TelescopeModelLabel;
		private System.Windows.Forms.TextBox TelescopeModelTextBox;
		private System.Windows.Forms.Label ObjectNameLabel;
		private System.Windows.Forms.TextBox ObjectNameTextBox;
		private System.Windows.Forms.Label SiteLabel;
		private System.Windows.Forms.TextBox SiteTextBox;
		private System.Windows.Forms.Label ObserverNameLabel;
		private System.Windows.Forms.TextBox ObserverNameTextBox;
		private System.Windows.Forms.Label UserSetupLabel;
		private System.Windows.Forms.TextBox UserSetupTextBox;
		private System.Windows.Forms.Label FilterLabel;
		private System.Windows.Forms.TextBox FilterTextBox;
		private System.Windows.Forms.Label TemperatureLabel;
		private System.Windows.Forms.NumericUpDown FehrTempUpDown;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label AirMassLabel;
		private System.Windows.Forms.NumericUpDown AirMassUpDown;
		private System.Windows.Forms.NumericUpDown CelTempUpDown;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.NumericUpDown TelescopeSizeUpDown;
		private System.ComponentModel.Container components = null;

		public SettingsDialogBox()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			settings = new UserSettings();
			this.ImageDirTextBox.Text = settings.ImageDir;
			this.DarkFramesTextBox.Text = settings.DarkDir;
			// This fires FehrTempUpDown_ValueChanged, which fills the Celsius box, so Celsius is
			// never loaded from settings.
			this.FehrTempUpDown.Value = (decimal) settings.TempFeh;
			this.TelescopeModelTextBox.Text = settings.TelescopeModel;
			this.SiteTextBox.Text = settings.SiteName;
			this.ObjectNameTextBox.Text = settings.ObsObjectName;
			this.ObserverNameTextBox.Text = settings.ObserverName;
			this.UserSetupTextBox.Text = settings.UserSetup;
			// NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so
			// a stored air mass outside 0 to 20 or a telescope size outside 0 to 10000 would stop
			// the constructor here.
			this.AirMassUpDown.Value = (decimal) settings.AirMass;
			this.FilterTextBox.Text = settings.FilterName;
			this.TelescopeSizeUpDown.Value = settings.TelescopeSize;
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.DarkFramesBrowseButton = new System.Windows.Forms.Button();
			this.ImageDirBrowseButton = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.DarkFramesTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.ImageDirTextBox = new System.Windows.Forms.TextBox();
			this.OKButton = new System.Windows.Forms.Button();
			this.CancelButton = new System.Windows.Forms.Button();
			this.TelescopeModelLabel = new System.Windows.Forms.Label();
			this.TelescopeModelTextBox = new System.Windows.Forms.TextBox();
			this.ObjectNameLabel = new System.Windows.Forms.Label();
			this.ObjectNameTextBox = new System.Windows.Forms.TextBox();
			this.SiteLabel = new System.Windows.Forms.Label();
			this.SiteTextBox = new System.Windows.Forms.TextBox();
			this.ObserverNameLabel = new System.Windows.Forms.Label();
			this.ObserverNameTextBox = new System.Windows.Forms.TextBox();
			this.UserSetupLabel = new System.Windows.Forms.Label();
			this.UserSetupTextBox = new System.Windows.Forms.TextBox();
			this.FilterLabel = new System.Windows.Forms.Label();
			this.FilterTextBox = new System.Windows.Forms.TextBox();
			this.TemperatureLabel = new System.Windows.Forms.Label();
			this.FehrTempUpDown = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.AirMassLabel = new System.Windows.Forms.Label();
			this.AirMassUpDown = new System.Windows.Forms.NumericUpDown();
			this.CelTempUpDown = new System.Windows.Forms.NumericUpDown();
			this.TelescopeSizeUpDown = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.FehrTempUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.AirMassUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.CelTempUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TelescopeSizeUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// DarkFramesBrowseButton
			// 
			this.DarkFramesBrowseButton.Location = new System.Drawing.Point(403, 129);
			this.DarkFramesBrowseButton.Name = "DarkFramesBrowseButton";
			this.DarkFramesBrowseButton.Size = new System.Drawing.Size(58, 27);
			this.DarkFramesBrowseButton.TabIndex = 11;
			this.DarkFramesBrowseButton.Text = "Browse";
			this.DarkFramesBrowseButton.Click += new System.EventHandler(this.DarkFramesBrowseButton_Click);
			// 
			// ImageDirBrowseButton
			// 
			this.ImageDirBrowseButton.Location = new System.Drawing.Point(403, 83);
			this.ImageDirBrowseButton.Name = "ImageDirBrowseButton";
			this.ImageDirBrowseButton.Size = new System.Drawing.Size(58, 27);
			this.ImageDirBrowseButton.TabIndex = 10;
			this.ImageDirBrowseButton.Text = "Browse";
			this.ImageDirBrowseButton.Click += new System.EventHandler(this.ImageDirBrowseButton_Click);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(240, 111);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(144, 18);
			this.label4.TabIndex = 9;
			this.label4.Text = "Dark Frames Directory";
			// 
			// DarkFramesTextBox
			// 
			this.DarkFramesTextBox.Location = new System.Drawing.Point(240, 129);
			this.DarkFramesTextBox.Name = "DarkFramesTextBox";
			this.DarkFramesTextBox.Size = new System.Drawing.Size(144, 22);
			this.DarkFramesTextBox.TabIndex = 8;
			this.DarkFramesTextBox.Text = "";
			this.DarkFramesTextBox.Leave += new System.EventHandler(this.DarkFramesTextBox_Leave);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(240, 65);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(144, 18);
			this.label2.TabIndex = 7;
			this.label2.Text = "Image Directory";
			// 
			// ImageDirTextBox
			// 
			this.ImageDirTextBox.Location = new System.Drawing.Point(240, 83);
			this.ImageDirTextBox.Name = "ImageDirTextBox";
			this.ImageDirTextBox.Size = new System.Drawing.Size(144, 22);
			this.ImageDirTextBox.TabIndex = 6;
			this.ImageDirTextBox.Text = "";
			this.ImageDirTextBox.Leave += new System.EventHandler(this.ImageDirTextBox_Leave);
			// 
			// OKButton
			// 
			this.OKButton.Location = new System.Drawing.Point(400, 256);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(67, 27);
			this.OKButton.TabIndex = 12;
			this.OKButton.Text = "OK";
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// CancelButton
			// 
			this.CancelButton.Location = new System.Drawing.Point(328, 256);
			this.CancelButton.Name = "CancelButton";
			this.CancelButton.Size = new System.Drawing.Size(68, 27);
			this.CancelButton.TabIndex = 13;
			this.CancelButton.Text = "Cancel";
			this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			// 
			// TelescopeModelLabel
			// 
			this.TelescopeModelLabel.Location = new System.Drawing.Point(10, 18);
			this.TelescopeModelLabel.Name = "TelescopeModelLabel";
			this.TelescopeModelLabel.Size = new System.Drawing.Size(115, 19);
			this.TelescopeModelLabel.TabIndex = 14;
			this.TelescopeModelLabel.Text = "Telescope Model";
			// 
			// TelescopeModelTextBox
			// 
			this.TelescopeModelTextBox.Location = new System.Drawing.Point(10, 37);
			this.TelescopeModelTextBox.Name = "TelescopeModelTextBox";
			this.TelescopeModelTextBox.Size = new System.Drawing.Size(192, 22);
			this.TelescopeModelTextBox.TabIndex = 15;
			this.TelescopeModelTextBox.Text = "";
			// 
			// ObjectNameLabel
			// 
			this.ObjectNameLabel.Location = new System.Drawing.Point(10, 65);
			this.ObjectNameLabel.Name = "ObjectNameLabel";
			this.ObjectNameLabel.Size = new System.Drawing.Size(115, 18);
			this.ObjectNameLabel.TabIndex = 16;
			this.ObjectNameLabel.Text = "Object Name";
			// 
			// ObjectNameTextBox
			// 
			this.ObjectNameTextBox.Location = new System.Drawing.Point(10, 83);
			this.ObjectNameTextBox.Name = "ObjectNameTextBox";
			this.ObjectNameTextBox.Size = new System.Drawing.Size(192, 22);
			this.ObjectNameTextBox.TabIndex = 17;
			this.ObjectNameTextBox.Text = "";
			// 
			// SiteLabel
			// 
			this.SiteLabel.Location = new System.Drawing.Point(10, 111);
			this.SiteLabel.Name = "SiteLabel";
			this.SiteLabel.Size = new System.Drawing.Size(115, 18);
			this.SiteLabel.TabIndex = 18;
			this.SiteLabel.Text = "Site";
			// 
			// SiteTextBox
			// 
			this.SiteTextBox.Location = new System.Drawing.Point(10, 129);
			this.SiteTextBox.Name = "SiteTextBox";
			this.SiteTextBox.Size = new System.Drawing.Size(192, 22);
			this.SiteTextBox.TabIndex = 19;
			this.SiteTextBox.Text = "";
			// 
			// ObserverNameLabel
			// 
			this.ObserverNameLabel.Location = new System.Drawing.Point(10, 157);
			this.ObserverNameLabel.Name = "ObserverNameLabel";
			this.ObserverNameLabel.Size = new System.Drawing.Size(115, 18);
			this.ObserverNameLabel.TabIndex = 20;
			this.ObserverNameLabel.Text = "Observer Name";
			// 
			// ObserverNameTextBox
			// 
			this.ObserverNameTextBox.Location = new System.Drawing.Point(10, 175);
			this.ObserverNameTextBox.Name = "ObserverNameTextBox";
			this.ObserverNameTextBox.Size = new System.Drawing.Size(192, 22);
			this.ObserverNameTextBox.TabIndex = 21;
			this.ObserverNameTextBox.Text = "";
			// 
			// UserSetupLabel
			// 
			this.UserSetupLabel.Location = new System.Drawing.Point(10, 203);
			this.UserSetupLabel.Name = "UserSetupLabel";
			this.UserSetupLabel.Size = new System.Drawing.Size(120, 19);
			this.UserSetupLabel.TabIndex = 22;
			this.UserSetupLabel.Text = "User Setup";
			// 
			// UserSetupTextBox
			// 
			this.UserSetupTextBox.Location = new System.Drawing.Point(10, 222);
			this.UserSetupTextBox.Name = "UserSetupTextBox";
			this.UserSetupTextBox.Size = new System.Drawing.Size(192, 22);
			this.UserSetupTextBox.TabIndex = 23;
			this.UserSetupTextBox.Text = "";
			// 
			// FilterLabel
			// 
			this.FilterLabel.Location = new System.Drawing.Point(10, 249);
			this.FilterLabel.Name = "FilterLabel";
			this.FilterLabel.Size = new System.Drawing.Size(120, 19);
			this.FilterLabel.TabIndex = 24;
			this.FilterLabel.Text = "Filter";
			// 
			// FilterTextBox
			// 
			this.FilterTextBox.Location = new System.Drawing.Point(10, 268);
			this.FilterTextBox.Name = "FilterTextBox";
			this.FilterTextBox.Size = new System.Drawing.Size(192, 22);
			this.FilterTextBox.TabIndex = 25;
			this.FilterTextBox.Text = "";
			// 
			// TemperatureLabel
			// 
			this.TemperatureLabel.Location = new System.Drawing.Point(250, 194);
			this.TemperatureLabel.Name = "TemperatureLabel";
			this.TemperatureLabel.Size = new System.Drawing.Size(120, 18);
			this.TemperatureLabel.TabIndex = 26;
			this.TemperatureLabel.Text = "Temperature";
			// 
			// FehrTempUpDown
			// 
			this.FehrTempUpDown.DecimalPlaces = 1;
			this.FehrTempUpDown.Increment = new System.Decimal(new int[] {
																			 1,
																			 0,
																			 0,
																			 65536});
			this.FehrTempUpDown.Location = new System.Drawing.Point(250, 212);
			this.FehrTempUpDown.Maximum = new System.Decimal(new int[] {
																		   200,
																		   0,
																		   0,
																		   0});
			this.FehrTempUpDown.Minimum = new System.Decimal(new int[] {
																		   90,
																		   0,
																		   0,
																		   -2147483648});
			this.FehrTempUpDown.Name = "FehrTempUpDown";
			this.FehrTempUpDown.Size = new System.Drawing.Size(76, 22);
			this.FehrTempUpDown.TabIndex = 27;
			this.FehrTempUpDown.ValueChanged += new System.EventHandler(this.FehrTempUpDown_ValueChanged);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(326, 212);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(20, 28);
			this.label1.TabIndex = 28;
			this.label1.Text = "F";
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point(442, 212);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(19, 27);
			this.label3.TabIndex = 30;
			this.label3.Text = "C";
			// 
			// AirMassLabel
			// 
			this.AirMassLabel.Location = new System.Drawing.Point(224, 240);
			this.AirMassLabel.Name = "AirMassLabel";
			this.AirMassLabel.Size = new System.Drawing.Size(98, 18);
			this.AirMassLabel.TabIndex = 31;
			this.AirMassLabel.Text = "Air Mass (AM)";
			this.AirMassLabel.Visible = false;
			// 
			// AirMassUpDown
			// 
			this.AirMassUpDown.DecimalPlaces = 2;
			this.AirMassUpDown.Increment = new System.Decimal(new int[] {
																			1,
																			0,
																			0,
																			131072});
			this.AirMassUpDown.Location = new System.Drawing.Point(224, 264);
			this.AirMassUpDown.Maximum = new System.Decimal(new int[] {
																		  20,
																		  0,
																		  0,
																		  0});
			this.AirMassUpDown.Name = "AirMassUpDown";
			this.AirMassUpDown.Size = new System.Drawing.Size(87, 22);
			this.AirMassUpDown.TabIndex = 32;
			this.AirMassUpDown.Visible = false;
			// 
			// CelTempUpDown
			// 
			this.CelTempUpDown.DecimalPlaces = 1;
			this.CelTempUpDown.Increment = new System.Decimal(new int[] {
																			1,
																			0,
																			0,
																			65536});
			this.CelTempUpDown.Location = new System.Drawing.Point(365, 212);
			this.CelTempUpDown.Maximum = new System.Decimal(new int[] {
																		  93,
																		  0,
																		  0,
																		  0});
			this.CelTempUpDown.Minimum = new System.Decimal(new int[] {
																		  67,
																		  0,
																		  0,
																		  -2147483648});
			this.CelTempUpDown.Name = "CelTempUpDown";
			this.CelTempUpDown.Size = new System.Drawing.Size(77, 22);
			this.CelTempUpDown.TabIndex = 34;
			this.CelTempUpDown.ValueChanged += new System.EventHandler(this.CelTempUpDown_ValueChanged);
			// 
			// TelescopeSizeUpDown
			// 
			this.TelescopeSizeUpDown.Location = new System.Drawing.Point(240, 37);
			this.TelescopeSizeUpDown.Maximum = new System.Decimal(new int[] {
																				10000,
																				0,
																				0,
																				0});
			this.TelescopeSizeUpDown.Name = "TelescopeSizeUpDown";
			this.TelescopeSizeUpDown.Size = new System.Drawing.Size(86, 22);
			this.TelescopeSizeUpDown.TabIndex = 35;
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label5.Location = new System.Drawing.Point(326, 37);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(48, 26);
			this.label5.TabIndex = 36;
			this.label5.Text = "mm";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(240, 9);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(120, 27);
			this.label6.TabIndex = 37;
			this.label6.Text = "Telescope Size";
			this.label6.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// SettingsDialogBox
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(480, 296);
			this.ControlBox = false;
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.TelescopeSizeUpDown);
			this.Controls.Add(this.CelTempUpDown);
			this.Controls.Add(this.AirMassUpDown);
			this.Controls.Add(this.AirMassLabel);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.FehrTempUpDown);
			this.Controls.Add(this.TemperatureLabel);
			this.Controls.Add(this.FilterTextBox);
			this.Controls.Add(this.FilterLabel);
			this.Controls.Add(this.UserSetupTextBox);
			this.Controls.Add(this.UserSetupLabel);
			this.Controls.Add(this.ObserverNameTextBox);
			this.Controls.Add(this.ObserverNameLabel);
			this.Controls.Add(this.SiteTextBox);
			this.Controls.Add(this.SiteLabel);
			this.Controls.Add(this.ObjectNameTextBox);
			this.Controls.Add(this.ObjectNameLabel);
			this.Controls.Add(this.TelescopeModelTextBox);
			this.Controls.Add(this.TelescopeModelLabel);
			this.Controls.Add(this.CancelButton);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.DarkFramesBrowseButton);
			this.Controls.Add(this.ImageDirBrowseButton);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.DarkFramesTextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.ImageDirTextBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(407, 290);
			this.Name = "SettingsDialogBox";
			this.ShowInTaskbar = false;
			this.Text = "Settings";
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.FehrTempUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.AirMassUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.CelTempUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TelescopeSizeUpDown)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void ImageDirBrowseButton_Click(object sender, System.EventArgs e)
		{
			// A file dialog is used to pick a folder, and only the chosen file's directory is
			// kept.
			OpenFileDialog dir = new OpenFileDialog();
			dir.InitialDirectory = ImageDirTextBox.Text;
			if (dir.ShowDialog() == DialogResult.OK)
			{
				// Keeps only the folder of the picked file, so C:\img\a.fit becomes C:\img.
				ImageDirTextBox.Text = Path.GetDirectoryName(dir.FileName);
				// Runs the same trimming and character check as typing in the box would.
				ImageDirTextBox_Leave(null,null);
			}
		}

		private void DarkFramesBrowseButton_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dir = new OpenFileDialog();
			// Same folder-from-file approach as the image directory browse handler.
			dir.InitialDirectory = DarkFramesTextBox.Text;
			if (dir.ShowDialog() == DialogResult.OK)
			{
				DarkFramesTextBox.Text = Path.GetDirectoryName(dir.FileName);
				// Applies the same trimming and character check as leaving the box by hand.
				DarkFramesTextBox_Leave(null,null);
			}
		}

		private void ImageDirTextBox_Leave(object sender, System.EventArgs e)
		{
			string pth = ImageDirTextBox.Text;
			// PathValid returns the trimmed path through ref. The box text is replaced only when
			// the path passes.
			if(PathValid(ref pth))
			{
				ImageDirTextBox.Text = pth;
			}
			else
			{
				// Keeps the cursor in the box so the user can correct the path.
				ImageDirTextBox.Focus();
			}
		}

		private void DarkFramesTextBox_Leave(object sender, System.EventArgs e)
		{
			string pth = DarkFramesTextBox.Text;
			// The trimmed path is written back only on success. On failure the text stays as
			// typed.
			if(PathValid(ref pth))
			{
				DarkFramesTextBox.Text = pth;
			}
			else
			{
				DarkFramesTextBox.Focus();
			}
		}

		/// <summary>
		/// Strips trailing backslashes and writes the result back through ref. Returns false on the
		/// first invalid path character, after naming it.
		/// </summary>
		private bool PathValid(ref string pth)
		{
			//Remove any trailing backslashes:
			pth = pth.TrimEnd("\\".ToCharArray());
			//Test for invalid characters:
			int indx = pth.IndexOfAny(Path.InvalidPathChars);
			// IndexOfAny returns -1 when no invalid character is present, otherwise the position
			// of the first one.
			if(indx != -1)
			{
				MessageBox.Show("Invalid Character in fileName : " + pth[indx]);
				return false;
			}
			else
			{
				return true;
			}
		}

		private void OKButton_Click(object sender, System.EventArgs e)
		{
			// Values are taken as the boxes show them, so the trimming done by the Leave handlers
			// is what gets stored.
			settings.ImageDir = ImageDirTextBox.Text;
			settings.DarkDir = DarkFramesTextBox.Text;
			// Only Fahrenheit is stored, and Celsius is always derived from it.
			settings.TempFeh = (double) FehrTempUpDown.Value;
			settings.TelescopeModel = TelescopeModelTextBox.Text;
			settings.SiteName = SiteTextBox.Text;
			settings.ObsObjectName = ObjectNameTextBox.Text;
			settings.ObserverName = ObserverNameTextBox.Text;
			settings.UserSetup = UserSetupTextBox.Text;
			// The air-mass controls are hidden but still carry the stored value through unchanged.
			settings.AirMass = (double) AirMassUpDown.Value;
			settings.FilterName = FilterTextBox.Text;
			settings.TelescopeSize = (int) TelescopeSizeUpDown.Value;
			// Setting DialogResult closes the modal dialog. Cancel skips every assignment above.
			DialogResult = DialogResult.OK;
		}

		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Setting the Celsius box raises its ValueChanged, which sets this box back. NumericUpDown
		/// raises ValueChanged only when the value actually changes, so the back-and-forth stops
		/// once a set value matches what is shown. For example, 212 F gives (5/9)(212 - 32) = 100
		/// C.
		/// </summary>
		private void FehrTempUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			// The Fahrenheit box spans -90 to 200 with one decimal place, and the Celsius box
			// spans -67 to 93.
			double Cel = (5.0/9.0) * ((double)FehrTempUpDown.Value - 32.0);
			// The Celsius box spans a little less than the Fahrenheit one, so Cel is kept inside it.
			CelTempUpDown.Value = Math.Min(CelTempUpDown.Maximum, Math.Max(CelTempUpDown.Minimum, (decimal) Cel));
		}

		/// <summary>
		/// Inverse of the Fahrenheit handler. For example, 0 C gives 0 × 9/5 + 32 = 32 F.
		/// </summary>
		private void CelTempUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			double Fehr = ((double)CelTempUpDown.Value * (9.0/5.0)) + 32.0;
			// Every Celsius value in -67..93 maps to -88.6..199.4 F, which lies inside the
			// Fahrenheit range of -90 to 200, so no clamp is needed here.
			FehrTempUpDown.Value = (decimal) Fehr;
		}
	}
}
