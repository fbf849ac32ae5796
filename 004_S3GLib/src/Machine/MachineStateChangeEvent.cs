using System;

namespace S3GLib.Machine
{
    /// <summary>
    /// Represents an event where the state of a machine changes.
    /// </summary>
    public class MachineStateChangeEvent : EventArgs
    {
        private MachineInterface source;
        private MachineState current;
        private string message;
        
        /// <summary>
        /// Creates a new MachineStateChangeEvent with the given source machine and new state
        /// </summary>
        /// <param name="machine">The source of the state change event</param>
        /// <param name="current">The new current state of the machine</param>
        public MachineStateChangeEvent(MachineInterface machine,MachineState current)
        {
            this.source = machine;
            this.current = current;
            this.message = null;
        }

        /// <summary>
        /// Creates a new MachineStateChangeEvent with the given source machine and new state
        /// </summary>
        /// <param name="source">The source of the state change event</param>
        /// <param name="current">The new current state of the machine</param>
        /// <param name="message">A message associated with the state change, if any.  May be null.</param>
        public MachineStateChangeEvent(MachineInterface source, MachineState current, string message)
        {
            this.source = source;
            this.current = current;
            this.message = message;
        }

        /// <summary>
        /// Gets the source of the state change.
        /// </summary>
        /// <returns>The source of the state change</returns>
        public MachineInterface getSource()
        {
            return this.source;
        }

        /// <summary>
        /// Gets the new state of the machine.
        /// </summary>
        /// <returns>The new machine state</returns>
        public MachineState getState()
        {
            return this.current;
        }

        /// <summary>
        /// Gets the message associated with the event.
        /// </summary>
        /// <returns>The message associated with the event, or null if none was provided.</returns>
        public string getMessage()
        {
            return this.message;
        }
    }
}
