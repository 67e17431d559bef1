/*
 * Edits a ShftAndComb's minimum quality, evaluation count and combine flag. The theSAC setter
 * loads these into the controls and renames this control after the object. Each change handler
 * writes edits straight back into the same object. The up-downs are a nested NumericUpDown
 * subclass that repaints itself when it loses focus. IProc and ToString expose the object and its
 * name.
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
	/// Summary description for ShftAndCombControl.
	/// </summary>
	public class ShftAndCombControl : System.Windows.Forms.UserControl, Valvinex.Controls.IGetIProc
	{
		private System.Windows.Forms.Label label2;
		private ShftAndCombControl.MyNumericUpDown evalUpDown;
		private System.Windows.Forms.Label label1;
		private ShftAndCombControl.MyNumericUpDown qualityUpDown;
		private System.Windows.Forms.CheckBox combineCheckBox;
		private Valvinex.Imaging.ShftAndComb sac;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ShftAndCombControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		public Valvinex.Imaging.ShftAndComb theSAC
		{
			get{return sac;}
			set
			{
				sac = value;
				// The setter dereferences value, so it needs a non-null ShftAndComb. sac is
				// assigned first so that any change event raised here writes the loaded values
				// back.
				qualityUpDown.Value = (decimal)sac.Quality;
				evalUpDown.Value = sac.Settle;
				this.Name = sac.Name;
				// Checked means combine, the inverse of EvalOnly. EvalOnly true leaves the box
				// unchecked, and ticking it later sets EvalOnly to false.
				combineCheckBox.Checked = !sac.EvalOnly;
			}
		}
		public ShftAndCombControl(Valvinex.Imaging.ShftAndComb thesac)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			theSAC = thesac;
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
			this.evalUpDown = new ShftAndCombControl.MyNumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.qualityUpDown = new ShftAndCombControl.MyNumericUpDown();
			this.combineCheckBox = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.evalUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.qualityUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label2.Location = new System.Drawing.Point(64, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 32);
			this.label2.TabIndex = 9;
			this.label2.Text = "Evaluation Count";
			// 
			// evalUpDown
			// 
			this.evalUpDown.Location = new System.Drawing.Point(64, 32);
			this.evalUpDown.Minimum = new System.Decimal(new int[] {
																	   1,
																	   0,
																	   0,
																	   0});
			this.evalUpDown.Name = "evalUpDown";
			this.evalUpDown.Size = new System.Drawing.Size(48, 20);
			this.evalUpDown.TabIndex = 8;
			this.evalUpDown.Value = new System.Decimal(new int[] {
																	 10,
																	 0,
																	 0,
																	 0});
			this.evalUpDown.ValueChanged += new System.EventHandler(this.evalUpDown_ValueChanged);
			// 
			// label1
			// 
			this.label1.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label1.Location = new System.Drawing.Point(8, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 32);
			this.label1.TabIndex = 7;
			this.label1.Text = "Min Quality %";
			// 
			// qualityUpDown
			// 
			this.qualityUpDown.Location = new System.Drawing.Point(8, 32);
			this.qualityUpDown.Maximum = new System.Decimal(new int[] {
																		  99,
																		  0,
																		  0,
																		  0});
			this.qualityUpDown.Name = "qualityUpDown";
			this.qualityUpDown.Size = new System.Drawing.Size(48, 20);
			this.qualityUpDown.TabIndex = 6;
			this.qualityUpDown.Value = new System.Decimal(new int[] {
																		49,
																		0,
																		0,
																		0});
			this.qualityUpDown.ValueChanged += new System.EventHandler(this.qualityUpDown_ValueChanged);
			// 
			// combineCheckBox
			// 
			this.combineCheckBox.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.combineCheckBox.Location = new System.Drawing.Point(64, 56);
			this.combineCheckBox.Name = "combineCheckBox";
			this.combineCheckBox.Size = new System.Drawing.Size(72, 16);
			this.combineCheckBox.TabIndex = 11;
			this.combineCheckBox.Text = "Combine";
			this.combineCheckBox.CheckedChanged += new System.EventHandler(this.combineCheckBox_CheckedChanged);
			// 
			// ShftAndCombControl
			// 
			this.Controls.Add(this.combineCheckBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.evalUpDown);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.qualityUpDown);
			this.Name = "ShftAndCombControl";
			this.Size = new System.Drawing.Size(184, 80);
			((System.ComponentModel.ISupportInitialize)(this.evalUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.qualityUpDown)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void qualityUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (sac != null)
				sac.Quality = (double)qualityUpDown.Value;
		}

		private void evalUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			if (sac != null)
				sac.Settle = (int)evalUpDown.Value;
		}

		public override string ToString()
		{
			// Shows the name copied from the ShftAndComb, or the designer name ShftAndCombControl
			// until one is assigned.
			return base.Name;
		}

		private void combineCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (sac != null)
				sac.EvalOnly = !combineCheckBox.Checked;
		}

		#region IGetIProc Members

		public Valvinex.Imaging.IImageProcessable IProc
		{
			get
			{
				return sac;
			}
		}

		#endregion

		private class MyNumericUpDown : System.Windows.Forms.NumericUpDown
		{
			public MyNumericUpDown()
			{
				this.LostFocus += new System.EventHandler(MyNumericUpDown_LostFocus);
			}

			private void MyNumericUpDown_LostFocus(object sender, System.EventArgs e)
			{
				// Control.Update repaints any invalidated area of the control right away.
				base.Update();
			}
		}
	}

}
