// The LAN printer stand-in's camera: on TCP 8080 it answers any HTTP GET (the printer's
// "/?action=stream") with an endless multipart MJPEG stream, ten frames a second, each a small
// JPEG of one colour.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace LanPrinter
{
    public sealed partial class LanPrinterStandIn
    {
        public const int CameraPort = 8080;

        readonly TcpListener camera;

        /// <summary>The colour of the frames the camera sends.</summary>
        public (byte R, byte G, byte B) CameraColor { get; set; } = (200, 40, 40);

        void ServeCamera()
        {
            while (running)
            {
                try
                {
                    var client = camera.AcceptTcpClient();
                    new Thread(() => StreamFrames(client)) { IsBackground = true }.Start();
                }
                catch (Exception) when (!running)
                {
                }
            }
        }

        void StreamFrames(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    // The request ends with an empty line.
                    var request = new StringBuilder();
                    while (!request.ToString().EndsWith("\r\n\r\n"))
                    {
                        int b = stream.ReadByte();
                        if (b < 0)
                            return;
                        request.Append((char)b);
                    }
                    Log?.Invoke("Camera: " + request.ToString().Split('\r')[0]);
                    Write(stream, "HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n\r\n");
                    while (running)
                    {
                        var jpeg = Frame();
                        Write(stream, $"--frame\r\nContent-Type: image/jpeg\r\nContent-Length: {jpeg.Length}\r\n\r\n");
                        stream.Write(jpeg);
                        Write(stream, "\r\n");
                        Thread.Sleep(100);
                    }
                }
                catch (IOException)
                {
                    // The viewer went away.
                }
            }
        }

        byte[] Frame()
        {
            var (r, g, b) = CameraColor;
            using var image = new Image<Rgb24>(32, 24, new Rgb24(r, g, b));
            using var jpeg = new MemoryStream();
            image.SaveAsJpeg(jpeg);
            return jpeg.ToArray();
        }

        static void Write(Stream stream, string text) => stream.Write(Encoding.ASCII.GetBytes(text));
    }
}
