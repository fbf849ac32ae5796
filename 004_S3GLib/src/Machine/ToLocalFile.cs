/*
 * Writes a job to a file instead of running it. The constructor asks the driver, which must
 * implement SDCardCapture, to begin capturing under the given name, and a Direct builder then
 * produces the content as runNext is called. If setup throws, setupFailed stays true, finished()
 * reports true at once and the line counts are -1.
 */
using System;
using System.IO;

using S3GLib.Packets;
using S3GLib.Drivers;
using S3GLib.Except;
using S3GLib.GCode;

namespace S3GLib.Machine
{
	public class ToLocalFile : MachineBuilder
	{
		private Direct directBuilder;
		private SDCardCapture sdcc;

		public bool x3gFinished = false;
		public bool setupFailed = true;

		public ToLocalFile( Driver driver, GCodeSource source, String remoteName )
		{
			sdcc = (SDCardCapture)driver;

			//create a file in flash memory and start writing packets to it
			try
			{
				sdcc.beginFileCapture( remoteName );
				directBuilder = new Direct( driver, source );
				setupFailed = false;
			}
			catch ( Exception ) 
			{
				Base.logger.log( "Build to file failed: File Not Found!" );
			}
		}

		public bool finished()
		{
			if ( setupFailed )
			{
				return true;
			}
			else
			{
				// Once Direct is done, the capture is closed here. A failure to close is only
				// logged, and the job still counts as finished.
				if ( directBuilder.finished() )
				{
					try
					{
						sdcc.endFileCapture();
						Base.logger.info( "Finished writing to file!" );
					}
					catch ( Exception )
					{
						Base.logger.log( "Could not finish writing to file" );
					}
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		public void kill()
		{

		}

		public void runNext()
		{
			if ( directBuilder != null )
			{
				directBuilder.runNext();
			}
		}

		public int getLinesTotal()
		{
			if ( directBuilder == null )
				return -1;
			else
				return directBuilder.getLinesTotal();
		}

		public int getLinesProcessed()
		{
			if ( directBuilder == null )
				return -1;
			else
				return directBuilder.getLinesProcessed();
		}

		public bool isInteractive()
		{
			return false;
		}

		public JobTarget getTarget()
		{
			return JobTarget.FILE;
		}
	}
}
