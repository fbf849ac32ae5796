/*
 * Base for worker objects. start() runs the subclass's run() on a background thread at highest
 * priority. stop() sets a volatile flag that run() polls through isStopRequested(), then waits up
 * to 5 seconds for the thread to end, except when called from that thread itself.
 */
using System;
using System.Threading;

using S3GLib;
using S3GLib.Stream;
using S3GLib.Except;
using S3GLib.Drivers;
using S3GLib.Packets;
using S3GLib.Enum;

namespace S3GLib.Machine
{
	public abstract class S3GThread : IDisposable
	{
		private Thread mThread;

		public abstract void run();
		public abstract void Dispose();

		public void start()
		{
			mThread = new Thread( run );
			mThread.IsBackground = true;
			mThread.Priority = ThreadPriority.Highest;
			mThread.Start();
		}

		private volatile bool stopRequested = false;

		/// <summary>Asks run() to return and waits a while for the thread to end.</summary>
		public void stop()
		{
			stopRequested = true;
			if ( mThread != null && mThread != Thread.CurrentThread )
			{
				mThread.Join( 5000 );
			}
		}

		protected bool isStopRequested()
		{
			return stopRequested;
		}

		public bool isAlive()
		{
			return true;
		}
	}

}
