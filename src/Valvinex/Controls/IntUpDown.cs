/*
 * Integer spin box built on DomainUpDown: Value accepts only numbers within min..max, ignoring
 * others, and shows the accepted one as text. The buttons step by one inside that range and raise
 * OnValueChanged with null arguments; setting Value directly raises nothing.
 */
using System;
using System.Windows.Forms;

namespace Valvinex.Controls {
	public class IntUpDown : DomainUpDown {
		private int val = 0;
		public  int max = int.MaxValue;
		public  int min = int.MinValue;

        public int Value {
            get { return val; }
            set {
                if (value <= max && value >= min) {
                    val = value;
                    this.Text = val.ToString();
                }
            }
        }
		public event EventHandler OnValueChanged;


		public IntUpDown() {
		}

		public override void DownButton() {
			if(val>min){
				this.Value = val-1;
				if(this.OnValueChanged != null){
					this.OnValueChanged(this, null);
				}
			}
		}

		public override void UpButton() {
			if(val<max){
				this.Value =val+1;
				if(this.OnValueChanged != null){
					this.OnValueChanged(this, null);
				}
			}
		}
	}
}
