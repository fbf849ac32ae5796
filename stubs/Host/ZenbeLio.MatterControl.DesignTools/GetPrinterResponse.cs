// Plain stand-in for the host application's GetPrinterResponse: sends a G-code line; no printer answers (no printer is driven), so the state is the one given for the timeout once it has passed.
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.DesignTools
{
	public class GetPrinterResponse
	{
		public enum ResponseStates
		{
			Waiting, Success, Failure
		}

		public enum OnTimeout
		{
			Success, Failure
		}

		public GetPrinterResponse(PrinterConfig printer, string gcode, string okResponse, string failResponsesCsv, int timeoutSeconds, OnTimeout onTimeout)
		{
			printer.Connection.QueueLine(gcode);
			UiThread.RunOnIdle(() =>
			{
				ResponseState = onTimeout == OnTimeout.Success ? ResponseStates.Success : ResponseStates.Failure;
			}, timeoutSeconds);
		}

		public ResponseStates ResponseState { get; private set; }
	}
}
