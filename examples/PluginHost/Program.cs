// The host's part and no more: creates the host stand-in's application and a printer, creates the
// plug-ins and calls Initialize(), raises the events that bring up their UI, pumps UiThread and
// prints the widgets it got.
// Usage: dotnet run --project examples/PluginHost -- [MAKE MODEL [FIRMWARE_VERSION]]
// MCWS_BASE_URL points the plug-ins at the web services (for example the stand-in in stubs/WebServices).
using System;
using System.Diagnostics;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.Extensibility;
using ZenbeLio.MatterControl.Plugins.CloudServices;
using ZenbeLio.MatterControl.Plugins.MarlinFirmwareUpdatePlugin;
using ZenbeLio.MatterControl.PrinterCommunication;
using ZenbeLio.MatterControl.SlicerConfiguration;

namespace PluginHost
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var application = ApplicationController.Instance;

			var settings = new PrinterSettings { ID = "printer-1" };
			settings.SetValue(SettingsKey.make, args.Length > 1 ? args[0] : "Acme");
			settings.SetValue(SettingsKey.model, args.Length > 1 ? args[1] : "Mk1");
			settings.SetValue(SettingsKey.com_port, "/dev/ttyUSB0");
			var printer = new PrinterConfig(settings);

			IApplicationPlugin[] plugins = { new MarlinFirmwareUpdatePlugin(), new AuthenticationPlugin(), new CloudServicesPlugin() };
			foreach (var plugin in plugins)
			{
				plugin.Initialize();
				Console.WriteLine($"Plug-in: {plugin.MetaData.Name} ({plugin.MetaData.UUID})");
			}

			var manualControls = new ManualPrinterControls(printer, application.Theme);
			var topBar = new GuiWidget { Name = "Top Bar" };
			application.OnApplicationTopBarCreated(topBar);

			printer.Connection.CommunicationState = CommunicationStates.Connected;
			printer.Connection.OnFirmwareVersionRead(args.Length > 2 ? args[2] : "1.0.0");

			var pumping = Stopwatch.StartNew();
			while (pumping.ElapsedMilliseconds < 3000)
			{
				UiThread.InvokePendingActions();
				System.Threading.Thread.Sleep(20);
			}

			PrintTree(topBar, 0);
			PrintTree(manualControls, 0);
			foreach (var line in printer.Connection.TerminalLog.Lines)
			{
				Console.WriteLine("terminal: " + line);
			}
		}

		private static void PrintTree(GuiWidget widget, int depth)
		{
			string name = string.IsNullOrEmpty(widget.Name) ? "" : $" Name=\"{widget.Name}\"";
			string text = string.IsNullOrEmpty(widget.Text) ? "" : $" Text=\"{widget.Text}\"";
			string toolTip = string.IsNullOrEmpty(widget.ToolTipText) ? "" : $" ToolTip=\"{widget.ToolTipText}\"";
			string hidden = widget.Visible ? "" : " (hidden)";
			Console.WriteLine($"{new string(' ', depth * 2)}{widget.GetType().Name}{name}{text}{toolTip}{hidden}");
			foreach (var child in widget.Children)
			{
				PrintTree(child, depth + 1);
			}
		}
	}
}
