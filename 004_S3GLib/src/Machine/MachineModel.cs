/*
 * Holds a machine's physical description: per-axis travel, feedrates, steps per mm, timeouts and
 * endstops, plus its tools and build volume. The constructor starts from fixed defaults through
 * LoadDefaut. loadXML then overwrites them from a descriptor node by running parseType, parseAxes,
 * parseTools, parseBuildVolume and parseGCode in that order, each scanning the node's direct
 * children. The getters return the Point5d fields and lists by reference, so callers share the
 * model's state and can change it. mmToSteps and stepsToMM convert between millimetres and motor
 * steps using stepsPerMM.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using S3GLib.Point;
using S3GLib.Enum;
using System.Drawing.Drawing2D;


namespace S3GLib.Machine
{
    /// <summary>
    /// Represents the physical properties of a machine, per axis.
    /// </summary>
    public class MachineModel
    {
        /// <summary>
        /// Descriptor node stored by loadXML. Every parse method reads its direct children, so it
        /// must be set before they run.
        /// </summary>
        protected System.Xml.XmlNode xml;

        /// <summary>
        /// Defaults to 60 and changes only when an axis element carries a maxstepz attribute that
        /// parses as a number.
        /// </summary>
        public double MaxStepZ { get; private set; } = 60d;

        /// <summary>
        /// Per-axis travel length. It is filled by LoadDefaut and by parseAxes from the length
        /// attribute, and is 0 when that attribute is missing or unparsable.
        /// </summary>
        private Point5d maximum;	 // travel maxima in mm
        private Point5d maximumFeedrates;
        private Point5d homingFeedrates;
        /// <summary>
        /// Starts at 1 on every axis in the constructor. parseAxes also uses 1 when neither
        /// stepspermm nor scale parses.
        /// </summary>
        private Point5d stepsPerMM;           // steps/mm
        /// <summary>
        /// Per-axis timeout; parseAxes falls back to 20 when the timeout attribute is absent or not
        /// a number.
        /// </summary>
        private Point5d timeOut;              // action time out in seconds

        /// <summary>
        /// One Endstops entry per described axis. Because it uses Dictionary.Add, a repeated axis
        /// id throws.
        /// </summary>
        private Dictionary<AxisId,Endstops> endstops = new Dictionary<AxisId,Endstops>();

        protected int gearRatio;      // Index to the gear ratio table
        /// <summary>
        /// Index of the current tool. After parseTools it holds the lowest tool index read, and it
        /// keeps its old value if no tool is read.
        /// </summary>
        protected int mCurrentTool;
        protected BuildVolume buildVolume;	// build envelope of machine, in mm
        protected ToolheadsOffset toolheadsOfffsets;

        // The following are additional machine state variables
        private List<AxisId> axes = new List<AxisId>();   // Set of AxisID representing available axes for this machine
        /// <summary>
        /// Receives A and B axes from parseAxes. Unlike axes it is never cleared, so a second
        /// loadXML call appends to it.
        /// </summary>
        private List<AxisId> toolaxes = new List<AxisId>();   // Set of AxisID representing available tool axes for this machine

        /// <summary>
        /// A flag toggled by enableDrives and disableDrives; within this class only
        /// areDrivesEnabled reads it.
        /// </summary>
        protected bool drivesEnabled = true;   // If false, drive system not to be operated

        /// <summary>
        /// Keyed by tool index, which parseTools assigns itself when a tool's Index is -1.
        /// </summary>
        protected Dictionary<int, ToolModel> tools = new Dictionary<int, ToolModel>(); //New index => Tool

        private MachineType machineType;


        /// <summary>
        /// Text caches built while parsing and returned unchanged by GetAxisInfo and GetVolumeInfo.
        /// LoadDefaut does not fill them, so they stay empty until loadXML runs.
        /// </summary>
        private string mAxisInfo = "";
        private string mVolumeInfo = "";
        private string mMachineName = "";


        /// <summary>
        /// Sets placeholder values (a 100 mm cube, zero offsets, unit step scale). LoadDefaut then
        /// replaces them for X, Y, Z and the volume, while A and B keep these constructor values.
        /// </summary>
        public MachineModel() {
            this.buildVolume = new BuildVolume(100, 100, 100);
            this.toolheadsOfffsets = new ToolheadsOffset(0, 0, 0);
            this.maximum = new Point5d();
            this.maximumFeedrates = new Point5d();
            this.homingFeedrates = new Point5d();
            this.timeOut = new Point5d();
            this.stepsPerMM = new Point5d(1, 1, 1, 1, 1);
            this.LoadDefaut();
        }

        public void loadXML(XmlNode node)
        {
            // The node must be stored before the parse calls. parseAxes clears the axis lists
            // before refilling them, and parseBuildVolume reads the same geometry element
            // separately.
            this.xml = node;
            this.parseType();
            this.parseAxes();
            this.parseTools();

            this.parseBuildVolume();
            this.parseGCode();
        }

        private void LoadDefaut()
        {
            // Fills a three-axis default. X and Y get 250 mm travel, 18000 max and 2500 homing
            // feedrate, 94.139704 steps/mm and a max endstop. Z gets 200 mm, 400 steps/mm and a
            // min endstop. One extruder tool at index 0 is added and becomes current.
            Base.logger.log("Load defautl MachineModel");
            this.machineType = MachineType.Daldanix;
            AxisId id;
            //Add X
            id = AxisId.X;
            this.axes.Add(id);
            this.maximum.setAxis(id, 250d);
            this.maximumFeedrates.setAxis(id, 18000d);
            this.homingFeedrates.setAxis(id, 2500d);
            this.stepsPerMM.setAxis(id, 94.139704);
            this.timeOut.setAxis(id, 20d);
            this.endstops.Add(id, new Endstops(false, true));
            //Add Y
            id = AxisId.Y;
            this.axes.Add(id);
            this.maximum.setAxis(id, 250d);
            this.maximumFeedrates.setAxis(id, 18000d);
            this.homingFeedrates.setAxis(id, 2500d);
            this.stepsPerMM.setAxis(id, 94.139704);
            this.timeOut.setAxis(id, 20d);
            this.endstops.Add(id, new Endstops(false, true));
            //Add Z
            id = AxisId.Z;
            this.axes.Add(id);
            this.maximum.setAxis(id, 200);
            this.maximumFeedrates.setAxis(id, 1170d);
            this.homingFeedrates.setAxis(id, 1100d);
            this.stepsPerMM.setAxis(id, 400d);
            this.timeOut.setAxis(id, 20d);
            this.endstops.Add(id, new Endstops(true, false));
            //Simulate one tool
            ToolModel tool = new ToolModel();
            tool.Name = "MK8";
            tool.Index = 0;
            tool.ToolClass = "extruder";
            tool.hasMotor = true;
            tool.motorIsStepper = true;
            tool.MotorSteps = 3200;
            tool.MotorStepperAxis = AxisId.X;
            tool.MotorSpeedRPM = 3;
            tool.hasFan = true;
            tool.hasHeater = true;
            tool.hasHeatedPlatform = false;
            this.tools.Add(0, tool);
            this.mCurrentTool = tool.Index;
            this.buildVolume.setX(250);
            this.buildVolume.setY(200);
            this.buildVolume.setZ(200);
        }

        private void parseType()
        {
            // Only the first child named name is used. A name starting with Wedo or Daldanix sets
            // the type; any other name keeps the current type (Daldanix from LoadDefaut). The name
            // text is stored either way, and without such a child nothing changes.
            foreach (XmlNode child in this.xml)
            {
                if (child.Name == "name")
                {
                    string name = child.InnerText.Trim();
                    Base.logger.log("Load " + name);
                    if (name.StartsWith("Wedo"))
                    {
                        this.machineType = MachineType.Wedo;
                    }
                    else if (name.StartsWith("Daldanix"))
                    {
                        this.machineType = MachineType.Daldanix;
                    }
                    this.mMachineName = name;
                    return;
                }
            }
        }

        private void parseAxes()
        {
            // Clears axes and endstops so a reload does not collide with earlier entries. The
            // Point5d values are only overwritten for axes present in the descriptor.
            this.axes.Clear();
            this.endstops.Clear();

            this.mAxisInfo = "";

            AxisId axis = AxisId.X;
            foreach (XmlNode child in this.xml)
            {
                // Only the first geometry child is read, because of the break after its inner
                // loop.
                if (child.Name == "geometry")
                {
                    foreach (XmlNode node in child.ChildNodes)
                    {
                        if (node.Name == "axis")
                        {
                            // Any axis element may carry maxstepz; if several do, the last one
                            // that parses wins.
                            if (node.Attributes["maxstepz"] != null)
                            { 
                                double maxStepZ;
                                if (double.TryParse(node.Attributes["maxstepz"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out maxStepZ))
                                {
                                    this.MaxStepZ = maxStepZ;
                                }

                            }
                            // A missing id attribute throws here, outside the try below, and the
                            // exception leaves loadXML.
                            string name = node.Attributes["id"].Value;
                            try
                            {
                                // Upper-casing lets an id such as x match the enum member X. A
                                // name that is not a member throws and is logged as unrecognized
                                // by the outer catch.
                                axis = (AxisId)AxisId.Parse(typeof(AxisId), name.ToUpper());
                                if (axis == AxisId.X || axis == AxisId.Y || axis == AxisId.Z)
                                {
                                    this.axes.Add(axis);
                                }
                                else if (axis == AxisId.A || axis == AxisId.B)
                                {
                                    this.toolaxes.Add(axis);
                                }
                                // Fallbacks apply when an attribute is missing (its null entry
                                // throws on .Value) or fails to parse: length 0, max feedrate 0,
                                // homing feedrate equal to the max feedrate, scale 1, timeout 20
                                // and no endstops.
                                double len = 0.0D;
                                double maxFR = 0.0D;
                                double homeFR = 0.0D;
                                double steps = 1.0D;
                                Endstops endstopState = new Endstops(false, false);
                                double defaultTimeout = 20.0D;
                                double timeout = 0.0D;
                                try
                                {
                                    len = Convert.ToDouble(node.Attributes["length"].Value, CultureInfo.InvariantCulture);
                                }
                                catch (Exception)
                                {
                                }
                                try
                                {
                                    maxFR = Convert.ToDouble(node.Attributes["maxfeedrate"].Value, CultureInfo.InvariantCulture);
                                }
                                catch (Exception)
                                {
                                }
                                try
                                {
                                    homeFR = Convert.ToDouble(node.Attributes["homingfeedrate"].Value, CultureInfo.InvariantCulture);
                                }
                                catch (Exception)
                                {
                                    homeFR = maxFR;
                                }
                                try
                                {
                                    // stepspermm takes precedence, and scale is read only when
                                    // stepspermm is absent or empty. Example: stepspermm="" with
                                    // scale="80" gives 80 steps/mm.
                                    string scaleValue = node.Attributes["stepspermm"]?.Value ?? "";
                                    if (scaleValue == "")
                                    {
                                         scaleValue = node.Attributes["scale"].Value;
                                    }
                                    steps = Convert.ToDouble(scaleValue, CultureInfo.InvariantCulture);
                                }
                                catch (Exception)
                                {
                                }
                                try
                                {
                                    timeout = Convert.ToDouble(node.Attributes["timeout"].Value, CultureInfo.InvariantCulture);
                                }
                                catch (Exception)
                                {
                                    timeout = defaultTimeout;
                                }
                                // An absent endstops attribute gives NONE silently. An unknown
                                // value is logged, and the axis keeps the NONE state it was
                                // created with.
                                string es = node.Attributes["endstops"]?.Value ?? "";
                                if (es != "")
                                {
                                    try
                                    {
                                        EndstopsType value = (EndstopsType)EndstopsType.Parse(typeof(EndstopsType), es.ToUpper());
                                        endstopState.EndstopsType = value;
                                    }
                                    catch (Exception)
                                    {
                                        Base.logger.severe("Unrecognized endstop value " + es + " for axis " + axis);
                                    }
                                }
                                this.maximum.setAxis(axis, len);
                                this.maximumFeedrates.setAxis(axis, maxFR);
                                this.homingFeedrates.setAxis(axis, homeFR);
                                this.stepsPerMM.setAxis(axis, steps);
                                this.timeOut.setAxis(axis, timeout);
                                // Add throws for an axis id already seen. The outer catch then
                                // logs it as unrecognized, after the lists and Point5d values
                                // above were already updated for that axis.
                                this.endstops.Add(axis, endstopState);
                                // Adds one CRLF-terminated line per axis. The numbers are
                                // formatted with the current culture, unlike the invariant parsing
                                // above, and endstop shows the raw attribute text.
                                this.mAxisInfo += "Axis " + axis + ": Length = " + len + "mm, max feedrate = " + maxFR + " mm/min, homing feedrate = " + homeFR + " mm/min, scale = " + steps + " steps/mm, endstop = " + es + "\r\n";
                            }
                            catch (Exception)
                            {
                                Base.logger.severe("Unrecognized axis " + name + " found in machine descriptor!");
                            }
                        }

                    }
                    break;
                }
            }
        }

        private void parseTools()
        {
            // Clears tools first. The loop has no break, so every tools child is read and several
            // such sections add up.
            this.tools.Clear();
            foreach (XmlNode child in this.xml)
            {
                if (child.Name == "tools")
                {
                    foreach (XmlNode node in child.ChildNodes)
                    {
                        if (node.Name == "tool")
                        {
                            ToolModel tool = new ToolModel(node);
                            // A tool whose Index is -1 takes the count of tools read so far; for
                            // example, two such tools in a row get 0 and 1. If that count equals
                            // an index already used, Add throws and the exception leaves loadXML.
                            if (tool.Index == -1)
                            {
                                tool.Index = this.tools.Count;
                            }
                            this.tools.Add(tool.Index, tool);
                            // The first tool read becomes current, and any later tool with a lower
                            // index replaces it, so the lowest index wins. Example: indices 2, 0,
                            // 1 leave 0.
                            if (this.tools.Count == 1 || tool.Index < this.mCurrentTool)
                            {
                                this.mCurrentTool = tool.Index;
                            }
                        }
                    }
                }
            }
        }

        private void parseBuildVolume()
        {
            foreach (XmlNode child in this.xml)
            {
                if (child.Name == "geometry")
                {
                    foreach (XmlNode node in child.ChildNodes)
                    {
                        if (node.Name == "axis")
                        {
                            // As in parseAxes, a missing id attribute throws outside the try.
                            string name = node.Attributes["id"].Value;
                            try
                            {
                                int len = 100;
                                try
                                {
                                    // The length is parsed as a whole number with the current
                                    // culture. A value such as 250.5 therefore fails and the
                                    // default of 100 is kept, while parseAxes stores 250.5 as the
                                    // travel.
                                    len = Convert.ToInt32(node.Attributes["length"].Value);
                                }
                                catch (Exception)
                                {
                                    //length is empty
                                }
                                // Only x, y and z, in either case, change the build volume; other
                                // ids are skipped.
                                if (name.ToLower() == "x")
                                {
                                    this.buildVolume.setX(len);
                                }
                                else if (name.ToLower() == "y")
                                {
                                    this.buildVolume.setY(len);
                                }
                                else if (name.ToLower() == "z")
                                {
                                    this.buildVolume.setZ(len);
                                }
                            }
                            catch (Exception)
                            {
                                Base.logger.severe("Unrecognized axis " + name + " found in machine descriptor!");
                            }
                        }
                    }
                    break;
                }
            }
            // Written even when no geometry element exists, in which case it shows the volume as
            // it stood before.
            this.mVolumeInfo = "Build Volume: " + this.buildVolume.toString() + "\r\n";
        }

        private void parseGCode()
        {

        }
        //---------------------------------

        /// <summary>
        /// Gets the list of axes available on this machine.
        /// </summary>
        /// <returns>The list of available axes on this machine (only ids, no machine state)</returns>
        public List<AxisId> getAvailableAxes()
        {
            // Returns the live list, so changes made by the caller change this model.
            return this.axes;
        }
        
        public List<AxisId> getToolAxes()
        {
            return this.toolaxes;
        }

        /// <summary>
        ///  Determines if the given axes is supported by this machine viewing it's geometry
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool hasAxis(AxisId id)
        {
            // Checks only X, Y and Z; A and B are kept in toolaxes and give false here.
            return this.axes.Contains(id);
        }

        /// <summary>
        /// Transforms the point from steps to mms.
        /// </summary>
        /// <param name="steps">A point to transform (from steps)</param>
        /// <returns>A new point, in millimeters </returns>
        public Point5d stepsToMM(Point5d steps)
        {
            Point5d mm = new Point5d();
            // Uses the same stepsPerMM instance as mmToSteps, but applies no rounding.
            mm.div(steps, this.stepsPerMM);
            return mm;
        }

        /// <summary>
        /// Returns the steps per millimeter value.
        /// </summary>
        /// <returns></returns>
        public Point5d getStepsPerMM()
        {
            return this.stepsPerMM;
        }

        /// <summary>
        /// Gets the size of the machines axes, in millimeters
        /// </summary>
        /// <returns>(x,y,z) representing the size of the machines axes in millimeters</returns>
        public Point5d getAxisLengths()
        {
            return this.maximum;
        }

        public ToolheadsOffset getToolheadsOffsets()
        {
            return this.toolheadsOfffsets;
        }

        /// <summary>
        /// Transforms the given point from millimeters to steps
        /// </summary>
        /// <param name="mm">A point to transform (from mm)</param>
        /// <returns>A new point, in steps</returns>
        public Point5d mmToSteps(Point5d mm)
        {
            Point5d steps = new Point5d();
            // Multiplies by stepsPerMM, then rounds to whole steps and drops the fraction, so
            // moves converted one at a time can accumulate round-off.
            steps.mul(mm, this.stepsPerMM);
            steps.round();
            return steps;
        }

        /// <summary>
        /// Transforms the given point from millimeters to steps and corrects for round-off error
        /// by adding it into 'excess'
        /// </summary>
        /// <param name="mm"></param>
        /// <param name="excess"></param>
        /// <returns></returns>
        public Point5d mmToSteps(Point5d mm, Point5d excess)
        {
            Point5d steps = new Point5d();
            steps.mul(mm, this.stepsPerMM);
            // The carried excess is added before rounding, and the same instance is passed to
            // round. Callers therefore reuse one excess across successive moves.
            steps.add(excess);
            steps.round(excess);
            return steps;
        }


        /// <summary>
        /// Sets the machine motors to enabled
        /// </summary>
        public void enableDrives()
        {
            this.drivesEnabled = true;
        }

        /// <summary>
        /// Sets the machine motors to disabled
        /// </summary>
        public void disableDrives()
        {
            this.drivesEnabled = false;
        }

        public bool areDrivesEnabled()
        {
            return this.drivesEnabled;
		}

        /// <summary>
        /// Sets gear ratio's index
        /// </summary>
        /// <param name="ratioIndex">The index of the new gear ratio reference</param>
        public void changeGearRatio(int ratioIndex)
        {
            // Stores the index only; no gear table is consulted here.
            this.gearRatio = ratioIndex;
        }

        /// <summary>
        /// Selects the tool with the given index; currently has no effect.
        /// </summary>
        /// <param name="index">index of the tool to actuate</param>
        public void selectTool(int index)
        {
        }

        public int CurrentTool { get { return this.mCurrentTool; } }


        /// <summary>
        /// Returns the specified tool instance.
        /// </summary>
        /// <param name="index">the index of tool to get</param>
        public ToolModel getTool(int index)
        {
            try
            {
                // A missing index raises KeyNotFoundException, which is caught and logged, so
                // callers get null and must check for it.
                return this.tools[index];
            }
            catch (Exception)
            {
                Base.logger.severe("Cannot get nonexistent tool (#" + index + ".");
            }
            return null;
        }

        /// <summary>
        /// Returns the build volume (in mm)
        /// </summary>
        /// <returns></returns>
        public BuildVolume getBuildVolume() { return this.buildVolume; }


        public List<ToolModel> getTools()
        {
            List<ToolModel> list = new List<ToolModel>();
            // Copies the keys into a SortedSet so tools come back in ascending index order,
            // whatever order they were added in. Example: keys 2, 0, 1 give tools 0, 1, 2.
            foreach (int i in new SortedSet<int>(this.tools.Keys))
            {
                list.Add(this.tools[i]);
            }
            return list;
        }

        /// <summary>
        /// Returns the maximum feedrates of this machine, per axis
        /// </summary>
        public Point5d getMaximumFeedrates()
        {
            return this.maximumFeedrates;
        }

        /// <summary>
        /// Returns the default feedrates for homing operation
        /// </summary>
        /// <returns></returns>
        public Point5d getHomingFeedrates()
        {
            return this.homingFeedrates;
        }

        public Point5d getTimeOut()
        {
            return timeOut;
        }

        public MachineType getMachineType()
        {
            return this.machineType;
        }

        public ToolModel GetCurrentTool()
        {
            // A negative index yields null without a lookup. A non-negative index missing from
            // tools yields null through getTool's logging path.
            if (this.mCurrentTool >= 0)
            {
                return this.getTool(this.mCurrentTool);
            }
            return null;
        }

        public string GetAxisInfo()
        {
            return this.mAxisInfo;
        }
        public string GetToolInfo()
        {
            string info = "";
            // Enumerates the dictionary directly, without the sorting getTools applies, and
            // concatenates each tool's text.
            foreach (KeyValuePair<int, ToolModel> entry in tools)
            {
                info += entry.Value.GetToolInfo();
            }
            return info;
        }

        public string GetVolumeInfo()
        {
            return this.mVolumeInfo;
        }

        public string getMachineName()
        {
            return this.mMachineName;
        }
    }
}
