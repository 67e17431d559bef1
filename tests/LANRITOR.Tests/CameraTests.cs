using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Valvinex;
using Valvinex.Controls;
using Valvinex.Imager;
using Valvinex.Imaging;
using Xunit;

namespace LANRITOR.Tests
{
	public class CameraTests : IDisposable
	{
		/// <summary>
		/// The new Guid in the name gives every test instance its own folder, so tests never share
		/// dark frames or saved images.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "cam-" + Guid.NewGuid().ToString("N"));
		private readonly string oldDarkDir, oldImageDir;

		public CameraTests()
		{
			Directory.CreateDirectory(dir);
			UserSettings s = new UserSettings();
			oldDarkDir = s.DarkDir;
			oldImageDir = s.ImageDir;
			// Both folders point at the same place, so the tests can find darks and saved images
			// with one Directory.GetFiles call.
			s.DarkDir = s.ImageDir = dir;
		}

		public void Dispose()
		{
			UserSettings s = new UserSettings();
			s.DarkDir = oldDarkDir;
			s.ImageDir = oldImageDir;
			Directory.Delete(dir, true);
		}

		/// <summary>Runs a process on a live stand-in camera's frames, as the manager does, until it completes.</summary>
		private static void RunLive(AImager cam, IImageProcessable proc, int timeoutSec)
		{
			ManualResetEvent complete = new ManualResetEvent(false);
			// Each process here is wired to a new camera, so the event is not shared between
			// tests.
			proc.OnProcessComplete += delegate { complete.Set(); };
			cam.OnNewImage += (o, e) =>
			{
				ValvinexImage image = e.theImage;
				// A null region makes the process use the whole frame.
				proc.ProcessImage(ref image, null);
			};
			// InitProcess must return 0 before imaging starts, or the test stops here.
			Assert.Equal(0, proc.InitProcess());
			cam.BeginImaging(true);
			bool done = complete.WaitOne(timeoutSec * 1000);
			// The camera is aborted before the assertion, so a timeout does not leave the live
			// loop running into later tests.
			cam.AbortImaging();
			Assert.True(done, "the process did not complete");
		}

		private static double Median(ValvinexImage image)
		{
			// The pixels are sorted in a copy so the image itself is left unchanged; with 640 by
			// 480 pixels the value at Length / 2 is the upper of the two middle ones.
			float[] v = (float[])image.Planes[0].Clone();
			Array.Sort(v);
			return v[v.Length / 2];
		}

		[Fact]
		public void ClockDisplayStepsBySqrtTwoAndTakeDarksStepsByHalfWithinLimits()
		{
			using (ClockDisplay cd = new ClockDisplay())
			{
				cd.ExpTime = 1;
				// Up multiplies by the square root of two: 1 becomes 1.414, and the next step
				// would reach 2, so MaxExp 1.9 caps it.
				cd.UpButton();
				Assert.Equal(Math.Sqrt(2), cd.ExpTime, 3);
				cd.MaxExp = 1.9;
				cd.UpButton();
				Assert.Equal(1.9, cd.ExpTime, 3);
				cd.MinExp = 1.5;
				// Down from 1.9 would give 1.34, below MinExp 1.5, so the time stops at 1.5.
				cd.DownButton();
				Assert.Equal(1.5, cd.ExpTime, 3);
			}
			ExposureInc inc = new ExposureInc();
			inc.IncVal = 0.5;
			inc.MinExp = 1;
			Assert.Equal(2.0, inc.incExp(1.5), 6);
			// Without the limit, 1.2 - 0.5 would give 0.7; MinExp 1 raises it to 1.0.
			Assert.Equal(1.0, inc.decExp(1.2), 6);
		}

