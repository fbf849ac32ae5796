/*
 * Slices the scene into G-code by running an external CuraEngine process. RunSlicing first makes
 * sure each mesh object has an STL file in the cache directory. It then gathers the objects that
 * have mesh paths and decides whether the settings send support, adhesion or infill to the second
 * extruder. Next it writes the start and end G-code into the setting JSON, builds the engine
 * command line and starts the process. Progress lines from the engine's output are parsed and
 * raised through SliceProgress, and exit, cancel and error are raised as other WProgress actions.
 * The machine stored by OnPrinterChanged and the Scene stored by Slice are shared state that the
 * dual-extruder helpers read.
 */
namespace MileRia
{
    using ZenbeLio.Agg;
    using ZenbeLio.Agg.Platform;
    using ZenbeLio.DataConverters3D;
    using ZenbeLio.MatterControl;
    using ZenbeLio.MatterControl.DataStorage;
    using ZenbeLio.PolygonMesh;
    using ZenbeLio.PolygonMesh.Processors;
    using ZenbeLio.VectorMath;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    using MileRia.Setting;
    using Belraren.Slicing;

    public class CuraEngineExcutor
	{
		/// <summary>
		/// The running engine process. While it is non-null, Slice refuses to start another one;
		/// the Exited handler, KillSlicing and a failed start each set it back to null.
		/// </summary>
		private Process procConvert;
		public EventHandler<WProgress> SliceProgress;
		public Action<string> SlicingError;

        /// <summary>
        /// UI extruder numbers (0 default, 1 right, 2 left), compared in GetUseDualInSetting with
        /// the extruder number settings for support, adhesion and infill.
        /// </summary>
        public const int UiDefaultIndex = 0;
        public const int UiRightIndex = 1;
        public const int UiLeftIndex = 2;

        public bool UseDualInSetting { get; private set; }
        public int DefaultExtruder{ get { return CuraEngineExcutor.UiDefaultIndex; } }

		/// <summary>
		/// Added to secondTemperature to give the second extruder's layer-0 temperature; for
		/// example, 200 plus 5 is sent as 205.
		/// </summary>
		public double layer0TemperatureDalta { get; set; }

        public string LastSliceMaterial { get; private set; }
		public string CurerntSliceMaterial { get; set; }
		public string LastInfillDensity { get; private set; }
		public string LastExtruder0Temp { get; private set; }
		public string LastExtruder1Temp { get; private set; }
		public string LastBedTemp { get; private set; }

        public SettingJsonFile JsonFile { get; private set; }
		private InteractiveScene Scene;

		public int extruderCount = 1;
		public double FirstTemperature { get; private set; } = 200;

        /// <summary>
        /// nozze1Size is sent as machine_nozzle_size for meshes on extruder 1 or higher; nozze0Size
        /// does not appear in the command.
        /// </summary>
        private double nozze0Size = 0.4;
        private double nozze1Size = 0.4;
        private double machineMaxLength = 500;

        /// <summary>
        /// Second extruder temperature, reloaded from default_material_print_temperature_1 when a
        /// named printer is selected and again before every slice.
        /// </summary>
        public double secondTemperature = 200;
        public string mixLine = "";

        XmlMachine machine;

		private Process getS;

		/// <summary>
		/// Loads the setting JSON from the user folder together with ui_settings.json under the
		/// root path. IsSingleMaterialModels is handed over as a delegate, so the settings can ask
		/// which extruders the scene's models use.
		/// </summary>
		public CuraEngineExcutor()
        {
            var setPath = ApplicationDataStorage.UserJsonFilesPath;
            var uiPath = Path.Combine(StaticData.RootPath, "Belraren", "ui_settings.json");
            JsonFile = new SettingJsonFile(setPath, uiPath, true)
            {
                IsSingleMaterialModels = IsSingleMaterialModels,
            };
        }

        /// <summary>
        /// The machine is stored even when it is null or unnamed, so later dual-extruder checks
        /// treat it as missing or single. The second temperature is only reloaded for a named
        /// machine.
        /// </summary>
        public void OnPrinterChanged(object s, XmlMachine xmlMachine)
        {
            machine = xmlMachine;
            if (string.IsNullOrEmpty(xmlMachine?.Name))
            {
                return;
            }
            UpdateSecondTemperature();
        }

