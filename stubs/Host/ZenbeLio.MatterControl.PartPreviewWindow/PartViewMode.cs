// Plain stand-in for the host application's PartViewMode: what the bed view shows.
namespace ZenbeLio.MatterControl.PartPreviewWindow
{
	public enum PartViewMode
	{
		Layers2D,
		Layers3D,
		Model
	}
}
