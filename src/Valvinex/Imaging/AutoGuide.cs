using System;
using System.Diagnostics;
using Valvinex.Imager;
using Valvinex.ScopeConnect;

namespace Valvinex.Imaging
{
	/// <summary>
	/// Keeps the star of a tracking box on a reference point by moving the telescope. It first
	/// calibrates: it moves the mount east, north, west and south for a set time each and measures
	/// how the star moves on the image, giving pixels a second of guide rate for each axis. Each
	/// later frame turns the star's offset into timed east/west and north/south pulses. All of it
	/// runs a step per frame, so the frame thread never waits.
	/// </summary>
	public class AutoGuide : IImageProcessable, ITrackRegion
	{
		/// <summary>Slew speed of calibration and guide pulses (the slowest).</summary>
		private const int GuideSpeed = 1;
		/// <summary>Guide rate in arc seconds a second (half the sidereal rate).</summary>
		private const double GuideArcsecPerSec = 7.5;
		/// <summary>Pixel size assumed for the expected scale, in microns.</summary>
		private const double PixelMicrons = 7.5;
		/// <summary>How far a calibration move should take the star, in pixels.</summary>
		private const double CalPixels = 10.0;
		private const double MinCalSeconds = 0.5, MaxCalSeconds = 5.0;
		/// <summary>Frames to wait after a move ends, so the measured one was exposed at rest.</summary>
		private const int SettleFrames = 2;
		/// <summary>Longest correction pulse, in seconds.</summary>
		private const double MaxPulse = 2.0;
		/// <summary>Slowest star motion, in pixels a second, that counts as a measured axis.</summary>
		private const double MinRate = 0.1;

		private static readonly Autostar.Direction[] calDirs = { Autostar.Direction.East, Autostar.Direction.North, Autostar.Direction.West, Autostar.Direction.South };
		private static readonly Stopwatch clock = Stopwatch.StartNew();

		private enum State { Idle, Calibrating, Guiding }

		private readonly object guard = new object();
		private State state = State.Idle;
		private int leg;
		private double legSeconds, legEnd;
		private int framesAfter;
		private readonly double[] calX = new double[5], calY = new double[5];
		// Guide model: star motion in pixels a second for east and north pulses, kept as an
		// image without a diagonal mirror would show it (y flipped back when RevUD).
		private double eastX, eastY, northX, northY;

		public bool Calibrated { get; set; }
		public int SerPortNum { get; set; } = 1;
		/// <summary>Focal length in mm; sets the calibration move time from the expected scale.</summary>
		public int Fl { get; set; } = 1000;
		/// <summary>A diagonal mirror flips the image up/down, so north and south swap on it.</summary>
		public bool RevUD { get; set; }
		public double CorrGain { get; set; } = 0.5;
		public Autostar TheScope { get; set; }
		public double RefX { get; set; }
		public double RefY { get; set; }
		public Centroid Cent { get; set; }
		public ROI Roi { get; set; }
		/// <summary>The star's distance from the reference at the last guided frame, in pixels.</summary>
		public double DifPix { get; private set; }

		private static double Now { get { return clock.Elapsed.TotalSeconds; } }

		/// <summary>
		/// Connects on port "COM" + SerPortNum when not connected, and reports the telescope found.
		/// </summary>
		public void CheckTelescope()
		{
			if(TheScope == null)
				TheScope = new Autostar();
			if(!TheScope.Connected)
				TheScope.Connect("COM" + SerPortNum, ClientType.Serial, new UserSettings().ScopePort);
			if(TheScope.Connected)
				Status(string.Format("{0} ver:{1}, {2}", TheScope.ProdStr, TheScope.VerStr, TheScope.DoesGuide ? "Can Autoguide" : "Autotrack Only"));
			else
				Status("Scope NOT Connected on COM" + SerPortNum);
		}

		/// <summary>Stops tracking or calibrating and halts the telescope.</summary>
		public void GoIdle()
		{
			bool wasActive;
			lock(guard)
			{
				wasActive = state != State.Idle;
				state = State.Idle;
				if(TheScope != null)
					TheScope.HaltMovement(Autostar.Direction.Idle);
			}
			if(wasActive)
				Status("Tracking stopped");
		}

		public event RedisplayImageHandler OnRedisplay;
		public event ProcessingCompleteHandler OnProcessComplete;
		public event AImager.StatusHandler OnStatus;
		public ValvinexImage LastImage { get; private set; }

		/// <summary>
		/// Starts tracking with the reference at the star's current position, calibrating first
		/// when not Calibrated. Non-zero when there is no connected telescope (1) or no box (2).
		/// </summary>
		public int InitProcess()
		{
			if(TheScope == null || !TheScope.Connected)
			{
				Status("Scope NOT Connected");
				return 1;
			}
			Centroid cent = Cent;
			if(cent == null)
			{
				Status("Draw a box around a star");
				return 2;
			}
			lock(guard)
			{
				RefX = cent.XCentroid;
				RefY = cent.YCentroid;
				DifPix = 0;
				state = State.Guiding;
			}
			return 0;
		}

