/*
 * Holds the configuration and current values of one machine tool: name, index, type and material,
 * motor and spindle settings, temperatures, and on/off flags for coolant, fan, valve and collet.
 * The defaults describe a generic tool with everything switched off. loadXML then overrides them
 * from the attributes of a tool node and builds the text returned by GetToolInfo. The remaining
 * members are plain getters, setters and enable/disable pairs that change only these fields.
 */
using S3GLib.Enum;
using System;
using System.Globalization;
using System.Xml;

namespace S3GLib.Machine
{
	public class ToolModel
	{
		/// <summary>
		/// Direction codes used for MotorDirection and SpindleDirection; the defaults set both to
		/// MOTOR_CLOCKWISE.
		/// </summary>
		public static int MOTOR_CLOCKWISE = 1;
		public static int MOTOR_COUNTER_CLOCKWISE = 2;

		protected int toolStatus;

		/// <summary>
		/// The node last passed to loadXML, or null when the tool was built with the parameterless
		/// constructor.
		/// </summary>
		protected XmlNode xml;

		protected string name;
		protected string toolClass;
		protected string material;
		protected int index;
		/// <summary>
		/// Text built at the end of loadXML. It stays empty if no node was loaded or if loading
		/// threw before reaching that point.
		/// </summary>
		private string mToolInfo = "";
		// motor specific values
		protected bool motorEnabled;
		protected int motorDirection;
		protected double motorSpeedRPM;
		protected int motorSpeedPWM;
		protected double motorSpeedReadingRPM;
		protected int motorSpeedReadingPWM;

		protected bool motorUsesRelay;
		protected bool motorHasEncoder;

		// stepper motor values
		protected bool _motorIsStepper;
		/// <summary>
		/// Set from motor_steps only when that attribute parses to a number above zero, which also
		/// marks the motor as a stepper.
		/// </summary>
		protected double motorSteps;
		protected AxisId motorStepperAxis;

		//spindle specific values
		protected bool spindleEnabled;
		protected int spindleDirection;
		protected double spindleSpeedRPM;
		protected int spindleSpeedPWM;
		protected double spindleSpeedReadingRPM;
		protected int spindleSpeedReadingPWM;
		protected int spindleEncoderPPR;

		//temperature specific values
		protected double currentTemperature;
		protected double targetTemperature;

		//if this toolhead is a dualstrusion head AND it's
		//heating two extruders sequentially (Additional heater?)
		protected double platformCurrentTemperature;
		protected double platformTargetTemperature;

		//  Flood Coolant Pump
		protected bool floodCoolantEnabled;
		//  Mist Coolant Pump
		protected bool mistCoolantEnabled;
		//  Fan
		protected bool fanEnabled;
		//  Valve
		protected bool valveOpen;
		//  Collet
		protected bool colletOpen;

		/// <summary>
		/// Capability flags, false until loadXML or a setter turns them on. Spindle, valve and
		/// collet have no setter in this class and loadXML does not set them, so here they stay
		/// false.
		/// </summary>
		protected bool _hasMotor;
		protected bool _hasSpindle;
		protected bool _hasHeater;
		protected bool _hasHeatedPlatform;
		protected bool _hasFan;
		protected bool _hasValve;
		protected bool _hasCollet;
		/// <summary>
		/// Becomes true only when log_hbp parses as true; alwaysReadBuildPlatformTemp reports it.
		/// </summary>
		protected bool alwaysReadHBP = false;
		protected bool automatedBuildPlatformEnabled = false;

		public ToolModel()
		{
			_initialize();
		}

		public ToolModel( XmlNode n )
		{
			// The defaults are applied first, so any attribute missing from the node keeps its
			// default.
			_initialize();
			loadXML( n );
		}

