using System.Linq;

using S3GLib.GCode;
using S3GLib.Command;
using S3GLib.Enum;


namespace S3GLib.Machine
{
    /// <summary>
    /// Represents a command that can be run on a machine.
    /// </summary>
    public class MachineCommand
    {
        public RequestType type;
        public GCodeSource source;
        public string remoteName;
        public DriverCommand command;
        public int baud;
        /// <summary>
        /// Initializes a new machine command.
        /// </summary>
        /// <param name="type">The type of request being sent to the machine</param>
        /// <param name="source">The gcode source to build from, or null if not applicable</param>
        /// <param name="remoteName">The remote filename to use, or null if not applicable</param>
        public MachineCommand(RequestType type, GCodeSource source, string remoteName, int baud = 115200)
        {
            this.type = type;
            this.source = source;
            this.remoteName = remoteName;
            this.baud = baud;
            this.command = null;
        }

        /// <summary>
        /// Initializes a MACHINE_COMMAND RequestType with the given driver command to run on the machine's driver.
        /// </summary>
        /// <param name="type">The type of request being sent to the machine.  For this constructor, only MACHINE_COMMAND is a valid RequestType.</param>
        /// <param name="command">The driver command to execute on the machine</param>
        public MachineCommand(RequestType type, DriverCommand command)
        {
            this.type = type;
            this.command = command;
            this.source = null;
            this.remoteName = null;
            this.baud = 115200;
        }

    }
}