		/// <summary>One step of calibration or guiding on the centroid of this frame.</summary>
		public void ProcessImage(ref ValvinexImage image, ROI roi)
		{
			LastImage = image;
			string status = null;
			bool calibrated = false;
			lock(guard)
			{
				Centroid cent = Cent;
				if(state == State.Idle || image == null || cent == null)
					return;
				if(TheScope == null || !TheScope.Connected)
				{
					state = State.Idle;
					status = "Scope NOT Connected";
				}
				else
				{
					if(state == State.Guiding && !Calibrated)
					{
						// Calibration starts here, also when "Will Cal" was pressed while guiding.
						calX[0] = cent.XCentroid;
						calY[0] = cent.YCentroid;
						leg = 0;
						legSeconds = Math.Max(MinCalSeconds, Math.Min(MaxCalSeconds, CalPixels / ExpectedRate()));
						state = State.Calibrating;
						status = StartLeg();
					}
					else if(state == State.Calibrating)
						status = Calibrate(cent.XCentroid, cent.YCentroid, out calibrated);
					else
						status = Guide(cent.XCentroid, cent.YCentroid);
				}
			}
			if(status != null)
				Status(status);
			if(calibrated && OnRedisplay != null)
				OnRedisplay(this, new ImageEventArgs(image));
		}

		/// <summary>Pixels a second the star should move at the guide rate, from Fl.</summary>
		private double ExpectedRate()
		{
			double arcsecPerPixel = 206.265 * PixelMicrons / Math.Max(1, Fl);
			return GuideArcsecPerSec / arcsecPerPixel;
		}

		private string StartLeg()
		{
			TheScope.Slew(calDirs[leg], GuideSpeed, (int)Math.Round(legSeconds * 1000));
			legEnd = Now + legSeconds;
			framesAfter = 0;
			return string.Format("Calibrating: {0} {1:F1} s", calDirs[leg], legSeconds);
		}

		/// <summary>
		/// Waits for the running move to end and settle, records where the star is, then starts the
		/// next move. After the fourth (south) the mount is back where it began and the model is
		/// made. Opposite moves are differenced, so a steady drift of the star cancels out.
		/// </summary>
		private string Calibrate(double x, double y, out bool calibrated)
		{
			calibrated = false;
			if(Now < legEnd || ++framesAfter < SettleFrames)
				return null;
			calX[leg + 1] = x;
			calY[leg + 1] = y;
			if(++leg < calDirs.Length)
				return StartLeg();

			double flip = RevUD ? -1 : 1;
			eastX = ((calX[1] - calX[0]) - (calX[3] - calX[2])) / (2 * legSeconds);
			eastY = flip * ((calY[1] - calY[0]) - (calY[3] - calY[2])) / (2 * legSeconds);
			northX = ((calX[2] - calX[1]) - (calX[4] - calX[3])) / (2 * legSeconds);
			northY = flip * ((calY[2] - calY[1]) - (calY[4] - calY[3])) / (2 * legSeconds);
			double east = Math.Sqrt(eastX * eastX + eastY * eastY), north = Math.Sqrt(northX * northX + northY * northY);
			// Both axes must move the star, and not along the same line.
			if(east < MinRate || north < MinRate || Math.Abs(eastX * northY - eastY * northX) < 0.25 * east * north)
			{
				state = State.Idle;
				return "Calibration failed:\nthe star did not move";
			}
			Calibrated = true;
			calibrated = true;
			state = State.Guiding;
			return string.Format("Calibrated px/s\nE {0:F2},{1:F2}\nN {2:F2},{3:F2}", eastX, eastY * flip, northX, northY * flip);
		}

		/// <summary>
		/// Splits the offset from the reference into east and north pulse times through the model
		/// (offset = tE * east + tN * north), scales them by CorrGain and sends them.
		/// </summary>
		private string Guide(double x, double y)
		{
			double dx = RefX - x, dy = RefY - y;
			DifPix = Math.Sqrt(dx * dx + dy * dy);
			double flip = RevUD ? -1 : 1;
			double ex = eastX, ey = flip * eastY, nx = northX, ny = flip * northY;
			double det = ex * ny - ey * nx;
			double tE = CorrGain * (dx * ny - dy * nx) / det;
			double tN = CorrGain * (ex * dy - ey * dx) / det;
			int msE = Pulse(tE), msN = Pulse(tN);
			if(msE > 0)
				TheScope.Slew(tE > 0 ? Autostar.Direction.East : Autostar.Direction.West, GuideSpeed, msE);
			if(msN > 0)
				TheScope.Slew(tN > 0 ? Autostar.Direction.North : Autostar.Direction.South, GuideSpeed, msN);
			return string.Format("{0} off {1:F1} px\n{2} {3} ms\n{4} {5} ms", TheScope.DoesGuide ? "Guiding" : "Tracking", DifPix,
				tE > 0 ? "E" : "W", msE, tN > 0 ? "N" : "S", msN);
		}

		/// <summary>Milliseconds of a pulse, at most MaxPulse; 0 sends nothing.</summary>
		private static int Pulse(double seconds)
		{
			return (int)Math.Round(Math.Min(Math.Abs(seconds), MaxPulse) * 1000);
		}

		private void Status(string status)
		{
			if(OnStatus != null)
				OnStatus(status);
		}
	}
}
