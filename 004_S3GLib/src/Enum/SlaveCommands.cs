namespace S3GLib.Enum
{
	/// <summary>
	/// Command codes of the tool (slave) packets, carried inside TOOL_QUERY and TOOL_COMMAND.
	/// SET_POT_VALUE is sent as a host action packet of its own.
	/// </summary>
	public enum SlaveCommands
	{
		GET_TEMP = 2,
		SET_TEMP = 3,
		SET_MOTOR_1_PWM = 4,
		SET_MOTOR_2_PWM = 5,
		SET_MOTOR_2_RPM = 7,
		TOGGLE_MOTOR_2 = 11,
		TOGGLE_FAN = 12,
		TOGGLE_VALVE = 13,
		SET_SERVO_1_POS = 14,
		SET_SERVO_2_POS = 15,
		GET_MOTOR_1_RPM = 17,
		GET_MOTOR_1_PWM = 18,
		GET_MOTOR_2_RPM = 19,
		GET_MOTOR_2_PWM = 20,
		SET_COOLING_FAN = 22,
		WRITE_TO_EEPROM = 26,
		AMB_ENABLE = 27,
		GET_PLATFORM_TEMP = 30,
		SET_PLATFORM_TEMP = 31,
		GET_SP = 32,
		GET_PLATFORM_SP = 33,
		GET_TOOL_STATUS = 36,
		GET_PID_STATE = 37,
		SET_POT_VALUE = 145
	}
}
