/*
 * Edits a dark-frame capture plan held in a TakeDarks object: first and last exposure, frames per
 * exposure, and whether existing darks are deleted. The TakeD setter loads the object's values
 * into the child controls and shows an estimated total time. Each change handler writes its new
 * value back into takeD, and all but the checkbox handler then call updateTime. IProc hands the
 * same object out as an IImageProcessable.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Valvinex.Imaging;
namespace Valvinex.Controls
{
	/// <summary>
	/// Lets a caller get the IImageProcessable behind a control without knowing the control's
	/// concrete type.
	/// </summary>
	public interface IGetIProc
	{
		IImageProcessable IProc
		{
			get;
		}
	}

	/// <summary>
	/// Summary description for TakeDarksControl.
	/// </summary>
	public class TakeDarksControl : System.Windows.Forms.UserControl, IGetIProc
	{
		private Valvinex.Controls.ClockDisplay FirstExpClockDisplay;
		private Valvinex.Controls.ClockDisplay LastExpClockDisplay;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown ImgsPerUpDown;
		private System.Windows.Forms.CheckBox deleteExistingCheckBox;
		private System.Windows.Forms.Label timeLabel;
		private Valvinex.Imaging.ExposureInc expInc;
		private Valvinex.Imaging.TakeDarks takeD;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public TakeDarksControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// This local expInc only drives updateTime; the displays carry their own. Both use a
			// 0.5 step so the estimate follows the same exposures the user can pick.
			expInc = new Valvinex.Imaging.ExposureInc();
			expInc.IncVal = 0.5;
			// These lines run after InitializeComponent, so they replace the designer's MinExp of
			// 0 on both displays with 1.
			FirstExpClockDisplay.expInc.IncVal = 0.5;
			LastExpClockDisplay.expInc.IncVal =0.5;
			FirstExpClockDisplay.expInc.MinExp = 1;
			LastExpClockDisplay.expInc.MinExp = 1;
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
			this.FirstExpClockDisplay = new Valvinex.Controls.ClockDisplay();
			this.LastExpClockDisplay = new Valvinex.Controls.ClockDisplay();
			this.ImgsPerUpDown = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.deleteExistingCheckBox = new System.Windows.Forms.CheckBox();
			this.timeLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.ImgsPerUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// FirstExpClockDisplay
			// 
			this.FirstExpClockDisplay.BackColor = System.Drawing.Color.White;
			this.FirstExpClockDisplay.ExpTime = 0.01;
			this.FirstExpClockDisplay.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FirstExpClockDisplay.ForeColor = System.Drawing.Color.Black;
			this.FirstExpClockDisplay.Location = new System.Drawing.Point(16, 16);
			this.FirstExpClockDisplay.MaxExp = 14400;
			this.FirstExpClockDisplay.MinExp = 0;
			this.FirstExpClockDisplay.Name = "FirstExpClockDisplay";
			this.FirstExpClockDisplay.Size = new System.Drawing.Size(56, 20);
			this.FirstExpClockDisplay.TabIndex = 0;
			this.FirstExpClockDisplay.Text = "0.010";
			this.FirstExpClockDisplay.Wrap = true;
			this.FirstExpClockDisplay.OnExposureChange += new Valvinex.Controls.ClockDisplay.ExposureChangeHandler(this.FirstExpClockDisplay_ExposureChanged);
			// 
			// LastExpClockDisplay
			// 
			this.LastExpClockDisplay.BackColor = System.Drawing.Color.White;
			this.LastExpClockDisplay.ExpTime = 0.01;
			this.LastExpClockDisplay.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LastExpClockDisplay.ForeColor = System.Drawing.Color.Black;
			this.LastExpClockDisplay.Location = new System.Drawing.Point(88, 16);
			this.LastExpClockDisplay.MaxExp = 14400;
			this.LastExpClockDisplay.MinExp = 0;
			this.LastExpClockDisplay.Name = "LastExpClockDisplay";
			this.LastExpClockDisplay.Size = new System.Drawing.Size(64, 20);
			this.LastExpClockDisplay.TabIndex = 0;
			this.LastExpClockDisplay.Text = "0.010";
			this.LastExpClockDisplay.Wrap = true;
			this.LastExpClockDisplay.OnExposureChange += new Valvinex.Controls.ClockDisplay.ExposureChangeHandler(this.LastExpClockDisplay_ExposureChanged);
			// 
			// ImgsPerUpDown
			// 
			this.ImgsPerUpDown.Location = new System.Drawing.Point(16, 56);
			this.ImgsPerUpDown.Minimum = new System.Decimal(new int[] {1, 0, 0, 0});
			this.ImgsPerUpDown.Name = "ImgsPerUpDown";
			this.ImgsPerUpDown.Size = new System.Drawing.Size(56, 20);
			this.ImgsPerUpDown.TabIndex = 2;
			this.ImgsPerUpDown.Value = new System.Decimal(new int[] {1, 0, 0, 0});
			this.ImgsPerUpDown.ValueChanged += new System.EventHandler(this.ImgsPerUpDown_ValueChanged);
			// 
			// label1
			// 
			this.label1.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label1.Location = new System.Drawing.Point(16, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 3;
			this.label1.Text = "First Exp";
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label2.Location = new System.Drawing.Point(88, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 16);
			this.label2.TabIndex = 4;
			this.label2.Text = "Last Exp";
			// 
			// label4
			// 
			this.label4.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label4.Location = new System.Drawing.Point(16, 40);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(72, 16);
			this.label4.TabIndex = 6;
			this.label4.Text = "Avg Exp";
			// 
			// deleteExistingCheckBox
			// 
			this.deleteExistingCheckBox.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.deleteExistingCheckBox.Location = new System.Drawing.Point(88, 40);
			this.deleteExistingCheckBox.Name = "deleteExistingCheckBox";
			this.deleteExistingCheckBox.Size = new System.Drawing.Size(88, 32);
			this.deleteExistingCheckBox.TabIndex = 7;
			this.deleteExistingCheckBox.Text = "Del Existing Darks";
			this.deleteExistingCheckBox.CheckedChanged += new System.EventHandler(this.deleteExistingCheckBox_CheckedChanged);
			// 
			// timeLabel
			// 
			this.timeLabel.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.timeLabel.Location = new System.Drawing.Point(88, 72);
			this.timeLabel.Name = "timeLabel";
			this.timeLabel.Size = new System.Drawing.Size(104, 16);
			this.timeLabel.TabIndex = 8;
			// 
			// TakeDarksControl
			// 
			this.Controls.Add(this.timeLabel);
			this.Controls.Add(this.deleteExistingCheckBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.ImgsPerUpDown);
			this.Controls.Add(this.LastExpClockDisplay);
			this.Controls.Add(this.FirstExpClockDisplay);
			this.Name = "TakeDarksControl";
			this.Size = new System.Drawing.Size(192, 88);
			((System.ComponentModel.ISupportInitialize)(this.ImgsPerUpDown)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Returns the control's Name, which InitializeComponent sets to "TakeDarksControl" unless
		/// a parent renames it.
		/// </summary>
		public override string ToString() { return this.Name; }

		public Valvinex.Imaging.TakeDarks TakeD
		{
			get {return takeD;}
			set 
			{
				// takeD must be set before any handler fires; every handler and updateTime
				// dereference it.
				takeD = value;
				LastExpClockDisplay.ExpTime = takeD.LastExp;
				FirstExpClockDisplay.ExpTime = takeD.FirstExp;
				// NumericUpDown throws if Value falls outside Minimum and Maximum, so NumPerExp
				// must lie between 1 and the default Maximum of 100.
				ImgsPerUpDown.Value = takeD.NumPerExp;
				deleteExistingCheckBox.Checked = takeD.DeleteExisting;
				updateTime();
			}
		}

		public Valvinex.Imaging.IImageProcessable IProc
		{
			// Returns the same object as TakeD, so processing sees every edit made through this
			// control.
			get {return takeD;}
		}

		#region Event Handlers
		private void LastExpClockDisplay_ExposureChanged(object sender, System.EventArgs e)
		{
			// Raising First past Last, or lowering Last below First, drags the other display
			// along, so FirstExp never exceeds LastExp and updateTime always runs over a non-empty
			// range.
			takeD.LastExp = LastExpClockDisplay.ExpTime;
			if(LastExpClockDisplay.ExpTime < FirstExpClockDisplay.ExpTime)
			{
				FirstExpClockDisplay.ExpTime = takeD.FirstExp = takeD.LastExp;
			}
			updateTime();
		}

		private void FirstExpClockDisplay_ExposureChanged(object sender, System.EventArgs e)
		{
			takeD.FirstExp = FirstExpClockDisplay.ExpTime;
			if(FirstExpClockDisplay.ExpTime > LastExpClockDisplay.ExpTime)
			{
				LastExpClockDisplay.ExpTime = takeD.LastExp = takeD.FirstExp;
			}
			updateTime();
		}

		private void ImgsPerUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			// With the default DecimalPlaces of 0, the value is always whole, so the cast drops
			// nothing.
			takeD.NumPerExp = (int)ImgsPerUpDown.Value;
			updateTime();
		}

		private void deleteExistingCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			// The time estimate does not depend on this flag, so updateTime is not called here.
			takeD.DeleteExisting = deleteExistingCheckBox.Checked;
		}


		#endregion

		/// <summary>
		/// Sums exposure × frames for each step from FirstExp up to LastExp, stepping with expInc
		/// (IncVal 0.5). The loop runs at least once, so equal first and last still count one step.
		/// The 0.00001 slack keeps LastExp in the sum when repeated steps land a hair above it.
		/// </summary>
		private void updateTime()
		{
			double exp = takeD.FirstExp;
			double tt = 0;
			do
			{
				tt += exp * takeD.NumPerExp;
				exp = expInc.incExp(exp);
			}
			while(exp  <= takeD.LastExp +0.00001);
			// F0 rounds, so a total of 59.6 seconds still takes this branch and is shown as "60
			// Sec Total Time".
			if(tt < 60)
			{
				timeLabel.Text = String.Format("{0} Sec Total Time", tt.ToString("F0"));
			}
			else
			{
				// Example: tt = 3725 seconds gives mins = 62, secs = 5, then hrs = 1, mins = 2, shown
				// as "1:02:05".
				int mins = (Int32)(tt/60);
				// Fractional seconds are truncated, not rounded: tt = 125.9 gives mins = 2, secs =
				// 5, shown as "2:05".
				int secs = (Int32)(tt-(mins*60));
				if(mins < 60)
				{
					timeLabel.Text = String.Format("{0}:{1} Total Time", mins.ToString(), secs.ToString("00"));
				}
				else
				{
					// This branch splits minutes into hours only at 60 minutes or more, so there
					// is no days field and the hours count can keep growing.
					int hrs = mins/60;
					mins -= hrs*60;
					timeLabel.Text = String.Format("{0}:{1}:{2} Total Time", hrs.ToString(), mins.ToString("00"), secs.ToString("00"));
				}
			}
		}
	}
}
