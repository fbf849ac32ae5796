// Plain stand-in for the host application's TypeFace (a font; nothing is drawn).
namespace ZenbeLio.Agg.Font
{
	public class TypeFace
	{
	}
}
