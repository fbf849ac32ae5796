/*
 * Checks the print-job side of the MileRia code. It covers machine definitions loaded from the
 * machines XML, per-machine material and profile settings kept in the datastore, 8.3 and camera
 * file names, thumbnail G-code lines, slicer header parsing and print-time estimates, and adding
 * files to a printer's plate with undo. The tests share the MileRia collection and the helpers
 * from MileRiaTestData. Several tests reload state to prove it persisted: the remembered current
 * printer, or the datastore after its singleton is reset. So what is written before a reload
 * decides what the reload sees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Belraren.Slicing;
using MatterControl.Printing;
using MileRia.Connection;
using MileRia.Render;
using MileRia.Setting;
using MileRia.Util;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;
using ZenbeLio.DataConverters3D;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.PolygonMesh.Processors;
using ZenbeLio.VectorMath;
using static MileRia.Tests.MileRiaTestData;
using Color = ZenbeLio.Agg.Color;

namespace MileRia.Tests
{
    [Collection("MileRia")]
    public class MileRiaJobTests
    {
        /// <summary>
        /// A new WMachine on each call, so every test reads the XML, and the remembered current
        /// printer, afresh.
        /// </summary>
        static WMachine LoadMachines()
        {
            var machines = new WMachine();
            machines.LoadPrinters(ApplicationControllerExtention.MachinesXmlPath);
            return machines;
        }

        [Fact]
        public void M1_DefinitionsLoadAndTheChosenPrinterBecomesCurrent()
        {
            var machines = LoadMachines();
            // machines is keyed by display name, while PrinterSettings.Printers is keyed by id, as
            // the 1002 below shows.
            Assert.Equal(new[] { "Belraren One", "Belraren Duo" }, machines.machines.Keys);
            var duo = machines.PrinterSettings.Printers["1002"];
            Assert.Equal("Belraren Duo", duo.PrinterName);
            Assert.Equal(2, duo.ExtruderCount);
            Assert.Equal("300,250", duo.GetValue("bed_size"));
            Assert.Equal("X3G", duo.GetValue("driver_type"));
            Assert.Equal("M92 X94.139704 Y94.139704 Z400 E96", duo.GetValue("connect_gcode"));
            // Axis flips read as "1" or "0" strings: X and Z are flipped, Y is not.
            Assert.Equal(("1", "0", "1"), (duo.GetValue("flipAxisX"), duo.GetValue("flipAxisY"), duo.GetValue("flipAxisZ")));

            var changed = new List<string>();
            machines.PrinterChanged += (s, m) => changed.Add(m.Name);
            machines.SetCurrentPrinter("Belraren Duo");
            // An unknown name changes nothing: no event is raised and Duo stays current.
            machines.SetCurrentPrinter("No Such Printer");
            Assert.Equal(new[] { "Belraren Duo" }, changed);
            var current = machines.CurrentPrinter;
            // A ToolSwitchDelay of 12.0 is the amount M5 adds for each tool change.
            Assert.Equal(("Belraren Duo", 2, true, 12.0), (current.Name, current.ExtruderCount, current.HasHeatBed, current.ToolSwitchDelay));
            Assert.Equal(new[] { "m_pla", "m_abs" }, current.Materials);
            Assert.Equal("Belraren Duo", machines.PrinterSettings.CurrentPrinterSettings.PrinterName);

            // The next start picks the remembered printer.
            var loaded = false;
            var restarted = new WMachine();
            restarted.PrintersLoaded += (s, e) => loaded = true;
            restarted.LoadPrinters(ApplicationControllerExtention.MachinesXmlPath);
            Assert.True(loaded);
            Assert.Equal("Belraren Duo", restarted.CurrentPrinter.Name);
            Assert.Equal("Belraren Duo", restarted.PrinterSettings.CurrentPrinterSettings.PrinterName);
        }

        [Fact]
        public void M2_MaterialAndProfilePerMachineSurviveARestart()
        {
            // Set writes a whole record, while SetMaterial and SetProfile change one field each;
            // the last SetProfile overwrites One's s_normal with s_fast.
            PrinterDbSettings.Instance.Set(new WMachineSetting { Name = "Belraren One", Material = "m_pla", Profile = "s_normal" });
            PrinterDbSettings.Instance.SetMaterial("Belraren Duo", "m_abs");
            PrinterDbSettings.Instance.SetProfile("Belraren Duo", "s_fast");
            PrinterDbSettings.Instance.SetProfile("Belraren One", "s_fast");

            // Closing the datastore and nulling the private singleton makes the next Instance call
            // build a new one, so the reads below go through a fresh instance.
            Datastore.Instance.Exit();
            typeof(PrinterDbSettings).GetField("globalInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

            var duo = PrinterDbSettings.Instance.Get("Belraren Duo");
            Assert.Equal(("m_abs", "s_fast"), (duo.Material, duo.Profile));
            var one = PrinterDbSettings.Instance.Get("Belraren One");
            Assert.Equal(("m_pla", "s_fast"), (one.Material, one.Profile));
            Assert.Null(PrinterDbSettings.Instance.Get("No Such Printer"));
            // Two setter calls for Duo still leave a single row for it.
            Assert.Single(Datastore.Instance.dbSQLite.Table<WMachineSetting>().ToList(), r => r.Name == "Belraren Duo");
        }

        [Fact]
        public void M3_PrinterFileNames()
        {
            // Asking again for the same long name returns the same short name, while a different
            // long name with the same prefix gets the next number, ~2.
            Assert.Equal("MY_PRI~1.GCO", FileNameHelper.Get83GcodeName("my print.gcode"));
            Assert.Equal("MY_PRI~1.GCO", FileNameHelper.Get83GcodeName("my print.gcode"));
            Assert.Equal("MY_PRI~2.GCO", FileNameHelper.Get83GcodeName("my print two.gcode"));
            Assert.Equal("A.GCO", FileNameHelper.Get83GcodeName("a.gcode"));
            // A name with no usable characters, and an empty name, both fall back to the same
            // fixed name.
            Assert.Equal("MELTAVO.GCO", FileNameHelper.Get83GcodeName("模型.gcode"));
            Assert.Equal("MELTAVO.GCO", FileNameHelper.Get83GcodeName(""));

            // ASCII names keep at most 14 characters before .gcode, so 13 stay and 17 are cut to
            // 14, while the 8-character CJK name is cut to 7.
            Assert.Equal("abcdefghijklm.gcode", FileNameHelper.GetFileNameToWifiCam("abcdefghijklm.stl"));
            Assert.Equal("abcdefghijklmn.gcode", FileNameHelper.GetFileNameToWifiCam("abcdefghijklmnopq.stl"));
            Assert.Equal("模型模型模型模.gcode", FileNameHelper.GetFileNameToWifiCam("模型模型模型模型.stl"));
        }

        /// <summary>
        /// One box, 20 by 10 by 5, on material 0, which the thumbnail test colors red.
        /// </summary>
        static InteractiveScene SceneWithBox()
        {
            var scene = new InteractiveScene();
            var box = Object3D.Load(WriteBox("thumb.stl", 0, 0, 0, 20, 10, 5), default);
            box.MaterialIndex = 0;
            scene.Children.Add(box);
            return scene;
        }

        /// <summary>
        /// Checks the framing around thumbnail data: a start comment, W221, the W220 data lines,
        /// W222 and an end comment. Every data line except the last holds 80 hex digits after its
        /// 5-character prefix, and the digits are joined and decoded back into the image bytes.
        /// </summary>
        static byte[] Payload(List<string> lines)
        {
            Assert.Equal(";Start printer preprocessing data.Do not change the following data", lines[0]);
            Assert.Equal(("W221", "W222", ";End printer preprocessing data"), (lines[1], lines[^2], lines[^1]));
            var data = lines.Skip(2).Take(lines.Count - 4).ToList();
            Assert.All(data, l => Assert.StartsWith("W220 ", l));
            Assert.All(data.Take(data.Count - 1), l => Assert.Equal(5 + 80, l.Length));
            return Convert.FromHexString(string.Concat(data.Select(l => l.Substring(5))));
        }

        [Fact]
        public void M4_ThumbnailLinesInBothTypes()
        {
            var scene = SceneWithBox();
            var colors = new Dictionary<int, Color> { [0] = new Color(255, 0, 0) };

            // The JPEG payload decodes to a 60 by 60 image whose centre pixel is red, the box's
            // material color.
            var jpeg = Payload(new Thumbnail().GetSceneThumbnailHexString(scene, 60, 90, ThumbnailType.Jpeg, colors));
            using (var image = Image.Load<Rgba32>(jpeg))
            {
                Assert.Equal((60, 60), (image.Width, image.Height));
                var centre = image[30, 30];
                Assert.True(centre.R > 200 && centre.G < 60, centre.ToString());
            }

            var sjpg = Payload(new Thumbnail().GetSceneThumbnailHexString(scene, 60, 0, ThumbnailType.Sjpeg, colors));
            // SJPG opens with a 14-byte signature followed by four 16-bit values: width, height,
            // block count and block height. 60 rows in blocks of 20 gives 3.
            Assert.Equal("_SJPG__\0V1.00\0", System.Text.Encoding.ASCII.GetString(sjpg, 0, 14));
            var header = Enumerable.Range(0, 4).Select(i => BitConverter.ToUInt16(sjpg, 14 + 2 * i)).ToArray();
            Assert.Equal(new ushort[] { 60, 60, 3, 20 }, header);
            // Three 16-bit block lengths follow at byte 22, so the header ends at 28 and the file
            // is exactly 28 plus the block lengths.
            var lengths = Enumerable.Range(0, 3).Select(i => (int)BitConverter.ToUInt16(sjpg, 22 + 2 * i)).ToArray();
            Assert.Equal(28 + lengths.Sum(), sjpg.Length);
            // The first block is a JPEG on its own, 60 wide and 20 tall.
            using var block = Image.Load<Rgba32>(sjpg.AsSpan(28, lengths[0]).ToArray());
            Assert.Equal((60, 20), (block.Width, block.Height));
        }

        [Fact]
        public void M5_HeaderValuesAndPrintTime()
        {
            var path = Path.Combine(Folder, "header.gcode");
            // Header comments plus two tool changes, T0 to T1 and back again. FilamentUsed lists
            // one value per extruder, and 1.5 + 2.5 gives a total of 4.0.
            File.WriteAllLines(path, new[] { ";MachineType:Belraren Duo", ";Extruder0Temperature:210", ";BedTemperature:60", ";InfillDensity:20",
                ";TIME:3600", ";FilamentUsed:1.5,2.5", "T0", "G1 X10 Y0 F600", "T1", "G1 X20", "T0" });
            var info = new InfoFromSlicer();
            // The unqualified InfoFromSlicer and the Belraren.Slicing one read the same lines and
            // must agree.
            var belraren = new Belraren.Slicing.InfoFromSlicer();
            // The slicer writes dot decimals whatever the culture.
            InCulture("de-DE", () =>
            {
                foreach (var line in File.ReadLines(path))
                {
                    info.Parse(line);
                    belraren.Parse(line);
                }
            });

            // These three keep the whole comment line, prefix included.
            Assert.Equal((";MachineType:Belraren Duo", ";Extruder0Temperature:210", ";BedTemperature:60"), (info.MachineType, info.Extruder0Temperature, info.BedTemperature));
            Assert.Equal((3600.0, 4.0), (info.TimeD, info.TotalFilament));
            // The delay is added to TIME: 3600 + 24 = 3624.
            Assert.Equal(";TIME:3624", info.GetTimeWithDelay(24));
            Assert.Equal((3600.0, 4.0), (belraren.TimeD, belraren.TotalFilament));
            var times = new string[2];
            // Under German culture 24.5 must still be formatted with a dot, giving 3624.5 from
            // both parsers.
            InCulture("de-DE", () => times = new[] { info.GetTimeWithDelay(24.5), belraren.GetTimeWithDelay(24.5) });
            Assert.Equal(new[] { ";TIME:3624.5", ";TIME:3624.5" }, times);

            var slicer = ApplicationController.Instance.Slicer;
            // The print time is computed with the CuraEngine selection in place.
            slicer.Current = EngineType.CuraEngine;
            var duo = LoadMachines().GetPrinter("Belraren Duo");
            var gcode = GCodeMemoryFile.Load(path);
            // The slicer's time plus 12 s for each of the two tool changes.
            Assert.Equal(GCodeDetails.SecondsToTime(3624), slicer.GetPrintTime(true, gcode, duo, info));
            // Without the parsed info, the same 3624 comes from the loaded file alone.
            Assert.Equal(GCodeDetails.SecondsToTime(3624), slicer.GetPrintTime(false, gcode, duo, null));
            File.WriteAllLines(path, new[] { "G1 X0 Y0 F600", "G1 X100" });
            // With no TIME header the estimate comes from the moves: 100 mm at F600, which is 10
            // mm/s, takes 10 s.
            Assert.Equal(GCodeDetails.SecondsToTime(10), slicer.GetPrintTime(false, GCodeMemoryFile.Load(path), duo, null));
        }

        [Fact]
        public void M11_FilesGoOnThePlateAndTransformsUndo()
        {
            var settings = PrinterSettingHelper.CreatPrinterSettingsFromXml(LoadMachines().machines["Belraren One"]);
            var gcodePrinter = new PrinterConfig(settings);
            var gcodePath = Path.Combine(Folder, "part.gcode");
            File.WriteAllLines(gcodePath, new[] { ";TIME:60", "G1 X10 F600" });
            // A G-code file on its own becomes the printer's loaded G-code, with the edit context
            // pointing at it.
            gcodePrinter.AddToPlate(new[] { gcodePath });
            WaitFor(() => gcodePrinter.Bed.LoadedGCode != null);
            Assert.Equal(gcodePath, gcodePrinter.Bed.EditContext.SourceFilePath);

            var printer = new PrinterConfig(settings);
            var notes = Path.Combine(Folder, "notes.txt");
            File.WriteAllText(notes, "not a model");
            // A mix of two STL boxes, a text file and G-code. Only the two meshes reach the scene,
            // the text file is skipped, and no G-code is loaded alongside the models.
            printer.AddToPlate(new[] { WriteBox("a.stl", 0, 0, 0, 10, 10, 10), notes, WriteBox("b.stl", 0, 0, 0, 20, 10, 10), gcodePath });
            var scene = printer.Bed.Scene;
            // Arranged means two meshes that do not overlap in XY and whose combined bounds are
            // centred at X 110.
            bool Arranged() => scene.Children.Count == 2 && scene.Children.All(c => c.Mesh != null)
                && !scene.Children[0].GetAxisAlignedBoundingBox().IntersectsXY(scene.Children[1].GetAxisAlignedBoundingBox())
                && Math.Abs(scene.GetAxisAlignedBoundingBox().Center.X - 110) < 1e-6;
            // The items go on the plate arranged, before this thread, holding the scene, does anything else.
            lock (scene)
            {
                WaitFor(() => scene.Children.Count == 2 && scene.Children.All(c => c.Mesh != null));
                Assert.True(Arranged());
            }
            Assert.Null(printer.Bed.LoadedGCode);

            var item = scene.Children[0];
            scene.SelectedItem = item;
            var before = item.Matrix;
            // The move is applied through the undo buffer, 30 along Y, so Undo restores the
            // earlier matrix and Redo the moved one.
            scene.AddUndoBufferAction(() => item.Matrix = item.Matrix * Matrix4X4.CreateTranslation(0, 30, 0));
            var moved = item.Matrix;
            Assert.NotEqual(before, moved);
            scene.UndoBuffer.Undo();
            Assert.Equal(before, item.Matrix);
            scene.UndoBuffer.Redo();
            Assert.Equal(moved, item.Matrix);
        }
    }
}
