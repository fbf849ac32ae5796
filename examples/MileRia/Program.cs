/*
 * Slices one STL model into G-code from the command line. It sets up a temporary install folder
 * holding a CuraEngine link and a user data folder, then picks the printer. It centers the model
 * on the bed with its lowest point at Z=0, runs the slicer and waits for it to report an end. The
 * progress and error events settle one TaskCompletionSource, which decides the exit code: 0 when
 * slicing exits cleanly and the output exists, 1 when it fails, and 2 when the arguments are bad.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Belraren.Slicing;
using MatterControl.Printing;
using MileRia.Setting;
using ZenbeLio.DataConverters3D;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.VectorMath;

namespace MileRia.Example
{
    /// <summary>
    /// Slices an STL file with CuraEngine for a printer of the shipped definitions and writes the G-code.
    /// Usage: MODEL.stl [OUT.gcode] [PRINTER NAME]
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: MODEL.stl [OUT.gcode] [PRINTER NAME]");
                return 2;
            }

            // With no second argument the output sits beside the model, so parts/cube.stl gives
            // parts/cube.gcode, resolved against the current directory.
            var output = Path.GetFullPath(args.Length > 1 ? args[1] : Path.ChangeExtension(args[0], ".gcode"));

            // The host's part: an install folder holding the CuraEngine stand-in (over Debian's cura-engine), and a user
            // data folder: ZENBELIO_USER_DATA_PATH, as the host stand-in takes it, or a new one.
            var folder = Directory.CreateTempSubdirectory("mileria-example").FullName;
            ApplicationDataStorage.ApplicationUserDataPath = Environment.GetEnvironmentVariable("ZENBELIO_USER_DATA_PATH") ?? Path.Combine(folder, "user");
            ApplicationDataStorage.Instance.ApplicationPath = Path.Combine(folder, "app");
            Directory.CreateDirectory(Path.Combine(folder, "app", "CuraEngine"));
            // The link is made in a freshly created folder, so it can't collide with an existing
            // file, and its target is not checked here.
            File.CreateSymbolicLink(Path.Combine(folder, "app", "CuraEngine", "CuraEngine"), Path.Combine(System.AppContext.BaseDirectory, "CuraEngine", "CuraEngine"));
            // An existing CURA_ENGINE_SEARCH_PATH is kept, and the fixed definitions folder is
            // used only when the variable is unset.
            if (Environment.GetEnvironmentVariable("CURA_ENGINE_SEARCH_PATH") == null)
            {
                Environment.SetEnvironmentVariable("CURA_ENGINE_SEARCH_PATH", "/opt/cura/usr/share/cura/resources/definitions");
            }

            var machines = ApplicationController.Instance.WMachine;
            if (args.Length > 2)
            {
                // Without a third argument the printer stays whatever CurrentPrinter already
                // holds.
                machines.SetCurrentPrinter(args[2]);
            }

            var machine = machines.CurrentPrinter;
            Console.WriteLine($"Printer: {machine.Name} ({machine.Size.X} x {machine.Size.Y} x {machine.Size.Z} mm, {machine.ExtruderCount} extruder(s))");
            // The printer's settings are looked up in the machines table by the chosen printer's
            // name.
            var printer = new PrinterConfig(PrinterSettingHelper.CreatPrinterSettingsFromXml(machines.machines[machine.Name]));
            var model = Object3D.Load(Path.GetFullPath(args[0]), CancellationToken.None);
            var bounds = model.GetAxisAlignedBoundingBox();
            // For a bed center of (100, 100), a model bounds center of (10, 20) and a minimum Z of
            // -5, the translation is (90, 80, 5).
            model.Matrix = Matrix4X4.CreateTranslation(printer.Bed.BedCenter.X - bounds.Center.X, printer.Bed.BedCenter.Y - bounds.Center.Y, -bounds.MinXYZ.Z);
            printer.Bed.Scene.Children.Add(model);

            var slicer = ApplicationController.Instance.Slicer;
            slicer.Current = EngineType.CuraEngine;
            // The printer's first profile and first material are taken, and either is null when
            // the list is empty.
            slicer.JsonFile.ReadAllSettingJsonFile(machine.Name, machine.Profiles.FirstOrDefault(), machine.Materials.FirstOrDefault(), null, null);
            var done = new TaskCompletionSource<ProgressAction>();
            // Holds the last tenth printed and starts at -1, so the first Processing event always
            // prints.
            var shown = -1;
            slicer.SliceProgress += (s, e) =>
            {
                // Progress is read as a fraction: 0.37 gives tenth 3, printed as "30% ", and later
                // events in the same tenth print nothing.
                if (e.Action == ProgressAction.Processing && (int)(e.Progress * 10) != shown)
                {
                    shown = (int)(e.Progress * 10);
                    Console.Write($"{shown * 10}% ");
                }
                else if (e.Action == ProgressAction.Exit || e.Action == ProgressAction.Error || e.Action == ProgressAction.Cancel)
                {
                    // TrySetResult lets the first end event or error win, and any later one is
                    // ignored.
                    done.TrySetResult(e.Action);
                }
            };
            slicer.SlicingError += message =>
            {
                Console.Error.WriteLine(message);
                done.TrySetResult(ProgressAction.Error);
            };

            await slicer.RunSlicing(output, printer, null, CancellationToken.None);
            // The outcome comes from the events rather than from RunSlicing, and WaitAsync throws
            // TimeoutException if none arrives within ten minutes.
            var result = await done.Task.WaitAsync(TimeSpan.FromMinutes(10));
            Console.WriteLine();
            if (result != ProgressAction.Exit || !File.Exists(output))
            {
                Console.Error.WriteLine("Slicing failed.");
                return 1;
            }

            var gcode = GCodeMemoryFile.Load(output);
            // The line count comes from reading back the file that was just written.
            Console.WriteLine($"Wrote {output}: {gcode.LineCount} lines, print time {slicer.GetPrintTime(false, gcode, machine, null)}");
            return 0;
        }
    }
}
