/*
 * Posts JSON to the cloud service and exposes device and printer-profile operations built on those
 * posts. Most calls go through the string PostJsonAsync, which serializes the values, reports
 * success or HTTP failure to AuthenticationData, and returns the body or null. The generic
 * overload then deserializes that body into a ServiceResponse type, and it turns the invalid
 * client token and expired session error codes into a cloud sync status change and a null result.
 * Requests carry the active session key from AuthenticationData and a client token from
 * GetClientTokenAsync, which keeps the token in ApplicationSettings once fetched. DeviceService,
 * reached through Devices on the shared Instance, holds the endpoint methods, and they usually
 * report failure by returning null.
 */
using ZenbeLio.MatterControl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using CloudServices2.CloudDatatypes;
using ZenbeLio.Agg;
using ZenbeLio.Agg.UI;
using ZenbeLio.Localizations;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl.SlicerConfiguration;

namespace CloudServices2
{
    public class MHWebServices
    {
        /// <summary>
        /// These codes are compared against ServiceResponse.ErrorCode in the generic PostJsonAsync,
        /// and they are strings because the reply carries the code as text.
        /// </summary>
        const string INVALID_CLIENT_SESSION = "32";

        const string INVALID_CLIENT_TOKEN = "33";

        /// <summary>
        /// This is the shared instance. DeviceService methods call back through it rather than
        /// through their own MHWebServices object.
        /// </summary>
        public static readonly MHWebServices Instance = new MHWebServices();

        public readonly DeviceService Devices = new DeviceService();

