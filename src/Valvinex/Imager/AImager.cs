using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Threading;
using Valvinex.Imaging;

namespace Valvinex.Imager
{
	/// <summary>
	/// What every imager shares. An imager produces frames on a worker thread; each frame goes
	/// through NewImage, which subtracts the dark frame (for imagers that use them), runs the raw
	/// processors, balances the colours, applies the display settings, runs the image processors,
	/// keeps the result as CurrentImage and raises OnNewImage.
	/// </summary>
	public abstract class AImager : IDisposable
	{
		public delegate void StatusHandler(string status);
		public delegate void ImageHandler(object imager, ImageEventArgs e);

		public enum ImagerStatusType { Closed, Open }

		/// <summary>The name given to an unnamed imager when no one is asked.</summary>
		public static readonly string NoName = "Imager";

		public event ImageHandler OnNewImage;

		private object run;
		private int? loStretch, hiStretch, autoStretchVal;
		private double? gamma;
		private bool? autoStretch;
		private float[] colourGains;
		private string darkFile;
		private DateTime darkTime;
		private ValvinexImage dark;

		public string Name { get; set; } = "None";

		public string CCDNumber { get; set; }

		public ImagerStatusType ImagerStatus { get; protected set; }

		/// <summary>Exposure time of each frame, in seconds.</summary>
		public double Exposure { get; set; }

		/// <summary>True while frames keep coming (a live run).</summary>
		public bool Live { get; protected set; }

		/// <summary>True when an exposure in progress can be stopped.</summary>
		public virtual bool Abortable { get { return true; } }

		public ValvinexImage CurrentImage { get; protected set; }

		/// <summary>Processors run on each frame as it comes from the imager.</summary>
		public ArrayList TheRawImageProcessorList { get; set; }

		/// <summary>Processors run on each frame after colour balance and display settings.</summary>
		public ArrayList TheImageProcessorList { get; set; }

		/// <summary>The next frame sets the colour gains that balance every later frame.</summary>
		public bool ColorBalNextImage { get; set; }

		public int LoStretch { set { loStretch = value; } }
		public int HiStretch { set { hiStretch = value; } }
		public double Gamma { set { gamma = value; } }
		public bool AutoStretch { set { autoStretch = value; } }
		public int AutoStretchVal { set { autoStretchVal = value; } }

		/// <summary>The ids of the imagers of this kind that can be opened.</summary>
		public abstract string[] ImagerList();

		/// <summary>Opens the imager; ImagerStatus tells whether it opened.</summary>
		public abstract bool InitImager(string id);

		/// <summary>Starts frames: continuously when live, else one.</summary>
		public abstract void BeginImaging(bool live);

		/// <summary>Stops the frames of the current run.</summary>
		public virtual void AbortImaging()
		{
			lock (this)
				run = null;
			Live = false;
		}

		public virtual void Dispose()
		{
			AbortImaging();
			ImagerStatus = ImagerStatusType.Closed;
		}

		/// <summary>True for imagers whose frames have the saved dark frame subtracted.</summary>
		protected virtual bool UsesDarkFrames { get { return false; } }

		/// <summary>Starts body on a worker thread as the current run; it ends when IsRunning(token) turns false.</summary>
		protected void StartRun(Action<object> body)
		{
			object token = new object();
			lock (this)
				run = token;
			Thread t = new Thread(() => body(token));
			t.IsBackground = true;
			t.Name = Name;
			t.Start();
		}

		protected bool IsRunning(object token)
		{
			lock (this)
				return run == token;
		}

		/// <summary>This imager's dark frame file for an exposure, in the Settings' dark-frame folder.</summary>
		public string DarkFrameFile(double exposure)
		{
			return Path.Combine(new UserSettings().DarkDir,
				"Dark_" + Name + "_" + exposure.ToString("0.####", CultureInfo.InvariantCulture) + "s.fit");
		}

		/// <summary>Sends a frame, or null at the end of a run, through the chain to OnNewImage.</summary>
		protected void NewImage(ValvinexImage image)
		{
			if (image != null)
			{
				if (UsesDarkFrames)
					SubtractDark(image);
				image = Process(TheRawImageProcessorList, image);
			}
			if (image != null)
			{
				Balance(image);
				if (loStretch.HasValue) image.LoStretch = loStretch.Value;
				if (hiStretch.HasValue) image.HiStretch = hiStretch.Value;
				if (gamma.HasValue) image.Gamma = gamma.Value;
				if (autoStretch.HasValue) image.AutoStretch = autoStretch.Value;
				if (autoStretchVal.HasValue) image.AutoStretchVal = autoStretchVal.Value;
				image = Process(TheImageProcessorList, image);
				if (image != null)
					CurrentImage = image;
			}
			if (OnNewImage != null)
				OnNewImage(this, new ImageEventArgs(image));
		}

		private static ValvinexImage Process(ArrayList list, ValvinexImage image)
		{
			if (list != null)
				foreach (IImageProcessable proc in list.ToArray())
				{
					proc.ProcessImage(ref image, null);
					if (image == null)
						break;
				}
			return image;
		}

		private void Balance(ValvinexImage image)
		{
			if (image.Planes.Length != 3)
				return;
			if (ColorBalNextImage)
			{
				ColorBalNextImage = false;
				double[] mean = new double[3];
				for (int p = 0; p < 3; p++)
				{
					foreach (float v in image.Planes[p])
						mean[p] += v;
					mean[p] /= image.Planes[p].Length;
				}
				colourGains = new float[3];
				for (int p = 0; p < 3; p++)
					colourGains[p] = mean[p] > 0 ? (float)(mean[1] / mean[p]) : 1f;
			}
			if (colourGains != null)
				for (int p = 0; p < 3; p++)
				{
					float[] plane = image.Planes[p];
					for (int i = 0; i < plane.Length; i++)
						plane[i] = Math.Min(plane[i] * colourGains[p], image.MaxIntensity);
				}
		}

		private void SubtractDark(ValvinexImage image)
		{
			string file = DarkFrameFile(Exposure);
			if (!File.Exists(file))
				return;
			if (file != darkFile || File.GetLastWriteTimeUtc(file) != darkTime)
			{
				try
				{
					dark = new ValvinexImage(file);
				}
				catch (IOException)
				{
					return;
				}
				darkFile = file;
				darkTime = File.GetLastWriteTimeUtc(file);
			}
			if (dark.Width != image.Width || dark.Height != image.Height)
				return;
			float[] d = dark.Planes[0];
			foreach (float[] plane in image.Planes)
				for (int i = 0; i < plane.Length; i++)
					plane[i] = Math.Max(0f, plane[i] - d[i]);
		}
	}
}
