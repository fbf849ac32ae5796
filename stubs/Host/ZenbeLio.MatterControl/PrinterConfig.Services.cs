// Plain stand-in for the host application's PrinterConfig: its connection state as text and replacing its settings.
using ZenbeLio.MatterControl.SlicerConfiguration;

namespace ZenbeLio.MatterControl
{
	public partial class PrinterConfig
	{
		/// <summary>The connection state in words, as the host shows it.</summary>
		public string PrinterConnectionStatus => Connection.CommunicationState.ToString();

		public void SwapToSettings(PrinterSettings printerSettings)
		{
			Settings = printerSettings;
		}
	}
}
