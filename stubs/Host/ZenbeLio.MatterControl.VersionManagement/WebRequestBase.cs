// Plain stand-in for the host application's WebRequestBase: posts requestValues as JSON to uri on a background
// worker, then, on the UI thread (UiThread's queue), hands the JSON answer to ProcessSuccessResponse or, when its
// Status is "error" or there is no answer, to ProcessErrorResponse, and raises RequestSucceeded or RequestFailed.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Newtonsoft.Json;
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.VersionManagement
{
	public class WebRequestBase
	{
		protected Dictionary<string, string> requestValues = new Dictionary<string, string>();

		protected string uri;

		public int Timeout { get; set; } = 100000;

		public event EventHandler RequestSucceeded;

		public event EventHandler<ResponseErrorEventArgs> RequestFailed;

		/// <summary>Posts the name/value pairs to url; onSuccess runs when the answer is not an error.</summary>
		public static void Request(string url, string[] requestStringPairs, Action onSuccess)
		{
			var request = new WebRequestBase { uri = url };
			for (int i = 0; i + 1 < requestStringPairs.Length; i += 2)
			{
				request.requestValues[requestStringPairs[i]] = requestStringPairs[i + 1];
			}

			if (onSuccess != null)
			{
				request.RequestSucceeded += (s, e) => onSuccess();
			}

			request.Request();
		}

		public virtual void Request()
		{
			var worker = new BackgroundWorker();
			worker.DoWork += SendRequest;
			worker.RunWorkerCompleted += (s, e) => UiThread.RunOnIdle(() => ProcessResponse(s, e));
			worker.RunWorkerAsync();
		}

		protected virtual string getJsonToSend()
		{
			return SerializeObject(requestValues);
		}

		protected string SerializeObject(object objectToSerialize)
		{
			return JsonConvert.SerializeObject(objectToSerialize);
		}

		protected virtual void SendRequest(object sender, DoWorkEventArgs e)
		{
			var requestManager = new RequestManager { Timeout = Timeout };
			requestManager.SendPOSTRequest(uri, getJsonToSend(), "", "");

			JsonResponseDictionary responseValues = null;
			try
			{
				responseValues = requestManager.LastResponse == null ? null : JsonConvert.DeserializeObject<JsonResponseDictionary>(requestManager.LastResponse);
			}
			catch (JsonException)
			{
			}

			e.Result = responseValues ?? new JsonResponseDictionary
			{
				["Status"] = "error",
				["ErrorMessage"] = requestManager.LastResponse == null ? "Unable to connect to server" : "Unexpected response",
				["ErrorCode"] = requestManager.LastResponse == null ? "00" : "01"
			};
		}

		protected virtual void ProcessResponse(object sender, RunWorkerCompletedEventArgs e)
		{
			var responseValues = e.Result as JsonResponseDictionary;
			if (responseValues.get("Status") == "error")
			{
				ProcessErrorResponse(responseValues);
				OnRequestFailed(responseValues);
			}
			else
			{
				ProcessSuccessResponse(responseValues);
				OnRequestSuceeded();
			}
		}

		public virtual void ProcessErrorResponse(JsonResponseDictionary responseValues)
		{
			Trace.WriteLine($"Web request to {uri} failed: {responseValues.get("ErrorMessage")}");
		}

		public virtual void ProcessSuccessResponse(JsonResponseDictionary responseValues)
		{
		}

		protected void OnRequestSuceeded()
		{
			RequestSucceeded?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// This stub ignores responseValues and raises RequestFailed with empty event arguments.
		/// The host's ResponseErrorEventArgs carries the response values to the handlers.
		/// </summary>
		protected void OnRequestFailed(JsonResponseDictionary responseValues)
		{
			RequestFailed?.Invoke(this, new ResponseErrorEventArgs());
		}

		protected void OnRequestComplete()
		{
		}
	}
}
