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
			string oldSite = new UserSettings().SiteName;
			int oldSize = new UserSettings().TelescopeSize;
			try
			{
				using (SettingsDialogBox dlg = new SettingsDialogBox())
				{
					Priv.Get<TextBox>(dlg, "SiteTextBox").Text = site;
					Priv.Get<NumericUpDown>(dlg, "TelescopeSizeUpDown").Value = 12;
					Priv.Click(dlg, "OKButton_Click");
				}
				Assert.Equal(site, new UserSettings().SiteName);
				Assert.Equal(12, new UserSettings().TelescopeSize);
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
			}
		}
	}
}
