/*
 * Edits a PhotonXfer's exposure count and longest exposure. The thePhotonXfer setter loads both
 * values into up-downs. Each up-down's change handler writes the user's edit straight back into
 * that object. IProc exposes the same object, which is null when the parameterless constructor was
 * used.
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
	/// Summary description for PhotonXferControl.
	/// </summary>
	public class PhotonXferControl : System.Windows.Forms.UserControl, Valvinex.Controls.IGetIProc
	{
		DrizzleDialog dd;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown expCntUpDown;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown lastExpUpDown;
		private Valvinex.Imaging.PhotonXfer photonXfer;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PhotonXferControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public PhotonXferControl(Valvinex.Imaging.PhotonXfer pt)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			thePhotonXfer = pt;
		}

		public Valvinex.Imaging.PhotonXfer thePhotonXfer
		{
			get {return photonXfer;}
			set 
			{
				photonXfer = value;
				// The setter reads from value without a null check, so only a non-null PhotonXfer
				// can be assigned. Because the field is set first, any ValueChanged event these
				// assignments raise writes the same numbers back.
				expCntUpDown.Value = photonXfer.ExpCnt;
				// LastExp is a double cast to decimal. A value outside the control's Minimum and
				// Maximum throws ArgumentOutOfRangeException.
				lastExpUpDown.Value = (decimal)photonXfer.LastExp;
			}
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
			this.label2 = new System.Windows.Forms.Label();
			this.expCntUpDown = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.lastExpUpDown = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.expCntUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lastExpUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label2.Location = new System.Drawing.Point(64, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 32);
			this.label2.TabIndex = 13;
			this.label2.Text = "Exposure Count";
			// 
			// expCntUpDown
			// 
			this.expCntUpDown.Location = new System.Drawing.Point(64, 32);
			this.expCntUpDown.Minimum = new System.Decimal(new int[] {
																		 5,
																		 0,
																		 0,
																		 0});
			this.expCntUpDown.Name = "expCntUpDown";
			this.expCntUpDown.Size = new System.Drawing.Size(48, 20);
			this.expCntUpDown.TabIndex = 12;
			this.expCntUpDown.Value = new System.Decimal(new int[] {
																	   5,
																	   0,
																	   0,
																	   0});
			this.expCntUpDown.ValueChanged += new System.EventHandler(this.expCntUpDown_ValueChanged);
			// 
			// label1
			// 
			this.label1.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label1.Location = new System.Drawing.Point(8, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 32);
			this.label1.TabIndex = 11;
			this.label1.Text = "Longest Exposure";
			// 
			// lastExpUpDown
			// 
			this.lastExpUpDown.DecimalPlaces = 2;
			this.lastExpUpDown.Increment = new System.Decimal(new int[] {
																			1,
																			0,
																			0,
																			65536});
			this.lastExpUpDown.Location = new System.Drawing.Point(8, 32);
			this.lastExpUpDown.Maximum = new System.Decimal(new int[] {
																		  99,
																		  0,
																		  0,
																		  0});
			this.lastExpUpDown.Minimum = new System.Decimal(new int[] {
																		  1,
																		  0,
																		  0,
																		  131072});
			this.lastExpUpDown.Name = "lastExpUpDown";
			this.lastExpUpDown.Size = new System.Drawing.Size(48, 20);
			this.lastExpUpDown.TabIndex = 10;
			this.lastExpUpDown.Value = new System.Decimal(new int[] {
																		24,
																		0,
																		0,
																		0});
			this.lastExpUpDown.ValueChanged += new System.EventHandler(this.lastExpUpDown_ValueChanged);
			// 
			// PhotonXferControl
			// 
			this.Controls.Add(this.label2);
			this.Controls.Add(this.expCntUpDown);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lastExpUpDown);
			this.Name = "PhotonXferControl";
			this.Size = new System.Drawing.Size(184, 80);
			((System.ComponentModel.ISupportInitialize)(this.expCntUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lastExpUpDown)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void lastExpUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (thePhotonXfer != null)
				thePhotonXfer.LastExp = (double)lastExpUpDown.Value;
		}

		private void expCntUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (thePhotonXfer != null)
				thePhotonXfer.ExpCnt = (int)expCntUpDown.Value;
		}

		#region IGetIProc Members

		public Valvinex.Imaging.IImageProcessable IProc
		{
			get
			{
				return thePhotonXfer;
			}
		}

		#endregion

		public override string ToString()
		{
			return "Photon Xfer Test";
		}
	}
}
