// Plain stand-in for the host application's Direction (which way a menu opens).
namespace ZenbeLio.Agg.UI
{
	public enum Direction
	{
		Up,
		Down
	}
}
