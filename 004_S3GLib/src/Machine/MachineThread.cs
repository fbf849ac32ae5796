/*
 * Runs a machine connection on its own background thread. Callers queue MachineCommand requests
 * with scheduleRequest. run() drains that queue, executes each request against the MightyBoard
 * driver, and then advances the current MachineBuilder one step per loop while a build is active
 * and not paused. Every state change goes through setState, which tells the controller only when
 * the new state differs from the old one. loadDriver must be called with the machine's XML node to
 * load the driver settings and the warmup and cooldown lines that wrap jobs built from a
 * GCodeSource. MachineTimer is a small poll-style interval check.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using S3GLib.GCode;
using S3GLib.Stream;
using S3GLib.Except;
using S3GLib.Drivers;
using S3GLib.Packets;
using S3GLib.Enum;

using S3GLib;

namespace S3GLib.Machine
{
	public class MachineThread: S3GThread
	{
		/// <summary>
		/// Starts as NOT_ATTACHED. setState replaces the whole object on each transition, and
		/// getMachineState hands out a clone of it.
		/// </summary>
		private MachineState state = new MachineState( MachineState.State.NOT_ATTACHED );
		private AssessStatusThread statusThread;
		private MachineTimer pollingTimer;
		/// <summary>
		/// scheduleRequest writes to this queue and run() drains it on the worker thread; the
		/// concurrent queue lets the enqueue happen from any thread.
		/// </summary>
		private System.Collections.Concurrent.ConcurrentQueue<MachineCommand> pendingQueue;
		private String machineNode;
		private Machine controller;
		/// <summary>
		/// loadExtraPrefs fills both lists. They stay null until loadDriver runs, and buildGCodeJob
		/// checks for that.
		/// </summary>
		private List<string> warmupCommands;
		private List<string> cooldownCommands;
		private String name;
		private double estimatedBuildTime;
		private Driver driver;
		/// <summary>
		/// Current job runner, set by the BUILD_* requests and stepped by run() while building. It
		/// is null until the first build starts, and the interface getters below check for that.
		/// </summary>
		public MachineBuilder machineBuilder;
		private MJSerialObj serial;
		private XmlNode xml;
		/// <summary>
		/// Set when a build finishes in run(); nothing in this class clears it again.
		/// </summary>
		public bool x3gFinished = false;
		/// <summary>
		/// Invoked with an empty string each time any kind of build finishes.
		/// </summary>
		public Action<string> FileSaveFinished;

		/// <summary>
		/// DateTime ticks at build start. It is held as a double so the elapsed-seconds division in
		/// run() keeps its fraction, and it is -1 until a build starts.
		/// </summary>
		private double startTicks = -1;

		/// <summary>
		/// Setting the port also hands it to the driver, which must be a MightyBoard, and
		/// subscribes OnDeviceDisconnected to its DeviceDisconnected event. CONNECT assigns through
		/// this property rather than the field so both of these happen.
		/// </summary>
		public MJSerialObj MJSerial
		{
			get { return serial; }
			set
			{
				serial = value;
				(driver as S3GLib.Drivers.MightyBoard).MJSerial = serial;
				serial.DeviceDisconnected += OnDeviceDisconnected;
			}
		}

		/// <summary>
		/// Handles loss of the port: uninitializes the driver and reports NOT_ATTACHED with the
		/// "Not Connected" message.
		/// </summary>
		public void OnDeviceDisconnected(object sender, EventArgs e)
		{
			driver.uninitialize();
			setState( new MachineState( MachineState.State.NOT_ATTACHED ), notConnectedMessage() );
		}

		/// <summary>
		/// Starts a 1000 ms polling timer and an AssessStatusThread that receives this instance;
		/// the worker loop in run() is not started here.
		/// </summary>
		public MachineThread( Machine controller, String machineNode )
		{
			pollingTimer = new MachineTimer();
			pollingTimer.start( 1000 );
			driver = new MightyBoard();
			pendingQueue = new System.Collections.Concurrent.ConcurrentQueue<MachineCommand>();
			this.machineNode = machineNode;
			this.controller = controller;
			parseName();
			statusThread = new AssessStatusThread( this );
			statusThread.start();
		}

		/// <summary>
		/// Reads the warmup and cooldown children of the stored node into line lists. Tabs and
		/// carriage returns are trimmed only from the ends of the whole text; the text is then
		/// split on newlines, each line is trimmed, and blank lines are dropped. For example, the
		/// text "\n\tM104 S220\n\n\tG28\n" yields the two lines "M104 S220" and "G28". A second
		/// warmup child adds its lines to the same list.
		/// </summary>
		private void loadExtraPrefs()
		{
			string[] lines = null;
			string line = null;

			warmupCommands = new List<string>();
			cooldownCommands = new List<string>();

			foreach(XmlNode child in xml)
			{
				if(child.Name == "warmup")
				{
					string text = child.InnerText.Trim('\r');
					text = text.Trim('\t');
					lines = text.Split('\n');

					if(text.Length > 0)
					{
						for(int i=0;i< lines.Length;i++)
						{
							line = lines[i].Trim();

							if(line.Length > 0)
							{
								warmupCommands.Add(line);
							}
						}
					}
				}
				else if(child.Name == "cooldown")
				{
					string text = child.InnerText.Trim('\r');
					text = text.Trim('\t');
					lines = text.Split('\n');

					if(text.Length > 0)
					{
						for(int i=0;i< lines.Length;i++)
						{
							line = lines[i].Trim();

							if(line.Length > 0)
							{
								cooldownCommands.Add(line);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Inserts the warmup lines at index 0 and appends the cooldown lines, skipping either list
		/// when it is null or empty. It returns the same source object it was given.
		/// </summary>
		private GCodeSource buildGCodeJob(GCodeSource source)
		{
			if(warmupCommands != null &&
			    warmupCommands.Count > 0)
			{
				source.Insert(warmupCommands, 0);
			}

			if(cooldownCommands != null &&
			    cooldownCommands.Count > 0)
			{
				source.Append(cooldownCommands);
			}

			return source;
		}

		private String readyMessage()
		{
			return "Machine " + getMachineName() + " ready";
		}

		private String notConnectedMessage()
		{
			return "Not Connected";
		}

		private String buildingMessage()
		{
			return "Building...";
		}

		/// <summary>
		/// Executes one dequeued request on the worker thread. Most cases check the current state
		/// first and ignore a request that does not fit it without any message, so for example a
		/// BUILD_DIRECT while NOT_ATTACHED does nothing.
		/// </summary>
		private void runCommand( MachineCommand command )
		{
			Base.logger.log(command.type.ToString());

			switch ( command.type )
			{
				case RequestType.CONNECT:
					{
						// CONNECT acts only from NOT_ATTACHED; in any other state the request is
						// ignored.
						if ( state.getState() == MachineState.State.NOT_ATTACHED )
						{
							setState( new MachineState( MachineState.State.CONNECTING ), "Connecting to " + getMachineName() + " on " + command.remoteName );
							if ( serial == null )
							{
								// Assigning through the property also wires the port into the
								// driver and the disconnect handler. An existing port object is
								// reused on later connects.
								MJSerial = new MJSerialObj();
							}
							bool connected = serial.Open( command.remoteName, command.baud );

							if ( !connected )
							{
								// The message becomes "Error:" followed by the driver's error
								// text, or just "Error:" when the driver reports none.
								String errorMessage = "Error:";

								if ( driver.hasError() )
								{
									errorMessage += driver.getError().getMessage();
								}

								setState( new MachineState( MachineState.State.NOT_ATTACHED ), errorMessage );
							}
							else
							{
								driver.initialize();

								if ( driver.isInitialized() )
								{
									// The name is read from the board before READY is announced,
									// so readyMessage includes it.
									readName();
									setState( new MachineState( MachineState.State.READY ), readyMessage() );
								}
								else
								{
									setState( new MachineState( MachineState.State.NOT_ATTACHED ) );
								}
							}
						}

						break;
					}

				// When not connected, the NOT_ATTACHED notice goes straight to the controller and
				// bypasses setState's equality check, so listeners hear it even though the state
				// does not change.
				case RequestType.DISCONNECT:
					{
						if ( state.isConnected() )
						{
							driver.uninitialize();
							serial?.Close();
							setState( new MachineState( MachineState.State.NOT_ATTACHED ), notConnectedMessage() );

						}
						else
							controller.emitStateChange( new MachineState( MachineState.State.NOT_ATTACHED ), "Not Connected" );

						break;
					}

				case RequestType.RESET:
					{
						if ( state.isConnected() )
						{
							driver.reset();

							// The name is read again after a board reset; readName falls back to
							// "device" when the board reports none.
							readName();
							setState( new MachineState( MachineState.State.READY ), readyMessage() );
						}

						break;
					}

				case RequestType.BUILD_DIRECT:
					{
						if ( state.canPrint() )
						{
							startTicks = DateTime.Now.Ticks;

							//update the current position
							driver.getCurrentPosition( false );

							// The queued source is wrapped with the warmup and cooldown lines
							// before the Direct builder takes it.
							GCodeSource newSource = buildGCodeJob( command.source );

							machineBuilder = new Direct( driver, newSource );

							//set the stale position to true -> future commands should update the current position
							driver.invalidatePosition();

							//set machine state to building
							setState( new MachineState( MachineState.State.BUILDING ), buildingMessage() );
						}

						break;
					}

				case RequestType.BUILD_TO_FILE:
					{
						// Writing to a file is also allowed while NOT_ATTACHED, which gives an
						// offline build.
						if ( state.canPrint() || state.getState()==MachineState.State.NOT_ATTACHED)
						{
							startTicks = DateTime.Now.Ticks;

							GCodeSource newSource = buildGCodeJob( command.source );

							ToLocalFile toDisk = new ToLocalFile( driver, newSource, command.remoteName );
							if ( toDisk.setupFailed )
							{
								bool wasConnected = state.canPrint(); //Store whether we were connected
								// wasConnected is captured before this line because after it
								// state.canPrint() would be asked of the ERROR state, not the
								// original one.
								setState( new MachineState( MachineState.State.ERROR ) );
								setState( new MachineState( MachineState.State.NOT_ATTACHED ) );
								if (wasConnected) { //If we were connected, enter the ready state again.
									setState( new MachineState( MachineState.State.READY ));
								}
							}
							else
							{
								machineBuilder = toDisk;

								// This choice decides where run() leaves the machine when the file
								// is done: READY after BUILDING, NOT_ATTACHED after
								// BUILDING_OFFLINE.
								if ( state.canPrint() )
									setState( new MachineState( MachineState.State.BUILDING ), buildingMessage() );
								else
									setState( new MachineState( MachineState.State.BUILDING_OFFLINE ), buildingMessage() );
							}
						}

						break;
					}
				case RequestType.BUILD_TO_REMOTE_FILE:
					{
						if ( state.canPrint() )
						{
							startTicks = DateTime.Now.Ticks;
							ToRemoteFile toCard = new ToRemoteFile( driver, buildGCodeJob( command.source ), command.remoteName );
							// On setup failure the controller receives two notices, ERROR with the
							// message and then READY.
							if ( toCard.setupFailed )
							{
								setState( new MachineState( MachineState.State.ERROR ), "Could not write " + command.remoteName + " to the SD card" );
								setState( new MachineState( MachineState.State.READY ), readyMessage() );
							}
							else
							{
								machineBuilder = toCard;
								setState( new MachineState( MachineState.State.BUILDING ), "Uploading " + command.remoteName + "..." );
							}
						}

						break;
					}

				case RequestType.BUILD_REMOTE:
					{
						if ( state.canPrint() )
						{
							startTicks = DateTime.Now.Ticks;
							// Asks the board to play a file already on its SD card; the driver
							// must implement SDCardCapture. On failure the response code is
							// appended to the error message.
							SDResponseCode code = ( (SDCardCapture)driver ).playback( command.remoteName );
							if ( code == SDResponseCode.SUCCESS )
							{
								machineBuilder = new UsingRemoteFile( driver );
								setState( new MachineState( MachineState.State.BUILDING ), "Building " + command.remoteName + " from the SD card..." );
							}
							else
							{
								setState( new MachineState( MachineState.State.ERROR ), "Could not build " + command.remoteName + ": " + code );
								setState( new MachineState( MachineState.State.READY ), readyMessage() );
							}
						}

						break;
					}

				case RequestType.PAUSE:
				{
						if(state.getState() == MachineState.State.BUILDING)
						{
							// Pausing only changes state. run() stops calling runNext while the
							// state reports paused, and UNPAUSE resumes with the same builder.
							setState(new MachineState(MachineState.State.PAUSED), "Build paused");
						}
						break;
				}
				case RequestType.UNPAUSE:
				{
						if(state.getState() == MachineState.State.PAUSED)
						{
							setState(new MachineState(MachineState.State.BUILDING), buildingMessage());
						}
						break;
				}
				case RequestType.STOP_MOTION:
					{
						// The driver is told to stop whatever the state is, and the state changes
						// only if a build was running. STOP_ALL below does the same but passes
						// true.
						driver.stop( false );

						if(state.getState() == MachineState.State.BUILDING)
						{
							setState( new MachineState( MachineState.State.READY ), readyMessage() );
						}
						else if (state.getState() == MachineState.State.BUILDING_OFFLINE)
						{
							setState( new MachineState( MachineState.State.NOT_ATTACHED ), notConnectedMessage() );
						}

						break;
					}

				case RequestType.STOP_ALL:
					{
						driver.stop( true );

						if( state.getState() == MachineState.State.BUILDING )
						{
							setState( new MachineState( MachineState.State.READY ), readyMessage() );
						}
						else if ( state.getState() == MachineState.State.BUILDING_OFFLINE )
						{
							setState( new MachineState( MachineState.State.NOT_ATTACHED ), notConnectedMessage() );
						}

						break;
					}

				case RequestType.RUN_COMMAND:
					{
						if ( state.isConnected() )
						{
							// Runs one command and repeats it for as long as it throws
							// RetryException, with no delay or limit. StopException ends it
							// without an error. Nothing happens when not connected.
							bool finished = false;
							while ( !finished )
							{
								try
								{
									command.command.run( driver );
									finished = true;
								}
								catch ( RetryException ) { /*pass*/ }
								catch ( StopException ) { finished = true; }
							}
						}

						break;
					}

				case RequestType.SHUTDOWN:
					{
						// SHUTDOWN only changes the reported state; the driver and port are not
						// touched here.
						setState(new MachineState( MachineState.State.NOT_ATTACHED ), notConnectedMessage());
						break;
					}

				default:
					{
						Base.logger.severe( "Ignored command: " + command.type.ToString() );
						break;
					}
			}
		}

		/// <summary>
		/// Worker loop that runs until stop() is requested. Each pass reports any driver error,
		/// drains every queued request, then advances an active, unpaused build by one step and
		/// emits progress. It sleeps 1 ms only when no build is active, so a build steps as fast as
		/// the loop turns.
		/// </summary>
		public override void run()
		{
			while ( !isStopRequested() )
			{
				if ( driver.hasError() )
				{
					DriverError error = driver.getError();

					// A driver error that marks a disconnection while connected drops the machine
					// to NOT_ATTACHED. Any other error, or any error while not connected, becomes
					// ERROR. The check runs on every pass, but setState notifies only on a change.
					if ( !state.isConnected() || !error.getDisconnected() )
					{
						setState( new MachineState( MachineState.State.ERROR ), error.getMessage() );
					}
					else
					{
						setState( new MachineState( MachineState.State.NOT_ATTACHED ), error.getMessage() );
					}
				}

				// Every queued request runs before the build step, so a PAUSE or STOP queued
				// mid-build takes effect before the next runNext.
				while ( pendingQueue.TryDequeue( out MachineCommand next ) )
				{
					runCommand( next );
				}

				if ( state.isBuilding() && !state.isPaused() )
				{
					machineBuilder.runNext();

					// Elapsed time is in seconds: because startTicks is a double, 25,000,000 ticks
					// since the start gives 2.5.
					MachineProgressEvent progress = new MachineProgressEvent( ( DateTime.Now.Ticks - startTicks ) / TimeSpan.TicksPerSecond, estimatedBuildTime, machineBuilder.getLinesProcessed(), machineBuilder.getLinesTotal() );
					controller.emitProgress( progress );

					// On completion the machine returns to READY from BUILDING, or to NOT_ATTACHED
					// from any other building state. The next pass then sees no build and stops
					// stepping.
					if ( machineBuilder.finished() )
					{
						if ( state.getState() == MachineState.State.BUILDING )
						{
							setState( new MachineState( MachineState.State.READY ), readyMessage() );
						}
						else
						{
							setState( new MachineState( MachineState.State.NOT_ATTACHED ), notConnectedMessage() );
						}

						x3gFinished = true;
						FileSaveFinished?.Invoke("");
					}
				}

				if ( !state.isBuilding() )
				{
					System.Threading.Thread.Sleep( 1 );
				}
			}
		}

		public override void Dispose()
		{
			if ( driver != null )
			{
				driver.dispose();
			}
			if ( statusThread != null )
			{
				statusThread.stop();
			}

			setState( new MachineState( MachineState.State.NOT_ATTACHED ) );
		}

		/// <summary>
		/// Always returns true; the request runs later on the worker thread.
		/// </summary>
		public bool scheduleRequest( MachineCommand request )
		{
			pendingQueue.Enqueue( request );
			return true;
		}

		//interface stuffs

		public bool isReadyToPrint()
		{
			return state.canPrint();
		}

		public bool isInteractiveTarget()
		{
			if ( machineBuilder != null )
				return machineBuilder.isInteractive();

			return false;
		}

		public JobTarget getTarget()
		{
			if ( machineBuilder != null )
				return machineBuilder.getTarget();

			return JobTarget.NONE;
		}

		/// <summary>
		/// -1 means no build has been started yet.
		/// </summary>
		public int getLinesProcessed()
		{
			if( machineBuilder != null )
				return machineBuilder.getLinesProcessed();

			return -1;
		}

		public MachineState getMachineState()
		{
			// Returns a clone, not the field that setState replaces.
			return (MachineState)state.Clone();
		}

		/// <summary>
		/// Replaces the state and notifies the controller only when equals reports a difference; if
		/// nothing changed, the message is dropped.
		/// </summary>
		private void setState( MachineState _state, String message )
		{
			MachineState oldstate = state;
			state = _state;

			if ( !oldstate.equals( state ) )
			{
				controller.emitStateChange( state, message );
			}
		}

		private void setState( MachineState _state )
		{
			setState( _state, "" );
		}

		public S3GLib.Drivers.Driver getDriver()
		{
			return driver;
		}

		/// <summary>
		/// Reports the driver's initialization flag, not the state field.
		/// </summary>
		public bool isConnected()
		{
			if ( driver != null )
			{
				return driver.isInitialized();
			}

			return false;
		}

		public void loadDriver( XmlNode node )
		{
			// The node is stored first because loadExtraPrefs reads it; it is then passed to the
			// driver.
			xml = node;

			loadExtraPrefs();

			driver.loadXML( node );
		}

		public void dispose()
		{
			if ( driver != null )
			{
				driver.dispose();
			}
			if ( statusThread != null )
			{
				statusThread.stop();
			}

			setState( new MachineState( MachineState.State.NOT_ATTACHED ) );
		}

		/// <summary>
		/// Requires the driver to implement OnboardParameters. A null or empty board name falls
		/// back to parseName's fixed "device".
		/// </summary>
		public void readName()
		{
			String newName = ( driver as S3GLib.Drivers.OnboardParameters ).getMachineName();
			if ( newName != null && newName.Length > 0 )
			{
				this.name = newName;
			}
			else
			{
				Base.logger.fine( "No name on the machine. Using the XML name of the machine" );
				parseName();
			}
		}

		private void parseName()
		{
			name = "device";
		}
			
		public MachineModel getModel()
		{
			return driver.getMachine();
		}

		public void setEstimatedBuildTime( double _estimatedBuildTime )
		{
			estimatedBuildTime = _estimatedBuildTime;
		}

		public String getMachineName()
		{
			return name;
		}

		public String GetAxisInfo()
		{
			return driver.getMachine().GetAxisInfo();
		}

		public String GetToolInfo()
		{
			return driver.getMachine().GetToolInfo();
		}

		public String GetVolumeInfo()
		{
			return driver.getMachine().GetVolumeInfo();
		}
	}

	/// <summary>
	/// Poll-style interval check in milliseconds. elapsed() returns true at most once per interval,
	/// and the next interval counts from the moment it was detected. With start(1000) at 0 ms, a
	/// check at 999 ms is false, a check at 1003 ms is true, and the next true comes no earlier
	/// than 2003 ms.
	/// </summary>
	class MachineTimer
	{
		private long intervalMs = 3000;
		private long lastEventTime;
		private bool enabled;

		public void start( long interval )
		{
			enabled = true;
			intervalMs = interval;
			lastEventTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
		}

		public void stop()
		{
			enabled = false;
		}

		public bool elapsed()
		{
			// Returns false after stop(), and also before start() because enabled defaults to
			// false.
			if ( !enabled )
				return false;

			long currentTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
			if ( ( lastEventTime + intervalMs ) <= currentTime )
			{
				lastEventTime = currentTime;
				return true;
			}

			return false;
		}
	}

}
