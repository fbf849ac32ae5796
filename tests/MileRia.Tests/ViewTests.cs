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
        static ThemeConfig Theme => ApplicationController.Instance.Theme;

        static IEnumerable<GuiWidget> All(GuiWidget root) => new[] { root }.Concat(root.Children.SelectMany(All));

        static T Find<T>(GuiWidget root, string text = null) where T : GuiWidget => All(root).OfType<T>().First(w => text == null || w.Text == text);

        static void Choose(MHDropDownList list, string text) => list.MenuItems.First(m => m.Text == text).InvokeClick();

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
            foreach (var name in new[] { "Serial Connect Button", "WiFi Connect Button", "Open Menu", "Undo Button", "Redo Button", "Slice button", "Slice Setting Button" })
            {
                All(bar).First(w => w.Name == name).InvokeClick();
            }

            Assert.Equal(new[] { "connect", "wifi", "open", "undo", "redo", "slice", "settings" }, raised);
            Assert.False(bar.SaveButton.Enabled);

            var left = new LeftToolOptionBar(Theme)
            {
                HomeClickEvent = (s, e) => raised.Add("home"),
                CenterClickEvent = (s, e) => raised.Add("center"),
                FlatClickEvent = (s, e) => raised.Add("flat"),
                DropClickEvent = (s, e) => raised.Add("drop"),
            };
            Assert.False(left.centerButton.Enabled);
            left.UpdateObjectSelected(true);
            Assert.True(left.centerButton.Enabled && left.flatButton.Enabled && left.dropButton.Enabled);
            All(left).OfType<IconButton>().ToList().ForEach(b => b.InvokeClick());
            Assert.Equal(new[] { "home", "center", "flat", "drop" }, raised.Skip(7));
        }

        [Fact]
        public void M13_ViewModeBarSwitchesThePrinterView()
        {
            var printer = Printer("Belraren One");
            var bar = new ViewModelOptionBar(Theme, printer);
            bar.Layers3DButton.InvokeClick();
            Assert.Equal(PartViewMode.Layers3D, printer.ViewState.ViewMode);
            Assert.False(bar.ModelViewButton.Checked);
            printer.ViewState.ViewMode = PartViewMode.Model;
            Assert.True(bar.ModelViewButton.Checked);
            Assert.False(bar.Layers3DButton.Checked);
        }

        [Fact]
        public void M13_GcodeStyleButtonSetsTheUserSetting()
        {
            var printer = Printer("Belraren One");
            printer.Bed.RendererOptions.GCodeLineColorStyle = "Speeds";
            var button = new GcodeStyleButton(printer.Bed, Theme);
            button.InvokeClick();
            Find<GuiWidget>(button.Popup, "Materials").InvokeClick();
            Assert.Equal("Materials", UserSettings.Instance.get("GCodeLineColorStyle"));
            Assert.False(button.MenuVisible);

            // Changed elsewhere, the button flashes.
            var icon = Find<IconButton>(button);
            printer.Bed.RendererOptions.GCodeLineColorStyle = "Speeds";
            Assert.NotEqual(default, icon.FlashColor);
        }

        [Fact]
        public void M13_CuraPanelEditReachesTheStoreAndTheSlice()
        {
            var printer = Printer("Belraren One");
            var slicer = ApplicationController.Instance.Slicer;
            var view = new SliceSettingsViewC(Theme, printer, new Vector2(800, 600));
            view.OnPrinterChanged(null, ApplicationController.Instance.WMachine.CurrentPrinter);
            Assert.Equal(new[] { "Basic", "Advanced" }, view.AllTabs.Select(t => ((GuiWidget)t).Text));
            Assert.False(view.SpecialRow["prime_tower_enable"].Visible);

            ((TextEditWidget)view.AllUIField["layer_height"].Content).Type("0.3");
            Choose(All(view).OfType<DropDownRow>().First(r => r.Title == "Support").dropDown, "Everywhere");
            Find<RoundedToggleSwitch>(view.SpecialRow["machine_heated_bed"]).InvokeClick();
            Assert.Equal(0.3, slicer.JsonFile.GetUISettingNumberValue("layer_height"));
            Assert.Equal(1, slicer.JsonFile.GetComboSupportIndex());
            Assert.True(view.SpecialRow["material_bed_temperature"].Enabled);

            // The engine as the slicing tests lay it out.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(MileRiaSlicingTests).TypeHandle);
            slicer.Current = Belraren.Slicing.EngineType.CuraEngine;
            printer.Bed.Scene.Children.Modify(list => list.Add(Object3D.Load(WriteBox("view-box.stl", 90, 90, 0, 100, 100, 3), default)));
            var gcodePath = Path.Combine(Folder, "view.gcode");
            var exited = false;
            slicer.SliceProgress += (s, e) => exited |= e.Action == Belraren.Slicing.ProgressAction.Exit;
            slicer.RunSlicing(gcodePath, printer, null, default).Wait();
            WaitFor(() => exited);
            Assert.Contains(";Layer height: 0.3", File.ReadAllText(gcodePath));
        }
    }
}
