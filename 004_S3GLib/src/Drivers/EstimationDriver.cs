using System;
using System.Collections.Generic;
using S3GLib.Enum;
using S3GLib.Point;

namespace S3GLib.Drivers
{
	/// <summary>
	/// A driver that runs no machine: it adds up the time the commands would take,
	/// from the move lengths and feedrates, the homing moves and the dwells.
	/// </summary>
	public class EstimationDriver : DriverBaseImplementation
	{
		private double buildTime = 0;   // seconds

		protected override Point5d reconcilePosition() { return new Point5d(); }

		public override void queuePoint(Point5d p, double feedrate)
		{
			Point5d delta = new Point5d();
			delta.sub(p, getPosition());
			delta.absolute();
			double length = moveLength(delta);
			if (length > 0)
			{
				if (feedrate <= 0)
				{
					feedrate = getSafeFeedrate(delta);
				}
				if (feedrate > 0)
				{
					buildTime += length / feedrate * 60.0;
				}
			}
			setInternalPosition(p);
		}

		/// <summary>Homing moves each axis back to its end (0, or its length when homing to the maximum).</summary>
		public override void homeAxes(List<AxisId> axes, bool positive, double feedrate)
		{
			Point5d position = getPosition();
			Point5d homingFeedrates = machine.getHomingFeedrates();
			double longest = 0;
			foreach (AxisId axis in axes)
			{
				double end = positive ? machine.getAxisLengths().axis(axis) : 0;
				double rate = feedrate > 0 ? feedrate : homingFeedrates.axis(axis);
				if (rate > 0)
				{
					longest = Math.Max(longest, Math.Abs(position.axis(axis) - end) / rate * 60.0);
				}
				position.setAxis(axis, end);
			}
			buildTime += longest;
			setInternalPosition(position);
		}

		public override void delay(long millis)
		{
			buildTime += millis / 1000.0;
		}

		/// <summary>The estimated time, in seconds.</summary>
		public double getBuildTime() { return buildTime; }

		/// <summary>A build time as hours, minutes and seconds.</summary>
		public static String getBuildTimestring(double seconds)
		{
			long total = (long)Math.Round(seconds);
			return string.Format("{0}:{1:00}:{2:00}", total / 3600, (total / 60) % 60, total % 60);
		}
	}
}
