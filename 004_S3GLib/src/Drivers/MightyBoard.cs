/*
 * Drives a MightyBoard-type controller over a serial link. Each host operation (motion, homing,
 * temperatures, motors, fans, LEDs, display messages, EEPROM settings and SD capture) is packed
 * into an S3G packet with PacketBuilder and passed to runCommand or runQuery. runCommand writes
 * the packet, feeds the reply byte by byte into a PacketProcessor, and retries by calling itself
 * with one fewer attempt. Several fields shape every exchange. The serial object is locked for
 * each exchange. A non-null fileCaptureOstream diverts packets to a file instead of the board.
 * stepperValues caches stepper reference values, stepExcess and pastExcess carry step remainders
 * between moves, and stepperExtruderFanEnabled suppresses repeated fan toggles. Connection runs in
 * a fixed order: initialize, connectToDevice, attemptConnection, getVersionInternal,
 * initializeBot, then INIT and the base initialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using S3GLib.EEPROM;
using S3GLib.Enum;
using S3GLib.GCode;
using S3GLib.Machine;
using S3GLib.Point;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using S3GLib.Except;
using S3GLib.Packets;

namespace S3GLib.Drivers
{
    /// <summary>
    /// Adds the OnboardParameters, InteractiveDisplay and SDCardCapture roles to the base driver.
    /// Almost every public method builds one packet, or a fixed series of packets, and hands it to
    /// the shared runCommand/runQuery path.
    /// </summary>
    public class MightyBoard : DriverBaseImplementation, OnboardParameters, InteractiveDisplay, SDCardCapture
    {
        /// <summary>
        /// Maps an LED effect id to the last colour the board acknowledged for it in setLedStrip.
        /// The constructor seeds key 0 with black.
        /// </summary>
        private Hashtable ledColorByEffect;
        /// <summary>
        /// Cache of stepper reference values keyed by stepper index. getStepperValues fills it at
        /// connection time, and setStepperVoltage updates an entry only after the board
        /// acknowledges it. getStepperVoltage answers from this cache alone.
        /// </summary>
        private Hashtable stepperValues;
        /// <summary>
        /// Serial link used for every exchange and also the lock object. Holding it in
        /// connectToDevice and runCommand keeps one packet and its reply from interleaving with
        /// another. When it is null, runCommand returns a timeout response.
        /// </summary>
        private MJSerialObj serial;
        /// <summary>
        /// Stream beneath fileCaptureOstream. beginFileCapture opens it and endFileCapture closes
        /// it.
        /// </summary>
        private FileStream fs = null;
        /// <summary>
        /// When non-null, runCommand writes qualifying packets here instead of to the board and
        /// reports success. isFinished then returns true without a query, and reconcilePosition
        /// returns null.
        /// </summary>
        private BinaryWriter fileCaptureOstream;
        /// <summary>
        /// Set to true by the first checkEEPROM call and not cleared anywhere in this class.
        /// </summary>
        private bool eepromChecked;
        /// <summary>
        /// Last state sent by enableStepperExtruderFan. A request for the state already recorded
        /// sends nothing. reset, stop and beginFileCapture clear it so that the next enable request
        /// is sent again.
        /// </summary>
        private bool stepperExtruderFanEnabled = false;
        /// <summary>
        /// Must be assigned before initialize. connectToDevice locks on this object, and locking on
        /// null throws ArgumentNullException. initialize catches and logs that exception, and the
        /// driver stays uninitialized.
        /// </summary>
        public MJSerialObj MJSerial
        {
            get { return serial; }
            set { serial = value; }
        }

        /// <summary>
        /// Sets the capability flags, the version thresholds and the empty caches. minimumVersion
        /// and preferredVersion are each assigned twice; the later values, 5.5 and 6.2, are the
        /// ones left in place.
        /// </summary>
        public MightyBoard()
            : base()
        {
            mhasEmergencyStop = true;
            mhasSoftStop = true;
            minimumVersion = new Version(3, 0);
            preferredVersion = new Version(3, 0);
            // Starts uninitialized so that initialize goes through the connection handshake.
            setInitialized(false);
            ledColorByEffect = new Hashtable();
            ledColorByEffect.Add(0, Color.Black);

            Base.logger.info("Created a MightyBoard");
            stepperValues = new Hashtable(); //need to intantiate b4 getStepperValues which is the init sync
            minimumVersion = new Version(5, 5);
            preferredVersion = new Version(6, 2);
            minimumJettyAccelerationVersion = new Version(7, 0);
        }

        /// <summary>
        /// Always true. hasJettyAcceleration simply returns this, so every branch in this class
        /// that tests it takes the jetty path: EEPROM checks run, the 6X2 acceleration-state
        /// address is used, and queuePoint can send extended points.
        /// </summary>
        public bool hasAcceleration()
        {
            return true;
        }
        public bool hasJettyAcceleration()
        {
            return hasAcceleration();
        }

        override public  String getDriverName()
        {
            return "MightyBoard";
        }

        /// <summary>
        /// Sends nothing. It copies the tool's configured motor RPM into its reading field so the
        /// model shows a value before any query.
        /// </summary>
        public void initSlave(int toolIndex)
        {
            ToolModel tool = machine.getTool(toolIndex);
            tool.MotorSpeedReadingRPM = (tool.MotorSpeedRPM);
        }
        /// <summary>
        /// Called by attemptConnection once a version has been read. It primes each tool's RPM
        /// reading, caches the five stepper values from EEPROM, reads the acceleration flag, and
        /// compares the tool count. A tool-count mismatch is only logged, and the method always
        /// returns true.
        /// </summary>
        public bool initializeBot()
        {
            foreach (ToolModel tool in getMachine().getTools())
            {
                if (tool != null)
                {
                    initSlave(tool.Index);
                }
            }

            // Relies on stepperValues having been allocated in the constructor. It issues five
            // single-byte EEPROM reads.
            getStepperValues();
            getMotorRPM();
            getAccelerationState();
            // verifyToolCount reads TOOL_COUNT from EEPROM into mtoolCountOnboard before comparing
            // it with the configured tools.
            if (!verifyToolCount())
            {
                Base.logger.severe("Tool Count Mismatch. Expecting " + machine.getTools().Count + " tools, reported " + mtoolCountOnboard + "tools");
                Base.logger.severe("Please double-check your selected machine.");
            }

            //Since legacy initialization requires an isFinished call, we've got to turn these back off
            //Ultimately, once support for legacy firmware is fully removed we should be able to remove these two lines
            setInitialized(false);

            return true;
        }

        /// <summary>
        /// Sets acceleratedFirmware from the EEPROM acceleration byte; any nonzero value counts as
        /// on. The flag decides the log level of read timeouts in runCommand00.
        /// </summary>
        private void getAccelerationState()
        {


            Base.logger.fine("Geting Acceleration Status from Bot");
            acceleratedFirmware = getAccelerationStatus() != 0;
            if (acceleratedFirmware)
            {
                Base.logger.finest("Found accelerated firmware active");
            }

        }

        /// <summary>
        /// Reads steppers 0 to 4 from EEPROM. Only indices not already in the cache are added, so
        /// after a reconnect an existing entry keeps its earlier value instead of the freshly read
        /// one.
        /// </summary>
        private void getStepperValues()
        {
            int numSteppers = 5; //4 plus extruder


            Base.logger.fine("MightyBoard initial Sync");
            for (int i = 0; i < numSteppers; i++)
            {
                int vRef = getStoredStepperVoltage(i);
                Base.logger.fine("Caching inital Stepper vRef from bot");
                Base.logger.finer("Stepper i = " + i + " vRef =" + vRef);
                if (!stepperValues.ContainsKey(i))
                {
                    stepperValues.Add(i, vRef);
                }
            }

        }

        /// <summary>
        /// Accepts ids up to 5 (negative ids are not rejected) and clamps the value into 0 to 127.
        /// For example, 200 is sent as 127 and -3 as 0.
        /// </summary>
        public override void setStepperVoltage(Int32 stepperId, Int32 referenceValue)
        {
            PacketBuilder pb = new PacketBuilder((byte)S3GLib.Enum.SlaveCommands.SET_POT_VALUE);
            if (stepperId > 5)
            {
                Base.logger.severe("set invalid stepper Id" + stepperId);
                return;
            }
            if (referenceValue > 127)
            {
                referenceValue = 127;
            }
            else if (referenceValue < 0)
            {
                referenceValue = 0;
            }
            pb.add8((byte)stepperId);
            pb.add8((byte)referenceValue);
            // The reply decides whether the cache changes. During file capture runCommand returns
            // an OK response, so the cache is updated even though no board received the packet.
            PacketResponse pr = runCommand(pb.getPacket());

            if (pr.isOK())
            {//track local change to keep in sync

                if (stepperValues.ContainsKey(stepperId))
                {
                    stepperValues[stepperId] = referenceValue;
                }
                else
                {
                    stepperValues.Add(stepperId, referenceValue);
                }
            }

        }

        /// <summary>
        /// Returns the cached value from the last sync or the last acknowledged set. An index that
        /// was never cached logs an error and returns 0.
        /// </summary>
        public override int getStepperVoltage(int stepperId)
        {
            //Trust the cached value, a command can came a long hw not reply with data if not succ

            if (stepperValues.ContainsKey(stepperId))
            {
                return (int)stepperValues[stepperId];
            }
            else
            {
                Base.logger.severe("No known local stepperVoltage: " + stepperId);
                return 0;
            }
        }

        /// <summary>
        /// Builds a map in which each key of extruderHijackedMap points to its own enum name. With
        /// no registered keys the map is empty.
        /// </summary>
        public System.Collections.Generic.Dictionary<AxisId, string> getAxisAlises()
        {
            Dictionary<AxisId, String> map = new Dictionary<AxisId, String>();
            foreach (KeyValuePair<AxisId, ToolModel> pairs in extruderHijackedMap)
            {
                map.Add(pairs.Key, pairs.Key.ToString());
            }
            return map;
        }

        public bool hasAdvancedFeatures()
        {
            return true;
        }

        /// <summary>
        /// Set from the EEPROM acceleration byte during initializeBot.
        /// </summary>
        protected bool acceleratedFirmware;
        /// <summary>
        /// When true, the X, Y and Z step remainders are zeroed before mm-to-step conversion in
        /// setCurrentPosition and in the lost-position branch of queuePoint.
        /// </summary>
        protected bool absoluteXYZ;
        /// <summary>
        /// Tool count read from EEPROM; -1 means not yet read. getToolheadCount loads it lazily.
        /// setToolCountOnboard and resetSettingsToFactory set it back to -1 to force a re-read.
        /// </summary>
        protected int mtoolCountOnboard = -1;
        /// <summary>
        /// Returned as-is by getToolVersion; this class never changes it from 0.0.
        /// </summary>
        protected Version toolVersion = new Version(0, 0);
        /// <summary>
        /// Static, so the 'IsFinished not supported' message is logged once per process, not once
        /// per driver instance.
        /// </summary>
        private static bool isNotifiedFinishedFeature = false;
        /// <summary>
        /// Attempt count used by the one-argument runCommand and runQuery. It is static and
        /// writable, so changing it affects every instance.
        /// </summary>
        protected static int DEFAULT_RETRIES = 5;

        /// <summary>
        /// Clears the fan flag so that the next enableStepperExtruderFan call is sent again. The
        /// RESET packet goes out as a query, so a buffer-overflow or receive-timeout reply becomes
        /// a timeout response rather than a RetryException.
        /// </summary>
        override public  void reset()
        {
            stepperExtruderFanEnabled = false;
            Base.logger.info("Reset Board");
            PacketBuilder pb = new PacketBuilder((byte)S3GLib.Enum.HostCommands.RESET);
            runQuery(pb.getPacket());
        }

        /// <summary>
        /// Tries to connect only when not yet initialized. Any exception from connecting is logged
        /// and treated as a failed connection. On success it sends INIT, runs the base
        /// initialization, and marks the position unknown; on failure the driver is disposed.
        /// </summary>
        override public  void initialize()
        {
            Base.logger.fine("Attempting to initialize device");
            if (!isInitialized())
            {
                try
                {
                    // Timeout for the handshake. runCommand sets the link timeout to 30000 ms
                    // after its first write, so this value covers only the start of the first
                    // exchange.
                    int timeout = 2600;
                    connectToDevice(timeout);
                }
                catch (Exception e)
                {
                    Base.logger.log(e.ToString());
                }
            }
            if (isInitialized())
            {
                sendInit();
                base.initialize();
                invalidatePosition();
            }
            else
            {
                Base.logger.info("Unable to connect to firmware.");
                dispose();
            }
        }


        /// <summary>
        /// Reads the firmware version with a single attempt. The 16-bit reply encodes major*100 +
        /// minor: for example 702 becomes Version(7, 2). An empty, failed or zero reply gives null,
        /// which leaves attemptConnection uninitialized.
        /// </summary>
        public Version getVersionInternal()
        {
            PacketBuilder pb = new PacketBuilder((byte)S3GLib.Enum.HostCommands.GET_VERSION);
            pb.add16(40); //hardcoded to 4.0 ... formerly VERSION_SUPPORTED
            PacketResponse pr = runQueryNoLogging(pb.getPacket(), 1);

            if (pr.isEmpty() || !pr.isOK())
            {
                return null;
            }

            int firmwareVersion = pr.get16();

            pb = new PacketBuilder((byte)S3GLib.Enum.HostCommands.GET_BUILD_NAME);
            pb.add16(40); //hardcoded to 4.0 ... formerly VERSION_SUPPORTED
            pr = runQueryNoLogging(pb.getPacket(), 1);

            // The build-name payload is decoded from index 1 onward, skipping the first byte as
            // readFromEEPROM also does.
            if (!pr.isEmpty() && pr.isOK())
            {
                byte[] bytes = pr.getPayload();
                byte[] buildName = new byte[bytes.Length - 1];
                Array.Copy(bytes, 1, buildName, 0, bytes.Length - 1);
                string.Concat(" (", Encoding.ASCII.GetString(buildName), ")");
            }

            Base.logger.fine("Reported version: " + firmwareVersion + " ");
            if (firmwareVersion == 0)
            {
                Base.logger.severe("Null version reported!");
                return null;
            }

            Version version = new Version(firmwareVersion / 100, firmwareVersion % 100);
            Base.logger.warning("Motherboard firmware v" + version);
            return version;
        }

        /// <summary>
        /// Reads five 32-bit counters in the order the reply carries them. An empty reply returns
        /// null instead of a zeroed object.
        /// </summary>
        public CommunicationStatistics getCommunicationStatistics()
        {
            CommunicationStatistics stats = new CommunicationStatistics();
            PacketBuilder pb = new PacketBuilder((byte)S3GLib.Enum.HostCommands.GET_COMMUNICATIONS_STATS);
            PacketResponse pr = runQuery(pb.getPacket(), 1);

            if (pr.isEmpty())
            {
                return null;
            }

            stats.packetCount = (int)pr.get32();
            stats.sentPacketCount = (int)pr.get32();
            stats.packetFailureCount = (int)pr.get32();
            stats.packetRetryCount = (int)pr.get32();
            stats.noiseByteCount = (int)pr.get32();

            return stats;
        }

        public void sendInit()
        {
            PacketBuilder pb = new PacketBuilder((byte)S3GLib.Enum.HostCommands.INIT);
            runQuery(pb.getPacket());
        }

        /// <summary>
        /// Builds a bitfield of the homed axes and a per-step time, then sends FIND_AXES_MAXIMUM or
        /// FIND_AXES_MINIMUM with the largest homing timeout among those axes.
        /// </summary>
        override public  void homeAxes(List<AxisId> axes, bool positive, double feedrate)
        {
            byte axesBitfield = 0;
            double maxTime = 0.0;
            Point5d fRates = this.machine.getHomingFeedrates();
            Point5d timeouts = this.machine.getTimeOut();

            // A feedrate of zero or less means use the fastest homing feedrate of any available
            // axis. The loop below still caps it per homed axis.
            if (feedrate <= 0.0)
            {
                feedrate = 0;
                foreach (AxisId axis in machine.getAvailableAxes())
                {
                    feedrate = Math.Max(fRates.axis(axis), feedrate);
                }
            }
            
            Point5d onePoint = new Point5d();
            // Each homed axis lowers the feedrate to its own homing rate, so the slowest one wins.
            // For example, with X at 2500 and Z at 1100 mm/min homed together, 1100 is used. Each
            // homed axis also gets a 1 mm component in onePoint.
            foreach (AxisId axis in axes)
            {
                axesBitfield += Convert.ToByte(1 << (int)axis);
                feedrate = Math.Min(feedrate, fRates.axis(axis));
                maxTime = Math.Max(maxTime, timeouts.axis(axis));
                onePoint.setAxis(axis, 1);
            }
            // Converts a 1 mm move along the homed axes into microseconds per step. For X alone at
            // 2500 mm/min and 100 steps/mm: 1/2500*60000000 = 24000 µs, divided by 100 steps gives
            // 240.
            long micros = convertFeedrateToMicros(new Point5d(), onePoint, feedrate);
            PacketBuilder pb = new PacketBuilder((positive == true) ? (byte)HostCommands.FIND_AXES_MAXIMUM : (byte)HostCommands.FIND_AXES_MINIMUM);
            pb.add8(axesBitfield);
            pb.add32((int)micros);
            pb.add16((int)maxTime);
            runCommand(pb.getPacket());
            // The firmware has moved axes to positions this class did not command, so the stored
            // position is marked unknown, as stop and recallHomePositions also do.
            invalidatePosition();
        }

        /// <summary>
        /// Adds 1 &lt;&lt; index for each axis. A duplicate entry adds its bit twice and carries
        /// into the next bit: bit 0 twice gives 2.
        /// </summary>
        private int axesToBitfield(List<AxisId> axes)
        {
            int bitField = 0;
            foreach (AxisId axis in axes)
            {
                bitField += 1 << (int)axis;
            }
            return bitField;
        }

        override public  void enableAxes(List<AxisId> axes)
        {
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.ENABLE_AXES);

            // a bit hacky, but w/e. 128 = enable, 64 = dir on, 31 = mask to limit access to only motors
            pb.add8((byte)(128 + (axesToBitfield(axes) & 31)));
            runCommand(pb.getPacket());
            // The base model is updated only after the packet has gone out.
            base.enableAxes(axes);
        }

        override public  void disableAxes(List<AxisId> axes)
        {
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.ENABLE_AXES);

            // The same five-bit mask without 128, so the byte asks for those axes to be disabled.
            pb.add8((byte)(axesToBitfield(axes) & 31));
            runCommand(pb.getPacket());

            base.disableAxes(axes);
        }

        /// <summary>
        /// Sends CHANGE_TOOL before the base records the new current tool, so machine.CurrentTool
        /// changes only after the board has been told.
        /// </summary>
        override public  void selectTool(int toolIndex)
        {
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.CHANGE_TOOL);
            pb.add8((byte)toolIndex);
            runCommand(pb.getPacket());

            base.selectTool(toolIndex);
        }

        /// <summary>
        /// Turns the current tool's motor off in the model, clears the fan flag, sends ABORT as a
        /// query, and marks the position unknown.
        /// </summary>
        override public  void stop(bool abort)
        {
            machine.GetCurrentTool().disableMotor();
            stepperExtruderFanEnabled = false;

            Base.logger.fine("Stop all.");
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.ABORT);
            runQuery(pb.getPacket());
            invalidatePosition();
        }

        /// <summary>
        /// Stores the version in the inherited field and runs initializeBot only when a version
        /// came back. The result mirrors isInitialized, so a null version returns whatever state
        /// was already set, which is false when called from initialize.
        /// </summary>
        private bool attemptConnection()
        {

            version = getVersionInternal();
            if (version != null)
            {
                if (!initializeBot())
                {
                    setInitialized(false);
                    return false;
                }
                else
                {
                    setInitialized(true);
                }
            }

            return isInitialized();
        }

        /// <summary>
        /// Holds the serial lock for the whole handshake. C# locks are reentrant, so the nested
        /// runCommand locks on the same thread do not block. Clear discards stale bytes before the
        /// version query.
        /// </summary>
        protected void connectToDevice(int timeoutMillis)
        {
            lock (serial)
            {

                serial.Clear();
                serial.SetTimeout(timeoutMillis);
                attemptConnection();

            }
        }

        override public  void assessState()
        {
        }

        /// <summary>
        /// Command with DEFAULT_RETRIES attempts. For commands, buffer-overflow and receive-timeout
        /// replies throw RetryException. No method in this class catches it, so it reaches the
        /// caller of the public method.
        /// </summary>
        protected PacketResponse runCommand(byte[] packet)
        {
            return runCommand(packet, DEFAULT_RETRIES);
        }

        /// <summary>
        /// Passes exactly the same arguments as runQuery(packet, retries), logging flag included. A
        /// RetryException is rewrapped as a plain Exception, although runCommand does not throw one
        /// for queries.
        /// </summary>
        protected PacketResponse runQueryNoLogging(byte[] packet, int retries)
        {
            try
            {
                return runCommand(packet, retries, CommandType.QUERY, true);
            }
            catch (RetryException)
            {
                throw new Exception("Queries can not have valid retries!");
            }
        }

        /// <summary>
        /// Query with a caller-chosen attempt count. Queries turn buffer-overflow and
        /// receive-timeout replies into timeout responses instead of throwing.
        /// </summary>
        protected PacketResponse runQuery(byte[] packet, int retries)
        {
            try
            {
                return runCommand(packet, retries, CommandType.QUERY, true);
            }
            catch (RetryException)
            {
                throw new Exception("Queries can not have valid retries!");
            }
        }

        protected PacketResponse runQuery(byte[] packet)
        {
            return runQuery(packet, DEFAULT_RETRIES);
        }

        protected PacketResponse runCommand(byte[] packet, int retries)
        {
            return runCommand(packet, retries, CommandType.COMMAND, true);
        }

        //retry exception is thrown on retries..
        protected PacketResponse runCommand(byte[] packet, int retries, CommandType commandType, bool logOperationalErrors)
        {
            if (retries == 0)
            {
                if (logOperationalErrors)
                {
                    Base.logger.severe("Packet timed out!");
                }
                return PacketResponse.timeoutResponse();
            }
            else if (retries < 0)
            {
                Base.logger.severe("Attempt to send packet with negative retries");
                return null;
            }
            if (packet == null || packet.Length < 4)
            {
                Base.logger.severe("Attempt to send empty or too-small packet");
                return null;
            }

            // packet[2] is the command byte, the same byte compared with IS_FINISHED further down.
            // Only commands with bit 7 set are written to a capture file.
            bool candidateForCapturedFile = ((packet[2] & 0x80) != 0);
            if (fileCaptureOstream != null)
            {
                // Write command to captured file:
                try
                {
                    if (candidateForCapturedFile)
                    {
                        // Writes the packet without its first two bytes and its last byte: a
                        // 10-byte packet puts bytes 2 to 8, seven bytes, into the file.
                        fileCaptureOstream.Write(packet, 2, packet.Length - 3);
                    }
                }
                catch (IOException e)
                {
                    throw new Exception(e.ToString());
                }
                // In capture mode every packet, written or not, returns an OK response and the
                // serial link is never touched.
                return PacketResponse.okResponse();
            }

            if (serial == null)
            {
                Base.logger.severe("null serial in runCommand");
                return PacketResponse.timeoutResponse();
            }

            PacketResponse response = new PacketResponse();
            lock (serial)
            {
                PacketProcessor processor = new PacketProcessor();
                // Checked again inside the lock because the field may have changed while waiting
                // for it.
                if (serial == null)
                {
                    Base.logger.severe("null serial in runCommand");
                    return PacketResponse.timeoutResponse();
                }
                serial.Write(packet);

                //so if nothing is happening, back off and let buffer "catch" up
                System.Threading.Thread.Sleep(30);
                // The 30000 ms timeout replaces whatever connectToDevice set, for this exchange
                // and later ones.
                serial.SetTimeout(30000);
                int startTicks = Environment.TickCount;

                bool done = false;
                while (!done)
                {

                    // A value of -1 is handled as a read timeout. A value of 0 just loops and
                    // polls again, so the loop ends only on a complete packet, -1, or a processor
                    // exception.
                    int bytesAvailable = serial.BytesToRead;
                    if (bytesAvailable == -1)
                    {
                        // A query gets no resend after a read timeout. Recursing with 0 attempts
                        // logs 'Packet timed out!' and returns a timeout response.
                        if (commandType == CommandType.QUERY)
                        {
                            return runCommand(packet, 0, commandType, logOperationalErrors);
                        }
                        else
                        {
                            if (retries > 1)
                            {
                                if (logOperationalErrors)
                                {
                                    Base.logger.severe("Read timed out; retries remaining: " + retries);
                                }
                            }
                            else if (retries == 1)
                            {
                                // On the last attempt with logging off, the timeout response is
                                // returned at once. With logging on, the recursion below reaches 0
                                // and logs the timeout there.
                                if (!logOperationalErrors)
                                {
                                    return PacketResponse.timeoutResponse();
                                }
                            }
                            return runCommand(packet, retries - 1, commandType, logOperationalErrors);
                        }
                    }

                    try
                    {
                        // Feeds at most the bytes reported available and stops once the processor
                        // reports a full packet. Any further bytes stay in the buffer for the next
                        // read.
                        while ((bytesAvailable > 0) && !done)
                        {
                            done = processor.processByte((byte)serial.ReadByte());
                            bytesAvailable--;
                        }
                    }
                    catch (PacketProcessor.CRCException)
                    {
                        if (logOperationalErrors)
                        {
                            Base.logger.severe("Bad CRC received; retries remaining: " + retries);
                        }
                        return runCommand(packet, retries - 1, commandType, logOperationalErrors);
                    }
                    catch (PacketProcessor.PacketNoiseException)
                    {
                        if (logOperationalErrors)
                        {
                            Base.logger.severe("Bad Start Byte received; retries remaining: " + retries);
                        }
                        return runCommand(packet, retries - 1, commandType, logOperationalErrors);
                    }
                }

                response = processor.getResponse();
                if (response.isOK())
                {
                    return response;
                }

                // Buffer overflow is not retried here. Commands throw RetryException so the caller
                // decides; queries come back as a timeout response.
                if (response.getResponseCode() == ResponseCode.BUFFER_OVERFLOW)
                {
                    if (commandType == CommandType.QUERY)
                    {
                        return PacketResponse.timeoutResponse(); //temporary fix for a bug in the firmware
                    }
                    else
                    {
                        throw new RetryException();
                    }
                }
                else if (response.getResponseCode() == ResponseCode.BOT_RX_TIMEDOUT)
                {
                    //BOT_RX_TIMEDOUT is an S3G error, not a SD error.  Will never appear in the SD file system.
                    if (logOperationalErrors)
                    {
                        Base.logger.severe("Printer timed out packet from RepG, will try again");
                    }
                    if (commandType == CommandType.QUERY)
                    {
                        return PacketResponse.timeoutResponse(); //temporary fix for a bug in the firmware
                    }
                    else
                    {
                        throw new S3GLib.Except.RetryException();
                    }
                }
                else if (response.getResponseCode() == S3GLib.Enum.ResponseCode.CANCEL)
                {
                    Base.logger.severe("Build Canceled by Printer");
                    return response;
                }
                else if (response.getResponseCode() == S3GLib.Enum.ResponseCode.BOT_BUILDING)
                {
                    //BOT_BUILDING is an S3G error, not a SD error.  Will never appear in the SD file system.
                    Base.logger.severe("Printer was building from SD Card, when Daldanix sent it a command, build cancelled");
                    return response;
                }
                else if (response.getResponseCode() == S3GLib.Enum.ResponseCode.BOT_OVERHEAT)
                {
                    //BOT_OVERHEAT is an S3G error, not a SD error.  Will never appear in the SD file system.
                    Base.logger.severe("Printer has overheated, build cancelled");
                    return response;
                }
                else if ((response.getResponseCode() == ResponseCode.UNSUPPORTED) && (packet[2] == (byte)HostCommands.IS_FINISHED))
                {
                    // The static flag limits the 'IsFinished not supported' log to the first
                    // occurrence. The UNSUPPORTED response is returned either way, so
                    // isBufferEmpty sees a non-OK reply and returns false.
                    if (isNotifiedFinishedFeature)
                    {
                        return response;
                    }

                    Base.logger.severe("isBufferEmpty: IsFinished not supported by this firmware. Update your firmware.");
                    isNotifiedFinishedFeature = true;
                    return response;
                }
                else
                {
                    if (logOperationalErrors)
                    {
                       Base.logger.severe(response.getResponseCode() + "; retries remaining: " + retries);
                    }

                    // Any other error code resends while more than one attempt remains, and
                    // otherwise returns the last response.
                    if (retries > 1)
                    {
                        return runCommand(packet, retries - 1, commandType, logOperationalErrors);
                    }
                    else if (retries == 1)
                    {
                        //largely a hack, see bug #1198
                        if ((response.getResponseCode() == ResponseCode.GENERIC_ERROR) || (response.getResponseCode() == ResponseCode.CRC_MISMATCH)
                            || (response.getResponseCode() == ResponseCode.QUERY_OVERFLOW) || (response.getResponseCode() == ResponseCode.UNSUPPORTED)
                            || (response.getResponseCode() == ResponseCode.UNKNOWN) || (response.getResponseCode() == ResponseCode.DOWNSTREAM_TIMEOUT)
                            || (response.getResponseCode() == ResponseCode.TOOL_LOCK_TIMEOUT))
                        {
                            if (isInitialized() && (commandType != CommandType.QUERY))
                            {
                                Base.logger.severe("Build Canceled Due To Communications Error");
                            }
                        }

                        return response;
                    }
                    return response;
                }
            }

            //unreachable statement's here..
            return response;
        }

        /// <summary>
        /// Variant of runCommand. It reads one byte per loop pass, does not sleep or change the
        /// timeout, always logs CRC errors, and logs read timeouts at finest level when
        /// acceleratedFirmware is set. Every recursive call goes to runCommand, so only the first
        /// attempt uses this method.
        /// </summary>
        protected PacketResponse runCommand00(byte[] packet, int retries, CommandType commandType, bool logOperationalErrors)
        {
            if (retries == 0)
            {
                Base.logger.severe("Packet timed out!");
                return PacketResponse.timeoutResponse();
            }
            if (packet == null || packet.Length < 4)
            {
                Base.logger.severe("Attempt to send empty or too-small packet");
                return null;
            }

            bool candidateForCapturedFile = ((packet[2] & 0x80) != 0);
            if (fileCaptureOstream != null)
            {
                // Write command to captured file:
                try
                {
                    if (candidateForCapturedFile)
                    {
                        fileCaptureOstream.Write(packet, 2, packet.Length - 3);
                    }
                }
                catch (IOException e)
                {
                    throw new Exception(e.ToString());
                }
                return PacketResponse.okResponse();
            }

            if (serial == null)
            {
                return PacketResponse.timeoutResponse();
            }

            PacketResponse response = new PacketResponse();
            lock (serial)
            {
                PacketProcessor processor = new PacketProcessor();
                if (serial == null)
                {
                    Base.logger.severe("null serial in runCommand");
                    return PacketResponse.timeoutResponse();
                }
                serial.Write(packet);

                bool done = false;
                while (!done)
                {

                    int bytesAvailable = serial.BytesToRead;
                    if (bytesAvailable == -1)
                    {
                        if (commandType == CommandType.QUERY)
                        {
                            return runCommand(packet, 0, commandType, logOperationalErrors);
                        }
                        else
                        {
                            if (retries > 1)
                            {
                                //Logging is disabled if acceleratedFirmware is enabled due to large number of timeouts.
                                //This will need to be fixed properly in the future (this should be a different timeout based on firmware version)
                                if (acceleratedFirmware)
                                {
                                    Base.logger.finest("Read timed out; retries remaining: " + retries);
                                }
                                else
                                {
                                    Base.logger.severe("Read timed out; retries remaining: " + retries);
                                }
                            }
                        }
                        // For negative counts, -1 returns a timeout response. Lower values are
                        // passed to runCommand one step closer to zero, and runCommand rejects
                        // negative counts with null.
                        if (retries == -1)
                        {
                            return PacketResponse.timeoutResponse();
                        }
                        else if (retries < 0)
                        {
                            return runCommand(packet, retries + 1, commandType, logOperationalErrors);
                        }
                        else
                        {
                            return runCommand(packet, retries - 1, commandType, logOperationalErrors);
                        }

                    }

                    try
                    {
                        done = processor.processByte((byte)serial.ReadByte());
                    }
                    catch (PacketProcessor.CRCException)
                    {
                        Base.logger.severe("Bad CRC received; retries remaining: " + retries);
                        return runCommand(packet, retries - 1, commandType, logOperationalErrors);
                    }
                    catch (PacketProcessor.PacketNoiseException)
                    {
                        if (logOperationalErrors)
                        {
                            Base.logger.severe("Bad Start Byte received; retries remaining: " + retries);
                        }
                        return runCommand(packet, retries - 1, commandType, logOperationalErrors);
                    }
                }
                response = processor.getResponse();
                if (response.isOK())
                {
                    return response;
                }
                else if (response.getResponseCode() == S3GLib.Enum.ResponseCode.BUFFER_OVERFLOW)
                {
                    if (commandType == CommandType.QUERY)
                    {
                        return PacketResponse.timeoutResponse(); //temporary fix for a bug in the firmware
                    }
                    else
                    {
                        throw new S3GLib.Except.RetryException();
                    }
                }
                else if (response.getResponseCode() == S3GLib.Enum.ResponseCode.BOT_RX_TIMEDOUT)
                {
                    //BOT_RX_TIMEDOUT is an S3G error, not a SD error.  Will never appear in the SD file system.
                    if (logOperationalErrors)
                    {
                        Base.logger.severe("Printer timed out packet from RepG, will try again");
                    }
                    if (commandType == CommandType.QUERY)
                    {
                        return PacketResponse.timeoutResponse(); //temporary fix for a bug in the firmware
                    }
                    else
                    {
                        throw new S3GLib.Except.RetryException();
                    }
                }
                else if (response.getResponseCode() == S3GLib.Enum.ResponseCode.CANCEL)
                {
                    Base.logger.severe("Build Canceled by Printer");
                    return response;
                }
                else if (response.getResponseCode() == S3GLib.Enum.ResponseCode.BOT_BUILDING)
                {
                    //BOT_BUILDING is an S3G error, not a SD error.  Will never appear in the SD file system.
                    Base.logger.severe("Printer was building from SD Card, when RepG sent it a command, build cancelled");
                    return response;
                }
                else if (response.getResponseCode() == S3GLib.Enum.ResponseCode.BOT_OVERHEAT)
                {
                    //BOT_OVERHEAT is an S3G error, not a SD error.  Will never appear in the SD file system.
                    Base.logger.severe("Printer has overheated, build cancelled");
                    return response;
                }
                else if ((response.getResponseCode() == ResponseCode.UNSUPPORTED) && (packet[2] == (byte)HostCommands.IS_FINISHED))
                {
                    if (isNotifiedFinishedFeature)
                    {
                        return response;
                    }

                    Base.logger.severe("isBufferEmpty: IsFinished not supported by this firmware. Update your firmware.");
                    isNotifiedFinishedFeature = true;
                    return response;
                }
                else
                {
                    if (logOperationalErrors)
                    {
                        Base.logger.severe(response.getResponseCode() + "; retries remaining: " + retries);
                    }

                    if (retries > 1)
                    {
                        return runCommand(packet, retries - 1, commandType, logOperationalErrors);
                    }
                    else if (retries == 1)
                    {
                        //largely a hack, see bug #1198
                        if ((response.getResponseCode() == ResponseCode.GENERIC_ERROR) || (response.getResponseCode() == ResponseCode.CRC_MISMATCH)
                            || (response.getResponseCode() == ResponseCode.QUERY_OVERFLOW) || (response.getResponseCode() == ResponseCode.UNSUPPORTED)
                            || (response.getResponseCode() == ResponseCode.UNKNOWN) || (response.getResponseCode() == ResponseCode.DOWNSTREAM_TIMEOUT)
                            || (response.getResponseCode() == ResponseCode.TOOL_LOCK_TIMEOUT))
                        {
                            if (isInitialized() && (commandType != CommandType.QUERY))
                            {
                                Base.logger.severe("Build Canceled Due To Communications Error");
                            }
                        }
                        return response;
                    }
                    return response;
                }
            }
            return response; //can not reach this statement's here..
        }



        /// <summary>
        /// During file capture nothing can be queried, so the build counts as finished at once.
        /// </summary>
        override public  bool isFinished()
        {
            if (fileCaptureOstream != null)
            {
                return true;
            }
            return isBufferEmpty();
        }

        /// <summary>
        /// True only for an OK reply whose first byte is nonzero. A timeout or an UNSUPPORTED reply
        /// reads as not empty.
        /// </summary>
        override public  bool isBufferEmpty()
        {
            PacketBuilder pb = new PacketBuilder((byte)S3GLib.Enum.HostCommands.IS_FINISHED);
            PacketResponse pr = runQuery(pb.getPacket());
            return pr.isOK() && (pr.get8() != 0);
        }


        /// <summary>
        /// Sends absolute step targets for all five axes and the move time. If any tool axis has a
        /// nonzero target, the extruder motor and fan are switched on first. Step values are cast
        /// to int, dropping fractions.
        /// </summary>
        protected void queueAbsolutePoint(Point5d steps, long micros)
        {
            int curTool = machine.CurrentTool;
            foreach (AxisId axis in machine.getToolAxes())
            {
                if (steps.axis(axis) != 0)
                {
                    enableStepperExtruderFan(true, curTool);
                    break;
                }
            }
            PacketBuilder pb = new PacketBuilder((byte)S3GLib.Enum.HostCommands.QUEUE_ABSOLUTE_POINT_NEW);
            pb.add32((int)steps.x());
            pb.add32((int)steps.y());
            pb.add32((int)steps.z());
            pb.add32((int)steps.a());
            pb.add32((int)steps.b());
            pb.add32((int)micros);
            runCommand(pb.getPacket());
        }

        /// <summary>
        /// Converts the mm position to steps using the remainders saved in pastExcess, with X, Y
        /// and Z zeroed when absoluteXYZ is set. The converted remainder object is not stored back.
        /// The mm position is kept in currentPosition only after the packet is sent.
        /// </summary>
        override public  void setCurrentPosition(Point5d p)
        {
            PacketBuilder pb = new PacketBuilder((byte)S3GLib.Enum.HostCommands.SET_POSITION);
            Point5d pExcess = new Point5d(pastExcess);
            if (absoluteXYZ)
            {
                pExcess.setX(0);
                pExcess.setY(0);
                pExcess.setZ(0);
            }
            Point5d steps = machine.mmToSteps(p, pExcess);
            pb.add32((long)steps.x());
            pb.add32((long)steps.y());
            pb.add32((long)steps.z());
            pb.add32((long)steps.a());
            pb.add32((long)steps.b());
            runCommand(pb.getPacket());
            currentPosition = new Point5d(p);
        }

        /// <summary>
        /// Sub-step remainder carried from one queued move to the next. It is passed to mmToSteps,
        /// and the object used in that call becomes the new value. beginFileCapture resets it.
        /// </summary>
        private Point5d stepExcess = new Point5d();

        /// <summary>
        /// Keys of this map are what getAxisAlises reports; no method in this class adds entries.
        /// </summary>
        private Dictionary<AxisId, ToolModel> extruderHijackedMap = new Dictionary<AxisId, ToolModel>();

        /// <summary>
        /// Holds stepExcess as it was before the last lost-position move in queuePoint;
        /// setCurrentPosition converts with it.
        /// </summary>
        protected Point5d pastExcess = new Point5d(0, 0, 0, 0, 0);

        /// <summary>
        /// Reads five 32-bit step counts and converts them to mm: 8890 steps at 88.9 steps/mm gives
        /// 100 mm. Capture mode and any exception while parsing the reply, such as a short timeout
        /// payload, return null.
        /// </summary>
        override protected Point5d reconcilePosition()
        {
            if (fileCaptureOstream != null)
            {
                // we don't know the position if we're captruing to a file
                return null;
            }
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.GET_POSITION);
            PacketResponse pr = runQuery(pb.getPacket());
            Point5d position;
            try
            {
                position = new Point5d(pr.get32(), pr.get32(), pr.get32(), pr.get32(), pr.get32());
            }
            catch (Exception)
            {
                Base.logger.log("Invalid response packet");
                return null;
            }

            return machine.stepsToMM(position);
        }

        #region OnBoardParameters
        /// <summary>
        /// EEPROM keeps steps/mm multiplied by 1,000,000 as an int32 per axis. XML 88.888889
        /// becomes 88888889 after truncation. Each mismatching axis is rewritten, and the method
        /// returns true if any axis was written.
        /// </summary>
        public bool checkAndWriteStepsPerMM()
        {
            if (!hasJettyAcceleration())
            {
                return false;
            }
            Point5d xmlStepsPerMM = getMachine().getStepsPerMM();
            int axisCount = 5;
            bool needsMachineToBiosWrite = false;
            for (int i = 0; i < axisCount; i++)
            {
                // Axes sit at a 4-byte stride in X, Y, Z, A, B order, so Z (i = 2) is at
                // AXIS_STEPS_PER_MM + 8.
                double stepsPerMMEEPROM = read32FromEEPROM(MightyBoard6X2EEPROM.AXIS_STEPS_PER_MM + (i * 4));
                double xmlValue = 0;
                switch (i)
                {
                    case (0):
                        xmlValue = xmlStepsPerMM.x();
                        break;
                    case (1):
                        xmlValue = xmlStepsPerMM.y();
                        break;
                    case (2):
                        xmlValue = xmlStepsPerMM.z();
                        break;
                    case (3):
                        xmlValue = xmlStepsPerMM.a();
                        break;
                    case (4):
                        xmlValue = xmlStepsPerMM.b();
                        break;
                }
                xmlValue *= 1000000;
                xmlValue = (int)xmlValue;

                if (stepsPerMMEEPROM != (int)xmlValue)
                {
                    Base.logger.info("Bot StepsPerMM Axis " + i + ": " + stepsPerMMEEPROM / 1000000 + " machine xml has: " + xmlValue / 1000000 + ", updating bot");
                    write32ToEEPROM32(MightyBoard6X2EEPROM.AXIS_STEPS_PER_MM + (i * 4), (Int32)xmlValue);
                    needsMachineToBiosWrite = true;
                }

            }
            return needsMachineToBiosWrite;
        }

        /// <summary>
        /// Same per-axis compare and rewrite as the steps/mm check, but without scaling. The XML
        /// value is compared as a double and truncated to Int32 only when written.
        /// </summary>
        public bool checkAndWriteMaxFeedRates()
        {
            if (!hasJettyAcceleration())
            {
                return false;
            }
            Point5d xmlFeedrates = getMachine().getMaximumFeedrates();
            int axisCount = 5;
            bool needsMachineToBiosWrite = false;
            for (int i = 0; i < axisCount; i++)
            {
                double eepromFeedrate = read32FromEEPROM(MightyBoard6X2EEPROM.AXIS_MAX_FEEDRATES + (i * 4));
                double xmlValue = 0;
                switch (i)
                {
                    case (0):
                        xmlValue = xmlFeedrates.x();
                        break;
                    case (1):
                        xmlValue = xmlFeedrates.y();
                        break;
                    case (2):
                        xmlValue = xmlFeedrates.z();
                        break;
                    case (3):
                        xmlValue = xmlFeedrates.a();
                        break;
                    case (4):
                        xmlValue = xmlFeedrates.b();
                        break;
                }

                if (eepromFeedrate != xmlValue)
                {
                    Base.logger.info("Bot Maximum Feed Rate Axis " + i + ": " + eepromFeedrate + " machine xml has: " + xmlValue + ", updating bot");
                    write32ToEEPROM32(MightyBoard6X2EEPROM.AXIS_MAX_FEEDRATES + (i * 4), (Int32)xmlValue);
                    needsMachineToBiosWrite = true;
                }

            }
            return needsMachineToBiosWrite;
        }

        public override void setMachine(MachineModel m)
        {
            base.setMachine(m);
        }

        /// <summary>
        /// XML lengths are truncated to int before the compare, so 227.5 mm is compared and stored
        /// as 227.
        /// </summary>
        public bool checkAndWriteAxisLengths()
        {
            if (!hasJettyAcceleration())
            {
                return false;
            }
            Point5d xmlLengths = getMachine().getAxisLengths();
            int axisCount = 5;
            bool needsMachineToBiosWrite = false;
            for (int i = 0; i < axisCount; i++)
            {
                int eepromLength = read32FromEEPROM(MightyBoard6X2EEPROM.AXIS_LENGTHS + (i * 4));
                int xmlValue = 0;
                switch (i)
                {
                    case (0):
                        xmlValue = (int)xmlLengths.x();
                        break;
                    case (1):
                        xmlValue = (int)xmlLengths.y();
                        break;
                    case (2):
                        xmlValue = (int)xmlLengths.z();
                        break;
                    case (3):
                        xmlValue = (int)xmlLengths.a();
                        break;
                    case (4):
                        xmlValue = (int)xmlLengths.b();
                        break;
                }

                if (eepromLength != xmlValue)
                {
                    Base.logger.info("Bot Length Axis " + i + ": " + eepromLength + " machine xml has: " + xmlValue + ", updating bot");
                    write32ToEEPROM32(MightyBoard6X2EEPROM.AXIS_LENGTHS + (i * 4), xmlValue);
                    needsMachineToBiosWrite = true;
                }

            }
            return needsMachineToBiosWrite;
        }
        public bool hasVrefSupport()
        {
            return true;
        }
        #endregion
        /// <summary>
        /// Changes only the tool model; no packet is sent. The (int toolhead) overload is the one
        /// that also drives the axes.
        /// </summary>
        public override void enableMotor()
        {
            machine.GetCurrentTool().enableMotor();
        }

        public override void disableMotor()
        {
            machine.GetCurrentTool().disableMotor();
        }

        /// <summary>
        /// Only records the value in the model. The two-argument overload is the one that sends a
        /// packet.
        /// </summary>
        public override void setMotorSpeedPWM(int pwm)
        {
            machine.GetCurrentTool().MotorSpeedPWM = pwm;
        }

        /// <summary>
        /// A toolhead of -1 means the current tool, as in the other per-tool methods here.
        /// Relay-driven motors get 255 for any positive request. Values above 255 are capped, and
        /// negative values wrap when cast to byte: -1 becomes 255.
        /// </summary>
        public override void setMotorSpeedPWM(int pwm, int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            if (machine.getTool(toolhead).MotorUsesRelay && (pwm > 0))
            {
                Base.logger.fine("Tool motor uses relay, overriding PWM setting");
                pwm = 255;
            }

            Base.logger.fine("Setting motor 1 speed to " + pwm + " PWM");

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.SET_MOTOR_1_PWM);
            //only send a byte, a 255 is the largest value
            pb.add8((byte)1);
            pb.add8((byte)(pwm > 255 ? 255 : pwm));
            runCommand(pb.getPacket());

            base.setMotorSpeedPWM(pwm, toolhead);
        }

        public override int getMotorSpeedPWM()
        {
            return getMotorSpeedPWM(machine.CurrentTool);
        }

        /// <summary>
        /// Reads the motor 1 PWM byte for the tool and stores it as the model's reading before
        /// returning it.
        /// </summary>
        public Int32 getMotorSpeedPWM(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_QUERY);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.GET_MOTOR_1_PWM);
            PacketResponse pr = runQuery(pb.getPacket());
            pr.printDebug();
            int pwm = pr.get8();
            Base.logger.fine("Current motor 1 PWM: " + pwm);

            machine.getTool(toolhead).MotorSpeedReadingPWM = pwm;

            return pwm;
        }

        /// <summary>
        /// Turns the extruder motor and fan on before sending 128 + 31 = 159, which enables all
        /// five motor bits.
        /// </summary>
        public override void enableDrives()
        {
            enableStepperExtruderFan(true);
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.ENABLE_AXES);

            pb.add8((byte)(128 + (31 & 31))); //128 = enable, allow all 5 motors
            runCommand(pb.getPacket());

            base.enableDrives();
        }

        /// <summary>
        /// Switches the extruder motor and fan off, then sends 31 without the enable bit to disable
        /// all five motors.
        /// </summary>
        public override void disableDrives()
        {
            enableStepperExtruderFan(false);
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.ENABLE_AXES);

            pb.add8((byte)(31 & 31)); //allow all 5 motors
            runCommand(pb.getPacket());

            base.disableDrives();
        }

        /// <summary>
        /// The recorded flag covers all tools, not each tool separately. An enable request sends
        /// flags 3 and a disable request sends 2, because bit 1 is always set. SET_MOTOR_1_PWM 255
        /// follows in both cases. The flag changes only after both packets go out, so if one
        /// throws, the next call sends again.
        /// </summary>
        public void enableStepperExtruderFan(bool enabled, int toolIndex)
        {
            if (stepperExtruderFanEnabled == enabled)
            {
                return;
            }
            byte flags = (byte)(enabled ? 1 : 0);
            flags |= 2; //Invert the sense of FAN, Stepper ON = FAN OFF
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);

            pb.add8((byte)toolIndex);
            pb.add8((byte)SlaveCommands.SET_COOLING_FAN);
            pb.add8(1);
            pb.add8(flags);
            runCommand(pb.getPacket());

            pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);

            pb.add8((byte)toolIndex);
            pb.add8((byte)SlaveCommands.SET_MOTOR_1_PWM);
            pb.add8(1);
            pb.add8(255);
            runCommand(pb.getPacket());
            stepperExtruderFanEnabled = enabled;
        }

        /// <summary>
        /// Same two packets as the overload above, addressed to whichever tool is current when
        /// called.
        /// </summary>
        public void enableStepperExtruderFan(bool enabled)
        {
            if (stepperExtruderFanEnabled == enabled)
            {
                return;
            }
            byte flags = (byte)(enabled ? 1 : 0);
            flags |= 2; //Invert the sense of FAN, Stepper ON = FAN OFF
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);
            pb.add8((byte)machine.CurrentTool);
            pb.add8((byte)SlaveCommands.SET_COOLING_FAN);
            pb.add8(1);
            pb.add8(flags);
            runCommand(pb.getPacket());

            pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);

            pb.add8((byte)machine.CurrentTool);
            pb.add8((byte)SlaveCommands.SET_MOTOR_1_PWM);
            pb.add8(1);
            pb.add8(255);
            runCommand(pb.getPacket());
            stepperExtruderFanEnabled = enabled;
        }

        public override void pauseAtZPos(double zpos)
        {
            Base.logger.finer("PauseAtZPos (" + zpos + ")");
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.PAUSE_AT_ZPOS);
            pb.addFloat((float)zpos);
            runCommand(pb.getPacket());
        }

        /// <summary>
        /// Sends no query. It copies the configured RPM into the current tool's reading and returns
        /// it.
        /// </summary>
        public override double getMotorRPM()
        {
            double rpm = machine.GetCurrentTool().MotorSpeedRPM;
            machine.GetCurrentTool().MotorSpeedReadingRPM = rpm;
            return rpm;
        }

        /// <summary>
        /// The reply is microseconds per step. RPM is 60,000,000 divided by it, so 600000 gives
        /// 100. Zero or negative readings give 0 instead of dividing.
        /// </summary>
        public double getMotorRPM(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_QUERY);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.GET_MOTOR_1_RPM);
            PacketResponse pr = runQuery(pb.getPacket());
            Int64 usPerStep = pr.get32();
            double rpm = 0;
            if(usPerStep > 0){
                rpm =   60000000.0 / (usPerStep);
            }
            Base.logger.fine("Current motor 1 RPM: " + rpm + " (" + usPerStep + ")");

            machine.getTool(toolhead).MotorSpeedReadingRPM = rpm;

            return rpm;
        }

        public override void setAccelerationToggle(bool on)
        {
            Base.logger.finer("SetAccelerationToggle (" + on + ")");
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.QUEUE_AND_SET_ACCELERATION_TOGGLE);
            if (on)
            {
                pb.add8((byte)1);
            }
            else
            {
                pb.add8((byte)0);
            }
            runCommand(pb.getPacket());
        }

        /// <summary>
        /// One byte per stepper at DIGI_POT_SETTINGS + stepperId. A failed read returns 0, and a
        /// value above 127 is reported as 127, so 0xFF reads as 127.
        /// </summary>
        public Int32 getStoredStepperVoltage(Int32 stepperId)
        {
            Base.logger.fine("Getting stored stepperVoltage: " + stepperId);
            int address = MightyBoard5XEEPROM.DIGI_POT_SETTINGS + stepperId;
            Base.logger.finer("Getting stored stepperVoltage from eeprom addr: " + address);
            byte[] vals = this.readFromEEPROM(address, 1);

            if (vals == null)
            {
                Base.logger.severe("null response to EEPROM read at " + address);
                return 0;
            }
            if (vals[0] > 127)
            {
                vals[0] = 127;
            }
            else if (vals[0] < 0)
            {
                vals[0] = 0;
            }
            return vals[0];
        }

        /// <summary>
        /// Splits on whether the position is known. With a lost position it makes an absolute move
        /// to the target, with tool axes held at 0 and at the slowest per-step time of any axis.
        /// Otherwise it computes a timed move with relative extruder axes.
        /// </summary>
        override public  void queuePoint(Point5d p, double specifiedFeedrate)
        {
            if (positionLost())
            {
                Base.logger.fine("Position invalid, reverting to default speed for next motion");

                // Copy of the target with every tool axis set to 0, so the move and the recorded
                // position leave extrusion at zero.
                Point5d zeroAxes = new Point5d(p);
                long micros = 0;

                foreach (AxisId axis in machine.getToolAxes())
                {
                    zeroAxes.setAxis(axis, 0);
                }

                Point5d speeds = machine.getMaximumFeedrates();
                Point5d stepsPerMM = machine.getStepsPerMM();
                // The per-step time of each axis is 60,000,000 / (max feedrate * steps/mm), and
                // the largest one is kept. For example, Z at 1170 mm/min and 400 steps/mm gives
                // 128 µs, beating X at 18000 and 88.9, which gives 37.
                foreach (AxisId axis in machine.getAvailableAxes())
                {
                    long axisMicros = (long)((60000000) / (speeds.axis(axis) * stepsPerMM.axis(axis)));
                    if (axisMicros > micros)
                    {
                        micros = axisMicros;
                    }
                }

                Point5d pExcess = new Point5d(stepExcess);
                if (absoluteXYZ)
                {
                    pExcess.setX(0);
                    pExcess.setY(0);
                    pExcess.setZ(0);
                }
                this.queueAbsolutePoint(machine.mmToSteps(zeroAxes, pExcess), micros);
                // Clears X, Y and Z again after the conversion, so with absoluteXYZ only the A and
                // B remainders carry into stepExcess.
                if (absoluteXYZ)
                {
                    pExcess.setX(0);
                    pExcess.setY(0);
                    pExcess.setZ(0);
                }
                // Saves the remainder from before this move for setCurrentPosition, then keeps the
                // one used by this move.
                pastExcess = new Point5d(stepExcess);
                stepExcess = pExcess;

                setInternalPosition(zeroAxes);

            }
            else
            {
                Point5d destination = new Point5d(p);
                Point5d currentPos = new Point5d(this.getPosition());

                // When the target is less than a step away on every axis, nothing is sent and the
                // stored position stays put. The small distance then remains part of the next
                // call's delta.
                if (this.getAbsDeltaSteps(currentPos, destination).length() > 0)
                {
                    Point5d delta = new Point5d();

                    //delta =  destination - current
                    delta.sub(destination, currentPos);


                    //B and A are modified functions of the other axes, so they are not included
                    //in the movement calc
                    destination.setA((-1) * delta.a());
                    // A and B now hold the negated extruder deltas, not absolute targets. Together
                    // with the relative mask below, the extruders move by that amount.
                    destination.setB((-1) * delta.b());
                    //Let's force a destination.a and b to 0 to prevent dd spinning w/ moves to 0
                    Point5d axisMovementOnly = new Point5d();
                    axisMovementOnly.setX(delta.x());
                    axisMovementOnly.setY(delta.y());
                    axisMovementOnly.setZ(delta.z());
                    // Only X, Y and Z count toward distance: a delta of (3, 4, 0) gives 5 mm.
                    double totalDistance = axisMovementOnly.distance(new Point5d());
                    Point5d absoluteDistance = new Point5d(delta);
                    absoluteDistance.absolute();
                    double desiredFeedrate;
                    if (specifiedFeedrate != 0.0)
                    { //This is a user defined feedrate, possibly for slowing down to form loops
                        desiredFeedrate = specifiedFeedrate;
                    }
                    else
                    {
                        desiredFeedrate = getSafeFeedrate(absoluteDistance);
                    }
                    // Time is in minutes: 5 mm at 1500 mm/min gives 0.00333 min. An extrude-only
                    // move has zero XYZ distance, so the larger of |A| and |B| is used instead: a
                    // 2 mm retract at 1500 gives 0.00133 min.
                    double timeNeeded = totalDistance / desiredFeedrate;
                    if (timeNeeded == 0)
                    {
                        totalDistance = Math.Max(Math.Abs(delta.a()), Math.Abs(delta.b()));
                        timeNeeded = totalDistance / desiredFeedrate;
                    }
                    // Converted to mm/s only after the time has been computed; this converted
                    // value is what the extended packet carries.
                    desiredFeedrate = desiredFeedrate / 60F; //convert mm/min to mm/sec

                    machine.getStepsPerMM();
                    Point5d pExcess = new Point5d(stepExcess);
                    Point5d steps = machine.mmToSteps(destination, pExcess);
                    // Minutes to microseconds: 0.00333 min gives 200000 µs.
                    double microSeconds = 60000000.0 * timeNeeded;

                    // Because destination A and B now hold relative amounts, zeroing the current A
                    // and B makes their step difference equal those amounts.
                    currentPos.setA(0);//save time. happens after displacement calcs.
                    currentPos.setB(0);//we don't need accuracy here?
                    Point5d deltaSteps = getAbsDeltaSteps(currentPos, destination);

                    // Time per step of the axis with the most steps, as a rate: 200000 µs over 400
                    // steps is 500 µs, giving 2000 steps per second.
                    double minDDA = microSeconds / deltaSteps.absolute_maximum();
                    double rate = 1000000 / minDDA;
                    // With the bit layout used by storeHomePositions (A = 8, B = 16), 24 marks A
                    // and B as relative while X, Y and Z stay absolute.
                    int relative = 24;// b000011000

                    // Extended points go out when the connected board has jetty acceleration and
                    // no build-to-file version is set, or when the build-to-file version is at
                    // least JETTY_ACCELERATION. Otherwise the older point packet with a total time
                    // is used.
                    if ((isInitialized() && hasJettyAcceleration() && getBuildToFileVersion() == 0) || getBuildToFileVersion() >= (int)BotToFileVersionInfo.JETTY_ACCELERATION)
                    {
                        queueNewExtPoint(steps, (long)rate, relative, (float)totalDistance, (float)desiredFeedrate);
                    }
                    else
                    {
                        queueNewPoint(steps, (long)microSeconds, relative);
                    }

                    stepExcess = pExcess;
                    Point5d newPosition = new Point5d(destination);
                    // Stores the caller's absolute A and B values, which were replaced with
                    // relative ones for the packet.
                    newPosition.setA(p.a());
                    newPosition.setB(p.b());
                    setInternalPosition(newPosition);
                }
            }
        }

        /// <summary>
        /// Sends five step values, the total move time in microseconds and the relative-axis mask.
        /// The extruder motor and fan are switched on first if any tool axis moves.
        /// </summary>
        protected void queueNewPoint(Point5d steps, long us, int relative)
        {
            foreach (AxisId axis in machine.getToolAxes())
            {
                if (steps.axis(axis) != 0)
                {
                    enableStepperExtruderFan(true);
                    break;
                }
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.QUEUE_POINT_NEW);
            pb.add32((int)steps.x());
            pb.add32((int)steps.y());
            pb.add32((int)steps.z());
            pb.add32((int)steps.a());
            pb.add32((int)steps.b());
            pb.add32((int)us);
            pb.add8(relative);
            runCommand(pb.getPacket());
        }

        /// <summary>
        /// Like queueNewPoint, but it carries a steps-per-second rate, the XYZ distance as a float,
        /// and the feedrate as a 16-bit value scaled by 64: 25 mm/s is sent as 1600.
        /// </summary>
        protected void queueNewExtPoint(Point5d steps, long dda_rate, int relative, float distance, float feedrate)
        {
            foreach (AxisId axis in machine.getToolAxes())
            {
                if (steps.axis(axis) != 0)
                {
                    enableStepperExtruderFan(true);
                    break;
                }
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.QUEUE_EXTENDED_POINT_NEW);
            pb.add32((int)steps.x());
            pb.add32((int)steps.y());
            pb.add32((int)steps.z());
            pb.add32((int)steps.a());
            pb.add32((int)steps.b());
            pb.add32((int)dda_rate);
            pb.add8(relative);
            pb.addFloat(distance);
            pb.add16((int)(feedrate * 64)); 
            runCommand(pb.getPacket());
        }

        //Stepper voltages are considered 'unsafe' in this firmware version.
        //These only affect stepper voltage on first startup, so they are not commonly used.
        //User ability to change these is removed.
        public void setStoredStepperVoltage(Int32 stepperId, Int32 referenceValue)
        {
            // Uses the same id check and 0 to 127 clamp as setStepperVoltage but only writes
            // EEPROM. stepperValues is not updated, and getStepperValues skips cached keys, so
            // getStepperVoltage keeps returning the old value.
            Base.logger.finer("MightyBoard sending storeStepperVoltage");
            if (stepperId > 5)
            {
                Base.logger.severe("store invalid stepper Id" + stepperId);
                return;
            }
            if (referenceValue > 127)
            {
                referenceValue = 127;
            }
            else if (referenceValue < 0)
            {
                referenceValue = 0;
            }
            int addr = MightyBoard5XEEPROM.DIGI_POT_SETTINGS + stepperId;
            Byte[] data = new Byte[1];
            data[0] = (byte)referenceValue;
            checkEEPROM();
            writeToEEPROM(addr, data);
        }

        /// <summary>
        /// Keeps the top two bits of each channel and packs them as b&lt;&lt;4 | g&lt;&lt;2 | r.
        /// For example, (255, 128, 0) gives r = 3, g = 2, b = 0, so the byte is 11.
        /// </summary>
        protected Byte getColorBits(Color inputColor)
        {
            int retval = 0; //0x80
            int r = inputColor.R;
            int g = inputColor.G;
            int b = inputColor.B;
            r = r >> 6;
            g = g >> 6;
            b = b >> 6;
            retval = (byte)(retval | (b << 4) | (g << 2) | r);
            return (Byte)retval;
        }

        //new 4.5 functions
        public override void setLedStrip(Color color, Int32 effectId)
        {
            Base.logger.fine("MightyBoard sending setLedStrip");
            // Sends the full 8-bit R, G and B values, then a blink byte of 0 and a trailing 0. The
            // colour is recorded for the effect only on an OK reply, and the Hashtable indexer
            // adds or replaces the entry.
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.SET_RGB_LED);
            Int32 blink = 0;
            Byte cbits = getColorBits(color);
            pb.add8(color.R);
            pb.add8(color.G);
            pb.add8(color.B);
            pb.add8(blink);
            pb.add8(0);


            if (runCommand(pb.getPacket()).isOK())
            {
                Base.logger.fine("MightyBoard setLedStrip went OK");
                ledColorByEffect[effectId] = color;
            }

        }
        public override void sendBeep(Int32 frequencyHz, Int32 durationMs, Int32 effectId)
        {
            Base.logger.fine("MightyBoard sending setBeep" + frequencyHz + durationMs + " effect" + effectId);
            // Frequency and duration go out as 16-bit values, and the effect id as one byte.
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.BUZZER_REPEATS);
            pb.add16(frequencyHz);
            pb.add16(durationMs);
            pb.add8(effectId);
            if (runCommand(pb.getPacket()).isOK())
            {
                Base.logger.fine("MightyBoard sendBeep went OK");
            }

        }

        #region Advanced Features

        private void checkEEPROM()
        {
            if (!eepromChecked)
            {
                eepromChecked = true;
            }
        }

        /// <summary>
        /// Tests each flag in one EEPROM byte, with EXTRA mapping to AxisId.V. A failed read
        /// returns null rather than an empty list, so callers must check for it.
        /// </summary>
        public List<AxisId> getInvertedAxes()
        {
            checkEEPROM();
            Byte[] invertedFlags = readFromEEPROM(S3GLib.EEPROM.MightyBoard5XEEPROM.AXIS_INVERSION, 1);
            List<AxisId> invertedAxes = new List<AxisId>();

            if (invertedFlags != null)
            {
                if (((invertedFlags[0] & (Byte)S3GLib.EEPROM.MightyBoard5XEEPROM.AxisInvertedFlags.X)) != 0)
                {
                    invertedAxes.Add(AxisId.X);
                }
                if (((invertedFlags[0] & (Byte)S3GLib.EEPROM.MightyBoard5XEEPROM.AxisInvertedFlags.Y)) != 0)
                {
                    invertedAxes.Add(AxisId.Y);
                }
                if (((invertedFlags[0] & (Byte)S3GLib.EEPROM.MightyBoard5XEEPROM.AxisInvertedFlags.Z)) != 0)
                {
                    invertedAxes.Add(AxisId.Z);
                }
                if (((invertedFlags[0] & (Byte)S3GLib.EEPROM.MightyBoard5XEEPROM.AxisInvertedFlags.A)) != 0)
                {
                    invertedAxes.Add(AxisId.A);
                }
                if (((invertedFlags[0] & (Byte)S3GLib.EEPROM.MightyBoard5XEEPROM.AxisInvertedFlags.B)) != 0)
                {
                    invertedAxes.Add(AxisId.B);
                }
                if (((invertedFlags[0] & (Byte)S3GLib.EEPROM.MightyBoard5XEEPROM.AxisInvertedFlags.EXTRA)) != 0)
                {
                    invertedAxes.Add(AxisId.V);
                }

                return invertedAxes;
            }
            else
            {
                Base.logger.severe("Null settings for getInvertedParameters");
                return null;
            }
        }

        /// <summary>
        /// Builds the byte from zero and writes it without reading first, so any axis not listed
        /// ends up non-inverted.
        /// </summary>
        public void setInvertedAxes(List<AxisId> axes)
        {
            Byte[] flags = new Byte[1];
            if (axes.Contains(AxisId.X))
            {
                flags[0] |= (Byte)S3GLib.EEPROM.MightyBoard5XEEPROM.AxisInvertedFlags.X;
            }
            if (axes.Contains(AxisId.Y))
            {
                flags[0] |= (Byte)S3GLib.EEPROM.MightyBoard5XEEPROM.AxisInvertedFlags.Y;
            }
            if (axes.Contains(AxisId.Z))
            {
                flags[0] |= (Byte)S3GLib.EEPROM.MightyBoard5XEEPROM.AxisInvertedFlags.Z;
            }
            if (axes.Contains(AxisId.A))
            {
                flags[0] |= (Byte)S3GLib.EEPROM.MightyBoard5XEEPROM.AxisInvertedFlags.A;
            }
            if (axes.Contains(AxisId.B))
            {
                flags[0] |= (Byte)S3GLib.EEPROM.MightyBoard5XEEPROM.AxisInvertedFlags.B;
            }
            if (axes.Contains(AxisId.V))
            {
                flags[0] |= (Byte)S3GLib.EEPROM.MightyBoard5XEEPROM.AxisInvertedFlags.EXTRA;
            }

            writeToEEPROM(S3GLib.EEPROM.MightyBoard5XEEPROM.AXIS_INVERSION, flags);
        }

        /// <summary>
        /// Returns the cached name when there is one. Otherwise it reads MAX_MACHINE_NAME_LEN bytes
        /// and trims the trailing NUL padding. A failed read returns 'no name' without caching it,
        /// so the next call reads again.
        /// </summary>
        public String getMachineName()
        {
            //if read machine name is already valid, don't bother reading EEPROM, return it!
            if (botName != null)
            {
                return botName;
            }

            checkEEPROM();
            Byte[] nameBytes = readFromEEPROM(S3GLib.EEPROM.MightyBoard5XEEPROM.MACHINE_NAME, S3GLib.EEPROM.MightyBoard5XEEPROM.MAX_MACHINE_NAME_LEN);
            if (nameBytes == null)
            {
                return "no name";
            }
            try
            {
                botName = Encoding.ASCII.GetString(nameBytes).TrimEnd(new Char());
            }
            catch (Exception)
            {
                //noop
            }
            return botName;
        }

        /// <summary>
        /// Truncates to the maximum length and pads with NULs to exactly that length, so a shorter
        /// name overwrites all of an older, longer one. ASCII encoding turns characters outside
        /// ASCII into '?'. Clearing the cache makes the next getMachineName read the stored value
        /// back.
        /// </summary>
        public void setMachineName(String machineName)
        {
            int max = S3GLib.EEPROM.MightyBoard5XEEPROM.MAX_MACHINE_NAME_LEN;
            if (machineName.Length > max)
            {
                machineName = machineName.Substring(0, max);
            }
            byte[] writ = Encoding.ASCII.GetBytes(machineName.PadRight(max, new Char()));
            writeToEEPROM(S3GLib.EEPROM.MightyBoard5XEEPROM.MACHINE_NAME, writ);
            botName = null;
        }

        /// <summary>
        /// Axes 0 to 4 only; others log and return 0. The EEPROM holds int32 steps, divided here by
        /// that axis's steps per mm: -9000 at 100 steps/mm gives -90 mm.
        /// </summary>
        public double getAxisHomeOffset(int axis)
        {
            Base.logger.finest("MigtyBoard getAxisHomeOffset" + axis);
            if (axis < 0 || axis > 4)
            {
                Base.logger.severe("axis out of range" + axis);
                return 0;
            }
            checkEEPROM();
            double offset = read32FromEEPROM(MightyBoard5XEEPROM.AXIS_HOME_POSITIONS + (axis * 4));
            Point5d mSPMM = getMachine().getStepsPerMM();
            switch (axis)
            {
                case 0:
                    offset = offset / mSPMM.x();
                    break;
                case 1:
                    offset = offset / mSPMM.y();
                    break;
                case 2:
                    offset = offset / mSPMM.z();
                    break;
                case 3:
                    offset = offset / mSPMM.a();
                    break;
                case 4:
                    offset = offset / mSPMM.b();
                    break;
            }

            return offset;
        }

        /// <summary>
        /// Inverse of getAxisHomeOffset. mm times steps per mm is truncated toward zero: 12.345 mm
        /// at 100 steps/mm stores 1234. Out-of-range axes are ignored without a log.
        /// </summary>
        public void setAxisHomeOffset(int axis, double offset)
        {
            if (axis < 0 || axis > 4)
            {
                return;
            }
            int machOffset = (int)offset;
            Point5d mSPMM = getMachine().getStepsPerMM();
            switch (axis)
            {
                case 0:
                    machOffset = (int)((offset) * mSPMM.x());
                    break;
                case 1:
                    machOffset = (int)((offset) * mSPMM.y());
                    break;
                case 2:
                    machOffset = (int)((offset) * mSPMM.z());
                    break;
                case 3:
                    machOffset = (int)((offset) * mSPMM.a());
                    break;
                case 4:
                    machOffset = (int)((offset) * mSPMM.b());
                    break;
            }

            write32ToEEPROM32(MightyBoard5XEEPROM.AXIS_HOME_POSITIONS + (axis * 4), machOffset);
        }

        /// <summary>
        /// False only for exactly one configured tool, so zero tools also report true.
        /// </summary>
        public bool hasToolheadsOffset()
        {
            if (machine.getTools().Count == 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Axes 0 to 2. hasAdvancedFeatures returns true, so the stored int32 steps are divided by
        /// steps per mm. The other formula divides by a further 10 and adds the XML offset: 330 at
        /// 100 steps/mm with an XML offset of 30 gives 30.33.
        /// </summary>
        public double getToolheadsOffset(int axis)
        {
            Base.logger.finest("MightyBoard getToolheadsOffset" + axis);
            if (axis < 0 || axis > 2)
            {
                Base.logger.severe("axis out of range" + axis);
                return 0;
            }
            checkEEPROM();
            double offset = read32FromEEPROM(MightyBoard5XEEPROM.TOOLHEAD_OFFSET_SETTINGS + (axis * 4));
            if (hasJettyAcceleration() || hasAdvancedFeatures())
            {
                Point5d mSPMM = getMachine().getStepsPerMM();
                switch (axis)
                {
                    case 0:
                        offset = offset / mSPMM.x();
                        break;
                    case 1:
                        offset = offset / mSPMM.y();
                        break;
                    case 2:
                        offset = offset / mSPMM.z();
                        break;
                }

            }
            else
            {
                ToolheadsOffset toOffset = getMachine().getToolheadsOffsets();
                Point5d mSPMM = getMachine().getStepsPerMM();
                switch (axis)
                {
                    case 0:
                        offset = offset / mSPMM.x() / 10 + toOffset.X();
                        break;
                    case 1:
                        offset = offset / mSPMM.y() / 10 + toOffset.Y();
                        break;
                    case 2:
                        offset = offset / mSPMM.z() / 10 + toOffset.Z();
                        break;
                }
            }

            return offset;
        }

        /// <summary>
        /// Reads the EEPROM acceleration byte on every call, which is one query each time. Nonzero
        /// and zero select different feedrate and temperature defaults, and unknown keys return the
        /// caller's baseline.
        /// </summary>
        override public  String getConfigValue(String key, String baseline)
        {
            if (getAccelerationStatus() != 0)
            {
                if (key == "desiredFeedrate")
                {
                    return "80";
                }
                else if (key == "travelFeedrate")
                {
                    return "150";
                }
                else if (key == "printTemp")
                {
                    return "240";
                }
            }
            else
            {
                if (key == "desiredFeedrate")
                {
                    return "40";
                }
                else if (key == "travelFeedrate")
                {
                    return "55";
                }
                else if (key == "printTemp")
                {
                    return "220";
                }
            }
            return baseline;
        }

        /// <summary>
        /// Inverse of getToolheadsOffset: 33 mm at 100 steps/mm stores 3300 steps, truncated toward
        /// zero. The other formula stores (mm - XML offset) * steps/mm * 10. Axes outside 0 to 2
        /// are ignored.
        /// </summary>
        public void eepromStoreToolDelta(int axis, double distanceMm)
        {
            if (axis < 0 || axis > 2)
            {
                return;
            }
            int store = 0;
            if (hasJettyAcceleration() || hasAdvancedFeatures())
            {
                Point5d mach = getMachine().getStepsPerMM();
                switch (axis)
                {
                    case 0:
                        store = (int)(distanceMm * mach.x());
                        break;
                    case 1:
                        store = (int)(distanceMm * mach.y());
                        break;
                    case 2:
                        store = (int)(distanceMm * mach.z());
                        break;
                }

            }
            else
            {
                Point5d spmm = getMachine().getStepsPerMM();
                ToolheadsOffset to = getMachine().getToolheadsOffsets();
                switch (axis)
                {
                    case 0:
                        store = (int)((distanceMm - to.X()) * spmm.x() * 10);
                        break;
                    case 1:
                        store = (int)((distanceMm - to.Y()) * spmm.y() * 10);
                        break;
                    case 2:
                        store = (int)((distanceMm - to.Z()) * spmm.z() * 10);
                        break;
                }

            }
            write32ToEEPROM32(MightyBoard5XEEPROM.TOOLHEAD_OFFSET_SETTINGS + (axis * 4), store);
        }

        /// <summary>
        /// Reads an unsigned 16-bit little-endian value, 0 to 65535, and returns 0 on a failed
        /// read.
        /// </summary>
        public int getAccelerationRate()
        {
            Base.logger.finest("MightyBoard getAccelerationRate");
            checkEEPROM();
            return read16FromEEPROM(MightyBoard5XEEPROM.ACCELERATION_SETTINGS + (int)MightyBoard5XEEPROM.AccelerationOffsets.Rate);
        }

        /// <summary>
        /// Clamps to the Int16 range. write16ToEEPROM stores a negative value as two's complement,
        /// so -1 becomes FF FF and reads back as 65535.
        /// </summary>
        public void setAccelerationRate(int rate)
        {
            Base.logger.finest("MightyBoard setAccelerationRate");
            if (rate > Int16.MaxValue)
            {
                rate = Int16.MaxValue;
            }
            if (rate < Int16.MinValue)
            {
                rate = Int16.MinValue;
            }
            write16ToEEPROM(MightyBoard5XEEPROM.ACCELERATION_SETTINGS + (int)MightyBoard5XEEPROM.AccelerationOffsets.Rate, rate);
        }

        /// <summary>
        /// Per-axis entries sit at a 2-byte stride after the AxisRate offset. The axis index is not
        /// range-checked.
        /// </summary>
        public int getAxisAccelerationRate(int axis)
        {
            checkEEPROM();
            return read16FromEEPROM(MightyBoard5XEEPROM.ACCELERATION_SETTINGS + (int)MightyBoard5XEEPROM.AccelerationOffsets.AxisRate + (axis * 2));
        }

        public void setAxisAccelerationRate(int axis, int rate)
        {
            write16ToEEPROM(MightyBoard5XEEPROM.ACCELERATION_SETTINGS + (int)MightyBoard5XEEPROM.AccelerationOffsets.AxisRate + (axis * 2), rate);
        }

        public int getAccelerationMinimumSpeed()
        {
            checkEEPROM();
            return read16FromEEPROM(MightyBoard5XEEPROM.ACCELERATION_SETTINGS + (int)MightyBoard5XEEPROM.AccelerationOffsets.MinimumSpeed);
        }

        public void setAccelerationMinimumSpeed(int speed)
        {
            write16ToEEPROM(MightyBoard5XEEPROM.ACCELERATION_SETTINGS + (int)MightyBoard5XEEPROM.AccelerationOffsets.MinimumSpeed, speed);
        }

        /// <summary>
        /// Two bytes as 8.8 fixed point: (20, 128) reads as 20.5.
        /// </summary>
        public double getAxisJerk(int axis)
        {
            checkEEPROM();
            Byte[] bytes = readFromEEPROM(MightyBoard5XEEPROM.ACCELERATION_SETTINGS + (int)MightyBoard5XEEPROM.AccelerationOffsets.AxisJerk + (axis * 2), 2);

            return byte16LEToFloat(bytes);
        }

        /// <summary>
        /// floatToLE keeps the floor of the fraction times 256, so 20.3 is stored as (20, 76) and
        /// reads back as 20.296875.
        /// </summary>
        public void setAxisJerk(int axis, double jerk)
        {
            writeToEEPROM(MightyBoard5XEEPROM.ACCELERATION_SETTINGS + (int)MightyBoard5XEEPROM.AccelerationOffsets.AxisJerk + (axis * 2), floatToLE((float)jerk));
        }

        /// <summary>
        /// Because hasJettyAcceleration is always true, the byte comes from the 6X2
        /// ACCELERATION_STATE address.
        /// </summary>
        public Byte getAccelerationStatus()
        {
            Base.logger.finest("MightyBoard getAccelerationStatus");
            checkEEPROM();
            if (hasJettyAcceleration())
            {
                return readFromEEPROM(MightyBoard6X2EEPROM.ACCELERATION_STATE, 1)[0];
            }
            else
            {
                return readFromEEPROM(MightyBoard5XEEPROM.ACCELERATION_SETTINGS, 1)[0];
            }
        }

        public void setAccelerationStatus(Byte status)
        {
            Base.logger.info("MightyBoard setAccelerationStatus");
            Byte[] data = new Byte[1];
            data[0] = status;
            if (hasJettyAcceleration())
            {
                writeToEEPROM(MightyBoard6X2EEPROM.ACCELERATION_STATE, data);
            }
            else
            {
                writeToEEPROM(MightyBoard5XEEPROM.ACCELERATION_SETTINGS, data);
            }
        }

        /// <summary>
        /// Assembles four little-endian bytes from the address picked by which: (0x8C, 0x0F, 0, 0)
        /// gives 3980. toolIndex appears only in the log line.
        /// </summary>
        public int getBeta(int which, int toolIndex)
        {
            Base.logger.severe("beta for " + toolIndex);
            Byte[] bytes = readFromEEPROM(MightyBoard5XEEPROM.ECThermistorOffsets.beta(which), 4);
            int beta = 0;
            for (int addr = 0; addr < 4; addr++)
            {
                beta = beta + ((bytes[addr] & 0xFF) << (8 * addr));
            }
            return beta;
        }

        /// <summary>
        /// A clear PRESENT bit wins over INVERTED. Otherwise INVERTED selects ALL_INVERTED, and
        /// without it NON_INVERTED.
        /// </summary>
        public EndstopType getInvertedEndstops()
        {
            checkEEPROM();
            Byte flags = readFromEEPROM(MightyBoard5XEEPROM.ENDSTOP_INVERSION, 1)[0];
            if ((flags & (Byte)EndstopInvertedFlags.PRESENT) == 0)
            {
                return EndstopType.NOT_PRESENT;
            }
            else if ((flags & (Byte)EndstopInvertedFlags.INVERTED) != 0)
            {
                return EndstopType.ALL_INVERTED;
            }
            return EndstopType.NON_INVERTED;
        }

        /// <summary>
        /// Writes the enum's numeric value as the raw byte, so a round trip through
        /// getInvertedEndstops works only when those values carry the flag bits it tests.
        /// </summary>
        public void setInvertedEndstops(EndstopType endstops)
        {
            Byte[] data = new Byte[1];
            data[0] = (Byte)endstops;
            writeToEEPROM(MightyBoard5XEEPROM.ENDSTOP_INVERSION, data);
        }

        /// <summary>
        /// Reads a 16-bit word for the tool and returns 16516 when it reads 0xFFFF. Bit 0 is the
        /// motor swap, and bits 2-3, 4-5 and 6-7 are the heater, HBP and ABP channels: 36 gives
        /// swap false and channels 1, 2 and 0.
        /// </summary>
        public ExtraFeatures getExtraFeatures(int toolIndex)
        {
            Base.logger.severe("extra Feat: " + toolIndex);
            int features = read16FromToolEEPROM(ToolheadEEPROM.FEATURES, 16516, toolIndex);
            ExtraFeatures ef = new ExtraFeatures();
            ef.swapMotorController = (features & 1) != 0;
            ef.heaterChannel = ((features >> 2) & 3);
            ef.hbpChannel = ((features >> 4) & 3);
            ef.abpChannel = ((features >> 6) & 3);

            return ef;
        }

        /// <summary>
        /// Packs the same bit layout on top of a base value of 16384 and writes it to the current
        /// tool's FEATURES offset. A channel above 3 spills into the next field's bits: heater 4
        /// sets bit 4, the HBP field.
        /// </summary>
        public void setExtraFeatures(ExtraFeatures features)
        {
            int bits = 16384;
            if (features.swapMotorController)
            {
                bits |= 1;
            }
            bits |= (features.heaterChannel << 2);
            bits |= (features.hbpChannel << 4);
            bits |= (features.abpChannel << 6);

            writeToToolEEPROM(ToolheadEEPROM.FEATURES, intToLE(bits, 2));
        }

        /// <summary>
        /// Uses the same EEPROM byte as the endstop settings, so setEstopConfig and
        /// setInvertedEndstops overwrite each other.
        /// </summary>
        public EstopType getEstopConfig()
        {
            checkEEPROM();

            byte[] eCfg = readFromEEPROM(MightyBoard5XEEPROM.ENDSTOP_INVERSION, 1);

            return (EstopType)eCfg[0];
        }

        public void setEstopConfig(EstopType estop)
        {
            byte[] eCfg = new byte[1];

            eCfg[0] = (byte)estop;

            writeToEEPROM(MightyBoard5XEEPROM.ENDSTOP_INVERSION, eCfg);
        }

        public int toolCountOnboard()
        {
            return getToolheadCount();
        }

        /// <summary>
        /// Always re-reads the count. A failed read leaves the previous value, -1 at first, which
        /// then reports a mismatch.
        /// </summary>
        public bool verifyToolCount()
        {
            readToolheadCount();
            if (mtoolCountOnboard == machine.getTools().Count)
            {
                return true;
            }
            return false;
        }

        public bool canVerifyMachine()
        {
            return true;
        }

        /// <summary>
        /// Sends nothing and always returns false.
        /// </summary>
        public bool setConnectedToolIndex(int index)
        {
            byte[] d = new byte[1];
            d[0] = (byte)index;
            Base.logger.severe("setConnectedToolIndex not supported in MightyBoard");
            return false;
        }

        protected void writeToToolEEPROM(int offset, byte[] data)
        {
            writeToToolEEPROM(offset, data, machine.CurrentTool);
        }

        /// <summary>
        /// Splits data into 11-byte packets by recursion: 25 bytes go out as 11 at offset, 11 at
        /// offset + 11, and the last 3 at offset + 22. Tool 1 uses T1_DATA_BASE and every other
        /// index uses T0_DATA_BASE. Each packet is sent as a query and its reply only goes to
        /// printDebug.
        /// </summary>
        protected void writeToToolEEPROM(int offset, byte[] data, int toolIndex)
        {
            int maxWrite = 11;
            if (data.Length > maxWrite)
            {
                // we need to make subsequent calls to write the data
                byte[] currentWrite = new byte[maxWrite];
                byte[] nextWrite = new byte[(data.Length - maxWrite)];
                Array.Copy(data, 0, currentWrite, 0, maxWrite);
                Array.Copy(data, maxWrite, nextWrite, 0, (data.Length - maxWrite));
                writeToToolEEPROM(offset, currentWrite, toolIndex);
                offset += maxWrite;
                data = nextWrite;
                while (data.Length > maxWrite)
                {
                    currentWrite = new byte[maxWrite];
                    nextWrite = new byte[(data.Length - maxWrite)];
                    Array.Copy(data, 0, currentWrite, 0, maxWrite);
                    Array.Copy(data, maxWrite, nextWrite, 0, (data.Length - maxWrite));
                    writeToToolEEPROM(offset, currentWrite, toolIndex);
                    offset += maxWrite;
                    data = nextWrite;
                }
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.WRITE_TO_EEPROM);
            pb.add16((toolIndex == 1 ? MightyBoard5XEEPROM.T1_DATA_BASE : MightyBoard5XEEPROM.T0_DATA_BASE) + offset);
            pb.add8(data.Length); //length of input data (up to ~11 bytes)

            foreach (byte datum in data)
            {
                pb.add8(datum);
            }

            runQuery(pb.getPacket()).printDebug();
        }

        /// <summary>
        /// Tool 0 reads from T0_DATA_BASE and tool 1 from T1_DATA_BASE. Any other index uses offset
        /// as an absolute address. The payload is copied from index 1, at most len bytes, and a
        /// non-OK reply returns null.
        /// </summary>
        protected byte[] readFromToolEEPROM(int offset, int len, int toolIndex)
        {
            int offsetBase = 0;
            if (toolIndex == 0)
            {
                offsetBase = MightyBoard5XEEPROM.T0_DATA_BASE;
            }
            else if (toolIndex == 1)
            {
                offsetBase = MightyBoard5XEEPROM.T1_DATA_BASE;
            }

            offset = offsetBase + offset;

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.READ_FROM_EEPROM);
            pb.add16(offset);
            pb.add8(len);
            PacketResponse pr = runQuery(pb.getPacket());

            if (pr.isOK())
            {
                int min = Math.Min(pr.getPayload().Length - 1, len);
                byte[] data = new byte[min];
                Array.Copy(pr.getPayload(), 1, data, 0, min);
                return data;
            }

            return null;
        }

        /// <summary>
        /// Enables every tool axis of the machine through ENABLE_AXES, not only the chosen tool's,
        /// then marks the tool's motor on in the model.
        /// </summary>
        override public  void enableMotor(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            ToolModel cur = machine.getTool(toolhead);
            enableAxes(machine.getToolAxes());
            cur.enableMotor();
        }

        override public  void disableMotor(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            ToolModel cur = machine.getTool(toolhead);
            disableAxes(machine.getToolAxes());
            cur.disableMotor();
        }

        /// <summary>
        /// Counts as enabled only when the stored byte is exactly 1.
        /// </summary>
        public bool getCoolingFanEnabled(int toolIndex)
        {
            Base.logger.severe("getCoolingFanEnable: " + toolIndex);
            return (readFromToolEEPROM(ToolheadEEPROM.COOLING_FAN_SETTINGS, 1, toolIndex)[0] == 1);
        }

        /// <summary>
        /// Same little-endian assembly as getBeta, with the address picked by which.
        /// </summary>
        public int getR0(int which, int toolIndex)
        {
            Base.logger.severe("getR0: " + toolIndex);
            Byte[] bytes = readFromEEPROM(MightyBoard5XEEPROM.ECThermistorOffsets.r0(which), 4);
            int r0 = 0;
            for (int addr = 0; addr < 4; addr++)
            {
                r0 = r0 + ((bytes[addr] & 0xFF) << (8 * addr));
            }

            return r0;
        }

        /// <summary>
        /// Same little-endian assembly as getBeta, with the address picked by which.
        /// </summary>
        public int getT0(int which, int toolIndex)
        {
            Base.logger.severe("getT0: " + toolIndex);
            Byte[] bytes = readFromEEPROM(MightyBoard5XEEPROM.ECThermistorOffsets.t0(which), 4);
            int t0 = 0;
            for (int addr = 0; addr < 4; addr++)
            {
                t0 = t0 + ((bytes[addr] & 0xFF) << (8 * addr));
            }

            return t0;
        }

        protected int read16FromToolEEPROM(int offset, int defaultValue)
        {
            return read16FromToolEEPROM(offset, defaultValue, machine.CurrentTool);
        }

        /// <summary>
        /// Little-endian: (0x2C, 0x01) gives 300. A word of 0xFFFF, as an erased cell reads,
        /// returns the caller's default.
        /// </summary>
        protected int read16FromToolEEPROM(int offset, int defaultValue, int toolIndex)
        {
            byte[] bytes = readFromToolEEPROM(offset, 2, toolIndex);
            int value = bytes[0] & 0xff;
            Base.logger.severe("val " + value + " & " + (bytes[1] & 0xff));
            value += (bytes[1] & 0xff) << 8;
            if (value == 0xffff)
            {
                Base.logger.fine("ERROR: Eeprom val at " + offset + " is 0xFFFF");
                return defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Falls back to 300, 5, 500 and 300 ms for any word that reads 0xFFFF.
        /// </summary>
        public BackoffParameters getBackoffParameters(int toolIndex)
        {
            BackoffParameters bop = new BackoffParameters();
            Base.logger.severe("backoff Forward: " + toolIndex);
            bop.forwardMs = read16FromToolEEPROM(ToolheadEEPROM.BACKOFF_FORWARD_TIME, 300, toolIndex);
            Base.logger.severe("backoff sop: " + toolIndex);
            bop.stopMs = read16FromToolEEPROM(ToolheadEEPROM.BACKOFF_STOP_TIME, 5, toolIndex);
            Base.logger.severe("backoff reverse: " + toolIndex);
            bop.reverseMs = read16FromToolEEPROM(ToolheadEEPROM.BACKOFF_REVERSE_TIME, 500, toolIndex);
            Base.logger.severe("backoff trigger: " + toolIndex);
            bop.triggerMs = read16FromToolEEPROM(ToolheadEEPROM.BACKOFF_TRIGGER_TIME, 300, toolIndex);

            return bop;
        }
        /// <summary>
        /// Writes each value as two little-endian bytes, matching read16FromToolEEPROM.
        /// </summary>
        public void setBackoffParameters(BackoffParameters bp, int toolIndex)
        {
            writeToToolEEPROM(ToolheadEEPROM.BACKOFF_FORWARD_TIME, intToLE(bp.forwardMs, 2), toolIndex);
            writeToToolEEPROM(ToolheadEEPROM.BACKOFF_STOP_TIME, intToLE(bp.stopMs, 2), toolIndex);
            writeToToolEEPROM(ToolheadEEPROM.BACKOFF_REVERSE_TIME, intToLE(bp.reverseMs, 2), toolIndex);
            writeToToolEEPROM(ToolheadEEPROM.BACKOFF_TRIGGER_TIME, intToLE(bp.triggerMs, 2), toolIndex);
        }
        /// <summary>
        /// Reads from the main EEPROM at T0_DATA_BASE, or T1_DATA_BASE for tool 1, plus the term
        /// offset, and decodes each term as 8.8 fixed point.
        /// </summary>
        public PIDParameters getPIDParameters(int which, int toolIndex)
        {
            PIDParameters pp = new PIDParameters();
            int extruderBase = MightyBoard5XEEPROM.T0_DATA_BASE;

            if (toolIndex == 1)
            {
                extruderBase = MightyBoard5XEEPROM.T1_DATA_BASE;
            }
            Base.logger.finest("pid p: " + toolIndex);
            Byte[] bytes = readFromEEPROM(extruderBase + (int)ExtruderPIDTermOffsets.P_TERM_OFFSET, 2);
            pp.p = byte16LEToFloat(bytes);
            Base.logger.finest("pid i: " + toolIndex);
            bytes = readFromEEPROM(extruderBase + (int)ExtruderPIDTermOffsets.I_TERM_OFFSET, 2);
            pp.i = byte16LEToFloat(bytes);
            Base.logger.finest("pid d: " + toolIndex);
            bytes = readFromEEPROM(extruderBase + (int)ExtruderPIDTermOffsets.D_TERM_OFFSET, 2);
            pp.d = byte16LEToFloat(bytes);

            return pp;
        }

        /// <summary>
        /// Stores each term as 8.8 fixed point through floatToLE: p = 7.0 is written as (7, 0).
        /// </summary>
        public void setPIDParameters(int which, PIDParameters pp, int toolIndex)
        {
            int extruderBase = MightyBoard5XEEPROM.T0_DATA_BASE;

            if (toolIndex == 1)
            {
                extruderBase = MightyBoard5XEEPROM.T1_DATA_BASE;
            }
            writeToEEPROM(extruderBase + (int)ExtruderPIDTermOffsets.P_TERM_OFFSET, floatToLE(pp.p));
            writeToEEPROM(extruderBase + (int)ExtruderPIDTermOffsets.I_TERM_OFFSET, floatToLE(pp.i));
            writeToEEPROM(extruderBase + (int)ExtruderPIDTermOffsets.D_TERM_OFFSET, floatToLE(pp.d));
        }

        /// <summary>
        /// Two 0xFF bytes return the default. Otherwise the value is 8.8 fixed point: (3, 64) gives
        /// 3.25.
        /// </summary>
        private float readFloat16FromToolEEPROM(int offset, float defaultValue, int toolIndex)
        {
            byte[] bytes = readFromToolEEPROM(offset, 2, toolIndex);
            Base.logger.finest("val " + (bytes[0] & 0xff) + " & " + (bytes[1] & 0xff));

            if (bytes[0] == 0xff && bytes[1] == 0xff)
            {
                Base.logger.fine("ERROR: Eeprom  float 16 val at " + offset + " is 0xFFFF");
                return defaultValue;
            }

            return byteToInt(bytes[0]) + byteToInt(bytes[1]) / 256.0f;
        }

        private int byteToInt(byte b)
        {
            return b & 0xFF;
        }

        /// <summary>
        /// Signed little-endian: (0x40, 0x42, 0x0F, 0x00) gives 1,000,000, and a top byte of 0x80
        /// or more gives a negative value. A failed or short read returns 0.
        /// </summary>
        private int read32FromEEPROM(int offset)
        {
            int v = 0;
            byte[] bytes = readFromEEPROM(offset, 4);
            if (bytes == null || bytes.Length < 4)
            {
                Base.logger.severe("invalid read from read32FromEEPROM at " + offset);
                return v;
            }
            for (int addr = 0; addr < 4; addr++)
            {
                v = v + ((bytes[addr] & 0xFF) << (8 * addr));
            }
            return v;
        }

        /// <summary>
        /// Writes the low byte first; the arithmetic shift keeps negative values in two's
        /// complement.
        /// </summary>
        private void write32ToEEPROM32(int offset, int value)
        {
            byte[] data = new byte[4];
            for (int addr = 0; addr < 4; addr++)
            {
                data[addr] = ((byte)(value & 0xFF));
                value = value >> 8;
            }
            writeToEEPROM(offset, data);
        }

        /// <summary>
        /// Unsigned little-endian, 0 to 65535. A failed or short read returns 0.
        /// </summary>
        private int read16FromEEPROM(int offset)
        {
            int v = 0;
            byte[] bytes = readFromEEPROM(offset, 2);
            if (bytes == null || bytes.Length < 2)
            {
                Base.logger.severe("invalid read from read16FromEEPROM at " + offset);
                return v;
            }
            for (int addr = 0; addr < 2; addr++)
            {
                v = v + ((bytes[addr] & 0xFF) << (8 * addr));
            }
            return v;
        }

        /// <summary>
        /// Keeps only the low 16 bits: 70000 (0x11170) is stored as 0x70, 0x11 and reads back as
        /// 4464.
        /// </summary>
        private void write16ToEEPROM(int offset, int value)
        {
            byte[] data = new byte[2];
            for (int addr = 0; addr < 2; addr++)
            {
                data[addr] = ((byte)(value & 0xFF));
                value = value >> 8;
            }
            writeToEEPROM(offset, data);
        }

        public void resetSettingsToFactory()
        {
            //for backward compatability with pre 5.6 - this hack will SOMETIMES atleast get factory settings
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.LEGACY_RESET_TO_FACTORY);
            // Sends fixed argument bytes. The cached machine name and tool count are then cleared
            // so that both are read again afterwards.
            pb.add8((byte)255);
            pb.add8(33);
            runCommand(pb.getPacket());
            botName = null;
            mtoolCountOnboard = -1;
        }
        public void resetToolToFactory(int toolIndex)
        {
            //noop on mightboard
        }

        /// <summary>
        /// Writes 0xFF over EEPROM offsets 0 to 511 in 32 packets of 16 bytes.
        /// </summary>
        public void resetSettingsToBlank()
        {
            Base.logger.finer("resetting to Blank in Sanguino3G");
            byte[] data = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                data[i] = (byte)0xFF;
            }
            for (int j = 0; j < 512; j += 16)
            {
                writeToEEPROM(j, data);
            }
        }

        /// <summary>
        /// Same packing as setExtraFeatures, but written to the EXTRA_FEATURES offset of the given
        /// tool instead of FEATURES on the current tool.
        /// </summary>
        public void setExtraFeatures(ExtraFeatures features, int toolIndex)
        {
            int bits = 16384;
            if (features.swapMotorController)
            {
                bits |= 1;
            }
            bits |= (features.heaterChannel << 2);
            bits |= (features.hbpChannel << 4);
            bits |= (features.abpChannel << 6);

            writeToToolEEPROM(ToolheadEEPROM.EXTRA_FEATURES, intToLE(bits, 2), toolIndex);
        }

        /// <summary>
        /// Stores the 16-bit setpoint in the model and returns the model's value, not the raw
        /// reply.
        /// </summary>
        public double getPlatformTemperatureSetting(int toolhead)
        {
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_QUERY);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.GET_PLATFORM_SP);
            int targetTemp = runQuery(pb.getPacket()).get16();
            machine.getTool(toolhead).PlatformTargetTemperature = targetTemp;
            return machine.getTool(toolhead).PlatformTargetTemperature;
        }

        /// <summary>
        /// Splits the message into segments of up to 20 characters. options is never cleared, so
        /// every segment after the first carries APPEND, and only the last gets LAST and, when
        /// asked, WAIT_FOR_BUTTON. For 45 characters consumed 20 at a time, the segments start at
        /// 0, 20 and 40. An empty message sends nothing.
        /// </summary>
        public void displayMessage(double seconds, String message, bool buttonWait)
        {
            byte options = 0;
            int maxSegmentSize = 20;
            for (int messageIndex = 0; messageIndex < message.Length; )
            {
                PacketBuilder pb = new PacketBuilder((byte)HostCommands.DISPLAY_MESSAGE);

                if ((messageIndex + maxSegmentSize) >= message.Length)
                {
                    options |= (byte)DisplayMessageOptions.LAST_MESSAGE;

                    if (buttonWait)
                    {
                        options |= (byte)DisplayMessageOptions.WAIT_FOR_BUTTON;
                    }
                }

                if (messageIndex > 0)
                {
                    options |= (byte)DisplayMessageOptions.APPEND_TO_MESSAGE;
                }

                pb.add8(options);
                pb.add8(0);
                pb.add8(0);
                // Seconds go out as one byte with the fraction dropped.
                pb.add8((int)seconds);

                // Advances by however many characters addString reports it consumed, so the loop
                // does not depend on each segment being exactly 20.
                messageIndex += pb.addString(message.Substring(messageIndex), maxSegmentSize);

                runCommand(pb.getPacket());
            }
        }

        /// <summary>
        /// Records the name in buildingFileName and sends the step count followed by at most 25
        /// characters of the name. The ref argument is not changed.
        /// </summary>
        public void sendBuildStartNotification(ref string buildName, int stepCount)
        {
            buildingFileName = buildName;
            int maxSegmentSize = 25;

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.STORE_HOST_ACTION);
            pb.add32(stepCount);
            pb.addString(buildingFileName, maxSegmentSize);

            runCommand(pb.getPacket());
        }

        public void sendBuildEndNotification(int endCode)
        {
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.SEND_HOST_NOTIFICATION);
            pb.add8(endCode);
            runCommand(pb.getPacket());
        }

        /// <summary>
        /// Sends RECALL_HOST_ACTION with fixed bytes; the axes list does not enter the packet.
        /// </summary>
        public override void RestoreOffset(List<AxisId> axes)
        {
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.RECALL_HOST_ACTION);
            pb.add8(0);
            pb.add8(255);

            runCommand(pb.getPacket());
        }

        /// <summary>
        /// The percentage goes out as one byte, followed by a fixed 255.
        /// </summary>
        public void updateBuildPercent(int percentDone)
        {
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.UPDATE_BUILD_PROGRESS);
            pb.add8(percentDone);
            pb.add8(255);

            runCommand(pb.getPacket());
        }

        public void playSong(int songId)
        {
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.PLAY_SONG);
            pb.add8(songId);

            runCommand(pb.getPacket());
        }

        /// <summary>
        /// The first byte is always 255, the timeout is 16-bit whole seconds, and bit 0 of the flag
        /// byte holds resetOnTimeout. buttonMask is not part of the packet.
        /// </summary>
        public void userPause(double seconds, bool resetOnTimeout, int buttonMask)
        {
            int flags = (resetOnTimeout) ? 1 : 0;
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.USER_INPUT);
            pb.add8((byte)255);
            pb.add16((int)seconds);
            pb.add8((byte)flags);

            runCommand(pb.getPacket());
        }

        public double getTemperatureSetting(int toolhead)
        {
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_QUERY);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.GET_SP);
            int targetTemp = runQuery(pb.getPacket()).get16();
            machine.getTool(toolhead).TargetTemperature = targetTemp;
            return machine.getTool(toolhead).TargetTemperature;
        }

        public Version getToolVersion()
        {
            return toolVersion;
        }
        /// <summary>
        /// Changes only the model value; no packet is sent.
        /// </summary>
        public override void setMotorRPM(double rpm, int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }
            machine.getTool(toolhead).MotorSpeedRPM = rpm;
        }

        /// <summary>
        /// Selects the tool first, then waits for it only when it has a positive target
        /// temperature. If several tools have a heated platform with a positive target, the last
        /// one in the tool list is the one waited for.
        /// </summary>
        public override void requestToolChange(int toolhead, Int32 timeout)
        {
            selectTool(toolhead);
            Base.logger.fine("Waiting for tool #" + toolhead);

            if (machine.getTool(toolhead).TargetTemperature > 0)
            {
                double targetTemp = machine.getTool(toolhead).TargetTemperature;

                PacketBuilder pb = new PacketBuilder((byte)HostCommands.WAIT_FOR_TOOL);
                pb.add8((byte)toolhead);
                pb.add16(100);
                pb.add16(timeout);
                runCommand(pb.getPacket());
            }
            bool hasOtherPlatform = false;
            int activePlatform = -1;
            foreach (ToolModel tool in machine.getTools())
            {
                if (tool.hasHeatedPlatform)
                {
                    if (tool.PlatformTargetTemperature > 0)
                    {
                        activePlatform = tool.Index;
                        hasOtherPlatform = true;
                    }
                }
            }
            if (hasOtherPlatform && activePlatform > -1)
            {

                //wait for platform
                PacketBuilder pbPlat = new PacketBuilder((byte)HostCommands.PLATFORM_RESET);
                pbPlat.add8((byte)activePlatform);
                pbPlat.add16(100);
                pbPlat.add16(timeout);
                runCommand(pbPlat.getPacket());
            }
        }

        public string getMachineType()
        {
            return "MightyBoard";
        }

        /// <summary>
        /// A failed or empty read keeps the previous cached value.
        /// </summary>
        public void readToolheadCount()
        {
            Byte[] onData = readFromEEPROM(MightyBoard5XEEPROM.TOOL_COUNT, 1);
            if (onData == null || onData.Length == 0)
            {
                return;
            }
            mtoolCountOnboard = onData[0];
        }

        public int getToolheadCount()
        {
            if (mtoolCountOnboard == -1)
            {
                readToolheadCount();
            }
            return mtoolCountOnboard;
        }

        public bool hasToolCountOnboard()
        {
            return true;
        }

        /// <summary>
        /// Only 1 and 2 are written as given; any other value writes 0. The cache is reset so the
        /// next getToolheadCount reads EEPROM.
        /// </summary>
        public void setToolCountOnboard(int i)
        {
            Byte[] onData = new Byte[1];
            if (i == 1 || i == 2)
            {
                onData[0] = (Byte)i;
            }
            writeToEEPROM(MightyBoard5XEEPROM.TOOL_COUNT, onData);
            mtoolCountOnboard = -1;
        }


        /// <summary>
        /// Returns the first offset system for any index, and the three setters below do nothing.
        /// </summary>
        public override Point3d getOffset(int i)
        {
            return offsets[0];
        }

        public override void setOffsetX(int offsetSystemNum, double j)
        {

        }

        public override void setOffsetY(int offsetSystemNum, double j)
        {

        }

        public override void setOffsetZ(int offsetSystemNum, double j)
        {

        }


        /// <summary>
        /// Any nonzero byte counts as present.
        /// </summary>
        public bool hasHbp()
        {
            Byte hbpPresent = readFromEEPROM(MightyBoard6X2EEPROM.HBP_PRESENT, 1)[0];
            if (hbpPresent > 0)
            {
                return true;
            }
            return false;
        }

        public Byte currentHbpSetting()
        {
            return readFromEEPROM(MightyBoard6X2EEPROM.HBP_PRESENT, 1)[0];
        }

        /// <summary>
        /// intToLE(1) yields four bytes (1, 0, 0, 0), so HBP_PRESENT and the three bytes after it
        /// are written.
        /// </summary>
        public void setHbpSetting(bool on_off)
        {
            if (on_off)
            {
                writeToEEPROM(MightyBoard6X2EEPROM.HBP_PRESENT, intToLE(1));
            }
            else
            {
                writeToEEPROM(MightyBoard6X2EEPROM.HBP_PRESENT, intToLE(0));
            }
        }

        /// <summary>
        /// Returns a long so that values of 2^31 and above stay positive: four 0xFF bytes give
        /// 4294967295. A failed read returns 0.
        /// </summary>
        private long readUInt32FromEEPROM(int offset)
        {
            byte[] bytes = readFromEEPROM(offset, 4);
            if ((bytes == null) || (bytes.Length < 4))
            {
                return 0;
            }
            return (((((bytes[0]) & 0xFFL)
                            + (((bytes[1]) & 0xFFL) << 8))
                            + (((bytes[2]) & 0xFFL) << 16))
                            + (((bytes[3]) & 0xFFL) << 24));
        }

        /// <summary>
        /// Values above 4294967295 become -1, which writes four 0xFF bytes, and values of 0 or less
        /// write 0. 3,000,000,000 becomes the int -1,294,967,296, whose bytes read back as
        /// 3,000,000,000.
        /// </summary>
        private void writeUInt32ToEEPROM(int offset, long value)
        {
            int trunc;
            if (value > 4294967295L)
            {
                trunc = -1;
            }
            else if (value > 0)
            {
                trunc = (int)(0xFFFFFFFF & value);
            }
            else
            {
                trunc = 0;
            }
            write32ToEEPROM32(offset, trunc);
        }

        /// <summary>
        /// The low 7 bits plus 128 for the top bit give the byte's unsigned value: 0xC8 gives 72 +
        /// 128 = 200.
        /// </summary>
        private int getUInt8EEPROM(int offset)
        {
            Byte[] bytes = readFromEEPROM(offset, 1);
            return ((int)((bytes[0]) & 0x7f)
                + (((bytes[0]) & 0x80) != 0 ? 128 : 0));
        }

        /// <summary>
        /// Values above 255 are written as 255. Negative values keep their low byte, so -1 also
        /// becomes 255.
        /// </summary>
        private void setUInt8EEPROM(int offset, int val)
        {
            Byte[] buffer = new Byte[1];

            if (val > 0xFF)
            {
                val = 0xFF;
            }
            buffer[0] = (Byte)(0xFF & val);

            writeToEEPROM(offset, buffer);
        }

        private long getUInt32EEPROM(int offset)
        {
            return readUInt32FromEEPROM(offset);
        }

        private void setUInt32EEPROM(int offset, long val)
        {
            writeUInt32ToEEPROM(offset, val);
        }


        /// <summary>
        /// Per-axis tables are 16-bit entries at a 2-byte stride in X, Y, Z, A, B order, offsets 0
        /// to 8. The three flags are single unsigned bytes, and any other parameter returns 0.
        /// </summary>
        public int getEEPROMParamInt(EEPROMParams param)
        {
            switch (param) {
                case EEPROMParams.ACCEL_EXTRUDER_DEPRIME_A:
                    return read16FromEEPROM(MightyBoard6X2EEPROM.EXTRUDER_DEPRIME_STEPS);
                case EEPROMParams.ACCEL_EXTRUDER_DEPRIME_B:
                    return read16FromEEPROM(MightyBoard6X2EEPROM.EXTRUDER_DEPRIME_STEPS + 2);
                case EEPROMParams.ACCEL_MAX_ACCELERATION_A:
                    return read16FromEEPROM(MightyBoard6X2EEPROM.MAX_ACCELERATION_AXIS + 6);
                case EEPROMParams.ACCEL_MAX_ACCELERATION_B:
                    return read16FromEEPROM(MightyBoard6X2EEPROM.MAX_ACCELERATION_AXIS + 8);
                case EEPROMParams.ACCEL_MAX_ACCELERATION_X:
                    return read16FromEEPROM(MightyBoard6X2EEPROM.MAX_ACCELERATION_AXIS);
                case EEPROMParams.ACCEL_MAX_ACCELERATION_Y:
                    return read16FromEEPROM(MightyBoard6X2EEPROM.MAX_ACCELERATION_AXIS + 2);
                case EEPROMParams.ACCEL_MAX_ACCELERATION_Z:
                    return read16FromEEPROM(MightyBoard6X2EEPROM.MAX_ACCELERATION_AXIS + 4);
                case EEPROMParams.ACCEL_MAX_EXTRUDER_NORM:
                    return read16FromEEPROM(MightyBoard6X2EEPROM.MAX_ACCELERATION_NORMAL_MOVE);
                case EEPROMParams.ACCEL_MAX_EXTRUDER_RETRACT:
                    return read16FromEEPROM(MightyBoard6X2EEPROM.MAX_ACCELERATION_EXTRUDER_MOVE);
                case EEPROMParams.ACCEL_MAX_SPEED_CHANGE_A:
                    return read16FromEEPROM(MightyBoard6X2EEPROM.MAX_SPEED_CHANGE + 6);
                case EEPROMParams.ACCEL_MAX_SPEED_CHANGE_B:
                    return read16FromEEPROM(MightyBoard6X2EEPROM.MAX_SPEED_CHANGE + 8);
                case EEPROMParams.ACCEL_MAX_SPEED_CHANGE_X:
                    return read16FromEEPROM(MightyBoard6X2EEPROM.MAX_SPEED_CHANGE);
                case EEPROMParams.ACCEL_MAX_SPEED_CHANGE_Y:
                    return read16FromEEPROM(MightyBoard6X2EEPROM.MAX_SPEED_CHANGE + 2);
                case EEPROMParams.ACCEL_MAX_SPEED_CHANGE_Z:
                    return read16FromEEPROM(MightyBoard6X2EEPROM.MAX_SPEED_CHANGE + 4);

                case EEPROMParams.ACCEL_SLOWDOWN_FLAG:
                    return getUInt8EEPROM(MightyBoard6X2EEPROM.SLOWDOWN_FLAG);

                case EEPROMParams.PREHEAT_DURING_PAUSE:
                    return getUInt8EEPROM(MightyBoard6X2EEPROM.HEAT_DURING_PAUSE);

                case EEPROMParams.OVERRIDE_GCODE_TEMP:
                    return getUInt8EEPROM(MightyBoard6X2EEPROM.OVERRIDE_GCODE_TEMP);
            }

            return 0;
        }

        /// <summary>
        /// Returns 0 for every parameter.
        /// </summary>
        public long getEEPROMParamUInt(EEPROMParams param)
        {
            return 0;
        }

        /// <summary>
        /// Advance factors are stored as unsigned integers times 100000: 75000 reads as 0.75. Other
        /// parameters return 0.0.
        /// </summary>
        public double getEEPROMParamFloat(EEPROMParams param)
        {
            switch (param)
            {
                case EEPROMParams.ACCEL_ADVANCE_K:
                    return getUInt32EEPROM(MightyBoard6X2EEPROM.JKN_ADVANCE_K) / 100000.0;
                case EEPROMParams.ACCEL_ADVANCE_K2:
                    return getUInt32EEPROM(MightyBoard6X2EEPROM.JKN_ADVANCE_K2) / 100000.0;
            }

            return 0.0;
        }

        /// <summary>
        /// Negative input is clamped to 0 first. 16-bit entries keep only the low 16 bits, and flag
        /// parameters are normalized so any nonzero value stores 1. Unmatched parameters are logged
        /// and nothing is written.
        /// </summary>
        public void setEEPROMParam(EEPROMParams param, int val)
        {
            if (val < 0)
            {
                val = 0;
            }

            switch (param)
            {
                case EEPROMParams.ACCEL_EXTRUDER_DEPRIME_A:
                    write16ToEEPROM(MightyBoard6X2EEPROM.EXTRUDER_DEPRIME_STEPS, val);
                    break;
                case EEPROMParams.ACCEL_EXTRUDER_DEPRIME_B:
                    write16ToEEPROM(MightyBoard6X2EEPROM.EXTRUDER_DEPRIME_STEPS + 2, val);
                    break;
                case EEPROMParams.ACCEL_MAX_ACCELERATION_A:
                    write16ToEEPROM(MightyBoard6X2EEPROM.MAX_ACCELERATION_AXIS + 6, val);
                    break;
                case EEPROMParams.ACCEL_MAX_ACCELERATION_B:
                    write16ToEEPROM(MightyBoard6X2EEPROM.MAX_ACCELERATION_AXIS + 8, val);
                    break;
                case EEPROMParams.ACCEL_MAX_ACCELERATION_X:
                    write16ToEEPROM(MightyBoard6X2EEPROM.MAX_ACCELERATION_AXIS, val);
                    break;
                case EEPROMParams.ACCEL_MAX_ACCELERATION_Y:
                    write16ToEEPROM(MightyBoard6X2EEPROM.MAX_ACCELERATION_AXIS + 2, val);
                    break;
                case EEPROMParams.ACCEL_MAX_ACCELERATION_Z:
                    write16ToEEPROM(MightyBoard6X2EEPROM.MAX_ACCELERATION_AXIS + 4, val);
                    break;
                case EEPROMParams.ACCEL_MAX_EXTRUDER_NORM:
                    write16ToEEPROM(MightyBoard6X2EEPROM.MAX_ACCELERATION_NORMAL_MOVE, val);
                    break;
                case EEPROMParams.ACCEL_MAX_EXTRUDER_RETRACT:
                    write16ToEEPROM(MightyBoard6X2EEPROM.MAX_ACCELERATION_EXTRUDER_MOVE, val);
                    break;
                case EEPROMParams.ACCEL_MAX_SPEED_CHANGE_A:
                    write16ToEEPROM(MightyBoard6X2EEPROM.MAX_SPEED_CHANGE + 6, val);
                    break;
                case EEPROMParams.ACCEL_MAX_SPEED_CHANGE_B:
                    write16ToEEPROM(MightyBoard6X2EEPROM.MAX_SPEED_CHANGE + 8, val);
                    break;
                case EEPROMParams.ACCEL_MAX_SPEED_CHANGE_X:
                    write16ToEEPROM(MightyBoard6X2EEPROM.MAX_SPEED_CHANGE, val);
                    break;
                case EEPROMParams.ACCEL_MAX_SPEED_CHANGE_Y:
                    write16ToEEPROM(MightyBoard6X2EEPROM.MAX_SPEED_CHANGE + 2, val);
                    break;
                case EEPROMParams.ACCEL_MAX_SPEED_CHANGE_Z:
                    write16ToEEPROM(MightyBoard6X2EEPROM.MAX_SPEED_CHANGE + 4, val);
                    break;

                case EEPROMParams.ACCEL_SLOWDOWN_FLAG:
                    int slowdownOffset = MightyBoard6X2EEPROM.SLOWDOWN_FLAG;
                    int slowdownFlag;
                    if (val == 0)
                    {
                        slowdownFlag = 0;
                    }
                    else
                    {
                        slowdownFlag = 1;
                    }
                    setUInt8EEPROM(slowdownOffset, slowdownFlag);
                    break;

                case EEPROMParams.PREHEAT_DURING_PAUSE:
                    int preheatOffset = MightyBoard6X2EEPROM.HEAT_DURING_PAUSE;
                    int preheatFlag;
                    if (val == 0)
                    {
                        preheatFlag = 0;
                    }
                    else
                    {
                        preheatFlag = 1;
                    }
                    setUInt8EEPROM(preheatOffset, preheatFlag);
                    break;

                case EEPROMParams.OVERRIDE_GCODE_TEMP:
                    int overrideOffset = MightyBoard6X2EEPROM.OVERRIDE_GCODE_TEMP;
                    int overrideFlag;
                    if (val == 0)
                    {
                        overrideFlag = 0;
                    }
                    else
                    {
                        overrideFlag = 1;
                    }
                    setUInt8EEPROM(overrideOffset, overrideFlag);
                    break;


                default:
                    Base.logger.log("setEEPROMParam(" + param.ToString() + ", " + val + ") call failed");
                    break;
            }
        }

        /// <summary>
        /// Clamps negative input and then only logs; nothing is written for any parameter.
        /// </summary>
        public void setEEPROMParam(EEPROMParams param, long val)
        {
            if (val < 0)
            {
                val = 0;
            }
            Base.logger.log("setEEPROMParam(" + param.ToString() + ", " + val + ") call failed");
        }

        /// <summary>
        /// Advance factors are multiplied by 100000 and truncated: 0.000123 stores 12 and reads
        /// back as 0.00012.
        /// </summary>
        public void setEEPROMParam(EEPROMParams param, double val)
        {
            if (val < 0)
            {
                val = 0;
            }

            switch (param)
            {

                case EEPROMParams.ACCEL_ADVANCE_K:
                    setUInt32EEPROM(MightyBoard6X2EEPROM.JKN_ADVANCE_K, (long)(val * 100000));
                    break;

                case EEPROMParams.ACCEL_ADVANCE_K2:
                    setUInt32EEPROM(MightyBoard6X2EEPROM.JKN_ADVANCE_K2, (long)(val * 100000));
                    break;

                default:
                    Base.logger.log("setEEPROMParam(" + param.ToString() + ", " + val + ") call failed");
                    break;
            }
        }
        public int getCoolingFanSetpoint(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            // Falls back to 50 when the stored word reads 0xFFFF.
            return read16FromToolEEPROM(CoolingFanOffsets.COOLING_FAN_SETPOINT_C, 50, toolhead);
        }

        /// <summary>
        /// The enable flag is one byte. The setpoint is written as four little-endian bytes, of
        /// which getCoolingFanSetpoint reads the first two.
        /// </summary>
        public void setCoolingFanParameters(bool enabled, int setpoint, int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            if (enabled)
            {
                writeToToolEEPROM(CoolingFanOffsets.COOLING_FAN_ENABLE, new byte[] { 0x1 }, toolhead);
            }
            else
            {
                writeToToolEEPROM(CoolingFanOffsets.COOLING_FAN_ENABLE, new byte[] { 0x0 }, toolhead);
            }

            writeToToolEEPROM(CoolingFanOffsets.COOLING_FAN_SETPOINT_C, intToLE(setpoint), toolhead);
        }

        override public  void readToolStatus()
        {
            readToolStatus(machine.CurrentTool);
        }

        /// <summary>
        /// Stores the status byte for the given tool, then reads PID state for the current tool,
        /// not the given one. An empty reply returns before either step.
        /// </summary>
        public void readToolStatus(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            PacketBuilder query = new PacketBuilder((byte)HostCommands.TOOL_QUERY);
            query.add8((byte)toolhead);
            query.add8((byte)SlaveCommands.GET_TOOL_STATUS);

            PacketResponse pr = runQuery(query.getPacket());

            if (pr.isEmpty())
            {
                return;
            }

            int toolStatus = pr.get8();
            machine.getTool(toolhead).ToolStatus = toolStatus;

            readToolPIDState();
        }

        /// <summary>
        /// Converts an unsigned 16-bit reading to signed: 65535 becomes -1 and 32768 becomes
        /// -32768.
        /// </summary>
        private int fixSigned(int value)
        {
            if (value >= 32768)
            {
                value -= 65536;
            }

            return value;
        }

        public void readToolPIDState()
        {
            readToolPIDState(machine.CurrentTool);
        }

        /// <summary>
        /// Reads six signed 16-bit values, three for the extruder and three for the platform, and
        /// only logs them.
        /// </summary>
        public void readToolPIDState(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            PacketBuilder query = new PacketBuilder((byte)HostCommands.TOOL_QUERY);
            query.add8((byte)toolhead);
            query.add8((byte)SlaveCommands.GET_PID_STATE);

            PacketResponse pr = runQuery(query.getPacket());

            if (pr.isEmpty())
            {
                return;
            }

            int et_error = fixSigned(pr.get16());
            int et_delta = fixSigned(pr.get16());
            int et_output = fixSigned(pr.get16());

            int bt_error = fixSigned(pr.get16());
            int bt_delta = fixSigned(pr.get16());
            int bt_output = fixSigned(pr.get16());

            Base.logger.fine("Extuder PID State:  error: " + et_error + "  delta: " + et_delta + "  output: " + et_output);
            Base.logger.fine("Platform PID State:  error: " + bt_error + "  delta: " + bt_delta + "  output: " + bt_output);
        }

        public void setServoPos(int index, double degree)
        {
            setServoPos(index, degree, machine.CurrentTool);
        }

        /// <summary>
        /// Index 0 and 1 select servo 1 and 2, and other indices are ignored. Angles are clamped to
        /// 0 to 180 except 255, which passes through. The byte cast drops the fraction, so 90.7 is
        /// sent as 90.
        /// </summary>
        public void setServoPos(int index, double degree, int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            int cmdCode = 0;

            if (index == 0)
            {
                cmdCode = (int)SlaveCommands.SET_SERVO_1_POS;
            }
            else if (index == 1)
            {
                cmdCode = (int)SlaveCommands.SET_SERVO_2_POS;
            }
            else
            {
                Base.logger.severe("Servo index " + index + " not supported, ignoring");
                return;
            }

            if (degree != 255)
            {
                if (degree < 0)
                {
                    degree = 0;
                }
                else if (degree > 180)
                {
                    degree = 180;
                }
            }

            Base.logger.fine("Setting servo " + index + " position to " + degree + " degrees");

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);
            pb.add8((byte)toolhead);
            pb.add8((byte)cmdCode);
            //only send a byte, a 255 is the largest value
            pb.add8((byte)1);
            pb.add8((byte)degree);
            runCommand(pb.getPacket());
        }

        public override void setSpindleRPM(double rpm)
        {
            setSpindleRPM(rpm, machine.CurrentTool);
        }

         /// <summary>
         /// Converts RPM to microseconds per step and rounds: 1000 RPM gives 60000. Results below
         /// 29 are raised to 29. The value goes out as 32 bits after a length byte of 4.
         /// </summary>
         public override void setSpindleRPM(double rpm, int toolhead)
         {
             if (toolhead == -1)
             {
                 toolhead = machine.CurrentTool;
             }

             long usPerStep = (int)Math.Round(60000000 / rpm);
             usPerStep = Math.Max(usPerStep, 29);

             Base.logger.fine("Setting motor 2 speed to " + rpm + " RPM (" + usPerStep + " microseconds)");

             PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);
             pb.add8((byte)toolhead);
             pb.add8((byte)SlaveCommands.SET_MOTOR_2_RPM);
             pb.add8((byte)4);
             pb.add32(usPerStep);
             runCommand(pb.getPacket());

             base.setSpindleRPM(rpm, toolhead);
        }

        public override void setSpindleSpeedPWM(int pwm)
        {
            setSpindleSpeedPWM(pwm, machine.CurrentTool);
        }

        /// <summary>
        /// The byte cast wraps values above 255: 300 is sent as 44.
        /// </summary>
        public override void setSpindleSpeedPWM(int pwm, int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            Base.logger.fine("Setting motor 2 speed to " + pwm + " PWM");

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.SET_MOTOR_2_PWM);
            //only send a byte, a 255 is the largest value
            pb.add8((byte)1);
            pb.add8((byte)pwm);
            runCommand(pb.getPacket());

            base.setSpindleSpeedPWM(pwm, toolhead);
        }

        public override void enableSpindle()
        {
            enableSpindle(machine.CurrentTool);
        }

        /// <summary>
        /// Bit 0 switches the motor on and bit 1 marks clockwise, so a clockwise spindle sends 3
        /// and others send 1.
        /// </summary>
        public override void enableSpindle(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            byte motorControl = 1;

            if (machine.getTool(toolhead).SpindleDirection == ToolModel.MOTOR_CLOCKWISE)
            {
                motorControl += 2;
            }

            Base.logger.fine("Toggling motor 2 w/ flags: " + motorControl);

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.TOGGLE_MOTOR_2);
            //only send a byte, a 255 is the largest value
            pb.add8((byte)1);
            pb.add8(motorControl);
            runCommand(pb.getPacket());

            base.enableSpindle(toolhead);
        }

        public override void disableSpindle()
        {
            disableSpindle(machine.CurrentTool);
        }

        /// <summary>
        /// Keeps the direction bit and clears only the on bit, sending 2 or 0.
        /// </summary>
        public override void disableSpindle(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            byte motorControl = 0;
            if (machine.getTool(toolhead).SpindleDirection == ToolModel.MOTOR_CLOCKWISE)
            {
                motorControl += 2;
            }
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.TOGGLE_MOTOR_2);
            //only send a byte, a 255 is the largest value
            pb.add8((byte)1);
            pb.add8(motorControl);
            runCommand(pb.getPacket());

            base.disableSpindle(toolhead);
        }

        public double getSpindleSpeedRPM()
        {
            return getSpindleSpeedRPM(machine.CurrentTool);
        }

        /// <summary>
        /// Sent through runCommand, so it gets command handling: a buffer-overflow reply throws
        /// RetryException instead of returning a timeout. A zero reading gives positive infinity
        /// from the double division, not an exception.
        /// </summary>
        public double getSpindleSpeedRPM(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_QUERY);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.GET_MOTOR_2_RPM);
            Int64 usPerStep = runCommand(pb.getPacket()).get32();
            double rpm = 60000000.0 / usPerStep;
            Base.logger.fine("Current motor 2 RPM: " + rpm + " (" + usPerStep + ")");
            machine.getTool(toolhead).SpindleSpeedReadingRPM = rpm;

            return rpm;
        }

        public override int getSpindleSpeedPWM()
        {
            return getSpindleSpeedPWM(machine.CurrentTool);
        }

        /// <summary>
        /// Stores the reading in SpindleSpeedReadingPWM, although the log line names motor 1.
        /// </summary>
        public int getSpindleSpeedPWM(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_QUERY);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.GET_MOTOR_2_PWM);
            int pwm = runQuery(pb.getPacket()).get8();
            Base.logger.fine("Current motor 1 PWM: " + pwm);
            machine.getTool(toolhead).SpindleSpeedReadingPWM = pwm;

            return pwm;
        }

        public override void setTemperature(double temperature)
        {
            setTemperature(temperature, machine.CurrentTool);
        }

        /// <summary>
        /// Rounds to the nearest degree and caps at 65535, so 219.6 is sent as 220. The base
        /// records the unrounded value.
        /// </summary>
        public override void setTemperature(double temperature, int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            int stemperature = (int)Math.Round(temperature);
            stemperature = Math.Min(stemperature, 65535);

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.SET_TEMP);
            pb.add8((byte)2);
            pb.add16(stemperature);
            runCommand(pb.getPacket());

            base.setTemperature(temperature, toolhead);
        }

        public override void readTemperature()
        {
            readAllTemperatures();
        }
        /// <summary>
        /// Issues two queries per tool: current temperature and then setpoint.
        /// </summary>
        public override void readAllTemperatures()
        {
            foreach (ToolModel tool in machine.getTools())
            {
                readTemperature(tool.Index);
                getTemperatureSetting(tool.Index);
            }
        }
        /// <summary>
        /// A timeout or an empty reply leaves the previous CurrentTemperature in the model. The
        /// platform is also read when the tool asks for it.
        /// </summary>
        public override void readTemperature(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_QUERY);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.GET_TEMP);
            PacketResponse pr = runQuery(pb.getPacket());

            if (pr.getResponseCode() == ResponseCode.TIMEOUT)
            {
                Base.logger.finer("timeout reading temp");
            }
            else if (pr.isEmpty())
            {
                Base.logger.finer("empty response, no temp");
            }
            else
            {
                int temperature = pr.get16();
                machine.getTool(toolhead).CurrentTemperature = temperature;
            }

            if (machine.getTool(toolhead).alwaysReadBuildPlatformTemp())
            {
                readPlatformTemperature(toolhead);
            }
            base.readTemperature(toolhead);
        }

        public override void setPlatformTemperature(double temperature)
        {
            setAllPlatformTemperatures(temperature);
        }

        /// <summary>
        /// Rounds and caps like setTemperature, but sets PlatformTargetTemperature in the model
        /// directly, to the unrounded value, without a base call.
        /// </summary>
        public override void setPlatformTemperature(double temperature, int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            int stemperature = (int)Math.Round(temperature);
            stemperature = Math.Min(stemperature, 65535);

            Base.logger.fine("Setting platform temperature to " + stemperature + "C");

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.SET_PLATFORM_TEMP);
            pb.add8((byte)2);
            pb.add16(stemperature); //in celsius
            runCommand(pb.getPacket());
            machine.getTool(toolhead).PlatformTargetTemperature = (temperature);
        }

        public void setAllPlatformTemperatures(double temperature)
        {
            foreach (ToolModel tool in machine.getTools())
            {
                setPlatformTemperature(temperature, tool.Index);
            }
        }

        public override void readPlatformTemperature()
        {
            readAllPlatformTemperatures();
        }

        /// <summary>
        /// An empty reply leaves the previous platform reading in place.
        /// </summary>
        public override void readPlatformTemperature(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_QUERY);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.GET_PLATFORM_TEMP);
            PacketResponse pr = runQuery(pb.getPacket());

            if (pr.isEmpty())
            {
                return;
            }

            int temperature = pr.get16();
            machine.getTool(toolhead).PlatformCurrentTemperature = temperature;
        }

        /// <summary>
        /// Two queries per tool: platform temperature and platform setpoint.
        /// </summary>
        public override void readAllPlatformTemperatures()
        {
            foreach (ToolModel tool in machine.getTools())
            {
                readPlatformTemperature(tool.Index);
                getPlatformTemperatureSetting(tool.Index);
            }
        }

        public override void enableFan()
        {
            enableFan(machine.CurrentTool);
        }

        /// <summary>
        /// TOGGLE_FAN with a one-byte payload: 1 turns the fan on here, 0 turns it off in
        /// disableFan.
        /// </summary>
        public override void enableFan(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.TOGGLE_FAN);
            //only send a byte, a 255 is the largest value
            pb.add8((byte)1);
            pb.add8((byte)1);
            runCommand(pb.getPacket());

            base.enableFan(toolhead);
        }

        public override void disableFan()
        {
            disableFan(machine.CurrentTool);
        }

        public override void disableFan(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.TOGGLE_FAN);
            //only send a byte, a 255 is the largest value
            pb.add8((byte)1);
            pb.add8((byte)0);
            runCommand(pb.getPacket());

            base.disableFan(toolhead);
        }

        public override void setAutomatedBuildPlatformRunning(bool state)
        {
            setAutomatedBuildPlatformRunning(state, machine.CurrentTool);
        }

        /// <summary>
        /// Sends 1 or 0 for the automated build platform, then lets the base record the state.
        /// </summary>
        public override void setAutomatedBuildPlatformRunning(bool state, int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            byte mode;
            mode = (state) ? (byte)1 : (byte)0;

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.AMB_ENABLE);
            //only send a byte, a 255 is the largest value
            pb.add8((byte)1);
            pb.add8(mode);

            runCommand(pb.getPacket());

            base.setAutomatedBuildPlatformRunning(state, toolhead);
        }

        override public  void openValve()
        {
            openValve(machine.CurrentTool);
        }

        /// <summary>
        /// TOGGLE_VALVE with a one-byte payload: 1 opens the valve here, 0 closes it in closeValve.
        /// </summary>
        override public  void openValve(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.TOGGLE_VALVE);
            //only send a byte, a 255 is the largest value
            pb.add8((byte)1);
            pb.add8((byte)1);
            runCommand(pb.getPacket());

            base.openValve(toolhead);
        }

        override public  void closeValve()
        {
            closeValve(machine.CurrentTool);
        }

        override public  void closeValve(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.TOOL_COMMAND);
            pb.add8((byte)toolhead);
            pb.add8((byte)SlaveCommands.TOGGLE_VALVE);
            //only send a byte, a 255 is the largest value
            pb.add8((byte)1);
            pb.add8((byte)0);
            runCommand(pb.getPacket());

            base.closeValve(toolhead);
        }

        /// <summary>
        /// Sends exactly the same PAUSE_RESUME query as unpause, so the two calls cannot be told
        /// apart on the wire.
        /// </summary>
        override public  void pause()
        {
            Base.logger.fine("Sending asynch pause command");
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.PAUSE_RESUME);
            runQuery(pb.getPacket());
        }

        override public  void unpause()
        {
            Base.logger.fine("Sending asynch unpause command");
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.PAUSE_RESUME);
            runQuery(pb.getPacket());
        }

        /// <summary>
        /// Per-axis absolute difference between target and current, in mm.
        /// </summary>
        private Point5d getAbsDeltaDistance(Point5d current, Point5d target)
        {
            Point5d deltaDistance = new Point5d();
            deltaDistance.sub(target, current);
            deltaDistance.absolute();
            return deltaDistance;
        }

        protected Point5d getAbsDeltaSteps(Point5d current, Point5d target)
        {
            return machine.mmToSteps(getAbsDeltaDistance(current, target));
        }

        /// <summary>
        /// Divides the move time in microseconds by the largest per-axis step count. 1 mm at 2500
        /// mm/min is 24000 µs, and over 100 steps that gives 240 µs per step.
        /// </summary>
        protected long convertFeedrateToMicros(Point5d current, Point5d target, double feedrate)
        {
            Point5d deltaDistance = getAbsDeltaDistance(current, target);
            Point5d deltaSteps = machine.mmToSteps(deltaDistance);

            double maxSteps = getLongestLength(deltaSteps);
            return (long)Math.Round(deltaDistance.magnitude() / feedrate * 60000000 / maxSteps);
        }

        /// <summary>
        /// Largest of the five components, never below 0.
        /// </summary>
        protected double getLongestLength(Point5d p)
        {
            double ret = 0.0;
            for (int i = 0; i < 5; i++)
            {
                ret = Math.Max(ret, p.get(i));
            }

            return ret;
        }

        /// <summary>
        /// Sends the whole array in one packet with a length byte and no chunking, as a query whose
        /// reply is not checked.
        /// </summary>
        protected void writeToEEPROM(int offset, byte[] data)
        {
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.WRITE_TO_EEPROM);
            pb.add16(offset);
            pb.add8(data.Length); //length of input data

            foreach (byte datum in data)
            {
                pb.add8(datum);
            }

            runQuery(pb.getPacket());
        }

        protected byte[] readFromToolEEPROM(int offset, int len)
        {
            return readFromToolEEPROM(offset, len, machine.CurrentTool);
        }

        /// <summary>
        /// Requests longer than 16 bytes are logged but still sent. The payload is copied from
        /// index 1, at most len bytes, so a short reply yields a shorter array. A non-OK reply
        /// returns null.
        /// </summary>
        protected byte[] readFromEEPROM(int offset, int len)
        {
            int maxRead = 16;

            if (len > maxRead)
            {
                Base.logger.severe("readFromEEPROM too big for: " + offset + " size: " + len);
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.READ_FROM_EEPROM);
            pb.add16(offset);
            pb.add8(len);
            PacketResponse pr = runQuery(pb.getPacket());

            if (pr.isOK())
            {
                int min = Math.Min(pr.getPayload().Length - 1, len);
                byte[] data = new byte[min];
                Array.Copy(pr.getPayload(), 1, data, 0, min);
                return data;
            }
            else
            {
                Base.logger.severe("readFromEEPROM fail for: " + offset + " size: " + len);
                Base.logger.severe("readFromEEPROM PR is: " + pr);
            }

            return null;
        }

        /// <summary>
        /// Uses fixed bits X = 1, Y = 2, Z = 4, A = 8 and B = 16, independent of the numeric AxisId
        /// values.
        /// </summary>
        override public  void storeHomePositions(List<AxisId> axes)
        {
            byte axesBitfield = 0;

            if (axes.Contains(AxisId.X))
            {
                axesBitfield |= 1;
            }

            if (axes.Contains(AxisId.Y))
            {
                axesBitfield |= 2;
            }

            if (axes.Contains(AxisId.Z))
            {
                axesBitfield |= 4;
            }

            if (axes.Contains(AxisId.A))
            {
                axesBitfield |= 8;
            }

            if (axes.Contains(AxisId.B))
            {
                axesBitfield |= 16;
            }

            Base.logger.fine("Storing home positions [" + (axes.Contains(AxisId.X) ? "X" : "") + (axes.Contains(AxisId.Y) ? "Y" : "")
                + (axes.Contains(AxisId.Z) ? "Z" : "") + (axes.Contains(AxisId.A) ? "A" : "") + (axes.Contains(AxisId.B) ? "B" : "") + "]");


            PacketBuilder pb = new PacketBuilder((byte)HostCommands.STORE_HOME_POSITIONS);
            pb.add8(axesBitfield);
            runCommand(pb.getPacket());
        }

        /// <summary>
        /// Same fixed bits as storeHomePositions. The position is marked unknown afterwards because
        /// the recalled values replace it on the board.
        /// </summary>
        override public  void recallHomePositions(List<AxisId> axes)
        {
            byte axesBitfield = 0;

            if (axes.Contains(AxisId.X))
            {
                axesBitfield |= 1;
            }

            if (axes.Contains(AxisId.Y))
            {
                axesBitfield |= 2;
            }

            if (axes.Contains(AxisId.Z))
            {
                axesBitfield |= 4;
            }

            if (axes.Contains(AxisId.A))
            {
                axesBitfield |= 8;
            }

            if (axes.Contains(AxisId.B))
            {
                axesBitfield |= 16;
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.RECALL_HOME_POSITIONS);
            pb.add8(axesBitfield);
            runCommand(pb.getPacket());
            invalidatePosition();
        }

        public bool hasFeatureOnboardParameters()
        {
            if (!isInitialized())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes sz bytes, low byte first: 300 with sz = 2 gives (0x2C, 0x01).
        /// </summary>
        protected Byte[] intToLE(int s, int sz)
        {
            byte[] bytes = new byte[sz];
            for (int i = 0; i < sz; i++)
            {
                bytes[i] = (byte)(s & 0xff);
                s = s >> 8;
            }

            return bytes;
        }

        /// <summary>
        /// Whole part in byte 0, and floor(fraction * 256) in byte 1: 20.5 becomes (20, 128).
        /// </summary>
        protected Byte[] floatToLE(float f)
        {
            Byte[] bytes = new Byte[2];
            double d = f;
            double whole = Math.Floor(d);
            double fraction = Math.Floor((d - whole) * 256);
            bytes[0] = (Byte)whole;
            bytes[1] = (Byte)fraction;
            return bytes;
        }

        protected Byte[] intToLE(int s)
        {
            return intToLE(s, 4);
        }

        /// <summary>
        /// Inverse of floatToLE: byte 0 plus byte 1 / 256.
        /// </summary>
        protected Single byte16LEToFloat(byte[] r, int offset)
        {
            return byteToInt(r[offset]) + byteToInt(r[offset + 1]) / 256.0f;
        }

        protected Single byte16LEToFloat(byte[] r)
        {
            return byte16LEToFloat(r, 0);
        }

        /// <summary>
        /// Codes 0 to 7 map one to one, and any other code becomes FAIL_GENERIC.
        /// </summary>
        private SDResponseCode convertSDCode(int code)
        {
            switch (code)
            {
                case 0:
                    return SDResponseCode.SUCCESS;

                case 1:
                    return SDResponseCode.FAIL_NO_CARD;

                case 2:
                    return SDResponseCode.FAIL_INIT;

                case 3:
                    return SDResponseCode.FAIL_PARTITION;

                case 4:
                    return SDResponseCode.FAIL_FS;

                case 5:
                    return SDResponseCode.FAIL_ROOT_DIR;

                case 6:
                    return SDResponseCode.FAIL_LOCKED;

                case 7:
                    return SDResponseCode.FAIL_NO_FILE;
            }

            return SDResponseCode.FAIL_GENERIC;
        }

        /*
     * Filename restrictions: 8.3 format, uppercase alphanumeric
     */
        public SDResponseCode beginCapture(String filename)
        {
            // Sends each character as one byte followed by a NUL terminator. The first reply byte
            // is the SD status.
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.CAPTURE_TO_FILE);
            foreach (char c in filename)
            {
                pb.add8(c);
            }
            pb.add8(0);
            PacketResponse pr = runQuery(pb.getPacket());

            return convertSDCode(pr.get8());
        }

        /// <summary>
        /// Returns the 32-bit value from the reply as an int.
        /// </summary>
        public int endCapture()
        {
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.END_CAPTURE);
            return (int)runQuery(pb.getPacket()).get32();
        }

        /// <summary>
        /// FileMode.Create replaces an existing file. From now on runCommand writes command packets
        /// to this file and reports success without using the serial link.
        /// </summary>
        public void beginFileCapture(String path)
        {
            fs = new FileStream(path, FileMode.Create);
            fileCaptureOstream = new BinaryWriter(fs);
            // a file stands alone: it starts from an unknown position, with no step remainder and the extruder motor off
            invalidatePosition();
            stepExcess = new Point5d();
            pastExcess = new Point5d();
            stepperExtruderFanEnabled = false;
        }

        /// <summary>
        /// Closes the writer and then the stream. Clearing both fields sends later packets back to
        /// the serial link.
        /// </summary>
        public void endFileCapture()
        {
            fileCaptureOstream.Close();
            fs.Close();
            fileCaptureOstream = null;
            fs = null;
        }

        /*
         * Filename restrictions: 8.3 format, uppercase alphanumeric
         */
        public SDResponseCode playback(String filename)
        {
            // Encodes the file name like beginCapture, as bytes with a NUL terminator.
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.PLAYBACK_CAPTURE);

            foreach (char c in filename)
            {
                pb.add8(c);
            }
            pb.add8(0);
            PacketResponse pr = runQuery(pb.getPacket());

            return convertSDCode(pr.get8());
        }

        public bool hasFeatureSDCardCapture()
        {
            if (!isInitialized())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The first request sends 1 and later ones send 0. The loop stops on a non-success SD code
        /// or on an empty name. Each name starts at payload index 2, after the status byte, and has
        /// its NUL padding trimmed.
        /// </summary>
        public List<String> getFileList()
        {
            List<String> retval = new List<String>();
            bool start = true;
            while (true)
            {
                PacketBuilder package = new PacketBuilder((byte)HostCommands.LIST_FILES);
                package.add8((start) ? 1 : 0);
                start = false;
                PacketResponse pr = runQuery(package.getPacket());
                SDResponseCode response = convertSDCode(pr.get8());
                if (response != SDResponseCode.SUCCESS)
                {
                    return retval;
                }

                String file = Encoding.ASCII.GetString(pr.getPayload(), 2, pr.getPayload().Length - 2).TrimEnd(new Char());
                if (file.Length == 0)
                {
                    break;
                }
                retval.Add(file);
            }
            return retval;
        }

        /// <summary>
        /// Writes 0xFF over tool offsets 0 to 511 in 16-byte blocks. writeToToolEEPROM splits each
        /// block into 11 and 5 bytes, giving 64 packets.
        /// </summary>
        public void resetToolToBlank(int toolhead)
        {
            if (toolhead == -1)
            {
                toolhead = machine.CurrentTool;
            }

            byte[] data = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                data[i] = (byte)0xFF;
            }
            for (int j = 0; j < 512; j += 16)
            {
                writeToToolEEPROM(j, data, toolhead);
            }
        }

        public override double getPlatformTemperatureSetting()
        {
            return getPlatformTemperatureSetting(machine.CurrentTool);
        }

        public override double getTemperatureSetting()
        {
            return getTemperatureSetting(machine.CurrentTool);
        }

        public bool toolsCanBeReindexed() { return true; }
        public bool supportsSimultaneousTools() { return true; }

        /// <summary>
        /// When the current tool's motor is on, the delay becomes a move lasting millis * 1000 µs
        /// that turns the extruder for that time. Mask 31 marks all five axes relative (bits X = 1
        /// to B = 16), so X, Y and Z stay still. Otherwise a plain DELAY packet with 32-bit
        /// milliseconds is sent.
        /// </summary>
        public override void delay(long millis)
        {
            Point5d axisDirFix = pointsFromHijackedAxes(machine.GetCurrentTool(), (double)millis / 60000);
            if (axisDirFix.length() > 0)
            {
                queueNewPoint(axisDirFix, millis * 1000, 31);
                return;
            }

            PacketBuilder pb = new PacketBuilder((byte)HostCommands.DELAY);
            pb.add32(millis);
            runCommand(pb.getPacket());
        }

        public override void x3GVersion(double versionNumber)
        {
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.ADVANCED_VERSION_INFO);
            // The version number is truncated to one byte; the remaining fields are fixed values.
            pb.add8((int)versionNumber);
            pb.add8((byte)0);
            pb.add8((byte)0);
            pb.add32(0L);
            pb.add16(0xB015);
            pb.add16((byte)0);
            pb.add32(0L);
            pb.add32(0L);
            pb.add8((byte)0);
            runCommand(pb.getPacket());
        }

        /// <summary>
        /// For each tool axis, while the motor is on, RPM is capped at the axis's max feedrate *
        /// steps/mm / MotorSteps. Steps are then RPM * MotorSteps * minutes, negated for clockwise.
        /// For example, 10 RPM, 200 MotorSteps and 0.05 min give 100 steps, or -100. Direction
        /// comes from the machine's current tool.
        /// </summary>
        private Point5d pointsFromHijackedAxes(ToolModel curTool, double minutes)
        {
            int bField = 0;
            Point5d distanceOnHijackedAxes = new Point5d();//can't use toolAxes, cause currentAxes might include toolaxes
            foreach (AxisId axis in machine.getToolAxes())
            {
                bField += 1 << (byte)axis;
                double steps = 0;
                if (curTool.isMotorEnabled())
                {
                    double maxFeedrateForTool = machine.getMaximumFeedrates().axis(axis) * machine.getStepsPerMM().axis(axis) / curTool.MotorSteps;
                    double desiredFeedrateForTool = curTool.MotorSpeedRPM > maxFeedrateForTool ? maxFeedrateForTool : curTool.MotorSpeedRPM;
                    bool isClockWise = (machine.GetCurrentTool().MotorDirection == ToolModel.MOTOR_CLOCKWISE);
                    steps = ((desiredFeedrateForTool) * curTool.MotorSteps) * minutes * (isClockWise ? -1 : 1);
                }
                distanceOnHijackedAxes.setAxis(axis, steps);
            }
            return distanceOnHijackedAxes;
        }

        /// <summary>
        /// Same request as beginCapture, but it only logs the response code and, when the payload
        /// is longer than two bytes, payload[1].
        /// </summary>
        public override void beginSDCapture(String filename)
        {
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.CAPTURE_TO_FILE);

            foreach (char c in filename)
            {
                pb.add8(c);
            }
            pb.add8(0);
            PacketResponse pr = runQuery(pb.getPacket());
            Base.logger.info(pr.getResponseCode() + ((pr.getPayload().Length > 2) ? pr.getPayload()[1].ToString() : ""));
        }
        /// <summary>
        /// Sends END_CAPTURE and logs the reply the same way instead of returning it.
        /// </summary>
        public override void endSDCapture()
        {
            PacketBuilder pb = new PacketBuilder((byte)HostCommands.END_CAPTURE);
            PacketResponse pr = runQuery(pb.getPacket());
            Base.logger.info(pr.getResponseCode() + ((pr.getPayload().Length > 2) ? pr.getPayload()[1].ToString() : ""));
        }
        #endregion
    }
}
