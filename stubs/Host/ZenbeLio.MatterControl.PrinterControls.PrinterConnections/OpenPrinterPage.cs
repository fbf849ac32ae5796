// Plain stand-in for the host application's OpenPrinterPage: lists the store's printers; its button closes the dialog.
using System.Linq;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl.SlicerConfiguration;

namespace ZenbeLio.MatterControl.PrinterControls.PrinterConnections
{
	public class OpenPrinterPage : DialogPage
	{
		public OpenPrinterPage(string continueButtonText)
		{
			HeaderText = "Select Printer";
			foreach (var printerInfo in ProfileManager.Instance.ActiveProfiles.ToList())
			{
				contentRow.AddChild(new TextWidget(printerInfo.Name) { Name = printerInfo.ID });
			}

			var continueButton = theme.CreateDialogButton(continueButtonText);
			continueButton.Click += (s, e) => UiThread.RunOnIdle(() => DialogWindow?.Close());
			AddPageAction(continueButton);
		}
	}
}
