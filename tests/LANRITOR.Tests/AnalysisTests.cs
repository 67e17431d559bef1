using System;
using System.Reflection;
using System.Windows.Forms;
using Valvinex.Controls;
using Valvinex.Imager;
using Valvinex.Imaging;
using Xunit;

namespace LANRITOR.Tests
{
	public class AnalysisTests
	{
		/// <summary>A 16-bit frame of sky with a round spot (dark when amplitude is negative) and a little noise.</summary>
		private static ValvinexImage Spot(double cx, double cy, double sigma, double amplitude, int seed = 1)
		{
			Random random = new Random(seed);
			ValvinexImage image = new ValvinexImage(200, 150, 1, 65535);
			for (int y = 0; y < 150; y++)
				for (int x = 0; x < 200; x++)
				{
					double d2 = (x - cx) * (x - cx) + (y - cy) * (y - cy);
					image.Planes[0][y * 200 + x] = (float)(1000 + amplitude * Math.Exp(-d2 / (2 * sigma * sigma)) + 10 * (random.NextDouble() - 0.5));
				}
			return image;
		}

		private static void Near(double expected, double actual)
		{
			Assert.InRange(actual, expected - 0.2, expected + 0.2);
		}

		private static MouseEventArgs At(int x, int y)
		{
			return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
		}

		/// <summary>
		/// A box dragged round a star in the Live tab follows it from frame to frame, and a click
		/// clears it.
		/// </summary>
		[Fact]
		public void DraggedBoxFollowsTheStarAndAClickClearsIt()
		{
			ImageManagerControl man = new ImageManagerControl();
			FileImager imager = new FileImager();
			man.TheImager = imager;
			PropertyInfo current = typeof(AImager).GetProperty("CurrentImage");
			Action<ValvinexImage> frame = image =>
			{
				current.SetValue(imager, image);
				man.ImageHandler(imager, new ImageEventArgs(image));
			};

			frame(Spot(60.3, 50.6, 2, 20000));
			man.MainWindowMouseDown(null, At(45, 38));
			man.MainWindowMouseMove(null, At(60, 50));
			man.MainWindowMouseMove(null, At(75, 66));
			man.MainWindowMouseUp(null, At(75, 66));
			Assert.NotNull(man.MainROI);
			Near(60.3, man.Cent.XCentroid);
			Near(50.6, man.Cent.YCentroid);
			Assert.True(man.Cent.Quality > 80, "quality " + man.Cent.Quality);

			frame(Spot(68.2, 55.1, 2, 20000, 2));
			Near(68.2, man.Cent.XCentroid);
			Near(55.1, man.Cent.YCentroid);
			Assert.InRange(man.MainROI.XCent, 67, 69);
			Assert.InRange(man.MainROI.YCent, 54, 56);

			// While the box is locked, a press does not start another.
			man.dontTouch = true;
			man.MainWindowMouseDown(null, At(5, 5));
			man.MainWindowMouseUp(null, At(5, 5));
			Assert.NotNull(man.MainROI);
			man.dontTouch = false;
			man.MainWindowMouseDown(null, At(5, 5));
			man.MainWindowMouseUp(null, At(5, 5));
			Assert.Null(man.MainROI);
			Assert.Null(man.Cent);
		}

		[Fact]
		public void CentroidRatesSpotsAndFindsDarkOnes()
		{
			ROI box = new ROI(40, 30, 80, 70, 200, 150);
			Centroid cent = new Centroid();
			ValvinexImage star = Spot(61.4, 48.7, 2, 20000);
			cent.ProcessImage(ref star, box);
			Near(61.4, cent.XCentroid);
			Near(48.7, cent.YCentroid);
			int sharp = cent.Quality;

			ValvinexImage flat = Spot(0, 0, 1, 0);
			cent.ProcessImage(ref flat, box);
			Assert.True(cent.Quality < 30 && sharp > 80, "star " + sharp + ", flat " + cent.Quality);

			ValvinexImage hole = Spot(57.5, 52.2, 4, -800);
			cent.ProcessImage(ref hole, box);
			Assert.True(Math.Abs(cent.XCentroid - 57.5) > 1, "a bright centroid does not find the hole");
			cent.Inverse = true;
			cent.ProcessImage(ref hole, box);
			Near(57.5, cent.XCentroid);
			Near(52.2, cent.YCentroid);
			Assert.True(cent.Quality > 50, "dark quality " + cent.Quality);
		}

		[Fact]
		public void HistogramCountsAndBounds()
		{
			// Colour pixels count at their rounded luminance; values past the range go to the end bins.
			ValvinexImage image = new ValvinexImage(4, 1, 3, 255);
			float[][] rgb = { new float[] { 100, 10, 300, 10 }, new float[] { 100, 20, 300, 20 }, new float[] { 100, 35, -5, 35 } };
			for (int p = 0; p < 3; p++)
				rgb[p].CopyTo(image.Planes[p], 0);
			Histogram histogram = new Histogram();
			histogram.ProcessImage(ref image, null);
			Assert.Equal(256, histogram.MonoTable.Length);
			Assert.Equal(1, histogram.MonoTable[100]);
			Assert.Equal(2, histogram.MonoTable[19]);   // 0.299 * 10 + 0.587 * 20 + 0.114 * 35 = 18.7
			Assert.Equal(1, histogram.MonoTable[255]);
			Assert.Equal(19, histogram.MinMonoTableValue);
			Assert.Equal(255, histogram.MaxMonoTableValue);
			Assert.Equal(2, histogram.MaxSlotValue);
		}

