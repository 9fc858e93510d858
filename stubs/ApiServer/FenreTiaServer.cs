// Local stand-in for the FenreTia back end and the Verscker version server: the HTTP side (paths in Program.cs).
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class FenreTiaServer
{
	static readonly string[] UserKeys = { "new_prod_notification", "fcm_token", "badge_counter", "notification_schedule" };

	/// <summary>
	/// Starts the server on url (e.g. "http://127.0.0.1:0" for a free port: the bound one is then in app.Urls)
	/// with the data of seedFile (default: seed.json beside the binary). Stop it with StopAsync or DisposeAsync.
	/// </summary>
	public static async Task<WebApplication> StartAsync(string url, string seedFile = null)
	{
		var builder = WebApplication.CreateSlimBuilder();
		builder.Logging.SetMinimumLevel(LogLevel.Warning);
		var app = builder.Build();
		foreach (var u in url.Split(';'))
		{
			app.Urls.Add(u);
		}
		var store = new Store(seedFile ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));

		app.Use(async (context, next) =>
		{
			if (store.Unavailable && !context.Request.Path.StartsWithSegments("/admin"))
			{
				await Error(503, 100, "Servizi non disponibili").ExecuteAsync(context);
				return;
			}
			await next();
		});

		// Every handler runs under the store's lock with the request body already read (null when empty).
		void Map(string verb, string pattern, Func<HttpContext, JObject, IResult> handler)
		{
			app.MapMethods(pattern, new[] { verb }, async (HttpContext context) =>
			{
				var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
				JObject body;
				try
				{
					body = text.Trim().Length == 0 ? null : Store.Parse(text) as JObject;
				}
				catch (JsonException)
				{
					return Error(400, 22, "JSON non valido");
				}
				lock (store)
				{
					return handler(context, body);
				}
			});
		}

		string Query(HttpContext c, string key) => c.Request.Query[key].ToString();
		string Route(HttpContext c, string key) => c.Request.RouteValues[key] as string ?? "";

		IResult CheckUser(string id, out JObject user)
		{
			user = null;
			return string.IsNullOrEmpty(id) ? Error(401, 13, "Utente non autorizzato")
				: store.Users.TryGetValue(id, out user) ? null : Error(404, 30, "Utente non trovato");
		}

		#region Cities

		Map("GET", "/api/v1/cities", (c, b) => Doc(new JArray(store.Cities.Select(x => Resource("city", x)))));

		Map("GET", "/api/v1/cities/nearest", (c, b) => !Coordinates(c, out var lat, out var lon)
			? Error(400, 22, "Coordinate non valide")
			: Doc(Resource("city", store.Cities.OrderBy(x => Store.Distance(lat, lon, x["latitude"], x["longitude"])).First())));

		#endregion

		#region Products

		Map("GET", "/api/v1/products", (c, b) =>
		{
			if (CheckUser(Query(c, "user_app_id"), out var user) is IResult error)
			{
				return error;
			}
			var sorting = Query(c, "sorting") is { Length: > 0 } s ? s : "time";
			var direction = Query(c, "direction") is { Length: > 0 } d ? d : "desc";
			Func<JObject, object> key = sorting switch
			{
				"time" => p => Store.Time(p["created_at"]),
				"price" => p => (int?)p["sale_price"] ?? 0,
				"name" => p => $"{p["brand"]} {p["model"]}".ToLowerInvariant(),
				_ => null
			};
			if (key == null || (direction != "asc" && direction != "desc")
				|| !Number(c, "page", out var page) || !Number(c, "limit", out var limit))
			{
				return Error(400, 22, "Parametri non validi");
			}
			var matching = store.ProductsFor(user, Query(c, "filter"));
			var sorted = (direction == "asc" ? matching.OrderBy(key) : matching.OrderByDescending(key)).ThenBy(p => (int)p["id"]);
			var list = (limit > 0 ? sorted.Skip(page * limit).Take(limit) : sorted).ToList();
			return Doc(new JArray(list.Select(p => Resource("product", p))), list.Select(store.ResellerOf).Distinct());
		});

		Map("GET", "/api/v1/products/{id}", (c, b) =>
		{
			var product = store.Products.FirstOrDefault(p => (string)p["id"] == Route(c, "id"));
			return product == null ? Error(404, 40, "Prodotto non trovato")
				: (bool?)product["sold"] == true ? Error(410, 41, "Prodotto già venduto")
				: Doc(Resource("product", product), new[] { store.ResellerOf(product) });
		});

		#endregion

		#region Notifications (saved searches)

		IResult Notifications(JObject user) => Doc(new JArray(store.Notifications
			.Where(n => (string)n["user_app_id"] == (string)user["id"]).Select(n => NotificationResource(n))));

		JObject NotificationResource(JObject n)
		{
			var resource = Resource("notification", n);
			resource["attributes"]["products_counter"] = store.Counter(n);
			return resource;
		}

		// The user's notification of the route's id, or an error.
		IResult CheckNotification(HttpContext c, out JObject notification)
		{
			notification = null;
			if (CheckUser(Query(c, "user_app_id"), out var user) is IResult error)
			{
				return error;
			}
			notification = store.Notifications.FirstOrDefault(n => (string)n["id"] == Route(c, "id") && (string)n["user_app_id"] == (string)user["id"]);
			return notification == null ? Error(404, 50, "Ricerca non trovata") : null;
		}

		Map("GET", "/api/v1/notifications", (c, b) => CheckUser(Query(c, "user_app_id"), out var user) ?? Notifications(user));

		Map("POST", "/api/v1/notifications", (c, b) =>
		{
			var attributes = Attributes(b);
			if (CheckUser(Query(c, "user_app_id"), out var user) is IResult error)
			{
				return error;
			}
			if (string.IsNullOrWhiteSpace((string)attributes?["param_text"]))
			{
				return Error(400, 22, "Testo della ricerca mancante");
			}
			var notification = new JObject
			{
				["id"] = store.NewId(),
				["user_app_id"] = user["id"],
				["param_text"] = attributes["param_text"],
				["mute"] = (bool?)attributes["mute"] ?? false,
				["seen_at"] = null,
				["created_at"] = Store.Now(),
				["updated_at"] = Store.Now()
			};
			store.Notifications.Add(notification);
			return Doc(NotificationResource(notification), status: 201);
		});

		Map("PATCH", "/api/v1/notifications/{id}", (c, b) =>
		{
			if (CheckNotification(c, out var notification) is IResult error)
			{
				return error;
			}
			Copy(Attributes(b), notification, "seen_at", "mute");
			return Doc(NotificationResource(notification));
		});

		Map("DELETE", "/api/v1/notifications/{id}", (c, b) =>
		{
			if (CheckNotification(c, out var notification) is IResult error)
			{
				return error;
			}
			store.Notifications.Remove(notification);
			return Notifications(store.Users[(string)notification["user_app_id"]]);
		});

		#endregion

		#region Users

		Map("POST", "/api/v1/user_apps", (c, b) =>
		{
			var user = new JObject
			{
				["id"] = store.NewId(),
				["city"] = null,
				["new_prod_notification"] = false,
				["notification_schedule"] = 0,
				["fcm_token"] = null,
				["badge_counter"] = 0,
				["created_at"] = Store.Now()
			};
			Copy(Attributes(b), user, UserKeys);
			store.Users[(string)user["id"]] = user;
			return Doc(Resource("user_app", user), status: 201);
		});

		Map("GET", "/api/v1/user_apps/{id?}", (c, b) => CheckUser(Route(c, "id"), out var user) ?? Doc(Resource("user_app", user)));

		Map("PATCH", "/api/v1/user_apps/{id?}", (c, b) =>
		{
			var attributes = Attributes(b);
			if (CheckUser(Route(c, "id"), out var user) is IResult error)
			{
				return error;
			}
			if (attributes?["city"] != null)
			{
				var name = (string)attributes["city"];
				var city = store.City(name);
				if (city == null && !string.IsNullOrEmpty(name))
				{
					return Error(400, 22, "Città sconosciuta");
				}
				user["city"] = city?["name"];
			}
			Copy(attributes, user, UserKeys);
			return Doc(Resource("user_app", user));
		});

		#endregion

		#region Valuation, resellers, analytics

		Map("GET", "/api/v1/device_models", (c, b) => Doc(new JArray(store.DeviceModels.Select(x => Resource("modello", x)))));

		Map("GET", "/api/v1/resellers", (c, b) =>
		{
			if (CheckUser(Query(c, "user_app_id"), out var user) is IResult error)
			{
				return error;
			}
			if (Query(c, "latitude") == "" && Query(c, "longitude") == "")
			{
				return Doc(new JArray(store.ResellersIn((string)user["city"]).Select(r => Resource("reseller", r))));
			}
			if (!Coordinates(c, out var lat, out var lon))
			{
				return Error(400, 22, "Coordinate non valide");
			}
			return Doc(new JArray(store.Resellers
				.OrderBy(r => Store.Distance(lat, lon, r["sale_point_location_latitude"], r["sale_point_location_longitude"]) ?? double.MaxValue)
				.Select(r => Resource("reseller", r))));
		});

		Map("POST", "/api/v1/analytics_events", (c, b) =>
		{
			if (!(Attributes(b)?.DeepClone() is JObject analyticsEvent))
			{
				return Error(400, 22, "Evento mancante");
			}
			analyticsEvent["id"] = store.NewId();
			analyticsEvent["created_at"] = Store.Now();
			store.Events.Add(analyticsEvent);
			return Doc(Resource("analytics_event", analyticsEvent), status: 201);
		});

		Map("GET", "/api/v1/analytics_events", (c, b) => Doc(new JArray(store.Events.Select(e => Resource("analytics_event", e)))));

		#endregion

		#region Versions and switches

		Map("GET", "/verscker/v1/apps/{appId}/last_version", (c, b) =>
		{
			if (!(store.Apps[Route(c, "appId")] is JArray releases))
			{
				return Results.NotFound();
			}
			var current = Store.ParseVersion(Query(c, "current"));
			return Json(new JObject
			{
				["version"] = releases.OrderBy(r => Store.ParseVersion((string)r["version"])).Last()["version"],
				["required"] = releases.Any(r => (bool)r["required"] && Store.ParseVersion((string)r["version"]) > current)
			});
		});

		Map("POST", "/admin/unavailable", (c, b) =>
		{
			store.Unavailable = Query(c, "on") != "false";
			return Json(new JObject { ["unavailable"] = store.Unavailable });
		});

		#endregion

		await app.StartAsync();
		return app;
	}

	#region JSON:API helpers

	static JObject Resource(string type, JObject item)
	{
		var attributes = (JObject)item.DeepClone();
		attributes.Remove("id");
		return new JObject { ["type"] = type, ["id"] = (string)item["id"], ["attributes"] = attributes };
	}

	static IResult Doc(JToken data, IEnumerable<JObject> included = null, int status = 200)
	{
		var document = new JObject { ["data"] = data };
		if (included != null)
		{
			document["included"] = new JArray(included.Select(r => Resource("reseller", r)));
		}
		return Json(document, status);
	}

	static IResult Error(int status, int code, string title)
	{
		return Json(new JObject { ["errors"] = new JArray(new JObject { ["code"] = code.ToString(), ["title"] = title }) }, status);
	}

	static IResult Json(JObject json, int status = 200)
	{
		return Results.Content(json.ToString(Formatting.None), "application/vnd.api+json", null, status);
	}

	static JObject Attributes(JObject body)
	{
		return body?["data"]?["attributes"] as JObject;
	}

	static void Copy(JObject from, JObject to, params string[] keys)
	{
		foreach (var key in keys.Where(k => from?[k] != null))
		{
			to[key] = from[key];
		}
		to["updated_at"] = Store.Now();
	}

	static bool Number(HttpContext c, string key, out int value)
	{
		var text = c.Request.Query[key].ToString();
		value = 0;
		return text == "" || (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value));
	}

	static bool Coordinates(HttpContext c, out double latitude, out double longitude)
	{
		return double.TryParse(c.Request.Query["latitude"], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
			& double.TryParse(c.Request.Query["longitude"], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude);
	}

	#endregion
}
