using System;

namespace S3GLib.Enum
{
	public enum EndstopsType { NONE, MIN, MAX, BOTH }

	public enum MachineType { Daldanix, Wedo }

	/// <summary>Requests a Machine schedules on its MachineThread.</summary>
	public enum RequestType
	{
		CONNECT, DISCONNECT, RESET, BUILD_DIRECT, BUILD_TO_FILE, BUILD_TO_REMOTE_FILE, BUILD_REMOTE,
		PAUSE, UNPAUSE, STOP_MOTION, STOP_ALL, RUN_COMMAND, SHUTDOWN
	}

	/// <summary>A query is answered at once and never retried later; a command may be.</summary>
	public enum CommandType { QUERY, COMMAND }

	/// <summary>Version of the .x3g stream a build to file targets; 0 means "the connected bot decides".</summary>
	public enum BotToFileVersionInfo { NONE = 0, JETTY_ACCELERATION = 1 }

	[Flags]
	public enum DisplayMessageOptions { LAST_MESSAGE = 1, WAIT_FOR_BUTTON = 2, APPEND_TO_MESSAGE = 4 }

	[Flags]
	public enum EndstopInvertedFlags { PRESENT = 0x80, INVERTED = 0x01 }

	/// <summary>Endstop setting as the raw EEPROM byte.</summary>
	public enum EndstopType
	{
		NOT_PRESENT = 0,
		NON_INVERTED = EndstopInvertedFlags.PRESENT,
		ALL_INVERTED = EndstopInvertedFlags.PRESENT | EndstopInvertedFlags.INVERTED
	}

	/// <summary>Emergency-stop setting as the raw EEPROM byte.</summary>
	public enum EstopType { NOT_PRESENT = 0, ACTIVE_HIGH = 1, ACTIVE_LOW = 2 }

	/// <summary>Answer of the SD card to capture, playback and listing.</summary>
	public enum SDResponseCode
	{
		SUCCESS, FAIL_NO_CARD, FAIL_INIT, FAIL_PARTITION, FAIL_FS, FAIL_ROOT_DIR, FAIL_LOCKED, FAIL_NO_FILE, FAIL_GENERIC
	}

	/// <summary>Offsets of the PID terms in a tool's EEPROM data.</summary>
	public enum ExtruderPIDTermOffsets { P_TERM_OFFSET = 2, I_TERM_OFFSET = 4, D_TERM_OFFSET = 6 }

	public enum EEPROMParams
	{
		ACCEL_ADVANCE_K, ACCEL_ADVANCE_K2,
		ACCEL_EXTRUDER_DEPRIME_A, ACCEL_EXTRUDER_DEPRIME_B,
		ACCEL_MAX_ACCELERATION_X, ACCEL_MAX_ACCELERATION_Y, ACCEL_MAX_ACCELERATION_Z, ACCEL_MAX_ACCELERATION_A, ACCEL_MAX_ACCELERATION_B,
		ACCEL_MAX_EXTRUDER_NORM, ACCEL_MAX_EXTRUDER_RETRACT,
		ACCEL_MAX_SPEED_CHANGE_X, ACCEL_MAX_SPEED_CHANGE_Y, ACCEL_MAX_SPEED_CHANGE_Z, ACCEL_MAX_SPEED_CHANGE_A, ACCEL_MAX_SPEED_CHANGE_B,
		ACCEL_SLOWDOWN_FLAG, OVERRIDE_GCODE_TEMP, PREHEAT_DURING_PAUSE
	}
}
