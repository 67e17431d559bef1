using System;

namespace Valvinex.Imaging
{
	public class Stats
	{
		public int MinValue { get; private set; }
		public int MaxValue { get; private set; }
		public double Avg { get; private set; }
		public double StdDev { get; private set; }

		public void ProcessImage(ref ValvinexImage image, ROI roi)
		{
			throw new NotImplementedException("Tracking box, centroid, histogram, focus and statistics");
		}
	}
}
