using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Valvinex;
using Valvinex.Imaging;
using Xunit;

namespace LANRITOR.Tests
{
	public class RemoteTests
	{
		/// <summary>A remote client drives the first camera's panel and manager through the listener.</summary>
		[Fact]
		public void ClientSetsExposureTakesAndFetchesImagesAndGetsErrorsForBadCommands()
		{
			UserSettings settings = new UserSettings();
			string oldDir = settings.ImageDir;
			UserSettings.SaveOpType oldSave = settings.SaveType;
			ValvinexImage.FileType oldType = settings.FileType;
			string dir = Path.Combine(Path.GetTempPath(), "remote-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			settings.ImageDir = dir;
			settings.SaveType = UserSettings.SaveOpType.NormalOperation;
			settings.FileType = ValvinexImage.FileType.PNG;
			RemAccess rm = new RemAccess();
			try
			{
				using (CameraRig rig = new CameraRig(null))
				{
					// As the main form's Remote Access menu item joins it to the first camera.
					rm.ImgMgr = rig.Manager;
					rm.ImgrCon = rig.Control;
					rm.StartListening();
					Assert.True(rm.Listening);

					string live = Path.Combine(dir, "live.jpg"), now = Path.Combine(dir, "now.png");
					Task<List<string>> session = Task.Run(() =>
					{
						List<string> answers = new List<string>();
						using (TcpClient client = new TcpClient())
						{
							client.Connect(IPAddress.Loopback, RemAccess.Port);
							StreamReader reader = new StreamReader(client.GetStream());
							StreamWriter writer = new StreamWriter(client.GetStream());
							Func<string, string> ask = command =>
							{
								writer.WriteLine(command);
								writer.Flush();
								return reader.ReadLine();
							};
							answers.Add(ask("ImageNow " + now));
							answers.Add(ask("LiveExp 0.3"));
							answers.Add(ask("LongExp 0.2"));
							answers.Add(ask("LongExpEnable false"));
							string reply = null;
							for (int i = 0; i < 100 && reply != "OK"; i++, System.Threading.Thread.Sleep(100))
								reply = ask("ImageLive " + live);
							answers.Add(reply);
							answers.Add(ask("Start"));
							reply = null;
							for (int i = 0; i < 100 && reply != "OK"; i++, System.Threading.Thread.Sleep(100))
								reply = ask("ImageNow " + now);
							answers.Add(ask("ImageNow " + now));
							answers.Add(ask("TrackBox 20 100 100 20 300 200"));
							answers.Add(ask("Stop"));
							answers.Add(ask("Focus 3"));
							answers.Add(ask("LiveExp soon"));
							answers.Add(ask("Stop"));
						}
						return answers;
					});
					Ui.PumpUntil(() => session.IsCompleted, 60);
					Assert.Equal(new[] { "ImageNotAvailable", "OK", "OK", "OK", "OK", "OK", "OK", "OK", "OK", "Error", "Error", "Error" }, session.Result);
					Assert.Equal(0.3, rig.Cam.Exposure);
					Assert.True(new FileInfo(live).Length > 0);
					Assert.True(new FileInfo(now).Length > 0);

					rm.StopListening();
					Assert.False(rm.Listening);
					Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, RemAccess.Port));
				}
			}
			finally
			{
				rm.StopListening();
				settings.ImageDir = oldDir;
				settings.SaveType = oldSave;
				settings.FileType = oldType;
				Directory.Delete(dir, true);
			}
		}
	}
}
