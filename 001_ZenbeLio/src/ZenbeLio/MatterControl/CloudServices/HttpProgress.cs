using System;
using System.IO;
using System.Threading.Tasks;

namespace ZenbeLio.MatterControl.CloudServices
{
	public static class HttpProgress
	{
		/// <summary>
		/// Copies the source to the destination, reporting the fraction copied when the length is
		/// known.
		/// </summary>
		public static async Task ProcessContentStream(long? contentLength, Stream source, Stream destination, Action<double, string> progress)
		{
			var buffer = new byte[64 * 1024];
			long totalRead = 0;
			int bytesRead;
			while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
			{
				await destination.WriteAsync(buffer, 0, bytesRead);
				totalRead += bytesRead;
				if (contentLength > 0)
				{
					progress?.Invoke(totalRead / (double)contentLength, "Downloading...");
				}
			}
		}
	}
}
