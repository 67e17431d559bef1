using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Valvinex.Controls {
	/// <summary>
	/// Check box drawn as a push button, so its checked state appears as a pressed or released
	/// indicator.
	/// </summary>
	public class IndicatorButton : System.Windows.Forms.CheckBox	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;


		public IndicatorButton() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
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
			this.SuspendLayout();
			// 
			// IndicatorButton
			// 
			this.Appearance = System.Windows.Forms.Appearance.Button;
			this.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.ResumeLayout(false);

		}

		#endregion
	}
}
