// Plain stand-in for the host application's RenderTypes (how the bed's models are coloured).
namespace ZenbeLio.RenderOpenGl
{
	public enum RenderTypes
	{
		Shaded,
		Materials,
	}
}
