using System;
using System.Linq;
using System.Text;

namespace S3GLib.Machine
{
    /// <summary>
    /// Represents a status event, specifically for build progress.
    /// </summary>
    public class MachineProgressEvent : EventArgs
    {
        private double elapsed;
        private double estimated;
        private int lines;
        private int totalLines;

        /// <summary>
        /// Initializes a new instance of MachineProgressEvent with the given data.
        /// </summary>
        /// <param name="elapsed">The time elapsed, in seconds since a build has started</param>
        /// <param name="estimated">The estimated duration of the entire build in seconds</param>
        /// <param name="lines">The number of gcode lines processed</param>
        /// <param name="totalLines">The total number of lines in the gcode file</param>

        public MachineProgressEvent(double elapsed, double estimated, int lines, int totalLines)
        {
            this.elapsed = elapsed;
            this.estimated = estimated;
            this.lines = lines;
            this.totalLines = totalLines;
        }

        /// <summary>
        /// Gets the amount of time elapsed since the beginning of the gcode build.
        /// </summary>
        /// <returns>The time elapsed, in seconds, since the build started</returns>
        public double getElapsed()
        {
            return this.elapsed;
        }

        /// <summary>
        /// Gets the estimated duration for the entire build process.
        /// </summary>
        /// <returns>Estimated total duration for the entire build, in seconds</returns>
        public double getEstimated()
        {
            return this.estimated;
        }

        /// <summary>
        /// Gets the number of gcode lines processed thus far
        /// </summary>
        /// <returns></returns>
        public int getLines()
        {
            return this.lines;
        }

        /// <summary>
        /// Gets the number of gcode lines in the gocde file.
        /// </summary>
        /// <returns></returns>
        public int getTotalLines()
        {
            return this.totalLines;
        }

        /// <summary>
        /// Returns a string representation of this event.
        /// </summary>
        public string toString()
        {
            double perComplete = ((double)this.lines) / ((double)this.totalLines);
            StringBuilder sb = new StringBuilder("Commands: ");
            sb.Append(String.Format("{0,7} / {1,7}", this.lines, this.totalLines));
            sb.Append("     |     ");
            sb.Append("     |     Elapsed time: ");
            sb.Append("     |     Time remaining: ");
            return sb.ToString();
        }
    }
}
