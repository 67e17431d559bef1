using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LANRITOR
{
	/// <summary>
	/// Serves the first camera's manager and panel over TCP. A client sends one command a line, the
	/// name of an IRemAccImgMgr or IRemAccImgrCon method followed by its arguments separated by
	/// spaces, and gets back the name of the returned Status on one line.
	/// </summary>
	public class RemAccess
	{
		public enum Status { OK, ImageNotAvailable, Error }

		/// <summary>The TCP port the listener opens on all of the machine's addresses.</summary>
		public const int Port = 5150;

		private IRemAccImgMgr imgMgr;
		private IRemAccImgrCon imgrCon;
		private TcpListener listener;
		private readonly List<TcpClient> clients = new List<TcpClient>();

		public IRemAccImgMgr ImgMgr { set { imgMgr = value; } }
		public IRemAccImgrCon ImgrCon { set { imgrCon = value; } }

		public bool Listening
		{
			get { return listener != null; }
		}

		public void StartListening()
		{
			if (listener != null)
				return;
			listener = new TcpListener(IPAddress.Any, Port);
			listener.Start();
			Thread accept = new Thread(Accept);
			accept.IsBackground = true;
			accept.Start(listener);
		}

		/// <summary>Closes the listener and every client.</summary>
		public void StopListening()
		{
			TcpListener l = listener;
			listener = null;
			if (l != null)
				l.Stop();
			lock (clients)
			{
				foreach (TcpClient c in clients)
					c.Close();
				clients.Clear();
			}
		}

		private void Accept(object state)
		{
			TcpListener l = (TcpListener)state;
			try
			{
				while (true)
				{
					TcpClient client = l.AcceptTcpClient();
					lock (clients)
						clients.Add(client);
					Thread serve = new Thread(Serve);
					serve.IsBackground = true;
					serve.Start(client);
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		private void Serve(object state)
		{
			TcpClient client = (TcpClient)state;
			try
			{
				using (NetworkStream stream = client.GetStream())
				using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
				using (StreamWriter writer = new StreamWriter(stream, Encoding.ASCII))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						writer.WriteLine(Execute(line.Trim()));
						writer.Flush();
					}
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			finally
			{
				lock (clients)
					clients.Remove(client);
				client.Close();
			}
		}

		/// <summary>Carries out one command; an unknown command, bad arguments or a failed call give Error.</summary>
		private Status Execute(string line)
		{
			string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return Status.Error;
			string rest = line.Substring(words[0].Length).Trim();
			try
			{
				switch (words[0])
				{
					case "ImageNow":
						return rest.Length == 0 ? Status.Error : Run(imgMgr, () => imgMgr.ImageNow(rest));
					case "ImageLive":
						return rest.Length == 0 ? Status.Error : Run(imgMgr, () => imgMgr.ImageLive(rest));
					case "TrackBox":
						if (words.Length != 7)
							return Status.Error;
						int[] n = new int[7];
						for (int i = 1; i < 7; i++)
							n[i] = int.Parse(words[i], CultureInfo.InvariantCulture);
						return Run(imgMgr, () => imgMgr.TrackBox(n[1], n[2], n[3], n[4], n[5], n[6]));
					case "LongExpEnable":
						bool ena = bool.Parse(rest);
						return Run(imgrCon, () => imgrCon.LongExpEnable(ena));
					case "LiveExp":
						double live = double.Parse(rest, CultureInfo.InvariantCulture);
						return Run(imgrCon, () => imgrCon.LiveExp(live));
					case "LongExp":
						double exp = double.Parse(rest, CultureInfo.InvariantCulture);
						return Run(imgrCon, () => imgrCon.LongExp(exp));
					case "Start":
						return words.Length == 1 ? Run(imgrCon, () => imgrCon.Start()) : Status.Error;
					case "Stop":
						return words.Length == 1 ? Run(imgrCon, () => imgrCon.Stop()) : Status.Error;
				}
			}
			catch (Exception)
			{
				// Bad arguments, or a call that failed.
			}
			return Status.Error;
		}

		/// <summary>Calls a served interface; the camera panel runs its calls on its own thread.</summary>
		private static Status Run(object target, Func<Status> call)
		{
			return target == null ? Status.Error : call();
		}
	}
}
