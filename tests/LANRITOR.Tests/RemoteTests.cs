/*
 * Drives a running RemAccess listener over loopback TCP against a CameraRig's camera, panel and
 * manager, sending one text command per line and reading one reply line each. The client runs on a
 * worker task while the test thread pumps the UI until it ends, so the listener's work on the
 * panel can proceed. Replies, the tracking boxes, the camera exposure and the written files are
 * then checked, and the image settings are restored in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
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
			// Built outside the try so that finally can stop it if anything fails.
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
					List<Point> stars = new List<Point>();
					// The session runs off the test thread, which must keep pumping messages with
					// Ui.PumpUntil while commands are served.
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
								// Without the flush the command stays buffered and ReadLine waits
								// forever.
								writer.Flush();
								return reader.ReadLine();
							};
							// No frame exists yet, so this first ImageNow returns
							// ImageNotAvailable.
							answers.Add(ask("ImageNow " + now));
							answers.Add(ask("LiveExp 0.3"));
							answers.Add(ask("LongExp 0.2"));
							answers.Add(ask("LongExpEnable false"));
							string reply = null;
							// Retries every 100 ms, up to 100 tries, until a live frame can be
							// written.
							for (int i = 0; i < 100 && reply != "OK"; i++, System.Threading.Thread.Sleep(100))
								reply = ask("ImageLive " + live);
							answers.Add(reply);
							answers.Add(ask("Start"));
							reply = null;
							for (int i = 0; i < 100 && reply != "OK"; i++, System.Threading.Thread.Sleep(100))
								reply = ask("ImageNow " + now);
							// Only this ImageNow reply is recorded; the loop above waited until
							// one succeeded.
							answers.Add(ask("ImageNow " + now));
							// Boxes on the brightest star of each half of the latest frame, as a client looking at it sets them.
							ValvinexImage frame = rig.Cam.CurrentImage;
							for (int half = 0; half < 2; half++)
							{
								int best = half * frame.Width / 2;
								for (int y = 0; y < frame.Height; y++)
									for (int x = half * frame.Width / 2; x < (half + 1) * frame.Width / 2; x++)
										if (frame.Planes[0][y * frame.Width + x] > frame.Planes[0][best])
											best = y * frame.Width + x;
								// A flat index splits into x = index % width and y = index /
								// width; with a width of 640, index 1285 is (5, 2).
								stars.Add(new Point(best % frame.Width, best / frame.Width));
							}
							answers.Add(ask(string.Format("TrackBox 20 {0} {1} 24 {2} {3}", stars[0].X, stars[0].Y, stars[1].X, stars[1].Y)));
							// With the manager locked, this TrackBox must return Error and leave
							// the boxes unchanged.
							rig.Manager.dontTouch = true;
							answers.Add(ask("TrackBox 20 100 100 20 300 200"));
							rig.Manager.dontTouch = false;
							answers.Add(ask("Stop"));
							answers.Add(ask("Focus 3"));
							// Focus 3, a non-numeric exposure and a second Stop all return Error.
							answers.Add(ask("LiveExp soon"));
							answers.Add(ask("Stop"));
						}
						return answers;
					});
					Ui.PumpUntil(() => session.IsCompleted, 60);
					Assert.Equal(new[] { "ImageNotAvailable", "OK", "OK", "OK", "OK", "OK", "OK", "OK", "Error", "OK", "Error", "Error", "Error" }, session.Result);
					// The boxes were set as commanded, refused while locked, and track their stars as drawn boxes do.
					ROI[] boxes = { rig.Manager.MainROI, rig.Manager.SecondROI };
					for (int b = 0; b < 2; b++)
					{
						// Box sizes 20 and 24 come from the first TrackBox command.
						Assert.Equal(new[] { 20 + 4 * b, 20 + 4 * b }, new[] { boxes[b].XSize, boxes[b].YSize });
						// Each box centre stays within 3 px of the star it was placed on, even
						// after later frames.
						Assert.InRange(boxes[b].XCent - stars[b].X, -3, 3);
						Assert.InRange(boxes[b].YCent - stars[b].Y, -3, 3);
					}
					rig.Manager.Images.SelectedTab = rig.Manager.Images.TabPages[0];
					Ui.PumpUntil(() => Priv.Get<System.Windows.Forms.Label>(rig.Manager, "QualityLabel").Text.Contains("2nd Qual"), 5);
					// LiveExp 0.3 is the exposure the camera ends with.
					Assert.Equal(0.3, rig.Cam.Exposure);
					Assert.True(new FileInfo(live).Length > 0);
					Assert.True(new FileInfo(now).Length > 0);

					rm.StopListening();
					Assert.False(rm.Listening);
					// Once stopped, the port refuses connections.
					Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, RemAccess.Port));
				}
			}
			finally
			{
				// Stopping again here covers a failure before the stop above.
				rm.StopListening();
				settings.ImageDir = oldDir;
				settings.SaveType = oldSave;
				settings.FileType = oldType;
				Directory.Delete(dir, true);
			}
		}
	}
}
