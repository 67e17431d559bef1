using System;
using Valvinex.Imager;

namespace Valvinex.Imaging
{
	/// <summary>
	/// Align and combine. Each frame's quality is rated against the best seen so far (IQual). The
	/// first Settle frames are only rated and pass on unchanged. After that a frame of at least
	/// Quality percent is shifted so the tracked object lands where it was in the first frame and
	/// added to a running average, which replaces the frame; a poorer frame is dropped. The
	/// object is the centroid in the box (Cent/Roi) or, without a box, of the whole frame.
	/// </summary>
	public class ShftAndComb : IImageProcessable, ITrackRegion
	{
		public double Quality { get; set; }
		public int Settle { get; set; }
		public string Name { get; set; }
		/// <summary>Only rate the frames; they pass on uncombined.</summary>
		public bool EvalOnly { get; set; }
		/// <summary>Move the box with the object.</summary>
		public bool Track { get; set; }
		public int ImageCount { get; private set; }
		public int SettleCnt { get; private set; }
		public int IQual { get; private set; }
		public Centroid Cent { get; set; }
		public ROI Roi { get; set; }

		private int bestQual;
		private bool haveRef;
		private double refX, refY;
		private float[][] sum;
		private float[] weight;
		private int width, height;

		public ShftAndComb() { }

		public ShftAndComb(ROI roi)
		{
			Roi = roi;
		}
		public event RedisplayImageHandler OnRedisplay;
		public event ProcessingCompleteHandler OnProcessComplete;
		public event AImager.StatusHandler OnStatus;
		public ValvinexImage LastImage { get; private set; }

		/// <summary>Starts a new run: the average, the best quality and the reference are cleared.</summary>
		public int InitProcess()
		{
			ImageCount = 0;
			SettleCnt = Settle;
			IQual = 0;
			bestQual = 0;
			haveRef = false;
			sum = null;
			weight = null;
			LastImage = null;
			return 0;
		}

		public void ProcessImage(ref ValvinexImage image, ROI roi)
		{
			if (image == null)
				return;
			double x, y;
			IQual = Rate(Locate(image, Cent, Roi, Track, out x, out y), ref bestQual);
			if (!haveRef)
			{
				refX = x;
				refY = y;
				haveRef = true;
			}
			if (SettleCnt > 0)
				SettleCnt--;
			else if (!EvalOnly)
			{
				if (IQual >= Quality && Add(image, refX - x, refY - y))
					image = Average(image);
				else
					image = null;
			}
			if (image != null)
				LastImage = image;
			if (OnStatus != null)
				OnStatus(String.Format("{0} images, {1}% quality", ImageCount, IQual));
		}

		/// <summary>
		/// Finds the object and returns its quality: the centroid of the box, which with track is
		/// moved onto the object (a few times, as the box cuts off the side the object has moved
		/// to), or without a box the whole frame's brightness centroid above its background.
		/// </summary>
		internal static int Locate(ValvinexImage image, Centroid cent, ROI roi, bool track, out double x, out double y)
		{
			if (cent == null)
				cent = new Centroid();
			cent.ProcessImage(ref image, roi);
			for (int i = 0; track && roi != null && i < 5; i++)
			{
				if (Math.Abs(cent.XCentroid - (roi.XMin + (roi.XSize - 1) / 2.0)) <= 0.7
					&& Math.Abs(cent.YCentroid - (roi.YMin + (roi.YSize - 1) / 2.0)) <= 0.7)
					break;
				roi.MoveTo((int)Math.Round(cent.XCentroid), (int)Math.Round(cent.YCentroid));
				cent.ProcessImage(ref image, roi);
			}
			x = cent.XCentroid;
			y = cent.YCentroid;
			if (roi == null)
				FrameCentroid(image, ref x, ref y);
			return cent.Quality;
		}

		/// <summary>
		/// The brightness centroid of everything a fixed step (five times the noise) above the
		/// background. Centroid's cut at a share of the peak moves the weight between stars as
		/// a star's peak falls on or between pixels; a cut at a fixed level keeps it. Leaves x, y
		/// when nothing stands out.
		/// </summary>
		private static void FrameCentroid(ValvinexImage image, ref double x, ref double y)
		{
			float[] lum = image.Luminance();
			double bg = 0, sd = double.MaxValue;
			for (int pass = 0; pass < 3; pass++)
			{
				// Background and noise, leaving out what stands above the last estimate.
				double sum = 0, sum2 = 0, limit = bg + 3 * sd;
				int n = 0;
				foreach (float v in lum)
					if (v <= limit)
					{
						sum += v; sum2 += (double)v * v; n++;
					}
				if (n == 0)
					return;
				bg = sum / n;
				sd = Math.Sqrt(Math.Max(sum2 / n - bg * bg, 0));
			}
			double level = bg + 5 * Math.Max(sd, 0.5), sw = 0, sx = 0, sy = 0;
			for (int i = 0; i < lum.Length; i++)
				if (lum[i] > level)
				{
					double w = lum[i] - level;
					sw += w; sx += w * (i % image.Width); sy += w * (i / image.Width);
				}
			if (sw > 0)
			{
				x = sx / sw;
				y = sy / sw;
			}
		}

		/// <summary>The quality as a percent of the best seen so far, which it may raise.</summary>
		internal static int Rate(int quality, ref int best)
		{
			best = Math.Max(best, quality);
			return best > 0 ? (int)Math.Round(100.0 * quality / best) : 100;
		}

		/// <summary>Adds the frame shifted by (dx, dy), with bilinear interpolation; false for a frame of another size.</summary>
		private bool Add(ValvinexImage image, double dx, double dy)
		{
			if (sum == null)
			{
				width = image.Width;
				height = image.Height;
				sum = new float[image.Planes.Length][];
				for (int p = 0; p < sum.Length; p++)
					sum[p] = new float[width * height];
				weight = new float[width * height];
			}
			else if (image.Width != width || image.Height != height || image.Planes.Length != sum.Length)
				return false;

			// Output pixel x takes the source at x - dx, between columns x0 and x0 + 1 (the
			// last column stands in for the one past the edge).
			int ix = (int)Math.Floor(-dx), iy = (int)Math.Floor(-dy);
			float fx = (float)(-dx - ix), fy = (float)(-dy - iy);
			for (int y = 0; y < height; y++)
			{
				int y0 = y + iy;
				if (y0 < 0 || y0 >= height)
					continue;
				int down = y0 + 1 < height ? width : 0;
				for (int x = 0; x < width; x++)
				{
					int x0 = x + ix;
					if (x0 < 0 || x0 >= width)
						continue;
					int s = y0 * width + x0, o = y * width + x, right = x0 + 1 < width ? 1 : 0;
					for (int p = 0; p < sum.Length; p++)
					{
						float[] src = image.Planes[p];
						float top = src[s] + fx * (src[s + right] - src[s]);
						float bottom = src[s + down] + fx * (src[s + down + right] - src[s + down]);
						sum[p][o] += top + fy * (bottom - top);
					}
					weight[o]++;
				}
			}
			ImageCount++;
			return true;
		}

		/// <summary>The running average as a new image with the frame's display settings.</summary>
		private ValvinexImage Average(ValvinexImage frame)
		{
			ValvinexImage avg = new ValvinexImage(frame);
			for (int p = 0; p < sum.Length; p++)
			{
				float[] dst = avg.Planes[p], s = sum[p];
				for (int i = 0; i < dst.Length; i++)
					dst[i] = weight[i] > 0 ? s[i] / weight[i] : 0f;
			}
			return avg;
		}
	}
}
