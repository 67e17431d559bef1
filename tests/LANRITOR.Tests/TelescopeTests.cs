using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Valvinex.Imaging;
using Valvinex.ScopeConnect;
using Xunit;

namespace LANRITOR.Tests
{
	public class TelescopeTests
	{
		private const double Drift = 0.3;   // px/s in x, as the stand-in cameras' stars drift

		private static TelescopeControl Connected()
		{
			TelescopeControl tc = new TelescopeControl();
			Priv.Click(tc, "ConnectButton_Click");
			Assert.True(tc.TheScope.Connected);
			return tc;
		}

		private static string Status(TelescopeControl tc)
		{
			return Priv.Get<Label>(tc, "StatusBox").Text;
		}

		private static MouseEventArgs Mouse(int x, int y)
		{
			return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
		}

		/// <summary>Pixels a second the stand-in moves on an axis, over a fifth of a second.</summary>
		private static double Rate(Func<double> axis)
		{
			double p0 = axis();
			Stopwatch sw = Stopwatch.StartNew();
			Thread.Sleep(200);
			return (axis() - p0) / sw.Elapsed.TotalSeconds;
		}

		[Fact]
		public void ArrowDragSetsSlewSpeedAndReleaseHalts()
		{
			TelescopeControl tc = Connected();
			Priv.Call(tc, "RightButton_MouseDown", null, Mouse(10, 10));
			Assert.Equal("slew:East@1", Status(tc));
			// Every 5 px dragged beyond the press adds a step: 23 px gives 4.
			Priv.Call(tc, "RightButton_MouseMove", null, Mouse(33, 10));
			Assert.Equal("slew:East@4", Status(tc));
			Assert.InRange(Rate(() => Autostar.EastPixels), 2 * Math.Pow(1.8, 3) * 0.85, 2 * Math.Pow(1.8, 3) * 1.15);
			Priv.Call(tc, "RightButton_MouseMove", null, Mouse(500, 10));
			Assert.Equal("slew:East@9", Status(tc));
			// Dragging back past the press point gives the lowest speed.
			Priv.Call(tc, "RightButton_MouseMove", null, Mouse(0, 10));
			Assert.Equal("slew:East@1", Status(tc));
			Priv.Call(tc, "RightButton_MouseUp", null, Mouse(0, 10));
			Assert.Equal("Halted", Status(tc));
			Assert.Equal(0, Rate(() => Autostar.EastPixels), 3);

			// Up goes north, and its drag counts upward.
			Priv.Call(tc, "UpButton_MouseDown", null, Mouse(10, 10));
			Priv.Call(tc, "UpButton_MouseMove", null, Mouse(10, -2));
			Assert.Equal("slew:North@2", Status(tc));
			Assert.True(Rate(() => Autostar.NorthPixels) > 3);
			Priv.Call(tc, "UpButton_MouseUp", null, Mouse(10, -2));
			Assert.Equal(0, Rate(() => Autostar.NorthPixels), 3);
		}

		[Fact]
		public void TrackHereNeedsTelescopeAndBox()
		{
			TelescopeControl noScope = new TelescopeControl();
			noScope.Cent = new Centroid();
			CheckBox track = Priv.Get<CheckBox>(noScope, "TrackCheckBox");
			track.Checked = true;
			Assert.False(track.Checked);

			TelescopeControl noBox = Connected();
			track = Priv.Get<CheckBox>(noBox, "TrackCheckBox");
			track.Checked = true;
			Assert.False(track.Checked);
			Assert.Equal("Draw a box around a star", Status(noBox));
		}

		/// <summary>
		/// Frames of one star that drifts and moves with the stand-in telescope, fed as
		/// ImageManagerControl does: the box's centroid first (the box following the star), then
		/// the panel as pre-processor.
		/// </summary>
		private class Sky
		{
			private readonly Stopwatch clock = Stopwatch.StartNew();
			private readonly double east0 = Autostar.EastPixels, north0 = Autostar.NorthPixels;
			public readonly ROI Roi = new ROI(35, 35, 55, 55, 100, 100);
			public readonly Centroid Cent = new Centroid();

