// Plain stand-in for the host application's BedConfig: the printer being worked on and where a print of the bed is saved.
using ZenbeLio.MatterControl.Library;

namespace ZenbeLio.MatterControl
{
	public partial class BedConfig
	{
		public static PrinterConfig ActivePrinter { get; set; }

		public PrintItemWrapperContext PrintItemWrapperContext { get; } = new PrintItemWrapperContext();
	}

	public class PrintItemWrapperContext
	{
		/// <summary>The library folder a printed bed is saved to; null keeps it unsaved.</summary>
		public ILibraryContainer DestinationContext { get; set; }
	}
}
