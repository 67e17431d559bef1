// STAND-IN for the telescope and its hand controller, which cannot be attached here. It keeps the
// mount's pointing and focus as numbers that move while a slew or focus runs; the stand-in cameras
// (DSI, CMos) shift and blur their stars by them, so tracking, guiding and focusing can be seen.
using System;
using System.Diagnostics;

namespace Valvinex.ScopeConnect
{
	public enum ClientType { Serial }

	public class Autostar
	{
		public enum Direction { Idle, North, South, East, West }

		private static readonly object motion = new object();
		private static readonly Stopwatch clock = Stopwatch.StartNew();
		private static double eastPos, northPos, focusPos = 20.0;
		private static double eastRate, northRate, focusRate;
		private static double eastUntil = double.MaxValue, northUntil = double.MaxValue, focusUntil = double.MaxValue;
		private static double eastSince, northSince, focusSince;

		private bool connected;

		public bool Connected { get { return connected; } }
		public string ProdStr { get { return "Autostar stand-in"; } }
		public string VerStr { get { return "1.0"; } }
		public bool DoesGuide { get { return true; } }

		/// <summary>Connects on a named port; an empty port name fails.</summary>
		public bool Connect(string server, ClientType type, int port)
		{
			connected = !string.IsNullOrEmpty(server);
			return connected;
		}

		public void DisConnect()
		{
			HaltMovement(Direction.Idle);
			FocusHalt();
			connected = false;
		}

		/// <summary>Camera pixels the mount has moved east since it started.</summary>
		public static double EastPixels { get { lock (motion) return Advance(eastPos, eastRate, eastSince, eastUntil); } }

		/// <summary>Camera pixels the mount has moved north since it started.</summary>
		public static double NorthPixels { get { lock (motion) return Advance(northPos, northRate, northSince, northUntil); } }

		/// <summary>How far the focuser is from best focus, in focuser steps.</summary>
		public static double FocusOffset { get { lock (motion) return Advance(focusPos, focusRate, focusSince, focusUntil); } }

		private static double Now { get { return clock.Elapsed.TotalSeconds; } }

		private static double Advance(double pos, double rate, double since, double until)
		{
			return pos + rate * (Math.Min(Now, until) - since);
		}

		private static void Settle(ref double pos, ref double rate, ref double since, ref double until, double newRate, double seconds)
		{
			pos = Advance(pos, rate, since, until);
			rate = newRate;
			since = Now;
			until = seconds > 0 ? since + seconds : double.MaxValue;
		}

		/// <summary>Pixels a second at a slew speed of 1 to 9.</summary>
		private static double Rate(int speed)
		{
			return 2.0 * Math.Pow(1.8, Math.Max(1, Math.Min(9, speed)) - 1);
		}

		/// <summary>Moves in a direction until halted, or for ms milliseconds when ms is above 0.</summary>
		public bool Slew(Direction dir, int speed, int ms)
		{
			if (!connected)
				return false;
			double rate = Rate(speed), seconds = ms / 1000.0;
			lock (motion)
			{
				if (dir == Direction.East || dir == Direction.West)
					Settle(ref eastPos, ref eastRate, ref eastSince, ref eastUntil, dir == Direction.East ? rate : -rate, seconds);
				else if (dir == Direction.North || dir == Direction.South)
					Settle(ref northPos, ref northRate, ref northSince, ref northUntil, dir == Direction.North ? rate : -rate, seconds);
			}
			return true;
		}

		/// <summary>Halts the axis of a direction; Idle halts both.</summary>
		public bool HaltMovement(Direction dir)
		{
			if (!connected)
				return false;
			lock (motion)
			{
				if (dir != Direction.North && dir != Direction.South)
					Settle(ref eastPos, ref eastRate, ref eastSince, ref eastUntil, 0, 0);
				if (dir != Direction.East && dir != Direction.West)
					Settle(ref northPos, ref northRate, ref northSince, ref northUntil, 0, 0);
			}
			return true;
		}

		/// <summary>Moves the focuser in or out until FocusHalt, or for ms milliseconds when ms is above 0.</summary>
		public void Focus(bool focusIn, int speed, int ms)
		{
			if (!connected)
				return;
			lock (motion)
				Settle(ref focusPos, ref focusRate, ref focusSince, ref focusUntil, (focusIn ? -5.0 : 5.0) * Math.Max(1, speed), ms / 1000.0);
		}

		public void FocusHalt()
		{
			if (!connected)
				return;
			lock (motion)
				Settle(ref focusPos, ref focusRate, ref focusSince, ref focusUntil, 0, 0);
		}
	}
}
