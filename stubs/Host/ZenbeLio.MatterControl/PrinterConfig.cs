// Plain stand-in for the host application's PrinterConfig: one printer, its settings and its connection.
using System;
using ZenbeLio.MatterControl.PrinterCommunication;
using ZenbeLio.MatterControl.SlicerConfiguration;

namespace ZenbeLio.MatterControl
{
	public partial class PrinterConfig
	{
		public PrinterConfig(PrinterSettings settings)
		{
			Settings = settings;
			Connection = new PrinterConnection(this);
			Bed = new BedConfig(this);
		}

		public BedConfig Bed { get; }

		public PrinterViewState ViewState { get; } = new PrinterViewState();

		public PrinterSettings Settings { get; private set; }

		public PrinterConnection Connection { get; }

		public event EventHandler Disposed;
	}
}
