/*
 * Runs an unattended print queue from an object placed on a printer's bed. Queued child objects
 * are sent one at a time to each idle printer, and the cycle repeats until the queue is empty. A
 * UI-thread interval started in the constructor calls CheckOnPrinter, a state machine that waits
 * for printers to start, then waits for them to finish, sends the containing printer's clear-bed
 * G-code, optionally checks the printer's reply, and starts the next round. The editor buttons
 * fill the queue from the bed and begin the first round, and the enabled-state closures they
 * register are re-run on every tick.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ZenbeLio.Agg;
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.Platform;
using ZenbeLio.Agg.UI;
using ZenbeLio.DataConverters3D;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.DesignTools;
using ZenbeLio.MatterControl.DesignTools.Operations;
using ZenbeLio.MatterControl.Library;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.MatterControl.PrinterCommunication;
using ZenbeLio.MatterControl.SlicerConfiguration;
using ZenbeLio.PolygonMesh;
using ZenbeLio.PolygonMesh.Processors;
using ZenbeLio.VectorMath;
using Newtonsoft.Json;

namespace ZenbeLio.MatterControl.DesignTools
{
	/// <summary>
	/// Scene object whose children form the print queue, with the first child printed next. It
	/// cannot be printed itself, and it drives the other connected printers from the printer whose
	/// bed holds it.
	/// </summary>
	[OrderChildrenByIndex]
	[HideMeterialAndColor]
	[RequiresPermissions]
	public class AutopilotMulti : Object3D, IEditorButtonProvider, IPropertyGridModifier
	{
		[Description("The GCode to send after all printers finish (often M119 to check an endstop)")]
		public string ValidateGCode { get; set; } = "M119";

		[Description("The printer response that when detected will attempt Failure Correction and if still present no new jobs will be started.")]
		public string FailureResponseA { get; set; } = "y_min: TRIGGERED";

		[Description("The printer response that when detected will attempt Failure Correction and if still present no new jobs will be started.")]
		public string FailureResponseB { get; set; } = "y_max: TRIGGERED";

		public double PrimingHeight { get; set; } = 3;
		public double PrimingWidth { get; set; } = 1.5;

		[Description("Center the parts on the printer. If off the parts will try to print in the same place they were in before adding to the Autopilot.")]
		public bool CenterPartsBeforePrinting { get; set; } = true;

		[ReadOnly(true)]
		public string TimePrinting { get; set; } = "0:00:00";

		/// <summary>
		/// Handle to the repeating CheckOnPrinter callback. It is kept so the callback can cancel
		/// itself once the object is no longer in a printer.
		/// </summary>
		private RunningInterval checkOnPrinterInterval;
		/// <summary>
		/// Measures wall time from the user pressing Start until the queue stops. Its seconds drive
		/// TimePrinting and TotalTimePrinted.
		/// </summary>
		private Stopwatch printingTime = new Stopwatch();
		/// <summary>
		/// Times the WaitingForPrintersToStart state so that it can give up after 25 seconds.
		/// </summary>
		private Stopwatch timeWatingToStart = new Stopwatch();

		public AutopilotMulti()
		{
			// Starts polling right away, before the object belongs to any printer. The
			// WaitingToBeAddedToPrinter state covers that gap.
			checkOnPrinterInterval = UiThread.SetInterval(CheckOnPrinter, 1);
			using (Stream stlStream = StaticData.Instance.OpenStream(Path.Combine("Stls", "auto_pilot_multi.stl")))
			{
				var mesh = StlProcessing.Load(stlStream, CancellationToken.None);
				var aabb = mesh.GetAxisAlignedBoundingBox();
				// Scales the icon mesh uniformly so that it is 30 units wide along X. For example,
				// a mesh 60 wide is scaled by 0.5.
				mesh.Transform(Matrix4X4.CreateScale(30 / aabb.XSize));
				Mesh = mesh;
			}

			this.Color = Agg.Color.Cyan;
		}

		[HideFromEditor]
		public bool DefaultsSet { get; set; }

		[Description("The number of seconds to wait after all printers are finished before starting them all again")]
		public int PrintDelay { get; set; }

		[ReadOnly(true)]
		[Description("The number of prints that have currently been run")]
		public int NumberPrinted { get; set; }

		[Description("Add GCode to validate state before starting a new print")]
		public bool ValidateAfterClear { get; set; }

		[Description("Print a small priming object before the main print")]
		public bool PrintPrimingObject { get; set; }

		[ReadOnly(true)]
		[DisplayAsTime]
		public int TotalTimePrinted { get; set; }

		public static async Task<AutopilotMulti> Create()
		{
			var item = new AutopilotMulti();
			await item.Rebuild();

			return item;
		}

		private enum State
		{
			WaitingToBeAddedToPrinter,
			WaitingForUserToStartPrinters,
			WaitingForPrintersToStart,
			WaitingForPrintsToFinish,
			SendingEndGCode,
			StartingNextPrint,
			WaitingForEndstopStatusOk,
			WaitingForCorrection
		}

		private State _state;
		private void WriteLineToTerminal(string line)
		{
			var printer = this.ContainingPrinter();
			printer?.Connection?.TerminalLog?.WriteLine("AP: " + line);
		}

		/// <summary>
		/// Every state change goes through this setter, which writes the new state to the
		/// containing printer's terminal only when the value actually differs. Repeated assignments
		/// on each tick therefore do not flood the log.
		/// </summary>
		private State state
		{
			set
			{
				if (_state != value)
				{
					_state = value;
					WriteLineToTerminal($"Entering State '{value}'");
				}
			}
			get { return _state; }
		}

		public override bool Printable => false;

		private readonly List<PrinterConfig> printersBeingControled = new List<PrinterConfig>();

		private readonly List<Action> buttonActions = new List<Action>();

		public int GetDefault<T>(string keyName, double defaultValue)
		{
			return 0;
		}

		public void SetDefault<T>(string keyName, double value)
		{
		}

		/// <summary>
		/// Only property edits raised by this object itself trigger a settings sync, so the edited
		/// values are persisted for the containing printer.
		/// </summary>
		public override void OnInvalidate(InvalidateArgs invalidateType)
		{
			if (invalidateType.InvalidateType.HasFlag(InvalidateType.Properties)
				&& invalidateType.Source == this)
			{
				this.SyncPrinterDefaults();
			}

			base.OnInvalidate(invalidateType);
		}

		/// <summary>
		/// Two-way sync with per-printer user settings, keyed as "Autopilot_&lt;printer
		/// id&gt;_&lt;property&gt;". On the first call with a printer, it loads the stored values
		/// into the properties, sets DefaultsSet and refreshes the display. On every later call, it
		/// writes the current values back, storing booleans as "1" or "0". With no containing
		/// printer, it does nothing.
		/// </summary>
		public void SyncPrinterDefaults()
		{
			var printer = this.ContainingPrinter();

			string GetId(string setting)
			{
				return "Autopilot_" + printer.Settings.ID + "_" + setting;
			};

			void Set(string setting, string value)
			{

				UserSettings.Instance.set(GetId(setting), value);
			}

			if (printer != null)
			{ 
				if (!DefaultsSet)
				{
					ValidateAfterClear = UserSettings.Instance.GetValue<bool>(GetId(nameof(ValidateAfterClear)));
					ValidateGCode = UserSettings.Instance.GetValue<string>(GetId(nameof(ValidateGCode)), ValidateGCode);
					FailureResponseA = UserSettings.Instance.GetValue<string>(GetId(nameof(FailureResponseA)), FailureResponseA);
					FailureResponseB = UserSettings.Instance.GetValue<string>(GetId(nameof(FailureResponseB)), FailureResponseB);
					TotalTimePrinted = UserSettings.Instance.GetValue<int>(GetId(nameof(TotalTimePrinted)));
					PrintPrimingObject = UserSettings.Instance.GetValue<bool>(GetId(nameof(PrintPrimingObject)));
					CenterPartsBeforePrinting = UserSettings.Instance.GetValue<bool>(GetId(nameof(CenterPartsBeforePrinting)), CenterPartsBeforePrinting);

					DefaultsSet = true;
					Invalidate(InvalidateType.DisplayValues);
				}
				else
				{
					Set(nameof(ValidateAfterClear), ValidateAfterClear ? "1" : "0");
					Set(nameof(ValidateGCode), ValidateGCode);
					Set(nameof(FailureResponseA), FailureResponseA);
					Set(nameof(FailureResponseB), FailureResponseB);
					Set(nameof(TotalTimePrinted), TotalTimePrinted.ToString());
					Set(nameof(PrintPrimingObject), PrintPrimingObject ? "1" : "0");
					Set(nameof(CenterPartsBeforePrinting), CenterPartsBeforePrinting ? "1" : "0");
				}
			}
		}

		/// <summary>
		/// A printer can take a new job only when it is connected and neither printing nor paused.
		/// </summary>
		private bool AvailableToPrint(PrinterConfig printer)
		{
			return printer.Connection.IsConnected && !printer.Connection.Printing && !printer.Connection.Paused;
		}

		/// <summary>
		/// Each button's SetStates does not set Enabled directly. It adds a closure to
		/// buttonActions, and RefreshButtonEnabledStates runs those closures after each
		/// CheckOnPrinter tick. The list is cleared when enumeration begins, so rebuilding the
		/// buttons does not keep stale closures.
		/// </summary>
		public IEnumerable<EditorButtonData> GetEditorButtonsData()
		{
			buttonActions.Clear();

			yield return new EditorButtonData()
			{
				SetStates = (button, row) => {
					buttonActions.Add(() =>
					{
						bool enabled = false;
						// "Add to Queue" is enabled only when the bed has more than one child and
						// at least one of them is not an AutopilotMulti.
						if (this.ContainingPrinter()?.Bed?.Scene?.Children.Count > 1)
						{
							enabled = this.ContainingPrinter().Bed.Scene.Children.Where(i => !(i is AutopilotMulti)).Any();
						}
						button.Enabled = enabled;
					});
				},
				Action = AddBedItemsToQueue,
				HelpText = "Add all the items on the bed to the print queue.".Localize(),
				Name = "Add to Queue".Localize()
			};

			yield return new EditorButtonData()
			{
				SetStates = (button, row) => {
					buttonActions.Add(() =>
					{
						bool enabled = false;
						// "Start Printing" is enabled only while the machine is idle in
						// WaitingForUserToStartPrinters.
						if (state == State.WaitingForUserToStartPrinters)
						{
							var containingPrinter = this.ContainingPrinter();
							// only enable if the printer that is containing this part is available
							enabled = AvailableToPrint(containingPrinter)
								// and we have something queued to print
								&& this.Children.Any()
								// and the controlled printers are available
								&& (printersBeingControled.Count == 0 || printersBeingControled.All(p2 => AvailableToPrint(p2)));
						}
						button.Enabled = enabled;
					});
				},
				Action = UserStartAllPrinters,
				HelpText = "Start the printer(s) that are ready to print.".Localize(),
				Name = "Start Printing".Localize(),
				PrimaryAction = true,
			};
		}

		/// <summary>
		/// Moves every bed item other than an AutopilotMulti into this object's queue. The loop
		/// runs backwards so that RemoveAt does not shift indices not yet visited. As a result, the
		/// queue receives items in reverse bed order: a bed of [A, AP, B] queues B and then A.
		/// </summary>
		private void AddBedItemsToQueue()
		{
			var printer = this.ContainingPrinter();
			printer.Bed.Scene.Children.Modify(bedItems =>
			{
				this.Children.Modify(queueItems =>
				{
					for (int i = bedItems.Count - 1; i >= 0; i--)
					{
						if (!(bedItems[i] is AutopilotMulti))
						{
							queueItems.Add(bedItems[i]);
							bedItems.RemoveAt(i);
						}
					}
				});
			});
		}

		/// <summary>
		/// Returns true when no controlled printer is printing or paused. This includes the case
		/// where the list is empty, since All is true on an empty sequence.
		/// </summary>
		public bool PrintersConnectedAndReady()
		{
			if (printersBeingControled.All(p => !p.Connection.Printing && !p.Connection.Paused))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// One tick of the queue's state machine. It also loads per-printer defaults the first time
		/// a printer is found, updates the printing-time display and refreshes the button states.
		/// </summary>
		private void CheckOnPrinter()
		{
			var printer = this.ContainingPrinter();
			if (printer != null && !DefaultsSet)
			{
				SyncPrinterDefaults();
			}

			// Once the object has been added to a printer, losing that printer (for example,
			// through removal from the bed) cancels the interval permanently.
			if (state != State.WaitingToBeAddedToPrinter && printer == null)
			{
				UiThread.ClearInterval(checkOnPrinterInterval);
				return;
			}

			switch (state)
			{
				case State.WaitingToBeAddedToPrinter:
					if (printer != null)
					{
						// when we are added just change our state
						state = State.WaitingForUserToStartPrinters;
					}
					break;

				// A printer counts as started if it is printing, paused or preparing to print.
				// After 25 seconds without all printers started, the machine drops back to waiting
				// for the user, but the count below can still advance it in the same tick.
				case State.WaitingForPrintersToStart:
					int running = 0;
					if (!timeWatingToStart.IsRunning)
					{
						timeWatingToStart.Restart();
					}

					var elapsed = timeWatingToStart.Elapsed;
					if (elapsed.TotalSeconds > 25)
					{
						timeWatingToStart.Stop();
						state = State.WaitingForUserToStartPrinters;
					}

					foreach (var printerBeingControlled in printersBeingControled)
					{
						if (printerBeingControlled.Connection.IsConnected)
						{
							if (printerBeingControlled.Connection.Printing
								|| printerBeingControlled.Connection.Paused
								|| printerBeingControlled.Connection.CommunicationState == CommunicationStates.PreparingToPrint)
							{
								running++;
							}
						}
					}

					if (running == printersBeingControled.Count)
					{
						state = State.WaitingForPrintsToFinish;
						WriteLineToTerminal($"Started {running} printers");
						timeWatingToStart.Stop();
					}

					break;

				// A printer that canceled (and is not already preparing a new print) or that
				// disconnected is dropped from the controlled list. The method returns immediately
				// after the Remove, because continuing the foreach over a modified list would
				// throw. The remaining printers are re-checked on the next tick.
				case State.WaitingForPrintsToFinish:
					int done = 0;
					foreach (var printerBeingControlled in printersBeingControled)
					{
						if ((printerBeingControlled.Connection.PrintWasCanceled
							&& printerBeingControlled.Connection.CommunicationState != CommunicationStates.PreparingToPrint)
							|| !printerBeingControlled.Connection.IsConnected)
						{
							WriteLineToTerminal($"Detected Canceled Print - {printerBeingControlled.Connection.CommunicationState}");
							WriteLineToTerminal($"PrintWasCanceled = {printerBeingControlled.Connection.PrintWasCanceled}");
							WriteLineToTerminal($"IsConnected = {printerBeingControlled.Connection.IsConnected}");

							// remove any printers that disconnected or canceled their print before finishing
							printersBeingControled.Remove(printerBeingControlled);
							return;
						}

						// Only connected printers that report FinishedPrint count as done. The
						// round completes when every remaining controlled printer does.
						if (printerBeingControlled.Connection.IsConnected
							&& printerBeingControlled.Connection.CommunicationState == CommunicationStates.FinishedPrint)
						{
							done++;
						}
					}

					if (printersBeingControled.Count == 0)
					{
						WriteLineToTerminal($"All Printers Canceled Stopping Queue");
						state = State.WaitingForUserToStartPrinters;
					}
					else if (done == printersBeingControled.Count)
					{
						NumberPrinted++;
						Invalidate(InvalidateType.DisplayValues);
						state = State.SendingEndGCode;

						// When more items are queued, each printer's hotend target is set to its
						// configured extruder temperature, and turning off the bed and extruders
						// is scheduled for after a delay.
						if (this.Children.Any())
						{
							foreach (var printerBeingControlled in printersBeingControled)
							{
								printerBeingControlled.Connection.SetTargetHotendTemperature(0, printerBeingControlled.Settings.Helpers.ExtruderTargetTemperature(0));
								printerBeingControlled.Connection.TurnOffBedAndExtruders(PrinterCommunication.TurnOff.AfterDelay);
								WriteLineToTerminal($"Keeping heaters on");
							}
						}
					}
					break;

				// The end-of-round G-code goes only to the printer holding this object, not to
				// every controlled printer.
				case State.SendingEndGCode:
					if (printer.Connection.IsConnected)
					{
						// Make sure the printer has the latest defaults from this AP
						this.SyncPrinterDefaults();

						// The IsWaiting check stops later ticks from sending the sequence again
						// while the first send is still pending. The completion callback decides
						// the next state.
						if (!sendAndWaitForGCode.IsWaiting)
						{
							sendAndWaitForGCode.SendAndWait(printer,
								new string[]
								{
									printer.Settings.GetValue(SettingsKey.clear_bed_gcode),
									"G4 P1",
									"G4 P1"
								},
								() =>
								{
									if (ValidateAfterClear)
									{
										// if we are supposed to check the GCode and wait for printer ok
										this.getPrinterResponse = new GetPrinterResponse(printer, ValidateGCode, "none_given_use_timeout", FailureResponseA + "," + FailureResponseB, 3, GetPrinterResponse.OnTimeout.Success);
										state = State.WaitingForEndstopStatusOk;
									}
									else
									{
										state = State.StartingNextPrint;
									}
								});
						}
					}
					else
					{
						// A disconnected containing printer skips clearing and validation and goes
						// straight to starting the next print.
						state = State.StartingNextPrint;
					}
					break;

				// Polled each tick until the response check settles. Success continues the queue,
				// and Failure stops it.
				case State.WaitingForEndstopStatusOk:
					if (getPrinterResponse.ResponseState == GetPrinterResponse.ResponseStates.Success)
					{
						state = State.StartingNextPrint;
					}
					else if (getPrinterResponse.ResponseState == GetPrinterResponse.ResponseStates.Failure)
					{
						WriteLineToTerminal("Error detected");
						state = State.WaitingForUserToStartPrinters;
					}
					break;

				case State.WaitingForCorrection:
					if (getPrinterResponse.ResponseState == GetPrinterResponse.ResponseStates.Success)
					{
						state = State.StartingNextPrint;
					}
					else if (getPrinterResponse.ResponseState == GetPrinterResponse.ResponseStates.Failure)
					{
						WriteLineToTerminal("Failure after correction. Aborting Queue");
						state = State.WaitingForUserToStartPrinters;
					}
					break;

				// Stops when no printers remain or the queue is empty. The empty-queue case also
				// forgets the controlled printers. Otherwise, it schedules the next round after
				// PrintDelay.
				case State.StartingNextPrint:
					if (printersBeingControled.Count == 0)
					{
						state = State.WaitingForUserToStartPrinters;
						printingTime.Stop();
					}
					else if (PrintersReadyToStart)
					{
						StartAllPrinters(PrintDelay);
						state = State.WaitingForPrintersToStart;
					}
					else
					{
						printersBeingControled.Clear();
						state = State.WaitingForUserToStartPrinters;
						printingTime.Stop();
					}
					break;
			}

			// Updates only when the formatted time changes, which happens about once per second.
			// TotalTimePrinted removes the previously added seconds and adds the current total, so
			// it grows by the difference. For example, a last value of 120 and a current value of
			// 121 adds 1.
			var currentSeconds = printingTime.ElapsedMilliseconds / 1000;
			var newTimePrinting = SecondsToTime(currentSeconds);
			if (newTimePrinting != TimePrinting)
			{
				TotalTimePrinted -= (int)lastPrintingTime;
				TotalTimePrinted += (int)currentSeconds;
				TimePrinting = newTimePrinting;
				Invalidate(InvalidateType.DisplayValues);
				lastPrintingTime = currentSeconds;
			}

			RefreshButtonEnabledStates();
		}

		/// <summary>
		/// Seconds from printingTime already added to TotalTimePrinted during this run. It is reset
		/// to 0 when the user starts printing.
		/// </summary>
		private long lastPrintingTime;

		/// <summary>
		/// Formats whole seconds as hh:mm:ss. For example, 3725 gives min 62 and hour 1, so the
		/// result is "01:02:05".
		/// </summary>
		private string SecondsToTime(long seconds)
		{
			var min = seconds / 60;
			var hour = min / 60;

			return $"{hour:00}:{min % 60:00}:{seconds % 60:00}";
		}

		private void RefreshButtonEnabledStates()
		{
			// Refresh enabled states
			foreach (Action action in buttonActions)
			{
				action?.Invoke();
			}
		}

		/// <summary>
		/// True whenever the queue holds at least one item. The printers' own state is not checked
		/// here.
		/// </summary>
		private bool PrintersReadyToStart
		{
			get
			{
				return this.Children.Any();
			}
		}

		/// <summary>
		/// Deferred by printDelay through RunOnIdle. Each controlled printer in turn takes the
		/// current first queue item, so with two printers, the first two items (or two copies) are
		/// consumed.
		/// </summary>
		private void StartAllPrinters(int printDelay)
		{
			if (this.PrintersReadyToStart)
			{
				Invalidate(InvalidateType.DisplayValues);
				UiThread.RunOnIdle(async () =>
				{
					if (printersBeingControled.Count > 0)
					{
						foreach (var printer in printersBeingControled)
						{

							var scene = printer.Bed.Scene;
							var itemToPrint = this.Children.FirstOrDefault();
							if (itemToPrint != null)
							{
								var matchName = false;
								// An item named with a bracketed count above 1 is not removed. Its
								// count drops by one instead, so "Part [3]" becomes "Part [2]" and
								// stays queued. Because the whole match, including leading
								// whitespace, is replaced with " [n]", "Part [1]" or an unnumbered
								// item is removed.
								if (nameNumberMatch.IsMatch(itemToPrint.Name)
									&& int.TryParse(nameNumberMatch.Match(itemToPrint.Name).Groups[1].Value, out int itemNumber)
									&& itemNumber > 1)
								{
									matchName = true;
									itemToPrint.Name = nameNumberMatch.Replace(itemToPrint.Name, $" [{itemNumber - 1}]");
								}

								if (!matchName)
								{
									this.Children.Remove(itemToPrint);
								}

								// add a priming part
								if (PrintPrimingObject)
								{
									var primedItem = new Object3D();
									primedItem.Children.Add(itemToPrint);

									// get position of object
									var bounds = itemToPrint.GetAxisAlignedBoundingBox();

									// get bounds of priming part
									var ringObject = new RingObject3D(12+PrimingWidth*2, 12, PrimingHeight, 60);
									var ringBounds = ringObject.GetAxisAlignedBoundingBox();
									// Moves the ring so that its maximum X/Y corner sits on the
									// item's minimum X/Y corner and its bottom rests at Z 0. This
									// places it diagonally off the item's low corner without
									// overlapping the item's bounds.
									ringObject.Translate(bounds.MinXYZ.X - ringBounds.MaxXYZ.X, bounds.MinXYZ.Y - ringBounds.MaxXYZ.Y, -ringBounds.MinXYZ.Z);

									primedItem.Children.Add(ringObject);

									itemToPrint = primedItem;
								}

								// Replaces the whole bed with the item. The autopilot is put back
								// only on its own printer, so it stays in a printer and its
								// interval keeps running.
								scene.Children.Modify(list =>
								{
									// get the first item and print it
									list.Clear();
									list.Add(itemToPrint);
									// add the autopilot if the printer is the one containing the Autopilot object
									if (printer == this.ContainingPrinter())
									{
										list.Add(this);
									}
								});


								if (CenterPartsBeforePrinting)
								{
									// Arranges the bed contents around the bed center, which moves
									// the new part away from its old position.
									await PartPreviewWindow.SceneActions.AutoArrangeChildren(scene, new Vector3(printer.Bed.BedCenter, 0));
								}
							}

							// start the actual print
							StartPrint(printer);
						}
					}
				}, printDelay);
			}
		}

		/// <summary>
		/// Matches optional whitespace followed by a bracketed number, such as " [3]". Group 1
		/// holds the digits.
		/// </summary>
		static Regex nameNumberMatch = new Regex("\\s*\\[(\\d+)\\]", RegexOptions.Compiled);

		/// <summary>
		/// Does nothing if the bed holds no printable items and is not a G-code source. Otherwise,
		/// it makes this printer active and starts the print on the UI thread. Any exception halts
		/// that printer's connection thread and is written to debug output.
		/// </summary>
		private void StartPrint(PrinterConfig printer)
		{
			if (!printer.Bed.EditContext.IsGGCodeSource
				&& !printer.PrintableItems(printer.Bed.Scene).Any())
			{
				// there are no prints so just don't print
				return;
			}

			UiThread.RunOnIdle(async () =>
			{
				try
				{
					BedConfig.ActivePrinter = printer;
					await ApplicationController.Instance.PrintPart(
						printer,
						printer.Bed.EditContext,
						printer.Bed.PrintItemWrapperContext.DestinationContext,
						CancellationToken.None);
				}
				catch(Exception ex)
				{
					printer.Connection.HaltConnectionThread();
					Debug.WriteLine(ex.Message);
				}
			});
		}

		/// <summary>
		/// Without permission, it only shows a message. Otherwise, it resets the count and controls
		/// every other active printer that is free. The containing printer is included only when it
		/// is the single active printer. For example, with three active printers, the two others
		/// are driven, and with one, that printer is driven. If none are free, nothing starts.
		/// </summary>
		private void UserStartAllPrinters()
		{
			var hasPermission = ApplicationController.Instance.UserHasPermission(this);
			if (!hasPermission)
			{
				UiThread.RunOnIdle(() =>
				{
					StyledMessageBox.ShowMessageBox("Autopilot is part of MatterControl Pro.".Localize(), "MatterControl Pro Only".Localize());
				});
			}
			else
			{
				NumberPrinted = 0;
				this.printersBeingControled.Clear();
				var containingPrinter = this.ContainingPrinter();
				this.printersBeingControled.AddRange(ApplicationController.Instance.ActivePrinters.Where(p => p != containingPrinter && AvailableToPrint(p)));
				if (ApplicationController.Instance.ActivePrinters.Count() == 1
					&& AvailableToPrint(containingPrinter))
				{
					this.printersBeingControled.Add(containingPrinter);
				}

				if (this.printersBeingControled.Count > 0)
				{
					printingTime.Restart();
					lastPrintingTime = 0;
					StartAllPrinters(0);
					state = State.WaitingForPrintersToStart;
				}
			}
		}

		public void UpdateControls(PublicPropertyChange change)
		{
			RefreshButtonEnabledStates();

			// Validation fields are shown only when ValidateAfterClear is on, and priming size
			// fields only when PrintPrimingObject is on.
			change.SetRowVisible(nameof(ValidateGCode), () => ValidateAfterClear);
			change.SetRowVisible(nameof(FailureResponseA), () => ValidateAfterClear);
			change.SetRowVisible(nameof(FailureResponseB), () => ValidateAfterClear);
			change.SetRowVisible(nameof(PrimingWidth), () => PrintPrimingObject);
			change.SetRowVisible(nameof(PrimingHeight), () => PrintPrimingObject);
		}

		public void SectionExpansionChanged(string sectionName, bool expanded) { }

		private SendAndWaitForGCode sendAndWaitForGCode = new SendAndWaitForGCode();

		private GetPrinterResponse getPrinterResponse;

		/// <summary>
		/// Adds queue-reordering commands for a child. Each Enabled check keeps the target index in
		/// range: Up and Top are disabled at index 0, and Down and Bottom at the last index.
		/// </summary>
		public void AddRightClickMenuItemsItems(PopupMenu popupMenu, IObject3D itemRightClicked)
		{
			popupMenu.CreateSeparator();
			var topMenu = (GuiWidget)popupMenu.CreateMenuItem("↑↑ Move Top".Localize(), null);
			topMenu.Enabled = this.Children.IndexOf(itemRightClicked) != 0;
			topMenu.Click += (s, e) =>
			{
				this.Children.Modify(list =>
				{
					list.Remove(itemRightClicked);
					list.Insert(0, itemRightClicked);
				});
			};

			var moveUpMenu = (GuiWidget)popupMenu.CreateMenuItem("↑ Move Up".Localize(), null);
			moveUpMenu.Enabled = this.Children.IndexOf(itemRightClicked) != 0;
			moveUpMenu.Click += (s, e) =>
			{
				this.Children.Modify(list =>
				{
					var index = list.IndexOf(itemRightClicked);
					list.Remove(itemRightClicked);
					list.Insert(index - 1, itemRightClicked);
				});
			};

			var moveDownMenu = (GuiWidget)popupMenu.CreateMenuItem("↓ Move Down".Localize(), null);
			moveDownMenu.Enabled = this.Children.IndexOf(itemRightClicked) != this.Children.Count - 1;
			moveDownMenu.Click += (s, e) =>
			{
				this.Children.Modify(list =>
				{
					var index = list.IndexOf(itemRightClicked);
					list.Remove(itemRightClicked);
					// After removal, inserting at the old index + 1 moves the item one place
					// later. For example, moving A in [A, B, C] removes it to give [B, C], then
					// inserts at 1 to give [B, A, C].
					list.Insert(index + 1, itemRightClicked);
				});
			};

			var bottomMenu = (GuiWidget)popupMenu.CreateMenuItem("↓↓ Move Bottom".Localize(), null);
			bottomMenu.Enabled = this.Children.IndexOf(itemRightClicked) != this.Children.Count - 1;
			bottomMenu.Click += (s, e) =>
			{
				this.Children.Modify(list =>
				{
					var index = list.IndexOf(itemRightClicked);
					list.Remove(itemRightClicked);
					list.Add(itemRightClicked);
				});
			};
		}

		public enum SettingsTabs
		{
			General,
			Bed,
		}
	}
}
