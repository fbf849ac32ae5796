// Plain stand-in for the host application's renderer options: kept as user settings.
namespace ZenbeLio.MatterControl
{
	public class RendererOptions
	{
		/// <summary>How G-code lines are coloured ("Speeds" or "Materials"); the user setting of the same name.</summary>
		public string GCodeLineColorStyle
		{
			get => UserSettings.Instance.get("GCodeLineColorStyle");
			set => UserSettings.Instance.set("GCodeLineColorStyle", value);
		}
	}
}
