// Plain stand-in for the host application's RequestManager: posts JSON and keeps the answer's text.
using System;
using System.Net.Http;
using System.Text;

namespace ZenbeLio.MatterControl.VersionManagement
{
	public class RequestManager
	{
		public int Timeout { get; set; } = 100000;

		/// <summary>The body of the last answer; null when the server could not be reached.</summary>
		public string LastResponse { get; private set; }

		public void SendPOSTRequest(string uri, string jsonToSend, string userName, string password)
		{
			try
			{
				using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(Timeout) })
				using (var content = new StringContent(jsonToSend, Encoding.UTF8, "application/json"))
				{
					var response = client.PostAsync(uri, content).GetAwaiter().GetResult();
					LastResponse = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
				}
			}
			catch (Exception)
			{
				LastResponse = null;
			}
		}
	}
}
