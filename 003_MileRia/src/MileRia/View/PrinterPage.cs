/*
 * Builds a read-only dialog that lists the machines held by
 * ApplicationController.Instance.WMachine in a drop-down and shows the chosen one's extruder
 * count, bed shape, center and size. The constructor lays out fixed rows, then subscribes to
 * PrintersLoaded and runs the load handler once so the list fills right away. Each load fills the
 * drop-down and printerNames in the same order, so a selected index maps directly to a name.
 * Picking an entry makes it the current printer and refreshes the labels. The size row is rebuilt
 * on every refresh because its fields depend on the bed shape.
 */
namespace MileRia.View
{
    using ZenbeLio.Agg;
    using ZenbeLio.Agg.UI;
    using ZenbeLio.Localizations;
    using ZenbeLio.MatterControl;
    using ZenbeLio.VectorMath;
    using System;
    using System.Collections.Generic;

    public class PrinterPage : DialogPage
    {
        private FlowLayoutWidget sizeRow;
        public TextWidget ExtruderCoutLabel { get; private set; }
        public TextWidget ShapeValueLabel { get; private set; }
        public TextWidget ovx { get; private set; }
        public TextWidget ovy { get; private set; }
        public MHDropDownList dropDownList { get; private set; }
        private Color RowBackColor = new Color(235, 235, 235);
        private readonly BorderDouble LabelMargin = new BorderDouble(5, 0, 20, 0);
        private readonly BorderDouble TextMiddleMargin = new BorderDouble(0, 0, 20, 0);
        private readonly int valueTextWidth = 50;
        /// <summary>
        /// Mirrors the drop-down items by position, because OnPrinterSeletionChange reads names
        /// from it by SelectedIndex instead of from the drop-down.
        /// </summary>
        private List<string> printerNames;

        public PrinterPage() : base("Close".Localize(), false)
        {
            this.WindowTitle = "Printer Setting"
                .Localize();
            this.MinimumSize = new Vector2(480 * GuiWidget.DeviceScale, 520 * GuiWidget.DeviceScale);
            this.WindowSize = new Vector2(500 * GuiWidget.DeviceScale, 550 * GuiWidget.DeviceScale);

            // The header row is hidden, so the window title and the rows added to contentRow are
            // the only visible text.
            this.headerRow.Visible = false;
            printerNames = new List<string>();
            AddView();
            EventRegitser();
        }

        private void AddView()
        {
            this.dropDownList = new MHDropDownList("", this.theme, direction: Direction.Down, maxHeight: 300 * DeviceScale)
            {
                HAnchor = HAnchor.Stretch,
                VAnchor = VAnchor.Center,
                MenuItemsPadding = new BorderDouble(10, 7, 7, 7),
            };
            dropDownList.Name = "DropDown List";
            dropDownList.Margin = 0;
            // The minimum size is pinned to the bounds as measured right after construction, so
            // the stretching drop-down cannot shrink below them.
            dropDownList.MinimumSize = new Vector2(dropDownList.LocalBounds.Width, dropDownList.LocalBounds.Height);
            dropDownList.SelectionChanged += OnPrinterSeletionChange;
            var namelabel = CreatKeyLabel("Name".Localize());

            var namerow = CreatRow(10, 0);
            namerow.AddChild(namelabel);
            namerow.AddChild(dropDownList);
            contentRow.AddChild(namerow);

            var extruderCoutKeyLabel = CreatKeyLabel("Extruder Count".Localize());
            ExtruderCoutLabel = CreatLabel("1");

            var coutrow = CreatRow(2, 0);
            coutrow.AddChild(extruderCoutKeyLabel);
            coutrow.AddChild(ExtruderCoutLabel);
            contentRow.AddChild(coutrow);

            var ShapeKeyLabel = CreatKeyLabel("Shape".Localize());
            // A width of -1 makes the shape value stretch over the rest of its row.
            ShapeValueLabel = CreatLabel("Rectangle".Localize(), -1);

            var shaperow = CreatRow(2, 0);
            shaperow.AddChild(ShapeKeyLabel);
            shaperow.AddChild(ShapeValueLabel);
            contentRow.AddChild(shaperow);

            var centerKeyLabel = this.CreatKeyLabel("Center".Localize());
            var xl = this.CreatKeyLabel("X");
            ovx = this.CreatLabel("0", this.TextMiddleMargin, valueTextWidth);
            var yl = this.CreatKeyLabel("Y");
            ovy = this.CreatLabel("0", valueTextWidth);

            var centerrow = CreatRow(2, 0);
            centerrow.AddChild(centerKeyLabel);
            centerrow.AddChild(xl);
            centerrow.AddChild(ovx);
            centerrow.AddChild(yl);
            centerrow.AddChild(ovy);
            contentRow.AddChild(centerrow);

            // Left empty here; UpdateSettingUi fills it once a printer is known.
            sizeRow = CreatRow();
            contentRow.AddChild(sizeRow);
        }

        /// <summary>
        /// Every row is 40 units high with the shared grey background; top and bottom become
        /// vertical margins, and the name row passes 10 to sit further below the title.
        /// </summary>
        FlowLayoutWidget CreatRow(int top = 2, int bottom = 0)
        {
            return new FlowLayoutWidget(FlowDirection.LeftToRight)
            {
                Height = 40,
                MinimumSize = new Vector2(10, 40),
                VAnchor = VAnchor.Absolute,
                HAnchor = HAnchor.Stretch,
                Margin = new BorderDouble(0, bottom, 0, top),
                BackgroundColor = RowBackColor,
            };
        }

