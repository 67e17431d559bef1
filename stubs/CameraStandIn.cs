// STAND-IN for the cameras (DSI and CMos), which cannot be attached here: the shared part of
// their stand-ins. Each makes 16-bit monochrome frames of a few stars on a sky background, with
// dark current, shot noise of a fixed gain and read noise. The stars drift slowly and move with
// the stand-in telescope (Autostar), and blur as its focuser leaves best focus.
using System;
using System.Threading;
using Valvinex.Imaging;
using Valvinex.Imager;
using Valvinex.ScopeConnect;

namespace Valvinex.Imager
{
	public abstract class CameraStandIn : AImager
	{
		public const int FrameWidth = 640, FrameHeight = 480;
		private const double Bias = 100, SkyRate = 40, DarkRate = 4, ReadNoise = 8, DriftRate = 0.3;

		private static readonly System.Diagnostics.Stopwatch started = System.Diagnostics.Stopwatch.StartNew();
		private readonly string id;
		private readonly Random random = new Random();
		private readonly double[,] stars;     // x, y, electrons a second
		private readonly float[] darkPattern;

		/// <param name="id">The one camera this stand-in reports.</param>
		/// <param name="gain">Electrons a count.</param>
		protected CameraStandIn(string id, double gain)
		{
			this.id = id;
			Gain = gain;
			Exposure = 0.01;
			Random field = new Random(id.GetHashCode());
			stars = new double[6, 3];
			for (int s = 0; s < 6; s++)
			{
				stars[s, 0] = 80 + field.NextDouble() * (FrameWidth - 160);
				stars[s, 1] = 60 + field.NextDouble() * (FrameHeight - 120);
				stars[s, 2] = 2e5 * Math.Pow(10, field.NextDouble() * 1.5);
			}
			darkPattern = new float[FrameWidth * FrameHeight];
			for (int i = 0; i < darkPattern.Length; i++)
				darkPattern[i] = (float)(field.NextDouble() < 0.002 ? 50 * DarkRate : DarkRate * (0.5 + field.NextDouble()));
		}

		/// <summary>Electrons a count.</summary>
		public double Gain { get; private set; }

		protected override bool UsesDarkFrames { get { return true; } }

		public override string[] ImagerList()
		{
			return new string[] { id };
		}

		public override bool InitImager(string id)
		{
			ImagerStatus = id == this.id ? ImagerStatusType.Open : ImagerStatusType.Closed;
			return ImagerStatus == ImagerStatusType.Open;
		}

		/// <summary>Frames every exposure time while live, else one frame.</summary>
		public override void BeginImaging(bool live)
		{
			Live = live;
			StartRun(token =>
			{
				do
				{
					double exposure = Exposure;
					DateTime end = DateTime.Now.AddSeconds(Math.Max(exposure, 0.2));
					while (DateTime.Now < end)
					{
						if (!IsRunning(token))
							return;
						Thread.Sleep(Math.Max(1, Math.Min(100, (int)(end - DateTime.Now).TotalMilliseconds)));
					}
					if (!IsRunning(token))
						return;
					if (!live)
						Live = false;
					NewImage(Frame(exposure));
				} while (live && IsRunning(token));
			});
		}

		/// <summary>One frame of the given exposure, in counts.</summary>
		public ValvinexImage Frame(double exposure)
		{
			ValvinexImage image = new ValvinexImage(FrameWidth, FrameHeight, 1, 65535);
			float[] e = image.Planes[0];
			double t = started.Elapsed.TotalSeconds;
			double dx = DriftRate * t - Autostar.EastPixels, dy = Autostar.NorthPixels;
			double sigma = 1.5 + Math.Abs(Autostar.FocusOffset) / 8.0;
			for (int i = 0; i < e.Length; i++)
				e[i] = (float)((SkyRate + darkPattern[i]) * exposure);
			for (int s = 0; s < stars.GetLength(0); s++)
			{
				double cx = stars[s, 0] + dx, cy = stars[s, 1] + dy;
				double peak = stars[s, 2] * exposure / (2 * Math.PI * sigma * sigma);
				int r = (int)(5 * sigma) + 1;
				for (int y = Math.Max(0, (int)cy - r); y < Math.Min(FrameHeight, (int)cy + r); y++)
					for (int x = Math.Max(0, (int)cx - r); x < Math.Min(FrameWidth, (int)cx + r); x++)
						e[y * FrameWidth + x] += (float)(peak * Math.Exp(-((x - cx) * (x - cx) + (y - cy) * (y - cy)) / (2 * sigma * sigma)));
			}
			for (int i = 0; i < e.Length; i++)
			{
				double electrons = e[i] + Normal() * Math.Sqrt(e[i] + ReadNoise * ReadNoise);
				e[i] = (float)Math.Min(65535, Math.Max(0, Math.Round(Bias + electrons / Gain)));
			}
			return image;
		}

		private double Normal()
		{
			double u = 1.0 - random.NextDouble();
			return Math.Sqrt(-2.0 * Math.Log(u)) * Math.Cos(2 * Math.PI * random.NextDouble());
		}
	}
}
