// Plain stand-in for the host application's Object3DControlsLayer: the overlays drawn over the 3D view, each one switched on or off.
using System.Collections.Generic;

namespace ZenbeLio.MatterControl.PartPreviewWindow
{
	public class Object3DControlsLayer
	{
		public List<IDrawable> Drawables { get; } = new List<IDrawable>();

		public List<IDrawable> ItemDrawables { get; } = new List<IDrawable>();
	}

	public interface IDrawable
	{
		string Title { get; }

		string Description { get; }

		bool Enabled { get; set; }
	}
}
