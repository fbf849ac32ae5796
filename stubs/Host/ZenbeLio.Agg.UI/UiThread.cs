// Plain stand-in for the host application's UiThread: a queue of idle actions and intervals that the host pumps with InvokePendingActions().
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZenbeLio.Agg.UI
{
	public class RunningInterval
	{
		internal RunningInterval(Action action, double intervalInSeconds)
		{
			Action = action;
			IntervalMs = intervalInSeconds * 1000;
			NextRunMs = UiThread.CurrentTimerMs + IntervalMs;
		}

		internal Action Action { get; }
		internal double IntervalMs { get; }
		internal double NextRunMs { get; set; }
	}

	public static class UiThread
	{
		private static readonly object locker = new object();
		private static readonly Stopwatch timer = Stopwatch.StartNew();
		private static readonly List<(double dueMs, Action action)> idleActions = new List<(double, Action)>();
		private static readonly List<RunningInterval> intervals = new List<RunningInterval>();

		public static long CurrentTimerMs => (long)timer.Elapsed.TotalMilliseconds;

		public static void RunOnIdle(Action action, double delayInSeconds = 0)
		{
			lock (locker)
			{
				idleActions.Add((CurrentTimerMs + delayInSeconds * 1000, action));
			}
		}

		public static RunningInterval SetInterval(Action action, double intervalInSeconds)
		{
			var interval = new RunningInterval(action, intervalInSeconds);
			lock (locker)
			{
				intervals.Add(interval);
			}

			return interval;
		}

		public static void ClearInterval(RunningInterval interval)
		{
			if (interval == null)
			{
				return;
			}

			lock (locker)
			{
				intervals.Remove(interval);
			}
		}

		/// <summary>The host's pump: runs, in order, the idle actions and intervals that are due.</summary>
		public static void InvokePendingActions()
		{
			var due = new List<Action>();
			lock (locker)
			{
				double now = CurrentTimerMs;
				for (int i = 0; i < idleActions.Count; i++)
				{
					if (idleActions[i].dueMs <= now)
					{
						due.Add(idleActions[i].action);
						idleActions.RemoveAt(i--);
					}
				}

				foreach (var interval in intervals)
				{
					if (interval.NextRunMs <= now)
					{
						interval.NextRunMs = now + interval.IntervalMs;
						due.Add(interval.Action);
					}
				}
			}

			foreach (var action in due)
			{
				action();
			}
		}
	}
}
