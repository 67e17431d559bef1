using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace Valvinex.Imaging
{
	/// <summary>
	/// An image held as numbers: one monochrome plane or red, green and blue planes, each Width x
	/// Height values row by row from the top, from 0 up to MaxIntensity. TheBitmap shows it with
	/// the display stretch (LoStretch, HiStretch, Gamma) applied. Pixels are filled before the
	/// image is shown; a process that changes them makes a new image.
	/// </summary>
	public class ValvinexImage : IDisposable
	{
		/// <summary>File types; the first five are bitmap formats.</summary>
		public enum FileType { TIFF, JPG, GIF, PNG, BMP, float32, gray32, int16, _AUTO, JPEG = JPG, BITMAP = BMP }

		/// <summary>One plane (monochrome) or three (red, green, blue).</summary>
		public readonly float[][] Planes;

		private readonly int width;
		private readonly int height;
		private int maxIntensity;
		private int loStretch;
		private int hiStretch;
		private double gamma = 1.0;
		private Bitmap bitmap;
		private bool bitmapStale = true;


		public ValvinexImage(int width, int height, int planes, int maxIntensity)
		{
			this.width = width;
			this.height = height;
			Planes = new float[planes][];
			for (int p = 0; p < planes; p++)
				Planes[p] = new float[width * height];
			this.maxIntensity = hiStretch = maxIntensity;
		}

		/// <summary>An independent copy of the pixels and the display settings.</summary>
		public ValvinexImage(ValvinexImage source)
			: this(source.width, source.height, source.Planes.Length, source.maxIntensity)
		{
			for (int p = 0; p < Planes.Length; p++)
				Array.Copy(source.Planes[p], Planes[p], Planes[p].Length);
			TakeDisplaySettings(source);
		}

		/// <summary>Takes the stretch, gamma and auto-stretch settings of another image.</summary>
		internal void TakeDisplaySettings(ValvinexImage source)
		{
			loStretch = source.loStretch;
			hiStretch = source.hiStretch;
			gamma = source.gamma;
			AutoStretch = source.AutoStretch;
			AutoStretchVal = source.AutoStretchVal;
			bitmapStale = true;
		}

		/// <summary>Reads a BMP, JPEG, PNG, GIF or TIFF file, or a FITS file (.fit, .fts, .fits).</summary>
		public ValvinexImage(string fileName) : this(Read(fileName)) { }

		private static ValvinexImage Read(string fileName)
		{
			string ext = Path.GetExtension(fileName).ToLowerInvariant();
			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				if (ext == ".fit" || ext == ".fts" || ext == ".fits")
					return Fits.Read(fs);
				using (Bitmap bmp = new Bitmap(fs))
					return FromBitmap(bmp);
			}
		}

		/// <summary>An 8-bit image of the bitmap: monochrome when every pixel is grey.</summary>
		private static ValvinexImage FromBitmap(Bitmap source)
		{
			int w = source.Width, h = source.Height;
			using (Bitmap bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb))
			{
				using (Graphics g = Graphics.FromImage(bmp))
					g.DrawImage(source, new Rectangle(0, 0, w, h));
				BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
				byte[] row = new byte[w * 3];
				ValvinexImage rgb = new ValvinexImage(w, h, 3, 255);
				bool grey = true;
				for (int y = 0; y < h; y++)
				{
					System.Runtime.InteropServices.Marshal.Copy(new IntPtr(bd.Scan0.ToInt64() + (long)y * bd.Stride), row, 0, row.Length);
					for (int x = 0; x < w; x++)
					{
						int i = y * w + x;
						rgb.Planes[2][i] = row[x * 3];
						rgb.Planes[1][i] = row[x * 3 + 1];
						rgb.Planes[0][i] = row[x * 3 + 2];
						grey &= row[x * 3] == row[x * 3 + 1] && row[x * 3] == row[x * 3 + 2];
					}
				}
				bmp.UnlockBits(bd);
				if (!grey)
					return rgb;
				ValvinexImage mono = new ValvinexImage(w, h, 1, 255);
				Array.Copy(rgb.Planes[0], mono.Planes[0], mono.Planes[0].Length);
				return mono;
			}
		}

		public int Width { get { return width; } }
		public int Height { get { return height; } }

		public int MaxIntensity
		{
			get { return maxIntensity; }
			set { maxIntensity = value; bitmapStale = true; }
		}

		public int LoStretch
		{
			get { return loStretch; }
			set { if (loStretch != value) { loStretch = value; bitmapStale = true; } }
		}

		public int HiStretch
		{
			get { return hiStretch; }
			set { if (hiStretch != value) { hiStretch = value; bitmapStale = true; } }
		}

		public double Gamma
		{
			get { return gamma; }
			set { if (gamma != value) { gamma = value; bitmapStale = true; } }
		}

		/// <summary>
		/// Stored with the image; the histogram display works out the stretch from them. They start
		/// as its panel does (Auto Contrast on, level 1): its level box takes only 1 to 10.
		/// </summary>
		public bool AutoStretch { get; set; } = true;
		public int AutoStretchVal { get; set; } = 1;

		/// <summary>The luminance of each pixel: the plane itself for a monochrome image.</summary>
		public float[] Luminance()
		{
			if (Planes.Length == 1)
				return Planes[0];
			float[] lum = new float[width * height];
			for (int i = 0; i < lum.Length; i++)
				lum[i] = 0.299f * Planes[0][i] + 0.587f * Planes[1][i] + 0.114f * Planes[2][i];
			return lum;
		}

		/// <summary>
		/// The pixels as a 24-bit colour bitmap with the display stretch applied. A change of stretch
		/// gives a new bitmap, so one already shown is left as it was.
		/// </summary>
		public Bitmap TheBitmap
		{
			get
			{
				lock (this)
				{
					if (bitmap == null || bitmapStale)
					{
						bitmap = null;
						bitmapStale = false;
						ConvToBitmap(ref bitmap);
					}
					return bitmap;
				}
			}
		}

		/// <summary>
		/// Renders into bmp, making a new bitmap when it is null or of another size. Values at or
		/// below LoStretch are black, at or above HiStretch white, and those between follow the
		/// curve (v - lo) / (hi - lo) raised to 1 / Gamma. The bitmap holds 24-bit colour in 32-bit
		/// pixels: Mono's picture boxes draw nothing of a Format24bppRgb bitmap drawn unscaled.
		/// </summary>
		public void ConvToBitmap(ref Bitmap bmp)
		{
			if (bmp == null || bmp.Width != width || bmp.Height != height || bmp.PixelFormat != PixelFormat.Format32bppRgb)
				bmp = new Bitmap(width, height, PixelFormat.Format32bppRgb);
			int top = Math.Max(Math.Max(maxIntensity, hiStretch), 1);
			byte[] lut = new byte[top + 1];
			double span = hiStretch - loStretch;
			double invGamma = gamma > 0 ? 1.0 / gamma : 1.0;
			for (int v = 0; v <= top; v++)
			{
				if (v <= loStretch) lut[v] = 0;
				else if (v >= hiStretch) lut[v] = 255;
				else lut[v] = (byte)Math.Round(255.0 * Math.Pow((v - loStretch) / span, invGamma));
			}
			float[] r = Planes[0], g = Planes[Planes.Length == 3 ? 1 : 0], b = Planes[Planes.Length == 3 ? 2 : 0];
			BitmapData bd = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
			byte[] row = new byte[width * 4];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0, i = y * width; x < width; x++, i++)
				{
					row[x * 4] = lut[Index(b[i], top)];
					row[x * 4 + 1] = lut[Index(g[i], top)];
					row[x * 4 + 2] = lut[Index(r[i], top)];
					row[x * 4 + 3] = 255;
				}
				System.Runtime.InteropServices.Marshal.Copy(row, 0, new IntPtr(bd.Scan0.ToInt64() + (long)y * bd.Stride), row.Length);
			}
			bmp.UnlockBits(bd);
		}

		private static int Index(float v, int top)
		{
			if (!(v > 0)) return 0;
			return v >= top ? top : (int)(v + 0.5f);
		}

		/// <summary>The extension SaveToFile gives a file of this type.</summary>
		public static string FileTypeExt(FileType type)
		{
			switch (type)
			{
				case FileType.TIFF: return ".tif";
				case FileType.JPG: return ".jpg";
				case FileType.GIF: return ".gif";
				case FileType.PNG: return ".png";
				case FileType.BMP: return ".bmp";
				case FileType.float32:
				case FileType.gray32:
				case FileType.int16: return ".fit";
			}
			return "";
		}

		/// <summary>
		/// Saves the image. The bitmap formats save what is shown; float32 and int16 save FITS
		/// files, one a colour plane (name_R, name_G, name_B) for a colour image; gray32 saves one
		/// FITS file of the luminance; _AUTO takes the type from the path's extension.
		/// </summary>
		public void SaveToFile(string path, FileType type)
		{
			if (type == FileType._AUTO)
				type = TypeOfExtension(Path.GetExtension(path));
			ImageFormat format = null;
			switch (type)
			{
				case FileType.TIFF: format = ImageFormat.Tiff; break;
				case FileType.JPG: format = ImageFormat.Jpeg; break;
				case FileType.GIF: format = ImageFormat.Gif; break;
				case FileType.PNG: format = ImageFormat.Png; break;
				case FileType.BMP: format = ImageFormat.Bmp; break;
			}
			if (format != null)
			{
				Bitmap bmp = null;
				ConvToBitmap(ref bmp);
				using (bmp)
				using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
					bmp.Save(fs, format);
				return;
			}
			int bitpix = type == FileType.int16 ? 16 : -32;
			if (type == FileType.gray32 || Planes.Length == 1)
			{
				Fits.Write(path, Luminance(), width, height, bitpix, maxIntensity);
				return;
			}
			string stem = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
			string ext = Path.GetExtension(path);
			string[] colours = { "_R", "_G", "_B" };
			for (int p = 0; p < 3; p++)
				Fits.Write(stem + colours[p] + ext, Planes[p], width, height, bitpix, maxIntensity);
		}

		private static FileType TypeOfExtension(string ext)
		{
			switch (ext.ToLowerInvariant())
			{
				case ".tif": case ".tiff": return FileType.TIFF;
				case ".jpg": case ".jpeg": return FileType.JPG;
				case ".gif": return FileType.GIF;
				case ".png": return FileType.PNG;
				case ".bmp": return FileType.BMP;
			}
			return FileType.float32;
		}

		public void Dispose()
		{
			lock (this)
			{
				if (bitmap != null)
					bitmap.Dispose();
				bitmap = null;
			}
		}

		/// <summary>
		/// The FITS format: 2880-byte blocks of 80-character header cards, then big-endian data.
		/// </summary>
		private static class Fits
		{
			private const int Block = 2880;

			public static ValvinexImage Read(Stream s)
			{
				double bzero = 0, bscale = 1;
				int bitpix = 0, naxis = 0, n1 = 0, n2 = 0, n3 = 1;
				double datamax = double.NaN;
				byte[] card = new byte[80];
				bool end = false, simple = false;
				int cards = 0;
				while (!end)
				{
					if (s.Read(card, 0, 80) != 80)
						throw new InvalidDataException("Not a FITS file: the header ends early");
					cards++;
					string text = Encoding.ASCII.GetString(card);
					string key = text.Substring(0, 8).Trim();
					string val = text.Length > 10 && text[8] == '=' ? text.Substring(10).Split('/')[0].Trim() : "";
					if (cards == 1 && !(key == "SIMPLE" && val == "T"))
						throw new InvalidDataException("Not a FITS file");
					switch (key)
					{
						case "SIMPLE": simple = true; break;
						case "BITPIX": bitpix = int.Parse(val, CultureInfo.InvariantCulture); break;
						case "NAXIS": naxis = int.Parse(val, CultureInfo.InvariantCulture); break;
						case "NAXIS1": n1 = int.Parse(val, CultureInfo.InvariantCulture); break;
						case "NAXIS2": n2 = int.Parse(val, CultureInfo.InvariantCulture); break;
						case "NAXIS3": n3 = int.Parse(val, CultureInfo.InvariantCulture); break;
						case "BZERO": bzero = double.Parse(val, CultureInfo.InvariantCulture); break;
						case "BSCALE": bscale = double.Parse(val, CultureInfo.InvariantCulture); break;
						case "DATAMAX": datamax = double.Parse(val, CultureInfo.InvariantCulture); break;
						case "END": end = true; break;
					}
				}
				if (!simple || (naxis != 2 && !(naxis == 3 && n3 == 3)) || n1 <= 0 || n2 <= 0)
					throw new InvalidDataException("Only two-axis (monochrome) and three-plane (colour) FITS images can be read");
				if (bitpix != 8 && bitpix != 16 && bitpix != 32 && bitpix != -32)
					throw new InvalidDataException("Unsupported FITS BITPIX " + bitpix);
				int skip = (Block - (cards * 80) % Block) % Block;
				s.Read(new byte[skip], 0, skip);

				int bytes = Math.Abs(bitpix) / 8;
				int planes = naxis == 3 ? 3 : 1;
				byte[] data = new byte[(long)n1 * n2 * planes * bytes];
				int got = 0, r;
				while (got < data.Length && (r = s.Read(data, got, data.Length - got)) > 0)
					got += r;
				if (got < data.Length)
					throw new InvalidDataException("The FITS data ends early");

				ValvinexImage img = new ValvinexImage(n1, n2, planes, 255);
				double top = 0;
				for (int p = 0, k = 0; p < planes; p++)
					for (int i = 0; i < n1 * n2; i++, k += bytes)
					{
						double raw;
						switch (bitpix)
						{
							case 8: raw = data[k]; break;
							case 16: raw = (short)(data[k] << 8 | data[k + 1]); break;
							case 32: raw = data[k] << 24 | data[k + 1] << 16 | data[k + 2] << 8 | data[k + 3]; break;
							default:
								raw = BitConverter.ToSingle(BitConverter.IsLittleEndian
									? new byte[] { data[k + 3], data[k + 2], data[k + 1], data[k] }
									: new byte[] { data[k], data[k + 1], data[k + 2], data[k + 3] }, 0);
								break;
						}
						float v = (float)(bzero + bscale * raw);
						img.Planes[p][i] = v;
						if (v > top) top = v;
					}
				// DATAMAX gives the range when it is one this class can hold and the data keep to it
				// (a float image of 0 to 1 often says 1, and is scaled below instead).
				if (datamax >= 255 && datamax <= 65535 && top <= datamax)
					img.MaxIntensity = (int)Math.Round(datamax);
				else if (bitpix == 8)
					img.MaxIntensity = 255;
				else
				{
					// Data of another range (a float image of 0 to 1, say) is scaled to 16 bits.
					if (top > 65535 || (bitpix == -32 && top <= 1.0 && top > 0))
						foreach (float[] plane in img.Planes)
							for (int i = 0; i < plane.Length; i++)
								plane[i] = (float)(plane[i] * 65535.0 / top);
					img.MaxIntensity = 65535;
				}
				img.HiStretch = img.MaxIntensity;
				return img;
			}

			/// <summary>Writes one plane: BITPIX 16 as unsigned 16-bit through BZERO 32768, or -32 floats.</summary>
			public static void Write(string path, float[] plane, int width, int height, int bitpix, int maxIntensity)
			{
				StringBuilder h = new StringBuilder();
				Card(h, "SIMPLE", "T");
				Card(h, "BITPIX", bitpix.ToString(CultureInfo.InvariantCulture));
				Card(h, "NAXIS", "2");
				Card(h, "NAXIS1", width.ToString(CultureInfo.InvariantCulture));
				Card(h, "NAXIS2", height.ToString(CultureInfo.InvariantCulture));
				if (bitpix == 16)
				{
					Card(h, "BZERO", "32768");
					Card(h, "BSCALE", "1");
				}
				Card(h, "DATAMAX", maxIntensity.ToString(CultureInfo.InvariantCulture));
				h.Append("END".PadRight(80));
				while (h.Length % Block != 0)
					h.Append(' ');

				int bytes = Math.Abs(bitpix) / 8;
				long len = (long)width * height * bytes;
				byte[] data = new byte[len + (Block - len % Block) % Block];
				for (int i = 0, k = 0; i < width * height; i++, k += bytes)
				{
					if (bitpix == 16)
					{
						int v = (int)Math.Round(Math.Min(Math.Max(plane[i], 0f), 65535f)) - 32768;
						data[k] = (byte)(v >> 8);
						data[k + 1] = (byte)v;
					}
					else
					{
						byte[] f = BitConverter.GetBytes(plane[i]);
						if (BitConverter.IsLittleEndian)
							Array.Reverse(f);
						Array.Copy(f, 0, data, k, 4);
					}
				}
				using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
				{
					byte[] head = Encoding.ASCII.GetBytes(h.ToString());
					fs.Write(head, 0, head.Length);
					fs.Write(data, 0, data.Length);
				}
			}

			private static void Card(StringBuilder h, string key, string val)
			{
				h.Append((key.PadRight(8) + "= " + val.PadLeft(20)).PadRight(80));
			}
		}
	}
}
