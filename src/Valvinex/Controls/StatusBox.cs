using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Valvinex.Controls
{
	/// <summary>
	/// Summary description for StatusBox.
	/// </summary>
	public class StatusBox : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// This label is the only child. Its text stays "Imager Status", because nothing in this
		/// class writes to it.
		/// </summary>
		private System.Windows.Forms.Label label1;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public StatusBox()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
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
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.White;
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(160, 40);
			this.label1.TabIndex = 0;
			this.label1.Text = "Imager Status";
			// 
			// StatusBox
			// 
			this.Controls.Add(this.label1);
			this.Name = "StatusBox";
			this.Size = new System.Drawing.Size(208, 64);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
