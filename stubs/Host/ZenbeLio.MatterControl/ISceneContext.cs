// Plain stand-in for the host application's ISceneContext: what a view of a scene reads (its renderer options).
namespace ZenbeLio.MatterControl
{
	public interface ISceneContext
	{
		RendererOptions RendererOptions { get; }
	}
}
