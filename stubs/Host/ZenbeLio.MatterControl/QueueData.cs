// Plain stand-in for the host application's QueueData: the print queue, a list of file paths.
using System.Collections.Generic;

namespace ZenbeLio.MatterControl
{
	public class QueueData
	{
		public static QueueData Instance { get; } = new QueueData();

		public List<string> Items { get; } = new List<string>();

		public void AddItem(string filePath)
		{
			lock (Items)
			{
				Items.Add(filePath);
			}
		}
	}
}
