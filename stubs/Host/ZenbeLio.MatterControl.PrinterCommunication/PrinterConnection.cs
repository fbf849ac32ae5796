// Plain stand-in for the host application's PrinterConnection: the connection's state and events, its port
// (the printer's com_port setting) and its terminal log. No printer is driven: the host sets the state and
// reports the firmware version that a connected printer would send.
using System;
using System.IO;
using ZenbeLio.MatterControl.SlicerConfiguration;

namespace ZenbeLio.MatterControl.PrinterCommunication
{
	public enum CommunicationStates
	{
		Disconnected, FailedToConnect, Connected, PreparingToPrint, Printing, PrintingFromSd, Paused, FinishedPrint
	}

	public partial class PrinterConnection
	{
		private readonly PrinterConfig printer;
		private CommunicationStates communicationState = CommunicationStates.Disconnected;

		public PrinterConnection(PrinterConfig printer)
		{
			this.printer = printer;
		}

		public static event EventHandler AnyCommunicationStateChanged;

		public event EventHandler CommunicationStateChanged;

		public event EventHandler FirmwareVersionRead;

		public TerminalLog TerminalLog { get; } = new TerminalLog();

		public string ComPort => printer.Settings.GetValue(SettingsKey.com_port);

		public string FirmwareVersion { get; private set; }

		public string DeviceCode { get; private set; }

		public CommunicationStates CommunicationState
		{
			get => communicationState;
			set
			{
				if (communicationState != value)
				{
					communicationState = value;
					CommunicationStateChanged?.Invoke(this, EventArgs.Empty);
					AnyCommunicationStateChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public bool IsConnected => communicationState != CommunicationStates.Disconnected
			&& communicationState != CommunicationStates.FailedToConnect;

		/// <summary>What the connection does once a printer answers with its firmware version.</summary>
		public void OnFirmwareVersionRead(string firmwareVersion, string deviceCode = null)
		{
			FirmwareVersion = firmwareVersion;
			DeviceCode = deviceCode;
			FirmwareVersionRead?.Invoke(this, EventArgs.Empty);
		}

		public void Disable()
		{
			CommunicationState = CommunicationStates.Disconnected;
		}

		/// <summary>Resets the board on ComPort by toggling DTR; fails when the printer names no port.</summary>
		public void ArduinoDtrReset()
		{
			if (string.IsNullOrEmpty(ComPort))
			{
				throw new IOException("No serial port is set for this printer.");
			}
		}
	}
}