		/// <summary>
		/// A long exposure's countdown shows each second on the display's own thread, and closing the
		/// display while it counts ends the countdown.
		/// </summary>
		[Fact]
		public void CountDownStepsOnTheDisplaysThreadAndEndsWithIt()
		{
			Form form = new Form();
			ClockDisplay cd = new ClockDisplay();
			form.Controls.Add(cd);
			form.Show();
			var shown = new System.Collections.Generic.List<string>();
			var threads = new System.Collections.Generic.List<int>();
			cd.TextChanged += (o, e) => { shown.Add(cd.Text); threads.Add(Thread.CurrentThread.ManagedThreadId); };
			cd.StartCountDown(2.5);
			Ui.PumpUntil(() => shown.Contains("0.0100"), 6);
			// Distinct drops repeats, since the text can be set to the same value more than once
			// while the countdown runs.
			Assert.Equal(new[] { "2.5", "1.5", "0.0", "0.0100" }, shown.Distinct());
			Assert.All(threads, t => Assert.Equal(Thread.CurrentThread.ManagedThreadId, t));

			cd.StartCountDown(30);
			DateTime closed = DateTime.Now;
			form.Dispose();
			Assert.False(Priv.Get<Thread>(cd, "myThread").IsAlive);
			// Closing must end the 30-second countdown within 2.5 s, not let it run on.
			Assert.True((DateTime.Now - closed).TotalSeconds < 2.5);
		}

		[Fact]
		public void TakeDarksSavesOneAverageAtEachStepReplacingTheOldDarkOfThatStepForItsCameraAlone()
		{
			DSI cam = new DSI { Name = "DSI1" };
			ValvinexImage bright = new ValvinexImage(CameraStandIn.FrameWidth, CameraStandIn.FrameHeight, 1, 65535);
			for (int i = 0; i < bright.Planes[0].Length; i++)
				bright.Planes[0][i] = 5000;
			// These bright darks show whether TakeDarks subtracts an old dark from a new one or
			// keeps a file it should replace.
			bright.SaveToFile(cam.DarkFrameFile(0.7), ValvinexImage.FileType.float32);
			bright.SaveToFile(cam.DarkFrameFile(9), ValvinexImage.FileType.float32);

			TakeDarks td = new TakeDarks(cam);
			td.FirstExp = 0.2;
			td.LastExp = 1.3;
			td.NumPerExp = 2;
			// With DeleteExisting false, the 9 s dark is not one of the steps and must survive.
			td.DeleteExisting = false;
			RunLive(cam, td, 30);

			// Steps of 0.5 s from 0.2 give 0.2, 0.7 and 1.2; the next, 1.7, is past LastExp 1.3.
			string[] expected = { cam.DarkFrameFile(0.2), cam.DarkFrameFile(0.7), cam.DarkFrameFile(1.2), cam.DarkFrameFile(9) };
			Assert.Equal(expected.OrderBy(f => f), Directory.GetFiles(dir, "Dark_*").OrderBy(f => f));
			// Bias 100 plus (sky 40 + dark about 4) e-/s at 2 e-/count: the old 0.7 s dark was not
			// subtracted from the new one.
			Assert.InRange(Median(new ValvinexImage(expected[0])), 100 + 22 * 0.2 - 1.5, 100 + 22 * 0.2 + 1.5);
			Assert.InRange(Median(new ValvinexImage(expected[1])), 100 + 22 * 0.7 - 1.5, 100 + 22 * 0.7 + 1.5);
			Assert.InRange(Median(new ValvinexImage(expected[2])), 100 + 22 * 1.2 - 1.5, 100 + 22 * 1.2 + 1.5);

			// A frame of the camera loses its dark; one of another camera (1.5 e-/count) keeps its level.
			Func<CameraStandIn, double> level = c =>
			{
				c.Exposure = 0.2;
				// NewImage is called directly with one frame, so the frame passes through the dark
				// subtraction without a live loop.
				Priv.Call(c, "NewImage", c.Frame(0.2));
				return Median(c.CurrentImage);
			};
			Assert.InRange(level(cam), 0, 1.5);
			// The CMos has no dark of its own, so its level stays at bias plus 44 e-/s times 0.2 s
			// over its gain of 1.5, about 105.9.
			Assert.InRange(level(new CMos { Name = "CMos2" }), 100 + 44 * 0.2 / 1.5 - 1.5, 100 + 44 * 0.2 / 1.5 + 1.5);
		}

