/*
 * Lets the user edit a KernelFilter by reference. The constructor fills the combo with five filter
 * types. The TheFilt setter then copies the filter's type and delay into the combo and the
 * up-down. After that, each change handler writes the new value straight back into the same filter
 * object, so edits take effect on it directly. IProc hands that filter out through IGetIProc, and
 * it stays null until a filter has been assigned.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Valvinex.Controls
{
	/// <summary>
	/// Summary description for FilterControl.
	/// </summary>
	public class KernelFilterControl : System.Windows.Forms.UserControl, Valvinex.Controls.IGetIProc
	{
		private System.Windows.Forms.ComboBox filterTypeComboBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown DelayUpDown;
		private Valvinex.Imaging.KernelFilter filt;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public KernelFilterControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			fillCombo();
		}
		public KernelFilterControl(Valvinex.Imaging.KernelFilter val)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			fillCombo();
			// fillCombo must already have run, because SelectedItem can only select an item that
			// is already in the list.
			TheFilt = val;
		}

		public Valvinex.Imaging.KernelFilter TheFilt
		{
			set 
			{ 
				// The field is stored before the controls are updated, so any change event raised
				// below writes the same values back into this filter instead of being skipped by
				// the null guard.
				filt = value;
				if (filt != null)
				{
					filterTypeComboBox.SelectedItem = filt.FiltType;
					this.Name = filt.FiltType.ToString();
					// Delay is converted to decimal. A value outside the up-down's Minimum and
					// Maximum throws ArgumentOutOfRangeException.
					DelayUpDown.Value = filt.Delay;
				}
			}
			get 
			{
				return filt;
			}
		}
		
		private void fillCombo()
		{
			filterTypeComboBox.Items.Add(Valvinex.Imaging.KernelFilter.filterType.BookKeeping);
			filterTypeComboBox.Items.Add(Valvinex.Imaging.KernelFilter.filterType.Gaussian);
			filterTypeComboBox.Items.Add(Valvinex.Imaging.KernelFilter.filterType.High);
			filterTypeComboBox.Items.Add(Valvinex.Imaging.KernelFilter.filterType.Low);
			filterTypeComboBox.Items.Add(Valvinex.Imaging.KernelFilter.filterType.LowDebayerFilter);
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
			this.filterTypeComboBox = new System.Windows.Forms.ComboBox();
			this.DelayUpDown = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.DelayUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// filterTypeComboBox
			// 
			this.filterTypeComboBox.Location = new System.Drawing.Point(24, 8);
			this.filterTypeComboBox.Name = "filterTypeComboBox";
			this.filterTypeComboBox.Size = new System.Drawing.Size(121, 21);
			this.filterTypeComboBox.TabIndex = 0;
			this.filterTypeComboBox.Text = "comboBox1";
			this.filterTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.filterTypeComboBox_SelectedIndexChanged);
			// 
			// DelayUpDown
			// 
			this.DelayUpDown.Location = new System.Drawing.Point(56, 40);
			this.DelayUpDown.Name = "DelayUpDown";
			this.DelayUpDown.Size = new System.Drawing.Size(48, 20);
			this.DelayUpDown.TabIndex = 1;
			this.DelayUpDown.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
			// 
			// label1
			// 
			this.label1.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label1.Location = new System.Drawing.Point(0, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 24);
			this.label1.TabIndex = 2;
			this.label1.Text = "Apply after";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.label2.Location = new System.Drawing.Point(104, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "images";
			// 
			// KernelFilterControl
			// 
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.DelayUpDown);
			this.Controls.Add(this.filterTypeComboBox);
			this.Name = "KernelFilterControl";
			this.Size = new System.Drawing.Size(176, 72);
			((System.ComponentModel.ISupportInitialize)(this.DelayUpDown)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void filterTypeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (filt != null)
				filt.FiltType = (Valvinex.Imaging.KernelFilter.filterType)filterTypeComboBox.SelectedItem;
		}

		public override string ToString()
		{
			// Returns a fixed label, whatever Name the setter assigned.
			return "Kernel Filter";
		}

		private void numericUpDown1_ValueChanged(object sender, System.EventArgs e)
		{
			if (filt != null)
				filt.Delay = (int)DelayUpDown.Value;
		}

		#region IGetIProc Members

		public Valvinex.Imaging.IImageProcessable IProc
		{
			get
			{
				return filt;
			}
		}

		#endregion
	}
}
