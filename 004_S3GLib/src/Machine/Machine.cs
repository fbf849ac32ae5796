using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;
using System.Threading;

using S3GLib.Drivers;
using S3GLib.GCode;
using S3GLib.Point;
using S3GLib.Command;
using S3GLib.Except;

using S3GLib.Enum;
using System.Collections;

namespace S3GLib.Machine
{
    /// <summary>
    /// Represents the clients view of a machine,
    /// through indirection</summary>
    public class Machine : MachineInterface
    {
        private MJSerialObj serial = null;
        public MachineThread machineThread;
        private MachineCallbackHandler callbackHandler;

        public event EventHandler<MachineStateChangeEvent> MachineStateChanged;
        public event EventHandler<MachineProgressEvent> MachineProgressChanged;
        protected string machineNode;

        /// <summary>
        /// Gets the current state of the machine
        /// </summary>
        /// <returns>An object representing the current state of the machine</returns>
        public MachineState getMachineState() { return this.machineThread.getMachineState(); }

        /// <summary>
        /// Gets the user-defined name of the connected machine
        /// </summary>
        /// <returns>The user-defined name of the machine</returns>
        public string getMachineName() { return this.machineThread.getMachineName(); }

        public Machine(string mNode, MachineCallbackHandler callbackHandler)
        {
            this.callbackHandler = callbackHandler;

            this.machineNode = mNode;
            this.machineThread = new MachineThread(this, mNode);
            this.machineThread.start();
            this.machineThread.scheduleRequest(new MachineCommand(RequestType.DISCONNECT, null, null));
        }

        public Machine()
        {
            this.callbackHandler = new MachineCallbackHandler();

            this.machineNode = "";
            this.machineThread = new MachineThread(this, "");
            this.machineThread.start();
            this.machineThread.scheduleRequest(new MachineCommand(RequestType.DISCONNECT, null, null));

        }

        public Machine(MJSerialObj serialObj):this() {
            this.serial = serialObj;
            this.machineThread.MJSerial = serial;
        }

        public bool buildRemote(string remoteName)
        {
            this.machineThread.scheduleRequest(new MachineCommand(RequestType.BUILD_REMOTE,null,remoteName));
            return true;
        }
        /// <summary>
        /// Builds the content of the specified source
        /// </summary>
        /// <param name="source">The source to build from</param>
        public void buildDirect(GCodeSource source)
        {
            this.emitStateChange(new MachineState(MachineState.State.BUILDING),"Estimating time to completion...");
            Base.logger.info("Beginning build.");
            this.machineThread.scheduleRequest(new MachineCommand(RequestType.BUILD_DIRECT, source, null));
        }
                
        /// <summary>
        /// Estimates the build time from the given gcode source
        /// </summary>
        /// <param name="source"></param>
        public void estimate(GCodeSource source)
        {
            //Use en-US culture for number strings to be parsed by estimation driver
            CultureInfo callerCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            if (source == null)
            {
                Thread.CurrentThread.CurrentCulture = callerCulture;
                return;
            }
            EstimationDriver driver = new EstimationDriver();
            driver.setMachine(this.machineThread.getModel());


            Queue<DriverCommand> commands = new Queue<DriverCommand>();
            GCodeParser gcodeParser = new GCodeParser();
            gcodeParser.init(driver);
            foreach (String line in source)
            {
                gcodeParser.parse(line, commands);
                foreach (DriverCommand command in commands)
                {
                    try
                    {
                        command.run(driver);
                    }
                    catch (RetryException)
                    {
                        // do nothing
                    }
                    catch (StopException)
                    {
                    }
                }
                commands.Clear();
            }
            this.machineThread.setEstimatedBuildTime(driver.getBuildTime());
            Base.logger.info("Estimated build time is: " + EstimationDriver.getBuildTimestring(driver.getBuildTime()));
            Thread.CurrentThread.CurrentCulture = callerCulture;
            source.Reset();
        }


        public DriverQueryInterface getDriverQueryInterface()
        {
            return (DriverQueryInterface)this.machineThread.getDriver();
        }
        public Driver getDriver() {
            return this.machineThread.getDriver();
        }
        public MachineModel getModel()
        {
            return this.machineThread.getModel();
        }
        
        /// <summary>
        /// Stops all motion on the attached machine
        /// </summary>
        public void stopMotion()
        {
            this.machineThread.scheduleRequest(new MachineCommand(RequestType.STOP_MOTION,null,null));
        }
        /// <summary>
        /// Stops all action on the attached machine
        /// </summary>
        public void stopAll()
        {
            this.machineThread.scheduleRequest(new MachineCommand(RequestType.STOP_ALL,null,null));
        }
        /// <summary>
        /// Checks if a machine is connected
        /// </summary>
        /// <returns>True, if a machine is attached, false otherwise</returns>
        public bool isConnected()
        {
            return this.machineThread.isConnected();
        }
        /// <summary>
        /// Pauses the build in progress
        /// </summary>
        public void pause()
        {
            this.machineThread.scheduleRequest(new MachineCommand(RequestType.PAUSE, null, null));
        }

