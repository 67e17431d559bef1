using System;

namespace Valvinex.Imaging
{
	public class Histogram
	{
		public int[] MonoTable { get; private set; } = new int[256];
		public int MinMonoTableValue { get; private set; }
		public int MaxMonoTableValue { get; private set; }
		public int MaxSlotValue { get; private set; }

		public void ProcessImage(ref ValvinexImage image, ROI roi)
		{
			throw new NotImplementedException("Tracking box, centroid, histogram, focus and statistics");
		}
	}
}