		private void _initialize()
		{
			// set the _default_ values, if nothing is specified in a particular tool
			// defintion file, set these to have funciton like a generic extruder tool
			name = "Generic Tool";
			toolClass = "tool";
			material = "unknown";
			index = -1;
			MotorDirection = MOTOR_CLOCKWISE;
			disableMotor();
			SpindleDirection = MOTOR_CLOCKWISE;
			disableMotor();
			disableFloodCoolant();
			disableMistCoolant();
			disableFan();
			closeValve();
			closeCollet();
		}

		#region XML
		/// <summary>
		/// Reads each known attribute only when it is present, so absent ones keep their earlier
		/// values. Number and boolean parsing can throw. An exception outside the inner try blocks
		/// is logged by the outer catch and stops loading, which leaves the later fields and the
		/// tool info text as they were.
		/// </summary>
		public void loadXML( XmlNode node )
		{
			xml = node;
			try
			{
				String tmp = null;
				if ( xml.Attributes[ "name" ] != null )
				{
					tmp = xml.Attributes[ "name" ].Value;
					if ( tmp != null ) name = tmp;
				}
				if ( xml.Attributes[ "index" ] != null )
				{
					tmp = xml.Attributes[ "index" ].Value;
					if ( tmp != null ) index = Convert.ToInt32( tmp );
				}
				if ( xml.Attributes[ "type" ] != null )
				{
					tmp = xml.Attributes[ "type" ].Value;
					if ( tmp != null ) toolClass = tmp;
				}
				if ( xml.Attributes[ "material" ] != null )
				{
					tmp = xml.Attributes[ "material" ].Value;
					if ( tmp != null ) material = tmp;
				}
				if ( xml.Attributes[ "log_hbp" ] != null )
				{
					tmp = xml.Attributes[ "log_hbp" ].Value;
					// A value that is present but not a valid boolean string throws
					// FormatException, which ends loading through the outer catch.
					if ( ( tmp != null ) && ( Convert.ToBoolean( tmp ) == true ) )
						alwaysReadHBP = true;
				}

				// parameters of a motor comming from the xml file
				if ( xml.Attributes[ "motor" ] != null )
				{
					tmp = xml.Attributes[ "motor" ].Value;
					// Motor sub-attributes are read only when motor parses as true. Each sits in
					// its own try with an empty catch, so a missing or malformed one is skipped
					// without affecting the others.
					if ( tmp != null && Convert.ToBoolean( tmp ) )
					{
						_hasMotor = true;
						try
						{
							// A missing motor_steps throws NullReferenceException here. The empty
							// catch absorbs it and the motor stays a non-stepper.
							tmp = xml.Attributes[ "motor_steps" ].Value;
							if ( tmp != null && Convert.ToDouble( tmp, CultureInfo.InvariantCulture ) > 0 )
							{
								motorIsStepper = true;
								motorSteps = Convert.ToDouble( tmp, CultureInfo.InvariantCulture );
							}
						}
						catch ( Exception )
						{
						}
						try
						{
							tmp = xml.Attributes[ "stepper_axis" ].Value;
							if ( tmp != null && tmp.Length > 0 )
							{
								// The value is upper-cased before matching the AxisId names, so
								// the attribute's letter case does not matter. An unknown name
								// throws and is ignored.
								motorStepperAxis = (AxisId)( System.Enum.Parse( typeof( AxisId ), tmp.ToUpper() ) );
							}
						}
						catch ( Exception )
						{
						}
						try
						{
							tmp = xml.Attributes[ "default_rpm" ]?.Value;
							// Zero or negative values are ignored, so motorSpeedRPM keeps its
							// default of 0.
							if ( tmp != null && Convert.ToDouble( tmp, CultureInfo.InvariantCulture ) > 0 )
							{
								motorSpeedRPM = Convert.ToDouble( tmp, CultureInfo.InvariantCulture );
							}
						}
						catch ( Exception )
						{
						}
						try
						{
							tmp = xml.Attributes[ "default_pwm" ]?.Value;
							if ( tmp != null && Convert.ToInt32( tmp ) > 0 )
							{
								motorSpeedPWM = Convert.ToInt32( tmp );
							}
						}
						catch ( Exception )
						{
						}
						try
						{
							tmp = xml.Attributes[ "uses_relay" ]?.Value;
							if ( tmp != null )
							{
								// A true uses_relay only logs a notice here; nothing in this class
								// changes the PWM value because of it.
								motorUsesRelay = Convert.ToBoolean( tmp );
								if ( motorUsesRelay )
									Base.logger.severe( "Notice: Motor controller configured to use relay, PWM values will be overridden" );
							}
						}
						catch ( Exception )
						{
						}
					}
				}

				if ( xml.Attributes[ "fan" ] != null )
				{
					tmp = xml.Attributes[ "fan" ].Value;
					// The new value is ORed with the current flag, so a tool already marked as
					// having a fan keeps it even if a later loadXML says false; the heater and
					// platform flags below work the same way.
					hasFan = ( hasFan || Convert.ToBoolean( tmp ) );
				}
				if ( xml.Attributes[ "heater" ] != null )
				{
					tmp = xml.Attributes[ "heater" ].Value;
					hasHeater = ( hasHeater || Convert.ToBoolean( tmp ) );
				}
				if ( xml.Attributes[ "heatedplatform" ] != null )
				{
					tmp = xml.Attributes[ "heatedplatform" ].Value;
					hasHeatedPlatform = ( hasHeatedPlatform || Convert.ToBoolean( tmp ) );
				}

				// Builds the GetToolInfo line. For a tool named Extruder with a motor and a heater
				// it reads "Tool Axis <axis> is Extruder, with motor, heater, " followed by CRLF.
				// The axis is the enum name of motorStepperAxis, which is the enum's zero value
				// when stepper_axis was absent or could not be parsed.
				String thinfo = "Tool Axis " + this.motorStepperAxis.ToString() + " is ";
				thinfo += name+", with ";
				if (this._hasMotor) 
					thinfo += "motor, ";
				if (this.hasFan)    
					thinfo += "fan, ";
				if (this.hasHeater) 
					thinfo += "heater, ";
				if (this.hasHeatedPlatform) 
					thinfo += "hasHeatedPlatform.";
				
				thinfo += "\r\n";

				this.mToolInfo = thinfo;
			}

			catch ( Exception e ) { Base.logger.log( e.ToString() ); }

		}
		#endregion

