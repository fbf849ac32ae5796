// Plain stand-in for the host application's GetPrinterResponse: sends a G-code line and watches the printer's answers for a success or failure text, or the timeout.
using System;
using System.Linq;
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

		private readonly PrinterConfig printer;

		public GetPrinterResponse(PrinterConfig printer, string gcode, string okResponse, string failResponsesCsv, int timeoutSeconds, OnTimeout onTimeout)
		{
			this.printer = printer;
			var failResponses = failResponsesCsv.Split(',', StringSplitOptions.RemoveEmptyEntries);
			EventHandler<string> lineReceived = null;
			lineReceived = (s, line) =>
			{
				if (ResponseState != ResponseStates.Waiting)
				{
					return;
				}

				if (line.Contains(okResponse))
				{
					ResponseState = ResponseStates.Success;
				}
				else if (failResponses.Any(f => line.Contains(f)))
				{
					ResponseState = ResponseStates.Failure;
				}
			};
			printer.Connection.LineReceived += lineReceived;
			printer.Connection.QueueLine(gcode);
			UiThread.RunOnIdle(() =>
			{
				printer.Connection.LineReceived -= lineReceived;
				if (ResponseState == ResponseStates.Waiting)
				{
					ResponseState = onTimeout == OnTimeout.Success ? ResponseStates.Success : ResponseStates.Failure;
				}
			}, timeoutSeconds);
		}

		public ResponseStates ResponseState { get; private set; }
	}
}