        private void UpdateSecondTemperature()
		{
            secondTemperature = this.JsonFile.GetDefaultSettingNumberValue("default_material_print_temperature_1");
        }

		public bool ExportProcess { get; private set; }

		/// <summary>
		/// Runs ExportItem for each top-level child on a worker thread. ExportProcess is true while
		/// this runs, and exceptions reach the caller that awaits this method.
		/// </summary>
		public async Task ExportSlicingStlAsync(IObject3D scene)
		{
			try
			{
				await Task.Run(() =>
				{
					ExportProcess = true;
					foreach (var item in scene.Children)
                    {
						ExportItem(item);
					}
					ExportProcess = false;
				});
			}
			catch (Exception)
			{
				throw;
			}
		}

		private readonly object locker = new object();

		/// <summary>
		/// Gives every object that has a mesh an STL file inside the cache directory for the engine
		/// to read. A missing path, a file that does not exist or a non-STL path is replaced by a
		/// newly saved file. An existing STL outside the cache is copied in. New paths are added to
		/// TempStlsPath. Recursion happens inside the lock, which is allowed because a C# lock can
		/// be re-entered by the same thread.
		/// </summary>
		private void ExportItem(IObject3D item)
		{
			lock (locker)
           {
				string baseDir = ApplicationDataStorage.Instance.CacheDirectory;
				if (item.Mesh != null)
				{
					// The extension test ignores case, so "part.STL" counts as an STL, and a path
					// that does not end in "stl" gets a newly saved file.
					if (string.IsNullOrEmpty(item.MeshPath) || !File.Exists(item.MeshPath) || !item.MeshPath.ToLower().EndsWith("stl"))
					{
						item.MeshPath = GetNotExitPath(item.GetHashCode().ToString(), baseDir, ".stl");
						ApplicationController.Instance.TempStlsPath.Add(item.MeshPath);
						Object3D.Save(item, item.MeshPath);
					}
					else if (File.Exists(item.MeshPath) && item.MeshPath.ToLower().EndsWith("stl") && !item.MeshPath.Contains(baseDir))
					{
						string oldPath = item.MeshPath;
						item.MeshPath = GetNotExitPath(item.GetHashCode().ToString(), baseDir, ".stl");
						File.Copy(oldPath, item.MeshPath, true);
						ApplicationController.Instance.TempStlsPath.Add(item.MeshPath);
					}

				}
				if (item.Children.Any())
				{
					foreach (var child in item.Children)
					{
						ExportItem(child);
					}
					return;
				}
			}
		}

		/// <summary>
		/// Adds one underscore per name clash: if "123.stl" and "123_.stl" both exist, the
		/// recursive call starts from "123_" and returns "123__.stl" when that file is free.
		/// </summary>
		private string GetNotExitPath(string checkName, string baseDir, string fileExtension)
		{
			var checkPath = Path.Combine(baseDir, checkName + fileExtension);
			if (File.Exists(checkPath))
			{
				var newFileName = checkName + "_";
				checkPath = Path.Combine(baseDir, newFileName + fileExtension);
				if (File.Exists(checkPath))
				{
					checkPath = GetNotExitPath(newFileName, baseDir, fileExtension);
				}
			}
			return checkPath;
		}

		/// <summary>
		/// manualKill is cleared so the next exit of the engine is reported. The export is awaited
		/// first because the command line refers to the exported STL paths.
		/// </summary>
		public async Task RunSlicing(string gcodePath,PrinterConfig printer)
		{
			this.manualKill = false;
			await ExportSlicingStlAsync(printer.Bed.Scene);
			this.SliceItem(printer.Bed.Scene, gcodePath,printer);
		}

