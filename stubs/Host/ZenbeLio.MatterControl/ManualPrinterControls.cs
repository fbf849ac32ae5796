// Plain stand-in for the host application's ManualPrinterControls: a printer's controls page, which lets plug-ins add their sections.
using System;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl
{
	public class AddPluginControlsEventArgs : EventArgs
	{
		private readonly GuiWidget container;

		public AddPluginControlsEventArgs(GuiWidget container, PrinterConfig printer)
		{
			this.container = container;
			Printer = printer;
		}

		public PrinterConfig Printer { get; }

		public void AddPluginWidget(GuiWidget pluginWidget)
		{
			container.AddChild(pluginWidget);
		}
	}

	public class ManualPrinterControls : FlowLayoutWidget
	{
		public ManualPrinterControls(PrinterConfig printer, ThemeConfig theme)
			: base(FlowDirection.TopToBottom)
		{
			Name = "ManualPrinterControls";
			AddPluginControls?.Invoke(this, new AddPluginControlsEventArgs(this, printer));
		}

		public static event EventHandler<AddPluginControlsEventArgs> AddPluginControls;
	}
}
