/*
 * Holds a Machine, one of its ToolModel objects and the local time the event was created; none of
 * these can change afterwards.
 */
using System;


namespace S3GLib.Machine
{
	public class MachineToolStatusEvent
	{
		private Machine source;
		private ToolModel tool;
		private DateTime date;

		public MachineToolStatusEvent( Machine source, ToolModel tool )
		{
			this.source = source;
			this.tool = tool;
			date = DateTime.Now;
		}

		public string getDateString()
		{
			return date.ToString();
		}

		public DateTime getDate()
		{
			return date;
		}

		public Machine getSource()
		{
			return source;
		}

		public ToolModel getTool()
		{
			return tool;
		}
	}
}
