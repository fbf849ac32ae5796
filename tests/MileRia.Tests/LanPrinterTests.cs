/*
 * Runs the LAN printer clients against a local printer server on fixed loopback ports. The clients
 * cover discovery by UDP broadcast, a UDP control link that reads state and sends moves, and a TCP
 * upload with progress events. The collection disables parallelization so no two tests bind the
 * same ports at once. Each test has its own temp folder, which the printer server is started on
 * and which Dispose deletes. Long built-in waits are cut down before Connect by writing fields
 * through reflection. Every test disconnects in a finally block so that a failed assertion does
 * not leave sockets bound for the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using LanPrinter;
using MileRia.Connection;
using Xunit;
using static MileRia.Tests.MileRiaTestData;

namespace MileRia.Tests
{
    // The LAN printer protocol uses fixed ports, so these tests never run side by side.
    [CollectionDefinition("LanPrinter", DisableParallelization = true)]
    public class LanPrinterCollection
    {
    }

    [Collection("LanPrinter")]
    public class LanPrinterTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("lan-printer").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        // Shortens one of the code's fixed waits (100 s, 15 s) to test time.
        static void SetField(object target, string name, int value) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

        [Fact]
        public void M8_DiscoveredPrinterShowsUpAndGoesAwayWhenItStopsAnnouncing()
        {
            using var printer = LanPrinterStandIn.Start(folder);
            var server = new WUdpBroadcastServer();
            // A cycle time of 1 makes the announcement window short enough for a silent printer to
            // drop out within the test's wait.
            SetField(server, "cycleTime", 1);
            Dictionary<string, UdpBrocastMessage> seen = new();
            // Each change event swaps in a copy of the whole dictionary, so the test reads a
            // snapshot the server's thread does not change.
            server.ReceivePrintersChanged += (s, printers) => seen = new(printers);
            server.Connect("127.0.0.1");
            try
            {
                WaitFor(() => seen.ContainsKey("127.0.0.1"));
                var found = seen["127.0.0.1"];
                // The name, type and id come from the printer server's own announcement.
                Assert.Equal(("LanPrinter", "StandIn", "1"), (found.Name, found.Type, found.WTID));

                // Another printer keeps announcing; the first broadcast after the window drops the silent one.
                printer.StopAnnouncing();
                using var other = new UdpClient();
                // An announcement in the same key-and-value form for a second address, sent
                // straight to the server's listening port.
                var text = Encoding.UTF8.GetBytes("WTIP:127.0.0.2 WTNAME:Other WTTYPE:StandIn WTID:2");
                WaitFor(() =>
                {
                    // Re-sent on each poll, 100 ms apart, so broadcasts keep arriving until the
                    // window has passed.
                    other.Send(text, text.Length, new IPEndPoint(IPAddress.Loopback, server.udpPort));
                    Thread.Sleep(100);
                    return !seen.ContainsKey("127.0.0.1") && seen.ContainsKey("127.0.0.2");
                });
            }
            finally
            {
                server.Disconnect();
            }
            // Disconnect has already set the state to Disconnected by the time it returns.
            Assert.Equal(WNetStatus.Disconnected, server.Connected);
        }

        [Fact]
        public void M9_ConnectReadStateHomeJogCancelAndDisconnect()
        {
            using var printer = LanPrinterStandIn.Start(folder);
            // The printer is printing before the client connects, so the status replies already
            // carry Printing and the file name.
            printer.Print("PART.GCO");
            var client = new WUdpClient();
            var states = new List<WNetStatus>();
            client.ConnectionChanged += (s, state) => { lock (states) states.Add(state); };
            client.Connect("127.0.0.1");
            try
            {
                var udp = client.UdpPrinter;
                // The fields are polled until all of them are set, since they come from the
                // printer's replies after Connect returns.
                WaitFor(() => udp.UdpPrinterStatus == UdpPrinterStatus.Printing && udp.BedTemperature == 60 && udp.Version != "" && udp.PrintFileName != "");
                // Exactly Connecting and then Connected, with no repeats, by the time the state
                // has been read.
                lock (states) Assert.Equal(new[] { WNetStatus.Connecting, WNetStatus.Connected }, states);
                Assert.Equal(printer.Version, udp.Version);
                Assert.Equal((200f, 200f, 25f, 60f), (udp.Extruder0Temperature, udp.Extruder0TargetTemperature, udp.Extruder1Temperature, udp.BedTargetTemperature));
                Assert.Equal("PART.GCO", udp.PrintFileName);

                client.Home();
                // Each step waits for the printer's line count. Home sends one line and each jog
                // sends two, zeroing the axis and then moving, so the count goes 1, 3, 5.
                WaitFor(() => printer.GcodeLines.Count == 1);
                client.JogX(10);
                WaitFor(() => printer.GcodeLines.Count == 3);
                // German culture uses a comma as the decimal separator, yet the G-code must still
                // carry -2.5 with a dot.
                InCulture("de-DE", () => client.JogZ(-2.5f));
                WaitFor(() => printer.GcodeLines.Count == 5);
                // The position sums the relative moves: X 10, Y untouched, Z -2.5.
                Assert.Equal((10f, 0f, -2.5f), printer.Position);
                // The axis is zeroed before each move.
                Assert.Equal(new[] { "G28 X Y Z", "G92 X0", "G1 X10 F1000", "G92 Z0", "G1 Z-2.5 F1000" }, printer.GcodeLines);

                client.CancelPrint();
                WaitFor(() => udp.UdpPrinterStatus == UdpPrinterStatus.Idle);
                // Cancelling also clears the printer's print file, not just its Idle state.
                Assert.Null(printer.PrintFile);
            }
            finally
            {
                client.Disconnect();
            }
            Assert.Equal(WNetStatus.Disconnected, client.Connected);
        }

        [Fact]
        public void M9_SilentPrinterTimesOut()
        {
            // A plain socket holds the control port and never answers, so every request from the
            // client goes unanswered.
            using var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, LanPrinterStandIn.ControlPort));
            var client = new WUdpClient();
            // With a timeout of 1 and a single retry, the client gives up quickly.
            SetField(client, "timeout", 1);
            SetField(client, "maxRetryTimes", 1);
            client.Connect("127.0.0.1");
            try
            {
                WaitFor(() => client.Connected == WNetStatus.Timeout);
                // The client did send something to the port before it timed out.
                Assert.True(silent.Available > 0);
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void M10_UploadGcodeUnderItsShortNameWithProgress()
        {
            using var printer = LanPrinterStandIn.Start(folder);
            // 100 CRLF-terminated ASCII lines. Splitting drops the empty tail, so the stored file
            // can only match byte for byte if the client puts CRLF back after every line, the last
            // one included.
            var bytes = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 100).Select(i => $"G1 X{i} Y{i % 7} E{i}\r\n")));
            var lines = Encoding.ASCII.GetString(bytes).Split("\r\n").SkipLast(1).ToList();
            var client = new WTcpClient();
            var events = new List<(FileSendingState state, double percentage)>();
            client.FileSendingChanged += (s, e) => { lock (events) events.Add(e); };
            client.Connect("127.0.0.1");
            try
            {
                WaitFor(() => client.Connected == WNetStatus.Connected);
                // The long name with a space is stored under an 8.3 name; the test checks both the
                // name the client reports and the file the printer wrote.
                client.SendFile(lines, "lan upload test.gcode");
                WaitFor(() => { lock (events) return events.Any(e => e.state == FileSendingState.End); });
            }
            finally
            {
                client.Disconnect();
            }
            Assert.Equal(WNetStatus.Disconnected, client.Connected);
            Assert.Equal("LAN_UP~1.GCO", client.LastShortName);
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, "LAN_UP~1.GCO")));
            var percentages = events.Where(e => e.state == FileSendingState.Process).Select(e => e.percentage).ToList();
            Assert.Equal(FileSendingState.Start, events[0].state);
            // Progress must come in more than two events, never decrease and stay below 100, which
            // leaves 100 to the End event alone.
            Assert.True(percentages.Count > 2 && percentages.SequenceEqual(percentages.Order()) && percentages.Last() < 100, string.Join(" ", percentages));
            Assert.Equal((FileSendingState.End, 100.0), events.Last());
        }

        [Fact]
        public void M10_UploadWithAcknowledgementsSplitAcrossSegments()
        {
            // A printer whose 10-byte acknowledgements each arrive in two TCP segments.
            var listener = new TcpListener(IPAddress.Loopback, LanPrinterStandIn.UploadPort);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using var link = listener.AcceptTcpClient();
                    link.NoDelay = true;
                    var stream = link.GetStream();
                    while (true)
                    {
                        // Each packet starts with a two-byte big-endian payload length and one
                        // byte that the acknowledgement echoes. The payload plus two more bytes is
                        // then read and dropped; a header of 1, 2 means 258 bytes of payload and
                        // 260 read.
                        var header = new byte[3];
                        stream.ReadExactly(header);
                        stream.ReadExactly(new byte[(header[0] << 8 | header[1]) + 2]);
                        // The last two bytes of the acknowledgement hold the echoed byte plus the
                        // character '0', which is 48, high byte first; an echoed 3 gives 51, sent
                        // as 0 and 51.
                        var sum = header[2] + '0';
                        var ack = new byte[] { 0, 5, header[2], (byte)'0', 0, 0, 0, 0, (byte)(sum >> 8), (byte)sum };
                        // Only the first two bytes go out, followed by a 50 ms pause with NoDelay
                        // on, so the client receives the 10-byte reply in two reads and must join
                        // them.
                        stream.Write(ack, 0, 2);
                        Thread.Sleep(50);
                        stream.Write(ack, 2, 8);
                    }
                }
                catch (Exception)
                {
                    // The client closed the link.
                }
            }) { IsBackground = true }.Start();
            var client = new WTcpClient();
            var events = new List<FileSendingState>();
            client.FileSendingChanged += (s, e) => { lock (events) events.Add(e.status); };
            client.Connect("127.0.0.1");
            try
            {
                WaitFor(() => client.Connected == WNetStatus.Connected);
                client.SendFile(new List<string> { "G28", "G1 X10" }, "split.gcode");
                // The extra argument gives this wait its own limit, with room for a 50 ms split on
                // every packet.
                WaitFor(() => { lock (events) return events.Contains(FileSendingState.End); }, 10);
            }
            finally
            {
                client.Disconnect();
                listener.Stop();
            }
            // A two-line file produces exactly one progress event between start and end.
            Assert.Equal(new[] { FileSendingState.Start, FileSendingState.Process, FileSendingState.End }, events);
        }
    }
}
