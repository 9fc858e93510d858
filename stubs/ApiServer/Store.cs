// Local stand-in for the FenreTia back end and the Verscker version server: the in-memory data and its rules.
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

class Store
{
	public bool Unavailable;
	public readonly List<JObject> Cities, Resellers, Products, DeviceModels;
	public readonly JObject Apps;
	public readonly Dictionary<string, JObject> Users = new();
	public readonly List<JObject> Notifications = new(), Events = new();
	int _lastId = 1000;

	public Store(string seedFile)
	{
		var seed = (JObject)Parse(File.ReadAllText(seedFile));
		List<JObject> Items(string key) => seed[key].Children<JObject>().ToList();
		Cities = Items("cities");
		Resellers = Items("resellers");
		Products = Items("products");
		DeviceModels = Items("device_models");
		Apps = (JObject)seed["apps"];
	}

	/// <summary>JSON with dates kept as text (compared through <see cref="Time"/>).</summary>
	public static JToken Parse(string json)
	{
		return JToken.ReadFrom(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });
	}

	public string NewId()
	{
		return (++_lastId).ToString();
	}

	public static string Now()
	{
		return DateTime.UtcNow.ToString("o");
	}

	public static DateTimeOffset Time(JToken t)
	{
		return DateTimeOffset.Parse((string)t, CultureInfo.InvariantCulture);
	}

	static bool Same(JToken a, string b)
	{
		return string.Equals((string)a, b, StringComparison.OrdinalIgnoreCase);
	}

	public JObject City(string name)
	{
		return Cities.FirstOrDefault(c => Same(c["name"], name));
	}

	public JObject ResellerOf(JObject product)
	{
		return Resellers.First(r => (string)r["id"] == (string)product["user_rivenditore_id"]);
	}

	public IEnumerable<JObject> ResellersIn(string city)
	{
		return Resellers.Where(r => city == null || Same(r["address_locality"], city));
	}

	/// <summary>Unsold products of the user's city (all without one) with every word of the filter in brand, model or description.</summary>
	public IEnumerable<JObject> ProductsFor(JObject user, string filter)
	{
		var words = (filter ?? "").ToLowerInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		var resellers = ResellersIn((string)user["city"]).ToList();
		return Products.Where(p => (bool?)p["sold"] != true && resellers.Contains(ResellerOf(p))
			&& words.All($"{p["brand"]} {p["model"]} {p["description"]}".ToLowerInvariant().Contains));
	}

	/// <summary>Products matching the saved search that came after it was last seen.</summary>
	public int Counter(JObject notification)
	{
		var seen = (string)notification["seen_at"];
		return ProductsFor(Users[(string)notification["user_app_id"]], (string)notification["param_text"])
			.Count(p => seen == null || Time(p["created_at"]) > Time(seen));
	}

	/// <summary>Great-circle distance in km, null when a point has no coordinates.</summary>
	public static double? Distance(double latitude, double longitude, JToken lat2, JToken lon2)
	{
		if (!double.TryParse((string)lat2, NumberStyles.Float, CultureInfo.InvariantCulture, out var la)
			|| !double.TryParse((string)lon2, NumberStyles.Float, CultureInfo.InvariantCulture, out var lo) || (la == 0 && lo == 0))
		{
			return null;
		}
		double Rad(double d) => d * Math.PI / 180;
		var h = Math.Pow(Math.Sin(Rad(la - latitude) / 2), 2)
			+ Math.Cos(Rad(latitude)) * Math.Cos(Rad(la)) * Math.Pow(Math.Sin(Rad(lo - longitude) / 2), 2);
		return 12742 * Math.Asin(Math.Sqrt(h));
	}

	/// <summary>Version number with missing parts as 0 (1.10 &gt; 1.9).</summary>
	public static Version ParseVersion(string version)
	{
		var p = (version ?? "").Split('.').Select(x => int.TryParse(x, out var n) ? n : 0).Concat(new int[4]).ToArray();
		return new Version(p[0], p[1], p[2], p[3]);
	}
}
