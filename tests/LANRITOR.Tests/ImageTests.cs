using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Valvinex;
using Valvinex.Controls;
using Valvinex.Imaging;
using Xunit;

namespace LANRITOR.Tests
{
	/// <summary>
	/// Each test gets a fresh temporary folder; the image settings and the main form's chip number
	/// are put back after it.
	/// </summary>
	public class ImageTests : IDisposable
	{
		private const BindingFlags Statics = BindingFlags.NonPublic | BindingFlags.Static;
		private readonly UserSettings settings = new UserSettings();
		private readonly string oldDir, tmp, dir;
		private readonly ValvinexImage.FileType oldType;

		public ImageTests()
		{
			oldDir = settings.ImageDir;
			oldType = settings.FileType;
			tmp = Path.Combine(Path.GetTempPath(), "img-" + Guid.NewGuid().ToString("N"));
			dir = Path.Combine(tmp, "saved");
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			typeof(LANRITORMainForm).GetField("forceChipNum", Statics).SetValue(null, false);
			settings.ImageDir = oldDir;
			settings.FileType = oldType;
			Directory.Delete(tmp, true);
		}

		/// <summary>The main form as started with a chip number, so no dialog asks for camera names.</summary>
		private static LANRITORMainForm MainForm()
		{
			typeof(LANRITORMainForm).GetField("forceChipNum", Statics).SetValue(null, true);
			typeof(LANRITORMainForm).GetField("chipNum", Statics).SetValue(null, "1");
			return new LANRITORMainForm();
		}

		private static ValvinexImage Ramp(int planes, int max)
		{
			ValvinexImage image = new ValvinexImage(6, 4, planes, max);
			for (int p = 0; p < planes; p++)
				for (int i = 0; i < 24; i++)
					image.Planes[p][i] = (i * 37 + p * 101) % (max + 1);
			return image;
		}

		/// <summary>
		/// File > Save as a user does it: the image is stored under a tab's name, the type comes
		/// from Save Proc... (the settings) and the manager writes into the settings' image folder;
		/// File > Open then reads each file back.
		/// </summary>
		[Fact]
		public void SavedFilesOpenAgainWithTheSamePixels()
		{
			settings.ImageDir = dir;
			ValvinexImage colour = Ramp(3, 255), mono = Ramp(1, 65535);
			colour.Planes[1][5] = 12.25f;
			ImageManagerControl man = new ImageManagerControl();
			man.Images = new Crownwood.DotNetMagic.Controls.TabControl();
			man.CreateImageTab("col", colour);
			man.CreateImageTab("mono", mono);
			// The path the manager saves to; the same string opens it, with or without MONO_IOMAP.
			Func<string, string> saved = name => dir + "\\" + name + ".fit";

			settings.FileType = ValvinexImage.FileType.PNG;
			man.SaveImage("col");
			ValvinexImage png = new ValvinexImage(dir + "\\col.png");
			Assert.Equal(3, png.Planes.Length);
			Assert.Equal(255, png.MaxIntensity);
			Assert.Equal(new float[] { 74, 12, 202 }, new[] { png.Planes[0][2], png.Planes[1][5], png.Planes[2][0] });

			settings.FileType = ValvinexImage.FileType.float32;
			man.SaveImage("col");
			string[] colours = { "col_R", "col_G", "col_B" };
			for (int p = 0; p < 3; p++)
			{
				ValvinexImage plane = new ValvinexImage(saved(colours[p]));
				Assert.Single(plane.Planes);
				Assert.Equal(colour.Planes[p], plane.Planes[0]);
				Assert.Equal(255, plane.MaxIntensity);
			}

			settings.FileType = ValvinexImage.FileType.gray32;
			man.SaveImage("col");
			Assert.Equal(colour.Luminance(), new ValvinexImage(saved("col")).Planes[0]);

			settings.FileType = ValvinexImage.FileType.int16;
			man.SaveImage("mono");
			ValvinexImage back = new ValvinexImage(saved("mono"));
			Assert.Equal(mono.Planes[0], back.Planes[0]);
			Assert.Equal(65535, back.MaxIntensity);
			Assert.Equal(new[] { 6, 4 }, new[] { back.Width, back.Height });
		}

