// Plain stand-in for the host application's agg_basics helpers: a stable 64-bit hash of a string and string formatting.
using System.Globalization;

namespace ZenbeLio.Agg
{
	public static class agg_basics
	{
		/// <summary>A 64-bit FNV-1a hash of the text's UTF-16 code units; the same text gives the same hash on every run.</summary>
		public static ulong GetLongHashCode(this string data)
		{
			ulong hash = 14695981039346656037;
			foreach (char c in data ?? "")
			{
				hash = (hash ^ c) * 1099511628211;
			}

			return hash;
		}

		public static string FormatWith(this string format, params object[] args)
		{
			return string.Format(CultureInfo.CurrentCulture, format, args);
		}
	}
}
