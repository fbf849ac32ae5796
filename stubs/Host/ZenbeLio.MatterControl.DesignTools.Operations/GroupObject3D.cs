// Plain stand-in for the host application's GroupObject3D: an item that only holds children.
using ZenbeLio.DataConverters3D;

namespace ZenbeLio.MatterControl.DesignTools.Operations
{
	public class GroupObject3D : Object3D
	{
	}
}
