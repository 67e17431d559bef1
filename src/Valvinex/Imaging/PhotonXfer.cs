using System;
using System.IO;
using Valvinex.Imager;

namespace Valvinex.Imaging
{
	/// <summary>
	/// The photon-transfer test of a camera: a pair of frames at each of ExpCnt exposures spread
	/// evenly up to LastExp. Each pair gives a mean level and a noise variance (of the pair's
	/// difference, halved); the bias is the level at zero exposure, and the variance against the
	/// level above it gives the gain (electrons a count, the inverse slope) and the read noise (the
	/// intercept), reported through OnStatus before OnProcessComplete. Frames pass on unchanged.
	/// </summary>
	public class PhotonXfer : IImageProcessable
	{
		public int ExpCnt { get; set; } = 10;
		public double LastExp { get; set; } = 1;

		private readonly AImager imager;
		private double[] exps, level, variance;
		private int step;
		private ValvinexImage first;
		private DateTime expChanged;
		private bool done;

		/// <param name="imager">The camera whose exposure this sets.</param>
		public PhotonXfer(AImager imager)
		{
			this.imager = imager;
		}

		public event RedisplayImageHandler OnRedisplay;
		public event ProcessingCompleteHandler OnProcessComplete;
		public event AImager.StatusHandler OnStatus;
		public ValvinexImage LastImage { get; private set; }

		public int InitProcess()
		{
			if (ExpCnt < 2 || LastExp <= 0)
				return 1;
			exps = new double[ExpCnt];
			level = new double[ExpCnt];
			variance = new double[ExpCnt];
			for (int i = 0; i < ExpCnt; i++)
			{
				exps[i] = LastExp * (i + 1) / ExpCnt;
				// The imager subtracts the dark frame of an exposure that has one; the test needs
				// the frames as they come from the camera.
				if (File.Exists(imager.DarkFrameFile(exps[i])))
					exps[i] *= 0.99;
			}
			done = false;
			SetStep(0);
			return 0;
		}

		private void SetStep(int s)
		{
			step = s;
			first = null;
			imager.Exposure = exps[s];
			expChanged = DateTime.Now;
		}

		public void ProcessImage(ref ValvinexImage image, ROI roi)
		{
			// A frame that comes sooner than one exposure after the change began before it.
			if (image == null || done || (DateTime.Now - expChanged).TotalSeconds < exps[step])
				return;
			LastImage = image;
			if (first == null)
			{
				first = image;
				return;
			}
			float[] a = first.Luminance(), b = image.Luminance();
			// Pixels off the flat level (stars, hot pixels) are left out of the noise too.
			bool[] flat = new bool[a.Length];
			double mean, var;
			ClippedStats(a, b, 1, flat, out mean, out var);
			level[step] = mean / 2;
			ClippedStats(a, b, -1, flat, out mean, out var);
			variance[step] = var / 2;
			Status(String.Format("Pair {0}/{1}: {2:0.0###} s level {3:F1} variance {4:F1}",
				step + 1, exps.Length, exps[step], level[step], variance[step]));
			if (step + 1 < exps.Length)
			{
				SetStep(step + 1);
				return;
			}

			done = true;
			double bias, slope, intercept;
			Fit(exps, level, out bias, out slope);
			double[] signal = new double[level.Length];
			for (int i = 0; i < signal.Length; i++)
				signal[i] = level[i] - bias;
			Fit(signal, variance, out intercept, out slope);
			if (slope > 0)
			{
				double gain = 1 / slope;
				Status(String.Format("Gain {0:F2} e-/count, read noise {1:F1} e-, bias {2:F0}",
					gain, Math.Sqrt(Math.Max(0, intercept)) * gain, bias));
			}
			else
				Status("Photon Xfer: the noise does not grow with the level");
			if (OnProcessComplete != null)
				OnProcessComplete(this, new ImageEventArgs(image));
		}

		/// <summary>
		/// Mean and variance of a + sign * b over the pixels marked in use (all when none is),
		/// leaving out those more than four standard deviations off; marks the pixels it kept.
		/// </summary>
		private static void ClippedStats(float[] a, float[] b, int sign, bool[] use, out double mean, out double var)
		{
			bool any = Array.IndexOf(use, true) >= 0;
			mean = 0;
			var = double.MaxValue;
			for (int pass = 0; pass < 5; pass++)
			{
				double limit = 16 * var, s = 0, s2 = 0;
				int n = 0;
				for (int i = 0; i < a.Length; i++)
				{
					if (any && !use[i])
						continue;
					double d = a[i] + sign * b[i] - mean;
					if (pass == 0 || d * d <= limit)
					{
						s += d; s2 += d * d; n++;
					}
				}
				if (n < 2)
					break;
				double m = s / n;
				var = s2 / n - m * m;
				mean += m;
			}
			if (!any)
				for (int i = 0; i < a.Length; i++)
				{
					double d = a[i] + sign * b[i] - mean;
					use[i] = d * d <= 16 * var;
				}
		}

		/// <summary>Least-squares line y = a + b x.</summary>
		private static void Fit(double[] x, double[] y, out double a, out double b)
		{
			double sx = 0, sy = 0, sxx = 0, sxy = 0;
			int n = x.Length;
			for (int i = 0; i < n; i++)
			{
				sx += x[i]; sy += y[i]; sxx += x[i] * x[i]; sxy += x[i] * y[i];
			}
			double den = n * sxx - sx * sx;
			b = den != 0 ? (n * sxy - sx * sy) / den : 0;
			a = (sy - b * sx) / n;
		}

		private void Status(string status)
		{
			if (OnStatus != null)
				OnStatus(status);
		}
	}
}
