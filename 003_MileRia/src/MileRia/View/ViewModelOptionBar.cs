/*
 * Shows a bar of radio icon buttons that switches the printer's view between model, 3D layer and
 * 2D layer modes, and follows mode changes made elsewhere. The constructor builds the three
 * buttons around one shared sibling list and records each in ViewModes under its mode. A click
 * goes to SwitchModesClick, which sets printer.ViewState.ViewMode. Mode changes arrive through
 * ViewModeChanged in OnViewModelChanged, which checks the matching button. The
 * buttonIsBeingClicked flag, shared by the two handlers, keeps a mode change started by a click
 * from being handled again as an outside change. Translate must be called to give the model and 3D
 * buttons their tooltips.
 */
using ZenbeLio.Agg;
using ZenbeLio.Agg.Platform;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.CustomWidgets;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using PartPreviewWindow = ZenbeLio.MatterControl.PartPreviewWindow;

namespace MileRia.View
{
	public class ViewModelOptionBar : FlowLayoutWidget
	{
		private ThemeConfig theme;
		private PrinterConfig printer;
		/// <summary>
		/// Set only while SwitchModesClick runs, so OnViewModelChanged leaves the button state
		/// alone during that time.
		/// </summary>
		private bool buttonIsBeingClicked = false;

		public ViewModelOptionBar(ThemeConfig theme, PrinterConfig printer)
			: base(FlowDirection.LeftToRight)
		{
			this.HAnchor = HAnchor.Center | HAnchor.Fit;
			this.VAnchor = VAnchor.Top | VAnchor.Fit;
			this.BackgroundColor = theme.MinimalShade;
			this.Name = "View Options Bar";

			this.theme = theme;
			this.printer = printer;
			ViewModes = new Dictionary<PartPreviewWindow.PartViewMode, RadioIconButton>();
			ButtonGroupB = new ObservableCollection<GuiWidget>();
			// Each icon is loaded at 16 by 16 pixels from the ViewTransformControls folder and
			// inverted when the theme asks for it.
			string filename = Path.Combine("ViewTransformControls", "model.png");

			this.ModelViewButton = new RadioIconButton(StaticData.Instance.LoadIcon(filename, 16, 16, theme.InvertIcons), theme)
			{
				SiblingRadioButtonList = ButtonGroupB,
				Name = "Model View Button",
				Checked = (printer != null && printer.ViewState.ViewMode == PartPreviewWindow.PartViewMode.Model) || printer == null,
				Margin = theme.ButtonSpacing,
			};
			this.ModelViewButton.Click += this.SwitchModesClick;
			ButtonGroupB.Add(this.ModelViewButton);
			this.AddChild(ModelViewButton);
			ViewModes.Add(PartPreviewWindow.PartViewMode.Model, ModelViewButton);

			filename = Path.Combine("ViewTransformControls", "gcode_3d.png");

			this.Layers3DButton = new RadioIconButton(StaticData.Instance.LoadIcon(filename, 16, 16, theme.InvertIcons), theme)
			{
				SiblingRadioButtonList = ButtonGroupB,
				Name = "Layers3D Button",
				Checked = (printer != null ? printer.ViewState.ViewMode == PartPreviewWindow.PartViewMode.Layers3D : false),
				Margin = theme.ButtonSpacing
			};
			this.Layers3DButton.Click += this.SwitchModesClick;
			ButtonGroupB.Add(this.Layers3DButton);
			this.AddChild(Layers3DButton);
			ViewModes.Add(PartPreviewWindow.PartViewMode.Layers3D, Layers3DButton);

			filename = Path.Combine("ViewTransformControls", "gcode_2d.png");

			this.Layers2DButton = new RadioIconButton(StaticData.Instance.LoadIcon(filename, 16, 16, theme.InvertIcons), theme)
			{
				SiblingRadioButtonList = ButtonGroupB,
				Name = "Layers2D Button",
				Checked = (printer != null ? printer.ViewState.ViewMode == PartPreviewWindow.PartViewMode.Layers2D : false),
				ToolTipText = "2D Layer View".Localize(),
				Margin = theme.ButtonSpacing,
			};
			this.Layers2DButton.Click += this.SwitchModesClick;
			// The 2D button joins the radio group and ViewModes but is not added as a child, so
			// it is never shown; it is checked while the view is in 2D layer mode.
			ButtonGroupB.Add(this.Layers2DButton);
			ViewModes.Add(PartPreviewWindow.PartViewMode.Layers2D, Layers2DButton);

			// Without a printer there is no view mode to follow.
			if (printer != null)
			{
				printer.ViewState.ViewModeChanged += OnViewModelChanged;
			}
		}
		public ObservableCollection<GuiWidget> ButtonGroupB { get; private set; }

		public Dictionary<PartPreviewWindow.PartViewMode, RadioIconButton> ViewModes { get; private set; }

		public RadioIconButton ModelViewButton { get; private set; }

		public RadioIconButton Layers3DButton { get; private set; }

		public RadioIconButton Layers2DButton { get; private set; }

		/// <summary>
		/// Only the model and 3D buttons get tooltips here, because the 2D button's tooltip is set
		/// in the constructor.
		/// </summary>
		public void Translate()
		{
			Layers3DButton.ToolTipText = "3D Layer View".Localize();
			ModelViewButton.ToolTipText = "Model View".Localize();
		}

		/// <summary>
		/// Picks the mode by the sender's Name, so these strings must match the names set in the
		/// constructor. Any other named sender falls through to Model. Nothing changes without a
		/// printer or when the sender is not a GuiWidget.
		/// </summary>
		private void SwitchModesClick(object sender, MouseEventArgs e)
		{
			buttonIsBeingClicked = true;

			GuiWidget clickedButton = sender as GuiWidget;
			if (clickedButton != null && printer != null)
			{
				if (clickedButton.Name == "Layers2D Button")
				{
					printer.ViewState.ViewMode = PartPreviewWindow.PartViewMode.Layers2D;
					// The layer views need G-code, so it is loaded after the mode is switched. The
					// model view does not load it.
					printer.Bed.EnsureGCodeLoaded();
				}
				else if (clickedButton.Name == "Layers3D Button")
				{
					printer.ViewState.ViewMode = PartPreviewWindow.PartViewMode.Layers3D;
					printer.Bed.EnsureGCodeLoaded();
				}
				else
				{
					printer.ViewState.ViewMode = PartPreviewWindow.PartViewMode.Model;
				}
			}

			buttonIsBeingClicked = false;
		}

		private void OnViewModelChanged(object s, PartPreviewWindow.ViewModeChangedEventArgs e)
		{
			// Each of the three view modes has its button in ViewModes.
			var button = ViewModes[e.ViewMode];
			// The button is checked only when the change did not come from a click on this bar.
			if (button != null && ViewModes[e.PreviousMode] != null && !buttonIsBeingClicked)
			{
				button.Checked = true;
			}
		}
	}
}
