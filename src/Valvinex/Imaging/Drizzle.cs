using System;
using Valvinex.Imager;

namespace Valvinex.Imaging
{
	/// <summary>
	/// Drizzle stacking. Frames are rated and settled as ShftAndComb does; each frame that passes
	/// is aligned so the object (Cent/Roi, or the whole frame's centroid) lands where it was in the
	/// first frame and, with a second box (Cent2/Roi2), turned so the line between the two objects
	/// keeps its first angle. Each input pixel, shrunk to PixFrac of its size, is dropped onto an
	/// output grid of pixels Scale input pixels wide, on a canvas MosaicScale times the frame with
	/// the first frame in its middle; each output pixel is the overlap-weighted mean of the drops.
	/// </summary>
	public class Drizzle : IImageProcessable, ITrackRegion
	{
		public double Quality { get; set; }
		public int Settle { get; set; }
		public string Name { get; set; }
		/// <summary>Output pixel size in input pixels (0.5 to 1).</summary>
		public double Scale { get; set; }
		/// <summary>Canvas size as a multiple of the frame (1 to 2).</summary>
		public double MosaicScale { get; set; }
		/// <summary>Drop size as a fraction of an input pixel.</summary>
		public double PixFrac { get; set; }
		public Centroid Cent { get; set; }
		public ROI Roi { get; set; }
		public Centroid Cent2 { get; set; }
		public ROI Roi2 { get; set; }
		public int ImageCount { get; private set; }
		public int IQual { get; private set; }

		private int settleCnt, bestQual;
		private bool haveRef, complete;
		private double refX, refY, refAngle;
		private int width, height, outW, outH;
		private double[][] sum;
		private double[] weight;

		public Drizzle()
		{
			Scale = 1.0;
			MosaicScale = 1.0;
			PixFrac = 1.0;
		}

		public event RedisplayImageHandler OnRedisplay;
		public event ProcessingCompleteHandler OnProcessComplete;
		public event AImager.StatusHandler OnStatus;
		public ValvinexImage LastImage { get; private set; }

		/// <summary>Starts a new run.</summary>
		public int InitProcess()
		{
			ImageCount = 0;
			IQual = 0;
			settleCnt = Settle;
			bestQual = 0;
			haveRef = complete = false;
			sum = null;
			weight = null;
			LastImage = null;
			return 0;
		}

		public void ProcessImage(ref ValvinexImage image, ROI roi)
		{
			if (image == null)
				return;
			if (complete)
			{
				image = null;
				return;
			}
			double x, y, angle = 0;
			IQual = ShftAndComb.Rate(ShftAndComb.Locate(image, Cent, Roi, true, out x, out y), ref bestQual);
			if (Roi2 != null)
			{
				double x2, y2;
				ShftAndComb.Locate(image, Cent2, Roi2, true, out x2, out y2);
				angle = Math.Atan2(y2 - y, x2 - x);
			}
			if (!haveRef)
			{
				refX = x;
				refY = y;
				refAngle = angle;
				haveRef = true;
				width = image.Width;
				height = image.Height;
				outW = Math.Max(1, (int)Math.Round(width * MosaicScale / Scale));
				outH = Math.Max(1, (int)Math.Round(height * MosaicScale / Scale));
			}
			if (settleCnt > 0)
				settleCnt--;
			else if (IQual < Quality || image.Width != width || image.Height != height
				|| (sum != null && image.Planes.Length != sum.Length))
				image = null;
			else if (!Place(image, x, y, refAngle - angle))
			{
				// The frame has moved off the canvas: nothing more can be placed.
				complete = true;
				image = null;
				if (OnProcessComplete != null)
					OnProcessComplete(this, new ImageEventArgs(LastImage));
			}
			else
				image = Result(image);
			if (image != null)
				LastImage = image;
			if (OnStatus != null)
				OnStatus(String.Format("{0} images, {1}% quality", ImageCount, IQual));
		}

		/// <summary>
		/// Drops the frame's pixels onto the canvas, the object at (x, y) going to the first
		/// frame's place, turned by rot radians about it; false when the frame's centre would
		/// fall off the canvas. The drops stay upright squares, which is close for small turns.
		/// </summary>
		private bool Place(ValvinexImage image, double x, double y, double rot)
		{
			double cos = Math.Cos(rot), sin = Math.Sin(rot);
			// An input point a, b from the object goes to canvas point refX + offX + a', refY +
			// offY + b' (a', b' turned) in input pixels, the canvas starting at -0.5, -0.5.
			double offX = width * (MosaicScale - 1) / 2 + 0.5, offY = height * (MosaicScale - 1) / 2 + 0.5;
			double cu = (width - 1) / 2.0 - x, cv = (height - 1) / 2.0 - y;
			double mx = (refX + offX + cos * cu - sin * cv) / Scale - 0.5, my = (refY + offY + sin * cu + cos * cv) / Scale - 0.5;
			if (mx < -0.5 || mx > outW - 0.5 || my < -0.5 || my > outH - 0.5)
				return false;

			if (sum == null)
			{
				sum = new double[image.Planes.Length][];
				for (int p = 0; p < sum.Length; p++)
					sum[p] = new double[outW * outH];
				weight = new double[outW * outH];
			}
			double half = PixFrac / Scale / 2;
			for (int v = 0; v < height; v++)
				for (int u = 0; u < width; u++)
				{
					double a = u - x, b = v - y;
					double ox = (refX + offX + cos * a - sin * b) / Scale - 0.5;
					double oy = (refY + offY + sin * a + cos * b) / Scale - 0.5;
					int i0 = (int)Math.Ceiling(ox - half - 0.5), i1 = (int)Math.Floor(ox + half + 0.5);
					int j0 = (int)Math.Ceiling(oy - half - 0.5), j1 = (int)Math.Floor(oy + half + 0.5);
					for (int j = Math.Max(j0, 0); j <= j1 && j < outH; j++)
					{
						double wy = Math.Min(oy + half, j + 0.5) - Math.Max(oy - half, j - 0.5);
						if (wy <= 0)
							continue;
						for (int i = Math.Max(i0, 0); i <= i1 && i < outW; i++)
						{
							double wx = Math.Min(ox + half, i + 0.5) - Math.Max(ox - half, i - 0.5);
							if (wx <= 0)
								continue;
							int o = j * outW + i, s = v * width + u;
							for (int p = 0; p < sum.Length; p++)
								sum[p][o] += wx * wy * image.Planes[p][s];
							weight[o] += wx * wy;
						}
					}
				}
			ImageCount++;
			return true;
		}

		/// <summary>The canvas as a new image with the frame's display settings.</summary>
		private ValvinexImage Result(ValvinexImage frame)
		{
			ValvinexImage result = new ValvinexImage(outW, outH, sum.Length, frame.MaxIntensity);
			for (int p = 0; p < sum.Length; p++)
			{
				float[] dst = result.Planes[p];
				for (int i = 0; i < dst.Length; i++)
					dst[i] = weight[i] > 0 ? (float)(sum[p][i] / weight[i]) : 0f;
			}
			result.TakeDisplaySettings(frame);
			return result;
		}
	}
}
