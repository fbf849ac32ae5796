/*
 * Groups a job's state text with its job and progress.
 */
namespace MileRia.Connection
{
    public class JobState
    {
        public string state;
        public Job job;
        public Progress progress;
    }
}
