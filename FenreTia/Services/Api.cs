/*
 * Sends REST requests to the back end and returns every answer as a JSON:API document of the
 * requested model. Public methods build a path and query, then call One or Many, which pick a
 * single or collection document type, and both go through Send. Send converts transport failures
 * and unreadable answers into documents carrying one error, so callers inspect Errors. Only a 503
 * on the product lists throws. User-scoped calls read the user app id from the cache service on
 * each request.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator.Abstractions;
using Plugin.Settings;
using Evdelia;
using Evdelia.Libraries;
using FenreTia.Helpers;
using FenreTia.Models;
using Xamarin.Forms;

namespace FenreTia.Services
{
	public enum RestMethod
	{
		GET, POST, PUT, PATCH, DELETE
	}

	/// <summary>
	/// Client of the FenreTia back end: JSON:API over HTTP. The base URL of each environment is the setting
	/// named after it (e.g. "Development") in the "ApiConfig" settings file, localhost when unset.
	/// </summary>
	public class Api : IRestServices
	{
		#region Configuration

		/// <summary>
		/// Static and shared by every instance; BaseUrl re-reads the setting keyed by this value on
		/// each request, so a change redirects the next call.
		/// </summary>
		public static ApiEnvironment Environment { get; set; } = ApiEnvironment.Development;

		static string BaseUrl => CrossSettings.Current.GetValueOrDefault(Environment.ToString(), "http://localhost:5080/", "ApiConfig");

		/// <summary>
		/// One client for all instances; when the 30 second timeout elapses, SendAsync throws
		/// TaskCanceledException, which Send reports as NetworkUnreachable (101).
		/// </summary>
		static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		/// <summary>
		/// Null model properties are left out of request bodies; the same settings are used to read
		/// answers.
		/// </summary>
		static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

		readonly ICacheServices _cacheServices;

		public Api(ICacheServices cacheServices)
		{
			_cacheServices = cacheServices;
		}

		#endregion

		#region Cities

		public Task<JsonApiObjects<City, Meta, Relationships>> GetCities()
		{
			return Many<City>(RestMethod.GET, "cities");
		}

		public Task<JsonApiObject<City, Meta, Relationships>> NearestCity(double latitude, double longitude)
		{
			// Coordinates uses the invariant culture, so 45.5, 9.2 becomes
			// latitude=45.5&longitude=9.2 even on a locale with a decimal comma.
			return One<City>(RestMethod.GET, "cities/nearest?" + Coordinates(latitude, longitude));
		}

		#endregion

		#region Products

		public Task<JsonApiObject<Product, Meta, Relationships>> GetProduct(string productId)
		{
			return One<Product>(RestMethod.GET, "products/" + Escape(productId));
		}

		/// <summary>Products of the user's city; limit 0 means all of them.</summary>
		public Task<JsonApiObjects<Product, Meta, Relationships>> GetProducts(string searchFilter, int page = 0, int limit = 0)
		{
			// Differs from the paginated call only in the default limit (0 instead of 40); sorting
			// and 503 handling are the same.
			return GetProductsPaginated(searchFilter, page, limit);
		}

		public Task<JsonApiObjects<Product, Meta, Relationships>> GetProductsPaginated(string searchFilter, int page = 0, int limit = 40, string sorting = "time", string direction = "desc")
		{
			// Example: filter "iphone 8", page 2, limit 40 gives
			// products?user_app_id=…&filter=iphone%208&page=2&limit=40&sorting=time&direction=desc.
			// The final true makes a 503 throw.
			return Send<JsonApiObjects<Product, Meta, Relationships>>(RestMethod.GET, string.Format(CultureInfo.InvariantCulture, "products?{0}&filter={1}&page={2}&limit={3}&sorting={4}&direction={5}",
				UserQuery(), Escape(searchFilter), page, limit, Escape(sorting), Escape(direction)), null, true);
		}

		#endregion

		#region Notifications (saved searches)

		public Task<JsonApiObjects<Notification, Meta, Relationships>> GetNotifications()
		{
			return Many<Notification>(RestMethod.GET, "notifications?" + UserQuery());
		}

		/// <summary>Answers the user's remaining notifications.</summary>
		public Task<JsonApiObjects<Notification, Meta, Relationships>> DeleteNotification(Notification notification)
		{
			return Many<Notification>(RestMethod.DELETE, "notifications/" + Escape(notification.Id) + "?" + UserQuery());
		}

		public Task<JsonApiObject<Notification, Meta, Relationships>> PatchNotification(Notification notification)
		{
			return One<Notification>(RestMethod.PATCH, "notifications/" + Escape(notification.Id) + "?" + UserQuery(), JsonApiTransformer.modelToJsonApi(notification));
		}

		public Task<JsonApiObject<Notification, Meta, Relationships>> PostNotification(Notification notification)
		{
			return One<Notification>(RestMethod.POST, "notifications?" + UserQuery(), JsonApiTransformer.modelToJsonApi(notification));
		}

		#endregion

		#region User

		public Task<JsonApiObject<User, Meta, Relationships>> GetUser()
		{
			return One<User>(RestMethod.GET, "user_apps/" + Escape(_cacheServices.UserAppId));
		}

		/// <summary>Changes city ("" = all cities), new_prod_notification, fcm_token, badge_counter, notification_schedule.</summary>
		public Task<JsonApiObject<User, Meta, Relationships>> PatchUser(User user)
		{
			return One<User>(RestMethod.PATCH, "user_apps/" + Escape(user.Id), JsonApiTransformer.modelToJsonApi(user));
		}

		public Task<JsonApiObject<User, Meta, Relationships>> PostUser(User user)
		{
			return One<User>(RestMethod.POST, "user_apps", JsonApiTransformer.modelToJsonApi(user));
		}

		#endregion

		#region Valuation

		public Task<JsonApiObjects<DeviceModel, Meta, Relationships>> GetDeviceModels()
		{
			return Many<DeviceModel>(RestMethod.GET, "device_models");
		}

		/// <summary>Resellers nearest first; without a position, those of the user's city.</summary>
		public Task<JsonApiObjects<Reseller, Meta, Relationships>> GetResellersNearPosition(string userAppId, Position position)
		{
			return Many<Reseller>(RestMethod.GET, "resellers?user_app_id=" + Escape(userAppId)
				+ (position == null ? "" : "&" + Coordinates(position.Latitude, position.Longitude)));
		}

		public Task<JsonApiObject<AnalyticsEvent, Meta, Relationships>> PostAnalyticsEvent(AnalyticsEvent analyticsEvent)
		{
			var body = JsonApiTransformer.modelToJsonApi(analyticsEvent);
			// The resource type is set after conversion, so the body is typed analytics_event
			// whatever modelToJsonApi put there.
			body.Data.Type = "analytics_event";
			return One<AnalyticsEvent>(RestMethod.POST, "analytics_events", body);
		}

		#endregion

		#region Transport

		Task<JsonApiObject<T, Meta, Relationships>> One<T>(RestMethod method, string path, object body = null)
		{
			return Send<JsonApiObject<T, Meta, Relationships>>(method, path, body);
		}

		Task<JsonApiObjects<T, Meta, Relationships>> Many<T>(RestMethod method, string path, object body = null)
		{
			return Send<JsonApiObjects<T, Meta, Relationships>>(method, path, body);
		}

		/// <summary>
		/// Sends the request and reads the JSON:API answer. Included resellers become <see cref="Reseller"/>s.
		/// No connection gives error 101, anything unexpected (a 503 too) 100; with <paramref name="unavailableThrows"/>
		/// (the products list) a 503 throws <see cref="ApiServicesNotAvailableException"/>.
		/// </summary>
		async Task<D> Send<D>(RestMethod method, string path, object body, bool unavailableThrows = false) where D : JsonApiDocument<Meta>, new()
		{
			try
			{
				using (var request = new HttpRequestMessage(new HttpMethod(method.ToString()), BaseUrl.TrimEnd('/') + "/api/v1/" + path))
				{
					if (body != null)
					{
						request.Content = new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/vnd.api+json");
					}
					using (var response = await Client.SendAsync(request))
					{
						// Without the flag, a 503 is handled like any other status by the body
						// checks below.
						if (unavailableThrows && response.StatusCode == HttpStatusCode.ServiceUnavailable)
						{
							throw new ApiServicesNotAvailableException();
						}
						var document = JsonConvert.DeserializeObject<D>(await response.Content.ReadAsStringAsync(), JsonSettings);
						// An empty errors array becomes null, so the check below treats it as no
						// errors.
						if (document?.Errors?.Length == 0)
						{
							document.Errors = null;
						}
						// An empty body, or a failing status with no errors in the body, becomes
						// an Unknown (100) document. A body that carries errors is returned as it
						// is, whatever the status.
						if (document == null || (document.Errors == null && !response.IsSuccessStatusCode))
						{
							return Failure<D>(ApiErrorCodes.Unknown);
						}
						// Keeps only included entries of type reseller, each built from its
						// attributes plus its id. Other included types are dropped, and an absent
						// included list stays null.
						document.Included = document.Included?.OfType<JObject>().Where(i => (string)i["type"] == "reseller").Select(i =>
						{
							var reseller = i["attributes"].ToObject<Reseller>();
							reseller.Id = (string)i["id"];
							return (object)reseller;
						}).ToList();
						return document;
					}
				}
			}
			catch (Exception e) when (!(e is ApiServicesNotAvailableException))
			{
				// The filter lets ApiServicesNotAvailableException reach the caller.
				// HttpRequestException and timeouts give 101; anything else, such as invalid JSON,
				// gives 100.
				return Failure<D>(e is HttpRequestException || e is TaskCanceledException ? ApiErrorCodes.NetworkUnreachable : ApiErrorCodes.Unknown);
			}
		}

		static D Failure<D>(ApiErrorCodes code) where D : JsonApiDocument<Meta>, new()
		{
			// Example: NetworkUnreachable gives one error with Code "101" and the connection
			// title; every other code gets the generic title.
			var title = code == ApiErrorCodes.NetworkUnreachable
				? "Impossibile contattare FenreTia: controlla la connessione."
				: "Si è verificato un errore imprevisto.";
			return new D { Errors = new[] { new Error<Meta> { Code = ((int)code).ToString(), Title = title } } };
		}

		string UserQuery()
		{
			return "user_app_id=" + Escape(_cacheServices.UserAppId);
		}

		static string Escape(string value)
		{
			// Null becomes "", so a missing id yields an empty path segment or query value instead
			// of an exception; spaces become %20.
			return Uri.EscapeDataString(value ?? "");
		}

		static string Coordinates(double latitude, double longitude)
		{
			return string.Format(CultureInfo.InvariantCulture, "latitude={0}&longitude={1}", latitude, longitude);
		}

		#endregion
	}
}
