// Plain stand-in for the host application's ITab: a tab with a key and the widget it shows.
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.PartPreviewWindow
{
	public interface ITab
	{
		string Key { get; }

		GuiWidget TabContent { get; }
	}
}