		/// <summary>The Take Darks panel: an exposure typed past the other drags it along, for the darks taken too.</summary>
		[Fact]
		public void DarksTakenAreThoseThePanelShowsAfterOneExposureDragsTheOther()
		{
			DSI cam = new DSI { Name = "DSI1" };
			TakeDarks td = new TakeDarks(cam) { FirstExp = 1, LastExp = 1, NumPerExp = 1 };
			using (TakeDarksControl panel = new TakeDarksControl())
			{
				panel.TakeD = td;
				Action<string, string> type = (display, text) =>
				{
					ClockDisplay cd = Priv.Get<ClockDisplay>(panel, display);
					cd.Text = text;
					// An Enter key press commits the typed text, as it would from the keyboard.
					Priv.Call(cd, "OnKeyPress", new KeyPressEventArgs('\r'));
				};
				type("LastExpClockDisplay", "0.5");
				Assert.Equal(0.5, Priv.Get<ClockDisplay>(panel, "FirstExpClockDisplay").ExpTime);
				// Only a 0.5 s dark must appear, which shows the dragged first exposure reached
				// TakeDarks too.
				RunLive(cam, td, 20);
				Assert.Equal(new[] { cam.DarkFrameFile(0.5) }, Directory.GetFiles(dir, "Dark_*"));

				type("FirstExpClockDisplay", "2");
				Assert.Equal(2, Priv.Get<ClockDisplay>(panel, "LastExpClockDisplay").ExpTime);
				Assert.Equal(2, td.LastExp);
			}
		}

		[Fact]
		public void PhotonXferReportsTheCameraGainEvenWhereADarkExists()
		{
			// A dark frame at one of the test's exposures would be subtracted from its frames.
			ValvinexImage bias = new ValvinexImage(CameraStandIn.FrameWidth, CameraStandIn.FrameHeight, 1, 65535);
			for (int i = 0; i < bias.Planes[0].Length; i++)
				bias.Planes[0][i] = 100;
			CMos cam = new CMos();
			// The dark holds the bias level of 100 at 0.6 s, one of the exposures this run may
			// use.
			bias.SaveToFile(cam.DarkFrameFile(0.6), ValvinexImage.FileType.float32);

			PhotonXfer px = new PhotonXfer(cam);
			px.ExpCnt = 5;
			px.LastExp = 1;
			string status = "";
			px.OnStatus += s => status = s;
			RunLive(cam, px, 30);

			Match m = Regex.Match(status, @"Gain ([0-9.]+) e-/count, read noise ([0-9.]+) e-");
			Assert.True(m.Success, status);
			Assert.InRange(double.Parse(m.Groups[1].Value), 1.5 * 0.96, 1.5 * 1.04);
			Assert.InRange(double.Parse(m.Groups[2].Value), 7.0, 9.0);
		}

		/// <summary>
		/// Captures started and stopped over and over on a streaming camera, with the frame in flight
		/// when Start or Stop aborts the camera reaching the manager while the capture's tab changes.
		/// </summary>
		[Fact]
		public void FramesArrivingDuringStartAndStopMeetTheCapturesProcesses()
		{
			UserSettings settings = new UserSettings();
			UserSettings.SaveOpType oldSave = settings.SaveType;
			settings.SaveType = UserSettings.SaveOpType.SaveRawImages;
			try
			{
				using (CameraRig rig = new CameraRig(null))
				{
					Priv.Get<TextBox>(rig.Control, "ObjNameTextBox").Text = "run";
					Ui.PumpUntil(() => rig.Cam.Live && rig.Cam.CurrentImage != null, 10);
					// Every tab change calls NewImage with a frame, so a frame arrives while Start
					// or Stop is switching the capture's tab.
					rig.Manager.Images.SelectionChanged += (s, o, n) => Priv.Call(rig.Cam, "NewImage", rig.Cam.Frame(0.1));
					for (int i = 0; i < 4; i++)
					{
						int saved = Directory.GetFiles(dir, "run*").Length;
						Priv.Click(rig.Control, "StartStopButton_Click");
						// Two new files per cycle show the capture really ran before it is
						// stopped.
						Ui.PumpUntil(() => Directory.GetFiles(dir, "run*").Length >= saved + 2, 10);
						Priv.Click(rig.Control, "StartStopButton_Click");
						Ui.PumpUntil(() => rig.Cam.Live, 10);
					}
				}
			}
			finally
			{
				settings.SaveType = oldSave;
			}
		}

