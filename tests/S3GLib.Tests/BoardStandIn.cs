// Test helper: starts the S3G board stand-in (stubs/S3GBoard) on one end of a socat pseudo-terminal pair and
// gives the other end's path as Port; Dispose stops both. The stand-in is built once per test run with
// `dotnet build` (a no-op after the solution build), then its dll runs with `dotnet`. Needs socat.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace S3GLib.Tests
{
    public sealed class BoardStandIn : IDisposable
    {
        static readonly Lazy<string> Dll = new Lazy<string>(Build);
        readonly Process socat, board;
        readonly string dir;

        public string Port { get; }

        public BoardStandIn(string eepromImage = null)
        {
            string dll = Dll.Value;
            dir = Directory.CreateTempSubdirectory("s3gboard").FullName;
            Port = Path.Combine(dir, "a");
            socat = Run("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={dir}/b");
            for (int i = 0; i < 100 && !(File.Exists(Port) && File.Exists(dir + "/b")); i++)
            {
                Thread.Sleep(50);
            }
            board = Run("dotnet", $"\"{dll}\" {dir}/b" + (eepromImage == null ? "" : $" \"{eepromImage}\""));
            var ready = board.StandardOutput.ReadLineAsync();
            if (!ready.Wait(20000) || ready.Result == null || !ready.Result.Contains("ready"))
            {
                Dispose();
                throw new TimeoutException("the S3G board stand-in did not start");
            }
            board.StandardOutput.ReadToEndAsync();
        }

        static Process Run(string file, string arguments, string workDir = null)
        {
            return Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, WorkingDirectory = workDir ?? "" });
        }

        static string Build()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs/S3GBoard/S3GBoard.csproj")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/')) ?? throw new FileNotFoundException("stubs/S3GBoard");
            }
            using Process build = Run("dotnet", "build stubs/S3GBoard/S3GBoard.csproj -nologo -v q", root);
            build.StandardOutput.ReadToEndAsync();
            if (!build.WaitForExit(180000) || build.ExitCode != 0)
            {
                throw new InvalidOperationException("building stubs/S3GBoard failed");
            }
            return Path.Combine(root, "stubs/S3GBoard/bin/Debug/net10.0/S3GBoard.dll");
        }

        public void Dispose()
        {
            foreach (Process process in new[] { board, socat })
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
                process?.Dispose();
            }
            Directory.Delete(dir, true);
        }
    }
}
