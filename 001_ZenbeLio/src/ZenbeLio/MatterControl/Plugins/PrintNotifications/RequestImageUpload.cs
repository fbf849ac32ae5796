/*
 * Sends the stored request values as form fields, together with the image file's bytes, to the
 * upload address. It sets the worker's result to the parsed reply or to an error dictionary.
 */
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using CloudServices2;
using ZenbeLio.MatterControl.Plugins.CloudServices;

namespace ZenbeLio.MatterControl.Plugins.PrintNotifications
{
	/// <summary>
	/// Uploads a print image to the address RequestImageUploadUrl gave, as the file of a form.
	/// </summary>
	public class RequestImageUpload : CloudMonitorWebRequestBase
	{
		private readonly string filePath;

		public RequestImageUpload(string imageToken, string uploadUrl, string filePath)
		{
			this.filePath = filePath;
			requestValues["ImageToken"] = imageToken;
			uri = uploadUrl;
		}

		protected override void SendRequest(object sender, DoWorkEventArgs e)
		{
			JsonResponseDictionary responseValues = null;
			try
			{
				using (var form = new MultipartFormDataContent())
				{
					foreach (var pair in requestValues)
					{
						// Null values are sent as empty fields rather than skipped.
						form.Add(new StringContent(pair.Value ?? ""), pair.Key);
					}

					// Result blocks the background worker's thread until the post finishes.
					responseValues = MHWebServices.PostMultipartFileAsync<JsonResponseDictionary>(uri, new ByteArrayContent(File.ReadAllBytes(filePath)), Path.GetFileName(filePath), form, null).Result;
				}
			}
			catch
			{
			}

			// Any exception leaves responseValues null and gives this error result. That covers a
			// missing file as well as a failed post or parse.
			e.Result = responseValues ?? new JsonResponseDictionary { ["Status"] = "error", ["ErrorCode"] = "00" };
		}
	}
}
