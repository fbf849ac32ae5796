/*
 * UI tests for MileRia widgets built on the shared Theme. Each test builds a view in code, drives
 * it with InvokeClick, Type and menu choices, and then checks the events it raises, the state it
 * writes into the printer, scene, user settings or slicer stores, or where it places itself. All
 * flattens a widget tree with the root first, Find and Choose pick widgets and menu items by type
 * and text, and Printer makes a machine current and builds its PrinterConfig. The webcam test sits
 * in its own LanPrinter collection and runs against a local printer started in the test folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MileRia.Setting;
using MileRia.View;
using MileRia.Widget;
using Xunit;
using ZenbeLio.Agg.UI;
using ZenbeLio.DataConverters3D;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.CustomWidgets;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.MatterControl.SlicerConfiguration;
using ZenbeLio.VectorMath;
using static MileRia.Tests.MileRiaTestData;

namespace MileRia.Tests
{
    [Collection("MileRia")]
    public class ViewTests
    {
        /// <summary>
        /// The theme is read from the singleton on every use.
        /// </summary>
        static ThemeConfig Theme => ApplicationController.Instance.Theme;

        /// <summary>
        /// Walks depth-first: the root first, then each child's subtree in child order.
        /// </summary>
        static IEnumerable<GuiWidget> All(GuiWidget root) => new[] { root }.Concat(root.Children.SelectMany(All));

        /// <summary>
        /// A null text matches any widget of the type. When nothing matches, First throws, which
        /// fails the test.
        /// </summary>
        static T Find<T>(GuiWidget root, string text = null) where T : GuiWidget => All(root).OfType<T>().First(w => text == null || w.Text == text);

        /// <summary>
        /// Clicks the menu item itself, so the selection goes through the list's own click
        /// handling.
        /// </summary>
        static void Choose(MHDropDownList list, string text) => list.MenuItems.First(m => m.Text == text).InvokeClick();

        /// <summary>
        /// Makes the machine current before building its settings, because some views read
        /// WMachine.CurrentPrinter.
        /// </summary>
        static PrinterConfig Printer(string name)
        {
            var machines = ApplicationController.Instance.WMachine;
            machines.SetCurrentPrinter(name);
            return new PrinterConfig(PrinterSettingHelper.CreatPrinterSettingsFromXml(machines.machines[name]));
        }

        [Fact]
        public void M13_ToolbarButtonsRaiseTheirEvents()
        {
            var raised = new List<string>();
            var bar = new MainViewToolBar(Theme)
            {
                ConnectEvent = (s, e) => raised.Add("connect"),
                WifiClickEvent = (s, e) => raised.Add("wifi"),
                OpenEvent = (s, e) => raised.Add("open"),
                UndoEvent = (s, e) => raised.Add("undo"),
                RedoEvent = (s, e) => raised.Add("redo"),
                SliceEvent = (s, e) => raised.Add("slice"),
                SliceSettingEvent = (s, e) => raised.Add("settings"),
            };
            // The button names are clicked in the same order as the expected tags.
            foreach (var name in new[] { "Serial Connect Button", "WiFi Connect Button", "Open Menu", "Undo Button", "Redo Button", "Slice button", "Slice Setting Button" })
            {
                All(bar).First(w => w.Name == name).InvokeClick();
            }

            Assert.Equal(new[] { "connect", "wifi", "open", "undo", "redo", "slice", "settings" }, raised);
            // The save button starts disabled.
            Assert.False(bar.SaveButton.Enabled);

            var left = new LeftToolOptionBar(Theme)
            {
                HomeClickEvent = (s, e) => raised.Add("home"),
                CenterClickEvent = (s, e) => raised.Add("center"),
                FlatClickEvent = (s, e) => raised.Add("flat"),
                DropClickEvent = (s, e) => raised.Add("drop"),
            };
            // Centre, flat and drop stay disabled until UpdateObjectSelected(true).
            Assert.False(left.centerButton.Enabled);
            left.UpdateObjectSelected(true);
            Assert.True(left.centerButton.Enabled && left.flatButton.Enabled && left.dropButton.Enabled);
            // Clicks every IconButton in tree order. The four events must follow the seven toolbar
            // tags in this order.
            All(left).OfType<IconButton>().ToList().ForEach(b => b.InvokeClick());
            Assert.Equal(new[] { "home", "center", "flat", "drop" }, raised.Skip(7));
        }

        [Fact]
        public void M13_ViewModeBarSwitchesThePrinterView()
        {
            var printer = Printer("Belraren One");
            var bar = new ViewModelOptionBar(Theme, printer);
            // A click on the bar sets the printer's view mode. Setting ViewMode directly must
            // update which button is checked, so the bar follows the printer in both directions.
            bar.Layers3DButton.InvokeClick();
            Assert.Equal(PartViewMode.Layers3D, printer.ViewState.ViewMode);
            Assert.False(bar.ModelViewButton.Checked);
            printer.ViewState.ViewMode = PartViewMode.Model;
            Assert.True(bar.ModelViewButton.Checked);
            Assert.False(bar.Layers3DButton.Checked);
            printer.ViewState.ViewMode = PartViewMode.Layers2D;
            Assert.True(bar.Layers2DButton.Checked);
            printer.ViewState.ViewMode = PartViewMode.Model;
            Assert.True(bar.ModelViewButton.Checked);

            // A bar without a printer shows the model view and follows nothing.
            new ViewModelOptionBar(Theme, null).Layers3DButton.InvokeClick();
        }

        [Fact]
        public void M13_GcodeStyleButtonSetsTheUserSetting()
        {
            var printer = Printer("Belraren One");
            // The style starts at "Speeds". Choosing "Materials" in the popup must write the user
            // setting and close the menu.
            printer.Bed.RendererOptions.GCodeLineColorStyle = "Speeds";
            var button = new GcodeStyleButton(printer.Bed, Theme);
            button.InvokeClick();
            Find<GuiWidget>(button.Popup, "Materials").InvokeClick();
            Assert.Equal("Materials", UserSettings.Instance.get("GCodeLineColorStyle"));
            Assert.False(button.MenuVisible);

            // Changed elsewhere, the button flashes.
            var icon = Find<IconButton>(button);
            printer.Bed.RendererOptions.GCodeLineColorStyle = "Speeds";
            // The flash colour must differ from the default after the renderer option changes.
            Assert.NotEqual(default, icon.FlashColor);
        }

        [Fact]
        public void M13_CuraPanelEditReachesTheStoreAndTheSlice()
        {
            var printer = Printer("Belraren Duo");
            var slicer = ApplicationController.Instance.Slicer;
            var view = new SliceSettingsViewC(Theme, printer, new Vector2(800, 600));
            // Loads the current printer, Belraren Duo, into the Cura panel. It must then show two
            // tabs, a visible prime tower row and an enabled bed temperature row.
            view.OnPrinterChanged(null, ApplicationController.Instance.WMachine.CurrentPrinter);
            Assert.Equal(new[] { "Basic", "Advanced" }, view.AllTabs.Select(t => ((GuiWidget)t).Text));
            Assert.True(view.SpecialRow["prime_tower_enable"].Visible && view.SpecialRow["material_bed_temperature"].Enabled);

            ((TextEditWidget)view.AllUIField["layer_height"].Content).Type("0.3");
            Choose(All(view).OfType<DropDownRow>().First(r => r.Title == "Support").dropDown, "Everywhere");
            // Switching the heated bed off must disable the bed temperature row.
            Find<RoundedToggleSwitch>(view.SpecialRow["machine_heated_bed"]).InvokeClick();
            Assert.Equal(0.3, slicer.JsonFile.GetUISettingNumberValue("layer_height"));
            Assert.Equal(1, slicer.JsonFile.GetComboSupportIndex());
            Assert.False(view.SpecialRow["material_bed_temperature"].Enabled);

            slicer.Current = Belraren.Slicing.EngineType.CuraEngine;
            // Slices a 10 x 10 x 3 box at 90..100. The G-code header must show the layer height
            // typed in the panel. Wait blocks on the task, and WaitFor pumps the queue until Exit.
            printer.Bed.Scene.Children.Modify(list => list.Add(Object3D.Load(WriteBox("view-box.stl", 90, 90, 0, 100, 100, 3), default)));
            var gcodePath = Path.Combine(Folder, "view.gcode");
            var exited = false;
            slicer.SliceProgress += (s, e) => exited |= e.Action == Belraren.Slicing.ProgressAction.Exit;
            slicer.RunSlicing(gcodePath, printer, null, default).Wait();
            WaitFor(() => exited);
            Assert.Contains(";Layer height: 0.3", File.ReadAllText(gcodePath));

            // SetValueAction writes a setting by key and edit type, without a UI field.
            view.SetValueAction("wall_thickness", "0.8", SliceSettingData.DataEditTypes.POSITIVE_DOUBLE);
            Assert.Equal(0.8, slicer.JsonFile.GetUISettingNumberValue("wall_thickness"));
        }

        [Fact]
        public void M13_PrusaSlicerPanelEditReachesTheIni()
        {
            var printer = Printer("Belraren One");
            var view = new SliceSettingsViewP(Theme, printer, new Vector2(800, 600));
            view.OnPrinterChanged(null, ApplicationController.Instance.WMachine.CurrentPrinter);
            Assert.Equal(new[] { "Basic", "Print Settings" }, view.AllTabs.Take(2).Select(t => ((GuiWidget)t).Text));
            var profiles = All(view).OfType<DropDownRow>().First(r => r.Title == "Profile").dropDown;
            // Choosing a profile sets CurrentPrintKey. The test switches back to NORMAL so the
            // later edits land in NORMAL.
            Choose(profiles, "0.30mm DRAFT");
            Assert.Equal("0.30mm DRAFT", view.SettingsManager.CurrentPrintKey);
            Choose(profiles, "0.20mm NORMAL");

            var splitter = Find<Splitter>(view);
            // Panel2 is emptied first, so the tree click must put the layer_height row back into
            // it.
            splitter.Panel2.RemoveChildren();
            Find<TreeNode>(view, "Layers and perimeters").InvokeClick();
            Assert.Contains(view.AllSettingRows["layer_height"].Content, All(splitter.Panel2));
            ((TextEditWidget)view.AllSettingRows["layer_height"].UIField.Content).Type("0.25");
            ((TextEditWidget)view.AllSettingRows["fill_density"].UIField.Content).Type("150");
            Choose(Find<WDropDownList>(All(view).First(w => w.Name == "support Row")), "Everywhere");
            // Writes the edits to disk. A fresh manager must read back NORMAL, 0.25 and
            // "everywhere", and the typed fill density of 150 must come back as "99.99".
            view.SaveMemoryData2File();

            var saved = new Belraren.Slicing.PSlicingSettingsManager();
            saved.ReadUiLayoutData(Path.Combine(ZenbeLio.Agg.Platform.StaticData.RootPath, "Belraren"));
            saved.OnPrinterChanged(ZenbeLio.MatterControl.DataStorage.ApplicationDataStorage.UserProfilePath, "BelrarenOne");
            var print = saved.GetCurrentPrintSettings();
            Assert.Equal(("0.20mm NORMAL", 0.25f, "everywhere"), (saved.CurrentPrintKey, print.GetFloat("layer_height"), print.GetSupportStr()));
            Assert.Equal("99.99", print.GetPercentStr("fill_density"));

            // A text setting hands on whatever the user types.
            var index = 0;
            // A row of type "string" hands the typed text to ValueChanged unchanged.
            var notes = new MileRia.View.Slicing.SettingRowView(Theme, printer, new Belraren.Slicing.UiRowSetting { Name = "notes", Type = "string", DefaultValue = "" }, ref index);
            object typed = null;
            notes.ValueChanged = (row, value) => typed = value;
            ((TextEditWidget)notes.UIField.Content).Type("slow first layer");
            Assert.Equal("slow first layer", typed);
        }

        [Fact]
        public void M13_ObjectPanelScalesRotatesAndMovesAsOneUndoStep()
        {
            var printer = Printer("Belraren Duo");
            var scene = printer.Bed.Scene;
            var panel = new SelectedObjectPanelW(Theme, printer);
            panel.OnExtruderTrainsChanged(0);
            // The box is 10 x 20 x 5 at the origin, and selecting it must make the panel visible.
            var box = Object3D.Load(WriteBox("panel-box.stl", 0, 0, 0, 10, 20, 5), default);
            scene.Children.Modify(list => list.Add(box));
            scene.SelectedItem = box;
            Assert.True(panel.Visible);

            void Type(string column, string axis, string value) =>
                ((TextEditWidget)All(All(panel).OfType<EditorSetttingColumn>().First(c => c.titleWidget.Text == column)).First(w => w.Name == axis + " Field")).Type(value);
            // The expected bounds follow from a factor of 2 on all three axes, which gives 20 x 40
            // x 10. Turned 90 degrees, that covers 40 by 20. The centre X moves from 5 by 5 to 10,
            // giving X -10..30, Y 0..20 and Z 0..10.
            Type("Scale", "X", "20");
            Type("Rotate", "Z", "90");
            Type("Translation", "X", "5");
            int steps = scene.UndoBuffer.UndoCount;
            Find<TextButton>(panel, "OK").InvokeClick();

            var bounds = box.GetAxisAlignedBoundingBox();
            Assert.Equal(new[] { -10.0, 0, 0, 30, 20, 10 }, new[] { bounds.MinXYZ.X, bounds.MinXYZ.Y, bounds.MinXYZ.Z, bounds.MaxXYZ.X, bounds.MaxXYZ.Y, bounds.MaxXYZ.Z }.Select(v => Math.Round(v, 6)));
            // All three edits must form a single undo step, and undoing it restores the identity
            // matrix.
            Assert.Equal(steps + 1, scene.UndoBuffer.UndoCount);
            scene.UndoBuffer.Undo();
            Assert.Equal(Matrix4X4.Identity, box.Matrix);

            // In percentage mode 200 doubles the size.
            Find<RoundedToggleSwitch>(panel).InvokeClick();
            // With the percentage switch on, 200 must take X from 10 to 20. Rounding to six places
            // absorbs floating-point error.
            Type("Scale", "X", "200");
            Find<TextButton>(panel, "OK").InvokeClick();
            Assert.Equal(20, Math.Round(box.GetAxisAlignedBoundingBox().XSize, 6));
            scene.UndoBuffer.Undo();

            Choose(Find<WDropDownList>(panel), "Left");
            // Choosing "Left" must set the box's material to LeftExtruder and switch the render
            // type to Materials.
            Assert.Equal((panel.LeftExtruder, ZenbeLio.RenderOpenGl.RenderTypes.Materials), (box.MaterialIndex, printer.Bed.ViewState.RenderType));
        }

        [Fact]
        public void M13_CopyViewHandsOnItsCount()
        {
            var parent = new GuiWidget { Width = 800, Height = 600 };
            var copy = new CopyView(Theme, parent);
            parent.AddChild(copy);
            // In an 800 x 600 parent the view is expected at (200, 200).
            Assert.Equal(new Vector2(200, 200), copy.Position);
            (int, bool)? handedOn = null;
            copy.OKAction = (count, arrange) => handedOn = (count, arrange);
            Find<TextEditWidget>(copy).Type("3");
            // The switch click turns arrange off. OK must hand on (3, false), and the view closes
            // later, which WaitFor waits for while pumping the queue.
            Find<RoundedToggleSwitch>(copy).InvokeClick();
            Find<TextButton>(copy, "OK").InvokeClick();
            Assert.Equal((3, false), handedOn);
            WaitFor(() => copy.HasBeenClosed);
        }

        [Fact]
        public void M13_PrinterPageMakesTheChosenPrinterCurrent()
        {
            var machines = ApplicationController.Instance.WMachine;
            machines.SetCurrentPrinter("Belraren One");
            var page = new PrinterPage();
            // The page shows the current printer and its extruder count. Choosing Duo must make it
            // current and show "2".
            Assert.Equal(("Belraren One", "1"), (page.dropDownList.SelectedLabel, page.ExtruderCoutLabel.Text));
            Choose(page.dropDownList, "Belraren Duo");
            Assert.Equal(("Belraren Duo", "2"), (machines.CurrentPrinter.Name, page.ExtruderCoutLabel.Text));
            page.Close();
        }

        [Fact]
        public void M12_SwitchingTheLanguageRelabelsTheViews()
        {
            var printer = Printer("Belraren One");
            var toolbar = new MainViewToolBar(Theme);
            var cura = new SliceSettingsViewC(Theme, printer, new Vector2(800, 600));
            var panel = new SelectedObjectPanelW(Theme, printer);
            var menu = new PopupMenu(Theme);
            // The menu item and button are labelled through the LangExtension helpers before the
            // switch, so the switch must relabel widgets that already exist.
            var menuItem = MileRia.Util.LangExtension.CreateMenuItemL(menu, "Save");
            var menuButton = new ToolMenuItem(Theme, "", menu);
            MileRia.Util.LangExtension.SetTextL(menuButton, "Open File");
            try
            {
                // The finally block switches back to English even if an assertion fails, so later
                // tests see English labels.
                LanguageWSelector.Instance.SetLanguage("zh-CN");
                Assert.Equal(("打开文件", "保存"), (menuButton.MenuText, menuItem.Text));
                Assert.Equal(("切片", "串口连接"), (toolbar.SliceButton.Text, toolbar.SerialButton.ToolTipText));
                Assert.Equal(new[] { "基本", "高级" }, cura.AllTabs.Select(t => ((GuiWidget)t).Text));
                Assert.Equal("无", All(cura).OfType<DropDownRow>().First(r => r.Title == "Support").dropDown.MenuItems[0].Text);
                Assert.Equal("层高", Find<TextWidget>(All(cura).First(w => w.Name == "layer_height Row")).Text);
                Assert.Equal("确定", Find<TextButton>(panel).Text);
            }
            finally
            {
                LanguageWSelector.Instance.SetLanguage("en");
            }

            // After switching back, the toolbar must read "Slice" again.
            Assert.Equal("Slice", toolbar.SliceButton.Text);
        }

        [Fact]
        public void M13_ManualSupportViewEditsTheSupportSize()
        {
            var view = new ManualSupportView(Theme, Printer("Belraren One"));
            // The three fields in tree order are size X, size Y and angle.
            var edits = All(view).OfType<TextEditWidget>().ToList();
            edits[0].Type("3.5");
            edits[2].Type("45");
            // A non-numeric Y leaves the earlier value of 2.0 in place.
            edits[1].Type("wide");
            Assert.Equal((3.5, 2.0, 45.0), (view.MSSettings.SizeX, view.MSSettings.SizeY, view.MSSettings.Angle));
        }

        /// <summary>
        /// A minimal drawable whose Description mirrors its Title and which starts enabled.
        /// </summary>
        class Overlay : IDrawable
        {
            public string Title { get; set; }

            public string Description => Title;

            public bool Enabled { get; set; } = true;
        }

        [Fact]
        public void M13_RenderOptionsSwitchOverlaysOff()
        {
            var layer = new Object3DControlsLayer();
            layer.Drawables.Add(new Overlay { Title = "Grid" });
            layer.ItemDrawables.Add(new Overlay { Title = "Shadow" });
            var button = new RenderOptionsButtonW(Theme, layer);
            button.InvokeClick();
            // The popup must hold one switch per drawable, all checked to match their Enabled
            // state. The second switch controls the first item drawable.
            var switches = All(button.Popup).OfType<RoundedToggleSwitch>().ToList();
            Assert.True(switches.All(s => s.Checked));
            switches[1].InvokeClick();
            Assert.Equal((true, false), (layer.Drawables[0].Enabled, layer.ItemDrawables[0].Enabled));
        }

        [Fact]
        public void M13_TabControlShowsTheClickedTab()
        {
            var tabs = new TabControlW(Theme);
            var first = new ToolTab("a", "A", null, new GuiWidget(), Theme);
            var second = new ToolTab("b", "B", null, new GuiWidget(), Theme);
            tabs.AddTab(first);
            tabs.AddTab(second);
            var changed = 0;
            tabs.ActiveTabChanged += (s, e) => changed++;
            second.InvokeClick();
            // Clicking the second tab must select key "b" at index 1, raise exactly one change
            // event, and hide the first tab's content.
            Assert.Equal(("b", 1, 1), (tabs.SelectedTabKey, tabs.SelectedTabIndex, changed));
            Assert.Equal((false, true), (first.TabContent.Visible, second.TabContent.Visible));
            tabs.SelectedTabKey = "a";
            Assert.True(first.TabContent.Visible);

            // A tab added at position 0 comes first in the list and in the bar.
            tabs.AddTab(new ToolTab("c", "C", null, new GuiWidget(), Theme), 0);
            Assert.Equal(new[] { "c", "a", "b" }, tabs.AllTabs.Select(t => t.Key));
            // The bar's action area must list the tabs in the same order as AllTabs.
            Assert.Equal(tabs.AllTabs, tabs.TabBar.ActionArea.Children.Cast<ITab>());
        }

        /// <summary>
        /// item1 holds the text the list uses as the row key, and item3 holds the status.
        /// </summary>
        static ThreeItemRow Row(string name, string status)
        {
            var row = new ThreeItemRow(new ZenbeLio.Agg.UI.BorderDouble(1));
            row.item1.Text = name;
            row.item3.Text = status;
            return row;
        }

        [Fact]
        public void M13_ThreeColumnListKeepsOneRowPerKey()
        {
            var list = new ThreeColumnListBox(new ZenbeLio.Agg.RectangleDouble(0, 0, 400, 200));
            list.AddRow(Row("One", "Idle"));
            list.AddRow(Row("Duo", "Idle"));
            // A second row with the key "One" updates the existing row's status instead of adding
            // a row.
            list.AddRow(Row("One", "Printing"));
            var selected = 0;
            list.SelectedValueChanged += (s, e) => selected++;
            // Clicks the container whose only child is the "One" row.
            All(list).First(w => w.Children.Count == 1 && w.Children[0] is ThreeItemRow row && row.Key == "One").InvokeClick();
            // Index 1 is expected because the list holds a row with the key "" before "One", which
            // also shows after Duo is removed.
            Assert.Equal((1, "Printing", 1), (list.SelectedIndex, list.SelectedItem.item3.Text, selected));
            list.RemoveRow("Duo");
            Assert.Equal(new[] { "", "One" }, All(list).OfType<ThreeItemRow>().Select(r => r.Key));
        }

        [Fact]
        public void M13_ProgressWidgetShowsProgressAndCloses()
        {
            var widget = new ProgressMessageWidget(Theme, new Vector2(400, 200));
            widget.UpdateProgress("Slicing", 0.4567);
            // 0.4567 must read "45.67%" after the title, with the ratio passed to the bar
            // unchanged.
            Assert.Equal(("Slicing :45.67%", 0.4567), (widget.textWidget.Text, widget.progressBar.RatioComplete));
            var closed = false;
            // Captures Visible at the moment the event fires. It must still be true then, and the
            // widget is hidden afterwards.
            widget.CloseEvent = (s, e) => closed = widget.Visible;
            widget.CloseButton.InvokeClick();
            Assert.True(closed);
            Assert.False(widget.Visible);
        }

        [Fact]
        public void M13_RelativeWindowOpensBelowOrAboveItsWidget()
        {
            var window = new SystemWindow(800, 600);
            // Heights grow upward. The row sits at y 50, so "high" spans 450..470 and "low" spans
            // 50..70 in window terms.
            var row = window.AddChild(new GuiWidget { Position = new Vector2(0, 50) });
            var low = row.AddChild(new GuiWidget { Position = new Vector2(100, 0), Height = 20 });
            var high = row.AddChild(new GuiWidget { Position = new Vector2(100, 400), Height = 20 });
            // Below "high" there is room for 100 pixels, so the window takes 350..450. "low" has
            // only 50 pixels below, so its window opens above at 70.
            Assert.Equal(new Vector2(100, 350), new RelativeWindow(200, 100, high, Theme).Position);
            Assert.Equal(new Vector2(100, 70), new RelativeWindow(200, 100, low, Theme).Position);

            // Opening downward with too little room but more than 50 pixels, the window is shortened to fit.
            var middle = row.AddChild(new GuiWidget { Position = new Vector2(100, 150), Height = 20 });
            var shortened = new RelativeWindow(200, 300, middle, Theme);
            // "middle" starts at 200, which leaves less than the 300 requested. The window shrinks
            // to 195 and starts at 5, so it ends at 200.
            Assert.Equal((new Vector2(100, 5), 195.0), (shortened.Position, shortened.Height));
        }
    }

    [Collection("LanPrinter")]
    public class ViewCameraTests
    {
        [Fact]
        public void M13_WebcamWidgetShowsTheCameraFrames()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Folder, "camera")).FullName;
            // Starts a local printer serving camera frames from the folder. The using statement
            // disposes it even if WaitFor times out.
            using var printer = LanPrinter.LanPrinterStandIn.Start(folder);
            printer.CameraColor = (10, 200, 30);
            var webcam = new WebCamWidget(new Vector2(64, 48));
            webcam.Connect("127.0.0.1");
            var screen = new ZenbeLio.Agg.Image.ImageBuffer(64, 48);
            // Redraws into the 64 x 48 buffer until the centre pixel comes close to the camera
            // colour (10, 200, 30), within the thresholds.
            WaitFor(() =>
            {
                webcam.OnDraw(screen.NewGraphics2D());
                var pixel = screen.GetPixel(32, 24);
                return pixel.green > 180 && pixel.red < 40 && pixel.blue < 60;
            });
            webcam.Close();
        }
    }
}