		/// <summary>
		/// Looks only two levels down. It takes children that have both a path and a mesh, and
		/// grandchildren that have a path (with or without a mesh). Deeper descendants are left
		/// out.
		/// </summary>
		public void SliceItem(IObject3D object3D, string gcodePath,PrinterConfig printer)
		{
			var object3Ds = new List<IObject3D>();
			foreach (var child in object3D.Children)
            {
				if (!string.IsNullOrEmpty(child.MeshPath) && child.Mesh != null)
				{
					object3Ds.Add(child);
				}
				if (child.Children.Any())
				{
					foreach (var grandChild in child.Children)
					{
						if (!string.IsNullOrEmpty(grandChild.MeshPath))
						{
							object3Ds.Add(grandChild);
						}
					}
				}
			}
			this.Slice(object3Ds, gcodePath, printer);
		}

		/// <summary>
		/// The steps run in order: Scene is set before GetUseDualInSetting, SetStartEndCode and
		/// IsSingleMaterialModels read it, and settings are saved before the engine reads the JSON.
		/// The method returns false without starting anything when setting files are missing, a
		/// slice is already running or no engine path exists for this OS.
		/// </summary>
		public bool Slice(List<IObject3D> object3Ds, string gcodePath,PrinterConfig printer)
		{
			this.Scene = printer.Bed.Scene;
			this.InfoFromSlicer = new InfoFromSlicer();

			var useDualInSetting = GetUseDualInSetting();
            this.SetStartEndCode(useDualInSetting);
			if (!this.JsonFile.AutoSave)
			{
				this.JsonFile.SaveAllJsonFile();
			}

			UpdateSecondTemperature();
				

			// If setting files are missing, default data is copied once and the check is repeated;
			// a second failure reports SlicingError.
			if (!this.JsonFile.IsAllJsonFileExits)
			{
				ApplicationController.Instance.Copydata(false);
			}
			if (!this.JsonFile.IsAllJsonFileExits)
			{
				this.SlicingError?.Invoke("Slicing Setting file not exits");
				return false;
			}

			if (this.procConvert != null)
			{
				return false;
			}

			this.SliceProgress?.Invoke(null, new WProgress(ProgressAction.StartSlicing, 0, ""));
			var enginePath = this.GetEnginePath();
			if (enginePath == null)
            {
				this.SliceProgress?.Invoke(null, new WProgress(ProgressAction.Error, 0, ""));
				return false;
			}

			this.procConvert = new Process();

			try
            {
				// Removes the old G-code first, so a failed run does not leave the previous output
				// at the target path.
				if (File.Exists(gcodePath))
				{
					File.Delete(gcodePath);
				}

				procConvert.EnableRaisingEvents = true;
				procConvert.StartInfo.FileName = enginePath;
				procConvert.StartInfo.CreateNoWindow = true;
				procConvert.StartInfo.Arguments = this.GetSliceCommand(object3Ds,printer, gcodePath);
				procConvert.StartInfo.UseShellExecute = false;
				procConvert.StartInfo.RedirectStandardOutput = true;
				procConvert.StartInfo.RedirectStandardError = true;
                // A natural exit is reported as Exit. After KillSlicing, manualKill suppresses
                // Exit, because KillSlicing has already reported Cancel.
                procConvert.Exited += (s, e) =>
                {
					this.procConvert = null;
					if (!manualKill)
					{
						this.SliceProgress?.Invoke(null, new WProgress(ProgressAction.Exit, 0, ""));
					}
					
				};
				procConvert.OutputDataReceived += new DataReceivedEventHandler(OnMessageReceived);
				procConvert.ErrorDataReceived += new DataReceivedEventHandler(OnMessageReceived);
				// Both stream handlers are attached before Start. BeginOutputReadLine and
				// BeginErrorReadLine must follow Start to begin reading lines asynchronously.
				this.procConvert.Start();
				this.procConvert.BeginOutputReadLine();
				this.procConvert.BeginErrorReadLine();
				// Records the settings used for this slice only after the engine has started
				// successfully.
				this.SetLastSliceInfo();
            }
            catch (Exception)
            {
				this.procConvert = null;
				this.SliceProgress?.Invoke(null, new WProgress(ProgressAction.Error, 0, ""));
				return false;
			}
			
			return true;
		}

