/*
 * Shared base for the printer network links. Callers queue PayloadStruct commands in
 * InjectCommands. A writer thread running WriteLoop takes them one at a time through
 * TrySendNextLine and Write, and subclasses route Write to their socket. After each send the
 * writer blocks on writeEvent until a subclass's AnalyzeResponse calls WriteEventSet or 5 s pass,
 * so commands go out one per reply. A reply can set resend to repeat lastPayload. Callers lock
 * InjectCommands around queue changes, and state changes are reported through ConnectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MileRia.Connection
{
    public abstract class WNetBase
    {
        /// <summary>
        /// Set by a reply handler so the next send repeats lastPayload instead of taking a queued
        /// command.
        /// </summary>
        protected bool resend;
        protected PayloadStruct lastPayload;
        protected System.Diagnostics.Stopwatch stopwatch;

        /// <summary>
        /// Queued commands sent so far, resends not counted; subclasses compare it with
        /// sendLineCount to get progress.
        /// </summary>
        protected int sendLineNums;
        protected int sendLineCount;             
        /// <summary>
        /// Bytes of queued commands sent, summed from each command's AllByteLength.
        /// </summary>
        protected int sendSize;                      

        public LinkedList<PayloadStruct> InjectCommands { get; private set; }

        /// <summary>
        /// Auto-reset: one Set releases one WaitOne in WriteLoop and then clears itself.
        /// </summary>
        protected AutoResetEvent writeEvent;

        protected Thread writeThread;
        protected Thread readThread;
        public EventHandler<string> ErrorShow;

        public event EventHandler<WNetStatus> ConnectionChanged;

        private WNetStatus connected;
        /// <summary>
        /// Events fire only when the value changes, so writing the same state again stays silent;
        /// each change raises ConnectionChanged and then the UdpPrinter status event.
        /// </summary>
        public WNetStatus Connected
        {
            get { return connected; }
            protected set
            {
                if (connected != value)
                {                    
                    connected = value;
                    ConnectionChanged?.Invoke(this, connected);
                    UdpPrinter.UdpPrinterStatusChanged?.Invoke(this, UdpPrinter.UdpPrinterStatus);
                }
            }
        }
        /// <summary>
        /// Upper bound in characters for one file data chunk when a subclass splits a file into
        /// commands.
        /// </summary>
        public readonly int BlockSize = 200;
        public UdpPrinter UdpPrinter { get; set; } = new UdpPrinter();

        public WNetBase()
        {
            writeEvent = new AutoResetEvent(false);
            InjectCommands = new LinkedList<PayloadStruct>();
        }


        public abstract void Connect(string ip);
        public abstract void ReadLoop();
        public abstract void Disconnect();



        protected virtual void ConnectCallback(IAsyncResult ar)
        {
        }

        /// <summary>
        /// Runs on the writer thread. After each sent payload it waits up to 5 s for a response
        /// handler to call WriteEventSet, so the next command follows the reply or the timeout. Any
        /// exception is logged and the loop restarts. It ends once writeThread no longer names this
        /// thread (Disconnect clears it).
        /// </summary>
        public virtual void WriteLoop()
        {
            bool abortTheThread = false;
            //开启无限循环    
            do
            {
                try
                {
                    while (writeThread == Thread.CurrentThread)
                    {
                        if (TrySendNextLine())
                        {
                            writeEvent.WaitOne(5000);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    abortTheThread = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            } while (!abortTheThread && writeThread == Thread.CurrentThread);
        }

        public void WriteEventSet()
        {
            writeEvent.Set();
        }

        public void WriteEventReSet()
        {
            writeEvent.Reset();
        }

        /// <summary>
        /// Returns true when something was sent, so WriteLoop waits for a reply, and false when
        /// nothing was queued. A resend adds nothing to sendLineNums or sendSize. A queued command
        /// is sent before it is removed, so if Write throws it stays at the head and the exception
        /// reaches WriteLoop.
        /// </summary>
        protected bool TrySendNextLine()
        {
            try
            {
                if (resend)
                {
                    SendBufferedCommand(lastPayload);
                    resend = false;
                    return true;
                }

                if (InjectCommands.Count > 0)
                {
                    lock (InjectCommands)
                    {
                        PayloadStruct command = InjectCommands.First.Value;
                        lastPayload = command;
                        SendBufferedCommand(command);
                        sendLineNums++;
                        sendSize += command.AllByteLength;
                        InjectCommands?.RemoveFirst();
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return false;
        }

        public void SendBufferedCommand(PayloadStruct payload)
        {
            // A null payload sends nothing.
            if (payload == null)
                return;

            byte[] data = payload.Buffer();
            Write(data, 0, data.Length);
        }

        public void Write(byte data)
        {
            byte[] buffer = { data };
            Write(buffer, 0, 1);
        }

        public void Write(char c)
        {
            byte[] buffer = { (byte)c };
            Write(buffer, 0, 1);
        }

        /// <summary>
        /// Sends the value as two bytes, high byte first: 300 becomes 0x01 0x2C. Outside 0 to
        /// 65535, Convert.ToByte throws, the catch leaves the unfilled bytes at 0, and two bytes
        /// are still sent.
        /// </summary>
        public void Write(int data)
        {
            byte[] buffer = new byte[2];
            try
            {
                buffer[0] = Convert.ToByte(data >> 8);    // high 8 bits
                buffer[1] = Convert.ToByte(data & 0xff);   // low 8 bits
            }
            catch (Exception)
            {
            }
            Write(buffer, 0, 2);
        }

        /// <summary>
        /// Encodes with Encoding.Default, so the bytes follow the runtime's default encoding; null
        /// or empty text sends nothing.
        /// </summary>
        public void Write(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            var btArray = System.Text.Encoding.Default.GetBytes(text);
            Write(btArray, 0, btArray.Length);
        }

        public void Write(byte[] buffer)
        {
            // A null buffer is passed on with a count of 0.
            Write(buffer, 0, buffer?.Length ?? 0);
        }

        /// <summary>
        /// Does nothing here; each subclass sends the bytes over its own socket.
        /// </summary>
        public virtual void Write(byte[] buffer, int offset, int count)
        {
        }

        /// <summary>
        /// Empty here; subclasses parse replies and call WriteEventSet so the writer moves on.
        /// </summary>
        public virtual void AnalyzeResponse(byte[] payload)
        {
        }

        /// <summary>
        /// Each Inject method drops the command unless the link is Connected or preInject is true,
        /// which lets a caller queue commands before the connection is up. This one puts the
        /// command at the head, so it is sent next, but does not wake the writer.
        /// </summary>
        public void InjectCommandFirst(char cmd, bool preInject = false)
        {
            if (connected != WNetStatus.Connected && !preInject)
            {
                return;
            }

            PayloadStruct command = new PayloadStruct(cmd);

            lock (InjectCommands)
            {
                InjectCommands.AddFirst(command);
            }
        }
        public void InjectCommandFirst(char cmd, string str, bool preInject = false)
        {
            if (connected != WNetStatus.Connected && !preInject)
            {
                return;
            }
            PayloadStruct command = new PayloadStruct(cmd, str);

            lock (InjectCommands)
            {
                InjectCommands.AddFirst(command);
            }
        }
        /// <summary>
        /// Appends to the tail, so the command follows everything already queued.
        /// </summary>
        public void InjectCommandLast(char cmd, bool preInject = false)
        {
            if (connected != WNetStatus.Connected && !preInject)
            {
                return;
            }
            PayloadStruct command = new PayloadStruct(cmd);

            lock (InjectCommands)
            {
                InjectCommands.AddLast(command);
            }
        }

        public void InjectCommandLast(char cmd, byte[] buffer, bool preInject = false)
        {
            if (connected != WNetStatus.Connected && !preInject)
            {
                return;
            }
            PayloadStruct command = new PayloadStruct(cmd, buffer);
            lock (InjectCommands)
            {
                InjectCommands.AddLast(command);
            }
        }


        public void InjectCommandLast(char cmd, string str, bool preInject = false)
        {
            if (connected != WNetStatus.Connected && !preInject)
            {
                return;
            }
            PayloadStruct command = new PayloadStruct(cmd, str);

            lock (InjectCommands)
            {
                InjectCommands.AddLast(command);
            }
        }

        /// <summary>
        /// Puts the command at the head and also wakes the writer, so it goes out without waiting
        /// for the current reply or the 5 s timeout.
        /// </summary>
        public void InjectImmediateCommand(char cmd, string str, bool preInject = false)
        {
            if (connected != WNetStatus.Connected && !preInject)
            {
                return;
            }
            PayloadStruct command = new PayloadStruct(cmd, str);
            lock (InjectCommands)
            {
                InjectCommands.AddFirst(command);
            }

            WriteEventSet();
        }

        public void InjectImmediateCommand(char cmd, bool preInject = false)
        {
            if (connected != WNetStatus.Connected && !preInject)
            {
                return;
            }
            PayloadStruct command = new PayloadStruct(cmd);
            lock (InjectCommands)
            {
                InjectCommands.AddFirst(command);
            }

            WriteEventSet();
        }

        /// <summary>
        /// The items go to the front of the queue in their order, so the first item of cmds is sent first.
        /// </summary>
        public void InjectImmediateCommands(List<PayloadStruct> cmds, bool preInject = false)
        {
            if (connected != WNetStatus.Connected && !preInject)
            {
                return;
            }
            lock (InjectCommands)
            {
                foreach (var cmd in Enumerable.Reverse(cmds))
                {
                    InjectCommands.AddFirst(cmd);
                }
            }

            WriteEventSet();
        }

        /// <summary>
        /// Lets callers skip queuing a command of this kind while one is still pending.
        /// </summary>
        public bool HasInjectedCommand(char cmd)
        {
            bool has = false;

            lock (InjectCommands)
            {
                has = InjectCommands.Any(ps => ps.Command == cmd);
            }

            return has;
        }
    }
}