		/// <summary>
		/// File > Open as the main form does it after its dialog: the new tab is drawn with the
		/// stretch the histogram panel shows at once, and File > Save to PNG writes that picture.
		/// </summary>
		[Fact]
		public void AnOpenedImageIsDrawnAndSavedWithItsHistogramsStretch()
		{
			LANRITORMainForm form = MainForm();
			try
			{
				form.Show();
				ValvinexImage opened = new ValvinexImage(300, 200, 1, 65535);
				for (int i = 0; i < opened.Planes[0].Length; i++)
					opened.Planes[0][i] = 1000 + 20 * (i % 300);
				ImageManagerControl[] managers = Priv.Get<ImageManagerControl[]>(form, "allManagers");
				managers[managers.Length - 1].CreateImageTab("ramp", opened);

				HistogramDisplay hist = Priv.Get<HistogramDisplay>(form, "histogramDisplay1");
				Assert.True(hist.LoStretchNum >= 1000 && hist.HiStretchNum <= 6980, hist.LoStretchNum + " / " + hist.HiStretchNum);
				ValvinexImage expected = new ValvinexImage(opened);
				expected.LoStretch = hist.LoStretchNum;
				expected.HiStretch = hist.HiStretchNum;
				Bitmap shown = (Bitmap)Priv.Get<PictureBoxCollection>(managers[managers.Length - 1], "pBoxes")["ramp"].Image;
				Func<Bitmap, int, int> at = (bmp, x) => bmp.GetPixel(x, 100).G;
				foreach (int x in new[] { 0, 100, 200, 299 })
					Assert.Equal(at(expected.TheBitmap, x), at(shown, x));

				settings.ImageDir = dir;
				settings.FileType = ValvinexImage.FileType.PNG;
				Priv.Click(form, "menuItem5_Click");
				ValvinexImage saved = new ValvinexImage(dir + "\\ramp.png");
				foreach (int x in new[] { 0, 100, 200, 299 })
					Assert.Equal(at(shown, x), saved.Planes[0][100 * 300 + x]);
			}
			finally
			{
				form.Dispose();
			}
		}

		/// <summary>Closing the selected image tab from the strip's menu: the tab left selected is shown and fed.</summary>
		[Fact]
		public void ClosingTheSelectedImageShowsTheNextOne()
		{
			LANRITORMainForm form = MainForm();
			try
			{
				form.Show();
				ImageManagerControl[] managers = Priv.Get<ImageManagerControl[]>(form, "allManagers");
				ImageManagerControl files = managers[managers.Length - 1];
				files.CreateImageTab("grad", Ramp(1, 65535));
				files.CreateImageTab("dots", Ramp(1, 65535));
				Crownwood.DotNetMagic.Controls.TabControl tabs = Priv.Get<Crownwood.DotNetMagic.Controls.TabControl>(form, "imageTabControl");
				tabs.SelectedTab = tabs.TabPages[tabs.TabCount - 2];
				Application.DoEvents();
				Assert.Equal("grad", Priv.Get<string>(files, "selectedImage"));
				PictureBox closed = Priv.Get<PictureBoxCollection>(files, "pBoxes")["grad"];

				Priv.Click(form, "UnloadButton_Click");
				Application.DoEvents();
				// A paint of the closed tab still on its way, as after the menu closes over it.
				closed.DrawToBitmap(new Bitmap(6, 4), new Rectangle(0, 0, 6, 4));
				Assert.Equal("dots", tabs.SelectedTab.Title);
				Assert.True(tabs.SelectedTab.Visible);
				Assert.Equal("dots", Priv.Get<string>(files, "selectedImage"));
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void TheBitmapFollowsTheStretchAndGamma()
		{
			ValvinexImage image = new ValvinexImage(5, 1, 1, 255);
			float[] values = { 0, 50, 100, 150, 200 };
			values.CopyTo(image.Planes[0], 0);
			Func<int, int> shown = x => image.TheBitmap.GetPixel(x, 0).G;

			Assert.Equal(new[] { 0, 50, 100, 150, 200 }, new[] { shown(0), shown(1), shown(2), shown(3), shown(4) });
			Bitmap before = image.TheBitmap;
			image.LoStretch = 50;
			image.HiStretch = 150;
			Assert.NotSame(before, image.TheBitmap);
			Assert.Equal(new[] { 0, 0, 128, 255, 255 }, new[] { shown(0), shown(1), shown(2), shown(3), shown(4) });
			image.Gamma = 2.0;
			// Halfway up the stretch, a gamma of 2 shows 255 * sqrt(0.5).
			Assert.Equal(180, shown(2));
			Assert.Equal(255, shown(3));
		}

		[Fact]
		public void UnreadableFilesThrow()
		{
			File.WriteAllText(Path.Combine(tmp, "notes.png"), "not a picture");
			File.WriteAllText(Path.Combine(tmp, "notes.fit"), "SIMPLE  = F");
			// A FITS file cut short inside its data.
			Ramp(1, 65535).SaveToFile(Path.Combine(tmp, "whole.fit"), ValvinexImage.FileType.int16);
			byte[] whole = File.ReadAllBytes(Path.Combine(tmp, "whole.fit"));
			Array.Resize(ref whole, 2880 + 20);
			File.WriteAllBytes(Path.Combine(tmp, "cut.fit"), whole);

			foreach (string name in new[] { "notes.png", "notes.fit", "cut.fit", "missing.fit" })
				Assert.ThrowsAny<Exception>(() => new ValvinexImage(Path.Combine(tmp, name)));
		}
	}
}
