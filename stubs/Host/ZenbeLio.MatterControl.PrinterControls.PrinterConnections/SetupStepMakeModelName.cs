// Plain stand-in for the host application's SetupStepMakeModelName: the first page of adding a printer; nothing is chosen here.
namespace ZenbeLio.MatterControl.PrinterControls.PrinterConnections
{
	public class SetupStepMakeModelName : DialogPage
	{
		public SetupStepMakeModelName(bool filterToPulse)
		{
			HeaderText = "Select Make & Model";
		}
	}
}
