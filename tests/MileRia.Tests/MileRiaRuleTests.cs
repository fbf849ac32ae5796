/*
 * Unit tests for the rule-level MileRia code: printer settings built from a machine XML list, the
 * defaults an XmlMachine applies, grouping scene meshes by extruder, layering and saving Cura JSON
 * settings, number formatting on the engine command line, the temporary PrusaSlicer ini, reporting
 * a missing PrusaSlicer, and what AddToPlate takes from a project archive. Machines turns an XML
 * fragment into the name-keyed dictionary that PrinterSettingHelper and XmlMachine accept. Files
 * are written under the shared Folder through the MileRiaTestData helpers, and WaitFor pumps the
 * UI queue wherever loading happens later.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Belraren.Slicing;
using MileRia.Setting;
using Xunit;
using ZenbeLio.DataConverters3D;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.SlicerConfiguration;
using ZenbeLio.VectorMath;
using static MileRia.Tests.MileRiaTestData;

namespace MileRia.Tests
{
    [Collection("MileRia")]
    public class MileRiaRuleTests
    {
        /// <summary>
        /// Wraps the fragment in a machines root so several sibling machine elements parse as one
        /// document, then keys each child by the text of its name element. A machine without a name
        /// gets the key "". Two machines with the same key make ToDictionary throw on the
        /// duplicate.
        /// </summary>
        static Dictionary<string, XmlNode> Machines(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml("<machines>" + xml + "</machines>");
            return document.DocumentElement.ChildNodes.Cast<XmlNode>().ToDictionary(n => n["name"]?.InnerText ?? "", n => n);
        }

        [Fact]
        public void PrinterSettingsFallBackToThePlaceholderAndTheFirstPrinter()
        {
            // The only machine has no name, and "Any" matches nothing. The helper still yields
            // exactly one printer, and its current settings carry a "200,200" bed size.
            var empty = new PrinterSettingHelper(Machines("<machine><tools><extruderCount>2</extruderCount></tools></machine>"), "Any");
            Assert.Single(empty.Printers);
            Assert.Equal("200,200", empty.CurrentPrinterSettings.GetValue("bed_size"));

            // Machine A has a non-numeric extruder count "x" and a driver rate. Machine B has an
            // id attribute on its name, a circular bed and a driver name ending in a digit.
            // "Unknown" matches neither, so the first machine, A, is expected to become current.
            var helper = new PrinterSettingHelper(Machines(
                "<machine><name>A</name><driver><rate>9600</rate></driver><tools><extruderCount>x</extruderCount></tools></machine>" +
                "<machine><name id='b'>B</name><bedShape>circular</bedShape><driver name='WMarlin6'/></machine>"), "Unknown");
            var a = helper.CurrentPrinterSettings;
            Assert.Equal("A", a.PrinterName);
            // The expected values are the RepRap driver, the baud list "57600,115200" rather than
            // the 9600 in the XML, checksums on, and one extruder for the unparsable count.
            Assert.Equal(("RepRap", "57600,115200", "1", 1), (a.GetValue("driver_type"), a.GetValue("baud_rate_options"), a.GetValue("send_with_checksum"), a.ExtruderCount));
            // B is looked up by its id attribute "b", not by its text "B".
            var b = helper.Printers["b"];
            // The driver name "WMarlin6" comes back as "WMarlin" with checksums off, and the
            // circular bed gives a print centre of "0,0".
            Assert.Equal(("WMarlin", "0", "circular", "0,0"), (b.GetValue("driver_type"), b.GetValue("send_with_checksum"), b.GetValue("bed_shape"), b.GetValue("print_center")));
            // Asking for a printer that isn't in the list must leave the same settings object
            // current, which is checked by reference.
            helper.SwapActivatePrinterSetting("Nobody");
            Assert.Same(a, helper.CurrentPrinterSettings);
        }

        [Fact]
        public void MachineDefaults()
        {
            // The machine gives only a name, a circular bed and a centre of "5.5,-2". The expected
            // defaults are one extruder, no heated bed, not a mix machine, a height of 200, no
            // materials and a null Prusa entry.
            var machine = new XmlMachine(Machines("<machine><name>C</name><bedShape>circular</bedShape><printerCenter>5.5,-2</printerCenter></machine>")["C"]);
            Assert.Equal((1, false, false, BedShape.Circular), (machine.ExtruderCount, machine.HasHeatBed, machine.IsMixMachine(), machine.bedShape));
            Assert.Equal((5.5, -2.0, 200.0), (machine.PrinterCenter.X, machine.PrinterCenter.Y, machine.Size.Z));
            Assert.Empty(machine.Materials);
            Assert.Null(machine.Prusa);
        }

        [Fact]
        public void MeshesGroupByExtruderWithSupportApart()
        {
            // The group has material 1 and its child sets none. The plain mesh keeps the default
            // index, and the support mesh is tagged with material 1.
            var scene = new InteractiveScene();
            var group = new Object3D { MaterialIndex = 1 };
            var inherits = new Object3D { Mesh = new ZenbeLio.PolygonMesh.Mesh() };
            group.Children.Add(inherits);
            var plain = new Object3D { Mesh = new ZenbeLio.PolygonMesh.Mesh() };
            var support = new Object3D { Mesh = new ZenbeLio.PolygonMesh.Mesh(), OutputType = PrintOutputTypes.Support, MaterialIndex = 1 };
            scene.Children.Modify(list => list.AddRange(new IObject3D[] { group, plain, support }));

            // The expected keys are -2, 0 and 1. The child inherits its group's 1 and the plain
            // mesh lands under 0. Support is filed under -2 even though its own MaterialIndex is
            // 1.
            var meshes = scene.GetMeshChildrenWithMaterial(0);
            Assert.Equal(new[] { -2, 0, 1 }, meshes.Keys.OrderBy(k => k));
            Assert.Same(inherits, meshes[1].Single());
            Assert.Same(plain, meshes[0].Single());
            Assert.Same(support, meshes[-2].Single());
        }

        [Fact]
        public void CuraSettingsTakeTheNearestFileAndTheUsersChoice()
        {
            // The folder holds only profiles/p.json, which has two overrides. The printer and
            // material named "none" have no files, so IsAllJsonFileExits stays false until the
            // save.
            var folder = Path.Combine(Folder, "json-rules");
            Directory.CreateDirectory(Path.Combine(folder, "profiles"));
            File.WriteAllText(Path.Combine(folder, "profiles", "p.json"), "{\"overrides\":{\"layer_height\":{\"default_value\":0.3},\"speed_print\":{\"default_value\":40}}}");
            var json = new SettingJsonFile(folder, Path.Combine(ZenbeLio.Agg.Platform.StaticData.RootPath, "Belraren", "ui_settings.json"), false);
            json.ReadAllSettingJsonFile("none", "p", "none", null, null);
            Assert.False(json.IsAllJsonFileExits);

            // layer_height 0.3 comes from the profile override, while infill_sparse_density 20
            // comes from the UI settings file.
            Assert.Equal(0.3, json.GetDefaultSettingNumberValue("layer_height"));
            Assert.Equal(20, json.GetUISettingNumberValue("infill_sparse_density"));
            json.SetSettingValue("speed_print", 55.5);
            json.SetSettingValue("support_extruder_nr", 2);
            // After support_extruder_nr is set to 2 and UpdateExtruderNrFromUI runs, the UI value
            // still reads 2 but the default value reads 1.
            json.UpdateExtruderNrFromUI();
            Assert.Equal(55.5, json.GetDefaultSettingNumberValue("speed_print"));
            Assert.Equal(2, json.GetUISettingNumberValue("support_extruder_nr"));
            Assert.Equal(1, json.GetDefaultSettingNumberValue("support_extruder_nr"));
            // No material file exists before SaveAllJsonFile.
            Assert.False(File.Exists(json.MaterialJsonPath));

            json.SaveAllJsonFile();
            Assert.True(json.IsAllJsonFileExits);
            // A fresh instance over the same folder, given an empty UI path, must read the saved
            // 55.5 back both as a number and as the string "55.5".
            var reread = new SettingJsonFile(folder, "", false);
            Assert.Equal(55.5, reread.GetDefaultSettingNumberValue("speed_print"));
            Assert.Equal("55.5", reread.GetUISettingStringValue("speed_print"));
        }

        [Fact]
        public void EngineCommandLineNumbersIgnoreTheCulture()
        {
            // The culture is saved first so the finally block restores it even if an assertion
            // throws. Under de-DE, 1.5 would format as "1,5".
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var item = Object3D.Load(WriteBox("culture.stl", 0, 0, 0, 1, 1, 1), default);
                item.Matrix = Matrix4X4.CreateScale(1.5, 1, 1);
                var printer = new PrinterConfig(new PrinterSettings());
                printer.Bed.Scene.Children.Add(item);
                var command = ApplicationController.Instance.Slicer.CuraEngine.GetSliceCommand(new List<IObject3D> { item }, printer, "out.gcode");
                // The scale appears as "1.5" with a dot, in a three-row matrix, so the command
                // line must not follow the current culture.
                Assert.Contains("mesh_rotation_matrix=\"[[1.5,0,0,0],[0,1,0,0],[0,0,1,0]]\"", command);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TemporaryIniClearsTheBrimWhenItIsOff()
        {
            var settings = new PSlicingSettingsManager();
            settings.ReadUiLayoutData(Path.Combine(ZenbeLio.Agg.Platform.StaticData.RootPath, "Belraren"));
            settings.OnPrinterChanged(Path.Combine(Folder, "brim-rules"), "BelrarenOne");
            settings.CurrentPrintKey = "0.20mm NORMAL";
            // brim_width is set to 3 on the "0.20mm NORMAL" print profile, yet the written ini
            // must hold "brim_width = 0".
            settings.GetCurrentPrintSettings().Settings["brim_width"].SetValue(3);
            var ini = Path.Combine(Folder, "brim.ini");
            settings.SaveTempSlicingIni(ini);
            var lines = File.ReadAllLines(ini);
            Assert.Contains("brim_width = 0", lines);
            // The lines must already be sorted by key, meaning the text before the first space, in
            // current-culture order.
            Assert.Equal(lines.OrderBy(l => l.Split(' ')[0], System.StringComparer.CurrentCulture), lines);
        }

        [Fact]
        public void AMissingPrusaSlicerIsAnError()
        {
            // The install path has no PrusaSlicer. RunSlicing must return false, report exactly
            // one error, and raise StartSlicing then Error with nothing else.
            var engine = new PrusaSlicerExcutor(Path.Combine(Folder, "no-install"));
            var errors = new ConcurrentQueue<string>();
            var states = new ConcurrentQueue<ProgressAction>();
            engine.RegisterErrorEvent(errors.Enqueue);
            engine.RegisterStateEvent((s, e) => states.Enqueue(e.Action));
            Assert.False(engine.RunSlicing("a.stl", "a.ini", "a.gcode"));
            Assert.Single(errors);
            Assert.Equal(new[] { ProgressAction.StartSlicing, ProgressAction.Error }, states);
        }

        [Fact]
        public void ProjectArchivesPlateTheirModelsButNotTheirGCode()
        {
            // The archive holds an STL box and a G-code file, and the same G-code is also passed
            // as a loose path.
            var zipPath = Path.Combine(Folder, "project.zip");
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(WriteBox("zipped.stl", 0, 0, 0, 5, 5, 5), "zipped.stl");
                File.WriteAllText(Path.Combine(Folder, "zipped.gcode"), "G1 X1");
                zip.CreateEntryFromFile(Path.Combine(Folder, "zipped.gcode"), "zipped.gcode");
            }

            var printer = new PrinterConfig(new PrinterSettings());
            MileRia.Util.PrinterConfigExtention.AddToPlate(printer, new[] { zipPath, Path.Combine(Folder, "zipped.gcode") });
            // Models reach the plate later, so WaitFor pumps the UI queue until a child with a
            // mesh appears.
            WaitFor(() => printer.Bed.Scene.Children.Any(c => c.Mesh != null));
            // Exactly one child is expected, named after the archive entry. No G-code is loaded
            // from either the archive or the loose file.
            Assert.Equal("zipped.stl", printer.Bed.Scene.Children.Single().Name);
            Assert.Null(printer.Bed.LoadedGCode);
            // The extension test ignores case: ".STL" is accepted and ".txt" is refused.
            Assert.False(MileRia.Util.PrinterConfigExtention.IsContentFileType("notes.txt"));
            Assert.True(MileRia.Util.PrinterConfigExtention.IsContentFileType("Part.STL"));
        }
    }
}
