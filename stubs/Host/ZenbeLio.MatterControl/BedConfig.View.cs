// Plain stand-in for the host application's BedConfig: the view side of the bed (how it renders, the G-code it shows).
using MatterControl.Printing;
using ZenbeLio.RenderOpenGl;

namespace ZenbeLio.MatterControl
{
	public partial class BedConfig : ISceneContext
	{
		public RendererOptions RendererOptions { get; } = new RendererOptions();

		public BedViewState ViewState { get; } = new BedViewState();

		/// <summary>Loads the G-code of the edited item, if it has any and none is loaded.</summary>
		public void EnsureGCodeLoaded()
		{
			if (LoadedGCode == null && EditContext?.IsGGCodeSource == true)
			{
				LoadedGCode = GCodeMemoryFile.Load(EditContext.SourceFilePath);
			}
		}
	}

	public class BedViewState
	{
		public RenderTypes RenderType { get; set; } = RenderTypes.Shaded;
	}
}
