// Plain stand-in for the host application's BedConfig: a printer's bed, its scene and the content loaded on it.
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MatterControl.Printing;
using ZenbeLio.DataConverters3D;
using ZenbeLio.MatterControl.Library;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.VectorMath;

namespace ZenbeLio.MatterControl
{
	public partial class BedConfig
	{
		public BedConfig(PrinterConfig printer)
		{
			Printer = printer;
		}

		public PrinterConfig Printer { get; }

		public InteractiveScene Scene { get; private set; } = new InteractiveScene();

		public EditContext EditContext { get; private set; }

		public GCodeFile LoadedGCode { get; private set; }

		/// <summary>The printer's print_center setting ("x,y").</summary>
		public Vector2 BedCenter
		{
			get
			{
				var parts = (Printer?.Settings?.GetValue("print_center") ?? "").Split(',');
				double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x);
				double.TryParse(parts.Length > 1 ? parts[1] : "", NumberStyles.Float, CultureInfo.InvariantCulture, out double y);
				return new Vector2(x, y);
			}
		}

		/// <summary>Loads a G-code file as the content to print, or a model file as a new scene.</summary>
		public Task LoadContent(EditContext editContext)
		{
			return Task.Run(() =>
			{
				EditContext = editContext;
				var path = editContext.SourceFilePath;
				if (editContext.IsGGCodeSource)
				{
					LoadedGCode = GCodeMemoryFile.Load(path);
					Scene = new InteractiveScene();
					Printer.ViewState.ViewMode = PartViewMode.Layers3D;
				}
				else
				{
					LoadedGCode = null;
					Scene = new InteractiveScene();
					var item = Object3D.Load(path, CancellationToken.None);
					if (item != null)
					{
						Scene.Children.Add(item);
					}
				}
			});
		}
	}
}
