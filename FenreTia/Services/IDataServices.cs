/*
 * Declares shared app data as settable properties: the user, the valuation, product ids, and
 * observable collections of cities, products, device models, notifications and nearby resellers.
 * It also declares a lookup of the notification for a search filter.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FenreTia.Models;

namespace FenreTia.Services
{
	public interface IDataServices
	{
		User User { get; set; }
		ObservableCollection<DeviceModel> DeviceModels { get; set; }
		ObservableCollection<Product> FindPageProducts { get; set; }
		Valuation Valuation { get; set; }
		ObservableCollection<Notification> Notifications { get; set; }
		ObservableCollection<City> Cities { get; set; }
		Notification HasNotificationWith(string searchFilter);

		ObservableCollection<Reseller> NearbyResellers { get; set; }

		List<string> ProductsIds { get; set; }
	}
}
