/*
 * Moves library assets, named by hash plus extension, to and from cloud endpoints under
 * DfsRootUrl, using one HttpClient per instance. AcquireAsset posts the client token, session
 * token and lowercased hash to the retrieve endpoint, then streams a successful body into
 * LibraryAssetsPath while reporting progress. PublishAsset first asks the service for an upload
 * URL. It uploads the local file as multipart form data only when the reply reports success and
 * says the asset is not already stored.
 */
using CloudServices2;
using ZenbeLio.DataConverters3D;
using ZenbeLio.MatterControl.CloudServices;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl.Library;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class CloudLibraryAssetManager : AssetManager
	{
		HttpClient client;

		string localWebStore = Path.Combine(ApplicationDataStorage.Instance.ApplicationLibraryDataPath, "MockWebStore");

		public CloudLibraryAssetManager()
		{
			client = new HttpClient();
		}

		/// <summary>
		/// For "ABC.stl" the hash sent is "abc", while the saved file keeps the full name
		/// "ABC.stl"; a non-success reply writes no file and raises nothing here.
		/// </summary>
		public override async Task AcquireAsset(string sha1PlusExtension, CancellationToken cancellationToken, Action<double, string> progress)
		{
			var request = new HttpRequestMessage(HttpMethod.Post, $"{ServiceUrls.DfsRootUrl}api/1/client/asset/retrieve");
			request.Content = new StringContent(JsonConvert.SerializeObject(new
			{
				ClientToken = ApplicationSettings.Instance.GetClientToken(),
				SessionToken = AuthenticationData.Instance.ActiveSessionKey,
				FileHash = Path.GetFileNameWithoutExtension(sha1PlusExtension).ToLower()
			}), Encoding.UTF8, "application/json");

			using(var response = await client.SendAsync(request, cancellationToken))
			using (var readData = await response.Content.ReadAsStreamAsync())
			{
				if (response.IsSuccessStatusCode && response.Content != null)
				{
					using (var fileStream = File.Create(Path.Combine(ApplicationDataStorage.Instance.LibraryAssetsPath, sha1PlusExtension)))
					{
						await HttpProgress.ProcessContentStream(response.Content.Headers.ContentLength, readData, fileStream, progress);
					}
				}
			}
		}

		public override async Task PublishAsset(string assetName, CancellationToken cancellationToken, Action<double, string> progress)
		{
			// A file with this name in the local store folder makes the upload skip entirely, as
			// does a missing local asset.
			var path = Path.Combine(localWebStore, assetName);

			var assetPath = Path.Combine(Object3D.AssetsPath, assetName);
			var fileHash = Path.GetFileNameWithoutExtension(assetName).ToLower();
			if (File.Exists(assetPath) && !File.Exists(path))
			{
				var uploadUrlReply = await client.PostAsync(
					$"{ServiceUrls.DfsRootUrl}api/1/client/asset/get-upload-url",
					new StringContent(JsonConvert.SerializeObject(new
					{
						ClientToken = ApplicationSettings.Instance.GetClientToken(),
						SessionToken = AuthenticationData.Instance.ActiveSessionKey,
						FileHash = fileHash
					}), Encoding.UTF8, "application/json"));

				// A failing status is only logged; the body is still parsed, and the
				// null-conditional check below handles a reply that deserializes to null.
				if (!uploadUrlReply.IsSuccessStatusCode)
				{
					System.Console.WriteLine("Error Code" + uploadUrlReply.StatusCode + " : Message - " + uploadUrlReply.ReasonPhrase);
				}

				var response = JsonConvert.DeserializeObject<UploadUrlResponse>(await uploadUrlReply.Content.ReadAsStringAsync());

				if (response?.Status == "success"
					&& !response.AssetExists)
				{
					var formData = new MultipartFormDataContent();
					formData.Add(new StringContent(AuthenticationData.Instance.ActiveSessionKey), "\"SessionToken\"");
					formData.Add(new StringContent(ApplicationSettings.Instance.GetClientToken()), "\"ClientToken\"");
					formData.Add(new StringContent(fileHash), "\"FileHash\"");

					// The file stream stays open until the multipart post completes.
					using (var instream = File.OpenRead(assetPath))
					{
						await MHWebServices.PostMultipartFileAsync<ServiceResponse>(
						response.AssetUploadUrl,
						new StreamContent(instream),
						assetName,
						formData,
						progress);
					}
				}
			}
		}

		/// <summary>
		/// The fields read from the upload-URL reply.
		/// </summary>
		private class UploadUrlResponse
		{
			public string Status { get; set; }
			public string AssetUploadUrl { get; set; }
			public bool AssetExists { get; set; }
		}
	}
}