		/// <summary>
		/// Auto Contrast in the histogram panel clips the darkest and brightest pixels by the counts
		/// of each level: on a ramp of 40 pixels a level, level 1 clips 100 (3 levels) and level 10
		/// a twentieth of the image, 512 (13 levels), at each end.
		/// </summary>
		[Fact]
		public void AutoContrastStretchesByTheHistogram()
		{
			ValvinexImage ramp = new ValvinexImage(256, 40, 1, 255);
			for (int i = 0; i < ramp.Planes[0].Length; i++)
				ramp.Planes[0][i] = i % 256;
			HistogramDisplay display = new HistogramDisplay();
			display.InitProcess();
			display.AutoStretch = true;
			display.ProcessImage(ref ramp, null);
			Assert.Equal(new[] { 3, 253 }, new[] { ramp.LoStretch, ramp.HiStretch });
			display.AutoStretchValue = 10;
			Assert.Equal(new[] { 13, 243 }, new[] { ramp.LoStretch, ramp.HiStretch });
		}

		/// <summary>
		/// The Magic Eye Focus reading rises step by step as one star, bright or faint, goes from
		/// well out of focus to sharp, and Max keeps the sharpest frame once the star blurs again.
		/// </summary>
		[Fact]
		public void FocusReadingRisesWithSharpnessAndMaxMarksTheSharpest()
		{
			ROI box = new ROI(80, 55, 120, 95, 200, 150);
			foreach (double light in new[] { 2e6, 5e3 })
				using (Form form = new Form())
				{
					FocusDisplay display = new FocusDisplay();
					form.Controls.Add(display);
					form.Show();
					Func<double, string> shown = sigma =>
					{
						ValvinexImage frame = Spot(100.3, 75.6, sigma, light / (2 * Math.PI * sigma * sigma));
						display.ProcessImage(ref frame, box);
						display.Refresh();
						return Priv.Get<Label>(display, "FocusValue").Text;
					};
					double[] readings = { double.Parse(shown(5)), double.Parse(shown(2.75)), double.Parse(shown(1)) };
					Assert.True(readings[0] < readings[1] && readings[1] < readings[2], light + ": " + string.Join(", ", readings));
					// The panel writes Max before it takes the frame's drop, so it shows from the next frame on.
					shown(2.75);
					shown(2.75);
					Assert.Equal(readings[2].ToString("F2"), Priv.Get<Label>(display, "FocusMax").Text);
				}

			Focus focus = new Focus();
			ValvinexImage sharp = Spot(100, 75, 1.5, 20000), flat = Spot(0, 0, 1, 0);
			focus.ProcessImage(ref sharp, null);
			double first = focus.FocusValue;
			focus.ProcessImage(ref flat, box);
			Assert.Equal(0, focus.FocusValue);
			Assert.Equal(first / 2, focus.AvgFocusValue, 6);
		}

		[Fact]
		public void RoiKeepsInsideTheImage()
		{
			// Corners given either way round, reaching past the edges.
			ROI roi = new ROI(120, 90, -10, 20, 100, 80);
			Assert.Equal(new[] { 0, 20, 100, 60 }, new[] { roi.XMin, roi.YMin, roi.XSize, roi.YSize });

			roi = new ROI(10, 10, 30, 40, 100, 80);
			roi.MoveTo(95, 2);
			Assert.Equal(new[] { 80, 0, 100, 30 }, new[] { roi.XMin, roi.YMin, roi.XMax, roi.YMax });
			roi.MoveTo(50, 40);
			Assert.Equal(new[] { 50, 40 }, new[] { roi.XCent, roi.YCent });
			Assert.True(roi.IsWithin(40, 25) && !roi.IsWithin(60, 40));
			Assert.Equal("40,25 20x30", roi.ToString());
		}

		[Fact]
		public void StatsOfABox()
		{
			ValvinexImage image = new ValvinexImage(10, 10, 1, 255);
			for (int i = 0; i < 100; i++)
				image.Planes[0][i] = 200;
			// The box holds 2, 4, 4, 4, 5, 5, 7, 9: mean 5, standard deviation 2.
			float[] box = { 2, 4, 4, 4, 5, 5, 7, 9 };
			for (int i = 0; i < 8; i++)
				image.Planes[0][(3 + i / 4) * 10 + 2 + i % 4] = box[i];
			Stats stats = new Stats();
			stats.ProcessImage(ref image, new ROI(2, 3, 6, 5, 10, 10));
			Assert.Equal(new[] { 2, 9 }, new[] { stats.MinValue, stats.MaxValue });
			Assert.Equal(5.0, stats.Avg, 6);
			Assert.Equal(2.0, stats.StdDev, 6);

			// The statistics panel shows the centroid of the star in its box.
			StatsDisplay display = new StatsDisplay();
			ValvinexImage spot = Spot(60.3, 50.6, 2, 20000);
			display.ProcessImage(ref spot, new ROI(45, 38, 75, 66, 200, 150));
			string text = Priv.Get<TextBox>(display, "dataText").Text;
			Near(60.3, double.Parse(System.Text.RegularExpressions.Regex.Match(text, @"X Cent\t([\d.]+)").Groups[1].Value));
			Near(50.6, double.Parse(System.Text.RegularExpressions.Regex.Match(text, @"Y Cent\t([\d.]+)").Groups[1].Value));
		}
	}
}
