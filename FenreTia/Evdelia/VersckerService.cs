using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Settings;

namespace Evdelia
{
	/// <summary>
	/// Asks the version server for the last release of an app. Its URL is the "Verscker" setting
	/// of the "ApiConfig" settings file.
	/// </summary>
	public class VersckerService : IVersckerService
	{
		static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		public bool UpdateRequired { get; set; }

		public async Task<VersckerVersion> GetLastVersion(string appId, string currentVersion)
		{
			// Reset first, so a failed call never leaves the previous answer's flag.
			UpdateRequired = false;
			try
			{
				// Trailing slashes are trimmed so the path joins with one slash. Both query values
				// are URL-escaped.
				var url = CrossSettings.Current.GetValueOrDefault("Verscker", "http://localhost:5080/", "ApiConfig").TrimEnd('/')
					+ "/verscker/v1/apps/" + Uri.EscapeDataString(appId) + "/last_version?current=" + Uri.EscapeDataString(currentVersion ?? "");
				var version = JsonConvert.DeserializeObject<VersckerVersion>(await Client.GetStringAsync(url));
				UpdateRequired = version.Required;
				return version;
			}
			catch (Exception)
			{
				// Any failure, a timeout, bad JSON or a JSON null included, returns null, which
				// Check treats as no update.
				return null;
			}
		}
	}
}
