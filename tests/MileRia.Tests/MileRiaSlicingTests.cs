/*
 * End-to-end slicing tests that run the CuraEngine and PrusaSlicer executables linked into the
 * install folder on a plate with two boxes, then check progress events, the written G-code,
 * cancellation and failure reporting. PrinterWithTwoBoxes makes a printer current in the shared
 * machine list and places both boxes relative to the bed centre. WallExtents reads back where the
 * engine put each mesh's outer walls, so the placement can be checked. The tests share the
 * ApplicationController slicer: the Current engine they set and the event handlers they add are
 * never undone, and they stay on the shared slicer for later tests.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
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
        // Two models placed apart on the plate, left of and right of its centre: a 10 mm cube at (-40, -10)
        // and an 8 x 4 mm bar turned 90 degrees, so that it covers 4 x 8 mm from (26, -10).
        static PrinterConfig PrinterWithTwoBoxes(string printerName)
        {
            // The shared current printer is set before the settings are built, because callers
            // later read WMachine.CurrentPrinter for its profiles and materials.
            var machines = ApplicationController.Instance.WMachine;
            machines.SetCurrentPrinter(printerName);
            var printer = new PrinterConfig(PrinterSettingHelper.CreatPrinterSettingsFromXml(machines.machines[printerName]));
            var center = printer.Bed.BedCenter;
            var a = Object3D.Load(WriteBox("slice-a.stl", 0, 0, 0, 10, 10, 10), default);
            var b = Object3D.Load(WriteBox("slice-b.stl", 0, 0, 0, 8, 4, 6), default);
            // Relative to the centre, the cube spans X -40..-30 and Y -10..0.
            a.Matrix = Matrix4X4.CreateTranslation(center.X - 40, center.Y - 10, 0);
            // The rotation is applied before the translation. The 8 x 4 bar at the origin turns
            // into X -4..0 and Y 0..8. Moved by (+30, -10), it covers X 26..30 and Y -10..-2.
            b.Matrix = Matrix4X4.CreateRotationZ(System.Math.PI / 2) * Matrix4X4.CreateTranslation(center.X + 30, center.Y - 10, 0);
            printer.Bed.Scene.Children.Modify(list => list.AddRange(new[] { a, b }));
            return printer;
        }

        /// <summary>The X and Y extents of each mesh's outer walls, by the engine's ;MESH: and ;TYPE: comments.</summary>
        static Dictionary<string, (double X0, double Y0, double X1, double Y1)> WallExtents(string gcode)
        {
            var extents = new Dictionary<string, (double X0, double Y0, double X1, double Y1)>();
            // Each move is attributed to the most recent ;MESH: and ;TYPE: comments seen before
            // it.
            string mesh = null, type = null;
            // Coordinates are modal. A move without an X or Y word keeps the last value, so a move
            // with only Y keeps its earlier X.
            double x = 0, y = 0;
            foreach (var line in gcode.Split('\n'))
            {
                mesh = line.StartsWith(";MESH:") ? line.Substring(6) : mesh;
                type = line.StartsWith(";TYPE:") ? line.Substring(6) : type;
                // Only G0 and G1 lines are moves; every other line just updates mesh or type.
                if (!line.StartsWith("G0 ") && !line.StartsWith("G1 "))
                {
                    continue;
                }

                foreach (var word in line.Split(' '))
                {
                    // word[1..] drops the axis letter, and the value is parsed
                    // culture-independently. F, E and Z words are ignored.
                    x = word.StartsWith('X') ? double.Parse(word[1..], CultureInfo.InvariantCulture) : x;
                    y = word.StartsWith('Y') ? double.Parse(word[1..], CultureInfo.InvariantCulture) : y;
                }

                // Only extruding moves, those with an E word, count toward the outer-wall box;
                // travel moves are skipped.
                if (type == "WALL-OUTER" && line.Contains(" E"))
                {
                    // A mesh's first point seeds a zero-size box, and each later point widens it.
                    var e = extents.GetValueOrDefault(mesh, (X0: x, Y0: y, X1: x, Y1: y));
                    extents[mesh] = (System.Math.Min(e.X0, x), System.Math.Min(e.Y0, y), System.Math.Max(e.X1, x), System.Math.Max(e.Y1, y));
                }
            }

            return extents;
        }

        [Theory]
        [InlineData("Belraren One", "G28\nM104 S215\n\nM109 S215\nT0")]
        [InlineData("Belraren Duo", "G28\nM140 S60")]
        public async Task M6_CuraEngineSlicesEachModelWhereItLiesAndCancels(string printerName, string startCode)
        {
            var slicer = ApplicationController.Instance.Slicer;
            // The engine choice stays on the shared slicer after this test.
            slicer.Current = EngineType.CuraEngine;
            var printer = PrinterWithTwoBoxes(printerName);
            var machine = ApplicationController.Instance.WMachine.CurrentPrinter;
            // The Cura JSON settings are loaded with the machine's first profile and first
            // material before slicing.
            slicer.JsonFile.ReadAllSettingJsonFile(printerName, machine.Profiles[0], machine.Materials[0], null, null);
            var events = new ConcurrentQueue<WProgress>();
            slicer.SliceProgress += (s, e) => events.Enqueue(e);

            var gcodePath = Path.Combine(Folder, "plate.gcode");
            // The engine may still be running when RunSlicing returns, so the Exit event is
            // awaited while the UI queue is pumped.
            await slicer.RunSlicing(gcodePath, printer, null, CancellationToken.None);
            WaitFor(() => events.Any(e => e.Action == ProgressAction.Exit));
            Assert.Equal(ProgressAction.StartSlicing, events.First().Action);
            // At least one Processing event must carry a fraction in (0, 1].
            Assert.Contains(events, e => e.Action == ProgressAction.Processing && e.Progress > 0 && e.Progress <= 1);
            var gcode = File.ReadAllText(gcodePath);
            Assert.Contains(startCode, gcode);
            Assert.Contains("G28 X Y\nM84", gcode);
            Assert.Contains(";LAYER:10", gcode);

            // each model where it lies on the plate: the outer wall runs half a line inside its footprint
            var center = printer.Bed.BedCenter;
            // Each footprint must match some mesh's wall box with every edge 0 to 0.5 mm inside
            // it. For the cube at X0 = -40, the wall's lowest X relative to the centre must lie
            // between -40 and -39.5.
            var extents = WallExtents(gcode);
            foreach (var (x0, y0, x1, y1) in new[] { (-40, -10, -30, 0), (26, -10, 30, -2) })
            {
                Assert.Contains(extents.Values, e => new[] { e.X0 - center.X - x0, e.Y0 - center.Y - y0, x1 - (e.X1 - center.X), y1 - (e.Y1 - center.Y) }.All(d => d >= 0 && d <= 0.5));
            }

            // The second run is killed as soon as RunSlicing returns. After Cancel arrives, the
            // test waits half a second and then asserts that no Exit was raised.
            events.Clear();
            await slicer.RunSlicing(Path.Combine(Folder, "cancelled.gcode"), printer, null, CancellationToken.None);
            slicer.KillSlice();
            WaitFor(() => events.Any(e => e.Action == ProgressAction.Cancel));
            Thread.Sleep(500);
            Assert.DoesNotContain(events, e => e.Action == ProgressAction.Exit);
        }

        [Fact]
        public async Task M6_CuraEngineSlicesBeforeAPrinterIsChosenAndAfterItFailedToStart()
        {
            ApplicationController.Instance.Copydata(false);
            var machine = ApplicationController.Instance.WMachine.GetPrinter("Belraren One");
            // An engine that no printer change has reached yet.
            var engine = new CuraEngineExcutor();
            // The settings are loaded into this engine's own JsonFile, not the shared slicer's.
            engine.JsonFile.ReadAllSettingJsonFile(machine.Name, machine.Profiles[0], machine.Materials[0], null, null);
            var events = new ConcurrentQueue<ProgressAction>();
            engine.SliceProgress += (s, e) => events.Enqueue(e.Action);
            var printer = PrinterWithTwoBoxes("Belraren One");
            var gcodePath = Path.Combine(Folder, "no-printer.gcode");

            // The engine binary is moved aside so the first run cannot start it. The finally block
            // moves it back even if RunSlicing throws.
            var enginePath = engine.GetEnginePath();
            File.Move(enginePath, enginePath + ".away");
            try
            {
                await engine.RunSlicing(gcodePath, printer);
            }
            finally
            {
                File.Move(enginePath + ".away", enginePath);
            }

            // The failed run must raise exactly StartSlicing and then Error.
            Assert.Equal(new[] { ProgressAction.StartSlicing, ProgressAction.Error }, events);
            events.Clear();
            // The same instance, with the binary restored, must then slice normally.
            await engine.RunSlicing(gcodePath, printer);
            WaitFor(() => events.Contains(ProgressAction.Exit));
            Assert.Contains(";LAYER:10", File.ReadAllText(gcodePath));
        }

        [Fact]
        public async Task M7_PrusaSlicerSlicesWithTheChosenProfilesAndCancels()
        {
            var slicer = ApplicationController.Instance.Slicer;
            slicer.Current = EngineType.PrusaSlicer;
            var printer = PrinterWithTwoBoxes("Belraren One");
            // The profile folder is the printer name without spaces, so "Belraren One" becomes
            // "BelrarenOne".
            var profileFolder = ApplicationController.Instance.WMachine.CurrentPrinter.Name.Replace(" ", "");
            // Each call builds a new manager from the UI layout and the user profile folder, so a
            // reopened manager shows only what was saved to disk.
            PSlicingSettingsManager OpenSettings()
            {
                var manager = new PSlicingSettingsManager();
                manager.ReadUiLayoutData(Path.Combine(StaticData.RootPath, "Belraren"));
                manager.OnPrinterChanged(ApplicationDataStorage.UserProfilePath, profileFolder);
                return manager;
            }

            var settings = OpenSettings();
            // The two print profiles must come in this order. The initial choices are NORMAL, PLA
            // and BelrarenOne.
            Assert.Equal(new[] { "0.20mm NORMAL", "0.30mm DRAFT" }, settings.GeneralPrintFiles.Keys);
            Assert.Equal(("0.20mm NORMAL", "PLA", "BelrarenOne"), (settings.CurrentPrintKey, settings.CurrentFilamentKey, settings.CurrentPrinterKey));
            settings.CurrentPrintKey = "0.30mm DRAFT";
            settings.SaveSelection("current_print", settings.CurrentPrintKey);
            // The fill_density row is found by walking pages, then groups, then rows. Single
            // throws unless exactly one row has that name.
            var fill = settings.UiLayoutSetting.Print.PageSettings.SelectMany(p => p.GroupSettings).SelectMany(g => g.RowSettings).Single(r => r.Name == "fill_density");
            settings.GetCurrentPrintSettings().SetValue(fill, "35%");
            // The profile choice and the edited fill density are saved separately, and reopening
            // must show both.
            settings.GetCurrentPrintSettings().SaveIniFile();

            settings = OpenSettings();
            Assert.Equal("0.30mm DRAFT", settings.CurrentPrintKey);
            Assert.Equal("35%", settings.GetCurrentPrintSettings().GetPercentStr("fill_density"));
            var iniPath = Path.Combine(Folder, "temp_slicing.ini");
            // The temporary ini merges the chosen settings. The start G-code keeps its line breaks
            // as a literal backslash-n, and compatible_printers and brim_enable are left out.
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
            // In the G-code the start code has real line breaks. The settings are echoed as
            // comments, and layer_height 0.3 comes from the DRAFT profile.
            Assert.Contains("G28 ; home all\nM104 S215\n", gcode);
            Assert.Contains("; fill_density = 35%", gcode);
            Assert.Contains("; layer_height = 0.3", gcode);

            events.Clear();
            await slicer.RunSlicing(Path.Combine(Folder, "prusa-cancelled.gcode"), printer, iniPath, CancellationToken.None);
            slicer.KillSlice();
            WaitFor(() => events.Any(e => e.Action == ProgressAction.Cancel));
            Thread.Sleep(500);
            Assert.DoesNotContain(events, e => e.Action == ProgressAction.Exit);

            // An unparsable layer height must produce exactly one error message that names the
            // key. The queue has collected errors since the handler was added at the start of this
            // run.
            File.WriteAllText(iniPath, "layer_height = abc\n");
            await slicer.RunSlicing(gcodePath, printer, iniPath, CancellationToken.None);
            WaitFor(() => errors.Any());
            Assert.Contains("layer_height", errors.Single());
        }
    }
}
