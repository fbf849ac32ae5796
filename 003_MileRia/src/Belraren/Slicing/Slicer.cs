/*
 * Puts two slicing backends behind one object and forwards each backend's progress and error
 * notifications to its own SliceProgress and SlicingError, so callers subscribe in one place.
 * Current selects which engine RunSlicing, KillSlice and the capability queries use. On the
 * PrusaSlicer path, the scene meshes are first exported to one STL file in the user data folder
 * and then passed to the external slicer with a prepared config file. The Cura path hands over the
 * printer directly. The class also works out a display print time from slicer-reported values,
 * falling back to an estimate from the G-code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ZenbeLio.DataConverters3D;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl.DesignTools.Operations;
using ZenbeLio.MatterControl.Library.Export;
using ZenbeLio.MatterControl.PartPreviewWindow;
using MatterControl.Printing;
using ZenbeLio.PolygonMesh.Processors;
using MileRia;
using MileRia.Setting;

namespace Belraren.Slicing
{
    /// <summary>
    /// One progress notification: the stage, a fraction such as 0.05 while models are saved, and an
    /// optional message.
    /// </summary>
    public class WProgress
    {
        public ProgressAction Action { get; set; }
        public double Progress { get; set; }
        public string Msg { get; set; }
        public WProgress(ProgressAction action, double progress, string msg = "")
        {
            Action = action;
            Progress = progress;
            Msg = msg;
        }
    }

    public class Slicer
    {
        /// <summary>
        /// Both notifications are invoked with ?., so having no subscribers is allowed.
        /// </summary>
        public EventHandler<WProgress> SliceProgress;
        public Action<string> SlicingError;

        public EngineType Current { get; set; }
        public CuraEngineExcutor CuraEngine { get; private set; }
        public PrusaSlicerExcutor PrusaSlicer { get; private set; }
        /// <summary>
        /// Passes straight through to the Cura engine whatever Current is.
        /// </summary>
        public string CurerntSliceMaterial
        {
            get
            {
                return CuraEngine.CurerntSliceMaterial;
            }
            set
            {
                CuraEngine.CurerntSliceMaterial = value;
            }
        }

        public SettingJsonFile JsonFile
        {
            get
            {
                return CuraEngine.JsonFile;
            }
        }

        public string LastSliceMaterial { get; set; }
        public string LastInfillDensity { get; set; }
        public string LastExtruder0Temp { get; set; }
        public string LastExtruder1Temp { get; set; }
        public string LastBedTemp { get; set; }

        /// <summary>
        /// Subscriptions to both backends are made once here, so events from either engine reach
        /// callers regardless of Current.
        /// </summary>
        public Slicer()
        {
            CuraEngine = new CuraEngineExcutor();
            CuraEngine.SliceProgress += (object s, WProgress e) =>
            {
                SliceProgress?.Invoke(s, e);
            };
            CuraEngine.SlicingError += (string msg) =>
            {
                SlicingError?.Invoke(msg);
            };

            PrusaSlicer = new PrusaSlicerExcutor(ApplicationDataStorage.Instance.ApplicationPath);
            PrusaSlicer.SlicingStateChanged += (object s, WProgress e) =>
            {
                SliceProgress?.Invoke(s, e);
            };
            PrusaSlicer.RegisterErrorEvent((string msg) => SlicingError?.Invoke(msg));
            // A backend process exit is reported as an Exit progress with value 0 and a null
            // sender.
            PrusaSlicer.ProcessExited += (object s, EventArgs e) =>
            {
                SliceProgress?.Invoke(null, new WProgress(ProgressAction.Exit, 0));
            };

        }

        /// <summary>
        /// The PrusaSlicer branch passes empty second and support paths, so only the main mesh
        /// group is saved to composition.stl. A token that is already cancelled can make the
        /// awaited export end with OperationCanceledException.
        /// </summary>
        public async Task RunSlicing(string gcodePath, PrinterConfig printer, string tempConfigPath, System.Threading.CancellationToken cancellationToken)
        {
            if (Current == EngineType.PrusaSlicer)
            {
                var itemCollection = printer.Bed.Scene.GetMeshChildrenWithMaterial(0);
                var stlPath = Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "composition.stl");

                SliceProgress?.Invoke(null, new WProgress(ProgressAction.SavingModel, 0.05, "Save models..."));
                await ExportSlicingStl2Async(stlPath, "", "", itemCollection, cancellationToken);
                // A cancellation during export skips starting the slicer, so no G-code is
                // produced.
                if (!cancellationToken.IsCancellationRequested)
                {
                    this.PrusaSlicer.RunSlicing(stlPath, tempConfigPath, gcodePath);
                }
            }
            else
            {
                await CuraEngine.RunSlicing(gcodePath, printer);
            }
        }

        /// <summary>
        /// Stops only the engine that Current selects.
        /// </summary>
        public void KillSlice()
        {
            if (Current == EngineType.CuraEngine)
            {
                CuraEngine.KillSlicing();
            }
            else
            {
                PrusaSlicer.KillSlicing();
            }
        }

        public void OnPrinterChanged(object s, XmlMachine xmlMachine)
        {
            CuraEngine.OnPrinterChanged(s, xmlMachine);
        }

        /// <summary>
        /// Always returns 1.75, whatever the printer or engine.
        /// </summary>
        public double GetFilamentDiamter()
        {
            return 1.75;
        }

        public bool UseDualInSetting
        {
            get
            {
                // Always false while PrusaSlicer is selected.
                return Current == EngineType.CuraEngine && CuraEngine.UseDualInSetting;
            }
        }

        public (bool, int) IsSingleMaterialModels()
        {
            if (Current == EngineType.CuraEngine)
            {
                return this.CuraEngine.IsSingleMaterialModels();
            }
            else
            {
                // PrusaSlicer always reports (false, 0).
                return (false, 0);
            }
        }

        /// <summary>
        /// Sorts meshes by dictionary key: -2 goes to the support group, 1 to the second group, and
        /// any other key, including 0, to the main group. Each clone takes the source's world
        /// matrix, so nested transforms become one top-level transform and the copy keeps its place
        /// on the bed. Empty groups are not saved, and the second and support groups are also
        /// skipped when their path is empty. The work runs on the thread pool.
        /// </summary>
        public async static Task ExportSlicingStl2Async(string path0, string path1, string pathSupport, Dictionary<int, List<IObject3D>> meshesByExtruder, System.Threading.CancellationToken cancellationToken)
        {
            await Task.Run(async () =>
            {
                StlExport stlExport = new StlExport();
                GroupObject3D itemCollection0 = new GroupObject3D();
                itemCollection0.Name = "composition";
                GroupObject3D itemCollection1 = new GroupObject3D();
                itemCollection1.Name = "compositionDual";
                GroupObject3D itemCollectionSupport = new GroupObject3D();
                itemCollectionSupport.Name = "composition_support";
                foreach (var item in meshesByExtruder)
                {
                    if (item.Key == -2)
                    {
                        itemCollectionSupport.Children.Modify((List<IObject3D> children) =>
                        {
                            foreach (var v in item.Value)
                            {
                                var c = v.Clone(false);
                                c.Matrix = v.WorldMatrix();
                                children.Add(c);
                            }
                        });
                    }
                    else if (item.Key == 1)
                    {
                        itemCollection1.Children.Modify((List<IObject3D> children) =>
                        {
                            foreach (var v in item.Value)
                            {
                                var c = v.Clone(false);
                                c.Matrix = v.WorldMatrix();
                                children.Add(c);
                            }
                        });
                    }
                    else
                    {
                        itemCollection0.Children.Modify((List<IObject3D> children) =>
                        {
                            foreach (var v in item.Value)
                            {
                                var c = v.Clone(false);
                                c.Matrix = v.WorldMatrix();
                                children.Add(c);
                            }
                        });
                    }
                }
                if (itemCollection0.Children.Count > 0)
                {
                    // path0 is not checked, so it must be a usable path whenever the main group
                    // has meshes.
                    Object3D.Save(itemCollection0, path0, cancellationToken);
                }
                if (itemCollection1.Children.Count > 0 && !string.IsNullOrEmpty(path1))
                {
                    Object3D.Save(itemCollection1, path1, cancellationToken);
                }
                if (itemCollectionSupport.Children.Count > 0 && !string.IsNullOrEmpty(pathSupport))
                {
                    Object3D.Save(itemCollectionSupport, pathSupport, cancellationToken);
                }
                itemCollectionSupport = null;
                itemCollection1 = null;
                itemCollection0 = null;
            }, cancellationToken);
        }

        /// <summary>
        /// Tries sources in order. First, Cura's TimeD, when loadAfterSlice is set and Cura is
        /// selected. Second, the memory file's ready-made text. Third, its numeric seconds. Last, a
        /// G-code estimate. The numeric sources add the tool-switch delays: for example, TimeD 3600
        /// with 60 seconds of delays formats 3660 seconds. The ready-made text is used as is.
        /// </summary>
        public string GetPrintTime(bool loadAfterSlice, GCodeFile gCodeMemoryFile, XmlMachine currentPrinter, MileRia.InfoFromSlicer infoFromSlicer)
        {
            string printTime = "";
            if (loadAfterSlice && Current == EngineType.CuraEngine && infoFromSlicer != null && infoFromSlicer.TimeD > 0.0)
            {
                printTime = ZenbeLio.MatterControl.PartPreviewWindow.GCodeDetails.SecondsToTime(infoFromSlicer.TimeD + GCodeDetails.GetTotalDelayTime(gCodeMemoryFile, currentPrinter.ToolSwitchDelay));
            }
            else if (gCodeMemoryFile is GCodeMemoryFile memoryFile)
            {
                if (!string.IsNullOrEmpty(memoryFile.ReadablePrintTimeFromSlicer))
                {
                    printTime = memoryFile.ReadablePrintTimeFromSlicer;
                }
                else if (memoryFile.PrintTimeFromSlicer > 0.0)
                {
                    printTime = ZenbeLio.MatterControl.PartPreviewWindow.GCodeDetails.SecondsToTime(memoryFile.PrintTimeFromSlicer + GCodeDetails.GetTotalDelayTime(gCodeMemoryFile, currentPrinter.ToolSwitchDelay));
                }
            }
            // Also catches a GCodeMemoryFile that carried neither time value.
            if (string.IsNullOrEmpty(printTime))
            {
                printTime = GCodeDetails.EstimatedPrintTime(gCodeMemoryFile, currentPrinter.ToolSwitchDelay);
            }
            return printTime;
        }
    }



}
