// Plain stand-in for the host application's SceneActions: arranges the scene's items side by side around the bed centre.
using System.Linq;
using ZenbeLio.DataConverters3D;
using ZenbeLio.VectorMath;

namespace ZenbeLio.MatterControl.PartPreviewWindow
{
	public static class SceneActions
	{
		public const double Spacing = 5;

		public static System.Threading.Tasks.Task AutoArrangeChildren(InteractiveScene scene, Vector3 bedCenter)
		{
			AutoArrangeChildrenSync(scene, bedCenter);
			return System.Threading.Tasks.Task.CompletedTask;
		}

		/// <summary>Puts the items in a row along X, on the bed, the row centred on bedCenter; arranges of one scene run one at a time.</summary>
		public static void AutoArrangeChildrenSync(InteractiveScene scene, Vector3 bedCenter)
		{
			lock (scene)
			{
				var items = scene.Children.Where(c => !c.GetAxisAlignedBoundingBox().IsEmpty).ToList();
				double width = items.Sum(i => i.GetAxisAlignedBoundingBox().XSize) + Spacing * (items.Count - 1);
				double x = bedCenter.X - width / 2;
				foreach (var item in items)
				{
					var bounds = item.GetAxisAlignedBoundingBox();
					var offset = new Vector3(x - bounds.MinXYZ.X, bedCenter.Y - bounds.Center.Y, -bounds.MinXYZ.Z);
					item.Matrix = item.Matrix * Matrix4X4.CreateTranslation(offset);
					x += bounds.XSize + Spacing;
				}
			}
		}
	}
}
