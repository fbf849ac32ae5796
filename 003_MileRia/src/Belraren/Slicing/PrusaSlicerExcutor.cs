/*
 * Runs one PrusaSlicer command-line slicing at a time in a child process and turns its output into
 * progress events. RunSlicing starts the process; it returns false when a run is already active or
 * the start fails. Output lines raise Processing events and record the latest error line. OnExited
 * raises End or Error according to the exit code, then ProcessExited. KillSlicing marks the
 * process as killed so its later exit raises neither, and raises Cancel itself.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Belraren.Slicing
{
    /// <summary>
    /// Runs the PrusaSlicer command line on one STL with one ini file and reports its progress.
    /// </summary>
    public class PrusaSlicerExcutor : ISlicerEngine
    {
        /// <summary>
        /// Group 1 is the number, the percent sign is optional, and group 2 is the text after
        /// "=&gt;". A line such as "45 =&gt; Generating perimeters" matches.
        /// </summary>
        private static readonly Regex ProgressLine = new Regex(@"(\d+(?:\.\d+)?)%?\s*=>\s*(.*)$");
        private Process process;
        private Process killed;
        private string lastError = "";
        private Action<string> onError;

        public EventHandler<WProgress> SlicingStateChanged;
        public EventHandler ProcessExited;

        /// <summary>
        /// The command line program, in the PrusaSlicer folder of the install folder.
        /// </summary>
        private readonly string executablePath;

        public PrusaSlicerExcutor(string appPath)
        {
            // The file name depends on the platform; outside Windows it has no extension.
            var name = OperatingSystem.IsWindows() ? "prusa-slicer-console.exe" : "prusa-slicer";
            executablePath = Path.Combine(appPath ?? "", "PrusaSlicer", name);
        }

        public bool RunSlicing(string filePath, string configPath, string outputPath)
        {
            if (process != null)
            {
                return false;
            }

            // Cleared so that an error line from an earlier run is not reported for this one.
            lastError = "";
            SlicingStateChanged?.Invoke(this, new WProgress(ProgressAction.StartSlicing, 0));
            var startInfo = new ProcessStartInfo(executablePath)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // ArgumentList passes each entry as its own argument, so paths with spaces need no
            // quoting.
            foreach (var argument in new[] { "--export-gcode", "--load", configPath, "--output", outputPath, filePath })
            {
                startInfo.ArgumentList.Add(argument);
            }

            var started = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
            started.OutputDataReceived += OnMessageReceived;
            started.ErrorDataReceived += OnMessageReceived;
            // The lambda captures this run's process, so OnExited can tell it apart from a later
            // run held in process.
            started.Exited += (s, e) => OnExited(started);
            try
            {
                // Set before Start, so an exit raised right away still finds the run in process.
                process = started;
                started.Start();
                started.BeginOutputReadLine();
                started.BeginErrorReadLine();
                return true;
            }
            catch (Exception e)
            {
                process = null;
                SlicingStateChanged?.Invoke(this, new WProgress(ProgressAction.Error, 0, e.Message));
                onError?.Invoke(e.Message);
                return false;
            }
        }

        private void OnExited(Process exited)
        {
            // WaitForExit with no timeout also waits for the redirected output handlers, so
            // lastError holds the run's final error line.
            exited.WaitForExit();
            // The field is cleared only when it still holds this run, so a newer run started after
            // a kill is left alone.
            if (process == exited)
            {
                process = null;
            }

            // A killed run ends silently, because KillSlicing has already raised Cancel.
            if (exited == killed)
            {
                return;
            }

            // A nonzero exit reports the last line containing "error", or "" if no such line was
            // seen.
            if (exited.ExitCode != 0)
            {
                SlicingStateChanged?.Invoke(this, new WProgress(ProgressAction.Error, 0, lastError));
                onError?.Invoke(lastError);
            }
            else
            {
                SlicingStateChanged?.Invoke(this, new WProgress(ProgressAction.End, 1));
            }

            ProcessExited?.Invoke(this, EventArgs.Empty);
        }

        private void OnMessageReceived(object sender, DataReceivedEventArgs e)
        {
            // A null Data arrives when a redirected stream closes; blank lines are skipped as
            // well.
            if (string.IsNullOrEmpty(e.Data))
            {
                return;
            }

            var match = ProgressLine.Match(e.Data);
            if (match.Success && double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double percent))
            {
                // The percent is scaled to a fraction, so "45 => ..." gives 0.45.
                SlicingStateChanged?.Invoke(this, new WProgress(ProgressAction.Processing, percent / 100, match.Groups[2].Value));
            }
            else if (e.Data.Contains("error", StringComparison.OrdinalIgnoreCase))
            {
                // Any non-progress line containing "error" in any case overwrites the previous
                // one, so the latest such line wins.
                lastError = e.Data;
            }
        }

        public void KillSlicing()
        {
            var running = process;
            if (running == null)
            {
                return;
            }

            killed = running;
            try
            {
                // Kill(true) also ends the child processes. Failures, such as the process having
                // already exited, are ignored.
                running.Kill(true);
            }
            catch (Exception)
            {
            }

            // Cleared here so a new run can start without waiting for the Exited event.
            process = null;
            SlicingStateChanged?.Invoke(this, new WProgress(ProgressAction.Cancel, 0));
        }

        public void RegisterStateEvent(EventHandler<WProgress> sliceProgress)
        {
            SlicingStateChanged += sliceProgress;
        }

        public void RegisterErrorEvent(Action<string> onError)
        {
            this.onError += onError;
        }
    }
}
