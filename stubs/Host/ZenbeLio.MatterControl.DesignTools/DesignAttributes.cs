// Plain stand-in for the host application's design-item attributes (how the editor shows an item and what it needs).
using System;

namespace ZenbeLio.MatterControl.DesignTools
{
	[AttributeUsage(AttributeTargets.Class)]
	public class OrderChildrenByIndexAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class HideMeterialAndColorAttribute : Attribute
	{
	}

	/// <summary>The item's features need a permission the user may not hold (ApplicationController.UserHasPermission).</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class RequiresPermissionsAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class HideFromEditorAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class DisplayAsTimeAttribute : Attribute
	{
	}
}