        /// <summary>
        /// Returns null in four cases: no response text, a deserialization exception, error code
        /// "33" or error code "32". Any other reply is returned even when its Status is not
        /// "success", so callers must check Status themselves.
        /// </summary>
        public async Task<T> PostJsonAsync<T>(string url, object postValues) where T : ServiceResponse
        {
            string responseText = await this.PostJsonAsync(url, postValues);
            if (responseText == null)
            {
                return null;
            }

            try
            {
                var response = JsonConvert.DeserializeObject<T>(responseText);

                // A body of literal JSON null deserializes to a null response. Reading ErrorCode
                // then throws, and the empty catch below turns that into a null result.
                switch (response.ErrorCode)
                {
                    case INVALID_CLIENT_TOKEN:
                        // The status change goes through UiThread.RunOnIdle instead of running on
                        // whichever thread resumes this await.
                        UiThread.RunOnIdle(() =>
                        {
                            ApplicationController.Instance.ChangeCloudSyncStatus(false, "Invalid Client Token".Localize());
                        });
                        return null;

                    case INVALID_CLIENT_SESSION:
                        UiThread.RunOnIdle(() =>
                        {
                            ApplicationController.Instance.ChangeCloudSyncStatus(false, "Session Expired".Localize());
                        });
                        return null;
                }

                return response;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Returns the raw body text, or null on any exception. Only a 200-range reply reaches the
        /// return inside the try, because HttpWebRequest throws WebException for HTTP error
        /// statuses.
        /// </summary>
        public async Task<string> PostJsonAsync(string url, object postValues)
        {
            try
            {
                string jsonData = JsonConvert.SerializeObject(postValues);

                var request = (HttpWebRequest)WebRequest.Create(url);

                request.ContentType = "application/json";
                request.Method = "POST";

                // The writer must be disposed before GetResponseAsync, because disposing it
                // flushes and closes the request stream and the request is not complete until
                // then.
                using (var streamWriter = new StreamWriter(await request.GetRequestStreamAsync()))
                {
                    streamWriter.Write(jsonData);
                }

                string content = null;

                using (WebResponse response = await request.GetResponseAsync())
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        content = streamReader.ReadToEnd();
                    }

                    // Success is reported only after the whole body has been read, so a failure
                    // while reading does not count as a success.
                    AuthenticationData.Instance.WebRequestSucceeded();

                    return content;
                }
            }
            catch (Exception ex)
            {
                // Only HTTP error replies other than 304 Not Modified are logged and reported as
                // failures. Exceptions without an HTTP response, such as a failed connection or a
                // timeout, are passed over silently, and every error path returns null.
                if (ex is WebException webError
                    && webError.Response is HttpWebResponse response
                    && response.StatusCode != HttpStatusCode.NotModified)
                {
                    Console.WriteLine($"Request Error: {response.StatusCode} - {url};");
                    AuthenticationData.Instance.WebRequestFailed();
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the stored client token when there is one. Otherwise it requests a token for
        /// this project, stores it and returns it. A failed request returns null and stores
        /// nothing, so the next call tries again.
        /// </summary>
        public async Task<string> GetClientTokenAsync()
        {
            string clientToken = ApplicationSettings.Instance.GetClientToken();
            if (!string.IsNullOrEmpty(clientToken))
            {
                return clientToken;
            }

            ClientTokenResponse clientTokenResponse = await this.PostJsonAsync<ClientTokenResponse>(
                ServiceUrls.Appspot + "get-client-consumer-token",
                new
                {
                    ClientToken = "YOUR_CLIENT_TOKEN",
                    DeviceLogin = VersionInfo.Instance.GetProjectToken()
                });

            // Status must equal "success" exactly. Any other value is treated like a failed
            // request.
            if (clientTokenResponse == null
                || clientTokenResponse.Status != "success")
            {
                return null;
            }

            ApplicationSettings.Instance.SetClientToken(clientTokenResponse.ClientToken);

            return clientTokenResponse.ClientToken;
        }

        /// <summary>
        /// Names the file part "file" with a quoted file name and adds it to formData. It then
        /// buffers the whole form into one byte array and posts it with WebClient on a pool thread
        /// through Task.Run, because UploadData blocks. The reply is deserialized as T, and any
        /// exception yields default(T), which is null for reference types.
        /// </summary>
        public static async Task<T> PostMultipartFileAsync<T>(string postToUrl, HttpContent content, string fileName, MultipartFormDataContent formData, Action<double, string> progress)
        {
            using var webClient = new WebClient();

            // Setting FileNameStar to null leaves only the quoted filename parameter in the
            // Content-Disposition header.
            content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
            {
                Name = "\"file\"",
                FileName = "\"" + fileName + "\"",
                FileNameStar = null
            };

            formData.Add(content);

            byte[] formAsBytes = await formData.ReadAsByteArrayAsync();

            // The multipart content type includes the boundary generated by formData. Without
            // copying it onto the WebClient, the server could not split the buffered bytes into
            // parts.
            webClient.Headers["Content-Type"] = formData.Headers.ContentType.ToString();

            return await Task.Run(() =>
            {
                try
                {
                    var result = webClient.UploadData(postToUrl, formAsBytes);

                    if (progress != null)
                    {
                        webClient.UploadProgressChanged += (s, e) =>
                        {
                            progress(e.BytesSent / (double)e.TotalBytesToSend, "");
                        };
                    }

                    // The reply bytes are decoded with the WebClient's own Encoding before JSON
                    // parsing.
                    return JsonConvert.DeserializeObject<T>(webClient.Encoding.GetString(result));
                }
                catch
                {
                    return default(T);
                }
            });
        }

        /// <summary>
        /// Holds the endpoint calls for device registration, status, print history, help and
        /// printer profiles. Each call builds its request from the current session key and client
        /// token.
        /// </summary>
        public class DeviceService
        {
            /// <summary>
            /// Registers a new device for use with MatterControl and the device sync.
            /// </summary>
            /// <param name="printer">The printer/machine to be registered.</param>
            /// <returns></returns>
            public async Task<CreatePrinterResponse> CreatePrinterAsync(PrinterInfo printer)
            {
                // A printer that already has a device token needs no network call, and the reply
                // is built from local values.
                if (!string.IsNullOrEmpty(printer.DeviceToken))
                {
                    // If the printer has already been created, fix the web clients ID to the local ID and return
                    return new CreatePrinterResponse()
                    {
                        DeviceToken = printer.DeviceToken,
                        ShortID = printer.ID
                    };
                }

                string url = ServiceUrls.Appspot + "device/get-device-token";
				string sessionToken = AuthenticationData.Instance.ActiveSessionKey;
				// The client token is awaited inside the anonymous object initializer, so it is
				// fetched, and cached if new, before the registration post is sent.
				CreatePrinterResponse response = await MHWebServices.Instance.PostJsonAsync<CreatePrinterResponse>(
					url, 
					new
					{
						SessionToken = sessionToken,
						ClientToken = await MHWebServices.Instance.GetClientTokenAsync(),
						DeviceName = printer.Name,
						DeviceMake = printer.Make,
						DeviceModel = printer.Model,
						ClientName = System.Environment.MachineName,
					});

				if (response == null
					|| response.Status != "success")
				{
					return null;
				}

				return response;
            }

            /// <summary>
            /// Returns the server's reply as a flat string map, or null if the post fails.
            /// </summary>
            public async Task<Dictionary<string, string>> UpdateDeviceStatusAsync(PrinterConfig printer, string status, string description, bool printIsActive, string printImageToken = null)
            {
                // A JObject is used so that optional keys can be added below, only when they
                // apply.
                var postValues = new JObject()
                {
                    ["SessionToken"] = AuthenticationData.Instance.ActiveSessionKey,
                    ["ClientToken"] = await MHWebServices.Instance.GetClientTokenAsync(),
                    ["DeviceToken"] = printer.Settings.GetValue("device_token"),
                    ["Status"] = status,
                    ["Description"] = description,
                    ["ClientName"] = System.Environment.MachineName,
                };

                if (!string.IsNullOrEmpty(printImageToken))
                {
                    postValues["PrintImageToken"] = printImageToken;
                }

                // Print details are sent only while a print is active. Layer counts are sent as
                // strings, matching the other string-valued fields.
                if (printIsActive)
                {
                    postValues["ClientHasCamera"] = "True";
                    postValues["PrintName"] = printer.Connection.PrintingItemName;
                    postValues["LayerProgress"] = printer.Connection.CurrentlyPrintingLayer.ToString();
                    postValues["LayerTotal"] = printer.Connection.TotalLayersInPrint.ToString();

                    postValues["PrintPercent"] = "{0:0}".FormatWith(printer.Connection.PercentComplete);
                }

                string response = await MHWebServices.Instance.PostJsonAsync(
                    ServiceUrls.Appspot + "device/update-device-status",
                        postValues);
                // The reply is read as a flat string map. Any deserialization exception is not
                // caught here and reaches the caller.
                return response == null ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
            }

            /// <summary>
            /// Posts a print history entry, but only for a completed or canceled print, or one with
            /// a note or a set quality. Otherwise it returns null without a request. It returns the
            /// reply as a string map, or null when the post fails.
            /// </summary>
            public async Task<Dictionary<string, string>> PushPrintTaskToServer(PrintTask printTask)
            {
                // Only send to the server if the print is complete, canceled, or a note has been added that hasn't been submitted.
                if (!printTask.PrintComplete
                    && !printTask.PrintCanceled
                    && string.IsNullOrEmpty(printTask.Note)
                    && !printTask.QualityWasSet)
                {
                    return null;
                }

                // The new Guid is written back onto the task, so sending the same task again
                // reuses the same UUID.
                if (string.IsNullOrEmpty(printTask.Guid))
                {
                    // Make unique Guid for this print task history
                    printTask.Guid = System.Guid.NewGuid().ToString();
                }

                var postValues = new JObject()
                {
                    ["SessionToken"] = AuthenticationData.Instance.ActiveSessionKey,
                    ["ClientToken"] = await MHWebServices.Instance.GetClientTokenAsync(),
                    ["DeviceToken"] = printTask.DeviceToken,
                    ["ClientName"] = printTask.PrinterName,
                    ["QualitySettingsName"] = printTask.QualitySettingsName,
                    ["MaterialSettingsName"] = printTask.MaterialSettingsName,
                    ["VolumeMm3"] = ((int)Math.Round(printTask.VolumeMm3)).ToString(),
                    ["PrintName"] = printTask.PrintName,
                    ["StartTimestamp"] = new DateTimeOffset(printTask.PrintStart).ToString(),
                    ["EndTimestamp"] = new DateTimeOffset(printTask.PrintEnd).ToString(),
                    ["Completed"] = printTask.PrintComplete,
                    ["Canceled"] = printTask.PrintCanceled,
                    ["ItemsPrinted"] = printTask.ItemsPrinted(),
                    ["Notes"] = printTask.Note,
                    ["RecoveryCount"] = printTask.RecoveryCount,
                    ["PrintQuality"] = printTask.PrintQuality,
                    ["QualityWasSet"] = printTask.QualityWasSet,
                    ["UUID"] = printTask.Guid, // make a unique Guid from the client
                };

                // and post it
                string response = await MHWebServices.Instance.PostJsonAsync(
                    ServiceUrls.Appspot + "device/update-device-history",
                        postValues);
                if (response != null)
                {
                    return JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
                }

                return null;
            }

            /// <summary>
            /// Sets ApplicationController.HelpArticleSource as a side effect before the fetch, so
            /// the source is updated even if the download fails. Any failure, including bad JSON,
            /// returns null.
            /// </summary>
            public async Task<HelpArticle> GetHelpAsync()
            {
                try
                {
                    var client = new HttpClient();
                    ApplicationController.Instance.HelpArticleSource = new Uri("https://zenbelio.github.io/MatterControl-Help/toc.json");
                    return JsonConvert.DeserializeObject<HelpArticle>(await client.GetStringAsync(ApplicationController.Instance.HelpArticleSource));
                }
                catch { }

                return null;
            }

            /// <summary>
            /// Because this goes through the generic PostJsonAsync, an invalid token or an expired
            /// session also changes the sync status and returns null.
            /// </summary>
            public async Task<DeviceListResponse> GetProfileListAsync()
            {
                string url = ServiceUrls.Appspot + "user/printer-profile/get-list";

                string clientToken = await MHWebServices.Instance.GetClientTokenAsync();

                return await MHWebServices.Instance.PostJsonAsync<DeviceListResponse>(
                    url,
                    new
                    {
                        ClientToken = clientToken,
                        SessionToken = AuthenticationData.Instance.ActiveSessionKey
                    });
            }

            public async Task<ServiceResponse> DeletePrinterProfile(string printerToken)
            {
                string url = ServiceUrls.Appspot + "user/printer-profile/delete";

                string clientToken = await MHWebServices.Instance.GetClientTokenAsync();

                return await MHWebServices.Instance.PostJsonAsync<ServiceResponse>(
                    url,
                    new
                    {
                        ClientToken = clientToken,
                        SessionToken = AuthenticationData.Instance.ActiveSessionKey,
                        PrinterToken = printerToken
                    });
            }

            public async Task<Dictionary<string, string>> GetPrinterProfileHistory(string printerToken)
            {
                string url = ServiceUrls.Appspot + "user/printer-profile/get-history";

                string clientToken = await MHWebServices.Instance.GetClientTokenAsync();
                
                PrinterProfileHistoryResponse historyResponse = await MHWebServices.Instance.PostJsonAsync<PrinterProfileHistoryResponse>(
                    url,
                    new
                    {
                        ClientToken = clientToken,
                        SessionToken = AuthenticationData.Instance.ActiveSessionKey,
                        PrinterToken = printerToken
                    });

                return historyResponse?.History;
            }

            /// <summary>
            /// Reloads the profile only to read its oem_profile_token, while the uploaded text is
            /// read from ProfilePath on disk. No progress callback is passed.
            /// </summary>
            public async Task<ServiceResponse> UploadPrinterProfile(PrinterInfo printerInfo)
            {
                // Always get the latest profile from disk and upload
                var profileSettings = await ProfileManager.LoadSettingsAsync(printerInfo.ID, true);

                var fileContent = new StringContent(File.ReadAllText(printerInfo.ProfilePath));

                return await UploadPrinterProfile(printerInfo, fileContent, profileSettings.GetValue("oem_profile_token"), null);
            }

            /// <summary>
            /// Every form value must be non-null, because the StringContent constructor throws on a
            /// null string. This covers the session key, the client token returned by
            /// GetClientTokenAsync, DeviceToken, oemProfileToken, ContentSHA1 and Name. The quoted
            /// field names are sent exactly as written.
            /// </summary>
            public async Task<ServiceResponse> UploadPrinterProfile(PrinterInfo printerInfo, StringContent fileContent, string oemProfileToken, Action<double, string> progress)
            {
                string clientToken = await MHWebServices.Instance.GetClientTokenAsync();
                string sessionKey = ZenbeLio.MatterControl.AuthenticationData.Instance.ActiveSessionKey;

                var formData = new MultipartFormDataContent();
                formData.Add(new StringContent(sessionKey), "\"SessionToken\"");
                formData.Add(new StringContent(clientToken), "\"ClientToken\"");
                formData.Add(new StringContent(printerInfo.DeviceToken), "\"PrinterToken\"");
                formData.Add(new StringContent(oemProfileToken), "\"OemProfileToken\"");
                formData.Add(new StringContent(printerInfo.ContentSHA1), "\"PrinterProfileSHA1\"");
                formData.Add(new StringContent(printerInfo.Name), "\"PrinterName\"");

                return await MHWebServices.PostMultipartFileAsync<ServiceResponse>(
                    ServiceUrls.Appspot + "user/printer-profile/upload",
                    fileContent,
                    "Profile.printer",
                    formData,
                    progress);
            }

            /// <summary>
            /// Uses the stored client token directly instead of GetClientTokenAsync, so no token is
            /// fetched here. It asks by PrinterToken when no profile token is given, or by
            /// ProfileToken otherwise. It returns null for a failed request or unparsable JSON.
            /// </summary>
            public async Task<PrinterSettings> GetPrinterProfileAsync(PrinterInfo printerInfo, string printerProfileToken = null)
            {
                var postDictionary = new Dictionary<string, string>()
                {
                    ["ClientToken"] = ApplicationSettings.Instance.GetClientToken(),
                    ["SessionToken"] = AuthenticationData.Instance.ActiveSessionKey,
                };

                if (printerProfileToken == null)
                {
                    postDictionary["PrinterToken"] = printerInfo.DeviceToken;
                }
                else
                {
                    postDictionary["ProfileToken"] = printerProfileToken;
                }

                string responseText = await MHWebServices.Instance.PostJsonAsync(
                    ServiceUrls.Appspot + "user/printer-profile/get",
                    postDictionary);
                if (responseText == null)
                {
                    return null;
                }

                PrinterSettings settings = null;
                try
                {
                    settings = Newtonsoft.Json.JsonConvert.DeserializeObject<PrinterSettings>(responseText);
                }
                catch
                {
                }

                // Fix the new settings layer to have the local printerInfo.ID
                if (settings != null && settings.ID != printerInfo.ID)
                {
                    settings.ID = printerInfo.ID;
                }

                return settings;
            }

            /// <summary>
            /// Returns null without a request when AuthenticationData reports no connection. The
            /// download is a blocking GET run on a pool thread.
            /// </summary>
            public async Task<PrinterSettings> DownloadPublicProfileAsync(string deviceToken)
            {
                try
                {
                    if (!AuthenticationData.Instance.IsConnected)
                    {
                        return null;
                    }

                    return await Task.Run(() =>
                    {
                        WebClient wc = new WebClient();

                        var profileContent = wc.DownloadString(ServiceUrls.Appspot + "device/get-public-profile/" + deviceToken);

                        // Store the profileToken as the oem_profile_token
                        var settings = Newtonsoft.Json.JsonConvert.DeserializeObject<PrinterSettings>(profileContent);

                        // The token used to fetch this profile becomes its oem_profile_token. If
                        // the reply is literal JSON null, settings is null, and the exception this
                        // throws is caught below as a null result.
                        settings.OemLayer["oem_profile_token"] = deviceToken;

                        return settings;
                    });
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Sends the stored hash only when the cached oemprofiles.json exists, and an empty
            /// string otherwise. When the server returns both a hash and a profile list, the hash
            /// is saved to user settings and the list is returned. This method does not write the
            /// cache file.
            /// </summary>
            public async Task<OemProfileDictionary> GetPublicProfileList()
            {
                string sha1 = "";

                string localProfileFilePath = ApplicationController.CacheablePath("public-profiles", "oemprofiles.json");
                if (File.Exists(localProfileFilePath))
                {
                    sha1 = UserSettings.Instance.get("PublicProfilesSha");
                }

                PublicProfilesResponse response = await MHWebServices.Instance.PostJsonAsync<PublicProfilesResponse>(
                    ServiceUrls.Appspot + "device/get-public-profile-list",
                    new
                    {
                        PublicProfilesSha = sha1
                    });

                string publicProfilesSha = response?.PublicProfilesSha;

                // A null return covers both a failed request and a reply missing either field, and
                // the caller cannot tell these apart from the result.
                if (publicProfilesSha != null
                    && response?.PublicProfiles != null)
                {
                    UserSettings.Instance.set("PublicProfilesSha", publicProfilesSha);
                    return response.PublicProfiles;
                }

                return null;
            }
        }
    }
}
