// Plain stand-in for the host application's ProgressStatus (a task's progress report).
namespace ZenbeLio.MatterControl
{
	public class ProgressStatus
	{
		public string Status { get; set; } = "";

		public double Progress0To1 { get; set; }
	}
}
