/*
 * Keeps the app's shared data in memory as bindable properties: the user, device models, products,
 * valuation, notifications, resellers, cities and product ids. Each setter stores the new value
 * and raises PropertyChanged with the property's own name, so bound views refresh when a whole
 * value or collection is replaced. Changes to items inside the ObservableCollections are signalled
 * by those collections, not by this class. Some collection getters create an empty collection on
 * first read, while User, DeviceModels, Valuation and ProductsIds stay null until assigned.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using FenreTia.Models;

namespace FenreTia.Services {
	public class MemorySingletonDataServices : IDataServices, INotifyPropertyChanged {

		#region Properties

		private User _user;

		/// <summary>
		/// Contains the user info and his products
		/// </summary>
		public User User {
			get => _user;
			set {
				_user = value;
				RaisePropertyChanged();
			}
		}

		private ObservableCollection<DeviceModel> _deviceModels;
		/// <summary>
		/// Contains available brands and their own models
		/// </summary>
		public ObservableCollection<DeviceModel> DeviceModels {
			get => _deviceModels;
			set {
				_deviceModels = value;
				RaisePropertyChanged();
			}
		}

		private ObservableCollection<Product> _findPageProducts;
		/// <summary>
		/// Contains already extracted products from FindPageProducts request
		/// </summary>
		public ObservableCollection<Product> FindPageProducts {
			get {
				// The lazy creation assigns the field directly and raises no PropertyChanged.
				return _findPageProducts ?? (_findPageProducts = new ObservableCollection<Product>());
			}
			set {
				_findPageProducts = value;
				RaisePropertyChanged();
			}
		}

		private Valuation _valuation;

		public Valuation Valuation {
			get => _valuation;
			set {
				_valuation = value;
				RaisePropertyChanged();
			}
		}

		private ObservableCollection<Notification> _notifications;
		/// <summary>
		/// Notification setted by the user
		/// </summary>
		public ObservableCollection<Notification> Notifications {
			get {
				if (_notifications == null) {
					_notifications = new ObservableCollection<Notification>();
				}
				return _notifications;
			}
			set {
				_notifications = value;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Finds a notification by search filter, ignoring case, and returns the first match or
		/// null when none matches. For example, "shoes" matches a stored "SHOES".
		/// </summary>
		public Notification HasNotificationWith(string searchFilter) {
			// Reading Notifications here creates an empty collection if none exists, so an empty
			// store falls through to null.
			if (Notifications != null && Notifications.Count > 0) {
				foreach (var notification in Notifications) {
					if (notification.SearchFilter.ToUpper().Equals(searchFilter.ToUpper())) {
						return notification;
					}
				}
			}
			return null;
		}

		private ObservableCollection<Reseller> _nearbyResellers;
		public ObservableCollection<Reseller> NearbyResellers {
			get {
				if (_nearbyResellers == null) {
					_nearbyResellers = new ObservableCollection<Reseller>();
				}
				return _nearbyResellers;
			}
			set {
				_nearbyResellers = value;
				RaisePropertyChanged();
			}
		}

		private ObservableCollection<City> _cities;
		public ObservableCollection<City> Cities {
			get {
				if (_cities == null) {
					_cities = new ObservableCollection<City>();
				}
				return _cities;
			}
			set {
				_cities = value;
				RaisePropertyChanged();
			}
		}

		private List<string> _productsIds;
		/// <summary>
		/// Unlike the collections above, this has no lazy creation and returns null until it is
		/// set.
		/// </summary>
		public List<string> ProductsIds {
			get => _productsIds;
			set {
				_productsIds = value;
				RaisePropertyChanged();
			}
		}
		#endregion


		#region RaisePropertyChanged


		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling setter's name, so every setter raises the event
		/// under its own property name.
		/// </summary>
		private void RaisePropertyChanged([CallerMemberName] string propertyName = "") {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
