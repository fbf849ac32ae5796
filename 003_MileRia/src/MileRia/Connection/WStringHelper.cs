namespace MileRia.Connection
{
	public static class WStringHelper
	{
		public static string Extract(this string source, string ident)
		{
			var start = 0;
			do
			{
				// Accepts a match only at the string start or after a space, so ident "id=" in
				// "pid=3 id=5" skips "pid=" and yields "5".
				start = source.IndexOf(ident, start == 0 ? start : start + 1);
				if (start < 0) return null;
			} while (start > 0 && source[start - 1] != ' ');

			var valueAt = start + ident.Length;
			while (valueAt < source.Length && source[valueAt] == ' ') valueAt++;
			var valueEnd = valueAt;
			while (valueEnd < source.Length && source[valueEnd] != ' ') valueEnd++;

			return source.Substring(valueAt, valueEnd - valueAt);
		}
	}
}
