using System;
using System.Globalization;
using System.IO;
using Valvinex.Imager;

namespace Valvinex.Imaging
{
	/// <summary>
	/// The last step of a capture chain: saves frames into the Settings' image folder, in a
	/// sub-folder for each folder part of the object name, as the name's last part plus a running
	/// number. A final saver follows the Save Proc... mode; one that is not final saves every frame.
	/// </summary>
	public class ContinSave : IImageProcessable, IDisposable
	{
		private readonly string folder;
		private readonly string baseName;
		private readonly ValvinexImage.FileType fileType;
		private readonly bool final;
		private readonly UserSettings.SaveOpType mode;
		private readonly double frameSecs, periodSecs, totalSecs;
		/// <summary>Files that final savers of running captures keep for their result.</summary>
		private static readonly System.Collections.Generic.List<string> reserved = new System.Collections.Generic.List<string>();
		private int number;
		private DateTime start;
		private int slot;
		private bool saved;

		/// <summary>The name (without folder or extension) last saved under, or to be saved under next.</summary>
		public string FileName { get; private set; }

		public ContinSave(string objName, ValvinexImage.FileType fileType, bool final)
		{
			UserSettings settings = new UserSettings();
			this.fileType = fileType;
			this.final = final;
			mode = final ? settings.SaveType : UserSettings.SaveOpType.SaveCompositeImages;

			// The object name may hold folders, written with either slash.
			string[] parts = objName.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
			folder = settings.ImageDir;
			for (int i = 0; i < parts.Length - 1; i++)
				folder = Path.Combine(folder, parts[i]);
			baseName = parts.Length > 0 ? parts[parts.Length - 1] : "Image";

			// Time-lapse timings: frame h m s, wait h m s, total h m s.
			int[] t = new int[9];
			string[] f = settings.TimeLaps.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < 9 && i < f.Length; i++)
				int.TryParse(f[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out t[i]);
			frameSecs = t[0] * 3600 + t[1] * 60 + t[2];
			periodSecs = frameSecs + t[3] * 3600 + t[4] * 60 + t[5];
			totalSecs = t[6] * 3600 + t[7] * 60 + t[8];

			number = NextFreeNumber();
			lock (reserved)
			{
				while (reserved.Contains(PathOf(NumberedName(number))))
					number++;
				FileName = mode == UserSettings.SaveOpType.Webcast ? baseName : NumberedName(number);
				if (SavesOnce)
					reserved.Add(PathOf(FileName));
			}
			InitProcess();
		}

		private string NumberedName(int n)
		{
			return baseName + n.ToString("000", CultureInfo.InvariantCulture);
		}

		/// <summary>One past the highest number already used for this name in the folder.</summary>
		private int NextFreeNumber()
		{
			int max = 0;
			if (Directory.Exists(folder))
				foreach (string file in Directory.GetFiles(folder, baseName + "*"))
				{
					string rest = Path.GetFileNameWithoutExtension(file).Substring(baseName.Length);
					int len = 0;
					while (len < rest.Length && char.IsDigit(rest[len]))
						len++;
					int n;
					if (len > 0 && int.TryParse(rest.Substring(0, len), NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
						max = Math.Max(max, n);
				}
			return max + 1;
		}

		public event RedisplayImageHandler OnRedisplay;
		public event ProcessingCompleteHandler OnProcessComplete;
		public event AImager.StatusHandler OnStatus;

		/// <summary>The last frame received.</summary>
		public ValvinexImage LastImage { get; private set; }

		/// <summary>Starts the time-lapse clock again.</summary>
		public int InitProcess()
		{
			start = DateTime.MinValue;
			slot = 0;
			return 0;
		}

		public void ProcessImage(ref ValvinexImage image, ROI roi)
		{
			if (image == null)
				return;
			LastImage = image;
			switch (mode)
			{
				case UserSettings.SaveOpType.SaveCompositeImages:
					Save(image, true);
					break;
				case UserSettings.SaveOpType.TimeLapse:
				case UserSettings.SaveOpType.Webcast:
					// A frame is saved at the end of the frame time and then once every frame plus
					// wait time; a time-lapse makes total / (frame + wait) of them, or runs on when
					// its total is 0 (manual stop).
					DateTime now = DateTime.Now;
					if (start == DateTime.MinValue)
						start = now;
					double secs = (now - start).TotalSeconds;
					if (secs < frameSecs)
						break;
					int k = periodSecs > 0 ? (int)Math.Floor((secs - frameSecs) / periodSecs) : slot;
					if (k < slot)
						break;
					if (mode == UserSettings.SaveOpType.TimeLapse && totalSecs > 0
						&& (periodSecs > 0 ? (k + 1) * periodSecs > totalSecs : secs > totalSecs))
						break;
					slot = k + 1;
					Save(image, mode == UserSettings.SaveOpType.TimeLapse);
					break;
			}
		}

		/// <summary>Saves the frame; numbered saves take the next number not used in the folder.</summary>
		private void Save(ValvinexImage image, bool numbered)
		{
			try
			{
				Directory.CreateDirectory(folder);
				if (numbered)
				{
					lock (reserved)
						while (File.Exists(PathOf(NumberedName(number))) || File.Exists(PathOf(NumberedName(number) + "_R"))
							|| reserved.Contains(PathOf(NumberedName(number))))
							number++;
					FileName = NumberedName(number++);
				}
				image.SaveToFile(PathOf(FileName), fileType);
				saved = true;
			}
			catch (Exception ex)
			{
				// Runs on the imager's thread: a failed save is reported, not thrown.
				if (OnStatus != null)
					OnStatus("Save failed: " + ex.Message);
			}
		}

		private string PathOf(string name)
		{
			return Path.Combine(folder, name + ValvinexImage.FileTypeExt(fileType));
		}

		/// <summary>A final saver in a mode that saves the result once, at the end of the run.</summary>
		private bool SavesOnce
		{
			get
			{
				return final && (mode == UserSettings.SaveOpType.NormalOperation
					|| mode == UserSettings.SaveOpType.SaveRawImages || mode == UserSettings.SaveOpType.SaveUncombinedImages);
			}
		}

		/// <summary>At the end of a run a final saver in a mode that saves once saves the last frame.</summary>
		public void Dispose()
		{
			if (SavesOnce && LastImage != null && !saved)
				Save(LastImage, false);
			lock (reserved)
				reserved.Remove(PathOf(FileName));
		}
	}
}