		bool manualKill;

		/// <summary>
		/// Sets manualKill before Kill so the Exited handler does not also report Exit. Any
		/// exception from Kill is ignored; procConvert is then not cleared and Cancel is not
		/// raised.
		/// </summary>
		public void KillSlicing()
        {
			if (procConvert != null)
			{
				try
				{
					manualKill = true;
					procConvert.Kill();
					this.procConvert = null;
					this.SliceProgress?.Invoke(null, new WProgress(ProgressAction.Cancel,0 , ""));
				}
				catch (Exception)
				{
				}
			}
		}

        public InfoFromSlicer InfoFromSlicer { get; private set; }

        /// <summary>
        /// Reads the 8 characters that come just before the line's last character. A line ending
        /// "0.531250%" yields "0.531250". If parsing fails, Processing is raised with progress 0.
        /// </summary>
        private void OnMessageReceived(object sender, DataReceivedEventArgs outLine)
		{
			if (!string.IsNullOrEmpty(outLine.Data) && outLine.Data.Contains("%")&& outLine.Data.Contains("Progress"))
			{
				var strValue = outLine.Data;

				double.TryParse(strValue.Substring(strValue.Length - 9, 8), NumberStyles.Float, CultureInfo.InvariantCulture, out var progress);
				this.SliceProgress?.Invoke(null, new WProgress(ProgressAction.Processing, progress, ""));
			}
		}

