/*
 * Two EventArgs types each carry one connection state, fixed at construction: one a printer
 * connection state, one an Octo connection state.
 */
using System;

namespace MileRia.Connection
{
    public class PrinterConnectionEventArgs : EventArgs
    {
        public PrinterConnectionState State { get; private set; }

        public PrinterConnectionEventArgs(PrinterConnectionState state)
        {
            State = state;
        }
    }

    public class OctoConnectionEventArgs : EventArgs
    {
        public OctoConnectionState State { get; private set; }

        public OctoConnectionEventArgs(OctoConnectionState state)
        {
            State = state;
        }
    }
}
