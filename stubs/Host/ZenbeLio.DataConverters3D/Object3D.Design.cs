// Plain stand-in for the host application's Object3D: colour, printability, invalidation and rebuild of design items.
using System;
using System.Threading.Tasks;
using ZenbeLio.Agg;

namespace ZenbeLio.DataConverters3D
{
	[Flags]
	public enum InvalidateType
	{
		DisplayValues = 8, Properties = 128
	}

	public class InvalidateArgs : EventArgs
	{
		public InvalidateArgs(IObject3D source, InvalidateType invalidateType)
		{
			Source = source;
			InvalidateType = invalidateType;
		}

		public IObject3D Source { get; }

		public InvalidateType InvalidateType { get; }
	}

	public partial class Object3D
	{
		public Color Color { get; set; }

		public virtual bool Printable => true;

		public void Invalidate(InvalidateType invalidateType)
		{
			OnInvalidate(new InvalidateArgs(this, invalidateType));
		}

		/// <summary>
		/// Empty in this stub; the host's Object3D raises its Invalidated event here.
		/// </summary>
		public virtual void OnInvalidate(InvalidateArgs invalidateArgs)
		{
		}

		public virtual Task Rebuild()
		{
			return Task.CompletedTask;
		}
	}
}
