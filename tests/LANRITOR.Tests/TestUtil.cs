using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

// The program's settings are one store shared by every instance, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANRITOR.Tests
{
	/// <summary>Reaches the controls and handlers a user works through.</summary>
	internal static class Priv
	{
		private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

		public static T Get<T>(object o, string field)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, Any);
				if (f != null)
					return (T)f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, field);
		}

		public static object Call(object o, string method, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Any | BindingFlags.DeclaredOnly))
					if (m.Name == method && m.GetParameters().Length == args.Length)
						return m.Invoke(o, args);
			}
			throw new MissingMethodException(o.GetType().Name, method);
		}

		/// <summary>Raises a control's event handler as a click does.</summary>
		public static void Click(object o, string handler)
		{
			Call(o, handler, null, EventArgs.Empty);
		}
	}

	/// <summary>Keeps the test thread's controls working while other threads call them.</summary>
	internal static class Ui
	{
		/// <summary>Calls from another thread, as remote access does, while this thread pumps its messages.</summary>
		public static T Remote<T>(Func<T> call)
		{
			Task<T> t = Task.Run(call);
			while (!t.IsCompleted)
				Application.DoEvents();
			return t.Result;
		}

		public static void PumpUntil(Func<bool> done, int timeoutSec)
		{
			DateTime end = DateTime.Now.AddSeconds(timeoutSec);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Assert.True(done(), "timed out");
		}
	}

	/// <summary>A stand-in camera with its panel and manager, joined as the main form joins them, on a shown form.</summary>
	internal sealed class CameraRig : IDisposable
	{
		public readonly Form Form = new Form();
		public readonly Valvinex.Imager.DSI Cam = new Valvinex.Imager.DSI();
		public readonly Valvinex.Imaging.ImageManagerControl Manager = new Valvinex.Imaging.ImageManagerControl();
		public readonly ImagerControl Control = new ImagerControl();

		public CameraRig(IScopeTracking scope)
		{
			Cam.InitImager(Cam.ImagerList()[0]);
			Cam.Name = Manager.Name = "Cam";
			Control.TheImager = Cam;
			Control.TheManager = Manager;
			Control.ScopeTrack = scope;
			Manager.TheImager = Cam;
			Crownwood.DotNetMagic.Controls.TabControl tabs = new Crownwood.DotNetMagic.Controls.TabControl();
			tabs.Top = 130;
			tabs.Size = new System.Drawing.Size(800, 560);
			Form.Controls.Add(tabs);
			Manager.Images = tabs;
			Form.Controls.Add(Control);
			Form.Show();
		}

		public void Dispose()
		{
			Cam.Dispose();
			Form.Dispose();
		}
	}
}
