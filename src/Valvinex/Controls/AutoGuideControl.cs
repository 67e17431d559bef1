/*
 * A user control that edits an autoguider's settings: serial port, focal length, reversed up-down
 * flag and correction gain, and shows whether it is calibrated. Assigning TheAutoGuide copies the
 * guider's values into the controls and subscribes to its redisplay event. After that, each
 * control's change handler writes its new value straight back to the guider. The reset button
 * clears calibration, and the next redisplay from the guider marks it calibrated again. IProc
 * hands the same guider to callers as the image processor.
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
    /// Summary description for AutoGuideControl.
    /// </summary>
    public class AutoGuideControl : System.Windows.Forms.UserControl, IGetIProc
    {
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown ComPortUpDown1;
        private System.Windows.Forms.Button ChkScopeButton;
        private System.Windows.Forms.Label calStatus;
        private System.Windows.Forms.Button resetCalButton;
        private System.Windows.Forms.TextBox FocalLengthTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown CorrGainUpDown;
        private AutoGuide autoGuide;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// With this constructor autoGuide stays null, and every handler below uses it without a
        /// check, so a guider must be assigned before the controls are used.
        /// </summary>
        public AutoGuideControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        public AutoGuideControl(AutoGuide ag)
        {
            InitializeComponent();
            // This runs after InitializeComponent because the setter writes into the controls that
            // call creates.
            TheAutoGuide = ag;
        }

        /// <summary>
        /// Setting this loads every field of the guider into the controls and subscribes to its
        /// redisplay event. Each assignment raises the matching ValueChanged handler, which writes
        /// the same value straight back to the guider.
        /// </summary>
        public AutoGuide TheAutoGuide
        {
            get {return autoGuide;}
            set 
            {
                // On the first assignment there is no earlier guider to unsubscribe from.
                if (autoGuide != null)
                    autoGuide.OnRedisplay -= new RedisplayImageHandler(autoGuide_OnRedisplay);
                // A null value is stored here and then throws on the next line. By then the old
                // guider has already been unsubscribed.
                autoGuide = value;
                // The ports and gain controls throw if the guider holds a value outside their
                // range: port 1 to 255, gain 0.1 to 1.
                calStatus.Text = autoGuide.Calibrated ? "Calibrated" : "Will Calibrate";
                ComPortUpDown1.Value = (decimal)autoGuide.SerPortNum;
                // TextChanged, and so the write-back, fires only if the text differs from what the
                // box already shows, for example anything other than "2000" on a fresh control.
                FocalLengthTextBox.Text = autoGuide.Fl.ToString();
                checkBox1.Checked = autoGuide.RevUD;
                CorrGainUpDown.Value = (decimal)autoGuide.CorrGain;
                // The handler on the guider set before was taken off above, so one guider updates
                // the label once per redisplay.
                autoGuide.OnRedisplay += new RedisplayImageHandler(autoGuide_OnRedisplay);
            }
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
            this.ComPortUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.ChkScopeButton = new System.Windows.Forms.Button();
            this.calStatus = new System.Windows.Forms.Label();
            this.resetCalButton = new System.Windows.Forms.Button();
            this.FocalLengthTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.CorrGainUpDown = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.ComPortUpDown1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.CorrGainUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // ComPortUpDown1
            // 
            this.ComPortUpDown1.Location = new System.Drawing.Point(8, 72);
            this.ComPortUpDown1.Maximum = new System.Decimal(new int[] {
                                                                           255,
                                                                           0,
                                                                           0,
                                                                           0});
            this.ComPortUpDown1.Minimum = new System.Decimal(new int[] {
                                                                           1,
                                                                           0,
                                                                           0,
                                                                           0});
            this.ComPortUpDown1.Name = "ComPortUpDown1";
            this.ComPortUpDown1.Size = new System.Drawing.Size(40, 20);
            this.ComPortUpDown1.TabIndex = 3;
            this.ComPortUpDown1.Value = new System.Decimal(new int[] {
                                                                         1,
                                                                         0,
                                                                         0,
                                                                         0});
            this.ComPortUpDown1.ValueChanged += new System.EventHandler(this.ComPortUpDown1_ValueChanged);
            // 
            // label3
            // 
            this.label3.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.label3.Location = new System.Drawing.Point(8, 56);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 16);
            this.label3.TabIndex = 4;
            this.label3.Text = "Com Port";
            // 
            // ChkScopeButton
            // 
            this.ChkScopeButton.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.ChkScopeButton.Location = new System.Drawing.Point(56, 56);
            this.ChkScopeButton.Name = "ChkScopeButton";
            this.ChkScopeButton.Size = new System.Drawing.Size(48, 32);
            this.ChkScopeButton.TabIndex = 7;
            this.ChkScopeButton.Text = "Chk Scope";
            this.ChkScopeButton.Click += new System.EventHandler(this.ChkScopeButton_Click);
            // 
            // calStatus
            // 
            this.calStatus.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.calStatus.Location = new System.Drawing.Point(8, 0);
            this.calStatus.Name = "calStatus";
            this.calStatus.Size = new System.Drawing.Size(72, 16);
            this.calStatus.TabIndex = 8;
            this.calStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // resetCalButton
            // 
            this.resetCalButton.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.resetCalButton.Location = new System.Drawing.Point(8, 24);
            this.resetCalButton.Name = "resetCalButton";
            this.resetCalButton.TabIndex = 9;
            this.resetCalButton.Text = "Reset Cal";
            this.resetCalButton.Click += new System.EventHandler(this.resetCalButton_Click);
            // 
            // FocalLengthTextBox
            // 
            this.FocalLengthTextBox.Location = new System.Drawing.Point(88, 0);
            this.FocalLengthTextBox.Name = "FocalLengthTextBox";
            this.FocalLengthTextBox.Size = new System.Drawing.Size(40, 20);
            this.FocalLengthTextBox.TabIndex = 10;
            this.FocalLengthTextBox.Text = "2000";
            this.FocalLengthTextBox.TextChanged += new System.EventHandler(this.FocalLengthTextBox_TextChanged);
            // 
            // label1
            // 
            this.label1.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.label1.Location = new System.Drawing.Point(128, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 16);
            this.label1.TabIndex = 11;
            this.label1.Text = "FL in mm";
            // 
            // checkBox1
            // 
            this.checkBox1.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.checkBox1.Location = new System.Drawing.Point(112, 56);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(72, 16);
            this.checkBox1.TabIndex = 13;
            this.checkBox1.Text = "Diag Mirr";
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // CorrGainUpDown
            // 
            this.CorrGainUpDown.DecimalPlaces = 1;
            this.CorrGainUpDown.Increment = new System.Decimal(new int[] {
                                                                             1,
                                                                             0,
                                                                             0,
                                                                             65536});
            this.CorrGainUpDown.Location = new System.Drawing.Point(88, 24);
            this.CorrGainUpDown.Maximum = new System.Decimal(new int[] {
                                                                           1,
                                                                           0,
                                                                           0,
                                                                           0});
            this.CorrGainUpDown.Minimum = new System.Decimal(new int[] {
                                                                           1,
                                                                           0,
                                                                           0,
                                                                           65536});
            this.CorrGainUpDown.Name = "CorrGainUpDown";
            this.CorrGainUpDown.Size = new System.Drawing.Size(40, 20);
            this.CorrGainUpDown.TabIndex = 14;
            this.CorrGainUpDown.Value = new System.Decimal(new int[] {
                                                                         1,
                                                                         0,
                                                                         0,
                                                                         0});
            this.CorrGainUpDown.ValueChanged += new System.EventHandler(this.CorrGainUpDown_ValueChanged);
            // 
            // label2
            // 
            this.label2.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.label2.Location = new System.Drawing.Point(128, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 16);
            this.label2.TabIndex = 15;
            this.label2.Text = "Corr Gain";
            // 
            // AutoGuideControl
            // 
            this.Controls.Add(this.label2);
            this.Controls.Add(this.CorrGainUpDown);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.FocalLengthTextBox);
            this.Controls.Add(this.resetCalButton);
            this.Controls.Add(this.calStatus);
            this.Controls.Add(this.ChkScopeButton);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.ComPortUpDown1);
            this.Name = "AutoGuideControl";
            this.Size = new System.Drawing.Size(184, 96);
            ((System.ComponentModel.ISupportInitialize)(this.ComPortUpDown1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.CorrGainUpDown)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The designer sets Value during InitializeComponent, but 1 is also the default value, so
        /// this never fires before autoGuide is set. Any later change made before a guider is
        /// assigned throws on the null field.
        /// </summary>
        private void ComPortUpDown1_ValueChanged(object sender, System.EventArgs e)
        {
            // The decimal-to-int cast cannot drop a fraction here, because DecimalPlaces is 0 and
            // the range is 1 to 255.
            autoGuide.SerPortNum = (int)ComPortUpDown1.Value;
        }

        private void ChkScopeButton_Click(object sender, System.EventArgs e)
        {
            // This is called on the UI thread, so the control does not respond until
            // CheckTelescope returns.
            autoGuide.CheckTelescope();
        }

        public IImageProcessable IProc
        {
            // This reads through the property, so it is null until a guider is assigned.
            get {return TheAutoGuide;}
        }

        public override string ToString()
        {
            return Name;
        }

        private void resetCalButton_Click(object sender, System.EventArgs e)
        {
            // Only the flag and the label change here. The label reads "Calibrated" again on the
            // guider's next OnRedisplay.
            TheAutoGuide.Calibrated = false;
            calStatus.Text = "Will Calibrate";
        }

        /// <summary>
        /// Any text that does not parse as an integer, including an empty box while typing, leaves
        /// Fl unchanged and keeps focus in the box.
        /// </summary>
        private void FocalLengthTextBox_TextChanged(object sender, System.EventArgs e)
        {
            // int.Parse also rejects fractional input such as "2000.5", so only whole numbers
            // reach Fl.
            try
            {autoGuide.Fl = int.Parse(FocalLengthTextBox.Text);}
            catch
            {FocalLengthTextBox.Focus();}
        }

        /// <summary>
        /// Any redisplay from the guider is taken to mean calibration has finished.
        /// </summary>
        private void autoGuide_OnRedisplay(object source, ImageEventArgs e)
        {
            // The guider raises it on the frame thread, so it is re-posted to the UI thread.
            if(calStatus.InvokeRequired)
            {
                // BeginInvoke returns at once. The posted call runs later on the UI thread, where
                // InvokeRequired is false, and sets the text there.
                calStatus.BeginInvoke(new RedisplayImageHandler(autoGuide_OnRedisplay), new object[]{source, e});
                return;
            }
            calStatus.Text = "Calibrated";
        }

        private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
        {
            autoGuide.RevUD = checkBox1.Checked;
        }

        private void CorrGainUpDown_ValueChanged(object sender, System.EventArgs e)
        {
            // The control gives 0.1 to 1 in steps of 0.1, so the guider receives values such as
            // 0.3 or 1.0.
            autoGuide.CorrGain = (double)CorrGainUpDown.Value;
        }

    }
}