			public double StarX { get { return 45 + Drift * clock.Elapsed.TotalSeconds - (Autostar.EastPixels - east0); } }
			public double StarY { get { return 45 + (Autostar.NorthPixels - north0); } }

			public void Feed(TelescopeControl tc, double seconds, Func<bool> done = null)
			{
				Stopwatch sw = Stopwatch.StartNew();
				do
				{
					ValvinexImage image = Frame(StarX, StarY);
					Cent.ProcessImage(ref image, Roi);
					if(Roi.IsWithin((int)Cent.XCentroid, (int)Cent.YCentroid))
						Roi.MoveTo((int)Cent.XCentroid, (int)Cent.YCentroid);
					tc.ProcessImage(ref image, Roi);
					Thread.Sleep(30);
				} while(sw.Elapsed.TotalSeconds < seconds && (done == null || !done()));
			}

			private static ValvinexImage Frame(double x, double y)
			{
				ValvinexImage image = new ValvinexImage(100, 100, 1, 65535);
				float[] p = image.Planes[0];
				for(int j = 0; j < 100; j++)
					for(int i = 0; i < 100; i++)
						p[j * 100 + i] = (float)(100 + 5000 * Math.Exp(-((i - x) * (i - x) + (j - y) * (j - y)) / 4.5));
				return image;
			}
		}

		[Fact]
		public void TrackHereCalibratesThenGuidesToTargetUntilStopped()
		{
			TelescopeControl tc = Connected();
			Priv.Get<TextBox>(tc, "focalLengthTextBox").Text = "4000";   // short calibration moves
			Sky sky = new Sky();
			tc.Cent = sky.Cent;
			tc.Roi = sky.Roi;
			sky.Feed(tc, 0);
			CheckBox track = Priv.Get<CheckBox>(tc, "TrackCheckBox");
			Assert.True(track.Enabled);
			double east0 = Autostar.EastPixels, north0 = Autostar.NorthPixels;
			track.Checked = true;
			Assert.Equal("Guiding", track.Text);
			Assert.Equal(45, tc.TargetX, 1);

			sky.Feed(tc, 6, () => tc.AutoTracker.Calibrated);
			Assert.True(tc.AutoTracker.Calibrated);
			Assert.Equal("No Cal", Priv.Get<Button>(tc, "calButton").Text);
			// Calibration ends with the telescope where it began.
			Assert.Equal(east0, Autostar.EastPixels, 1);
			Assert.Equal(north0, Autostar.NorthPixels, 1);

			// Set Target, then a click in the image, moves the reference; guiding brings the star there.
			Priv.Click(tc, "setTargButton_Click");
			Assert.True(tc.SetTarget);
			tc.SetTargetLocation(tc.TargetX + 2, tc.TargetY - 2);
			sky.Feed(tc, 2.5);
			Assert.InRange(tc.TargetDistance, 0, 0.3);
			Assert.Equal(tc.TargetX, sky.StarX, 0);
			Assert.Equal(tc.TargetY, sky.StarY, 0);

			// Unchecking stops guiding and halts: the star is left to drift.
			double targetX = tc.TargetX;
			track.Checked = false;
			Assert.Equal("Guide Here", track.Text);
			double east1 = Autostar.EastPixels, north1 = Autostar.NorthPixels;
			sky.Feed(tc, 0.5);
			Assert.Equal(east1, Autostar.EastPixels, 3);
			Assert.Equal(north1, Autostar.NorthPixels, 3);

			// Track Last resumes at the last reference, without calibrating again.
			Priv.Click(tc, "trackLastButton_Click");
			Assert.True(track.Checked);
			Assert.Equal(targetX, tc.TargetX);
			sky.Feed(tc, 1.5);
			Assert.InRange(tc.TargetDistance, 0, 0.3);
			track.Checked = false;
		}
	}
}
