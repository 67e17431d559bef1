using System;

namespace Valvinex.Imaging
{
	/// <summary>
	/// Counts the pixels of each intensity, 0 up to the image's MaxIntensity (the rounded
	/// luminance for a colour image), in the box or the whole image when there is none.
	/// </summary>
	public class Histogram
	{
		public int[] MonoTable { get; private set; } = new int[256];
		/// <summary>The lowest and highest intensities present.</summary>
		public int MinMonoTableValue { get; private set; }
		public int MaxMonoTableValue { get; private set; }
		/// <summary>The largest count of any intensity.</summary>
		public int MaxSlotValue { get; private set; }

		public void ProcessImage(ref ValvinexImage image, ROI roi)
		{
			if (image == null)
				return;
			int top = Math.Max(image.MaxIntensity, 1);
			int[] table = new int[top + 1];
			float[] lum = image.Luminance();
			int w = image.Width;
			int x0 = 0, y0 = 0, x1 = w, y1 = image.Height;
			if (roi != null)
			{
				x0 = roi.XMin; y0 = roi.YMin;
				x1 = Math.Min(roi.XMax, w); y1 = Math.Min(roi.YMax, image.Height);
			}
			for (int y = y0; y < y1; y++)
				for (int x = x0, i = y * w + x0; x < x1; x++, i++)
				{
					float v = lum[i];
					// Values outside the range (a negative float, say) go to the end bins.
					table[!(v > 0) ? 0 : (v >= top ? top : (int)(v + 0.5f))]++;
				}
			int min = 0, max = 0, slot = 0;
			for (int v = top; v >= 0; v--)
				if (table[v] > 0)
				{
					if (max == 0) max = v;
					min = v;
					if (table[v] > slot) slot = table[v];
				}
			MinMonoTableValue = min;
			MaxMonoTableValue = max;
			MaxSlotValue = slot;
			// Set last, so a display reading it from another thread sees a whole table.
			MonoTable = table;
		}
	}
}
