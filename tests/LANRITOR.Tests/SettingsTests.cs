using System;
using System.Reflection;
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
			using (SettingsDialogBox dlg = new SettingsDialogBox())
			{
				Field<TextBox>(dlg, "SiteTextBox").Text = site;
				Field<NumericUpDown>(dlg, "TelescopeSizeUpDown").Value = 12;
				Click(dlg, "OKButton_Click");
			}
			Assert.Equal(site, new UserSettings().SiteName);
			Assert.Equal(12, new UserSettings().TelescopeSize);
			using (SettingsDialogBox dlg = new SettingsDialogBox())
			{
				Assert.Equal(site, Field<TextBox>(dlg, "SiteTextBox").Text);
				Field<TextBox>(dlg, "SiteTextBox").Text = "discarded";
				Click(dlg, "CancelButton_Click");
			}
			Assert.Equal(site, new UserSettings().SiteName);
		}

		internal static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		internal static void Click(object o, string handler)
		{
			o.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { null, EventArgs.Empty });
		}
	}
}
