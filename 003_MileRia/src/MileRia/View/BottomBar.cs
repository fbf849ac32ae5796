/*
 * Builds two toolbar widgets for a 3D print preview. GcodeStyleButton shows an icon for the
 * current G-code line coloring, which is stored as a string in the scene's renderer options. Its
 * popup writes a new value to those options, and a user-setting change event refreshes the icon.
 * LeftToolOptionBar stacks four view and placement buttons vertically, forwards their clicks to
 * public handler fields, enables three of them only while an object is selected, and re-localizes
 * tooltips when the language changes.
 */
using ZenbeLio.Agg;
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.Platform;
using ZenbeLio.Agg.UI;
using ZenbeLio.DataConverters3D;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl.Library;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.PolygonMesh.Processors;
using System;
using System.Collections.Generic;
using MileRia.Setting;
using MileRia.Util;

namespace MileRia.View
{
	// Button to switch between showing GCode colored by speed or extrusions
	public class GcodeStyleButton : DropButton
	{
		IconButton iconButton;
		ISceneContext sceneContext;
		/// <summary>
		/// Holds one icon for each of the two styles and is filled in the constructor. Lookups
		/// never miss because StringToStyle only returns these two keys.
		/// </summary>
		Dictionary<Util.GCodeLineColorStyle, ImageBuffer> viewIcons;
		public GcodeStyleButton(ISceneContext sceneContext, ThemeConfig theme) : base(theme)
		{
			this.sceneContext = sceneContext;
			// The popup is rebuilt by ShowViewOptions each time it opens, so its check marks read
			// the current stored value.
			PopupContent = ShowViewOptions;
			HAnchor = HAnchor.Fit;
			VAnchor = VAnchor.Fit;

			viewIcons = new Dictionary<Util.GCodeLineColorStyle, ImageBuffer>();
			viewIcons[Util.GCodeLineColorStyle.Speeds] = StaticData.Instance.LoadIcon("view_shaded.png", 16, 16, theme.InvertIcons);
			viewIcons[Util.GCodeLineColorStyle.Materials] = StaticData.Instance.LoadIcon("view_materials.png", 16, 16, theme.InvertIcons);

			// Any stored string other than "Materials", including null or empty, maps to Speeds.
			// An unexpected value therefore shows the speeds icon.
			var style = StringToStyle(sceneContext.RendererOptions.GCodeLineColorStyle);
			AddChild(iconButton = new IconButton(viewIcons[style], theme)
			{
				Selectable = false
			});

			// The handler is detached in OnClosed. Otherwise the singleton would keep a reference
			// to a closed widget and keep updating it.
			UserSettings.Instance.SettingChanged += UserSettings_SettingChanged;
		}

		public override void OnClosed(EventArgs e)
		{
			UserSettings.Instance.SettingChanged -= UserSettings_SettingChanged;
			base.OnClosed(e);
		}

		private void UserSettings_SettingChanged(object sender, StringEventArgs e)
		{
			// Other setting names are ignored. The style is reread from the renderer options
			// rather than from the event.
			if (e.Data == "GCodeLineColorStyle")
			{
				var style = StringToStyle(sceneContext.RendererOptions.GCodeLineColorStyle);
				iconButton.SetIcon(viewIcons[style]);
				// The flash is skipped while the popup is open.
				if (!MenuVisible)
				{
					iconButton.FlashBackground(theme.PrimaryAccentColor.WithContrast(theme.TextColor, 6).ToColor());
				}
			}
		}

		private GuiWidget ShowViewOptions()
		{
			var popup = new PopupMenu(theme)
			{
				CloseAfterClick = true
			};

			var children = new List<GuiWidget>();

			// The checked predicate compares the stored string. The click handler ignores
			// isChecked and always writes this style, so picking an already checked item leaves
			// the style unchanged.
			popup.CreateBoolMenuItem("Speeds".Localize(), viewIcons[Util.GCodeLineColorStyle.Speeds],
				() => sceneContext.RendererOptions.GCodeLineColorStyle == StyleToString(Util.GCodeLineColorStyle.Speeds),
				(isChecked) =>
				{
					sceneContext.RendererOptions.GCodeLineColorStyle = StyleToString(Util.GCodeLineColorStyle.Speeds);
				},
				true,
				children);

			popup.CreateBoolMenuItem("Materials".Localize(), viewIcons[Util.GCodeLineColorStyle.Materials],
				() => sceneContext.RendererOptions.GCodeLineColorStyle == StyleToString(Util.GCodeLineColorStyle.Materials),
				(isChecked) =>
				{
					sceneContext.RendererOptions.GCodeLineColorStyle = StyleToString(Util.GCodeLineColorStyle.Materials);
				},
				true,
				children);

			// set padding
			foreach (var child in popup.Children)
			{
				child.Padding = child.Padding.Clone(25);
			}
			return popup;
		}