        /// <summary>
        /// Builds the label through the int overload, then overrides its margin. Calls with only a
        /// title and an int, like the one for ovy, bind to the other overload and keep the default
        /// margin.
        /// </summary>
        private TextWidget CreatLabel(string title, BorderDouble labelMargin, int width = 0)
        {
            TextWidget label = CreatLabel(title, width);
            label.Margin = labelMargin;
            return label;
        }

        /// <summary>
        /// Key labels get a trailing colon, grey text and LabelMargin, so "Name" is shown as
        /// "Name:" with 20 units of space to its right.
        /// </summary>
        private TextWidget CreatKeyLabel(string title)
        {
            var label = CreatLabel(title + ":", LabelMargin);
            label.TextColor = new Color(100, 100, 100);
            return label;
        }

        /// <summary>
        /// A width of -1 stretches the label. A positive width fixes it, so 50 gives a 50-unit
        /// column whose minimum width is also 50. A width of 0, or any other negative value, leaves
        /// the default anchor.
        /// </summary>
        private TextWidget CreatLabel(string title, int width = 0)
        {
            var label = new TextWidget(title, pointSize: 12)
            {
                VAnchor = VAnchor.Center,
            };
            if (width == -1)
            {
                label.HAnchor = HAnchor.Stretch;
            }
            else if (width > 0)
            {
                label.HAnchor = HAnchor.Absolute;
                label.Width = width;
                label.MinimumSize = new Vector2(width, 0);
            }
            return label;
        }

        /// <summary>
        /// Removes the handler added in EventRegitser; otherwise the controller would keep a
        /// reference to this page and refresh its widgets after close.
        /// </summary>
        public override void OnClosed(EventArgs e)
        {
            ApplicationController.Instance.WMachine.PrintersLoaded -= OnPrintersLoad;
            base.OnClosed(e);
        }

        public void EventRegitser()
        {
            ApplicationController.Instance.WMachine.PrintersLoaded += OnPrintersLoad;
            // Runs once with null arguments, which the handler never reads, so the list fills
            // without waiting for the next load.
            OnPrintersLoad(null, null);
        }

        private void Translate()
        {

        }

        /// <summary>
        /// Both lists are cleared first, so repeated loads neither duplicate entries nor put the
        /// name list out of step with the menu. The last-used printer name then chooses the initial
        /// selection.
        /// </summary>
        private void OnPrintersLoad(object s, EventArgs e)
        {
            this.dropDownList.MenuItems.Clear();
            this.printerNames.Clear();
            foreach (KeyValuePair<String, System.Xml.XmlNode> kv in ApplicationController.Instance.WMachine.machines)
            {
                this.dropDownList.AddItem(kv.Key);
                this.printerNames.Add(kv.Key);
            }
            string lastPrinterName = ApplicationController.Instance.WMachine.GetLastPrinterName();
            int index = printerNames.FindIndex(0, printerNames.Count, (string name) =>
            {
                return name == lastPrinterName;
            });
            // FindIndex returns -1 when the last printer name is not among the machines; then
            // nothing is selected and the labels keep their placeholder values.
            if (index > -1 && index < printerNames.Count)
            {
                this.dropDownList.SelectedIndex = index;
                UpdateSettingUi(printerNames[index]);
            }
        }

        private void OnPrinterSeletionChange(object s, EventArgs e)
        {
            var index = this.dropDownList.SelectedIndex;
            // Assumes SelectedIndex is a valid position in printerNames, which holds because both
            // lists are filled together in OnPrintersLoad.
            ApplicationController.Instance.WMachine.SetCurrentPrinter(printerNames[index]);
            UpdateSettingUi(printerNames[index]);
        }

        private void UpdateSettingUi(string name)
        {
            // If no machine is found under the name, every label, including the size row, keeps
            // its earlier content.
            var machine = ApplicationController.Instance.WMachine.GetPrinter(name);
            if (machine != null)
            {
                ExtruderCoutLabel.Text = machine.ExtruderCount.ToString();
                ovx.Text = machine.PrinterCenter.X.ToString();
                ovy.Text = machine.PrinterCenter.Y.ToString();
                ShapeValueLabel.Text = machine.bedShape.ToString().Localize();

                // Old size widgets are removed before the "Size:" key is added again, so switching
                // printers does not append a second set.
                sizeRow.RemoveChildren();
                var sizelabel = CreatKeyLabel("Size".Localize());
                sizeRow.AddChild(sizelabel);
                // Circular beds show the diameter from Size.X and the height from Size.Z. Other
                // shapes show X, Y and Z. The last value in each case has no trailing margin.
                if (machine.bedShape == ZenbeLio.MatterControl.SlicerConfiguration.BedShape.Circular)
                {
                    var drel = CreatKeyLabel("Diameter".Localize());
                    var drev = CreatLabel(machine.Size.X.ToString(), TextMiddleMargin);
                    var hl = CreatKeyLabel("Height".Localize());
                    var hv = CreatLabel(machine.Size.Z.ToString());

                    sizeRow.AddChild(drel);
                    sizeRow.AddChild(drev);
                    sizeRow.AddChild(hl);
                    sizeRow.AddChild(hv);
                }
                else
                {
                    var xl = CreatKeyLabel("X");
                    var xv = CreatLabel(machine.Size.X.ToString(), TextMiddleMargin);
                    var yl = CreatKeyLabel("Y");
                    var yv = CreatLabel(machine.Size.Y.ToString(), TextMiddleMargin);
                    var zl = CreatKeyLabel("Z");
                    var zv = CreatLabel(machine.Size.Z.ToString());
                    sizeRow.AddChild(xl);
                    sizeRow.AddChild(xv);
                    sizeRow.AddChild(yl);
                    sizeRow.AddChild(yv);
                    sizeRow.AddChild(zl);
                    sizeRow.AddChild(zv);
                }

            }
        }
    }
}
