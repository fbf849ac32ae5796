/*
 * Listens for printer discovery broadcasts on UDP port 5090 and keeps the printers found in
 * ReceivePrinters, keyed by IP. A reader thread receives each datagram, and AnalyzeResponse pulls
 * tagged fields from its text, updating the table and raising ReceivePrintersChanged only on a
 * change. The table is emptied when a datagram arrives more than 100 s after the last clear, so
 * printers that stopped broadcasting drop out. OnUdpClientConnectionChanged also adds or removes
 * the printer a control link connects to. Nothing is sent: Write is empty and no writer thread
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MileRia.Connection
{
    public class WUdpBroadcastServer : WNetBase
    {
        /// <summary>
        /// Handlers receive this same dictionary, not a copy.
        /// </summary>
        public Dictionary<string, UdpBrocastMessage> ReceivePrinters { get; private set; }
        private UdpClient udpReceive;

        public EventHandler<Dictionary<string, UdpBrocastMessage>> ReceivePrintersChanged;

        // receiver Ip
        private IPEndPoint remoteEP;

        public readonly int udpPort = 5090;
        /// <summary>
        /// Seconds between clears of the printer table.
        /// </summary>
        private readonly int cycleTime = 100;
        private DateTime clearStartTime;

        public WUdpBroadcastServer()
        {
            ReceivePrinters = new Dictionary<string, UdpBrocastMessage>();
        }

        public override void Connect(string ip = "0.0.0.0")
        {
            remoteEP = new IPEndPoint(IPAddress.Parse(ip), udpPort);

            try
            {
                udpReceive = new UdpClient(remoteEP)
                {
                    EnableBroadcast = true,
                };
                if (readThread == null)
                {
                    readThread = new Thread(ReadLoop) { IsBackground = true };
                    readThread.Start();
                }

                // Stays Connecting until the first datagram arrives, when AnalyzeResponse sets
                // Connected.
                Connected = WNetStatus.Connecting;
            }
            catch (SocketException ex)
            {
                ErrorShow?.Invoke(null, "Broadcast Error:" + ex.Message);
                Connected = WNetStatus.Error;
            }
            catch (Exception)
            {
                Connected = WNetStatus.Error;
            }
        }
        public override void Disconnect()
        {
            try
            {
                writeThread = null;
                readThread = null;
                // Closing the socket makes the blocking Receive throw; with readThread cleared,
                // the loop then ends.
                udpReceive?.Close();
                Connected = WNetStatus.Disconnected;
            }
            catch (Exception)
            {
            }
        }


        public override void ReadLoop()
        {
            bool abortTheThread = false;

            do
            {
                // Restarts the clear interval each time the loop resumes after an error.
                clearStartTime = DateTime.Now;

                try
                {

                    while (true)
                    {
                        System.Threading.Thread.Sleep(2);

                        // Blocks until a datagram arrives.
                        byte[] messages = udpReceive.Receive(ref remoteEP);
                        AnalyzeResponse(messages);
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
            } while (!abortTheThread && readThread == Thread.CurrentThread);
        }

        public override void AnalyzeResponse(byte[] buffer)
        {
            try
            {
                string payload = System.Text.Encoding.Default.GetString(buffer);
                string ip = WStringHelper.Extract(payload, "WTIP:");

                // Datagrams without a WTIP value change no entry, though they still mark the link
                // Connected.
                if (!string.IsNullOrEmpty(ip))
                {
                    var intervalTime = DateTime.Now - clearStartTime;
                    // For example, a datagram 120 s after the last clear empties the table,
                    // reports it empty, and then adds the sender.
                    if (intervalTime.TotalSeconds > cycleTime)
                    {
                        clearStartTime = DateTime.Now;

                        ReceivePrinters.Clear();
                        ReceivePrintersChanged?.Invoke(null, ReceivePrinters);
                    }

                    string name = WStringHelper.Extract(payload, "WTNAME:");
                    string type = WStringHelper.Extract(payload, "WTTYPE:");
                    string id = WStringHelper.Extract(payload, "WTID:")?.Trim();

                    UdpBrocastMessage udpMessage = new UdpBrocastMessage() 
                    { 
                        IP = ip,
                        Name = name,
                        WTID = id,
                        Type = type
                    };
                    bool contains = ReceivePrinters.TryGetValue(udpMessage.IP, out var current);
                    // Stored and reported only when the IP is new or the message does not Equals
                    // the stored one, so repeated identical broadcasts raise no event.
                    if (!contains || contains && !udpMessage.Equals(current))
                    {
                        ReceivePrinters[udpMessage.IP] = udpMessage;
                        ReceivePrintersChanged?.Invoke(null, ReceivePrinters);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            Connected = WNetStatus.Connected;
        }
        public override void Write(byte[] buffer, int offset, int count)
        {

        }

        // 得到连接状态的改变信息
        public void OnUdpClientConnectionChanged(string ip, string name, WNetStatus status)
        {
            // Connected adds the printer with an empty WTID and Type; any other status removes its
            // entry.
            if (status == WNetStatus.Connected)
            {
                UdpBrocastMessage currentPrinter = new UdpBrocastMessage()
                {
                    IP = ip,
                    Name = name,
                    WTID = "",
                    Type = ""
                };
                AddCurrentConnectedPrinter(currentPrinter);
            }
            else
            {
                RemoveCurrentDisconnectedPrinter(ip);
            }
        }

        // broadcast信号的socket可能被切换过，会出现已经失败的socket，所以需要删除重命名添加
        private void AddCurrentConnectedPrinter(UdpBrocastMessage printerMes)
        {

            bool contains = ReceivePrinters.TryGetValue(printerMes.IP, out var current);
            if (!contains || contains && !printerMes.Equals(current))
            {
                ReceivePrinters[printerMes.IP] = printerMes;
                ReceivePrintersChanged?.Invoke(null, ReceivePrinters);
            }
        }

        private void RemoveCurrentDisconnectedPrinter(string ip)
        {
            if (ReceivePrinters.ContainsKey(ip))
            {
                ReceivePrinters.Remove(ip);
                ReceivePrintersChanged?.Invoke(null, ReceivePrinters);
            }
        }
    }
}