		/// <summary>
		/// Example: "Materials" gives Materials, and "Speeds" or "speeds" gives Speeds, because the
		/// comparison is exact and case-sensitive.
		/// </summary>
		private Util.GCodeLineColorStyle StringToStyle(string style)
		{
			if (style == "Materials")
			{
				return Util.GCodeLineColorStyle.Materials;
			}
			else
			{
				return Util.GCodeLineColorStyle.Speeds;
			}
		}

		/// <summary>
		/// This is the inverse of StringToStyle for both enum values, so a round trip keeps the
		/// style.
		/// </summary>
		private string StyleToString(Util.GCodeLineColorStyle style)
		{
			if (style == Util.GCodeLineColorStyle.Materials)
			{
				return "Materials";
			}
			else
			{
				return "Speeds";
			}
		}
	}

	public class LeftToolOptionBar : FlowLayoutWidget
	{
		public IconButton homeButton { get; private set; }
		public IconButton centerButton { get; private set; }
		public IconButton flatButton { get; private set; }
		public IconButton dropButton { get; private set; }
		/// <summary>
		/// These public delegate fields are invoked with the null-conditional operator, so a click
		/// does nothing when no handler is assigned.
		/// </summary>
		public EventHandler<MouseEventArgs> HomeClickEvent;
		public EventHandler<MouseEventArgs> CenterClickEvent;
		public EventHandler<MouseEventArgs> FlatClickEvent;
		public EventHandler<MouseEventArgs> DropClickEvent;
		public LeftToolOptionBar(ThemeConfig theme) : base(FlowDirection.LeftToRight)
		{
			// The flow direction passed to the base constructor is replaced here, so the buttons
			// stack top to bottom.
			FlowDirection = FlowDirection.TopToBottom;
			HAnchor = HAnchor.Left | HAnchor.Fit;
			VAnchor = VAnchor.Top | VAnchor.Fit;
			this.BackgroundColor = theme.MinimalShade;
			Margin = new BorderDouble(10, 0, 0, 50);
			Name = "Left Options Bar";

			var iconMargin = new BorderDouble(2, 2, 0, 0);
			// This differs from iconMargin only in its fourth value, 25. It spaces every button
			// after the home button.
			var iconMargin2 = new BorderDouble(2, 2, 0, 25);

			homeButton = new IconButton(RalvonorImage.GetIcon("home_view", theme), theme)
			{
				VAnchor = VAnchor.Absolute,
				Margin = iconMargin
			};
			homeButton.Click += (s, e) => HomeClickEvent?.Invoke(s, e);
			AddChild(homeButton);

			centerButton = new IconButton(RalvonorImage.GetIcon("center", theme), theme)
			{
				VAnchor = VAnchor.Absolute,
				Margin = iconMargin2
			};
			centerButton.Click += (s, e) => CenterClickEvent?.Invoke(s, e);
			AddChild(centerButton);

			flatButton = new IconButton(RalvonorImage.GetIcon("flat", theme), theme)
			{
				VAnchor = VAnchor.Absolute,
				Margin = iconMargin2,
			};
			flatButton.Click += (s, e) => FlatClickEvent?.Invoke(s, e);
			AddChild(flatButton);

			dropButton = new IconButton(RalvonorImage.GetIcon("drop", theme), theme)
			{
				VAnchor = VAnchor.Absolute,
				Margin = iconMargin2,
			};
			dropButton.Click += (s, e) => DropClickEvent?.Invoke(s, e);
			AddChild(dropButton);

			// The bar starts with center, flat and drop disabled until UpdateObjectSelected(true)
			// is called.
			UpdateObjectSelected(false);

			LanguageWSelector.Instance.LanguageChanged += Translate;
			// The language handler is detached on close so the singleton does not keep the bar
			// alive.
			Closed += (s, e) => LanguageWSelector.Instance.LanguageChanged -= Translate;

			// This sets the tooltips once, because no language change has fired yet.
			Translate();
		}

		private void Translate()
		{
			homeButton.ToolTipText = "Home View".Localize();
			centerButton.ToolTipText = "Center Ojbect".Localize();
			flatButton.ToolTipText = "Flat".Localize();
			dropButton.ToolTipText = "Place On Bed".Localize();
		}

		public void UpdateObjectSelected(bool selected)
		{
			// The home button is never changed here, so it stays enabled whatever the selection.
			flatButton.Enabled = dropButton.Enabled = centerButton.Enabled = selected;
		}
	}
}
