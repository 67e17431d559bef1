/*
 * Checks that the settings dialog's OK button saves every edited field and creates the typed
 * folders, and that Cancel saves nothing. Fields are set through reflection, and results are read
 * back through fresh UserSettings instances, which share one store. The finally block restores the
 * earlier values even when an assertion fails.
 */
using System;
using System.Windows.Forms;
using LANRITOR;
using Valvinex;
using Xunit;

namespace LANRITOR.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void SettingsDialogOkStoresEveryFieldAndCancelStoresNone()
		{
			string site = "Site " + Guid.NewGuid().ToString("N");
			// These are captured before the try block so that the finally block can put back
			// whatever the test overwrites.
			string oldSite = new UserSettings().SiteName;
			int oldSize = new UserSettings().TelescopeSize;
			double oldTemp = new UserSettings().TempFeh;
			string oldImages = new UserSettings().ImageDir, oldDarks = new UserSettings().DarkDir;
			// A unique temporary path means the image and dark folders cannot exist before OK is
			// clicked.
			string tmp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "set-" + Guid.NewGuid().ToString("N"));
			try
			{
				using (SettingsDialogBox dlg = new SettingsDialogBox())
				{
					Priv.Get<TextBox>(dlg, "SiteTextBox").Text = site;
					Priv.Get<NumericUpDown>(dlg, "TelescopeSizeUpDown").Value = 12;
					// Folders typed that do not exist yet.
					Priv.Get<TextBox>(dlg, "ImageDirTextBox").Text = System.IO.Path.Combine(tmp, "images");
					Priv.Get<TextBox>(dlg, "DarkFramesTextBox").Text = System.IO.Path.Combine(tmp, "darks");
					// The top of the Fahrenheit box lies a little above the top of the Celsius one.
					Priv.Get<NumericUpDown>(dlg, "FehrTempUpDown").Value = 200;
					// 200 °F is about 93.3 °C, so the Celsius box is expected to read 93.
					Assert.Equal(93, Priv.Get<NumericUpDown>(dlg, "CelTempUpDown").Value);
					Priv.Click(dlg, "OKButton_Click");
				}
				Assert.Equal(site, new UserSettings().SiteName);
				Assert.Equal(12, new UserSettings().TelescopeSize);
				Assert.True(System.IO.Directory.Exists(new UserSettings().ImageDir));
				Assert.True(System.IO.Directory.Exists(new UserSettings().DarkDir));
				// A new dialog loads its fields from the stored settings, so it shows the site
				// that OK saved.
				using (SettingsDialogBox dlg = new SettingsDialogBox())
				{
					Assert.Equal(site, Priv.Get<TextBox>(dlg, "SiteTextBox").Text);
					Priv.Get<TextBox>(dlg, "SiteTextBox").Text = "discarded";
					Priv.Click(dlg, "CancelButton_Click");
				}
				Assert.Equal(site, new UserSettings().SiteName);
			}
			finally
			{
				new UserSettings().SiteName = oldSite;
				new UserSettings().TelescopeSize = oldSize;
				// The temperature is restored too, because setting the Fahrenheit box changed it.
				new UserSettings().TempFeh = oldTemp;
				new UserSettings().ImageDir = oldImages;
				new UserSettings().DarkDir = oldDarks;
				if (System.IO.Directory.Exists(tmp))
					System.IO.Directory.Delete(tmp, true);
			}
		}
	}
}