		/// <summary>
		/// Looks for the binary in the CuraEngine folder under the application path and returns
		/// null on Android and other systems. Slice treats null as an error.
		/// </summary>
		public string GetEnginePath()
		{
			var enginePath = Path.Combine(ApplicationDataStorage.Instance.ApplicationPath, "CuraEngine");
			string converterPath = null;
			switch (AggContext.OperatingSystem)
			{
				case OSType.Windows:
					converterPath = Path.Combine(enginePath, "CuraEngine.exe");
					break;
				case OSType.Mac:
					converterPath = Path.Combine(enginePath, "CuraEngine");
					break;
				case OSType.X11:
					converterPath = Path.Combine(enginePath, "CuraEngine");
					break;
				case OSType.Other:
					break;
				case OSType.Android:
					break;
				default:
					break;
			}

			return converterPath;
		}
        /// <summary>
        /// Builds "slice -v -p -j &lt;settings json&gt; -o &lt;target&gt;" followed by one group
        /// per mesh. Each group has -e with the extruder, the world matrix, temperature and nozzle
        /// overrides for extruder 1 and above, -l with the mesh path and the support_mesh flag.
        /// </summary>
        public string GetSliceCommand(List<IObject3D> object3Ds,PrinterConfig printer, string target)
        {

			var extruderCount =(int)JsonFile.GetDefaultSettingNumberValue("machine_extruder_count");
			var command = new StringBuilder();
            foreach (var child in object3Ds)
            {
                string meshPath;

                if (!string.IsNullOrEmpty(child.MeshPath) && child.Children.Any())
                {
                    meshPath = File.Exists(child.MeshPath) ? child.MeshPath : Path.Combine(Object3D.AssetsPath, child.MeshPath);
                }
                else
                {
                    meshPath = File.Exists(child.MeshPath) ? child.MeshPath : Path.Combine(Object3D.AssetsPath, child.MeshPath);
                }
                // A path that does not exist as given is tried under the assets folder; if it
                // still does not exist, the object is left out of the command without any notice.
                if (!File.Exists(meshPath))
                {
                    continue;
                }

				// If the world material index is at or above machine_extruder_count, the object's
				// own MaterialIndex is set to -1.
				if (child.WorldMaterialIndex() >= extruderCount)
				{
					child.MaterialIndex = -1;
				}

				var transform = child.WorldMatrix();
                var rotationTransform = "[";
                // Written as three bracketed lists of four values, each element taken as
                // transform[col,row], using invariant culture and at most six decimals; an
                // identity matrix gives [[1,0,0,0],[0,1,0,0],[0,0,1,0]].
                for (int row = 0; row < 3; row++)
                {
                    rotationTransform += "[";

                    for (int col = 0; col < 4; col++)
                    {
                        rotationTransform += transform[col, row].ToString("0.######", CultureInfo.InvariantCulture);

                        if (col < 3)
                        {
                            rotationTransform += ",";
                        }
                    }
                    rotationTransform += "]";
                    if (row < 2)
                    {
                        rotationTransform += ",";
                    }
                }
                rotationTransform += "]";
                // Indexes of zero or below, such as -1, are sent as extruder 0.
                var materialIndex = child.WorldMaterialIndex() > 0 ? child.WorldMaterialIndex() : 0;
                
                command.Append($" -e{materialIndex} -s mesh_rotation_matrix=\"{rotationTransform}\"");
                // Only meshes on extruder 1 or higher get the second temperature and nozzle size;
                // extruder 0 keeps the JSON values.
                if (extruderCount > 1 && materialIndex > 0)
                {
                    command.Append(@" -s material_print_temperature=").Append(this.secondTemperature.ToString(CultureInfo.InvariantCulture));
                    command.Append(@" -s material_initial_print_temperature=").Append(this.secondTemperature.ToString(CultureInfo.InvariantCulture));
					command.Append(@" -s material_final_print_temperature=").Append(this.secondTemperature.ToString(CultureInfo.InvariantCulture));
					command.Append(@" -s material_print_temperature_layer_0=").Append((this.secondTemperature+this.layer0TemperatureDalta).ToString(CultureInfo.InvariantCulture));
                    command.Append(@" -s machine_nozzle_size=").Append(this.nozze1Size.ToString(CultureInfo.InvariantCulture));

                }
                command.Append(" -l \"" + meshPath + "\"");
				if(child.OutputType==PrintOutputTypes.Support)
				{
					command.Append(" -s support_mesh=true");
				}
				else
				{
					command.Append(" -s support_mesh=false");
                }

            }

			var (isSingle, extrudeNum) = this.IsSingleMaterialModels();

			// The machine has several extruders but the models use only one. If the settings still
			// send a feature to the other extruder, extruder 1 gets the second temperature values.
			// Otherwise the unused extruder gets zero for all four print temperatures; for
			// example, models only on extruder 1 make extruder 0 the idle one.
			if (extruderCount > 1&& isSingle)
			{
				var idleExtruder = extrudeNum == 1 ? 0 : 1;
				if (this.UseDualInSetting)
				{
					command.Append(@" -e1");
					command.Append(@" -s material_print_temperature=").Append(this.secondTemperature.ToString(CultureInfo.InvariantCulture));
					command.Append(@" -s material_initial_print_temperature=").Append(this.secondTemperature.ToString(CultureInfo.InvariantCulture));
					command.Append(@" -s material_final_print_temperature=").Append(this.secondTemperature.ToString(CultureInfo.InvariantCulture));
					command.Append(@" -s material_print_temperature_layer_0=").Append((this.secondTemperature + this.layer0TemperatureDalta).ToString(CultureInfo.InvariantCulture));
					command.Append(@" -s machine_nozzle_size=").Append(this.nozze1Size.ToString(CultureInfo.InvariantCulture));
				}
				else
                {
                    command.Append($" -e{idleExtruder} -s material_print_temperature=0");
                    command.Append(@" -s material_initial_print_temperature=0");
                    command.Append(@" -s material_final_print_temperature=0");
                    command.Append(@" -s material_print_temperature_layer_0=0");

					// Switch retraction is set to zero unless this is a mix machine whose idle
					// extruder is 0.
					if (!CurrentIsMixMachine()|| idleExtruder != 0)
					{
                        command.Append(@" -s switch_extruder_retraction_amount=0");
                    }
                }
            } 
			
            StringBuilder cmd = new StringBuilder();
			cmd.Append("slice -v -p");

			cmd.Append(" -j ");
			// The settings passed with -j come from the nozzle JSON when isNeedNozzleJson is set,
			// otherwise from the material JSON.
			if (!JsonFile.isNeedNozzleJson)
				cmd.Append("\"").Append(JsonFile.MaterialJsonPath).Append("\" ");
			else cmd.Append("\"").Append(JsonFile.NozzleJsonPath).Append("\" ");

			cmd.Append("-o ");
            cmd.Append("\"").Append(target).Append("\" ");
            cmd.Append(command.ToString());
            return cmd.ToString();
        }

