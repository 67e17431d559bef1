using System;
using Valvinex.Imager;

namespace Valvinex.Imaging
{
	/// <summary>
	/// A small convolution applied to each plane of every frame once Delay frames have passed
	/// ("Apply after N images"); the edges repeat their outer pixels and results are kept within
	/// 0..MaxIntensity.
	/// </summary>
	public class KernelFilter : IImageProcessable
	{
		public enum filterType { BookKeeping, Gaussian, High, Low, LowDebayerFilter, Sharpen, Sketch, EeeCancel }

		public filterType FiltType { get; set; }
		public int Delay { get; set; }
		private int count;

		public KernelFilter(filterType type, int delay)
		{
			FiltType = type;
			Delay = delay;
		}
		public event RedisplayImageHandler OnRedisplay;
		public event ProcessingCompleteHandler OnProcessComplete;
		public event AImager.StatusHandler OnStatus;
		public ValvinexImage LastImage { get; private set; }

		/// <summary>Starts counting the frames again.</summary>
		public int InitProcess()
		{
			count = 0;
			return 0;
		}

		public void ProcessImage(ref ValvinexImage image, ROI roi)
		{
			if (image == null)
				return;
			if (++count > Delay)
			{
				float[,] k = Kernel(FiltType);
				if (k != null)
					image = Convolve(image, k, FiltType == filterType.Sketch);
			}
			LastImage = image;
		}

		/// <summary>The kernel of a filter type, rows from the top; null passes the frame through.</summary>
		private static float[,] Kernel(filterType type)
		{
			switch (type)
			{
				// Gaussian: 5x5 binomial blur (sigma about 1 pixel).
				case filterType.Gaussian:
					return Outer(new float[] { 1, 4, 6, 4, 1 }, new float[] { 1, 4, 6, 4, 1 }, 256);
				// High: high-boost, the pixel against all eight neighbours (centre 9, others -1).
				case filterType.High:
					return new float[,] { { -1, -1, -1 }, { -1, 9, -1 }, { -1, -1, -1 } };
				// Low: 3x3 mean.
				case filterType.Low:
					return Outer(new float[] { 1, 1, 1 }, new float[] { 1, 1, 1 }, 9);
				// LowDebayerFilter: 3x3 binomial, which has no response at the 2x2 mask's period.
				case filterType.LowDebayerFilter:
					return Outer(new float[] { 1, 2, 1 }, new float[] { 1, 2, 1 }, 16);
				// Sharpen: the pixel against its four edge neighbours (centre 5, others -1).
				case filterType.Sharpen:
					return new float[,] { { 0, -1, 0 }, { -1, 5, -1 }, { 0, -1, 0 } };
				// Sketch: 8-neighbour Laplacian, taken as its size, so edges show bright on black.
				case filterType.Sketch:
					return new float[,] { { -1, -1, -1 }, { -1, 8, -1 }, { -1, -1, -1 } };
				// EeeCancel: vertical 1-2-1, which cancels a pattern alternating from line to line.
				case filterType.EeeCancel:
					return Outer(new float[] { 1, 2, 1 }, new float[] { 1 }, 4);
			}
			// BookKeeping: no kernel.
			return null;
		}

		private static float[,] Outer(float[] col, float[] row, float div)
		{
			float[,] k = new float[col.Length, row.Length];
			for (int i = 0; i < col.Length; i++)
				for (int j = 0; j < row.Length; j++)
					k[i, j] = col[i] * row[j] / div;
			return k;
		}

		/// <summary>A new image of the convolution, with the frame's display settings.</summary>
		private static ValvinexImage Convolve(ValvinexImage image, float[,] k, bool magnitude)
		{
			ValvinexImage result = new ValvinexImage(image);
			int w = image.Width, h = image.Height, kh = k.GetLength(0), kw = k.GetLength(1);
			float max = image.MaxIntensity;
			for (int p = 0; p < image.Planes.Length; p++)
			{
				float[] src = image.Planes[p], dst = result.Planes[p];
				for (int y = 0; y < h; y++)
					for (int x = 0; x < w; x++)
					{
						float v = 0;
						for (int i = 0; i < kh; i++)
						{
							int row = Math.Min(Math.Max(y + i - kh / 2, 0), h - 1) * w;
							for (int j = 0; j < kw; j++)
								v += k[i, j] * src[row + Math.Min(Math.Max(x + j - kw / 2, 0), w - 1)];
						}
						if (magnitude)
							v = Math.Abs(v);
						dst[y * w + x] = Math.Min(Math.Max(v, 0f), max);
					}
			}
			return result;
		}
	}
}
