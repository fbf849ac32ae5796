// Plain stand-in for the host application's PrinterConfig helpers: the printable items of a scene.
using System.Collections.Generic;
using System.Linq;
using ZenbeLio.DataConverters3D;

namespace ZenbeLio.MatterControl
{
	public static class PrinterConfigExtensions
	{
		public static IEnumerable<IObject3D> PrintableItems(this PrinterConfig printer, IObject3D scene)
		{
			return scene.Children.Where(c => (c as Object3D)?.Printable != false);
		}
	}
}
