/*
 * Uploads a G-code file to a printer over TCP port 5050. Connect starts an asynchronous connect,
 * and ConnectCallback opens the stream and starts the writer and reader threads. SendFile queues
 * an open command 'W' with an 8.3 name, the file as 'D' chunks and an end command 'E'. The writer
 * sends one command per reply. ReadLoop reads 10-byte replies, and AnalyzeResponse turns them into
 * FileSendingChanged events or a resend and then wakes the writer. Disconnect stops both threads
 * and closes the socket.
 */
using System;

using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using System.Collections.Generic;
using System.Linq;
namespace MileRia.Connection
{
    public class WTcpClient : WNetBase
    {
        /// <summary>
        /// Reports Start, Process with a percentage, End with 100, Error, or Cancel with 0.
        /// </summary>
        public event EventHandler<(FileSendingState status, double percentage)> FileSendingChanged;

        private TcpClient tcpClient;
        private NetworkStream stream;

        private readonly object locker = new object();
        private readonly int TcpPort = 5050;

        /// <summary>
        /// The 8.3 name sent to the printer by the last SendFile.
        /// </summary>
        public string LastShortName { get; private set; }

        public WTcpClient()
        {
        }

        public override void Connect(string ip)
        {
            try
            {
                // Clears the abortRead left by an earlier Disconnect so the next reader can run.
                ResetAbort();
                // A read on this socket times out after 10 ms.
                tcpClient = new TcpClient()
                {
                    ReceiveTimeout = 10,
                };
                Connected = WNetStatus.Connecting;
                // Returns at once; the outcome arrives in ConnectCallback, with the client as its
                // state object.
                tcpClient.BeginConnect(ip, TcpPort, ConnectCallback, tcpClient);
            }
            catch (Exception)
            {
                Connected = WNetStatus.Error;
                throw;
            }
        }

        private bool abortRead;

        /// <summary>
        /// The read flag is set and the queue emptied before the socket closes, and the state becomes
        /// Disconnected. Clearing writeThread ends the writer, and the read flag ends the reader.
        /// </summary>
        public override void Disconnect()
        {
            abortRead = true;
            InjectCommands.Clear();
            TcpDisconnect();
            Connected = WNetStatus.Disconnected;
            try
            {
                writeThread = null;
            }
            catch (System.Threading.ThreadAbortException)
            {
                writeThread = null;
            }

            Task.Run(() =>
            {
                try
                {
                    readThread = null;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    readThread = null;
                }
            });
        }

