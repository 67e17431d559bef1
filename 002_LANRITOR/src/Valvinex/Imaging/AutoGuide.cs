using System;
using Valvinex.Imager;

namespace Valvinex.Imaging
{
	public class AutoGuide : IImageProcessable, ITrackRegion
	{
		public bool Calibrated { get; set; }
		public int SerPortNum { get; set; } = 1;
		public int Fl { get; set; } = 1000;
		public bool RevUD { get; set; }
		public double CorrGain { get; set; } = 0.5;
		public Valvinex.ScopeConnect.Autostar TheScope { get; set; }
		public double RefX { get; set; }
		public double RefY { get; set; }
		public Centroid Cent { get; set; }
		public ROI Roi { get; set; }
		public double DifPix { get; private set; }

		public void CheckTelescope()
		{
			throw new NotImplementedException("Telescope: connect, slew, focus, track and guide");
		}

		public void GoIdle()
		{
		}

		public event RedisplayImageHandler OnRedisplay;
		public event ProcessingCompleteHandler OnProcessComplete;
		public event AImager.StatusHandler OnStatus;
		public ValvinexImage LastImage { get; private set; }

		public int InitProcess()
		{
			throw new NotImplementedException("Telescope: connect, slew, focus, track and guide");
		}

		public void ProcessImage(ref ValvinexImage image, ROI roi)
		{
			throw new NotImplementedException("Telescope: connect, slew, focus, track and guide");
		}
	}
}
