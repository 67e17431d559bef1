using System;

namespace Valvinex.Imaging
{
	/// <summary>The lowest, highest, mean and standard deviation of the pixels in a box (luminance for colour).</summary>
	public class Stats
	{
		public int MinValue { get; private set; }
		public int MaxValue { get; private set; }
		public double Avg { get; private set; }
		public double StdDev { get; private set; }

		/// <summary>Works on the box, or on the whole image when there is no box.</summary>
		public void ProcessImage(ref ValvinexImage image, ROI roi)
		{
			if (image == null)
				return;
			if (roi == null)
				roi = new ROI(0, 0, image.Width, image.Height, image.Width, image.Height);
			float[] lum = image.Luminance();
			int w = image.Width;
			int x1 = Math.Min(roi.XMax, w), y1 = Math.Min(roi.YMax, image.Height);
			double min = double.MaxValue, max = double.MinValue, sum = 0, sum2 = 0;
			int n = 0;
			for (int y = roi.YMin; y < y1; y++)
				for (int x = roi.XMin; x < x1; x++)
				{
					double v = lum[y * w + x];
					if (v < min) min = v;
					if (v > max) max = v;
					sum += v; sum2 += v * v; n++;
				}
			if (n == 0)
				return;
			MinValue = (int)Math.Round(min);
			MaxValue = (int)Math.Round(max);
			Avg = sum / n;
			StdDev = Math.Sqrt(Math.Max(0, sum2 / n - Avg * Avg));
		}
	}
}
