/*
 * Keeps separate FIFO queues for state-change, progress and tool-status events, plus a list of
 * listeners that sendMessages delivers state-change events to.
 */
using System.Collections.Generic;

namespace S3GLib.Machine
{
    public class MachineCallbackHandler
    {
        
        private Queue<MachineStateChangeEvent> machineStateChangeEventQueue;
        private Queue<MachineProgressEvent> machineProgressEventQueue;
        private Queue<MachineToolStatusEvent> machineToolStatusEventQueue;

        /// <summary>
        /// Initialised at declaration, so it is an empty list rather than null before any listener
        /// is held.
        /// </summary>
        private List<MachineListener> listeners = new List<MachineListener>();

        public MachineCallbackHandler() {
            this.machineStateChangeEventQueue = new Queue<MachineStateChangeEvent>();
            this.machineProgressEventQueue = new Queue<MachineProgressEvent>();
            this.machineToolStatusEventQueue = new Queue<MachineToolStatusEvent>();
        }

        private void sendMessages()
        {
            // Drains the state-change queue oldest first. Each dequeued event goes to every
            // listener, in list order, before the next event is taken, so the queue is empty when
            // the loop ends.
            while (this.machineStateChangeEventQueue.Count>0)
            {
                MachineStateChangeEvent e = this.machineStateChangeEventQueue.Dequeue();
                foreach (MachineListener listener in this.listeners)
                {
                    listener.machineStateChanged(e);
                }
            }
        }

        public void run()
        {
        }


        public void addMachineListener(MachineListener listener)
        {
        }

        public void removeMachineListener(MachineListener listener)
        {
        }

        public void schedule(MachineStateChangeEvent status)
        {
        }
        public void schedule(MachineProgressEvent progress)
        {
        }
        public void schedule(MachineToolStatusEvent e)
        {
        }
    }
}
