// Plain stand-in for the host application's HAnchor and VAnchor (how a widget is placed in its parent; stored only).
using System;

namespace ZenbeLio.Agg.UI
{
	[Flags]
	public enum HAnchor
	{
		Absolute = 0,
		Left = 1,
		Center = 2,
		Right = 4,
		Fit = 8,
		Stretch = Left | Right,
		MaxFitOrStretch = Fit | Stretch,
		ParentLeftRight = Left | Right,
	}

	[Flags]
	public enum VAnchor
	{
		Absolute = 0,
		Bottom = 1,
		Center = 2,
		Top = 4,
		Fit = 8,
		Stretch = Bottom | Top,
		ParentTopBottomStretch = Bottom | Top,
	}
}
