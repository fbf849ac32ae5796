namespace S3GLib.EEPROM
{
	/// <summary>
	/// Addresses of the board's EEPROM map (firmware 5.x layout). Multi-byte values are little-endian.
	/// </summary>
	public static class MightyBoard5XEEPROM
	{
		public const int AXIS_INVERSION = 0x0002;        // 1 byte, AxisInvertedFlags
		public const int ENDSTOP_INVERSION = 0x0004;     // 1 byte, EndstopInvertedFlags
		public const int DIGI_POT_SETTINGS = 0x0006;     // 5 x 1 byte
		public const int AXIS_HOME_POSITIONS = 0x000C;   // 5 x 4 bytes, steps
		public const int MACHINE_NAME = 0x0022;          // MAX_MACHINE_NAME_LEN bytes, NUL padded
		public const int MAX_MACHINE_NAME_LEN = 16;
		public const int TOOL_COUNT = 0x0042;            // 1 byte
		public const int THERM_TABLE = 0x0074;           // 2 x 16 bytes: r0, t0, beta (4 bytes each)
		public const int T0_DATA_BASE = 0x0100;          // 28 bytes of tool 0 data, ToolheadEEPROM offsets
		public const int T1_DATA_BASE = 0x011C;          // 28 bytes of tool 1 data
		public const int TOOLHEAD_OFFSET_SETTINGS = 0x0162; // 3 x 4 bytes, steps
		public const int ACCELERATION_SETTINGS = 0x016E; // status byte, then AccelerationOffsets

		/// <summary>Offsets inside ACCELERATION_SETTINGS (2-byte values).</summary>
		public enum AccelerationOffsets
		{
			Rate = 2,
			AxisRate = 4,       // 5 x 2 bytes
			MinimumSpeed = 14,
			AxisJerk = 16       // 5 x 2 bytes
		}

		/// <summary>Bits of the AXIS_INVERSION byte.</summary>
		public enum AxisInvertedFlags
		{
			X = 1, Y = 2, Z = 4, A = 8, B = 16, EXTRA = 128
		}

		/// <summary>Addresses of the thermistor table entries of sensor 'which'.</summary>
		public static class ECThermistorOffsets
		{
			public static int r0(int which) { return THERM_TABLE + which * 16; }
			public static int t0(int which) { return THERM_TABLE + which * 16 + 4; }
			public static int beta(int which) { return THERM_TABLE + which * 16 + 8; }
		}
	}

	/// <summary>
	/// Addresses added by the firmware 6.2 EEPROM map.
	/// </summary>
	public static class MightyBoard6X2EEPROM
	{
		public const int ACCELERATION_STATE = 0x0180;            // 1 byte
		public const int MAX_ACCELERATION_AXIS = 0x0182;         // 5 x 2 bytes
		public const int MAX_ACCELERATION_NORMAL_MOVE = 0x018C;  // 2 bytes
		public const int MAX_ACCELERATION_EXTRUDER_MOVE = 0x018E;// 2 bytes
		public const int MAX_SPEED_CHANGE = 0x0190;              // 5 x 2 bytes
		public const int JKN_ADVANCE_K = 0x019A;                 // 4 bytes, x 100000
		public const int JKN_ADVANCE_K2 = 0x019E;                // 4 bytes, x 100000
		public const int EXTRUDER_DEPRIME_STEPS = 0x01A2;        // 2 x 2 bytes
		public const int SLOWDOWN_FLAG = 0x01A6;                 // 1 byte
		public const int HEAT_DURING_PAUSE = 0x01A7;             // 1 byte
		public const int OVERRIDE_GCODE_TEMP = 0x01A8;           // 1 byte
		public const int AXIS_STEPS_PER_MM = 0x01B0;             // 5 x 4 bytes, x 1000000
		public const int AXIS_MAX_FEEDRATES = 0x01C4;            // 5 x 4 bytes, mm/min
		public const int AXIS_LENGTHS = 0x01D8;                  // 5 x 4 bytes, mm
		public const int HBP_PRESENT = 0x01EC;                   // 1 byte (4 reserved)
	}

	/// <summary>
	/// Offsets inside a tool's EEPROM data (T0_DATA_BASE / T1_DATA_BASE).
	/// </summary>
	public static class ToolheadEEPROM
	{
		public const int FEATURES = 0x0000;               // 2 bytes
		public const int EXTRA_FEATURES = FEATURES;       // the same 2 bytes
		public const int BACKOFF_STOP_TIME = 0x0008;      // 2 bytes, ms
		public const int BACKOFF_REVERSE_TIME = 0x000A;
		public const int BACKOFF_FORWARD_TIME = 0x000C;
		public const int BACKOFF_TRIGGER_TIME = 0x000E;
		public const int COOLING_FAN_SETTINGS = 0x0010;   // enable byte, then setpoint
	}

	/// <summary>
	/// Offsets of the cooling fan settings in a tool's EEPROM data.
	/// </summary>
	public static class CoolingFanOffsets
	{
		public const int COOLING_FAN_ENABLE = ToolheadEEPROM.COOLING_FAN_SETTINGS;
		public const int COOLING_FAN_SETPOINT_C = ToolheadEEPROM.COOLING_FAN_SETTINGS + 1;
	}
}
