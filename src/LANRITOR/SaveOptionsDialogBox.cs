/*
 * Shows and edits save preferences: an image file type, a save mode and, for the time-lapse and
 * web cast modes, frame, wait and total durations with a live frame count. The constructor fills
 * the three lists, then LoadData copies the public settings object into the controls by parsing
 * settings.TimeLaps into nine hour, minute and second values. SaveAllComboBox_SelectedIndexChanged
 * decides which timing controls are usable, and every duration change, preset pick and manual stop
 * toggle ends in FindTotalFrameCount. OK writes the controls back into settings and the public
 * fields, while Cancel reloads the controls from settings so that discarded edits do not show
 * again.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LANRITOR
{
	/// <summary>
	/// Dialog for the image file type and the save mode, with time-lapse timings kept in
	/// settings.TimeLaps as text.
	/// </summary>
	public class SaveOptionsDialogBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox fileTypeComboBox;
		private System.Windows.Forms.Button CancelButton;
		private System.Windows.Forms.Button OKButton;
		/// <summary>
		/// Created by the constructor and read by LoadData; OK writes the chosen file type, the
		/// save mode index and the nine durations back into it.
		/// </summary>
		public Valvinex.UserSettings settings;
		private System.Windows.Forms.ComboBox SaveAllComboBox;
		private System.Windows.Forms.Label SaveAllLabel;
		private System.Windows.Forms.PictureBox TimeLapsePictureBox;
		private System.Windows.Forms.Label FileTypeDiscriptionLabel;
		private System.Windows.Forms.Label FrameTimeLabel;
		private System.Windows.Forms.Label WaitTimeLabel;
		private System.Windows.Forms.Label TotalTimeLabel;
		private System.Windows.Forms.Label TotalTimeTimeLabel;
		private System.Windows.Forms.Label TotalTimeFramesLabel;
		private System.Windows.Forms.Label ColonLabel1;
		private System.Windows.Forms.Label ColonLabel2;
		private System.Windows.Forms.Label ColonLabel5;
		private System.Windows.Forms.Label ColonLabel6;
		private System.Windows.Forms.Label ColonLabel3;
		private System.Windows.Forms.Label ColonLabel4;
		private System.Windows.Forms.ComboBox PreDefinedComboBox;
		private System.Windows.Forms.Label TotalTimeFramesCountLabel;
		private System.Windows.Forms.Label TimeLapsePresetsLabel;
		private System.Windows.Forms.NumericUpDown FrameTimeHoursUpDown;
		private System.Windows.Forms.NumericUpDown FrameTimeMinutesUpDown;
		private System.Windows.Forms.NumericUpDown FrameTimeSecondsUpDown;
		private System.Windows.Forms.NumericUpDown WaitTimeHoursUpDown;
		private System.Windows.Forms.NumericUpDown WaitTimeMinutesUpDown;
		private System.Windows.Forms.NumericUpDown WaitTimeSecondsUpDown;
		private System.Windows.Forms.NumericUpDown TotalTimeHoursUpDown;
		private System.Windows.Forms.NumericUpDown TotalTimeMinutesUpDown;
		private System.Windows.Forms.NumericUpDown TotalTimeSecondsUpDown;
		/// <summary>
		/// These nine public values mirror the spin boxes at two points only: LoadData fills them
		/// from the TimeLaps text, and OK fills them from the controls.
		/// </summary>
		public int FrameTimeHours;
		public int FrameTimeMinutes;
		public int FrameTimeSeconds;
		public int WaitTimeHours;
		public int WaitTimeMinutes;
		public int WaitTimeSeconds;
		public int TotalTimeHours;
		public int TotalTimeMinutes;
		private System.Windows.Forms.CheckBox manualStopCheckBox;
		private System.Windows.Forms.CheckBox singleShotCheckBox;
		public int TotalTimeSeconds;
		private System.Windows.Forms.CheckBox webModeCheckBox;
		/// <summary>
		/// Copied from the check box only on OK, and it is not part of settings.TimeLaps.
		/// </summary>
		public bool SingleShot = false;
		/// <summary>The manual stop check box as it was at the last OK.</summary>
		private bool manualStop = false;

		#region PreDefinedSelects
		/// <summary>
		/// Only the display text from PreDefinedSelectsExt reaches the list, and the change handler
		/// matches on that text, so the order of these values does not affect which preset is
		/// applied.
		/// </summary>
		enum PreDefinedSelectsType
		{
			Moon, Jupiter, Transition, TwoHoursTenSeconds, FourHoursTenSeconds
		};

		/// <summary>
		/// Returns the preset's text as shown in the list; an unknown value gives "", which matches
		/// no item.
		/// </summary>
		private static string PreDefinedSelectsExt(PreDefinedSelectsType ft)
		{
			switch(ft)
			{
				case PreDefinedSelectsType.Moon:
					return "Moon time-lapse";
				case PreDefinedSelectsType.Jupiter:
					return "Jupiter time-lapse";
				case PreDefinedSelectsType.Transition:					
					return "Asteroid Search";
				case PreDefinedSelectsType.TwoHoursTenSeconds:					
					return "Compress two hours";
				case PreDefinedSelectsType.FourHoursTenSeconds:					
					return "Compress four hours";
				default:
					return "";
			}
		}
		#endregion

		/// <summary>
		/// Display text for each save mode. The change handler and LoadData compare against these
		/// strings, so the list items and the comparisons stay in step only while this is the
		/// single source.
		/// </summary>
		private static string SaveTypeExt(Valvinex.UserSettings.SaveOpType ft)
		{
			// There is no default branch, so a SaveOpType without a case falls through to the
			// empty string below, which matches none of the items added to SaveAllComboBox.
			switch(ft)
			{
				case Valvinex.UserSettings.SaveOpType.NormalOperation:
					return "Normal Operation";
				case Valvinex.UserSettings.SaveOpType.SaveCompositeImages:
					return "Save every Composite image";
				case Valvinex.UserSettings.SaveOpType.SaveUncombinedImages:
					return "Save all Uncombined images";
				case Valvinex.UserSettings.SaveOpType.SaveRawImages:
					return "Save all raw images";
				case Valvinex.UserSettings.SaveOpType.TimeLapse:
					return "Save a time-lapse sequence";
				case Valvinex.UserSettings.SaveOpType.Webcast:
					return "Web Cast - overwrite file";
			}
			return "";
		}

		/// <summary>
		/// The display text of the save mode currently held in settings, not of the current
		/// selection.
		/// </summary>
		public string SaveTypeStr()
		{
			return SaveTypeExt(settings.SaveType);
		}

		/// <summary>
		/// Builds the controls, a new settings object and the list contents, then loads settings
		/// into the controls. A TimeLaps string that fails to parse throws out of this constructor.
		/// </summary>
		public SaveOptionsDialogBox()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The controls start from whatever values a new Valvinex.UserSettings instance holds,
			// because LoadData reads this object.
			settings = new Valvinex.UserSettings();

			// The items are boxed FileType values, not strings, so LoadData can select by
			// settings.FileType and OK can unbox SelectedItem straight back to the enum.
			fileTypeComboBox.Items.Add(Valvinex.Imaging.ValvinexImage.FileType.TIFF);
			fileTypeComboBox.Items.Add(Valvinex.Imaging.ValvinexImage.FileType.JPG);
			fileTypeComboBox.Items.Add(Valvinex.Imaging.ValvinexImage.FileType.GIF);
			fileTypeComboBox.Items.Add(Valvinex.Imaging.ValvinexImage.FileType.PNG);
			fileTypeComboBox.Items.Add(Valvinex.Imaging.ValvinexImage.FileType.BMP);
			fileTypeComboBox.Items.Add(Valvinex.Imaging.ValvinexImage.FileType.float32);
			fileTypeComboBox.Items.Add(Valvinex.Imaging.ValvinexImage.FileType.gray32);
			fileTypeComboBox.Items.Add(Valvinex.Imaging.ValvinexImage.FileType.int16);
			fileTypeComboBox.Enabled = true;

			// Added in SaveOpType order; OKButton_Click relies on index equals enum value.
			SaveAllComboBox.Items.Add(SaveTypeExt(Valvinex.UserSettings.SaveOpType.NormalOperation));
			SaveAllComboBox.Items.Add(SaveTypeExt(Valvinex.UserSettings.SaveOpType.SaveCompositeImages));
			SaveAllComboBox.Items.Add(SaveTypeExt(Valvinex.UserSettings.SaveOpType.SaveUncombinedImages));
			SaveAllComboBox.Items.Add(SaveTypeExt(Valvinex.UserSettings.SaveOpType.SaveRawImages));
			SaveAllComboBox.Items.Add(SaveTypeExt(Valvinex.UserSettings.SaveOpType.TimeLapse));
			SaveAllComboBox.Items.Add(SaveTypeExt(Valvinex.UserSettings.SaveOpType.Webcast));
			SaveAllComboBox.Enabled = true;

			// No preset is selected here, so no preset overwrites the loaded timings until the
			// user picks one.
			PreDefinedComboBox.Items.Add(PreDefinedSelectsExt(PreDefinedSelectsType.Moon));
			PreDefinedComboBox.Items.Add(PreDefinedSelectsExt(PreDefinedSelectsType.Jupiter));
			PreDefinedComboBox.Items.Add(PreDefinedSelectsExt(PreDefinedSelectsType.Transition));
			PreDefinedComboBox.Items.Add(PreDefinedSelectsExt(PreDefinedSelectsType.TwoHoursTenSeconds));
			PreDefinedComboBox.Items.Add(PreDefinedSelectsExt(PreDefinedSelectsType.FourHoursTenSeconds));


			// This has to run after the combo boxes are filled, because it selects existing items.
			LoadData();
		}

		/// <summary>
		/// Copies settings, SingleShot and the manual stop state from the last OK into the
		/// controls. It is called from the constructor and again from Cancel.
		/// </summary>
		protected void LoadData()
		{
			// The save mode is chosen by its display text, so this depends on SaveTypeExt
			// returning the same strings that were added to the list.
			SaveAllComboBox.SelectedItem = SaveTypeExt(settings.SaveType);
			// When this changes the selection, the file type handler runs and fills the
			// description label.
			fileTypeComboBox.SelectedItem = settings.FileType;
			// Set before the total time, which unchecking it would overwrite; the mode then sets
			// again which boxes are on.
			manualStopCheckBox.Checked = manualStop;
			// Called directly with nulls because reselecting the same mode raises no
			// SelectedIndexChanged, yet the enabled state must still match the mode and the manual
			// stop box just set.
			SaveAllComboBox_SelectedIndexChanged(null, null);

			// A local copy that tlStrParse consumes field by field; settings.TimeLaps itself keeps
			// its full text.
			string str = settings.TimeLaps;
			// Setting a NumericUpDown Value outside its Minimum..Maximum throws, so stored hours
			// must be 0..48 and minutes and seconds 0..59. Each assignment also raises
			// ValueChanged, which recalculates the frame count.
			FrameTimeHoursUpDown.Value = FrameTimeHours = tlStrParse(ref str);
			FrameTimeMinutesUpDown.Value = FrameTimeMinutes = tlStrParse(ref str);
			FrameTimeSecondsUpDown.Value = FrameTimeSeconds = tlStrParse(ref str);
			WaitTimeHoursUpDown.Value = WaitTimeHours = tlStrParse(ref str);
			WaitTimeMinutesUpDown.Value = WaitTimeMinutes = tlStrParse(ref str);
			WaitTimeSecondsUpDown.Value = WaitTimeSeconds = tlStrParse(ref str);
			// These run after the manual stop state is applied, so when that box is checked the
			// totals parsed here replace the zeros its handler wrote, while the spin boxes stay
			// disabled.
			TotalTimeHoursUpDown.Value = TotalTimeHours = tlStrParse(ref str);
			TotalTimeMinutesUpDown.Value = TotalTimeMinutes = tlStrParse(ref str);
			TotalTimeSecondsUpDown.Value = TotalTimeSeconds = tlStrParse(ref str);
			singleShotCheckBox.Checked = SingleShot;
		}

		/// <summary>
		/// Returns the integer before the first space and cuts it and the space off str. The last
		/// field has no space after it, so the whole remainder is parsed and str is left as it is.
		/// Example: "0 1 0 0 4 0 2 0 0" gives 0, then 1, then 0, and so on.
		/// </summary>
		protected int tlStrParse(ref string str)
		{
			int rtn;
			// IndexOf gives -1 when no space remains, which also takes the else branch.
			int idx = str.IndexOf(' ');
			if(idx > 0)
			{
				rtn = int.Parse(str.Substring(0, idx));
				str = str.Substring(idx + 1);
			}
			else
			{
				// A non-numeric field makes int.Parse throw, and the constructor calls LoadData,
				// so a bad TimeLaps string stops the dialog from being built.
				rtn = int.Parse(str);
			}

			// With fewer than nine fields, str stops shrinking once it reaches its last field, so
			// that field is returned again on every later call. For example, "1 2" gives 1 for
			// frame hours and then 2 for each of the eight remaining values.
			return rtn;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// InitializeComponent never assigns this, so Dispose finds it null and only the base Form
		/// cleanup runs.
		/// </summary>
		private System.ComponentModel.Container components = null;		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SaveOptionsDialogBox));
			this.label1 = new System.Windows.Forms.Label();
			this.fileTypeComboBox = new System.Windows.Forms.ComboBox();
			this.CancelButton = new System.Windows.Forms.Button();
			this.OKButton = new System.Windows.Forms.Button();
			this.SaveAllComboBox = new System.Windows.Forms.ComboBox();
			this.SaveAllLabel = new System.Windows.Forms.Label();
			this.TimeLapsePictureBox = new System.Windows.Forms.PictureBox();
			this.FrameTimeLabel = new System.Windows.Forms.Label();
			this.WaitTimeLabel = new System.Windows.Forms.Label();
			this.TotalTimeLabel = new System.Windows.Forms.Label();
			this.TotalTimeTimeLabel = new System.Windows.Forms.Label();
			this.TotalTimeFramesLabel = new System.Windows.Forms.Label();
			this.FileTypeDiscriptionLabel = new System.Windows.Forms.Label();
			this.ColonLabel1 = new System.Windows.Forms.Label();
			this.ColonLabel2 = new System.Windows.Forms.Label();
			this.ColonLabel5 = new System.Windows.Forms.Label();
			this.ColonLabel6 = new System.Windows.Forms.Label();
			this.ColonLabel3 = new System.Windows.Forms.Label();
			this.ColonLabel4 = new System.Windows.Forms.Label();
			this.PreDefinedComboBox = new System.Windows.Forms.ComboBox();
			this.TotalTimeFramesCountLabel = new System.Windows.Forms.Label();
			this.TimeLapsePresetsLabel = new System.Windows.Forms.Label();
			this.FrameTimeHoursUpDown = new System.Windows.Forms.NumericUpDown();
			this.FrameTimeMinutesUpDown = new System.Windows.Forms.NumericUpDown();
			this.FrameTimeSecondsUpDown = new System.Windows.Forms.NumericUpDown();
			this.WaitTimeHoursUpDown = new System.Windows.Forms.NumericUpDown();
			this.WaitTimeMinutesUpDown = new System.Windows.Forms.NumericUpDown();
			this.WaitTimeSecondsUpDown = new System.Windows.Forms.NumericUpDown();
			this.TotalTimeHoursUpDown = new System.Windows.Forms.NumericUpDown();
			this.TotalTimeMinutesUpDown = new System.Windows.Forms.NumericUpDown();
			this.TotalTimeSecondsUpDown = new System.Windows.Forms.NumericUpDown();
			this.manualStopCheckBox = new System.Windows.Forms.CheckBox();
			this.singleShotCheckBox = new System.Windows.Forms.CheckBox();
			this.webModeCheckBox = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.FrameTimeHoursUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.FrameTimeMinutesUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.FrameTimeSecondsUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.WaitTimeHoursUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.WaitTimeMinutesUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.WaitTimeSecondsUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TotalTimeHoursUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TotalTimeMinutesUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TotalTimeSecondsUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 32);
			this.label1.TabIndex = 25;
			this.label1.Text = "File Type";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// fileTypeComboBox
			// 
			this.fileTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fileTypeComboBox.Location = new System.Drawing.Point(72, 16);
			this.fileTypeComboBox.Name = "fileTypeComboBox";
			this.fileTypeComboBox.Size = new System.Drawing.Size(64, 21);
			this.fileTypeComboBox.TabIndex = 24;
			this.fileTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.fileTypeComboBox_SelectedIndexChanged);
			// 
			// CancelButton
			// 
			this.CancelButton.Location = new System.Drawing.Point(424, 304);
			this.CancelButton.Name = "CancelButton";
			this.CancelButton.TabIndex = 26;
			this.CancelButton.Text = "Cancel";
			this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			// 
			// OKButton
			// 
			this.OKButton.Location = new System.Drawing.Point(336, 304);
			this.OKButton.Name = "OKButton";
			this.OKButton.TabIndex = 27;
			this.OKButton.Text = "OK";
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// SaveAllComboBox
			// 
			this.SaveAllComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.SaveAllComboBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.SaveAllComboBox.Location = new System.Drawing.Point(72, 72);
			this.SaveAllComboBox.Name = "SaveAllComboBox";
			this.SaveAllComboBox.Size = new System.Drawing.Size(200, 21);
			this.SaveAllComboBox.TabIndex = 28;
			this.SaveAllComboBox.SelectedIndexChanged += new System.EventHandler(this.SaveAllComboBox_SelectedIndexChanged);
			// 
			// SaveAllLabel
			// 
			this.SaveAllLabel.Location = new System.Drawing.Point(0, 72);
			this.SaveAllLabel.Name = "SaveAllLabel";
			this.SaveAllLabel.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.SaveAllLabel.Size = new System.Drawing.Size(72, 23);
			this.SaveAllLabel.TabIndex = 29;
			this.SaveAllLabel.Text = "Save Options";
			this.SaveAllLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TimeLapsePictureBox
			// 
			this.TimeLapsePictureBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("TimeLapsePictureBox.BackgroundImage")));
			this.TimeLapsePictureBox.Location = new System.Drawing.Point(8, 160);
			this.TimeLapsePictureBox.Name = "TimeLapsePictureBox";
			this.TimeLapsePictureBox.Size = new System.Drawing.Size(498, 61);
			this.TimeLapsePictureBox.TabIndex = 30;
			this.TimeLapsePictureBox.TabStop = false;
			// 
			// FrameTimeLabel
			// 
			this.FrameTimeLabel.Location = new System.Drawing.Point(8, 136);
			this.FrameTimeLabel.Name = "FrameTimeLabel";
			this.FrameTimeLabel.Size = new System.Drawing.Size(72, 16);
			this.FrameTimeLabel.TabIndex = 31;
			this.FrameTimeLabel.Text = "Frame Time";
			this.FrameTimeLabel.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// WaitTimeLabel
			// 
			this.WaitTimeLabel.Location = new System.Drawing.Point(224, 136);
			this.WaitTimeLabel.Name = "WaitTimeLabel";
			this.WaitTimeLabel.Size = new System.Drawing.Size(100, 16);
			this.WaitTimeLabel.TabIndex = 32;
			this.WaitTimeLabel.Text = "Wait Time";
			this.WaitTimeLabel.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// TotalTimeLabel
			// 
			this.TotalTimeLabel.Location = new System.Drawing.Point(192, 224);
			this.TotalTimeLabel.Name = "TotalTimeLabel";
			this.TotalTimeLabel.Size = new System.Drawing.Size(144, 23);
			this.TotalTimeLabel.TabIndex = 33;
			this.TotalTimeLabel.Text = "Total Time-Lapse Duration";
			// 
			// TotalTimeTimeLabel
			// 
			this.TotalTimeTimeLabel.Location = new System.Drawing.Point(336, 248);
			this.TotalTimeTimeLabel.Name = "TotalTimeTimeLabel";
			this.TotalTimeTimeLabel.Size = new System.Drawing.Size(56, 23);
			this.TotalTimeTimeLabel.TabIndex = 40;
			this.TotalTimeTimeLabel.Text = "Time";
			this.TotalTimeTimeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TotalTimeFramesLabel
			// 
			this.TotalTimeFramesLabel.Location = new System.Drawing.Point(336, 272);
			this.TotalTimeFramesLabel.Name = "TotalTimeFramesLabel";
			this.TotalTimeFramesLabel.Size = new System.Drawing.Size(56, 23);
			this.TotalTimeFramesLabel.TabIndex = 41;
			this.TotalTimeFramesLabel.Text = "Frames";
			this.TotalTimeFramesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// FileTypeDiscriptionLabel
			// 
			this.FileTypeDiscriptionLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.FileTypeDiscriptionLabel.Location = new System.Drawing.Point(280, 16);
			this.FileTypeDiscriptionLabel.Name = "FileTypeDiscriptionLabel";
			this.FileTypeDiscriptionLabel.Size = new System.Drawing.Size(224, 48);
			this.FileTypeDiscriptionLabel.TabIndex = 44;
			// 
			// ColonLabel1
			// 
			this.ColonLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ColonLabel1.Location = new System.Drawing.Point(56, 112);
			this.ColonLabel1.Name = "ColonLabel1";
			this.ColonLabel1.Size = new System.Drawing.Size(8, 23);
			this.ColonLabel1.TabIndex = 45;
			this.ColonLabel1.Text = ":";
			this.ColonLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// ColonLabel2
			// 
			this.ColonLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ColonLabel2.Location = new System.Drawing.Point(104, 112);
			this.ColonLabel2.Name = "ColonLabel2";
			this.ColonLabel2.Size = new System.Drawing.Size(8, 23);
			this.ColonLabel2.TabIndex = 47;
			this.ColonLabel2.Text = ":";
			this.ColonLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// ColonLabel5
			// 
			this.ColonLabel5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ColonLabel5.Location = new System.Drawing.Point(232, 248);
			this.ColonLabel5.Name = "ColonLabel5";
			this.ColonLabel5.Size = new System.Drawing.Size(8, 23);
			this.ColonLabel5.TabIndex = 49;
			this.ColonLabel5.Text = ":";
			this.ColonLabel5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// ColonLabel6
			// 
			this.ColonLabel6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ColonLabel6.Location = new System.Drawing.Point(280, 248);
			this.ColonLabel6.Name = "ColonLabel6";
			this.ColonLabel6.Size = new System.Drawing.Size(8, 23);
			this.ColonLabel6.TabIndex = 50;
			this.ColonLabel6.Text = ":";
			this.ColonLabel6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// ColonLabel3
			// 
			this.ColonLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ColonLabel3.Location = new System.Drawing.Point(248, 112);
			this.ColonLabel3.Name = "ColonLabel3";
			this.ColonLabel3.Size = new System.Drawing.Size(8, 23);
			this.ColonLabel3.TabIndex = 53;
			this.ColonLabel3.Text = ":";
			this.ColonLabel3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// ColonLabel4
			// 
			this.ColonLabel4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ColonLabel4.Location = new System.Drawing.Point(296, 112);
			this.ColonLabel4.Name = "ColonLabel4";
			this.ColonLabel4.Size = new System.Drawing.Size(8, 23);
			this.ColonLabel4.TabIndex = 55;
			this.ColonLabel4.Text = ":";
			this.ColonLabel4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// PreDefinedComboBox
			// 
			this.PreDefinedComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.PreDefinedComboBox.Location = new System.Drawing.Point(8, 304);
			this.PreDefinedComboBox.Name = "PreDefinedComboBox";
			this.PreDefinedComboBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.PreDefinedComboBox.Size = new System.Drawing.Size(192, 21);
			this.PreDefinedComboBox.TabIndex = 57;
			this.PreDefinedComboBox.SelectedIndexChanged += new System.EventHandler(this.PreDefinedComboBox_SelectedIndexChanged);
			// 
			// TotalTimeFramesCountLabel
			// 
			this.TotalTimeFramesCountLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.TotalTimeFramesCountLabel.Location = new System.Drawing.Point(184, 272);
			this.TotalTimeFramesCountLabel.Name = "TotalTimeFramesCountLabel";
			this.TotalTimeFramesCountLabel.Size = new System.Drawing.Size(144, 23);
			this.TotalTimeFramesCountLabel.TabIndex = 58;
			this.TotalTimeFramesCountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// TimeLapsePresetsLabel
			// 
			this.TimeLapsePresetsLabel.Location = new System.Drawing.Point(8, 280);
			this.TimeLapsePresetsLabel.Name = "TimeLapsePresetsLabel";
			this.TimeLapsePresetsLabel.Size = new System.Drawing.Size(112, 23);
			this.TimeLapsePresetsLabel.TabIndex = 59;
			this.TimeLapsePresetsLabel.Text = "Time-Lapse Presets:";
			this.TimeLapsePresetsLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// FrameTimeHoursUpDown
			// 
			this.FrameTimeHoursUpDown.Location = new System.Drawing.Point(8, 112);
			this.FrameTimeHoursUpDown.Maximum = new System.Decimal(new int[] {
																				 48,
																				 0,
																				 0,
																				 0});
			this.FrameTimeHoursUpDown.Name = "FrameTimeHoursUpDown";
			this.FrameTimeHoursUpDown.Size = new System.Drawing.Size(48, 20);
			this.FrameTimeHoursUpDown.TabIndex = 60;
			this.FrameTimeHoursUpDown.ValueChanged += new System.EventHandler(this.FrameTimeHoursUpDown_ValueChanged);
			// 
			// FrameTimeMinutesUpDown
			// 
			this.FrameTimeMinutesUpDown.Location = new System.Drawing.Point(64, 112);
			this.FrameTimeMinutesUpDown.Maximum = new System.Decimal(new int[] {
																				   59,
																				   0,
																				   0,
																				   0});
			this.FrameTimeMinutesUpDown.Name = "FrameTimeMinutesUpDown";
			this.FrameTimeMinutesUpDown.Size = new System.Drawing.Size(40, 20);
			this.FrameTimeMinutesUpDown.TabIndex = 61;
			this.FrameTimeMinutesUpDown.ValueChanged += new System.EventHandler(this.FrameTimeMinutesUpDown_ValueChanged);
			// 
			// FrameTimeSecondsUpDown
			// 
			this.FrameTimeSecondsUpDown.Location = new System.Drawing.Point(112, 112);
			this.FrameTimeSecondsUpDown.Maximum = new System.Decimal(new int[] {
																				   59,
																				   0,
																				   0,
																				   0});
			this.FrameTimeSecondsUpDown.Name = "FrameTimeSecondsUpDown";
			this.FrameTimeSecondsUpDown.Size = new System.Drawing.Size(40, 20);
			this.FrameTimeSecondsUpDown.TabIndex = 62;
			this.FrameTimeSecondsUpDown.ValueChanged += new System.EventHandler(this.FrameTimeSecondsUpDown_ValueChanged);
			// 
			// WaitTimeHoursUpDown
			// 
			this.WaitTimeHoursUpDown.Location = new System.Drawing.Point(200, 112);
			this.WaitTimeHoursUpDown.Maximum = new System.Decimal(new int[] {
																				48,
																				0,
																				0,
																				0});
			this.WaitTimeHoursUpDown.Name = "WaitTimeHoursUpDown";
			this.WaitTimeHoursUpDown.Size = new System.Drawing.Size(48, 20);
			this.WaitTimeHoursUpDown.TabIndex = 63;
			this.WaitTimeHoursUpDown.ValueChanged += new System.EventHandler(this.WaitTimeHoursUpDown_ValueChanged);
			// 
			// WaitTimeMinutesUpDown
			// 
			this.WaitTimeMinutesUpDown.Location = new System.Drawing.Point(256, 112);
			this.WaitTimeMinutesUpDown.Maximum = new System.Decimal(new int[] {
																				  59,
																				  0,
																				  0,
																				  0});
			this.WaitTimeMinutesUpDown.Name = "WaitTimeMinutesUpDown";
			this.WaitTimeMinutesUpDown.Size = new System.Drawing.Size(40, 20);
			this.WaitTimeMinutesUpDown.TabIndex = 64;
			this.WaitTimeMinutesUpDown.ValueChanged += new System.EventHandler(this.WaitTimeMinutesUpDown_ValueChanged);
			// 
			// WaitTimeSecondsUpDown
			// 
			this.WaitTimeSecondsUpDown.Location = new System.Drawing.Point(304, 112);
			this.WaitTimeSecondsUpDown.Maximum = new System.Decimal(new int[] {
																				  59,
																				  0,
																				  0,
																				  0});
			this.WaitTimeSecondsUpDown.Name = "WaitTimeSecondsUpDown";
			this.WaitTimeSecondsUpDown.Size = new System.Drawing.Size(40, 20);
			this.WaitTimeSecondsUpDown.TabIndex = 65;
			this.WaitTimeSecondsUpDown.ValueChanged += new System.EventHandler(this.WaitTimeSecondsUpDown_ValueChanged);
			// 
			// TotalTimeHoursUpDown
			// 
			this.TotalTimeHoursUpDown.Location = new System.Drawing.Point(184, 248);
			this.TotalTimeHoursUpDown.Maximum = new System.Decimal(new int[] {
																				 48,
																				 0,
																				 0,
																				 0});
			this.TotalTimeHoursUpDown.Name = "TotalTimeHoursUpDown";
			this.TotalTimeHoursUpDown.Size = new System.Drawing.Size(48, 20);
			this.TotalTimeHoursUpDown.TabIndex = 66;
			this.TotalTimeHoursUpDown.ValueChanged += new System.EventHandler(this.TotalTimeHoursUpDown_ValueChanged);
			// 
			// TotalTimeMinutesUpDown
			// 
			this.TotalTimeMinutesUpDown.Location = new System.Drawing.Point(240, 248);
			this.TotalTimeMinutesUpDown.Maximum = new System.Decimal(new int[] {
																				   59,
																				   0,
																				   0,
																				   0});
			this.TotalTimeMinutesUpDown.Name = "TotalTimeMinutesUpDown";
			this.TotalTimeMinutesUpDown.Size = new System.Drawing.Size(40, 20);
			this.TotalTimeMinutesUpDown.TabIndex = 67;
			this.TotalTimeMinutesUpDown.ValueChanged += new System.EventHandler(this.TotalTimeMinutesUpDown_ValueChanged);
			// 
			// TotalTimeSecondsUpDown
			// 
			this.TotalTimeSecondsUpDown.Location = new System.Drawing.Point(288, 248);
			this.TotalTimeSecondsUpDown.Maximum = new System.Decimal(new int[] {
																				   59,
																				   0,
																				   0,
																				   0});
			this.TotalTimeSecondsUpDown.Name = "TotalTimeSecondsUpDown";
			this.TotalTimeSecondsUpDown.Size = new System.Drawing.Size(40, 20);
			this.TotalTimeSecondsUpDown.TabIndex = 68;
			this.TotalTimeSecondsUpDown.ValueChanged += new System.EventHandler(this.TotalTimeSecondsUpDown_ValueChanged);
			// 
			// manualStopCheckBox
			// 
			this.manualStopCheckBox.Location = new System.Drawing.Point(384, 248);
			this.manualStopCheckBox.Name = "manualStopCheckBox";
			this.manualStopCheckBox.TabIndex = 69;
			this.manualStopCheckBox.Text = "Manual Stop";
			this.manualStopCheckBox.CheckedChanged += new System.EventHandler(this.manualStopCheckBox_CheckedChanged);
			// 
			// singleShotCheckBox
			// 
			this.singleShotCheckBox.Location = new System.Drawing.Point(144, 16);
			this.singleShotCheckBox.Name = "singleShotCheckBox";
			this.singleShotCheckBox.TabIndex = 70;
			this.singleShotCheckBox.Text = "Single Shot";
			// 
			// webModeCheckBox
			// 
			this.webModeCheckBox.Location = new System.Drawing.Point(144, 40);
			this.webModeCheckBox.Name = "webModeCheckBox";
			this.webModeCheckBox.TabIndex = 71;
			this.webModeCheckBox.Text = "Web Mode";
			this.webModeCheckBox.CheckedChanged += new System.EventHandler(this.webModeCheckBox_CheckedChanged);
			// 
			// SaveOptionsDialogBox
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(514, 351);
			this.ControlBox = false;
			this.Controls.Add(this.webModeCheckBox);
			this.Controls.Add(this.singleShotCheckBox);
			this.Controls.Add(this.manualStopCheckBox);
			this.Controls.Add(this.TotalTimeSecondsUpDown);
			this.Controls.Add(this.TotalTimeMinutesUpDown);
			this.Controls.Add(this.TotalTimeHoursUpDown);
			this.Controls.Add(this.WaitTimeSecondsUpDown);
			this.Controls.Add(this.WaitTimeMinutesUpDown);
			this.Controls.Add(this.WaitTimeHoursUpDown);
			this.Controls.Add(this.FrameTimeSecondsUpDown);
			this.Controls.Add(this.FrameTimeMinutesUpDown);
			this.Controls.Add(this.FrameTimeHoursUpDown);
			this.Controls.Add(this.TimeLapsePresetsLabel);
			this.Controls.Add(this.TotalTimeFramesCountLabel);
			this.Controls.Add(this.PreDefinedComboBox);
			this.Controls.Add(this.ColonLabel4);
			this.Controls.Add(this.ColonLabel3);
			this.Controls.Add(this.ColonLabel6);
			this.Controls.Add(this.ColonLabel5);
			this.Controls.Add(this.ColonLabel2);
			this.Controls.Add(this.ColonLabel1);
			this.Controls.Add(this.FileTypeDiscriptionLabel);
			this.Controls.Add(this.TotalTimeFramesLabel);
			this.Controls.Add(this.TotalTimeTimeLabel);
			this.Controls.Add(this.TotalTimeLabel);
			this.Controls.Add(this.WaitTimeLabel);
			this.Controls.Add(this.FrameTimeLabel);
			this.Controls.Add(this.TimeLapsePictureBox);
			this.Controls.Add(this.SaveAllLabel);
			this.Controls.Add(this.SaveAllComboBox);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.CancelButton);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.fileTypeComboBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(624, 408);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(520, 320);
			this.Name = "SaveOptionsDialogBox";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Save Process";
			((System.ComponentModel.ISupportInitialize)(this.FrameTimeHoursUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.FrameTimeMinutesUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.FrameTimeSecondsUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.WaitTimeHoursUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.WaitTimeMinutesUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.WaitTimeSecondsUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TotalTimeHoursUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TotalTimeMinutesUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TotalTimeSecondsUpDown)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Reads every control back into settings and the public fields. If no file type is
		/// selected, SelectedItem is null and the unboxing cast throws, and the catch below reports
		/// it.
		/// </summary>
		private void OKButton_Click(object sender, System.EventArgs e)
		{	
			try
			{
				settings.FileType = (Valvinex.Imaging.ValvinexImage.FileType)fileTypeComboBox.SelectedItem;
				// The index is cast straight to SaveOpType, so the SaveAllComboBox items must stay
				// in enum order; adding, removing or reordering an item there shifts every saved
				// mode.
				settings.SaveType = ((Valvinex.UserSettings.SaveOpType)SaveAllComboBox.SelectedIndex);

				// The spin boxes already limit hours to 0..48 and minutes and seconds to 0..59, so
				// the text written below parses back within the ranges LoadData needs.
				FrameTimeHours = (int)FrameTimeHoursUpDown.Value;
				FrameTimeMinutes = (int)FrameTimeMinutesUpDown.Value;
				FrameTimeSeconds = (int)FrameTimeSecondsUpDown.Value;
				WaitTimeHours = (int)WaitTimeHoursUpDown.Value;
				WaitTimeMinutes = (int)WaitTimeMinutesUpDown.Value;
				WaitTimeSeconds = (int)WaitTimeSecondsUpDown.Value;
				TotalTimeHours = (int)TotalTimeHoursUpDown.Value;
				TotalTimeMinutes = (int)TotalTimeMinutesUpDown.Value;
				TotalTimeSeconds = (int)TotalTimeSecondsUpDown.Value;
				// Nine space-separated integers: frame h m s, wait h m s, total h m s. LoadData
				// reads them back with tlStrParse in this same order, so both lists must change
				// together.
				settings.TimeLaps = string.Format("{0} {1} {2} {3} {4} {5} {6} {7} {8}", FrameTimeHours, FrameTimeMinutes, FrameTimeSeconds, WaitTimeHours, WaitTimeMinutes, WaitTimeSeconds, TotalTimeHours, TotalTimeMinutes, TotalTimeSeconds);
				SingleShot = singleShotCheckBox.Checked;
				// manualStop is private and read only by LoadData, so this value is what Cancel
				// and later reloads put back on the check box.
				manualStop = manualStopCheckBox.Checked;

				// Setting DialogResult on a modal form closes it, and ShowDialog returns this
				// value to the caller.
				this.DialogResult = DialogResult.OK;
			}
			catch
			{
				// DialogResult is left unset, so the dialog stays open and the user can try again.
				// settings may already hold some of the new values.
				MessageBox.Show("Error!", "ERROR");
			}
		}

		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			// Puts the controls back to the last accepted settings, SingleShot and manual stop, so
			// the next showing of this same dialog does not show the discarded edits.
			LoadData();
			this.DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Fills the description label for the selected file type; each of the eight types added in
		/// the constructor has its own branch. The save mode handler calls this with nulls only
		/// after checking SelectedItem is not null, because the unboxing cast would throw on null.
		/// </summary>
		private void fileTypeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The list holds boxed FileType values, so each item is unboxed and compared by value.
			if((Valvinex.Imaging.ValvinexImage.FileType)fileTypeComboBox.SelectedItem == Valvinex.Imaging.ValvinexImage.FileType.TIFF)
			{
				FileTypeDiscriptionLabel.Text = "Uncompressed, 24 Bit Color compatable with paint, IP, Photoshop";
				FileTypeDiscriptionLabel.Visible = true;
			}
			else if((Valvinex.Imaging.ValvinexImage.FileType)fileTypeComboBox.SelectedItem == Valvinex.Imaging.ValvinexImage.FileType.float32)
			{
				FileTypeDiscriptionLabel.Text = "Uncompressed, 3 file RGB, 32 bit float, compatible with IP, MaxIm DL";
				FileTypeDiscriptionLabel.Visible = true;
			}
			else if((Valvinex.Imaging.ValvinexImage.FileType)fileTypeComboBox.SelectedItem == Valvinex.Imaging.ValvinexImage.FileType.int16)
			{
				FileTypeDiscriptionLabel.Text = "Uncompressed, 3 file RGB, 16 bit int, compatible with RegiStax";
				FileTypeDiscriptionLabel.Visible = true;
			}
			else if((Valvinex.Imaging.ValvinexImage.FileType)fileTypeComboBox.SelectedItem == Valvinex.Imaging.ValvinexImage.FileType.gray32)
			{
				FileTypeDiscriptionLabel.Text = "Uncompressed, Single color file, 32 bit Float, compatible with MaxIm DL V3.x";
				FileTypeDiscriptionLabel.Visible = true;
			}
			else if((Valvinex.Imaging.ValvinexImage.FileType)fileTypeComboBox.SelectedItem == Valvinex.Imaging.ValvinexImage.FileType.JPG)
			{
				FileTypeDiscriptionLabel.Text = "Lo res, 8 bit int, compatible with: web";
				FileTypeDiscriptionLabel.Visible = true;
			}
			else if((Valvinex.Imaging.ValvinexImage.FileType)fileTypeComboBox.SelectedItem == Valvinex.Imaging.ValvinexImage.FileType.GIF)
			{
				FileTypeDiscriptionLabel.Text = "Compressed, 24 Bit Color , compatible with: Photoshop, web";
				FileTypeDiscriptionLabel.Visible = true;
			}
			else if((Valvinex.Imaging.ValvinexImage.FileType)fileTypeComboBox.SelectedItem == Valvinex.Imaging.ValvinexImage.FileType.PNG)
			{
				FileTypeDiscriptionLabel.Text = "Compressed, 24 Bit Color , compatible with: Photoshop, web";
				FileTypeDiscriptionLabel.Visible = true;
			}
			else if((Valvinex.Imaging.ValvinexImage.FileType)fileTypeComboBox.SelectedItem == Valvinex.Imaging.ValvinexImage.FileType.BMP)
			{
				FileTypeDiscriptionLabel.Text = "Uncompressed, 24 Bit Color , compatible with: Photoshop";
				FileTypeDiscriptionLabel.Visible = true;
			}
		}

		/// <summary>
		/// Sets which timing controls are usable for the selected mode, refreshes the frame count
		/// for the modes that show it, and then updates the description label. The list raises it
		/// on a selection change, and LoadData calls it directly.
		/// </summary>
		private void SaveAllComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Time-lapse enables every timing control, and presets and manual stop become
			// available.
			if((string)SaveAllComboBox.SelectedItem == SaveTypeExt(Valvinex.UserSettings.SaveOpType.TimeLapse))
			{					
				this.TimeLapsePictureBox.Enabled =
					FrameTimeHoursUpDown.Enabled = FrameTimeMinutesUpDown.Enabled = FrameTimeSecondsUpDown.Enabled =	
					WaitTimeHoursUpDown.Enabled = WaitTimeMinutesUpDown.Enabled = WaitTimeSecondsUpDown.Enabled =
					TotalTimeHoursUpDown.Enabled = TotalTimeMinutesUpDown.Enabled = TotalTimeSecondsUpDown.Enabled =
					FrameTimeLabel.Enabled = WaitTimeLabel.Enabled = TotalTimeLabel.Enabled = TotalTimeTimeLabel.Enabled = TotalTimeFramesLabel.Enabled = 
					manualStopCheckBox.Enabled = PreDefinedComboBox.Enabled =TotalTimeFramesCountLabel.Enabled = TimeLapsePresetsLabel.Enabled =
					ColonLabel1.Enabled = ColonLabel2.Enabled = ColonLabel3.Enabled = ColonLabel4.Enabled =	ColonLabel5.Enabled = ColonLabel6.Enabled = true;

				// Only the time-lapse and web cast branches refresh the count; other modes leave
				// the label's last text in place, disabled.
				FindTotalFrameCount();
			}
			else if((string)SaveAllComboBox.SelectedItem == SaveTypeExt(Valvinex.UserSettings.SaveOpType.Webcast))
			{					
				this.TimeLapsePictureBox.Enabled =
					FrameTimeHoursUpDown.Enabled = FrameTimeMinutesUpDown.Enabled = FrameTimeSecondsUpDown.Enabled =	
					WaitTimeHoursUpDown.Enabled = WaitTimeMinutesUpDown.Enabled = WaitTimeSecondsUpDown.Enabled =
					TotalTimeHoursUpDown.Enabled = TotalTimeMinutesUpDown.Enabled = TotalTimeSecondsUpDown.Enabled =
					FrameTimeLabel.Enabled = WaitTimeLabel.Enabled = true;

				TotalTimeLabel.Enabled = TotalTimeTimeLabel.Enabled = TotalTimeFramesLabel.Enabled = false;
				// Web cast always runs until stopped by hand. When this changes the box, its
				// handler saves and zeroes the total time.
				manualStopCheckBox.Checked = true;
				// Disabled after being checked, so the user cannot clear manual stop while web
				// cast is selected. The preset list is disabled too, and every preset clears
				// manual stop.
				manualStopCheckBox.Enabled = PreDefinedComboBox.Enabled = false;
				// The count label stays enabled, and because manual stop is now checked,
				// FindTotalFrameCount writes "Manual Stop" into it.
				TotalTimeFramesCountLabel.Enabled = true;
				TimeLapsePresetsLabel.Enabled =
					ColonLabel1.Enabled = ColonLabel2.Enabled = ColonLabel3.Enabled = ColonLabel4.Enabled = ColonLabel5.Enabled = ColonLabel6.Enabled = false;

				FindTotalFrameCount();
			}
			else
			{
				// Every other mode, including normal operation and raw saving, disables all timing
				// controls and presets but leaves the manual stop check state as it was.
				this.TimeLapsePictureBox.Enabled =
					FrameTimeHoursUpDown.Enabled = FrameTimeMinutesUpDown.Enabled = FrameTimeSecondsUpDown.Enabled =	
					WaitTimeHoursUpDown.Enabled = WaitTimeMinutesUpDown.Enabled = WaitTimeSecondsUpDown.Enabled =
					TotalTimeHoursUpDown.Enabled = TotalTimeMinutesUpDown.Enabled = TotalTimeSecondsUpDown.Enabled =
					manualStopCheckBox.Enabled = FrameTimeLabel.Enabled = WaitTimeLabel.Enabled = TotalTimeLabel.Enabled = TotalTimeTimeLabel.Enabled = TotalTimeFramesLabel.Enabled = 
					PreDefinedComboBox.Enabled = TotalTimeFramesCountLabel.Enabled = TimeLapsePresetsLabel.Enabled =
					ColonLabel1.Enabled = ColonLabel2.Enabled = ColonLabel3.Enabled = ColonLabel4.Enabled = ColonLabel5.Enabled = ColonLabel6.Enabled = false;
			}
			// A checked manual stop keeps the total time off in every mode.
			if(manualStopCheckBox.Checked)
				TotalTimeHoursUpDown.Enabled = TotalTimeMinutesUpDown.Enabled = TotalTimeSecondsUpDown.Enabled = false;

			// Runs after the enable block for any mode, and replaces the file type text with a
			// note about raw frames.
			if((string)SaveAllComboBox.SelectedItem == SaveTypeExt(Valvinex.UserSettings.SaveOpType.SaveRawImages))
			{
				FileTypeDiscriptionLabel.Text = "Unprocessed imager frames, No color extraction, Dark subtracted if enabled";
				// Only Enabled is set here. When another mode is picked, the else branch below
				// reruns the file type handler and the type's own text returns.
				FileTypeDiscriptionLabel.Enabled = true;
			}
			else if(fileTypeComboBox.SelectedItem != null)
				fileTypeComboBox_SelectedIndexChanged(null, null);
		}

		/// <summary>
		/// Each preset writes all nine spin boxes, and every write raises ValueChanged, so the
		/// frame count is recomputed after each step. Clearing manual stop at the end runs its
		/// handler when the box was checked.
		/// </summary>
		private void PreDefinedComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The preset texts are matched by their display strings, so each text from
			// PreDefinedSelectsExt must be unique.
			if((string)PreDefinedComboBox.SelectedItem == PreDefinedSelectsExt(PreDefinedSelectsType.Moon))
			{
				FrameTimeHoursUpDown.Value = 0;
				FrameTimeMinutesUpDown.Value = 1;
				FrameTimeSecondsUpDown.Value = 0;
				WaitTimeHoursUpDown.Value = 0;
				WaitTimeMinutesUpDown.Value = 4;
				WaitTimeSecondsUpDown.Value = 0;
				TotalTimeHoursUpDown.Value = 2;
				TotalTimeMinutesUpDown.Value = 0;
				TotalTimeSecondsUpDown.Value = 0;
				// Presets always use a fixed total duration, so manual stop is cleared.
				manualStopCheckBox.Checked = false;
			}

			// Frame 90 s plus wait 510 s is 600 s a cycle; 14400 s total gives 24 frames.
			if((string)PreDefinedComboBox.SelectedItem == PreDefinedSelectsExt(PreDefinedSelectsType.Jupiter))
			{
				FrameTimeHoursUpDown.Value = 0;
				FrameTimeMinutesUpDown.Value = 1;
				FrameTimeSecondsUpDown.Value = 30;
				WaitTimeHoursUpDown.Value = 0;
				WaitTimeMinutesUpDown.Value = 8;
				WaitTimeSecondsUpDown.Value = 30;
				TotalTimeHoursUpDown.Value = 4;
				TotalTimeMinutesUpDown.Value = 0;
				TotalTimeSecondsUpDown.Value = 0;
				manualStopCheckBox.Checked = false;
			}

			// Frame 600 s plus wait 1200 s is 1800 s a cycle; 36000 s total gives 20 frames.
			if((string)PreDefinedComboBox.SelectedItem == PreDefinedSelectsExt(PreDefinedSelectsType.Transition))
			{
				FrameTimeHoursUpDown.Value = 0;
				FrameTimeMinutesUpDown.Value = 10;
				FrameTimeSecondsUpDown.Value = 0;
				WaitTimeHoursUpDown.Value = 0;
				WaitTimeMinutesUpDown.Value = 20;
				WaitTimeSecondsUpDown.Value = 0;
				TotalTimeHoursUpDown.Value = 10;
				TotalTimeMinutesUpDown.Value = 0;
				TotalTimeSecondsUpDown.Value = 0;
				manualStopCheckBox.Checked = false;
			}

			// Frame 300 s with no wait over 7200 s gives 24 frames.
			if((string)PreDefinedComboBox.SelectedItem == PreDefinedSelectsExt(PreDefinedSelectsType.TwoHoursTenSeconds))
			{
				FrameTimeHoursUpDown.Value = 0;
				FrameTimeMinutesUpDown.Value = 5;
				FrameTimeSecondsUpDown.Value = 0;
				WaitTimeHoursUpDown.Value = 0;
				WaitTimeMinutesUpDown.Value = 0;
				WaitTimeSecondsUpDown.Value = 0;
				TotalTimeHoursUpDown.Value = 2;
				TotalTimeMinutesUpDown.Value = 0;
				TotalTimeSecondsUpDown.Value = 0;
				manualStopCheckBox.Checked = false;
			}

			// Frame 600 s with no wait over 14400 s gives 24 frames.
			if((string)PreDefinedComboBox.SelectedItem == PreDefinedSelectsExt(PreDefinedSelectsType.FourHoursTenSeconds))
			{
				FrameTimeHoursUpDown.Value = 0;
				FrameTimeMinutesUpDown.Value = 10;
				FrameTimeSecondsUpDown.Value = 0;
				WaitTimeHoursUpDown.Value = 0;
				WaitTimeMinutesUpDown.Value = 0;
				WaitTimeSecondsUpDown.Value = 0;
				TotalTimeHoursUpDown.Value = 4;
				TotalTimeMinutesUpDown.Value = 0;
				TotalTimeSecondsUpDown.Value = 0;
				manualStopCheckBox.Checked = false;
			}
		}

		/// <summary>
		/// Recomputes the frame-count label from the nine spin boxes. Every duration handler, the
		/// time-lapse and web cast branches of the mode handler and the manual stop handler call
		/// it, so the label follows any change.
		/// </summary>
		private void FindTotalFrameCount()
		{
			// With manual stop there is no total duration, so no count can be worked out.
			if(manualStopCheckBox.Checked)
			{
				TotalTimeFramesCountLabel.Text = "Manual Stop";
				return;
			}
			int totalTime;
			// Each duration is turned into seconds. Example Moon preset: frame 60, wait 240, total
			// 7200, so 7200 / 300 = 24 frames. Integer division drops any part frame.
			int timePerFrame = (int)(FrameTimeHoursUpDown.Value*60*60 + FrameTimeMinutesUpDown.Value*60 + FrameTimeSecondsUpDown.Value);
			int timeBetweenFrame = (int)(WaitTimeHoursUpDown.Value*60*60 + WaitTimeMinutesUpDown.Value*60 + WaitTimeSecondsUpDown.Value);
			totalTime = (int)(TotalTimeHoursUpDown.Value*60*60 + TotalTimeMinutesUpDown.Value*60 + TotalTimeSecondsUpDown.Value);

			int timePerIteration = timePerFrame + timeBetweenFrame;
			// Frame and wait both zero would divide by zero, so a count of 0 is shown instead.
			if(timePerIteration == 0)
			{
				TotalTimeFramesCountLabel.Text = "0";
				return;
			}
			
			// A total shorter than one cycle gives 0. For example, a 200 s total with a 300 s
			// cycle shows 0 frames.
			int frameCount = totalTime / timePerIteration;

			TotalTimeFramesCountLabel.Text = frameCount.ToString();
		}

		/// <summary>
		/// All nine ValueChanged handlers below do the same thing, because any of the three
		/// durations changes the frame count.
		/// </summary>
		private void TotalTimeHoursUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			FindTotalFrameCount();
		}

		private void TotalTimeMinutesUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			FindTotalFrameCount();
		}

		private void TotalTimeSecondsUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			FindTotalFrameCount();
		}

		/// <summary>
		/// Wait-time changes alter the cycle length, which is the divisor in the frame count.
		/// </summary>
		private void WaitTimeSecondsUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			FindTotalFrameCount();
		}

		private void WaitTimeMinutesUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			FindTotalFrameCount();
		}

		private void WaitTimeHoursUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			FindTotalFrameCount();
		}

		/// <summary>
		/// Also fired when LoadData or a preset assigns a frame time, not only on user edits.
		/// </summary>
		private void FrameTimeSecondsUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			FindTotalFrameCount();
		}

		private void FrameTimeMinutesUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			FindTotalFrameCount();
		}

		private void FrameTimeHoursUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			FindTotalFrameCount();
		}

		/// <summary>
		/// Holds the total duration that was in effect when manual stop was checked, so unchecking
		/// can put it back.
		/// </summary>
		decimal sHour = 1, sMin = 0, sSec = 0;
		/// <summary>
		/// Runs on user clicks and whenever code sets Checked: LoadData, the web cast branch and
		/// every preset do so. It fires only when the value actually changes.
		/// </summary>
		private void manualStopCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if(manualStopCheckBox.Checked)
			{
				// The total is stored before zeroing, so unchecking later restores the duration
				// the user had instead of 0:00:00.
				sHour = TotalTimeHoursUpDown.Value;
				sMin = TotalTimeMinutesUpDown.Value;
				sSec = TotalTimeSecondsUpDown.Value;
				// These assignments raise ValueChanged, but FindTotalFrameCount returns early
				// because the box is already checked.
				TotalTimeHoursUpDown.Value = 0;
				TotalTimeMinutesUpDown.Value = 0;
				TotalTimeSecondsUpDown.Value = 0;
				TotalTimeHoursUpDown.Enabled = false;
				TotalTimeMinutesUpDown.Enabled = false;
				TotalTimeSecondsUpDown.Enabled = false;
			}
			else
			{
				// The fields are enabled again before the saved total is restored.
				TotalTimeHoursUpDown.Enabled = true;
				TotalTimeMinutesUpDown.Enabled = true;
				TotalTimeSecondsUpDown.Enabled = true;
				// Restoring raises ValueChanged while the box is unchecked, so the count is
				// recomputed from the restored total.
				TotalTimeHoursUpDown.Value = sHour;
				TotalTimeMinutesUpDown.Value = sMin;
				TotalTimeSecondsUpDown.Value = sSec;
			}
			
			// Covers the case where no value actually changed above, such as a total already at
			// 0:00:00, so that no ValueChanged fired and the label would otherwise keep its old
			// text.
			FindTotalFrameCount();
		}

		private void webModeCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}
	}
}