        private void UpdateDefaultDualSetting()
        {

            if (machine?.ExtruderCount > 1)
            {
                JsonFile.UpdateExtruderNrFromUI();
            }
        }

		/// <summary>
		/// Returns false when there is no machine or it has fewer than two extruders. rightNum is
		/// the UI number of the non-default extruder: left (2) when the default is the right
		/// extruder, otherwise right (1). Support counts if it is enabled in the UI or the scene
		/// has a mesh keyed -2. Support, adhesion other than "none" and infill above 0 each count
		/// only when their extruder number equals rightNum. The result is also stored in
		/// UseDualInSetting, which GetSliceCommand reads.
		/// </summary>
		bool GetUseDualInSetting()
		{
			this.UpdateDefaultDualSetting();
			if (this.machine == null || this.machine.ExtruderCount < 2)
				return false;
			// Needs Scene to be set; Slice assigns it before this runs.
			var isHasSupport = Scene.GetMeshChildrenWithMaterial(0).ContainsKey(-2);
			//支撑使能
			bool isNeedSupport = JsonFile.GetUISettingBoolValue("support_enable") |  isHasSupport;
			//附着类型为none说明没有附着
			bool isNeedBrim = JsonFile.GetUISettingStringValue("adhesion_type") != "none";
			bool isInterfaceSet = JsonFile.GetUISettingBoolValue("support_interface_enable");
			//是否填充
			bool isNeedFill = JsonFile.GetUISettingNumberValue("infill_sparse_density") > 0;
			var rightIsRight = this.JsonFile.DefaultExtruder == this.JsonFile.RightExtruder;
			var rightNum = rightIsRight ? UiLeftIndex : UiRightIndex;
			if (isNeedSupport)
			{
				// Once support is needed, it stays needed if either the interface extruder or the
				// support extruder is rightNum.
				if (isInterfaceSet)
					isInterfaceSet = JsonFile.GetUISettingNumberValue("support_interface_extruder_nr") == rightNum;
				isNeedSupport = isInterfaceSet || (JsonFile.GetUISettingNumberValue("support_extruder_nr") == rightNum);
			}
			if (isNeedBrim)
				isNeedBrim = JsonFile.GetUISettingNumberValue("adhesion_extruder_nr") == rightNum;
			if (isNeedFill)
				isNeedFill = JsonFile.GetUISettingNumberValue("infill_extruder_nr") == rightNum;

			this.UseDualInSetting = isNeedSupport | isNeedBrim | isNeedFill;
			return this.UseDualInSetting;

		}

	

		/// <summary>
		/// Multi-extruder machines that are not mix machines use StartCodeDual, except for a
		/// single-material job with no dual use from settings. That job uses StartCode, or for
		/// extruder 1 StartCode2, or StartCode with "T0" replaced by "T1". Other machines always
		/// use StartCode. CRLF becomes LF before the code is stored; an empty code leaves the JSON
		/// value as it was.
		/// </summary>
		private void SetStartEndCode(bool useDualInSetting)
        {
            if (machine == null)
            {
                return;
            }

            string lastStartCode;
			if (this.machine.ExtruderCount > 1 && !machine.IsMixMachine())
			{
				var (isSingle, extrudeNum) = this.IsSingleMaterialModels();

				if (!useDualInSetting && isSingle)
                {
                    lastStartCode = machine.StartCode;
                    if (extrudeNum == 1)
                    {
						lastStartCode = !string.IsNullOrEmpty(machine.StartCode2) ? machine.StartCode2 : lastStartCode?.Replace("T0", "T1"); 
					}
				}
				else
				{
					lastStartCode = machine.StartCodeDual;
				}
			}
			else
			{
				lastStartCode = machine.StartCode;
			}

			var lastEndCode = machine.EndCode;

			if (!string.IsNullOrEmpty(lastStartCode))
			{
				lastStartCode = lastStartCode.Replace("\r\n", "\n");
				lastStartCode =ReplaceStringInStartCode(lastStartCode);
				JsonFile.SetSettingValue("machine_start_gcode", lastStartCode);
			}
			
			if (!string.IsNullOrEmpty(lastEndCode))
			{
				lastEndCode = lastEndCode.Replace("\r\n", "\n");
				JsonFile.SetSettingValue("machine_end_gcode", lastEndCode);
			}
		}

