// Plain stand-in for the host application's PrinterConnection: the state of a print (the host sets it; no printer is driven) and the heater commands, logged.
using System;

namespace ZenbeLio.MatterControl.PrinterCommunication
{
	public enum DetailedPrintingState
	{
		HomingAxis, HeatingBed, HeatingExtruder, Printing
	}

	public enum TurnOff
	{
		AfterDelay
	}

	public partial class PrinterConnection
	{
		private DetailedPrintingState detailedPrintingState = DetailedPrintingState.Printing;

		public event EventHandler DetailedPrintingStateChanged;

		public DetailedPrintingState DetailedPrintingState
		{
			get => detailedPrintingState;
			set
			{
				if (detailedPrintingState != value)
				{
					detailedPrintingState = value;
					DetailedPrintingStateChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public bool Printing => CommunicationState == CommunicationStates.Printing
			|| CommunicationState == CommunicationStates.PreparingToPrint
			|| CommunicationState == CommunicationStates.PrintingFromSd;

		public bool Paused => CommunicationState == CommunicationStates.Paused;

		public string PrintingItemName { get; set; } = "";

		public string LastPrintedItemName { get; set; } = "";

		public int CurrentlyPrintingLayer { get; set; }

		public int TotalLayersInPrint { get; set; }

		public double PercentComplete { get; set; }

		public bool PrintWasCanceled { get; set; }

		/// <summary>The history record of the running or last print.</summary>
		public PrintTask ActivePrintTask { get; set; }

		/// <summary>Raised when a print has ended, with its history record.</summary>
		public event EventHandler<PrintTask> PrintFinished;

		/// <summary>What the host does when the printer reports the print done: the record is completed and the state goes to FinishedPrint.</summary>
		public void FinishPrint()
		{
			LastPrintedItemName = PrintingItemName;
			PercentComplete = 100;
			ActivePrintTask.PrintEnd = DateTime.Now;
			ActivePrintTask.PrintComplete = true;
			CommunicationState = CommunicationStates.FinishedPrint;
			PrintFinished?.Invoke(this, ActivePrintTask);
		}

		/// <summary>Sends a G-code line to the printer (logged in the terminal).</summary>
		public void QueueLine(string line)
		{
			TerminalLog.WriteLine(line);
		}

		public void SetTargetHotendTemperature(int hotendIndex, double temperature)
		{
			TerminalLog.WriteLine($"M104 T{hotendIndex} S{temperature}");
		}

		public void TurnOffBedAndExtruders(TurnOff turnOffTime)
		{
			TerminalLog.WriteLine($"Turn off heaters ({turnOffTime})");
		}

		public void HaltConnectionThread()
		{
			CommunicationState = CommunicationStates.Disconnected;
		}
	}
}
