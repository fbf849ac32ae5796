/*
 * Exposes a cloud file as a library asset stream. GetStream downloads DownloadLink into the path
 * GetLibraryPath builds from the file key and the lower-cased extension, then opens that file. The
 * cache is named by file key, so items with the same file key and extension use one cached file.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using CloudServices2.CloudDatatypes;
using ZenbeLio.MatterControl.DataStorage;

namespace ZenbeLio.MatterControl.Library
{
	/// <summary>
	/// A file of a cloud collection. Its content is downloaded once into the local cache
	/// (AssetPath) and read from there.
	/// </summary>
	public class CloudLibraryItem : ILibraryAssetStream
	{
		private readonly DigitalItemData digitalItem;

		public CloudLibraryItem(DigitalItemData digitalItem, bool isProtected)
		{
			this.digitalItem = digitalItem;
			this.Name = digitalItem.Name;
			this.IsProtected = isProtected;
		}

		public string ID => digitalItem.Key;

		public string Name { get; set; }

		public bool IsProtected { get; }

		/// <summary>
		/// Leading dots are stripped and a null extension gives "", so ".STL" becomes "stl".
		/// </summary>
		public string ContentType => (digitalItem.FileExtension ?? "").TrimStart('.').ToLower();

		public string FileName => Path.ChangeExtension(this.Name, this.ContentType);

		public string AssetPath => GetLibraryPath(digitalItem.FileKey, this.ContentType);

		public static string GetLibraryPath(string fileKey, string extensionWithoutPeriod)
		{
			string folder = Path.Combine(ApplicationDataStorage.Instance.ApplicationLibraryDataPath, "CloudLibrary");
			// CreateDirectory does nothing when the folder exists, so each call can safely make
			// sure of it.
			Directory.CreateDirectory(folder);
			return Path.Combine(folder, fileKey + "." + extensionWithoutPeriod);
		}

		public async Task<StreamAndLength> GetStream(Action<double, string> progress)
		{
			// A download happens only when no cached file exists at AssetPath.
			if (!File.Exists(this.AssetPath))
			{
				using (var client = new HttpClient())
				{
					var content = await client.GetByteArrayAsync(digitalItem.DownloadLink);
					File.WriteAllBytes(this.AssetPath, content);
				}
			}

			// The returned stream is left open and belongs to the caller.
			var stream = File.OpenRead(this.AssetPath);
			return new StreamAndLength { Stream = stream, Length = stream.Length };
		}
	}
}
