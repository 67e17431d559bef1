using System;
using System.IO;
using Valvinex.Imager;

namespace Valvinex.Imaging
{
	/// <summary>
	/// Takes a camera's dark frames: from FirstExp up to LastExp, in the 0.5 s steps of
	/// TakeDarksControl's time estimate, it averages NumPerExp frames at each exposure and saves the
	/// average as that exposure's dark frame (AImager.DarkFrameFile, FITS float32), then raises
	/// OnProcessComplete. Each frame is replaced in the chain by the average so far.
	/// </summary>
	public class TakeDarks : IImageProcessable
	{
		public double FirstExp { get; set; } = 1;
		public double LastExp { get; set; } = 10;
		public int NumPerExp { get; set; } = 5;
		public bool DeleteExisting { get; set; }

		private readonly AImager imager;
		private readonly ExposureInc expInc = new ExposureInc();
		private double exposure;
		private DateTime expChanged;
		private double[] sum;
		private int count;
		private bool done;

		/// <param name="imager">The camera whose exposure this sets.</param>
		public TakeDarks(AImager imager)
		{
			this.imager = imager;
			expInc.IncVal = 0.5;
		}

		public event RedisplayImageHandler OnRedisplay;
		public event ProcessingCompleteHandler OnProcessComplete;
		public event AImager.StatusHandler OnStatus;
		public ValvinexImage LastImage { get; private set; }

		/// <summary>Deletes the earlier darks when DeleteExisting is set and starts at FirstExp.</summary>
		public int InitProcess()
		{
			done = false;
			LastImage = null;
			try
			{
				string dir = Path.GetDirectoryName(imager.DarkFrameFile(FirstExp));
				Directory.CreateDirectory(dir);
				if (DeleteExisting)
					foreach (string file in Directory.GetFiles(dir, "Dark_" + imager.Name + "_*s.fit"))
						File.Delete(file);
				SetExposure(FirstExp);
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				Status("Darks: " + ex.Message);
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// The old dark of this exposure is deleted first: it is about to be replaced, and the
		/// imager would otherwise subtract it from the new darks.
		/// </summary>
		private void SetExposure(double exp)
		{
			File.Delete(imager.DarkFrameFile(exp));
			exposure = exp;
			sum = null;
			count = 0;
			imager.Exposure = exp;
			expChanged = DateTime.Now;
			Status(String.Format("Darks {0:0.0###} s: 0/{1}", exp, NumPerExp));
		}

		public void ProcessImage(ref ValvinexImage image, ROI roi)
		{
			if (image == null)
				return;
			// A frame that comes sooner than one exposure after the change began before it.
			if (done || (DateTime.Now - expChanged).TotalSeconds < exposure)
			{
				image = null;
				return;
			}
			float[] lum = image.Luminance();
			if (sum == null || sum.Length != lum.Length)
			{
				sum = new double[lum.Length];
				count = 0;
			}
			for (int i = 0; i < lum.Length; i++)
				sum[i] += lum[i];
			count++;
			ValvinexImage avg = new ValvinexImage(image.Width, image.Height, 1, image.MaxIntensity);
			float[] a = avg.Planes[0];
			for (int i = 0; i < a.Length; i++)
				a[i] = (float)(sum[i] / count);
			image = LastImage = avg;
			Status(String.Format("Darks {0:0.0###} s: {1}/{2}", exposure, count, NumPerExp));
			if (count < NumPerExp)
				return;

			double next = expInc.incExp(exposure);
			try
			{
				avg.SaveToFile(imager.DarkFrameFile(exposure), ValvinexImage.FileType.float32);
				// The 0.00001 slack is that of TakeDarksControl's estimate.
				if (next <= LastExp + 0.00001 && next > exposure)
				{
					SetExposure(next);
					return;
				}
				Status("Darks done");
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				Status("Darks: " + ex.Message);
			}
			done = true;
			if (OnProcessComplete != null)
				OnProcessComplete(this, new ImageEventArgs(avg));
		}

		private void Status(string status)
		{
			if (OnStatus != null)
				OnStatus(status);
		}
	}
}
