// Plain stand-in for the host application's HelpArticle: a node of the help table of contents.
namespace ZenbeLio.MatterControl
{
	public class HelpArticle
	{
	}
}
