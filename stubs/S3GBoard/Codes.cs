// Stand-in for an S3G printer board (a device that can't be had): the numbers of the S3G protocol and of the
// EEPROM map, as the driver (004_S3GLib MightyBoard.cs) sends and reads them.
namespace S3GBoard
{
    static class Host
    {
        // queries (below 0x80): answered at once
        public const byte GET_VERSION = 0, INIT = 1, ABORT = 7, PAUSE_RESUME = 8, TOOL_QUERY = 10, IS_FINISHED = 11,
            READ_FROM_EEPROM = 12, WRITE_TO_EEPROM = 13, CAPTURE_TO_FILE = 14, END_CAPTURE = 15, PLAYBACK_CAPTURE = 16,
            RESET = 17, LIST_FILES = 18, GET_BUILD_NAME = 20, GET_POSITION = 21, GET_COMMUNICATIONS_STATS = 25;
        // actions (0x80 and above): queued motion and settings; these are what an SD capture stores
        public const byte FIND_AXES_MINIMUM = 131, FIND_AXES_MAXIMUM = 132, DELAY = 133, CHANGE_TOOL = 134,
            WAIT_FOR_TOOL = 135, TOOL_COMMAND = 136, ENABLE_AXES = 137, QUEUE_ABSOLUTE_POINT_NEW = 139, SET_POSITION = 140,
            WAIT_FOR_PLATFORM = 141, QUEUE_POINT_NEW = 142, STORE_HOME_POSITIONS = 143, RECALL_HOME_POSITIONS = 144,
            SET_POT_VALUE = 145, SET_RGB_LED = 146, BUZZER_REPEATS = 147, USER_INPUT = 148, DISPLAY_MESSAGE = 149,
            UPDATE_BUILD_PROGRESS = 150, PLAY_SONG = 151, LEGACY_RESET_TO_FACTORY = 152, STORE_HOST_ACTION = 153,
            SEND_HOST_NOTIFICATION = 154, QUEUE_EXTENDED_POINT_NEW = 155, QUEUE_AND_SET_ACCELERATION_TOGGLE = 156,
            ADVANCED_VERSION_INFO = 157, PAUSE_AT_ZPOS = 158, RECALL_HOST_ACTION = 159;
        // DISPLAY_MESSAGE option bits: the last part of the message; add the text to the message shown
        public const int LAST_MESSAGE = 1, APPEND_TO_MESSAGE = 4;
    }

    static class Slave
    {
        // tool queries (inside TOOL_QUERY) and tool actions (inside TOOL_COMMAND, which carry a length byte)
        public const byte GET_TEMP = 2, SET_TEMP = 3, SET_MOTOR_1_PWM = 4, SET_MOTOR_2_PWM = 5, SET_MOTOR_2_RPM = 7,
            TOGGLE_MOTOR_2 = 11, TOGGLE_FAN = 12, TOGGLE_VALVE = 13, SET_SERVO_1_POS = 14, SET_SERVO_2_POS = 15,
            GET_MOTOR_1_RPM = 17, GET_MOTOR_1_PWM = 18, GET_MOTOR_2_RPM = 19, GET_MOTOR_2_PWM = 20, SET_COOLING_FAN = 22,
            WRITE_TO_EEPROM = 26, AMB_ENABLE = 27, GET_PLATFORM_TEMP = 30, SET_PLATFORM_TEMP = 31, GET_SP = 32,
            GET_PLATFORM_SP = 33, GET_TOOL_STATUS = 36, GET_PID_STATE = 37;
    }

    static class Reply
    {
        public const byte GENERIC_ERROR = 0x80, SUCCESS = 0x81, CRC_MISMATCH = 0x83, UNSUPPORTED = 0x85;
        // SD card codes (the driver's convertSDCode)
        public const byte SD_SUCCESS = 0, SD_LOCKED = 6, SD_NO_FILE = 7;
    }

    static class Map
    {
        // EEPROM addresses the driver reads at connect and the board itself uses
        public const int SIZE = 4096, MACHINE_NAME = 0x22, TOOL_COUNT = 0x42, DIGI_POT_SETTINGS = 0x06,
            AXIS_HOME_POSITIONS = 0x0C, ACCELERATION_STATE = 0x0180, AXIS_STEPS_PER_MM = 0x01B0, AXIS_LENGTHS = 0x01D8,
            T0_DATA_BASE = 0x100, T1_DATA_BASE = 0x11C,
            THERM_TABLE = 0x74; // per sensor 16 bytes: r0, t0, beta (4 bytes each)
    }
}
