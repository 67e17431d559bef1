/*
 * A fixed-size dialog that loads the form's own Name into its text box and, when OK is clicked or
 * Enter pressed, writes the typed text back to Name and returns DialogResult.OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LANRITOR
{
	/// <summary>
	/// Asks for an imager's name: shows the dialog's own Name in a text box and, on OK, sets Name
	/// to what was typed.
	/// </summary>
	public class NameDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox NameTextBox;
		private System.Windows.Forms.Button OKButton;
		private System.ComponentModel.Container components = null;

		public NameDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
			this.label1 = new System.Windows.Forms.Label();
			this.NameTextBox = new System.Windows.Forms.TextBox();
			this.OKButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(232, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Imager Name";
			// 
			// NameTextBox
			// 
			this.NameTextBox.Location = new System.Drawing.Point(8, 32);
			this.NameTextBox.Name = "NameTextBox";
			this.NameTextBox.Size = new System.Drawing.Size(232, 20);
			this.NameTextBox.TabIndex = 1;
			this.NameTextBox.Text = "";
			// 
			// OKButton
			// 
			this.OKButton.Location = new System.Drawing.Point(88, 64);
			this.OKButton.Name = "OKButton";
			this.OKButton.TabIndex = 2;
			this.OKButton.Text = "OK";
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// NameDialog
			// 
			this.AcceptButton = this.OKButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(250, 98);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.NameTextBox);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Name the Imager";
			this.Load += new System.EventHandler(this.NameDialog_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void NameDialog_Load(object sender, System.EventArgs e)
		{
			// The caller sets the form's Name before showing it, and reads Name again afterwards
			// to get the edited value.
			NameTextBox.Text = this.Name;
		}

		private void OKButton_Click(object sender, System.EventArgs e)
		{
			this.Name = NameTextBox.Text;
			// This ends a modal ShowDialog. Closing the dialog any other way leaves Name as it
			// was.
			DialogResult = DialogResult.OK;
		}
	}
}
