using System;
using System.Drawing;
using System.Windows.Forms;
using Valvinex.Controls;
using Valvinex.Imaging;

namespace StatsExample
{
	/// <summary>
	/// Example of the library's controls that the program does not host: opens the image file
	/// given on the command line, shows it with its ROI box, and hosts a StatsDisplay (whose ROI
	/// boxes select the area whose statistics it shows), an IntUpDown (the box's side) and a
	/// StatusBox.
	/// </summary>
	public class StatsForm : Form
	{
		private ValvinexImage image;
		private ROI roi;
		private readonly PictureBox picture = new PictureBox();
		private readonly StatsDisplay stats = new StatsDisplay();
		private readonly IntUpDown boxSide = new IntUpDown();
		private readonly StatusBox status = new StatusBox();

		public StatsForm(string fileName)
		{
			image = new ValvinexImage(fileName);
			int side = Math.Max(1, Math.Min(image.Width, image.Height) / 4);
			roi = new ROI((image.Width - side) / 2, (image.Height - side) / 2, (image.Width + side) / 2, (image.Height + side) / 2, image.Width, image.Height);

			Text = "StatsDisplay example - " + fileName;
			picture.Location = new Point(272, 8);
			picture.Size = new Size(image.Width, image.Height);
			picture.Image = image.TheBitmap;
			picture.Paint += (s, e) => e.Graphics.DrawRectangle(Pens.Red, roi.XMin, roi.YMin, roi.XSize, roi.YSize);
			stats.Location = new Point(8, 8);
			stats.OnRedisplay += (s, e) => ShowStats(roi);
			boxSide.Location = new Point(8, 240);
			boxSide.min = 1;
			boxSide.max = Math.Min(image.Width, image.Height);
			boxSide.Value = side;
			boxSide.OnValueChanged += (s, e) => ShowStats(new ROI(roi.XCent - boxSide.Value / 2, roi.YCent - boxSide.Value / 2,
				roi.XCent - boxSide.Value / 2 + boxSide.Value, roi.YCent - boxSide.Value / 2 + boxSide.Value, image.Width, image.Height));
			status.Location = new Point(8, 272);
			Controls.AddRange(new Control[] { stats, boxSide, status, picture });
			ClientSize = new Size(Math.Max(280 + image.Width, 480), Math.Max(image.Height, 340) + 16);
			ShowStats(roi);
		}

		private void ShowStats(ROI box)
		{
			roi = box;
			stats.ProcessImage(ref image, roi);
			picture.Invalidate();
		}

		[STAThread]
		static void Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: StatsExample <image file>");
				return;
			}
			Application.Run(new StatsForm(args[0]));
		}
	}
}
