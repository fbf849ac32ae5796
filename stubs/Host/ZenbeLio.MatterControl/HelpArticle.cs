// Plain stand-in for the host application's HelpArticle: a node of the help table of contents.
using System.Collections.Generic;

namespace ZenbeLio.MatterControl
{
	public class HelpArticle
	{
		public string Name { get; set; }

		public string Path { get; set; }

		public List<HelpArticle> Children { get; set; } = new List<HelpArticle>();
	}
}
