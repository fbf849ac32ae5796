/*
 * Controls one printer over UDP port 5060. Connect points a sender at the printer, binds a
 * receiver to the same local port, starts the writer and reader threads and a 2 s status timer,
 * and queues a heartbeat and a version request. On each tick CheckPrinterStatus measures how long
 * no reply came, moves the state between Connecting, Connected and Timeout, and queues status,
 * temperature and detail polls. Each reply goes through Packet into UdpPrinter, marks the link
 * Connected and wakes the writer. Jog, Home and CancelPrint push G-code or one-letter commands to
 * the front of the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using ZenbeLio.Agg;
using ZenbeLio.Agg.Platform;
using Timer = System.Timers.Timer;

namespace MileRia.Connection
{
    public class WUdpClient : WNetBase
    {
        private UdpClient udpReceive;
        private UdpClient udpSend;

        private IPEndPoint localEP;
        private IPEndPoint remoteEP;

        private Timer Timer;

        /// <summary>
        /// Stamped before each blocking receive, so it holds when the last reply was handled;
        /// CheckPrinterStatus measures silence from it.
        /// </summary>
        private DateTime receiveStartTime;

        private readonly int udpPort = 5060;
        /// <summary>
        /// Seconds without a reply before the state is downgraded.
        /// </summary>
        public readonly int timeout = 15;
        /// <summary>
        /// Timer ticks allowed while Connecting before the state becomes Timeout.
        /// </summary>
        public readonly int maxRetryTimes = 15;
        /// <summary>
        /// Queue length limit: heartbeats are skipped above 30 queued commands, and polls at 30 or
        /// more.
        /// </summary>
        public readonly int commandBufferCount = 30;
        private int retryTimes;


        /// <summary>
        /// Sign multipliers for jog distances; each is 1 here, so moves keep their sign.
        /// </summary>
        private int xReverse = 1;
        private int yReverse = 1;
        private int zReverse = 1;

        public WUdpClient()
        {
            // Ticks every 2000 ms on a thread-pool thread, not on the reader or the writer.
            Timer = new Timer()
            {
                Interval = 2000,

            };

            Timer.Elapsed += CheckPrinterStatus;
        }


        public override void Connect(string ip)
        {
            remoteEP = new IPEndPoint(IPAddress.Parse(ip), udpPort);
            udpSend = new UdpClient()
            {
                DontFragment = false,
            };

            udpSend.Connect(remoteEP);
            // The receiver binds to the local endpoint the sender was given, so it gets the
            // replies sent to that port. On macOS, ReadLoop reads from udpSend instead; on Linux,
            // where that port cannot be bound twice, the sender is the receiver.
            localEP = (IPEndPoint)udpSend.Client.LocalEndPoint;
            udpReceive = AggContext.OperatingSystem == OSType.X11 ? udpSend : new UdpClient(localEP);
            try
            {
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

                StartCheckStatus();
                Connected = WNetStatus.Connecting;
            }
            catch (SocketException ex)
            {
                ErrorShow?.Invoke(null, "Connection Error:" + ex.Message);
                Connected = WNetStatus.Error;
            }
            catch (Exception)
            {
                Connected = WNetStatus.Error;
            }

            // Queued even when setup failed. The heartbeat needs no Connected state, and
            // GetVersion passes preInject because the state is still Connecting.
            InjectHeartbeatCommand();
            GetVersion(true);
        }

        public override void Disconnect()
        {
            try
            {
                // Clearing the thread fields ends WriteLoop. Closing the sockets makes the pending
                // Receive throw, and the reader does not restart because readThread no longer
                // names it.
                writeThread = null;
                readThread = null;

                udpReceive?.Close();
                udpSend?.Close();


                StopCheckStatus();
                InjectCommands.Clear();
                Connected = WNetStatus.Disconnected;
            }
            catch (Exception)
            {
            }
        }

        public override void ReadLoop()
        {
            try
            {
                while (true)
                {
                    System.Threading.Thread.Sleep(2);
                    receiveStartTime = DateTime.Now;

                    byte[] messages;

                    if (AggContext.OperatingSystem == OSType.Mac)
                    {
                        messages = udpSend.Receive(ref remoteEP);
                    }
                    else
                    {
                        messages = udpReceive.Receive(ref remoteEP);
                    }

                    AnalyzeResponse(messages);
                }
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // A failed receive or reply ends this reader only. Unless Disconnect cleared it, a
                // new reader takes over.
                if (readThread == Thread.CurrentThread)
                {
                    readThread = new Thread(ReadLoop) { IsBackground = true };
                    readThread.Start();
                }
            }
        }




        // 处理返回的回应代码
        public override void AnalyzeResponse(byte[] buffer)
        {

            // A new Packet for each datagram, fed one byte at a time; Command and Data come from
            // that parse.
            Packet packetProcess = new Packet();

            for (var i = 0; i < buffer.Length; i++)
            {
                packetProcess.Receiver(buffer[i]);
            }

            var payload = packetProcess.Data();
            switch (packetProcess.Command)
            {
                case (byte)'0':
                    // Status replies pass only the first payload byte.
                    UdpPrinter.SetPrinterStatus(payload[0]);
                    break;
                case (byte)'V':
                    UdpPrinter.SetVersion(payload);
                    break;
                case (byte)'S':
                    UdpPrinter.SetPrintDetail(payload);
                    break;
                case (byte)'T':
                    UdpPrinter.SetTemperature(payload);
                    break;
                default:
                    break;
            }
            // Any reply, even one with an unknown command, marks the link up and resets the retry
            // count.
            Connected = WNetStatus.Connected;
            retryTimes = 0;
            WriteEventSet();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            udpSend.Send(buffer, count);
        }

        // “ ”空格ASCII命令是心跳命令
        public void InjectHeartbeatCommand()
        {
            // Skipped when more than commandBufferCount commands wait. There is no connection
            // check, so heartbeats go out while Connecting, and placing one at the head makes it
            // the next send.
            if (InjectCommands.Count() > commandBufferCount)
            {
                return;
            }
            PayloadStruct command = new PayloadStruct(' ');
            lock (InjectCommands)
            {
                InjectCommands.AddFirst(command);
            }

            WriteEventSet();
        }

        public void CheckPrinterStatus(object sender, ElapsedEventArgs e)
        {
            var receiveTimeSpan = DateTime.Now - receiveStartTime;

            // After more than 15 s of silence while Connecting, each 2 s tick adds a retry and a
            // heartbeat; on the tick after 15 retries the state becomes Timeout and the count
            // resets. A Connected link drops back to Connecting on its first silent tick.
            if (receiveTimeSpan.TotalSeconds > timeout)
            {
                if (Connected == WNetStatus.Connecting)
                {
                    if (retryTimes < maxRetryTimes)
                    {
                        retryTimes++;

                        Connected = WNetStatus.Connecting;
                        InjectHeartbeatCommand();
                    }
                    else
                    {
                        Connected = WNetStatus.Timeout;
                        retryTimes = 0;
                    }
                }
                else if (Connected == WNetStatus.Connected)
                {
                    Connected = WNetStatus.Connecting;
                }
            }


            // Each poll type is queued at most once, and only while fewer than 30 commands wait;
            // InjectCommandLast drops them unless Connected, so no polls go out while Connecting
            // or after Timeout.
            if (InjectCommands.Count < commandBufferCount)
            {
                if (!HasInjectedCommand('0'))
                {
                    InjectCommandLast('0');
                }
                if (!HasInjectedCommand('T'))
                {
                    InjectCommandLast('T');
                }
                if (!HasInjectedCommand('S'))
                {
                    InjectCommandLast('S');
                }
            }
        }

        public void StartCheckStatus()
        {
            Timer.Start();
            // A fresh stamp, so the first tick does not count time from before the start.
            receiveStartTime = DateTime.Now;
            WriteEventSet();
        }

        public void StopCheckStatus()
        {
            Timer.Stop();
            // Clears any pending signal so the writer waits for a reply or the timeout.
            WriteEventReSet();
        }

        // “A”命令取消打印
        public void CancelPrint()
        {
            // Goes to the head of the queue and wakes the writer; dropped unless Connected.
            InjectImmediateCommand('A');
        }

        // “V”命令或者版本号
        public void GetVersion(bool preInject = false)
        {
            // Appended to the tail; preInject lets Connect queue it while still Connecting.
            InjectCommandLast('V', preInject);
        }


        // “G28”命令归零
        public void Home()
        {
            // Homes all three axes with one G-code line, sent next.
            InjectImmediateCommand('G', "G28 X Y Z");
        }

        // “G1”，“G92”命令运动和设置坐标
        public void JogX(float dis)
        {
            // G92 zeroes the axis first, so G1 moves by dis from the current position at feed rate
            // 1000. The distance is written with a dot, whatever the culture.
            PayloadStruct reset = new PayloadStruct('G', $"G92 X0");
            PayloadStruct move = new PayloadStruct('G', FormattableString.Invariant($"G1 X{dis * xReverse} F1000"));
            InjectImmediateCommands(new List<PayloadStruct>() { reset, move });
        }

        public void JogY(float dis)
        {
            // Same reset-then-move pair as JogX, for the Y axis.
            PayloadStruct reset = new PayloadStruct('G', $"G92 Y0");
            PayloadStruct move = new PayloadStruct('G', FormattableString.Invariant($"G1 Y{dis * yReverse} F1000"));
            InjectImmediateCommands(new List<PayloadStruct>() { reset, move });
        }

        public void JogZ(float dis)
        {
            PayloadStruct reset = new PayloadStruct('G', $"G92 Z0");
            PayloadStruct move = new PayloadStruct('G', FormattableString.Invariant($"G1 Z{dis * zReverse} F1000"));
            InjectImmediateCommands(new List<PayloadStruct>() { reset, move });
        }
    }
}