		#region Basic Properties and Methods
		public string Name { get { return name; } set { name = value; } }
		public int Index { get { return index; } set { index = value; } }
		public string ToolClass { get { return toolClass; } set { toolClass = value; } }
		public int ToolStatus { get { return toolStatus; } set { toolStatus = value; } }

		#endregion

		#region Motor Methods/Properties
		public int MotorDirection { get { return motorDirection; } set { motorDirection = value; } }
		public double MotorSpeedRPM { get { return motorSpeedRPM; } set { motorSpeedRPM = value; } }
		public int MotorSpeedPWM { get { return motorSpeedPWM; } set { motorSpeedPWM = value; } }
		public double MotorSteps { get { return motorSteps; } set { motorSteps = value; } }
		public bool MotorUsesRelay { get { return motorUsesRelay; } set { motorUsesRelay = value; } }
		public double MotorSpeedReadingRPM { get { return motorSpeedReadingRPM; } set { motorSpeedReadingRPM = value; } }
		public int MotorSpeedReadingPWM { get { return motorSpeedReadingPWM; } set { motorSpeedReadingPWM = value; } }

		public void enableMotor() { motorEnabled = true; }

		public void disableMotor() { motorEnabled = false; }

		public bool isMotorEnabled() { return motorEnabled; }

