using System;
using System.ComponentModel;
using System.Windows.Forms;
using Valvinex.Imaging;

namespace Valvinex.Controls
{
    /// <summary>
    /// Summary description for ClockDisplay.
    /// </summary>
    public class ClockDisplay : DomainUpDown
    {
        /// <summary>
        /// Raised with null args after the time changes through the arrows, on leaving the box, or
        /// when Enter is pressed.
        /// </summary>
        public delegate void ExposureChangeHandler(object ClDisp, EventArgs args);
        public event ExposureChangeHandler OnExposureChange;

        public Control CountDownLabel;
        private double cd;
        private System.Threading.Thread myThread;
        private double CountDown;
        private bool ACD;

        private double expTime;
        private double expMult;
        private string lastText;
        /// <summary>
        /// Steps the exposure up and down, and clamps it to MinExp and MaxExp.
        /// </summary>
        public ExposureInc expInc;  
        private double maxExp;
        private double minExp;

        public ClockDisplay()
        {
            InitializeComponent();
            InitItems();
            CountDownLabel = this;
            this.Leave += new EventHandler(ClockDisplay_Leave);
        }

        private void InitItems()
        {
            ReadOnly = false;
            expTime = 0.01;
            expMult = 1.414;
            maxExp = 14400.0;
            DispExpTime();
            expInc = new ExposureInc();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // A running countdown is stopped first, so it writes nothing to the closed control.
            if (disposing && myThread != null) {AbortCountDown(); myThread.Join();}
            base.Dispose( disposing );
        }

        /// <summary>
        /// The countdown is shown on this window, so it ends before the window goes.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (myThread != null) {AbortCountDown(); myThread.Join();}
            base.OnHandleDestroyed(e);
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
            // ClockDisplay
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.ForeColor = System.Drawing.Color.Black;
            this.TabIndex = 0;
            this.Name = "0.01";
            this.Size = new System.Drawing.Size(80, 20);
            this.Wrap = true;
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// If the user has typed over the shown text, the arrow only commits the typed value and
        /// does not step it.
        /// </summary>
        public override void UpButton()
        {
            if (lastText == Text) IncExpTime();
            else ConvDispTime();
            DispExpTime();
            if (OnExposureChange != null) OnExposureChange(this, null);
        }

        public override void DownButton()
        {
            if (lastText == Text) DecExpTime();
            else ConvDispTime();
            DispExpTime();
            if (OnExposureChange != null) OnExposureChange(this, null);
        }

        private void IncExpTime()
        {
            expTime = expInc.incExp(expTime);
        }

        private void DecExpTime()
        {
            expTime = expInc.decExp(expTime);
        }

        private void DispExpTime()
        {
            DispTime(expTime, this, false);
        }

        /// <summary>
        /// The 0.0001 offset absorbs float error so that, say, 59.99999 still counts as a whole
        /// minute. 3725.5 s gives hrs 1, minutes 2, ftsecs 5.5, shown as "01:02:06". lastText is
        /// kept only for this control, so it can tell typed edits apart. Called from the countdown
        /// thread, it posts itself to the label's thread.
        /// </summary>
        private void DispTime(double Time, Control label, bool countDown)
        {
            if (label.InvokeRequired) {label.BeginInvoke(new DispTimeHandler(DispTime), Time, label, countDown); return;}
            string newText;
            int hrs = (int)(Time + 0.0001)/3600;
            double ftsecs = (Time + 0.0001) % 60.0;
            int minutes = ((int)(Time + 0.0001) - hrs*3600)/60;

            if (Time < 1.0) if (countDown) newText = "0.0"; else newText = Time.ToString("0.0000");
                else if (Time < 60.0) newText = Time.ToString("0.0");
                else if (hrs == 0) newText = String.Format("{0:00}:{1:00.0}", minutes, ftsecs);
                else newText = String.Format("{0:00}:{1:00}:{2:00}", hrs, minutes, ftsecs);
            label.Text = newText;
            if (label == this) lastText = newText;
        }

        /// <summary>
        /// Plain numbers are taken as seconds. Each colon multiplies the sum so far by 60, so
        /// "1:02:05" becomes 3725. Bad input leaves expTime as it was.
        /// </summary>
        private void ConvDispTime()
        {
            if (Text.IndexOf(':') == -1)
            {
                try
                {
                    expTime = double.Parse(Text);
                }
                catch{}
            }
            else
            {
                string[] words;
                double newtime = 0.0;

                try
                {
                    words = Text.Split(':');
                    for(int i = 0; i < words.Length; i++)
                    {
                        newtime += double.Parse(words[i]);
                        if (i < words.Length - 1) newtime *= 60.0;
                    }
                    expTime = newtime;
                }
                catch{}
            }
            
        }

        private delegate void DispTimeHandler(double Time, Control label, bool countDown);

        /// <summary>
        /// This runs on a worker thread, one step per second, and shows each step through DispTime.
        /// AbortCountDown is polled only once a second, so stopping takes up to a second.
        /// </summary>
        public void CountDownThread()
        {
            cd = CountDown;
            if (CountDownLabel != null) DispTime(cd, CountDownLabel, true);
            while (cd > 0.0 && !ACD)
            {
                System.Threading.Thread.Sleep(1000);
                cd--;
                if (CountDownLabel != null) DispTime(cd, CountDownLabel, true);
            }
            if (CountDownLabel == this) DispExpTime();
            else DispTime(0.0, CountDownLabel, true);
        }

        public void StartCountDown()
        {
            StartCountDown(expTime);
        }

        public void StartCountDown(double pCountDown)
        {
            // Cleared here, not in the thread, so an abort right after the start is not lost and
            // one not yet seen by a running countdown is taken back.
            ACD = false;
            // If a countdown is already running, only the remaining time is reset and no second
            // thread is started.
            if (myThread != null && myThread.IsAlive) {cd = pCountDown; return;}
            CountDown = pCountDown;
            // Exposures of one second or less get no countdown thread.
            if (CountDown > 1.0 && CountDownLabel != null)
            {
                myThread = new System.Threading.Thread(new System.Threading.ThreadStart(CountDownThread));
                myThread.Start();
            }
        }

        public void AbortCountDown()
        {
            ACD = true;
        }


        public double ExpTime
        {
            // Reading the property commits any typed but unconfirmed text first, so callers always
            // get what is shown.
            get {if (lastText != Text) {ConvDispTime(); DispExpTime();}  return expTime;}
            set {expTime = value; DispExpTime();}
        }


        public double MaxExp
        {
            get{return maxExp;}
            set
            {
                maxExp = value;
                expInc.MaxExp = maxExp;
            }
        }

        public double MinExp
        {
            get{return minExp;}
            set
            {
                minExp = value;
                expInc.MinExp = minExp;
            }
                    
        }




        private void ClockDisplay_Leave(object sender, System.EventArgs e)
        {
            ConvDispTime();
            DispExpTime();
            if (OnExposureChange != null) OnExposureChange(this, null);
        }

        protected override void OnKeyPress( KeyPressEventArgs kpea)
        {
            // Enter commits only when the text has changed. The base handler is not called, so
            // keys are not passed to it.
            if (kpea.KeyChar == '\r' && lastText != Text) ClockDisplay_Leave(null, null);
        }

    }
}
