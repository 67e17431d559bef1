using System;

namespace Valvinex.Imaging
{
	/// <summary>A box in image pixels, always kept inside the image it was made for.</summary>
	public class ROI
	{
		private readonly int imageWidth;
		private readonly int imageHeight;
		private int xMin, yMin, xSize, ySize;

		/// <summary>The box from (left, top) up to, not including, (right, bottom), clipped to the image.</summary>
		public ROI(int left, int top, int right, int bottom, int imageWidth, int imageHeight)
		{
			this.imageWidth = Math.Max(imageWidth, 1);
			this.imageHeight = Math.Max(imageHeight, 1);
			xMin = Clamp(Math.Min(left, right), 0, this.imageWidth - 1);
			yMin = Clamp(Math.Min(top, bottom), 0, this.imageHeight - 1);
			xSize = Clamp(Math.Max(left, right) - xMin, 1, this.imageWidth - xMin);
			ySize = Clamp(Math.Max(top, bottom) - yMin, 1, this.imageHeight - yMin);
		}

		private static int Clamp(int v, int lo, int hi)
		{
			return v < lo ? lo : (v > hi ? hi : v);
		}

		public int XMin
		{
			get { return xMin; }
			set { xMin = Clamp(value, 0, imageWidth - xSize); }
		}

		public int YMin
		{
			get { return yMin; }
			set { yMin = Clamp(value, 0, imageHeight - ySize); }
		}

		public int XSize
		{
			get { return xSize; }
			set { xSize = Clamp(value, 1, imageWidth - xMin); }
		}

		public int YSize
		{
			get { return ySize; }
			set { ySize = Clamp(value, 1, imageHeight - yMin); }
		}

		/// <summary>The first column right of the box.</summary>
		public int XMax { get { return xMin + xSize; } }
		/// <summary>The first row below the box.</summary>
		public int YMax { get { return yMin + ySize; } }
		public int XCent { get { return xMin + xSize / 2; } }
		public int YCent { get { return yMin + ySize / 2; } }
		public double Diag { get { return Math.Sqrt((double)xSize * xSize + (double)ySize * ySize); } }
		public int NumPix { get { return xSize * ySize; } }

		public bool IsWithin(int x, int y)
		{
			return x >= xMin && x < XMax && y >= yMin && y < YMax;
		}

		/// <summary>Centres the box on (x, y), keeping it inside the image.</summary>
		public void MoveTo(int x, int y)
		{
			XMin = x - xSize / 2;
			YMin = y - ySize / 2;
		}

		public override string ToString()
		{
			return string.Format("{0},{1} {2}x{3}", xMin, yMin, xSize, ySize);
		}
	}
}