		public bool hasMotor { get { return _hasMotor; } set { _hasMotor = value; } }
		public bool motorIsStepper { get { return _motorIsStepper; } set { _motorIsStepper = value; } }
		public string getMotorStepperAxisName() { return ""; }
		public AxisId MotorStepperAxis { get { return motorStepperAxis; } set { motorStepperAxis = value; } }
		#endregion

		#region Spindle Methods/Properties
		public int SpindleDirection { get { return spindleDirection; } set { spindleDirection = value; } }
		public double SpindleSpeedRPM { get { return spindleSpeedRPM; } set { spindleSpeedRPM = value; } }
		public int SpindleSpeedPWM { get { return spindleSpeedPWM; } set { spindleSpeedPWM = value; } }
		public double SpindleSpeedReadingRPM { get { return spindleSpeedReadingRPM; } set { spindleSpeedReadingRPM = value; } }
		public int SpindleSpeedReadingPWM { get { return spindleSpeedReadingPWM; } set { spindleSpeedReadingPWM = value; } }
		public void enableSpindle() { spindleEnabled = true; }

		public void disableSpindle() { spindleEnabled = false; }

		public bool isSpindleEnabled() { return spindleEnabled; }

		public bool hasSpindle() { return _hasSpindle; }
		#endregion

		#region Temperature Handling Methods
		public double TargetTemperature
		{
			get { return targetTemperature; }
			set { targetTemperature = value; }
		}

		public double CurrentTemperature
		{
			get { return currentTemperature; }
			set { currentTemperature = value; }
		}

		public bool hasHeater { get { return _hasHeater; } set { _hasHeater = value; } }
		public double PlatformTargetTemperature
		{
			get { return platformTargetTemperature; }
			set { platformTargetTemperature = value; }
		}
		public double PlatformCurrentTemperature
		{
			get { return platformCurrentTemperature; }
			set { platformCurrentTemperature = value; }
		}

		public bool hasHeatedPlatform { get { return _hasHeatedPlatform; } set { _hasHeatedPlatform = value; } }

		#endregion

		#region Flood Coolant Handling Methods
		public void enableFloodCoolant() { floodCoolantEnabled = true; }

		public void disableFloodCoolant() { floodCoolantEnabled = false; }

		public bool isFloodCoolantEnabled() { return floodCoolantEnabled; }
		#endregion

		#region Mist Coolant Handling Methods
		public void enableMistCoolant() { mistCoolantEnabled = true; }

		public void disableMistCoolant() { mistCoolantEnabled = false; }

		public bool isMistCoolantEnabled() { return mistCoolantEnabled; }
		#endregion

		#region HBP Methods/Properties
		public void setAutomatedBuildPlatformRunning( bool state ) { automatedBuildPlatformEnabled = state;  }
		public bool isAutomatedBuildPlatformEnabled( bool state ) { return automatedBuildPlatformEnabled; }
		#endregion

		#region Fan Methods
		public void enableFan() { fanEnabled = true; }

		public void disableFan() { fanEnabled = false; }

		public bool isFanEnabled() { return fanEnabled; }

		public bool hasFan { get { return _hasFan; } set { _hasFan = value; } }
		/// <summary>
		/// Reflects the log_hbp attribute read by loadXML.
		/// </summary>
		public bool alwaysReadBuildPlatformTemp() { return alwaysReadHBP; }
		#endregion

		#region Valve Methods/Properties
		public void openValve() { valveOpen = true; }

		public void closeValve() { valveOpen = false; }

		public bool isValveOpen() { return valveOpen; }

		public bool hasValve() { return _hasValve; }
		#endregion

		#region Collet Methods/Properties
		public void openCollet() { colletOpen = true; }

		public void closeCollet() { colletOpen = false; }

		public bool isColletOpen() { return colletOpen; }

		public bool hasCollet() { return _hasCollet; }
		#endregion

		public bool hasExtruderThermocouple()
		{
			return true;
		}

		public string GetToolInfo()
		{
			return mToolInfo;
		}
	}
}
