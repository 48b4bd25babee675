/*
 * Supplies help links for troubleshooting steps and for the getting-started page. It falls back to
 * fixed default links until a background request has filled a shared dictionary, or if that
 * request fails. Initialize starts one fire-and-forget POST to a content backend, and each
 * title/value pair in the JSON response becomes a dictionary entry. Readers and the loader lock
 * the same dictionary, so a lookup made during loading returns either the default or a loaded
 * link.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.HockeyApp;
using Newtonsoft.Json;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;

namespace Tobii.EyeX.Troubleshoot
{
	public static class ErrorLinksProvider
	{
		/// <summary>
		/// This dictionary is shared between the background loader and readers, and every access
		/// locks on this instance.
		/// </summary>
		private static readonly Dictionary<string, string> ErrorLinks = new Dictionary<string, string>();
		private const string PortalBackendUri = "https://api.content-portal.example/v1/";

		private static readonly string JsonPostData = JsonConvert.SerializeObject(new
		{
			title = "troubleshooter",
			version = "1.0.65534.0",
			id = "00000000-0000-0000-0000-000000000000",
			tags = "trblshot",
		});

		public static string GetErrorUri(ScanningSteps scanningStep)
		{
			lock (ErrorLinks)
			{
				// Keys are enum member names taken from ToString(), so a step that was never
				// loaded, or any step before loading finishes, gets the generic help page.
				if (!ErrorLinks.ContainsKey(scanningStep.ToString()))
				{
					return DefaultGenericHelpLink;
				}
				return ErrorLinks[scanningStep.ToString()];
			}
		}

		public static void Initialize()
		{
			Task.Run(() =>
			{
				GetErrorLinksFromBackend();
			});
		}

		private const string DefaultGetStartedLink = "https://help.example/hc/en-us/articles/115003827934";

		private const string DefaultGenericHelpLink = "https://help.example/hc/en-us";

		/// <summary>
		/// Because this method is async void, no exception can reach the caller, so failures are
		/// caught and logged here and the defaults keep applying.
		/// </summary>
		private static async void GetErrorLinksFromBackend()
		{
			try
			{
				using (HttpClient client = new HttpClient())
				using (HttpResponseMessage response = await client.PostAsync(PortalBackendUri, new StringContent(JsonPostData, Encoding.UTF8, "application/json")))
				using (HttpContent content = response.Content)
				{
					// ... Read the string.
					string result = await content.ReadAsStringAsync();
					// The first pass parses the response, and its ToString() text is parsed again
					// into an ExpandoObject so that nested members can be reached dynamically.
					dynamic responseObject = JsonConvert.DeserializeObject<ExpandoObject>(JsonConvert.DeserializeObject(result).ToString());
					// Only the first campaign is read; an empty list throws and ends in the catch
					// below.
					dynamic campaign = ((List<object>)responseObject.body.campaigns)[0];

					foreach (var troubleshootItem in campaign.contents.texts)
					{
						lock (ErrorLinks)
						{
							// A duplicate title makes Add throw, which ends the loop in the catch
							// below; entries added before it stay in the dictionary.
							ErrorLinks.Add(troubleshootItem.title, troubleshootItem.value);
						}
					}
				}
			}
			catch (Exception ex)
			{
				HockeyClient.Current.LogError($"Error has occurred while fetching help links from portal backend: {ex.Message} - {ex.Source}");
			}
		}

		public static string GetInitialHelpUri
		{
			get
			{
				lock (ErrorLinks)
				{
					// A backend entry titled GetStarted overrides the default getting-started
					// link.
					if (!ErrorLinks.ContainsKey("GetStarted"))
					{
						return DefaultGetStartedLink;
					}
					return ErrorLinks["GetStarted"];
				}
			}
		}
	}
}
