// Test helper: runs the S3G board stand-in (stubs/S3GBoard, built once by `dotnet build`, a no-op after the
// solution build) on one end of a socat pty pair; Port is the other end. Dispose stops both.
// Saw(text) waits for a line the board shows (lcd, beep, led, fan, build).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace S3GLib.Tests
{
    public sealed class BoardStandIn : IDisposable
    {
        /// <summary>
        /// Lazy defaults to thread-safe single execution, so the board project is built once per
        /// test process however many instances are made.
        /// </summary>
        static readonly Lazy<string> Dll = new Lazy<string>(Build);
        readonly Process socat, board;
        readonly string dir;
        /// <summary>
        /// Lines are never removed, so Saw also matches text printed before it was called.
        /// </summary>
        public readonly ConcurrentQueue<string> Output = new();
        public string Port { get; }

        public BoardStandIn(string eepromImage = null)
        {
            string dll = Dll.Value;
            // Each instance gets a fresh temporary directory, which keeps the pty links of boards
            // running side by side apart.
            dir = Directory.CreateTempSubdirectory("s3gboard").FullName;
            Port = dir + "/a";
            socat = Run("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={dir}/b");
            // Waits up to 5 s for socat to create the board's end; the result is not checked.
            SpinWait.SpinUntil(() => File.Exists(dir + "/b"), 5000);
            board = Run("dotnet", $"\"{dll}\" {dir}/b \"{eepromImage}\"");
            // Data is null once the stream closes, and it is stored as an empty line.
            board.OutputDataReceived += (sender, line) => Output.Enqueue(line.Data ?? "");
            board.BeginOutputReadLine();
            if (!Saw("ready", 20000))
            {
                Dispose();
                throw new TimeoutException("S3GBoard did not start");
            }
        }

        public bool Saw(string text, int timeoutMs = 5000)
        {
            // Polls the whole output until some line contains the text or the timeout passes.
            return SpinWait.SpinUntil(() => Output.Any(line => line.Contains(text)), timeoutMs);
        }

        static Process Run(string file, string arguments, string workDir = "")
        {
            return Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, WorkingDirectory = workDir });
        }

        static string Build()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(root + "/stubs/S3GBoard/S3GBoard.csproj"))
            {
                // Climbs one directory at a time from the test binaries, and once no parent
                // remains the search ends with FileNotFoundException.
                root = Path.GetDirectoryName(root.TrimEnd('/')) ?? throw new FileNotFoundException("stubs/S3GBoard");
            }
            using Process build = Run("dotnet", "build stubs/S3GBoard/S3GBoard.csproj -v q", root);
            // Reading the redirected output keeps the pipe drained so the build cannot stall on a
            // full buffer; the text itself is not used.
            build.StandardOutput.ReadToEndAsync();
            if (!build.WaitForExit(180000) || build.ExitCode != 0)
            {
                throw new InvalidOperationException("S3GBoard build failed");
            }
            return root + "/stubs/S3GBoard/bin/Debug/net10.0/S3GBoard.dll";
        }

        public void Dispose()
        {
            foreach (Process process in new[] { board, socat })
            {
                // Processes that have already ended are left alone; running ones are killed and
                // given 5 s to exit, board before socat.
                if (process?.HasExited == false)
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }
            // Removes the pty links along with the directory, so a second call would throw because
            // the directory is gone.
            Directory.Delete(dir, true);
        }
    }
}