		private class Scope : IScopeTracking
		{
			public string SelectedImagerName { get; set; }
			public event LockTrackRegion OnLockTrackRegion;
			public void SetTargetLocation(double x, double y) { }
			/// <summary>
			/// Lock raises the event directly, so the rig must have subscribed to it first.
			/// </summary>
			public void Lock(bool lockit) { OnLockTrackRegion(lockit); }
		}

		[Fact]
		public void RemoteStartTakesLongExposuresThroughDeepSkySavingRawFramesThenStopGoesLive()
		{
			UserSettings settings = new UserSettings();
			UserSettings.SaveOpType oldSave = settings.SaveType;
			ValvinexImage.FileType oldType = settings.FileType;
			string oldName = settings.ObjectName;
			int oldSel = settings.ObjectSel;
			settings.SaveType = UserSettings.SaveOpType.SaveRawImages;
			settings.FileType = ValvinexImage.FileType.float32;
			// The name matches the rig's camera, so the lock applies to this imager.
			Scope scope = new Scope { SelectedImagerName = "Cam" };
			try
			{
				using (CameraRig rig = new CameraRig(scope))
				{
					DSI cam = rig.Cam;
					ImageManagerControl mgr = rig.Manager;
					ImagerControl ctl = rig.Control;
					ComboBox process = Priv.Get<ComboBox>(ctl, "ImageProcessComboBox");
					process.SelectedItem = process.Items.Cast<object>().First(o => o.ToString() == "Deep Sky");
					Priv.Get<TextBox>(ctl, "ObjNameTextBox").Text = "M31";
					Ui.PumpUntil(() => cam.Live && cam.CurrentImage != null, 10);

					scope.Lock(true);
					Assert.True(mgr.dontTouch);
					Assert.Equal(RemAccess.Status.OK, Ui.Remote(() => ctl.LongExp(0.4)));
					Assert.Equal(RemAccess.Status.OK, Ui.Remote(() => ctl.LongExpEnable(true)));
					int frames = 0;
					cam.OnNewImage += (o, e) => frames++;
					Assert.Equal(RemAccess.Status.OK, Ui.Remote(() => ctl.Start()));
					// LiveExp is refused while the capture runs.
					Assert.Equal(RemAccess.Status.Error, Ui.Remote(() => ctl.LiveExp(1)));
					Ui.PumpUntil(() => Directory.GetFiles(dir, "M31*.fit").Length >= 3, 20);
					Assert.False(cam.Live);
					Assert.Equal(0.4, cam.Exposure);

					Assert.Equal(RemAccess.Status.OK, Ui.Remote(() => ctl.Stop()));
					Assert.True(mgr.dontTouch);
					int taken = frames;
					// Stop must bring the camera back to live at its 0.1 s exposure without
					// freeing the locked box, which stays locked until Lock(false).
					Ui.PumpUntil(() => cam.Live && frames > taken + 2, 10);
					Assert.Equal(0.1, cam.Exposure);
					Assert.True(File.Exists(Path.Combine(dir, "M31001.fit")));
					scope.Lock(false);
					Assert.False(mgr.dontTouch);
				}
			}
			finally
			{
				// These four settings are restored even when an assertion fails, so later tests
				// and the user keep their own values.
				settings.SaveType = oldSave;
				settings.FileType = oldType;
				settings.ObjectName = oldName;
				settings.ObjectSel = oldSel;
			}
		}
	}
}
