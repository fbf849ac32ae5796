/*
 * Writes changes to a cloud library collection through web requests: adding folders and items,
 * removing, renaming and moving them between collections, and uploading file content. Uploading
 * takes two steps: RequestPrintItemUpload asks the service for an upload URL and token through
 * LibaryFileUploadRequest, and on success UploadPrintItem streams the item's content to that URL
 * with WebFileUpload as a multipart POST. 3D objects are first persisted by SaveAsAsset, which
 * stores their assets and mcx content through the cloud asset manager. After a successful upload
 * the local cache file is rewritten and ItemContentChanged is raised. Protected containers and
 * items are skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using ZenbeLio.DataConverters3D;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl.Library.Widgets;
using ZenbeLio.MatterControl.Plugins.CloudServices;
using ZenbeLio.MatterControl.VersionManagement;
using Newtonsoft.Json;

namespace ZenbeLio.MatterControl.Library
{
	public class CloudLibraryWritableContainer : CloudLibraryContainer, ILibraryWritableContainer
	{
		public CloudLibraryWritableContainer(CloudLibaryContainerLink containerLink, bool isProtected, string nameOverride = null)
			: base(containerLink, isProtected, nameOverride)
		{
		}

		/// <summary>
		/// Items that are not a CloudLibraryItem are ignored. The returned task completes once the
		/// continuation has asked for an upload URL, not when the upload itself finishes.
		/// </summary>
		public async Task Save(ILibraryItem item, IObject3D object3D)
		{
			if (item is CloudLibraryItem cloudItem)
			{
				await this.SaveAsAsset(object3D, cloudItem)
					.ContinueWith(task =>
					{
						// A failed save throws here, so its exception reaches the caller and nothing is uploaded
						task.GetAwaiter().GetResult();

						// Request an upload URL for the new asset path
						RequestPrintItemUpload(cloudItem);
					});
			}
		}

		/// <summary>
		/// Being async void, callers cannot wait for it or see its exceptions. Items are handled
		/// one after another, so awaiting an mcx object's content delays every later item. A
		/// protected container does nothing, and protected items are filtered out before any branch
		/// runs.
		/// </summary>
		public async void Add(IEnumerable<ILibraryItem> items)
		{
			if (this.IsProtected)
			{
				return;
			}

			foreach (var item in items.Where(i => !i.IsProtected))
			{
				if (item is CreateFolderItem folderItem)
				{
					// Call API to create a new collection inside this container
					WebRequestBase.Request(
					   CloudLibraryContainer.DfsApiBaseUrl + "client/collection/add",
					   new string[]
					   {
							"SessionToken", AuthenticationData.Instance.ActiveSessionKey,
							"ClientToken", ApplicationSettings.Instance.GetClientToken(),
							"CollectionName", item.Name,
							"ParentCollectionKey", this.ID
					   },
					   () =>
					   {
						   // Reloads this container shortly after the request succeeds, so the new
						   // collection shows up in the listing.
						   UiThread.RunOnIdle(this.Load, .5);
					   });
				}
				else if (item is CloudLibraryItem cloudItem)
				{
					RequestPrintItemUpload(cloudItem);
				}
				else if (item is ILibraryObject3D libraryObject)
				{
					// Only save mcx content to library
					if (libraryObject.ContentType == "mcx")
					{
						// The name is copied from the library item so the stored mcx and the
						// upload request both carry it.
						var object3D = await libraryObject.GetObject3D(null);
						object3D.Name = item.Name;

						// Save the mcx item as the asset
						await this.SaveAsAsset(object3D);

						// Upload the the print item
						RequestPrintItemUpload(new InMemoryLibraryItem(object3D));
					}
				}
				else if (item is ILibraryAssetStream libraryAsset)
				{
					if (libraryAsset.ContentType == "mcx")
					{
						// This should never happen now - trying to add an mcx asset - use an ILibraryObject3D instead
						Debugger.Break();
					}

					// Reached for every asset stream, so an mcx asset is still uploaded after the
					// debugger break.
					RequestPrintItemUpload(libraryAsset);
				}

				// Set once per non-protected item, even when none of the branches above matched
				// it.
				IsDirty = true;
			}
		}

		/// <summary>
		/// Server calls are sent without a completion callback. Only item entries are taken out of
		/// the local Items list; collection links stay in it.
		/// </summary>
		public void Remove(IEnumerable<ILibraryItem> items)
		{
			if (this.IsProtected)
			{
				return;
			}

			foreach (var item in items)
			{
				if (item is CloudLibaryContainerLink containerLink && !containerLink.IsProtected)
				{
					// Remove collection link - action only removes link, does not remove underlying data
					WebRequestBase.Request(
					   CloudLibraryContainer.DfsApiBaseUrl + "client/collection/remove",
					   new string[]
					   {
							"SessionToken", AuthenticationData.Instance.ActiveSessionKey,
							"ClientToken", ApplicationSettings.Instance.GetClientToken(),
							"CollectionKey", containerLink.ID
					   },
					   null);
				}
				else if (item is CloudLibraryItem libraryItem && !item.IsProtected)
				{
					// Remove library item - action only removes link, does not remove underlying data
					WebRequestBase.Request(
					   CloudLibraryContainer.DfsApiBaseUrl + "client/collection/remove-item",
					   new string[]
					   {
							"SessionToken", AuthenticationData.Instance.ActiveSessionKey,
							"ClientToken", ApplicationSettings.Instance.GetClientToken(),
							"DigitalItemKey", libraryItem.ID,
							"CollectionKey", this.ID
					   },
					   null);

					this.Items.Remove(item);
				}

				// Set for every item in the loop, including protected ones that were skipped.
				IsDirty = true;
			}
		}

		/// <summary>
		/// Static so it can be called without a container instance; no callback is attached, so the
		/// returned response is never read.
		/// </summary>
		public static void RenameCollection(string key, string newName)
		{
			WebRequestBase<CollectionRetrieveResponse>.Request(
			   CloudLibraryContainer.DfsApiBaseUrl + "client/collection/edit",
			   new string[]
			   {
					"SessionToken", AuthenticationData.Instance.ActiveSessionKey,
					"ClientToken", ApplicationSettings.Instance.GetClientToken(),
					"CollectionKey", key,
					"CollectionName", newName
			   });
		}

		public static void RenameItem(string key, string newName)
		{
			WebRequestBase<CollectionRetrieveResponse>.Request(
			   CloudLibraryContainer.DfsApiBaseUrl + "client/item/edit",
			   new string[]
			   {
					"SessionToken", AuthenticationData.Instance.ActiveSessionKey,
					"ClientToken", ApplicationSettings.Instance.GetClientToken(),
					"DigitalItemKey", key,
					"Name", newName
			   });
		}

		/// <summary>
		/// The local name is changed right after the request is sent, without waiting for the
		/// server to confirm it.
		/// </summary>
		public void Rename(ILibraryItem item, string revisedName)
		{
			if (this.IsProtected)
			{
				return;
			}

			if (item is CloudLibaryContainerLink containerLink && !containerLink.IsProtected)
			{
				RenameCollection(containerLink.ID, revisedName);
				containerLink.Name = revisedName;
			}
			else if (item is CloudLibraryItem libraryItem && !item.IsProtected)
			{
				RenameItem(libraryItem.ID, revisedName);
				libraryItem.Name = revisedName;
			}
		}

		/// <summary>
		/// Runs only when the source is also a cloud writable container; any other source does
		/// nothing. Both branches post to the same endpoint, and the key name (CollectionKey or
		/// DigitalItemKey) tells the server whether a collection or an item is moved. Only moved
		/// items are removed from this container's Items.
		/// </summary>
		public void Move(IEnumerable<ILibraryItem> items, ILibraryWritableContainer sourceContainer)
		{
			// Verify both are cloud collections
			if (sourceContainer is CloudLibraryWritableContainer)
			{
				if (this.IsProtected)
				{
					return;
				}

				foreach (var item in items)
				{
					if (item is CloudLibaryContainerLink containerLink && !containerLink.IsProtected)
					{
						// Move folder to new parent container
						WebRequestBase.Request(
						   CloudLibraryContainer.DfsApiBaseUrl + "client/collection/move-item",
						   new string[]
						   {
								"SessionToken", AuthenticationData.Instance.ActiveSessionKey,
								"ClientToken", ApplicationSettings.Instance.GetClientToken(),
								"CollectionKey", item.ID,
								"OriginCollectionKey", sourceContainer.ID,
								"TargetCollectionKey", this.ID
						   },
						   null);
					}
					else if (item is CloudLibraryItem libraryItem && !item.IsProtected)
					{
						// Move item to new parent container
						WebRequestBase.Request(
						   CloudLibraryContainer.DfsApiBaseUrl + "client/collection/move-item",
						   new string[]
						   {
								"SessionToken", AuthenticationData.Instance.ActiveSessionKey,
								"ClientToken", ApplicationSettings.Instance.GetClientToken(),
								"DigitalItemKey", item.ID,
								"OriginCollectionKey", sourceContainer.ID,
								"TargetCollectionKey", this.ID
						   },
						   null);

						this.Items.Remove(item);
					}
				}
			}
		}

		/// <summary>
		/// Every action is allowed here; protection is checked inside each operation instead.
		/// </summary>
		public bool AllowAction(ContainerActions containerActions)
		{
			return true;
		}

		/// <summary>
		/// Upload a printItem.
		/// </summary>
		/// <param name="updateExisting"> Whether or not the given file already has an entry in the database that needs to be replaced </param>
		public async Task UploadPrintItem(ILibraryAssetStream item, FileUploadResponse response, bool updateExisting)
		{
			// Flat list of alternating names and values that WebFileUpload turns into form fields.
			string[] requestParams = new[]
			{
				"SessionToken", AuthenticationData.Instance.ActiveSessionKey,
				"ClientToken", ApplicationSettings.Instance.GetClientToken(),
				"UploadToken", response.UploadToken,
				"SetAsActive", "true",
				"InvalidateThumbnail", "true"
			};

			// The upload runs inside this block, so the stream is still open when it is read for
			// the body and again for the cache copy.
			using (var streamAndLength = await item.GetStream(null))
			{
				var sourceStream = streamAndLength.Stream;
				WebFileUpload fileUpload = new WebFileUpload(
					sourceStream,
					item.FileName,
					response.UploadUrl,
					requestParams);

				fileUpload.ReportProgressAction += (progress, info) =>
				{
					Trace.WriteLine($"Progress: {progress} - Info: {info}");
				};

				// Success needs both the earlier upload-URL response and this upload's response to
				// be free of an "error" status.
				fileUpload.RequestSucceeded += async (sender, e) =>
				{
					if (response != null
						&& response.Status != "error"
						&& e != null
						&& e.get("Status") != "error")
					{
						// Update the asset cache with the library item's content
						using (var outputStream = File.OpenWrite(CloudLibraryItem.GetLibraryPath(response.TargetFileKey, Path.GetExtension(ApplicationController.Instance.SanitizeFileName(item.FileName, "_")).TrimStart('.'))))
						{
							// The stream was read to its end by the upload, so it must be rewound
							// before copying.
							sourceStream.Position = 0;
							sourceStream.CopyTo(outputStream);
						}

						// The placeholder item carries only the returned DigitalItemKey as its ID,
						// so listeners have to match changed items by ID.
						this.ItemContentChanged?.Invoke(this, new LibraryItemChangedEventArgs(new MockLibraryItem() { ID = response.DigitalItemKey }));
					}
				};

				fileUpload.RequestFailed += (sender, e) =>
				{
					Trace.WriteLine("Upload failed");
				};

				fileUpload.Request();
			}
		}

		/// <summary>
		/// Chooses between updating and creating. A CloudLibraryItem already in this container's
		/// Items updates that digital item by its key and invalidates its thumbnail; any other
		/// cloud item or asset is created in this collection with its name and file name. An item
		/// that is neither sends only the session and client tokens.
		/// </summary>
		private void RequestPrintItemUpload(ILibraryAssetStream item)
		{
			bool updateExisting = false;

			Dictionary<string, string> optionalValues = new Dictionary<string, string>();

			if (item is CloudLibraryItem cloudItem)
			{
				// It is an existing CloudLibraryItem - we have a valid ID
				if (this.Items.Contains(cloudItem))
				{
					updateExisting = true;
					optionalValues["DigitalItemKey"] = cloudItem.ID;
					optionalValues["InvalidateThumbnail"] = "true";
				}
				else
				{
					optionalValues["CollectionKey"] = this.ID;
					optionalValues["DigitalItemName"] = item.Name;
					optionalValues["FileName"] = cloudItem.FileName;
				}
			}
			else if (item is ILibraryAsset asset)
			{
				optionalValues["CollectionKey"] = this.ID;
				optionalValues["DigitalItemName"] = item.Name;
				optionalValues["FileName"] = asset.FileName;
			}

			var uploadRequest = new LibaryFileUploadRequest(optionalValues);
			uploadRequest.RequestSucceeded += (object s, FileUploadResponse responseItem) =>
			{
				if (responseItem.Status != "error")
				{
					// The upload task is discarded, so its completion and any exception are not
					// observed here.
					_ = this.UploadPrintItem(item, responseItem, updateExisting).ConfigureAwait(false);
				}
			};

			uploadRequest.RequestFailed += (sender, e) =>
			{
			};

			// request upload
			uploadRequest.Request();
		}

		/// <summary>
		/// Returns null and does nothing when the asset manager is not the cloud one; Save still
		/// requests an upload afterwards. Otherwise it persists the object's assets as a tracked
		/// application task, stores the mcx, and when a cloud item is given, overwrites that item's
		/// AssetPath with the new mcx file.
		/// </summary>
		private async Task<string> SaveAsAsset(IObject3D object3D, CloudLibraryItem cloudLibraryItem = null)
		{
			if (AssetObject3D.AssetManager is CloudLibraryAssetManager assetManager)
			{
				// Persist the assets of the object before storing the mcx content
				await ApplicationController.Instance.Tasks.Execute(
					"Uploading".Localize() + "...",
					null,
					async (reporter, cancellationTokenSource) =>
					{
						// One status object is reused, with each callback overwriting its progress
						// and name before reporting.
						var progressStatus = new ProgressStatus();
						await object3D.PersistAssets(
							(percent, name) =>
							{
								progressStatus.Progress0To1 = percent;
								progressStatus.Status = name;
								reporter.Report(progressStatus);
							},
							true,
							true);
					},
					null);

				var mcxPath = await assetManager.StoreMcx(object3D, false);

				if (cloudLibraryItem != null)
				{
					File.Copy(mcxPath, cloudLibraryItem.AssetPath, true);
				}

				return mcxPath;
			}

			return null;
		}

		public event EventHandler<LibraryItemChangedEventArgs> ItemContentChanged;
	}
}

namespace ZenbeLio.MatterControl.Library.Widgets
{
	/// <summary>
	/// Reply from the get-upload-url request: UploadUrl and UploadToken drive WebFileUpload,
	/// TargetFileKey names the local cache file, and DigitalItemKey identifies the changed item.
	/// </summary>
	public class FileUploadResponse
	{
		public string DigitalItemKey { get; set; }
		public string Status { get; set; }
		public string UploadToken { get; set; }
		public string UploadUrl { get; set; }
		public string TargetFileKey { get; set; }
	}

	public class LibaryFileUploadRequest : WebRequestBase<FileUploadResponse>
	{
		public FileUploadResponse ResponseValue { get; private set; }
		/// <summary>
		/// Session and client tokens are set first, so an optional value with the same key replaces
		/// them.
		/// </summary>
		public LibaryFileUploadRequest(Dictionary<string, string> optionalValues)
		:	base()
		{
			requestValues["SessionToken"] = AuthenticationData.Instance.ActiveSessionKey;
			requestValues["ClientToken"] = ApplicationSettings.Instance.GetClientToken();
			foreach (var pair in optionalValues)
			{
				requestValues[pair.Key] = pair.Value;
			}
			this.uri = CloudServices2.ServiceUrls.DfsRootUrl + "api/1/" + "client/file/get-upload-url";
		}
	}

	/// <summary>
	/// Posts a stream and form fields as one multipart request and reports the parsed JSON reply
	/// through the base class success or failure events.
	/// </summary>
	public class WebFileUpload
		: WebRequestBase<JsonResponseDictionary>
	{
		public Action<double, string> ReportProgressAction { get; set; }

		public string errorCode;

		private Stream contentStream;
		private string contentFileName;

		/// <summary>
		/// Pairs are read two at a time, so ["A","1","B","2"] gives A=1 and B=2; a repeated key
		/// keeps its last value, and an odd-length array throws when reading the missing value.
		/// </summary>
		public WebFileUpload(Stream contentStream, string contentFileName, string uploadUrl, string[] requestStringPairs)
		{
			for (var i = 0; i < requestStringPairs.Length; i += 2)
			{
				requestValues[requestStringPairs[i]] = requestStringPairs[i + 1];
			}

			this.contentStream = contentStream;
			this.contentFileName = contentFileName;
			this.uri = uploadUrl;
		}

		/// <summary>
		/// When no client token is stored, one is fetched first; success and failure of that fetch
		/// both continue to OnClientTokenReady, which decides whether to upload.
		/// </summary>
		public void Request()
		{
			var clientToken = ApplicationSettings.Instance.GetClientToken();
			if (clientToken == null)
			{
				ClientTokenRequest tokenRequest = new ClientTokenRequest();
				tokenRequest.RequestSucceeded += OnClientTokenRequestSucceeded;
				tokenRequest.RequestFailed += (s, e) => OnClientTokenReady();
				tokenRequest.Request();
			}
			else
			{
				OnClientTokenReady();
			}
		}

		private void OnClientTokenRequestSucceeded(object sender, EventArgs e)
		{
			OnClientTokenReady();
		}

		private void OnClientTokenReady()
		{
			var clientToken = ApplicationSettings.Instance.GetClientToken();
			// Replaces any ClientToken passed in the constructor with the current stored value.
			requestValues["ClientToken"] = clientToken;

			// If the token is still null after fetching, no upload is made and failure is raised.
			if (clientToken != null)
			{
				this.MultiPartRequest();
			}
			else
			{
				base.OnRequestFailed(new JsonResponseDictionary());
			}
		}

		private void MultiPartRequest()
		{
			// Convert the dictionary of pairs into a NameValueCollection as HttpUploadFile assumes the values
			System.Collections.Specialized.NameValueCollection nameValueCollection = new System.Collections.Specialized.NameValueCollection();
			// Every request value becomes a form field in the multipart body.
			foreach (var pair in requestValues)
			{
				nameValueCollection.Add(pair.Key, pair.Value);
			}

			// Any exception, including a null reply that JsonConvert refuses to parse, raises
			// failure with an empty dictionary.
			try
			{
				string responseTextFromServer = this.HttpUploadFile(
					this.uri,
					this.contentFileName,
					"file",
					this.contentStream,
					string.Format("image/{0}", Path.GetExtension(ApplicationController.Instance.SanitizeFileName(this.contentFileName, "_")).Replace(".", "").ToLower()),
					nameValueCollection);

				var resultValues = JsonConvert.DeserializeObject<JsonResponseDictionary>(responseTextFromServer);
				base.OnRequestSucceeded(resultValues);
			}
			catch
			{
				base.OnRequestFailed(new JsonResponseDictionary());
			}
		}

		/// <summary>
		/// Method to upload a file to an http server.
		/// </summary>
		/// <param name="url">The full url of the file on the server.</param>
		/// <param name="fileName">The local filename</param>
		/// <param name="paramName">The name to post the file as.</param>
		/// <param name="contentType">The content type of the file eg "application/vnd.ms-excel".</param>
		/// <param name="nvc">Any name value pairs to include.</param>
		/// <returns>If there is an error it returns null.</returns>
		private string HttpUploadFile(string url, string fileName, string paramName, Stream fileStream, string contentType, System.Collections.Specialized.NameValueCollection nvc)
		{
			// The boundary is the current tick count in hex; each part starts with CRLF, two
			// dashes and the boundary.
			string boundary = "---------------------------" + System.DateTime.Now.Ticks.ToString("x");
			byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

			HttpWebRequest webRequest = (HttpWebRequest)System.Net.WebRequest.Create(url);
			webRequest.ContentType = "multipart/form-data; boundary=" + boundary;
			webRequest.Method = "POST";
			webRequest.KeepAlive = true;
			webRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;

			Stream webRequestStream = webRequest.GetRequestStream();

			string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
			foreach (string key in nvc.Keys)
			{
				webRequestStream.Write(boundarybytes, 0, boundarybytes.Length);
				string formitem = string.Format(formdataTemplate, key, nvc[key]);
				byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
				webRequestStream.Write(formitembytes, 0, formitembytes.Length);
			}

			webRequestStream.Write(boundarybytes, 0, boundarybytes.Length);

			string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
			string header = string.Format(headerTemplate, paramName, fileName, contentType);
			byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
			webRequestStream.Write(headerbytes, 0, headerbytes.Length);

			// Length must be available, so the stream has to be seekable. For a 200 KB file, 64 KB
			// reads report 0.32, 0.64, 0.96 and 1.0; an empty stream reports only the final 1.
			var total = fileStream.Length;
			byte[] buffer = new byte[64 * 1024];
			int bytesRead = 0;
			double finishedBytes = 0;
			while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
			{
				webRequestStream.Write(buffer, 0, bytesRead);
				finishedBytes += bytesRead;
				ReportProgressAction?.Invoke(finishedBytes / total, "Uploading...".Localize());
			}
			ReportProgressAction?.Invoke(1, "Uploading...".Localize());

			// The trailing dashes mark the end of the multipart body, and closing the request
			// stream finishes the body before the response is requested.
			byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
			webRequestStream.Write(trailer, 0, trailer.Length);
			webRequestStream.Close();

			WebResponse webResponse = null;

			// If getting or reading the response throws, such as on an error status, the response
			// is closed and the method falls through to return null.
			try
			{
				webResponse = webRequest.GetResponse();

				using (Stream responseStream = webResponse.GetResponseStream())
				using (StreamReader responseReader = new StreamReader(responseStream))
				{
					return responseReader.ReadToEnd();
				}
			}
			catch
			{
				if (webResponse != null)
				{
					webResponse.Close();
					webResponse = null;
				}
			}
			finally
			{
				webRequest = null;
			}

			// Null here makes MultiPartRequest's JSON parsing throw, which turns into the failure
			// event.
			return null;
		}
	}
}
