using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Belraren.Slicing;
using MileRia.Setting;
using Xunit;
using ZenbeLio.Agg.Platform;
using ZenbeLio.DataConverters3D;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.VectorMath;
using static MileRia.Tests.MileRiaTestData;

namespace MileRia.Tests
{
    [Collection("MileRia")]
    public class MileRiaSlicingTests
    {
        static PrinterConfig PrinterWithTwoBoxes(string printerName)
        {
            var machines = ApplicationController.Instance.WMachine;
            machines.SetCurrentPrinter(printerName);
            var printer = new PrinterConfig(PrinterSettingHelper.CreatPrinterSettingsFromXml(machines.machines[printerName]));
            var a = Object3D.Load(WriteBox("slice-a.stl", 0, 0, 0, 10, 10, 10), default);
            var b = Object3D.Load(WriteBox("slice-b.stl", 0, 0, 0, 8, 8, 6), default);
            a.Matrix = Matrix4X4.CreateTranslation(90, 100, 0);
            b.Matrix = Matrix4X4.CreateTranslation(120, 100, 0);
            printer.Bed.Scene.Children.Modify(list => list.AddRange(new[] { a, b }));
            return printer;
        }

        [Fact]
        public async Task M6_CuraEngineSlicesThePlateAndCancels()
        {
            var slicer = ApplicationController.Instance.Slicer;
            slicer.Current = EngineType.CuraEngine;
            var printer = PrinterWithTwoBoxes("Belraren One");
            slicer.JsonFile.ReadAllSettingJsonFile("Belraren One", "s_normal", "m_pla", null, null);
            var events = new ConcurrentQueue<WProgress>();
            slicer.SliceProgress += (s, e) => events.Enqueue(e);

            var gcodePath = Path.Combine(Folder, "plate.gcode");
            await slicer.RunSlicing(gcodePath, printer, null, CancellationToken.None);
            WaitFor(() => events.Any(e => e.Action == ProgressAction.Exit));
            Assert.Equal(ProgressAction.StartSlicing, events.First().Action);
            Assert.Contains(events, e => e.Action == ProgressAction.Processing && e.Progress > 0 && e.Progress <= 1);
            var gcode = File.ReadAllText(gcodePath);
            Assert.Contains("G28\nM104 S215\n\nM109 S215\nT0", gcode);
            Assert.DoesNotContain("M140", gcode);
            Assert.Contains("G28 X Y\nM84", gcode);
            Assert.Contains(";LAYER:10", gcode);

            events.Clear();
            await slicer.RunSlicing(Path.Combine(Folder, "cancelled.gcode"), printer, null, CancellationToken.None);
            slicer.KillSlice();
            WaitFor(() => events.Any(e => e.Action == ProgressAction.Cancel));
            Thread.Sleep(500);
            Assert.DoesNotContain(events, e => e.Action == ProgressAction.Exit);
        }

        [Fact]
        public async Task M7_PrusaSlicerSlicesWithTheChosenProfilesAndCancels()
        {
            var slicer = ApplicationController.Instance.Slicer;
            slicer.Current = EngineType.PrusaSlicer;
            var printer = PrinterWithTwoBoxes("Belraren One");
            var profileFolder = ApplicationController.Instance.WMachine.CurrentPrinter.Name.Replace(" ", "");
            PSlicingSettingsManager OpenSettings()
            {
                var manager = new PSlicingSettingsManager();
                manager.ReadUiLayoutData(Path.Combine(StaticData.RootPath, "Belraren"));
                manager.OnPrinterChanged(ApplicationDataStorage.UserProfilePath, profileFolder);
                return manager;
            }

            var settings = OpenSettings();
            Assert.Equal(new[] { "0.20mm NORMAL", "0.30mm DRAFT" }, settings.GeneralPrintFiles.Keys);
            Assert.Equal(("0.20mm NORMAL", "PLA", "BelrarenOne"), (settings.CurrentPrintKey, settings.CurrentFilamentKey, settings.CurrentPrinterKey));
            settings.CurrentPrintKey = "0.30mm DRAFT";
            settings.SaveSelection("current_print", settings.CurrentPrintKey);
            var fill = settings.UiLayoutSetting.Print.PageSettings.SelectMany(p => p.GroupSettings).SelectMany(g => g.RowSettings).Single(r => r.Name == "fill_density");
            settings.GetCurrentPrintSettings().SetValue(fill, "35%");
            settings.GetCurrentPrintSettings().SaveIniFile();

            settings = OpenSettings();
            Assert.Equal("0.30mm DRAFT", settings.CurrentPrintKey);
            Assert.Equal("35%", settings.GetCurrentPrintSettings().GetPercentStr("fill_density"));
            var iniPath = Path.Combine(Folder, "temp_slicing.ini");
            settings.SaveTempSlicingIni(iniPath);
            var ini = File.ReadAllText(iniPath);
            Assert.Contains("fill_density = 35%\n", ini);
            Assert.Contains("filament_colour = #29B2B2\n", ini);
            Assert.Contains("start_gcode = G28 ; home all\\nM104", ini);
            Assert.DoesNotContain("compatible_printers", ini);
            Assert.DoesNotContain("brim_enable", ini);

            var events = new ConcurrentQueue<WProgress>();
            var errors = new ConcurrentQueue<string>();
            slicer.SliceProgress += (s, e) => events.Enqueue(e);
            slicer.SlicingError += errors.Enqueue;
            var gcodePath = Path.Combine(Folder, "prusa.gcode");
            await slicer.RunSlicing(gcodePath, printer, iniPath, CancellationToken.None);
            WaitFor(() => events.Any(e => e.Action == ProgressAction.Exit));
            Assert.Contains(events, e => e.Action == ProgressAction.Processing && e.Progress > 0 && e.Progress <= 1);
            var gcode = File.ReadAllText(gcodePath);
            Assert.Contains("G28 ; home all\nM104 S215\n", gcode);
            Assert.Contains("; fill_density = 35%", gcode);
            Assert.Contains("; layer_height = 0.3", gcode);

            events.Clear();
            await slicer.RunSlicing(Path.Combine(Folder, "prusa-cancelled.gcode"), printer, iniPath, CancellationToken.None);
            slicer.KillSlice();
            WaitFor(() => events.Any(e => e.Action == ProgressAction.Cancel));
            Thread.Sleep(500);
            Assert.DoesNotContain(events, e => e.Action == ProgressAction.Exit);

            File.WriteAllText(iniPath, "layer_height = abc\n");
            await slicer.RunSlicing(gcodePath, printer, iniPath, CancellationToken.None);
            WaitFor(() => errors.Any());
            Assert.Contains("layer_height", errors.Single());
        }
    }
}
