// Plain stand-in for the host application's WebRequestBase<T>: posts requestValues as JSON to uri and reads the answer as a T.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZenbeLio.MatterControl.VersionManagement
{
	public class WebRequestBase<ResponseType> where ResponseType : class
	{
		protected Dictionary<string, string> requestValues = new Dictionary<string, string>();

		protected string uri;

		public event EventHandler<ResponseType> RequestSucceeded;

		public event EventHandler<JsonResponseDictionary> RequestFailed;

		public static Task<ResponseType> Request(string url, string[] requestStringPairs)
		{
			var request = new WebRequestBase<ResponseType> { uri = url };
			for (int i = 0; i + 1 < requestStringPairs.Length; i += 2)
			{
				request.requestValues[requestStringPairs[i]] = requestStringPairs[i + 1];
			}

			return Task.Run(() => request.Send());
		}

		public void Request()
		{
			Task.Run(() =>
			{
				ResponseType response = Send();
				if (response != null)
				{
					OnRequestSucceeded(response);
				}
				else
				{
					OnRequestFailed(new JsonResponseDictionary());
				}
			});
		}

		private ResponseType Send()
		{
			var requestManager = new RequestManager();
			requestManager.SendPOSTRequest(uri, JsonConvert.SerializeObject(requestValues), "", "");
			try
			{
				return requestManager.LastResponse == null ? null : JsonConvert.DeserializeObject<ResponseType>(requestManager.LastResponse);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		protected void OnRequestSucceeded(ResponseType response)
		{
			RequestSucceeded?.Invoke(this, response);
		}

		protected void OnRequestFailed(JsonResponseDictionary responseValues)
		{
			RequestFailed?.Invoke(this, responseValues);
		}
	}
}
