// Stand-in for a LAN 3D printer (a device that can't be had). On loopback it announces itself as
// 127.0.0.1 by UDP to port 5090, answers control frames on UDP 5060 and takes uploads on TCP 5050.
// Frames: data length (2 bytes, high first), command letter, data, 16-bit sum of command and data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LanPrinter
{
    public sealed partial class LanPrinterStandIn : IDisposable
    {
        public const int BroadcastPort = 5090;
        public const int ControlPort = 5060;
        public const int UploadPort = 5050;
        const float Ambient = 25;
        const double PrintSeconds = 100;

        readonly string uploadFolder;
        readonly UdpClient control;
        readonly TcpListener upload;
        readonly UdpClient announcer = new UdpClient { EnableBroadcast = true };
        readonly object gate = new object();
        readonly List<TcpClient> uploadClients = new List<TcpClient>();
        volatile bool running = true;
        volatile bool announcing = true;

        // Machine position, and the G92 offset of each axis (machine = logical + offset).
        readonly float[] position = new float[3];
        readonly float[] offset = new float[3];
        // Target temperatures: extruder 0, extruder 1, bed.
        readonly float[] targets = new float[3];
        DateTime printStart;

        public string Name { get; } = "LanPrinter";
        public string Type { get; } = "StandIn";
        public string Id { get; } = "1";
        public string Version { get; } = "1.0.0";
        public string PrintFile { get; private set; }
        public Action<string> Log { get; set; }
        public List<string> GcodeLines { get; } = new List<string>();

        public (float X, float Y, float Z) Position
        {
            get { lock (gate) return (position[0], position[1], position[2]); }
        }

        LanPrinterStandIn(string uploadFolder)
        {
            this.uploadFolder = uploadFolder;
            control = new UdpClient(new IPEndPoint(IPAddress.Loopback, ControlPort));
            upload = new TcpListener(IPAddress.Loopback, UploadPort);
            upload.Start();
            camera = new TcpListener(IPAddress.Loopback, CameraPort);
            camera.Start();
        }

        public static LanPrinterStandIn Start(string uploadFolder)
        {
            var printer = new LanPrinterStandIn(uploadFolder);
            foreach (ThreadStart loop in new ThreadStart[] { printer.Announce, printer.Control, printer.AcceptUploads, printer.ServeCamera })
            {
                new Thread(loop) { IsBackground = true }.Start();
            }
            return printer;
        }

        public void StopAnnouncing() => announcing = false;

        /// <summary>Starts printing a file it holds, as from the printer's own panel.</summary>
        public void Print(string fileName)
        {
            lock (gate)
            {
                PrintFile = fileName;
                printStart = DateTime.Now;
                targets[0] = 200;
                targets[2] = 60;
            }
        }

        public void Dispose()
        {
            running = false;
            announcing = false;
            control.Close();
            upload.Stop();
            camera.Stop();
            announcer.Close();
            lock (uploadClients)
            {
                uploadClients.ForEach(c => c.Close());
            }
        }

        void Announce()
        {
            var text = Encoding.UTF8.GetBytes($"WTIP:127.0.0.1 WTNAME:{Name} WTTYPE:{Type} WTID:{Id}");
            while (announcing)
            {
                try
                {
                    announcer.Send(text, text.Length, new IPEndPoint(IPAddress.Loopback, BroadcastPort));
                    announcer.Send(text, text.Length, new IPEndPoint(IPAddress.Parse("127.255.255.255"), BroadcastPort));
                }
                catch (Exception) when (!announcing)
                {
                }
                Thread.Sleep(500);
            }
        }

        void Control()
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            while (running)
            {
                try
                {
                    var frame = control.Receive(ref from);
                    if (!TryDecode(frame, out char command, out byte[] data))
                        continue;
                    Log?.Invoke($"UDP '{command}' {Encoding.ASCII.GetString(data)}");
                    var reply = Encode(command, Answer(command, data));
                    control.Send(reply, reply.Length, from);
                }
                catch (Exception) when (!running)
                {
                }
                catch (Exception e)
                {
                    // Such as an ICMP "unreachable" from a client that went away; keep serving.
                    Log?.Invoke(e.Message);
                }
            }
        }

        byte[] Answer(char command, byte[] data)
        {
            lock (gate)
            {
                int progress = Progress();
                switch (command)
                {
                    case '0':
                        return new[] { (byte)(PrintFile != null ? 1 : 0) };
                    case 'V':
                        return Encoding.ASCII.GetBytes(Version);
                    case 'T':
                        return targets.SelectMany(t => new[] { t > 0 ? t : Ambient, t })
                            .SelectMany(t => new[] { (byte)((int)(t * 10) >> 8), (byte)(int)(t * 10) }).ToArray();
                    case 'S':
                        return new[] { (byte)progress }.Concat(Encoding.ASCII.GetBytes(PrintFile ?? "")).ToArray();
                    case 'A':
                        StopPrint();
                        break;
                    case 'G':
                        RunGcode(Encoding.ASCII.GetString(data));
                        break;
                }
                return new byte[0];
            }
        }

        // Percent of the current print; a print ends by itself after PrintSeconds.
        int Progress()
        {
            if (PrintFile == null)
                return 0;
            // Progress comes only from the time since Print, so every print reaches 100 percent
            // after PrintSeconds whatever the file holds, and the named file need not exist in the
            // upload folder.
            int percent = (int)((DateTime.Now - printStart).TotalSeconds * 100 / PrintSeconds);
            if (percent >= 100)
                StopPrint();
            return Math.Min(percent, 100);
        }

        void StopPrint()
        {
            PrintFile = null;
            Array.Clear(targets);
        }

        /// <summary>
        /// Moves and homing set the position at once, with no travel time, where a real printer
        /// gets there only after the head has moved.
        /// </summary>
        void RunGcode(string line)
        {
            GcodeLines.Add(line);
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            var values = new Dictionary<char, float?>();
            foreach (var word in words.Skip(1))
            {
                values[char.ToUpperInvariant(word[0])] = float.TryParse(word.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : null;
            }
            for (int axis = 0; axis < 3; axis++)
            {
                char letter = "XYZ"[axis];
                bool named = values.TryGetValue(letter, out float? value);
                switch (words[0].ToUpperInvariant())
                {
                    case "G28":
                        if (named || !values.Keys.Any(k => "XYZ".Contains(k)))
                            position[axis] = offset[axis] = 0;
                        break;
                    case "G92":
                        if (named)
                            offset[axis] = position[axis] - (value ?? 0);
                        break;
                    case "G0":
                    case "G1":
                        if (named && value.HasValue)
                            position[axis] = value.Value + offset[axis];
                        break;
                }
            }
        }

        void AcceptUploads()
        {
            while (running)
            {
                try
                {
                    var client = upload.AcceptTcpClient();
                    lock (uploadClients)
                    {
                        uploadClients.Add(client);
                    }
                    new Thread(() => TakeUpload(client)) { IsBackground = true }.Start();
                }
                catch (Exception) when (!running)
                {
                }
            }
        }

        // 'W' "/NAME" opens a file, 'D' adds text, 'E' writes it into the upload folder. Each frame
        // gets a 10-byte acknowledgement: status ('0' OK, '1' error, '2' resend) and bytes held.
        void TakeUpload(TcpClient client)
        {
            string name = null;
            var file = new MemoryStream();
            using var stream = client.GetStream();
            try
            {
                while (running)
                {
                    var header = new byte[3];
                    stream.ReadExactly(header);
                    var rest = new byte[(header[0] << 8 | header[1]) + 2];
                    stream.ReadExactly(rest);
                    char status = '0';
                    if (!TryDecode(header.Concat(rest).ToArray(), out char command, out byte[] data))
                    {
                        status = '2';
                    }
                    else if (command == 'W')
                    {
                        name = Path.GetFileName(Encoding.ASCII.GetString(data));
                        file.SetLength(0);
                    }
                    else if (name == null)
                    {
                        status = '1';
                    }
                    else if (command == 'D')
                    {
                        file.Write(data);
                    }
                    else if (command == 'E')
                    {
                        File.WriteAllBytes(Path.Combine(uploadFolder, name), file.ToArray());
                        Log?.Invoke($"TCP upload {name}: {file.Length} bytes");
                        name = null;
                    }
                    int held = (int)file.Length;
                    stream.Write(Encode((char)header[2], new[] { (byte)status, (byte)(held >> 24), (byte)(held >> 16), (byte)(held >> 8), (byte)held }));
                }
            }
            catch (Exception)
            {
                // The client closed the link, or the stand-in stopped.
            }
            client.Close();
        }

        static byte[] Encode(char command, byte[] data)
        {
            int sum = Sum((byte)command, data);
            return new[] { (byte)(data.Length >> 8), (byte)data.Length, (byte)command }
                .Concat(data).Concat(new[] { (byte)(sum >> 8), (byte)sum }).ToArray();
        }

        static bool TryDecode(byte[] frame, out char command, out byte[] data)
        {
            command = frame.Length > 2 ? (char)frame[2] : '\0';
            data = new byte[0];
            if (frame.Length < 5 || frame.Length != (frame[0] << 8 | frame[1]) + 5)
                return false;
            data = frame.Skip(3).Take(frame.Length - 5).ToArray();
            return (frame[^2] << 8 | frame[^1]) == Sum(frame[2], data);
        }

        static int Sum(byte command, byte[] data) => (command + data.Sum(b => b)) & 0xFFFF;
    }
}
