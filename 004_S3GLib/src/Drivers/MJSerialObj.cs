using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace S3GLib.Drivers
{
	/// <summary>
	/// The serial link to a board: a thin wrapper over a SerialPort. BytesToRead waits up to the
	/// timeout for data and gives -1 when none came; DeviceDisconnected is raised when the port goes away.
	/// </summary>
	public class MJSerialObj
	{
		private SerialPort port;
		private int timeoutMillis = 1000;

		public event EventHandler DeviceDisconnected;

		public bool IsOpen { get { return port != null && port.IsOpen; } }

		/// <summary>Opens the named port at the given baud rate (closing any other first); false when it can't be opened.</summary>
		public bool Open(String portName, int baud)
		{
			if (IsOpen && port.PortName == portName && port.BaudRate == baud)
			{
				return true;
			}
			Close();
			try
			{
				port = new SerialPort(portName, baud, Parity.None, 8, StopBits.One);
				port.Open();
				return true;
			}
			catch (Exception e)
			{
				Base.logger.severe("Could not open " + portName + ": " + e.Message);
				return false;
			}
		}

		public void Close()
		{
			if (IsOpen)
			{
				try { port.Close(); } catch (Exception) { }
			}
		}

		public void Clear()
		{
			if (!IsOpen) return;
			try
			{
				port.DiscardInBuffer();
				port.DiscardOutBuffer();
			}
			catch (Exception e) { lost(e); }
		}

		public void SetTimeout(int millis)
		{
			timeoutMillis = millis;
			if (port != null) port.ReadTimeout = millis;
		}

		public void Write(byte[] data)
		{
			try
			{
				port.Write(data, 0, data.Length);
			}
			catch (Exception e) { lost(e); }
		}

		/// <summary>The next byte, or -1 when none came within the timeout or the link is gone.</summary>
		public int ReadByte()
		{
			try
			{
				return port.ReadByte();
			}
			catch (TimeoutException) { return -1; }
			catch (Exception e) { lost(e); return -1; }
		}

		/// <summary>The number of bytes waiting, after waiting up to the timeout for one; -1 when none came.</summary>
		public int BytesToRead
		{
			get
			{
				Stopwatch watch = Stopwatch.StartNew();
				while (true)
				{
					try
					{
						if (!IsOpen) return -1;
						int count = port.BytesToRead;
						if (count > 0) return count;
					}
					catch (Exception e) { lost(e); return -1; }
					if (watch.ElapsedMilliseconds >= timeoutMillis) return -1;
					Thread.Sleep(1);
				}
			}
		}

		private void lost(Exception e)
		{
			Base.logger.severe("Serial link lost: " + e.Message);
			Close();
			DeviceDisconnected?.Invoke(this, EventArgs.Empty);
		}
	}
}
