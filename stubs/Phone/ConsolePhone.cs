// The console phone: stand-in for the Android device FenreTia runs on (no device or emulator here). It runs the app's
// main thread, shows the page on top as text after each command, and takes the user's commands from a text stream:
// taps, long presses, typing, pickers, switches, the carousel, lists, alerts, the back button, GPS and pushes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Evdelia;
using Evdelia.Libraries;
using FenreTia.Helpers;
using FenreTia.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Clipboard;
using Plugin.FirebasePushNotification;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
	/// <summary>How the phone is set up before the app starts (command-line options of the example).</summary>
	public sealed class PhoneOptions
	{
		public string ApiUrl { get; set; }
		public string DataFolder { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), ".phone-data");
		public string AppId { get; set; } = "it.fenretia.app";
		public string AppVersion { get; set; } = "1.3.0";
		public Position Gps { get; set; }
		public PermissionStatus LocationPermission { get; set; } = PermissionStatus.Granted;
		public bool WhatsAppInstalled { get; set; } = true;
		public string StoredPush { get; set; }
		public int QuietMilliseconds { get; set; } = 700;

		public static PhoneOptions Parse(string[] args)
		{
			var options = new PhoneOptions();
			for (int i = 0; i < args.Length; i++)
			{
				string Next() => args[++i];
				switch (args[i])
				{
					case "--api": options.ApiUrl = Next(); break;
					case "--data": options.DataFolder = Path.GetFullPath(Next()); break;
					case "--version": options.AppVersion = Next(); break;
					case "--gps": options.Gps = ConsolePhone.ParsePosition(Next().Split(',')); break;
					case "--permission": options.LocationPermission = Enum.Parse<PermissionStatus>(Next(), true); break;
					case "--no-whatsapp": options.WhatsAppInstalled = false; break;
					case "--push": options.StoredPush = Next(); break;
					default: throw new ArgumentException("Opzione sconosciuta: " + args[i]);
				}
			}
			return options;
		}
	}

	public sealed class ConsolePhone
	{
		static bool _listening;
		readonly List<string> _notices = new List<string>();
		string _clipboard;

		public static ConsolePhone Current { get; private set; }

		public PhoneOptions Options { get; }
		public string Hud { get; set; }
		public int Badge { get; set; }
		public bool AppClosed { get; private set; }

		/// <summary>Everything the phone showed besides the page (toasts, links, shares...), oldest first.</summary>
		public List<string> Log { get; } = new List<string>();

		public ConsolePhone(PhoneOptions options)
		{
			Options = options;
			Current = this;
			UiLoop.Attach();
			lock (UiLoop.Errors)
			{
				UiLoop.Errors.Clear();
			}
			lock (Alerts.Pending)
			{
				Alerts.Pending.Clear();
			}
			Device.RuntimePlatform = Device.Android;
			Directory.CreateDirectory(options.DataFolder);
			CrossSettings.Folder = options.DataFolder;
			if (options.ApiUrl != null)
			{
				CrossSettings.Current.AddOrUpdateValue(Api.Environment.ToString(), options.ApiUrl, "ApiConfig");
				CrossSettings.Current.AddOrUpdateValue("Verscker", options.ApiUrl, "ApiConfig");
			}
			if (options.StoredPush != null)
			{
				StorePush(PushData(Fields(options.StoredPush)));
			}
			CrossGeolocator.Current.Fix = options.Gps;
			CrossPermissions.Current.Location = options.LocationPermission;
			Plugin.Connectivity.CrossConnectivity.Current.IsConnected = true;
			var tokenFile = Path.Combine(options.DataFolder, "firebase-token");
			CrossFirebasePushNotification.Current = new FirebasePushNotification(File.Exists(tokenFile) ? File.ReadAllText(tokenFile) : null);
			CrossFirebasePushNotification.Current.OnTokenRefresh += (s, e) => File.WriteAllText(tokenFile, e.Token);
			_clipboard = CrossClipboard.Current.Text;
			if (!_listening)
			{
				_listening = true;
				// Here, opening a link only adds a notice, and the app stays in front. On Android,
				// another app comes forward and Forms sends the app OnSleep, then OnResume when
				// the user returns, and this handler does neither.
				Device.UriOpened += uri => Current.Notice("Aperto: " + uri);
				HttpActivity.Listen();
			}
		}

		/// <summary>What the Android head registers for the app.</summary>
		public void RegisterDeviceServices()
		{
			DependencyService.RegisterSingleton<IHudProvider>(new HudProvider());
			DependencyService.RegisterSingleton<IToastMessage>(new ToastMessage());
			DependencyService.RegisterSingleton<IAppInfo>(new AppInfo());
			DependencyService.RegisterSingleton<ITKLinks>(new Links());
			DependencyService.RegisterSingleton<IShare>(new Share());
		}

		/// <summary>As the head does: the app starts, and Firebase, initialised, gives a token on the first start.</summary>
		public void LoadApplication(Application application)
		{
			application.SendStart();
			if (CrossFirebasePushNotification.Current.Token == null)
			{
				CrossFirebasePushNotification.Current.RefreshToken();
			}
		}

		public void Notice(string text)
		{
			lock (_notices)
			{
				_notices.Add(text);
				Log.Add(text);
			}
		}

		#region Main thread

		/// <summary>Runs the main thread until the app is idle: nothing queued, no request in flight or work waiting for a thread, for a quiet while.</summary>
		public void Settle()
		{
			var clock = Stopwatch.StartNew();
			var lastActivity = TimeSpan.Zero;
			while (clock.Elapsed < TimeSpan.FromSeconds(20))
			{
				if (UiLoop.RunNext(TimeSpan.FromMilliseconds(20)) || HttpActivity.InFlight > 0 || ThreadPool.PendingWorkItemCount > 0)
				{
					lastActivity = clock.Elapsed;
				}
				else if (clock.Elapsed - lastActivity > TimeSpan.FromMilliseconds(Options.QuietMilliseconds))
				{
					return;
				}
			}
		}

		/// <summary>Runs the main thread until the condition holds (or the time is up).</summary>
		public bool WaitFor(Func<bool> condition, int timeoutMilliseconds = 15000)
		{
			var clock = Stopwatch.StartNew();
			while (!condition())
			{
				if (clock.ElapsedMilliseconds > timeoutMilliseconds)
				{
					return false;
				}
				UiLoop.RunNext(TimeSpan.FromMilliseconds(20));
			}
			return true;
		}

		#endregion

		#region Screen

		public Page TopPage => Application.Current?.TopPage is NavigationPage navigation ? navigation.CurrentPage : Application.Current?.TopPage;

		public List<ScreenLine> Lines => Screen.Read(Application.Current?.TopPage);

		public AlertArguments Alert
		{
			get
			{
				lock (Alerts.Pending)
				{
					return Alerts.Pending.FirstOrDefault();
				}
			}
		}

		/// <summary>The picker whose list is open (a focused picker), even if the picker itself is hidden.</summary>
		public Picker OpenPicker => TopPage == null ? null : Descendants(TopPage).OfType<Picker>().FirstOrDefault(p => p.IsFocused);

		static IEnumerable<Element> Descendants(Element element)
		{
			foreach (var child in element.LogicalChildren.ToList())
			{
				yield return child;
				foreach (var descendant in Descendants(child))
				{
					yield return descendant;
				}
			}
		}

		public string ScreenText()
		{
			var text = new StringBuilder();
			text.AppendLine("=== " + TopPage?.GetType().Name + (Application.Current?.ModalStack.Count > 0 ? " (modale)" : "") + " ===");
			foreach (var line in Lines)
			{
				text.AppendLine("[" + line.Id + "] " + line.Text + (Screen.IsDisabled(line.Element) ? " (disabilitato)" : ""));
			}
			var picker = OpenPicker;
			if (picker != null)
			{
				text.AppendLine("+-- " + picker.Title + " --");
				foreach (var item in picker.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
				{
					text.AppendLine("| " + (Equals(item, picker.SelectedItem) ? "* " : "  ") + picker.ItemText(item));
				}
			}
			var alert = Alert;
			if (alert != null)
			{
				text.AppendLine("+-- " + alert.Title + " --");
				text.AppendLine("| " + alert.Message?.Replace("\n", "\n| "));
				text.AppendLine("| " + (alert.Accept == null ? "" : "[" + alert.Accept + "] ") + "[" + alert.Cancel + "]");
			}
			if (Hud != null)
			{
				text.AppendLine("HUD: " + Hud);
			}
			if (CrossClipboard.Current.Text != _clipboard)
			{
				_clipboard = CrossClipboard.Current.Text;
				Notice("Appunti: " + _clipboard);
			}
			lock (_notices)
			{
				_notices.ForEach(n => text.AppendLine(n));
				_notices.Clear();
			}
			lock (UiLoop.Errors)
			{
				UiLoop.Errors.ForEach(e => text.AppendLine("ERRORE DELL'APP: " + e));
				lock (_notices)
				{
					Log.AddRange(UiLoop.Errors.Select(e => "ERRORE DELL'APP: " + e.Message));
				}
				UiLoop.Errors.Clear();
			}
			if (AppClosed)
			{
				text.AppendLine("(app chiusa)");
			}
			return text.ToString();
		}

		/// <summary>The element shown as "text" (or "text#2" for the second one, or by its number).</summary>
		public ScreenLine Find(string what)
		{
			var lines = Lines;
			if (int.TryParse(what, out var id))
			{
				return lines.FirstOrDefault(l => l.Id == id);
			}
			int nth = 1;
			var match = Regex.Match(what, "^(.*)#(\\d+)$");
			if (match.Success)
			{
				what = match.Groups[1].Value;
				nth = int.Parse(match.Groups[2].Value);
			}
			what = what.Trim();
			var exact = lines.Where(l => string.Equals(l.Text, what, StringComparison.OrdinalIgnoreCase) || l.Text == "(img " + what + ")").ToList();
			var found = exact.Count > 0 ? exact : lines.Where(l => l.Text.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
			return found.Skip(nth - 1).FirstOrDefault();
		}

		#endregion

		#region Commands

		public const string Help = @"Comandi:
  tap <testo|numero>        tocca un elemento (testo#2 = il secondo con quel testo)
  longpress <testo|numero>  pressione lunga
  type <testo>              scrive nel campo con la tastiera (o nel primo campo)
  clear                     svuota il campo
  search                    tasto Cerca della tastiera
  done                      chiude la tastiera
  pick <voce>               sceglie una voce nell'elenco aperto (o nel primo elenco)
  toggle [testo|numero]     sposta un interruttore
  swipe left|right          scorre il carosello
  scroll [top]              scorre la lista fino in fondo (o in cima)
  refresh                   tira giù la lista per aggiornarla
  answer <pulsante>         risponde all'avviso aperto
  back                      tasto indietro
  push received|opened|stored [title=.. message=.. products=1,2 type=none|section|uri section=.. uri=.. key=.. args=a,b]
  push token                Firebase dà un nuovo token
  gps <lat> <lon> | gps off   posizione GPS
  permission granted|denied permesso di localizzazione
  network on|off            connessione
  pref <chiave> <valore>    cambia una preferenza dell'app (come adb)
  wait <ms>  screen  help  quit";

		/// <summary>Runs one command and answers what the phone says about it (empty when all went well).</summary>
		public string Execute(string command)
		{
			var parts = command.Trim().Split(new[] { ' ' }, 2);
			var verb = parts[0].ToLowerInvariant();
			var argument = parts.Length > 1 ? parts[1].Trim() : "";
			switch (verb)
			{
				case "":
				case "screen":
					return "";
				case "help":
					return Help;
				case "wait":
					WaitFor(() => false, int.Parse(argument));
					return "";
				case "tap":
					// Taps reach the page even while an alert or a picker list is open. On
					// Android, an open dialog takes every touch until it is answered or dismissed.
					return OnElement(argument, line => Screen.Tap(line.Element) ? "" : "Nessuna azione su \"" + line.Text + "\"");
				case "longpress":
					return OnElement(argument, line => Screen.LongPress(line.Element) ? "" : "Nessuna azione su \"" + line.Text + "\"");
				case "type":
					// The argument replaces the field's whole content in one assignment, so
					// TextChanged fires once with the final text. A real keyboard inserts
					// characters at the cursor, keeps the text already there and raises
					// TextChanged key by key.
					return OnField(field => field.Text = argument);
				case "clear":
					return OnField(field => field.Text = "");
				case "search":
					// On an Entry or an Editor this only focuses the field. On Android, the
					// keyboard's action key raises an Entry's Completed event.
					return OnField(field => (field as SearchBar)?.OnSearchButtonPressed());
				case "done":
					Lines.Select(l => l.Element).OfType<VisualElement>().Where(v => v.IsFocused).ToList().ForEach(v => v.Unfocus());
					return "";
				case "pick":
					return Pick(argument);
				case "toggle":
					return argument.Length > 0 ? OnElement(argument, line => Screen.Tap(line.Element) ? "" : "Non è un interruttore") : OnFirst<Xamarin.Forms.Switch>(s => s.IsToggled = !s.IsToggled);
				case "swipe":
					return OnFirst<CarouselView>(c => c.Position = Math.Max(0, Math.Min(c.Count - 1, c.Position + (argument == "right" ? -1 : 1))));
				case "scroll":
					return OnFirst<ListView>(l => l.ScrollTo(argument == "top" ? 0 : l.Items.Count));
				case "refresh":
					return OnFirst<ListView>(l => l.BeginRefresh(), l => l.IsPullToRefreshEnabled);
				case "answer":
					return Answer(argument);
				case "back":
					Back();
					return "";
				case "push":
					return Push(argument);
				case "gps":
					var coordinates = argument.Split(' ', ',').Where(p => p.Length > 0).ToArray();
					CrossGeolocator.Current.Fix = argument == "off" ? null : ParsePosition(coordinates);
					return "";
				case "permission":
					CrossPermissions.Current.Location = Enum.Parse<PermissionStatus>(argument, true);
					return "";
				case "network":
					Plugin.Connectivity.CrossConnectivity.Current.IsConnected = argument != "off";
					return "";
				case "pref":
					var pref = argument.Split(new[] { ' ' }, 2);
					CrossSettings.Current.AddOrUpdateValue(pref[0], pref.Length > 1 ? pref[1] : "");
					return "";
				default:
					return "Comando sconosciuto: " + verb + " (help per l'elenco)";
			}
		}

		/// <summary>Runs a command, lets the app settle, and answers the screen.</summary>
		public string Do(string command)
		{
			var said = Execute(command);
			Settle();
			return (said.Length > 0 ? "> " + said + Environment.NewLine : "") + ScreenText();
		}

		string OnElement(string what, Func<ScreenLine, string> action)
		{
			var line = Find(what);
			if (line == null)
			{
				return "Non trovo \"" + what + "\" sullo schermo";
			}
			return Screen.IsDisabled(line.Element) ? "\"" + line.Text + "\" è disabilitato" : action(line);
		}

		string OnFirst<T>(Action<T> action, Func<T, bool> can = null) where T : Element
		{
			var target = Lines.Select(l => l.Element is Cell cell ? cell.Parent : l.Element).OfType<T>().FirstOrDefault(t => can == null || can(t));
			if (target == null)
			{
				return "Niente di adatto sullo schermo (" + typeof(T).Name + ")";
			}
			action(target);
			return "";
		}

		/// <summary>Typing goes to the field with the keyboard, else to the first field, which gets the keyboard.</summary>
		string OnField(Action<InputView> action)
		{
			var fields = Lines.Select(l => l.Element).OfType<InputView>().ToList();
			var field = fields.FirstOrDefault(f => f.IsFocused) ?? fields.FirstOrDefault();
			if (field == null)
			{
				return "Nessun campo di testo sullo schermo";
			}
			field.Focus();
			action(field);
			return "";
		}

		string Pick(string what)
		{
			var picker = OpenPicker ?? Lines.Select(l => l.Element).OfType<Picker>().FirstOrDefault();
			if (picker == null)
			{
				return "Nessun elenco da cui scegliere";
			}
			var item = picker.ItemsSource?.Cast<object>().FirstOrDefault(i => string.Equals(picker.ItemText(i), what, StringComparison.OrdinalIgnoreCase));
			if (item == null)
			{
				return "\"" + what + "\" non è nell'elenco";
			}
			picker.SelectedItem = item;
			picker.Unfocus();
			return "";
		}

		string Answer(string button)
		{
			var alert = Alert;
			if (alert == null)
			{
				return "Nessun avviso aperto";
			}
			bool accept = string.Equals(alert.Accept, button, StringComparison.OrdinalIgnoreCase);
			if (!accept && !string.Equals(alert.Cancel, button, StringComparison.OrdinalIgnoreCase))
			{
				return "L'avviso non ha il pulsante \"" + button + "\"";
			}
			Close(alert, accept);
			return "";
		}

		static void Close(AlertArguments alert, bool result)
		{
			lock (Alerts.Pending)
			{
				Alerts.Pending.Remove(alert);
			}
			alert.Result.TrySetResult(result);
		}

		/// <summary>Android's back: closes an alert or a list first, then the page on top decides; unhandled, the app closes.</summary>
		public void Back()
		{
			var app = Application.Current;
			if (Alert != null)
			{
				Close(Alert, false);
			}
			else if (OpenPicker != null)
			{
				OpenPicker.Unfocus();
			}
			else if (app.ModalStack.Count > 0)
			{
				if (!app.TopPage.SendBackButtonPressed())
				{
					app.TopPage.Navigation.PopModalAsync();
				}
			}
			else if (!app.MainPage.SendBackButtonPressed())
			{
				// An unhandled back here only sets AppClosed, which ends Run. On Android the
				// activity finishes and Forms sends the app OnSleep, which this method does not
				// do.
				AppClosed = true;
			}
		}

		#endregion

		#region Push notifications

		string Push(string argument)
		{
			var parts = argument.Split(new[] { ' ' }, 2);
			var firebase = CrossFirebasePushNotification.Current;
			if (parts[0] == "token")
			{
				firebase.RefreshToken();
				return "";
			}
			var data = PushData(Fields(parts.Length > 1 ? parts[1] : ""));
			switch (parts[0])
			{
				case "received":
					firebase.Receive(data);
					return "";
				case "opened":
					firebase.Open(data);
					return "";
				case "stored":
					StorePush(data);
					return "";
				default:
					return "push received|opened|stored|token";
			}
		}

		/// <summary>As the Android head does with a push opened while the app is not running.</summary>
		static void StorePush(IDictionary<string, object> data)
		{
			CrossSettings.Current.AddOrUpdateValue("LastPushReceived", JsonConvert.SerializeObject(data), "PushNotificationFile");
		}

		static Dictionary<string, string> Fields(string text)
		{
			return Regex.Matches(text, "(\\w+)=(\"[^\"]*\"|\\S*)")
				.ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Trim('"'));
		}

		static JArray List(string value) => new JArray((value ?? "").Split(',').Where(v => v.Length > 0));

		/// <summary>The data of a push as Firebase delivers FenreTia's: the notification and the custom part as JSON text.</summary>
		public static IDictionary<string, object> PushData(Dictionary<string, string> values)
		{
			string Value(string key) => values.TryGetValue(key, out var value) ? value : null;
			var data = new Dictionary<string, object>
			{
				["message"] = Value("message") ?? ""
			};
			// a plain push (no localisation key) carries no localisation arguments
			var notification = new JObject { ["title"] = Value("title") ?? "FenreTia", ["title_loc_key"] = Value("titlekey"), ["body_loc_key"] = Value("key") };
			if (Value("key") != null)
			{
				notification["title_loc_args"] = new JArray();
				notification["body_loc_args"] = List(Value("args"));
			}
			data["notification"] = notification.ToString(Formatting.None);
			if (Value("products") != null)
			{
				data["custom"] = new JObject { ["products_ids"] = List(Value("products")) }.ToString(Formatting.None);
			}
			else if (Value("type") != null)
			{
				data["custom"] = new JObject { ["destination"] = new JObject { ["type"] = Value("type"), ["section"] = Value("section"), ["uri"] = Value("uri") } }.ToString(Formatting.None);
			}
			return data;
		}

		#endregion

		public static Position ParsePosition(string[] parts)
		{
			return new Position(double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>The phone's life: show the screen, take a command, until "quit", the end of the input or the app closing.</summary>
		public void Run(TextReader input, TextWriter output)
		{
			var commands = new System.Collections.Concurrent.BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = input.ReadLine()) != null)
				{
					commands.Add(line);
				}
				commands.CompleteAdding();
			}) { IsBackground = true }.Start();
			output.Write(ScreenText());
			Settle();
			output.Write(Environment.NewLine + "(aggiornato)" + Environment.NewLine + ScreenText());
			while (!AppClosed)
			{
				output.Write("> ");
				output.Flush();
				string command = null;
				bool changed = false;
				while (!commands.IsCompleted && !commands.TryTake(out command, 50))
				{
					changed |= UiLoop.RunNext(TimeSpan.Zero);
					if (changed && commands.Count == 0)
					{
						Settle();
						output.Write(Environment.NewLine + "(aggiornato)" + Environment.NewLine + ScreenText());
						output.Write("> ");
						output.Flush();
						changed = false;
					}
				}
				if (command == null || command.Trim() == "quit")
				{
					return;
				}
				output.WriteLine(command);
				output.Write(Do(command));
			}
		}
	}

	/// <summary>Counts the HTTP requests in flight (the phone's network activity), from .NET's own HTTP diagnostics.</summary>
	sealed class HttpActivity : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
	{
		static int _inFlight;

		public static int InFlight => _inFlight;

		public static void Listen() => DiagnosticListener.AllListeners.Subscribe(new HttpActivity());

		public void OnNext(DiagnosticListener listener)
		{
			if (listener.Name == "HttpHandlerDiagnosticListener")
			{
				listener.Subscribe(this, name => true);
			}
		}

		public void OnNext(KeyValuePair<string, object> e)
		{
			if (e.Key == "System.Net.Http.HttpRequestOut.Start")
			{
				Interlocked.Increment(ref _inFlight);
			}
			else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
			{
				Interlocked.Decrement(ref _inFlight);
			}
		}

		public void OnCompleted()
		{
		}

		public void OnError(Exception error)
		{
		}
	}
}
