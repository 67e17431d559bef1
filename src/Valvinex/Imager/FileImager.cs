using System;
using System.IO;
using System.Threading;
using Valvinex.Imaging;

namespace Valvinex.Imager
{
	/// <summary>
	/// An imager whose frames are image files. BeginImaging loads each file of FileList in turn;
	/// after the last one it sets Live false and raises OnNewImage once more with no image, which
	/// marks the end of the run.
	/// </summary>
	public class FileImager : AImager
	{
		private string[] fileList = new string[0];

		public FileImager()
		{
			Name = "Image Files";
		}

		/// <summary>The files BeginImaging goes through.</summary>
		public string[] FileList
		{
			set { fileList = value ?? new string[0]; }
		}

		/// <summary>The name of the file of the current frame.</summary>
		public string CurrentImageName { get; private set; }

		public override string[] ImagerList()
		{
			return new string[] { "0" };
		}

		public override bool InitImager(string id)
		{
			ImagerStatus = ImagerStatusType.Open;
			return true;
		}

		public override void BeginImaging(bool live)
		{
			string[] files = fileList;
			Live = files.Length > 0;
			StartRun(token =>
			{
				foreach (string file in files)
				{
					if (!IsRunning(token))
						return;
					ValvinexImage image;
					try
					{
						image = new ValvinexImage(file);
					}
					catch (Exception)
					{
						continue;
					}
					CurrentImageName = Path.GetFileName(file);
					NewImage(image);
					// Leaves the display time to show each frame.
					Thread.Sleep(100);
				}
				if (!IsRunning(token))
					return;
				Live = false;
				NewImage(null);
			});
		}
	}
}
