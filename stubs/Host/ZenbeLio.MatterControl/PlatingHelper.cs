// Plain stand-in for the host application's PlatingHelper: moves an item along X until it is clear of others.
using System.Collections.Generic;
using System.Linq;
using ZenbeLio.DataConverters3D;
using ZenbeLio.VectorMath;

namespace ZenbeLio.MatterControl
{
	public static class PlatingHelper
	{
		/// <summary>Moves the item down or up until the bottom of its bounds lies at z 0.</summary>
		public static void PlaceOnBed(IObject3D item)
		{
			var bounds = item.GetAxisAlignedBoundingBox();
			if (!bounds.IsEmpty)
			{
				item.Matrix = item.Matrix * Matrix4X4.CreateTranslation(0, 0, -bounds.MinXYZ.Z);
			}
		}

		public static void MoveToOpenPositionRelativeGroup(IObject3D item, IEnumerable<IObject3D> itemsToAvoid)
		{
			var others = itemsToAvoid.Where(o => o != item).Select(o => o.GetAxisAlignedBoundingBox()).Where(b => !b.IsEmpty).ToList();
			var blocking = others.Where(b => b.IntersectsXY(item.GetAxisAlignedBoundingBox())).ToList();
			while (blocking.Any())
			{
				double shift = blocking.Max(b => b.MaxXYZ.X) - item.GetAxisAlignedBoundingBox().MinXYZ.X + 2;
				item.Matrix = item.Matrix * Matrix4X4.CreateTranslation(shift, 0, 0);
				blocking = others.Where(b => b.IntersectsXY(item.GetAxisAlignedBoundingBox())).ToList();
			}
		}
	}
}
