using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using FenreTia;
using FenreTia.Services;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenreTia.Tests
{
	/// <summary>
	/// FenreTia as a user runs it: the back-end stand-in on a free local port, the console phone with its own data
	/// folder, and the app loaded on the phone as the example host loads it.
	/// </summary>
	public sealed class Device : IDisposable
	{
		/// <summary>
		/// One client serves every device, since tests never run in parallel.
		/// </summary>
		static readonly HttpClient Http = new HttpClient();

		public string Url { get; private set; }
		public string Data { get; } = Path.Combine(Path.GetTempPath(), "fenretia-" + Guid.NewGuid().ToString("N"));
		public WebApplication Server { get; private set; }
		public ConsolePhone Phone { get; private set; }

		public Device()
		{
			// Settings go to this device's own folder, so tests never share a stored user.
			Plugin.Settings.CrossSettings.Folder = Data;
			StartServer();
		}

		public void StartServer()
		{
			// Port 0 lets the server take a free port on the first start. A restart reuses the
			// same Url, so a phone that is already running still reaches it.
			Server = Task.Run(() => FenreTiaServer.StartAsync(Url?.TrimEnd('/') ?? "http://127.0.0.1:0")).Result;
			// Keeps a trailing slash, because callers append paths such as "api/v1/".
			Url = Server.Urls.First() + "/";
		}

		public void StopServer()
		{
			Task.Run(() => Server.StopAsync()).Wait();
			Server = null;
		}

		/// <summary>Starts the app on a new phone (same data folder, so a second start finds the same user).</summary>
		public ConsolePhone Start(Action<PhoneOptions> setup = null)
		{
			// Setup runs after the defaults, so it can override ApiUrl or DataFolder too.
			var options = new PhoneOptions { ApiUrl = Url, DataFolder = Data, QuietMilliseconds = 300 };
			setup?.Invoke(options);
			Phone = new ConsolePhone(options);
			Phone.RegisterDeviceServices();
			Phone.LoadApplication(new App());
			Phone.Settle();
			return Phone;
		}

		/// <summary>Starts the app and waits for the Find page with its products.</summary>
		public ConsolePhone StartOnFind(Action<PhoneOptions> setup = null)
		{
			Start(setup);
			// The page counts as ready only once products are listed and the first load has
			// finished refreshing.
			WaitFor(() => Model<PageModels.FindPageModel>()?.Products.Count > 0 && !Model<PageModels.FindPageModel>().IsRefreshing);
			Phone.Settle();
			return Phone;
		}

		public string Do(string command) => Phone.Do(command);

		public string Screen => Phone.ScreenText();

		public T Model<T>() where T : class => Phone.TopPage?.BindingContext as T;

		/// <summary>
		/// A new Cache is made on each access, so every read sees the values stored at that moment.
		/// </summary>
		public ICacheServices Cache => new Cache();

		public void WaitFor(Func<bool> condition) => Assert.True(Phone.WaitFor(condition), "Not reached; screen:\n" + Screen);

		/// <summary>Reads the back end's state (JSON:API data) to see what reached it.</summary>
		public JToken Get(string path) => JToken.Parse(Task.Run(() => Http.GetStringAsync(Url + "api/v1/" + path)).Result)["data"];

		/// <summary>Makes the back end answer 503 to every request (or answer again).</summary>
		public void Unavailable(bool on = true) => Task.Run(() => Http.PostAsync(Url + "admin/unavailable?on=" + on.ToString().ToLower(), null)).Result.EnsureSuccessStatusCode();

		/// <summary>Nothing the app did so far would have crashed it on the device (errors of the main thread, lists changed off it).</summary>
		public void NoAppErrors()
		{
			_ = Screen;
			Assert.DoesNotContain(Phone.Log, l => l.StartsWith("ERRORE DELL'APP"));
		}

		public JToken User => Get("user_apps/" + Cache.UserAppId)["attributes"];

		/// <summary>
		/// The server is stopped before the data folder is deleted.
		/// </summary>
		public void Dispose()
		{
			if (Server != null)
			{
				StopServer();
			}
			if (Directory.Exists(Data))
			{
				Directory.Delete(Data, true);
			}
		}
	}
}
