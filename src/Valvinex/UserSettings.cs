using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Valvinex
{
	/// <summary>
	/// The user's settings. Every instance reads and writes one store, kept as "name=value" lines
	/// in LANRITOR/settings.txt under the user's application-data folder, so a value set through
	/// one instance is seen by every later instance, in this run and the next.
	/// </summary>
	public class UserSettings
	{
		/// <summary>Save modes of the Save Proc... dialog, in the order of its list.</summary>
		public enum SaveOpType
		{
			NormalOperation,
			SaveCompositeImages,
			SaveUncombinedImages,
			SaveRawImages,
			TimeLapse,
			Webcast
		}

		private static readonly object storeLock = new object();
		private static Dictionary<string, string> store;

		private static readonly string SettingsFile = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LANRITOR", "settings.txt");

		private static string UserFolder(string name)
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "LANRITOR", name);
		}

		private string Get(string name, string def)
		{
			lock (storeLock)
			{
				if (store == null)
				{
					store = new Dictionary<string, string>();
					if (File.Exists(SettingsFile))
						foreach (string line in File.ReadAllLines(SettingsFile))
						{
							int eq = line.IndexOf('=');
							if (eq > 0)
								store[line.Substring(0, eq)] = line.Substring(eq + 1);
						}
				}
				string val;
				return store.TryGetValue(name, out val) ? val : def;
			}
		}

		private void Set(string name, string val)
		{
			lock (storeLock)
			{
				Get(name, null);
				store[name] = val == null ? "" : val.Replace("\r", " ").Replace("\n", " ");
				Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
				List<string> lines = new List<string>();
				foreach (KeyValuePair<string, string> kv in store)
					lines.Add(kv.Key + "=" + kv.Value);
				File.WriteAllLines(SettingsFile, lines.ToArray());
			}
		}

		private double GetDouble(string name, double def)
		{
			double val;
			return double.TryParse(Get(name, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out val) ? val : def;
		}

		private void SetDouble(string name, double val)
		{
			Set(name, val.ToString("R", CultureInfo.InvariantCulture));
		}

		private int GetInt(string name, int def)
		{
			int val;
			return int.TryParse(Get(name, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out val) ? val : def;
		}

		private void SetInt(string name, int val)
		{
			Set(name, val.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>Folder for saved images; it is created when read.</summary>
		public string ImageDir
		{
			get { return GetDir("ImageDir", "Images"); }
			set { Set("ImageDir", value); }
		}

		/// <summary>Folder for dark frames; it is created when read.</summary>
		public string DarkDir
		{
			get { return GetDir("DarkDir", "Darks"); }
			set { Set("DarkDir", value); }
		}

		private string GetDir(string name, string folder)
		{
			string dir = Get(name, "");
			if (dir.Length == 0)
				dir = UserFolder(folder);
			Directory.CreateDirectory(dir);
			return dir;
		}

		public double TempFeh
		{
			get { return GetDouble("TempFeh", 50.0); }
			set { SetDouble("TempFeh", value); }
		}

		public string TelescopeModel
		{
			get { return Get("TelescopeModel", ""); }
			set { Set("TelescopeModel", value); }
		}

		public string SiteName
		{
			get { return Get("SiteName", ""); }
			set { Set("SiteName", value); }
		}

		public string ObsObjectName
		{
			get { return Get("ObsObjectName", ""); }
			set { Set("ObsObjectName", value); }
		}

		public string ObserverName
		{
			get { return Get("ObserverName", ""); }
			set { Set("ObserverName", value); }
		}

		public string UserSetup
		{
			get { return Get("UserSetup", ""); }
			set { Set("UserSetup", value); }
		}

		public double AirMass
		{
			get { return GetDouble("AirMass", 1.0); }
			set { SetDouble("AirMass", value); }
		}

		public string FilterName
		{
			get { return Get("FilterName", ""); }
			set { Set("FilterName", value); }
		}

		public int TelescopeSize
		{
			get { return GetInt("TelescopeSize", 200); }
			set { SetInt("TelescopeSize", value); }
		}

		/// <summary>The telescope's port name, as shown in the telescope panel.</summary>
		public string ScopeServer
		{
			get { return Get("ScopeServer", "COM1"); }
			set { Set("ScopeServer", value); }
		}

		/// <summary>The network port of the telescope's server; a serial client does not use it.</summary>
		public int ScopePort
		{
			get { return GetInt("ScopePort", 0); }
		}

		/// <summary>Index of the image process last chosen in the file imager.</summary>
		public int ObjectSel
		{
			get { return GetInt("ObjectSel", 0); }
			set { SetInt("ObjectSel", value); }
		}

		public string ObjectName
		{
			get { return Get("ObjectName", "Image"); }
			set { Set("ObjectName", value); }
		}

		public Valvinex.Imaging.ValvinexImage.FileType FileType
		{
			get { return (Valvinex.Imaging.ValvinexImage.FileType)GetInt("FileType", (int)Valvinex.Imaging.ValvinexImage.FileType.TIFF); }
			set { SetInt("FileType", (int)value); }
		}

		public SaveOpType SaveType
		{
			get { return (SaveOpType)GetInt("SaveType", (int)SaveOpType.NormalOperation); }
			set { SetInt("SaveType", (int)value); }
		}

		/// <summary>
		/// Time-lapse timings as nine integers: frame h m s, wait h m s, total h m s.
		/// </summary>
		public string TimeLaps
		{
			get { return Get("TimeLaps", "0 1 0 0 4 0 2 0 0"); }
			set { Set("TimeLaps", value); }
		}
	}
}
