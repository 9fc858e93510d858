/*
 * Declares the back end operations Api implements, each returning a task of a JSON:API document.
 * Single-resource calls return JsonApiObject and list calls return JsonApiObjects. Failures arrive
 * as documents with Errors set; only the product lists can throw, on a 503.
 */
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Evdelia;
using FenreTia.Helpers;
using FenreTia.Models;

namespace FenreTia.Services
{
	public interface IRestServices
	{
		Task<JsonApiObjects<City, Meta, Relationships>> GetCities();
		Task<JsonApiObject<City, Meta, Relationships>> NearestCity(double latitude,
			double longitude);

		Task<JsonApiObject<Product, Meta, Relationships>> GetProduct(string productId);
		/// <summary>
		/// Same query as GetProductsPaginated except for the default limit, 0 here against 40
		/// there.
		/// </summary>
		Task<JsonApiObjects<Product, Meta, Relationships>> GetProducts(
			string searchFilter,
			int page = 0,
			int limit = 0
		);
		Task<JsonApiObjects<Product, Meta, Relationships>> GetProductsPaginated(
			string searchFilter,
			int page = 0,
			int limit = 40,
			string sorting = "time",
			string direction = "desc");

		Task<JsonApiObjects<Notification, Meta, Relationships>> GetNotifications();
		Task<JsonApiObjects<Notification, Meta, Relationships>> DeleteNotification(
			Notification notification);
		Task<JsonApiObject<Notification, Meta, Relationships>> PatchNotification(
			Notification notification);
		Task<JsonApiObject<Notification, Meta, Relationships>> PostNotification(
			Notification notification);

		Task<JsonApiObject<User, Meta, Relationships>> GetUser();
		Task<JsonApiObject<User, Meta, Relationships>> PatchUser(User user);
		Task<JsonApiObject<User, Meta, Relationships>> PostUser(User user);

		Task<JsonApiObjects<DeviceModel, Meta, Relationships>> GetDeviceModels();

		/// <summary>
		/// Position may be null; the request then carries only the user app id.
		/// </summary>
		Task<JsonApiObjects<Reseller, Meta, Relationships>> GetResellersNearPosition(
			string userAppId,
			Position position
		);

		Task<JsonApiObject<AnalyticsEvent, Meta, Relationships>> PostAnalyticsEvent(AnalyticsEvent analyticsEvent);
	}
}