        private void TcpDisconnect()
        {
            if (tcpClient != null)
            {
                try
                {
                    // Errors while closing are ignored, and the field is cleared even then, so a
                    // late ConnectCallback sees null and returns.
                    tcpClient.Client?.Close();
                    tcpClient.Close();
                }
                catch (Exception)
                {
                }
                tcpClient = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Drops every queued command, including the rest of a file, and tells listeners the
        /// transfer was cancelled.
        /// </summary>
        public void ResetFileSendStatus()
        {
            lock (InjectCommands)
            {
                InjectCommands.Clear();
            }
            FileSendingChanged?.Invoke(this, (FileSendingState.Cancel, 0.0));
        }

        protected override void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // The client was cleared by Disconnect before the connect finished, so there is
                // nothing to do.
                if (tcpClient?.Client == null)
                    return;
                // On failure this first sets Disconnected; EndConnect then throws SocketException
                // and the state becomes Error.
                Connected = tcpClient.Connected ? WNetStatus.Connected : WNetStatus.Disconnected;
                if (tcpClient.Connected)
                {
                    stream = tcpClient.GetStream();
                    // Each thread starts only when none is recorded; Disconnect clears both
                    // fields, so a later connect starts new ones.
                    if (writeThread == null)
                    {
                        writeThread = new Thread(WriteLoop) { IsBackground = true };
                        writeThread.Start();
                    }
                    if (readThread == null)
                    {
                        readThread = new Thread(ReadLoop) { IsBackground = true };
                        readThread.Start();
                    }
                }
                tcpClient.EndConnect(ar);
            }
            catch (SocketException)
            {
                Connected = WNetStatus.Error;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Before the stream is open nothing is sent.
            stream?.Write(buffer, offset, count);
        }

        void ResetAbort()
        {
            abortRead = false;
        }

        public override void ReadLoop()
        {
            try
            {
                while (!abortRead)
                {
                    // Polls every 2 ms. ReadTcpClientSteam returns at once when no whole reply
                    // has arrived.
                    System.Threading.Thread.Sleep(2);
                    if (stream.CanRead)
                    {
                        try
                        {
                            ReadTcpClientSteam();
                        }
                        catch (ThreadAbortException)
                        {
                            return;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        // 读取Steam中的数据
        public void ReadTcpClientSteam()
        {
            if (tcpClient.Available < 10)
                return;

            // Replies are read in 10-byte blocks, each once it has arrived whole. Byte 2 holds the
            // acknowledged command and byte 3 its status.
            int size = 10;
            byte[] buffer = new byte[size];
            stream.Read(buffer, 0, size);
            AnalyzeResponse(buffer);
        }
        public override void AnalyzeResponse(byte[] payload)
        {
            // A reply shorter than 4 bytes counts as an error, and the last command is sent again.
            if (payload.Length < 4)
            {
                FileSendingChanged?.Invoke(this, (FileSendingState.Error, 0));
                resend = true;
            }
            else
            {
                double completion;
                switch (payload[2])
                {
                    case (byte)'D':
                        // sendLineCount includes 'W' and 'E', so with 3 data chunks it is 5; the
                        // reply to the first chunk comes after 2 sends and gives 2 * 100 / 5 = 40.
                        completion = sendLineNums * 100.0 / sendLineCount;

                        // Status '1' reports an error without a resend, '2' repeats the chunk, and
                        // anything else counts as progress.
                        if (payload[3] == '1')
                        {
                            FileSendingChanged?.Invoke(this, (FileSendingState.Error, 0));
                            break;
                        }
                        if (payload[3] == '2')
                        {
                            resend = true;
                            break;
                        }

                        FileSendingChanged?.Invoke(this, (FileSendingState.Process, completion));
                        var allSeconds = stopwatch.Elapsed.TotalSeconds;
                        var speed = sendSize / 1024 / allSeconds;

                        break;
                    case (byte)'E':

                        FileSendingChanged?.Invoke(this, (FileSendingState.End, 100));
                        stopwatch.Stop();
                        break;
                    case (byte)'W':
                        // Start is raised before the status is checked, so a failed open gives
                        // Start and then Error.
                        FileSendingChanged?.Invoke(this, (FileSendingState.Start, 0));
                        if (payload[3] == '1')
                        {
                            FileSendingChanged?.Invoke(this, (FileSendingState.Error, 0));
                            break;
                        }
                        if (payload[3] == '2')
                        {
                            resend = true;
                            break;
                        }
                        break;
                }
            }
            // Every reply, errors included, releases the writer for the next or the repeated
            // command.
            WriteEventSet();
        }

        public void SendFile(List<string> lines, string longName)
        {
            // Fewer than two lines sends nothing. Otherwise the line counters restart and the
            // stopwatch starts for this file.
            if (lines.Count < 2)
                return;

            if (string.IsNullOrEmpty(longName))
            {
                longName = "WIFI";
            }

            sendLineNums = 0;
            sendLineCount = 0;
            stopwatch = System.Diagnostics.Stopwatch.StartNew();

            // 'W' opens the file on the printer under its short name with a leading '/'. Every
            // command here passes preInject, so it is queued whatever the connection state.
            LastShortName = FileNameHelper.Get83GcodeName(longName);
            InjectCommandLast('W', "/" + LastShortName, true);
            string fileContentStr = "";

            foreach (var line in lines)
            {
                // Lines are joined with CRLF. A chunk closes once it reaches BlockSize characters
                // or at a line whose text equals the last line, so the tail is always flushed.
                // With 52-character lines, four lines make 208 characters and close a chunk.
                fileContentStr += line + "\r\n";
                if (fileContentStr.Length >= BlockSize || line == lines.Last())
                {
                    InjectCommandLast('D', fileContentStr, true);
                    fileContentStr = "";
                    sendLineCount++;
                }
            }

            // 'E' carries a single line feed; the 2 added count 'W' and 'E' in the progress
            // figure.
            InjectCommandLast('E', new byte[] { 0x0A }, true);
            sendLineCount += 2;
        }
    }
}
