namespace S3GLib.Machine
{
    /// <summary>
    /// Represents the possible states and transitions of a machine
    /// </summary>
    public class MachineState : System.ICloneable
    {
        public enum State
        {
            /// <summary>
            /// Error condition, user should be warned during transition into this state.
            /// </summary>
            ERROR = 6,

            /// <summary>
            /// The machine is not attached, nor expected to be attached. Corresonds to isConnected() == false
            /// </summary>
            NOT_ATTACHED = 0,
            /// <summary>
            /// An attempt to communicate with the machine has been made, Corresonds to isConnected() == false
            /// </summary>
            CONNECTING = 1,
            /// <summary>
            /// Machine is attached, and ready for interactive output. Corresonds to isConnected() == true.
            /// </summary>
            READY = 2,
            /// <summary>
            /// Busy building, and can not accept host commands.  Corresonds to isConnected() == true.
            /// </summary>
            BUILDING = 3,
            /// <summary>
            /// Busy building, and can accept host commands.
            /// </summary>
            BUILDING_OFFLINE = 4,
            /// <summary>
            /// Machine is in a paused state, waiting for input. Corresonds to isConnected() == true.
            /// </summary>
            PAUSED = 5
        }

        public State state { get; private set; }

        public MachineState(State state)
        {
            this.state = state;
        }

        /// <summary>
        /// Gets the current state of this machine
        /// </summary>
        /// <returns>An element of the State enumeration with the current state</returns>
        public State getState()
        {
            return this.state;
        }

        /// <summary>
        /// Determines if the machine is currently building
        /// </summary>
        /// <returns>True if the machine is currently building, false otherwise.</returns>
        public bool isBuilding() { return this.state == State.BUILDING || this.state == State.PAUSED || this.state == State.BUILDING_OFFLINE; }
        /// <summary>
        /// Determines if the machine is currently connected
        /// </summary>
        /// <returns>True if the machine is connected, false otherwise</returns>
        public bool isConnected() { return this.state == State.READY || this.state == State.BUILDING || this.state == State.PAUSED || this.state == State.ERROR; }

        /// <summary>
        /// Determines if the machine is currently ready to print
        /// </summary>
        /// <returns>True if the machine is connected and ready to print, false otherwise</returns>
        public bool canPrint() { return this.state == State.READY; }

        /// <summary>
        /// Determines if the machine is currently printing
        /// </summary>
        /// <returns>True if the machine is building or paused, false otherwise</returns>
        public bool isPrinting() { return this.state == State.BUILDING || this.state == State.BUILDING_OFFLINE || this.state == State.PAUSED; }

        /// <summary>
        /// Determines if the machine is currently paused
        /// </summary>
        /// <returns>True if the machine is paused, false otherwise</returns>
        public bool isPaused() { return this.state == State.PAUSED; }

        /// <summary>
        /// Determines if the machine can be configured
        /// </summary>
        /// <returns>True if the machine is connected and not printing, false otherwise</returns>
        public bool isConfigurable() { return this.isConnected() && !this.isPrinting(); }

        /// <summary>
        /// Determines if the given MachineState is equal to this instance.
        /// </summary>
        /// <param name="other">The instance to test equality against</param>
        /// <returns>True if other has the same state as this, false otherwise</returns>
        public bool equals(MachineState other)
        {
            return other.state == this.state;
        }

        public object Clone()
        {
            try
            {
                return this.MemberwiseClone();
            }
            catch (System.Exception)
            {
                //should not happen
                return null;
            }
        }
    }
}