		/// <summary>
		/// Fills in the layer-0 nozzle temperature. Without a heated bed, the M140 and M190 bed
		/// commands are deleted, so "M190 S{material_bed_temperature_layer_0}\n" becomes "\n".
		/// </summary>
		string ReplaceStringInStartCode( string startCode)
		{
			var printTemperature = this.JsonFile.GetDefaultSettingNumberValue("material_print_temperature_layer_0");
			var bedTemperature = this.JsonFile.GetDefaultSettingNumberValue("material_bed_temperature_layer_0");

			startCode = startCode.Replace("{material_print_temperature_layer_0}", printTemperature.ToString(CultureInfo.InvariantCulture));

			if (this.JsonFile.GetDefaultSettingBoolValue("machine_heated_bed"))
			{
				startCode = startCode.Replace("{material_bed_temperature_layer_0}", bedTemperature.ToString(CultureInfo.InvariantCulture));
			}
			else
				startCode = startCode.Replace("M140 S{material_bed_temperature_layer_0}", "").Replace("M190 S{material_bed_temperature_layer_0}", "");
				return startCode;

		}

		/// <summary>
		/// Reads material keys 0 and 1 from GetMeshChildrenWithMaterial(0). Keys {1} give (true,
		/// 1), keys {0, 1} give (false, 1), and a null or empty scene gives (true, 0).
		/// </summary>
		public (bool IsSingle, int extrudeNum) IsSingleMaterialModels()
        {
            bool IsSingle = true;
            int extrudeNum = 0;
            var scene = Scene;

            if (scene != null && scene.Children.Any())
            {
                var meshs = scene.GetMeshChildrenWithMaterial(0);
		
                IsSingle = !meshs.ContainsKey(0) || !meshs.ContainsKey(1);

                if (meshs.ContainsKey(1))
                    extrudeNum = 1;

            }

            return (IsSingle, extrudeNum);

        }

		private bool CurrentIsMixMachine()
        {
			return (machine == null) ? false : machine.IsMixMachine();
		}
		/// <summary>
		/// Takes a snapshot of the values used for the last slice. On a multi-extruder machine with
		/// one material, only the used extruder's temperature is filled in. An exception stops the
		/// updates partway and is ignored.
		/// </summary>
		public void SetLastSliceInfo()
		{
			try
			{
				LastSliceMaterial = this.CurerntSliceMaterial;
				LastInfillDensity = this.JsonFile.GetUISettingStringValue("infill_sparse_density");
				FirstTemperature = this.JsonFile.GetUISettingNumberValue("default_material_print_temperature");

				var (isSingle, extrudeNum) = this.IsSingleMaterialModels();

				if (this.machine?.ExtruderCount > 1)
				{
					if (isSingle)
					{
						if (extrudeNum == 0)
						{
							LastExtruder0Temp = FirstTemperature.ToString();
							LastExtruder1Temp = "";
						}
						else
						{
							LastExtruder0Temp = "";
							LastExtruder1Temp = secondTemperature.ToString();
						}
					}
					else
					{
						LastExtruder0Temp = FirstTemperature.ToString();
						LastExtruder1Temp = secondTemperature.ToString();
					}
				}
				else
				{
					LastExtruder0Temp = FirstTemperature.ToString();
					LastExtruder1Temp = "";
				}
				if (JsonFile.GetUISettingBoolValue("machine_heated_bed"))
					LastBedTemp = this.JsonFile.GetUISettingStringValue("material_bed_temperature");
				else
					LastBedTemp = "";
			}
			catch (Exception)
			{
			}
		}

	
	}
}
