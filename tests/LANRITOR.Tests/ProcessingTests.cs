/*
 * Tests the file imager and the processing chain: star alignment and averaging (ShftAndComb),
 * kernel filters, drizzle, the continuous saver and the image manager's drop handling. Most checks
 * build synthetic star frames with Stars, then locate a star in the result with Measure inside a
 * Box, or read its peak with Max. The constructor records the user settings the tests change and
 * points the image folder at a fresh temporary folder; Dispose writes them back through a new
 * UserSettings and deletes the folder. Settings set on one UserSettings instance are seen by the
 * code under test, so every test relies on that restore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Valvinex;
using Valvinex.Imager;
using Valvinex.Imaging;
using Xunit;

namespace LANRITOR.Tests
{
	/// <summary>The file imager and the processing chain: align and combine, filters, drizzle, saving.</summary>
	public class ProcessingTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance per test, so each test gets its own folder.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "proc-" + Guid.NewGuid().ToString("N"));
		private readonly string oldImageDir, oldTimeLaps, oldObjectName;
		private readonly int oldObjectSel;
		private readonly UserSettings.SaveOpType oldSaveType;
		private readonly ValvinexImage.FileType oldFileType;

		public ProcessingTests()
		{
			UserSettings s = new UserSettings();
			oldImageDir = s.ImageDir;
			oldSaveType = s.SaveType;
			oldFileType = s.FileType;
			oldTimeLaps = s.TimeLaps;
			oldObjectName = s.ObjectName;
			oldObjectSel = s.ObjectSel;
			Directory.CreateDirectory(dir);
			s.ImageDir = Path.Combine(dir, "Images");
			// Normal mode is the baseline that ContinSave's first checks expect; other modes are
			// set inside the test that needs them.
			s.SaveType = UserSettings.SaveOpType.NormalOperation;
		}

		public void Dispose()
		{
			UserSettings s = new UserSettings();
			s.ImageDir = oldImageDir;
			s.SaveType = oldSaveType;
			s.FileType = oldFileType;
			s.TimeLaps = oldTimeLaps;
			s.ObjectName = oldObjectName;
			s.ObjectSel = oldObjectSel;
			Directory.Delete(dir, true);
		}

		/// <summary>A 16-bit frame with Gaussian stars (x, y, peak) on a background of 100, with a little noise.</summary>
		private static ValvinexImage Stars(int w, int h, int seed, params double[] stars)
		{
			// Background 100 plus uniform noise in [0, 4); each star adds peak * exp(-r²/4.5), a
			// Gaussian with sigma 1.5, so a pixel one step from the centre gets about 0.80 of the
			// peak.
			ValvinexImage img = new ValvinexImage(w, h, 1, 65535);
			// A fixed seed makes every frame reproducible, while different seeds give frames
			// different noise.
			Random r = new Random(seed);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					double v = 100 + r.NextDouble() * 4;
					for (int s = 0; s < stars.Length; s += 3)
					{
						double dx = x - stars[s], dy = y - stars[s + 1];
						v += stars[s + 2] * Math.Exp(-(dx * dx + dy * dy) / (2 * 1.5 * 1.5));
					}
					img.Planes[0][y * w + x] = (float)v;
				}
			return img;
		}

		private static Centroid Measure(ValvinexImage img, ROI roi)
		{
			Centroid c = new Centroid();
			// The image is passed by ref from a local copy, so a processor that replaces or clears
			// it cannot change the caller's reference.
			c.ProcessImage(ref img, roi);
			return c;
		}

		private static ROI Box(double x, double y, int half, ValvinexImage img)
		{
			// Coordinates are truncated and the box spans ±half around them: Box(20, 14, 6, img)
			// gives corners (14, 8) and (26, 20).
			return new ROI((int)x - half, (int)y - half, (int)x + half, (int)y + half, img.Width, img.Height);
		}

		private static float Max(ValvinexImage img)
		{
			// Starting at 0 is fine here because every synthetic frame has a background of at
			// least 100.
			float m = 0;
			foreach (float v in img.Planes[0])
				m = Math.Max(m, v);
			return m;
		}

		[Fact]
		public void DeepSkyRunOnShiftedFilesEndsByItselfWithTheAlignedAverageSavedUnderTheTabName()
		{
			new UserSettings().FileType = ValvinexImage.FileType.float32;
			string[] files = new string[8];
			for (int k = 0; k < files.Length; k++)
			{
				files[k] = Path.Combine(dir, "f" + k + ".fit");
				// Star 1 moves 1.5 px right and 0.5 px down per file (20,14 → 30.5,17.5 by file
				// 7), and star 2 moves the same way.
				Stars(64, 48, k, 20 + 1.5 * k, 14 + 0.5 * k, 3000, 44 + 1.5 * k, 30 + 0.5 * k, 1500)
					.SaveToFile(files[k], ValvinexImage.FileType.float32);
			}

			FileImager imager = new FileImager();
			ImageManagerControl manager = new ImageManagerControl();
			FileImagerControl control = new FileImagerControl();
			control.TheImager = imager;
			control.TheManager = manager;
			manager.TheImager = imager;
			manager.Images = new Crownwood.DotNetMagic.Controls.TabControl();
			using Form form = new Form();
			form.Controls.Add(control);
			form.Show();
			ListView list = Priv.Get<ListView>(control, "fileListView");
			foreach (string f in files)
				list.Items.Add(new ListViewItem(f));
			Button start = Priv.Get<Button>(control, "StartStopButton");
			ComboBox process = Priv.Get<ComboBox>(control, "ImageProcessComboBox");
			process.SelectedIndex = 4;    // Deep Sky
			// Clearing the process list for another object leaves none selected.
			Priv.Get<ListBox>(control, "ImageProcListBox").SelectedIndex = -1;
			// The object name becomes the saved file and tab name plus a three-digit number,
			// checked below as "Deep Sky001".
			Priv.Get<TextBox>(control, "ObjNameTextBox").Text = "Deep Sky";
			List<int> barThreads = new List<int>();
			// Records the thread of every repaint of the busy bar, to prove that the run never
			// touches it from its worker.
			Priv.Get<ProgressBar>(control, "busyProgressBar").Invalidated += (o, e) => barThreads.Add(Thread.CurrentThread.ManagedThreadId);

			Priv.Click(control, "StartStopButton_Click");
			Assert.Equal("Stop", start.Text);
			// The end of the run enables the process list again, after the chain is disposed.
			Ui.PumpUntil(() => process.Enabled, 15);
			// Waiting on the button text as well ensures that the UI has fully left the running
			// state before the asserts.
			Ui.PumpUntil(() => start.Text == "Start", 5);
			// The busy bar moves while the run goes, only ever on the panel's thread.
			Assert.NotEmpty(barThreads);
			// The test thread created the control, so every repaint must come from it.
			Assert.All(barThreads, t => Assert.Equal(Thread.CurrentThread.ManagedThreadId, t));

			// Settle 5 of 8 frames, so 3 are combined; the tab and the file carry one name.
			Assert.StartsWith("3 Images", Priv.Get<Label>(control, "numImagesStatusLabel").Text);
			string name = Priv.Get<Crownwood.DotNetMagic.Controls.TabPage>(manager, "CurrentImageTab").Title;
			Assert.Equal("Deep Sky001", name);
			// The settings' image folder and the float32 type decide where the result is and its
			// .fit extension.
			ValvinexImage saved = new ValvinexImage(Path.Combine(dir, "Images", name + ".fit"));
			// Although the combined frames had the star near (27.5, 16.5) and later, the result
			// must have it at its first-file place (20, 14).
			Centroid c = Measure(saved, Box(20, 14, 6, saved));
			Assert.InRange(c.XCentroid, 19.8, 20.2);
			Assert.InRange(c.YCentroid, 13.8, 14.2);
			// A peak near 3000 + 100 shows that the three frames were shifted onto each other;
			// averaging them unshifted would spread the star and lower the peak.
			Assert.InRange(Max(saved), 2600, 3300);     // one sharp star, not three smeared ones
		}

		/// <summary>Ends the chain for every frame, as a process may.</summary>
		private class DropAll : IImageProcessable
		{
			/// <summary>
			/// Empty accessors drop every subscription, so the manager can wire the events without
			/// anything firing.
			/// </summary>
			public event RedisplayImageHandler OnRedisplay { add { } remove { } }
			public event ProcessingCompleteHandler OnProcessComplete { add { } remove { } }
			public event AImager.StatusHandler OnStatus { add { } remove { } }
			public ValvinexImage LastImage { get { return null; } }
			public int InitProcess() { return 0; }
			/// <summary>
			/// Setting the frame to null is how a processor ends the chain for that frame.
			/// </summary>
			public void ProcessImage(ref ValvinexImage image, ROI roi) { image = null; }
		}

		[Fact]
		public void AFrameThatAPreProcessorDropsWhileAnImageIsTakenIsLeftOut()
		{
			FileImager imager = new FileImager();
			ImageManagerControl manager = new ImageManagerControl();
			manager.TheImager = imager;
			manager.Images = new Crownwood.DotNetMagic.Controls.TabControl();
			// A saver runs after the pre-processor, so a dropped frame must not reach it or the
			// display.
			manager.TakeImageProcessorList = new System.Collections.ArrayList { new ContinSave("drop", ValvinexImage.FileType.float32, true) };
			manager.CreateImageTab("drop", null);
			manager.preProcAdd(new DropAll());
			ValvinexImage frame = Stars(40, 30, 0, 20, 15, 2000);
			// The imager's current frame is set as a real capture would, before the manager's
			// handler is called directly.
			typeof(AImager).GetProperty("CurrentImage").SetValue(imager, frame);
			manager.ImageHandler(imager, new ImageEventArgs(frame));
			// The tab was created without an image and the only frame was dropped, so nothing is
			// ever drawn.
			Assert.Null(manager.CurrentPictureBox.Image);
		}

		[Fact]
		public void FileImagerSendsEachReadableFileThenOneEmptyFrameWithLiveOff()
		{
			string good = Path.Combine(dir, "a.fit"), bad = Path.Combine(dir, "b.fit");
			Stars(16, 12, 0, 8, 6, 1000).SaveToFile(good, ValvinexImage.FileType.float32);
			File.WriteAllText(bad, "not an image");
			FileImager imager = new FileImager();
			List<string> seen = new List<string>();
			ManualResetEvent end = new ManualResetEvent(false);
			imager.OnNewImage += (s, e) =>
			{
				// Each event records the file name, or "end" for the null frame, with whether the
				// imager still reports live.
				seen.Add((e.theImage == null ? "end" : imager.CurrentImageName) + (imager.Live ? " live" : ""));
				if (e.theImage == null)
					end.Set();
			};
			imager.FileList = new string[] { good, bad, good };
			imager.BeginImaging(true);
			Assert.True(end.WaitOne(5000));
			// The unreadable middle file yields no event, the good file is sent twice, and only
			// the closing null frame arrives with Live off.
			Assert.Equal(new[] { "a.fit live", "a.fit live", "end" }, seen);
		}

		[Fact]
		public void ShftAndCombRatesSettlesDropsPoorFramesAndStartsAgainOnInit()
		{
			ShftAndComb sac = new ShftAndComb();
			sac.Settle = 2;
			sac.Quality = 50;
			int status = 0;
			// Counts status reports; one is expected per frame processed.
			sac.OnStatus += s => status++;
			Assert.Equal(0, sac.InitProcess());
			Assert.Equal(2, sac.SettleCnt);

			// The settling frames are rated only and pass on as they are.
			for (int k = 0; k < 2; k++)
			{
				ValvinexImage f = Stars(40, 30, k, 20, 15, 2000), f0 = f;
				sac.ProcessImage(ref f, null);
				// While settling, the very same frame object comes back.
				Assert.Same(f0, f);
			}
			Assert.Equal(0, sac.SettleCnt);
			Assert.Equal(0, sac.ImageCount);

			// A frame far below the best seen is dropped; a good one joins the average.
			ValvinexImage poor = Stars(40, 30, 5);
			sac.ProcessImage(ref poor, null);
			Assert.Null(poor);
			// Below the Quality threshold of 50, so the frame is set to null.
			Assert.InRange(sac.IQual, 0, 49);
			Assert.Equal(0, sac.ImageCount);
			ValvinexImage good = Stars(40, 30, 6, 20, 15, 2000), good0 = good;
			sac.ProcessImage(ref good, null);
			// An accepted frame is replaced by the running average, a new image object.
			Assert.NotSame(good0, good);
			Assert.InRange(sac.IQual, 90, 100);
			Assert.Equal(1, sac.ImageCount);

			// Rating only: the frame passes on uncombined.
			sac.EvalOnly = true;
			ValvinexImage e = Stars(40, 30, 7, 20, 15, 2000), e0 = e;
			sac.ProcessImage(ref e, null);
			Assert.Same(e0, e);
			Assert.Equal(1, sac.ImageCount);
			// Two settling frames, the poor one, the good one and the rated-only one give five
			// reports.
			Assert.Equal(5, status);

			// InitProcess clears the average and restores the settle count for a new run.
			sac.InitProcess();
			Assert.Equal(0, sac.ImageCount);
			Assert.Equal(2, sac.SettleCnt);
		}

		[Fact]
		public void ShftAndCombTracksABoxedStarAcrossTheFrameAndStacksItWhereItFirstWas()
		{
			ValvinexImage first = Stars(60, 40, 0, 12.3, 20.6, 3000);
			// The box spans (7, 16) to (17, 26), around the star's first place at (12.3, 20.6).
			ShftAndComb sac = new ShftAndComb(Box(12, 21, 5, first));
			sac.Track = true;
			sac.InitProcess();
			ValvinexImage avg = null;
			for (int k = 0; k < 6; k++)
			{
				// The star moves 6 px a frame, more than the box's half width.
				avg = k == 0 ? first : Stars(60, 40, k, 12.3 + 6 * k, 20.6 - 0.4 * k, 3000);
				// avg is passed by ref and after the last call holds the running average.
				sac.ProcessImage(ref avg, null);
			}
			Assert.Equal(6, sac.ImageCount);
			Centroid c = Measure(avg, Box(12, 21, 5, avg));
			Assert.InRange(c.XCentroid, 12.1, 12.5);
			Assert.InRange(c.YCentroid, 20.4, 20.8);
			// A peak near 3000 means the six copies were stacked on one place, not spread along
			// the track.
			Assert.InRange(Max(avg), 2600, 3200);
		}

		[Fact]
		public void EachKernelOnAnImpulseAndEeeCancelOnAlternatingLines()
		{
			// Background 100 with 64 more at (4, 4): value at (4 + dx, 4 + dy) for (0,0), (1,0), (1,1), (2,0).
			var expected = new Dictionary<KernelFilter.filterType, float[]>
			{
				{ KernelFilter.filterType.Gaussian, new float[] { 109, 106, 104, 101.5f } },
				{ KernelFilter.filterType.Low, new float[] { 100 + 64 / 9f, 100 + 64 / 9f, 100 + 64 / 9f, 100 } },
				{ KernelFilter.filterType.LowDebayerFilter, new float[] { 116, 108, 104, 100 } },
				{ KernelFilter.filterType.High, new float[] { 676, 36, 36, 100 } },
				{ KernelFilter.filterType.Sharpen, new float[] { 420, 36, 100, 100 } },
				{ KernelFilter.filterType.Sketch, new float[] { 512, 64, 64, 0 } },
				{ KernelFilter.filterType.EeeCancel, new float[] { 132, 100, 100, 100 } },
			};
			foreach (var kv in expected)
			{
				// src keeps the input reference to check the filter writes a new image instead of
				// changing the one given.
				ValvinexImage img = new ValvinexImage(9, 9, 1, 1000), src = img;
				for (int i = 0; i < 81; i++)
					img.Planes[0][i] = 100;
				img.Planes[0][40] = 164;
				new KernelFilter(kv.Key, 0).ProcessImage(ref img, null);
				float[] p = img.Planes[0];
				Assert.True(Math.Abs(p[40] - kv.Value[0]) < 0.01, kv.Key + " centre " + p[40]);
				Assert.True(Math.Abs(p[41] - kv.Value[1]) < 0.01, kv.Key + " side " + p[41]);
				Assert.True(Math.Abs(p[50] - kv.Value[2]) < 0.01, kv.Key + " diagonal " + p[50]);
				Assert.True(Math.Abs(p[42] - kv.Value[3]) < 0.01, kv.Key + " two away " + p[42]);
				Assert.Equal(164, src.Planes[0][40]);     // the frame given is left as it was
			}

			ValvinexImage lines = new ValvinexImage(6, 6, 1, 255);
			for (int i = 0; i < 36; i++)
				lines.Planes[0][i] = (i / 6) % 2 == 0 ? 100 : 200;
			// EeeCancel's impulse response shows a centre weight of 0.5 (132 = 100 + 0.5 × 64);
			// every inner row comes out 150 only if the other half of the weight falls on the
			// neighbouring rows: 0.5 × 100 + 0.5 × 200.
			new KernelFilter(KernelFilter.filterType.EeeCancel, 0).ProcessImage(ref lines, null);
			// Only rows 1 to 4 are checked; the top and bottom rows lack a neighbour on one side.
			for (int i = 6; i < 30; i++)
				Assert.Equal(150, lines.Planes[0][i]);

			// BookKeeping passes the frame on; a delay leaves the first frames alone.
			ValvinexImage frame = new ValvinexImage(5, 5, 1, 255), frame0 = frame;
			new KernelFilter(KernelFilter.filterType.BookKeeping, 0).ProcessImage(ref frame, null);
			Assert.Same(frame0, frame);
			// With a delay of 2, the first two frames after each InitProcess pass unchanged and
			// the third is filtered; the second round shows InitProcess restarts that count.
			KernelFilter delayed = new KernelFilter(KernelFilter.filterType.Low, 2);
			for (int round = 0; round < 2; round++)
			{
				delayed.InitProcess();
				for (int k = 1; k <= 3; k++)
				{
					frame = frame0;
					delayed.ProcessImage(ref frame, null);
					Assert.Equal(k <= 2, ReferenceEquals(frame, frame0));
				}
			}
		}

		[Fact]
		public void DrizzleGrowsTheCanvasAlignsTurnsBackAndCompletesWhenFramesLeaveIt()
		{
			Drizzle d = new Drizzle();
			d.Scale = 0.5;
			d.MosaicScale = 1.5;
			d.PixFrac = 0.7;
			d.Settle = 0;
			ValvinexImage f = Stars(40, 30, 0, 20, 15, 3000);
			d.Roi = Box(20, 15, 5, f);
			d.InitProcess();
			d.ProcessImage(ref f, null);
			ValvinexImage g = Stars(40, 30, 1, 23, 17, 3000);
			d.ProcessImage(ref g, null);
			// The canvas is 40 × 1.5 / 0.5 = 120 wide and 30 × 1.5 / 0.5 = 90 high.
			Assert.Equal(120, g.Width);
			Assert.Equal(90, g.Height);
			Assert.Equal(2, d.ImageCount);
			// Input pixel x lands on output (x + 0.5 + 10) / 0.5 - 0.5.
			Centroid c = Measure(g, Box(60, 45, 8, g));
			Assert.InRange(c.XCentroid, 60.2, 60.8);
			Assert.InRange(c.YCentroid, 45.2, 45.8);

			// A field turned by 12 degrees about the first star is turned back on the second.
			d = new Drizzle();
			d.Settle = 0;
			double a = 12 * Math.PI / 180;
			f = Stars(60, 60, 0, 20, 20, 3000, 44, 20, 3000);
			// The second star sits 24 px from the first, turned by 12 degrees to about (43.5,
			// 25.0).
			g = Stars(60, 60, 1, 20, 20, 3000, 20 + 24 * Math.Cos(a), 20 + 24 * Math.Sin(a), 3000);
			d.Roi = Box(20, 20, 5, f);
			// The second box spans (37, 13) to (51, 27), wide enough to hold the turned star.
			d.Roi2 = Box(44, 20, 7, f);
			d.InitProcess();
			d.ProcessImage(ref f, null);
			d.ProcessImage(ref g, null);
			c = Measure(g, Box(44, 20, 5, g));
			Assert.InRange(c.XCentroid, 43.6, 44.4);
			Assert.InRange(c.YCentroid, 19.6, 20.4);

			// Once a frame's middle would fall off the canvas nothing more can be placed.
			d = new Drizzle();
			d.Settle = 0;
			int complete = 0;
			d.OnProcessComplete += (s, e) => complete++;
			// The star jumps from x = 3 to x = 36 on a 40-wide frame, so aligning the second frame
			// on it pushes that frame off the canvas.
			f = Stars(40, 30, 0, 3, 15, 3000);
			g = Stars(40, 30, 1, 36, 15, 3000);
			d.InitProcess();
			d.ProcessImage(ref f, null);
			d.ProcessImage(ref g, null);
			// The frame that could not be placed is dropped, completion is reported once and only
			// the first frame counts.
			Assert.Null(g);
			Assert.Equal(1, complete);
			Assert.Equal(1, d.ImageCount);
		}

		private static int Count(string folder)
		{
			// A folder that was never created counts as empty.
			return Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;
		}

		[Fact]
		public void ContinSaveModesWriteWhatTheSaveDialogSays()
		{
			UserSettings s = new UserSettings();
			string m42 = Path.Combine(dir, "Images", "M42");
			ValvinexImage img = Stars(16, 12, 0, 8, 6, 1000);

			// Normal: the last frame, once, at the end, in the object name's sub-folder.
			ContinSave normal = new ContinSave("M42\\Deep Sky", ValvinexImage.FileType.PNG, true);
			Assert.Equal("Deep Sky001", normal.FileName);
			for (int k = 0; k < 3; k++)
				normal.ProcessImage(ref img, null);
			// Normal mode writes nothing per frame; the single save happens in Dispose.
			Assert.Equal(0, Count(m42));
			normal.Dispose();
			Assert.True(File.Exists(Path.Combine(m42, "Deep Sky001.png")));
			// A forward slash also splits the sub-folder, and the number skips the existing 001.
			ContinSave next = new ContinSave("M42/Deep Sky", ValvinexImage.FileType.PNG, true);
			Assert.Equal("Deep Sky002", next.FileName);
			next.Dispose();

			// The raw and uncombined modes save the final result as Normal does, under the number
			// it was given, while the camera's raw saver of the same name takes the next ones.
			s.SaveType = UserSettings.SaveOpType.SaveRawImages;
			ContinSave raw = new ContinSave("M42\\Deep Sky", ValvinexImage.FileType.PNG, true);
			ContinSave rawFrames = new ContinSave("M42\\Deep Sky", ValvinexImage.FileType.PNG, false);
			for (int k = 0; k < 2; k++)
			{
				rawFrames.ProcessImage(ref img, null);
				raw.ProcessImage(ref img, null);
			}
			raw.Dispose();
			Assert.Equal("Deep Sky002", raw.FileName);
			Assert.Equal("Deep Sky004", rawFrames.FileName);
			Assert.Equal(4, Count(m42));

			// Every frame: composite mode, and any saver that is not final.
			s.SaveType = UserSettings.SaveOpType.SaveCompositeImages;
			ContinSave all = new ContinSave("M42\\Deep Sky", ValvinexImage.FileType.PNG, true);
			s.SaveType = UserSettings.SaveOpType.NormalOperation;
			// Without a sub-folder, the three int16 files go straight into the image folder; Count
			// there ignores the sub-folders.
			ContinSave notFinal = new ContinSave("Raw", ValvinexImage.FileType.int16, false);
			for (int k = 0; k < 3; k++)
			{
				all.ProcessImage(ref img, null);
				notFinal.ProcessImage(ref img, null);
			}
			all.Dispose();
			notFinal.Dispose();
			Assert.Equal(7, Count(m42));
			// The composite saver writes 005 to 006 to 007, making seven in M42.
			Assert.Equal("Deep Sky007", all.FileName);
			Assert.Equal(3, Count(Path.Combine(dir, "Images")));

			// Time-lapse: no frame time, 1 s wait, 2 s in all, so 2 saves; web cast: one file
			// overwritten every second.
			s.TimeLaps = "0 0 0 0 0 1 0 0 2";
			s.SaveType = UserSettings.SaveOpType.TimeLapse;
			ContinSave lapse = new ContinSave("Lapse\\Moon", ValvinexImage.FileType.BMP, true);
			s.SaveType = UserSettings.SaveOpType.Webcast;
			ContinSave web = new ContinSave("Web\\Cam", ValvinexImage.FileType.BMP, true);
			// The web-cast file has no number, so each write replaces it.
			Assert.Equal("Cam", web.FileName);
			string webFile = Path.Combine(dir, "Images", "Web", "Cam.bmp");
			DateTime firstWrite = DateTime.MinValue;
			// About 2.4 s of frames at 50 ms spacing, enough for two time-lapse saves and repeated
			// web-cast writes.
			for (DateTime end = DateTime.Now.AddSeconds(2.4); DateTime.Now < end; Thread.Sleep(50))
			{
				lapse.ProcessImage(ref img, null);
				web.ProcessImage(ref img, null);
				if (firstWrite == DateTime.MinValue)
					firstWrite = File.GetLastWriteTimeUtc(webFile);
			}
			lapse.Dispose();
			web.Dispose();
			Assert.Equal(2, Count(Path.Combine(dir, "Images", "Lapse")));
			Assert.Equal(1, Count(Path.Combine(dir, "Images", "Web")));
			Assert.True(File.GetLastWriteTimeUtc(webFile) > firstWrite);
		}
	}
}