        /// <summary>
        /// Uploads the content of the specified source to the given destination in the machines onboard filesystem.
        /// </summary>
        /// <param name="source">The source to build from</param>
        /// <param name="remoteName">The name of the file, in the machines filesystem, to upload to</param>
        public void upload(GCodeSource source, string remoteName)
        {
            this.machineThread.scheduleRequest(new MachineCommand(RequestType.BUILD_TO_REMOTE_FILE, source, remoteName));
        }

        /// <summary>
        /// Constructs a .x3g file that will build the content of the given source, and puts it to the specified file.
        /// </summary>
        /// <param name="source">The source to build from</param>
        /// <param name="path">The local file to put the constructed file to</param>
        public void buildToFile(GCodeSource source, string path)
        {
            this.machineThread.x3gFinished = false;
            this.machineThread.scheduleRequest(new MachineCommand(RequestType.BUILD_TO_FILE, source, path));
        }

        /// <summary>
        /// Resumes the build in progress, if it is paused
        /// </summary>
        public void unpause()
        {
            this.machineThread.scheduleRequest(new MachineCommand(RequestType.UNPAUSE, null, null));
        }
        /// <summary>
        /// Resets the attached machine
        /// </summary>
        public void reset()
        {
            this.machineThread.scheduleRequest(new MachineCommand(RequestType.RESET, null, null));
        }
        /// <summary>
        /// Connects to a machine on the given port
        /// </summary>
        /// <param name="portName">The operating-system defined port name of the machine</param>
        public void connect(string portName)
        {
            if (!this.machineThread.isAlive())
            {
                this.machineThread = new MachineThread(this, this.machineNode);
                this.machineThread.start();
            }
            this.machineThread.scheduleRequest(new MachineCommand(RequestType.CONNECT, null, portName));
        }
        public void connect(string portName, int baud = 115200)
        {
            if (!this.machineThread.isAlive())
            {
                this.machineThread = new MachineThread(this, this.machineNode);
                this.machineThread.start();
            }
            this.machineThread.scheduleRequest(new MachineCommand(RequestType.CONNECT, null, portName, baud));
        }



        /// <summary>
        /// Disconnects from the attached machine
        /// </summary>
        public void disconnect()
        {
            this.machineThread.scheduleRequest(new MachineCommand(RequestType.DISCONNECT, null, null));
        }

        /// <summary>
        /// Determines if the machine is paused or not
        /// </summary>
        /// <returns>Whether or not the machine is currently paused</returns>
        public bool isPaused()
        {
            return this.machineThread.getMachineState().isPaused();
        }

        /// <summary>
        /// Runs the given DriverCommand in the context of the machine.
        /// </summary>
        /// <param name="command">The driver command to execute</param>
        public void runCommand(DriverCommand command)
        {
            this.machineThread.scheduleRequest(new MachineCommand(RequestType.RUN_COMMAND,command));
        }

        public void dispose()
        {
            if (this.machineThread != null)
            {
                this.machineThread.stop();
                this.machineThread.Dispose();
                this.machineThread = null;
            }
        }

        public void emitStateChange(MachineState current, string message)
        {
            MachineStateChangeEvent e = new MachineStateChangeEvent(this, current, message);

            if (this.MachineStateChanged != null)
            {
                this.MachineStateChanged(this, e);
            }
        }

        public void emitProgress(MachineProgressEvent progress)
        {
            if (this.MachineProgressChanged != null)
            {
                this.MachineProgressChanged(this, progress);
            }
        }

        public void emitToolStatus(ToolModel tool)
        {
            MachineToolStatusEvent e = new MachineToolStatusEvent(this, tool);
            this.callbackHandler.schedule(e);
        }

        public int getLinesProcessed()
        {
            return machineThread.getLinesProcessed();
        }

        public bool isInteractiveTarget()
        {
            return machineThread.isInteractiveTarget();
        }

        public JobTarget getTarget()
        {
            return machineThread.getTarget();
        }

        public MachineType getMachineType()
        {
            return getModel().getMachineType();
        }

        public void LoadMachineModel(XmlNode node)
        {
            if (node != null)
            {
                this.machineThread.loadDriver(node);
            }
        }

        public string GetAxisInfo()
        {
            return this.machineThread.GetAxisInfo();
        }
        public string GetToolInfo()
        {
            return this.machineThread.GetToolInfo();
        }
        public string GetVolumeInfo()
        {
            return this.machineThread.GetVolumeInfo();
        }
    }
}
