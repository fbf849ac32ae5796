// Stand-in for a LAN 3D printer (a device that can't be had): runs LanPrinterStandIn until Ctrl+C.
using System;
using System.IO;
using System.Threading;

namespace LanPrinter
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "lan-printer-uploads");
            Directory.CreateDirectory(folder);
            using var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            using (var printer = LanPrinterStandIn.Start(folder))
            {
                printer.Log = Console.WriteLine;
                Console.WriteLine($"LAN printer stand-in: announcing 127.0.0.1 on UDP {LanPrinterStandIn.BroadcastPort}, control on UDP {LanPrinterStandIn.ControlPort}, uploads on TCP {LanPrinterStandIn.UploadPort} into {folder}, camera stream on http://127.0.0.1:{LanPrinterStandIn.CameraPort}/?action=stream. Ctrl+C stops it.");
                done.Wait();
            }
        }
    }
}
