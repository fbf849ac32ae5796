// Plain stand-in for the host application's SendAndWaitForGCode: sends G-code lines to a printer, then calls back once the printer has taken them.
using System;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.DesignTools
{
	public class SendAndWaitForGCode
	{
		public bool IsWaiting { get; private set; }

		public void SendAndWait(PrinterConfig printer, string[] lines, Action onComplete)
		{
			IsWaiting = true;
			foreach (var line in lines)
			{
				printer.Connection.QueueLine(line);
			}

			UiThread.RunOnIdle(() =>
			{
				IsWaiting = false;
				onComplete();
			});
		}
	}
}
