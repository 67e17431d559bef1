using System;
using Valvinex.Imager;

namespace Valvinex.Imaging
{
	public class ShftAndComb : IImageProcessable, ITrackRegion
	{
		public double Quality { get; set; }
		public int Settle { get; set; }
		public string Name { get; set; }
		public bool EvalOnly { get; set; }
		public bool Track { get; set; }
		public int ImageCount { get; private set; }
		public int SettleCnt { get; private set; }
		public int IQual { get; private set; }
		public Centroid Cent { get; set; }
		public ROI Roi { get; set; }
		public ShftAndComb() { }

		public ShftAndComb(ROI roi)
		{
			Roi = roi;
		}
		public event RedisplayImageHandler OnRedisplay;
		public event ProcessingCompleteHandler OnProcessComplete;
		public event AImager.StatusHandler OnStatus;
		public ValvinexImage LastImage { get; private set; }

		public int InitProcess()
		{
			throw new NotImplementedException("File imager and the processing chain: align and combine, filters, drizzle, saving");
		}

		public void ProcessImage(ref ValvinexImage image, ROI roi)
		{
			throw new NotImplementedException("File imager and the processing chain: align and combine, filters, drizzle, saving");
		}
	}
}
