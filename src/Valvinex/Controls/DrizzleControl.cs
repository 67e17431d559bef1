/*
 * A panel for editing a Drizzle object's settings. Assigning theDriz loads its Quality and Settle
 * into the two up-down boxes and takes its Name. From then on, each box writes its value straight
 * back to that object. The Settings button edits Scale, MosaicScale and PixFrac through a dialog.
 * IProc hands the same object on as the thing to process.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Valvinex.Imaging;


namespace Valvinex.Controls
{
    /// <summary>
    /// Summary description for DrizzleControl.
    /// </summary>
    public class DrizzleControl : System.Windows.Forms.UserControl, IGetIProc
    {
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown evalUpDown;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown qualityUpDown;
        private Button settingsButton;
        /// <summary>
        /// Made once in the constructor, reused for every Settings click and disposed with this
        /// control.
        /// </summary>
        private DrizzleDialog dd;
        private Drizzle driz;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public DrizzleControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            dd = new DrizzleDialog();

            
        }

        public Drizzle theDriz
        {
            get {return driz;}
            set 
            {
                driz = value;
                // driz is assigned first, so the ValueChanged handlers fired here write the same
                // values back. A value outside the box's range (0–99 here, 1–100 for Settle)
                // throws.
                qualityUpDown.Value = (decimal)driz.Quality;
                evalUpDown.Value = (decimal)driz.Settle;
                // ToString returns this name, so the control is listed under the Drizzle's name.
                base.Name = driz.Name;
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
                dd.Dispose();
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
            this.evalUpDown = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.qualityUpDown = new System.Windows.Forms.NumericUpDown();
            this.settingsButton = new System.Windows.Forms.Button();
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
            this.label2.TabIndex = 13;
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
            this.evalUpDown.TabIndex = 12;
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
            this.label1.TabIndex = 11;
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
            this.qualityUpDown.TabIndex = 10;
            this.qualityUpDown.Value = new System.Decimal(new int[] {
                                                                        49,
                                                                        0,
                                                                        0,
                                                                        0});
            this.qualityUpDown.ValueChanged += new System.EventHandler(this.qualityUpDown_ValueChanged);
            // 
            // settingsButton
            // 
            this.settingsButton.ForeColor = System.Drawing.Color.White;
            this.settingsButton.Location = new System.Drawing.Point(120, 32);
            this.settingsButton.Name = "settingsButton";
            this.settingsButton.Size = new System.Drawing.Size(56, 24);
            this.settingsButton.TabIndex = 14;
            this.settingsButton.Text = "Settings";
            this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
            // 
            // DrizzleControl
            // 
            this.Controls.Add(this.settingsButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.evalUpDown);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.qualityUpDown);
            this.Name = "DrizzleControl";
            this.Size = new System.Drawing.Size(184, 80);
            ((System.ComponentModel.ISupportInitialize)(this.evalUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.qualityUpDown)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private void qualityUpDown_ValueChanged(object sender, System.EventArgs e)
        {
            // Until theDriz is assigned, edits in the boxes are kept only on screen.
            if (driz != null) driz.Quality = (double)qualityUpDown.Value;
        }

        private void evalUpDown_ValueChanged(object sender, System.EventArgs e)
        {
            if (driz != null) driz.Settle = (int) evalUpDown.Value;
        }

        private void settingsButton_Click(object sender, System.EventArgs e)
        {
            dd.IScale = driz.Scale;
            dd.MosaicScale = driz.MosaicScale;
            dd.PixFrac = driz.PixFrac;
            // Values reach driz only on OK; Cancel leaves it unchanged.
            if (dd.ShowDialog(this) == DialogResult.OK) 
            {
                driz.Scale = dd.IScale;
                driz.MosaicScale = dd.MosaicScale;
                driz.PixFrac = dd.PixFrac;
            }
        }

        public IImageProcessable IProc
        {
            // Null until theDriz is assigned.
            get {return driz;}
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
