/*
 * Backs the product search tab: it fetches pages of products from the REST service by search text
 * and selected sort, keeps them both in the shared data-service list and in the bound Products
 * collection, and shows an empty-list message when nothing arrives or a request fails.
 * UpdateProducts is the single loading path: search, pull-to-refresh, sort changes, returning from
 * the city page and scrolling to the end all call it, either restarting at page zero or appending
 * the next page. Each non-blank search also refreshes or creates a saved notification for that
 * filter. On appearing, the view model applies a pending reload flag, consumes any stored push
 * notification and may offer a city choice depending on days since installation.
 */
using MR.Gestures;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using FreshMvvm;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Settings;
using Evdelia;
using Evdelia.Views.TKPicker;
using FenreTia.Helpers;
using FenreTia.Models;
using FenreTia.Pages;
using FenreTia.Pages.Cells;
using FenreTia.Resources;
using FenreTia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FenreTia.PageModels
{
    public class FindPageModel : MainTabbedPageModel, ITKPickerActions
    {
        /// <summary>
        /// Set by Init, by the city tap and by ReverseInit, and consumed once by ViewIsAppearing,
        /// which reloads and then clears it, so the list reloads only on the first appearance after
        /// one of those.
        /// </summary>
        private bool _doProductUpdate;

        /// <summary>
        /// Starts at the first entry of the shared sorting list; the setter ignores null and equal
        /// values.
        /// </summary>
        private SortingModel _selectedSort = UsefulData.SortingList[0];
        private ObservableCollection<Product> _products;
        private ObservableCollection<SortingModel> _sortingList;
        private bool _sortPickerIsFocused;
        private string _searchFilter;
        private bool _searchIsFocused;
        private Product _swipedProduct;

        private bool _shownFromNotification;
        /// <summary>
        /// Filter used by the last request that got past CreateNotification; the SearchFilter
        /// setter compares against it so that clearing an already empty search does not reload.
        /// </summary>
        private string _lastSearchFilter;
        private string _emptyListMessage;
        private bool _emptyListMessageIsVisible;

        /// <inheritdoc />
        public FindPageModel(IRestServices restServices, IDataServices dataServices, ICacheServices cacheServices)
            : base(restServices, dataServices, cacheServices)
        {
            // A search always restarts from page zero and drops the items already shown.
            SearchCommand = new Command(async () => { await UpdateProducts(clearAll: true); });

            TopBarCenterTap = new Command(async () =>
            {
                // Set before the push so that the list reloads when this page appears again;
                // ReverseInit then replaces it with the bool the city page hands back.
                _doProductUpdate = true;
                await CoreMethods.PushPageModel<CityPageModel>(null, true);
            }); 

            TopBarLeftTap = new Command(() =>
            {
                // Focus runs on the main thread; the cast assumes CurrentPage is a FindPage.
                Device.BeginInvokeOnMainThread(() =>
                {
                    (CurrentPage as FindPage).SelectSortPicker.Focus();
                });
            });

            ShareTap = new Command<object>(async (param) =>
            { 
                var productToShare = param as Product;
                if (productToShare != null)
                {
                    // Sharing needs a non-empty, valid URL, but the analytics event is posted for
                    // any Product argument; IdReference falls back to 0 when Id is not an integer,
                    // for example "abc" gives 0.
                    if (!string.IsNullOrEmpty(productToShare.PrettyUrl) && TUUtils.IsValidUri(productToShare.PrettyUrl))
                    {
                        DependencyService.Get<IShare>().ShareProduct(productToShare.PrettyUrl, null);
                    }
                    PostAnalyticsEventAsync(new AnalyticsEvent
                    {
                        EventType = AnalyticsEvent.AnalyticsEventType.SHARE_TAP,
                        Reference = AnalyticsEvent.AnalyticsEventReference.PRODUCT,
                        IdReference = int.TryParse(productToShare.Id, out var result) ? result : 0,
                        Source = AnalyticsEvent.AnalyticsEventSource.APP,
                        IdUserApp = _cacheServices.UserAppId
                    });
                }
            });
            
            CellSwiped = new Command<object>((param) =>
            {
                // Toggles the swipe state of the tapped cell; arguments of any other type are
                // ignored.
                if(param is ProductCell)
                {
                    var prodCell = param as ProductCell;
                    if(prodCell.IsOpen)
                    {
                        prodCell.Close();
                    }
                    else
                    {
                        prodCell.Open();
                    }
                }
            });
            RefreshCommand = new Command(async () =>
            {
                await UpdateProducts(clearAll: true);
            });
            LoadProductCommand = new Command(async () =>
            {
                // The refresh spinner is shown here only on Android; the finally block in
                // UpdateProducts clears it on every outcome.
                if (Xamarin.Forms.Device.RuntimePlatform.Equals(Device.Android))
                {
                    IsRefreshing = true;
                }
                // The page number advances before the request, and UpdateProducts steps it back
                // when the request throws, so a failed page is asked for again: page 2 becomes 3,
                // a failure returns it to 2.
                _currentPage++;
                await UpdateProducts(clearAll: false);
            });
        }

        public ObservableCollection<Product> Products
        {
            // Created lazily so bindings and UpdateProducts never see a null collection.
            get => _products ?? (_products = new ObservableCollection<Product>());
            set
            {
                _products = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<SortingModel> SortingList
        {
            get => _sortingList;
            set
            {
                _sortingList = value;
                RaisePropertyChanged();
            }
        }


        public SortingModel SelectedSort
        {
            get => _selectedSort;
            set
            {
                // Null and equal values return early, so picking the current sort again triggers
                // no reload.
                if (value == null || _selectedSort.Equals(value))
                    return;

                _selectedSort = value;

                // Android NACCHAFETTONE NON MI AVVIARE IL PAGEAPPEARING
                if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android the reload runs as soon as the sort is picked; on iOS the picker
                    // reports through OnDoneButtonClicked, wired in ViewIsAppearing, instead.
                    SetProductsAndSorting(_selectedSort);
                }
                RaisePropertyChanged();
            }
        }



        public bool SortPickerIsFocused
        {
            get => _sortPickerIsFocused;
            set
            {
                _sortPickerIsFocused = value;
                // While the picker has focus the keyboard-dismiss overlay is visible and receives
                // touches; SearchIsFocused drives the same overlay.
                CloseKeyboardInputTransparent = !value;
                CloseKeyboardIsVisible = value;
                RaisePropertyChanged();
            }
        }

        public string SearchFilter
        {
            get => _searchFilter;
            set
            {
                _searchFilter = value;
                RaisePropertyChanged();
                // Only clearing the text reloads by itself; non-empty text waits for
                // SearchCommand. Searching "bike" and then clearing the box reloads, because ""
                // differs from the stored "bike".
                if (string.IsNullOrEmpty(_searchFilter) && _searchFilter != _lastSearchFilter)
                {
                    UpdateProducts(clearAll: true);
                }
            }
        }

        public bool SearchIsFocused
        {
            get => _searchIsFocused;
            set
            {
                _searchIsFocused = value;
                CloseKeyboardInputTransparent = !value;
                CloseKeyboardIsVisible = value;
                RaisePropertyChanged();
            }
        }


        public Product SwipedProduct
        {
            get => _swipedProduct;
            set
            {
                _swipedProduct = value;
                RaisePropertyChanged();
            }
        }

        public bool ShownFromNotification
        {
            get => _shownFromNotification;
            set
            {
                _shownFromNotification = value;
                RaisePropertyChanged();
            }
        }

        public string EmptyListMessage
        {
            get => _emptyListMessage;
            set
            {
                _emptyListMessage = value;
                RaisePropertyChanged();
            }
        }

        public bool EmptyListMessageIsVisible
        {
            get => _emptyListMessageIsVisible;
            set
            {
                _emptyListMessageIsVisible = value;
                RaisePropertyChanged();
            }
        }
        public ICommand SearchCommand { get; set; }

        #region commands

        private ICommand _topBarCenterTap;
        public ICommand TopBarCenterTap
        {
            get => _topBarCenterTap;
            set
            {
                _topBarCenterTap = value;
                RaisePropertyChanged();
            }
        }

        private ICommand _refreshingCommand;
        public ICommand RefreshCommand
        {
            get => _refreshingCommand;
            set
            {
                _refreshingCommand = value;
                RaisePropertyChanged();
            }
        }

       
        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                RaisePropertyChanged();
            }
        }
        private int _currentPage;
        private ICommand _loadProductCommand;

        public ICommand LoadProductCommand
        {
            get => _loadProductCommand;
            set
            {
                _loadProductCommand = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        /// <inheritdoc />
        public override void Init(object initData)
        {
            base.Init(initData);

            // A notification pre-fills the search text; the reload happens on appearing, because
            // _doProductUpdate is set just below.
            if (initData is Notification notification)
            {
                SearchFilter = notification.SearchFilter;
                ShownFromNotification = true;
            }

            _doProductUpdate = true;

            // Gives the find tab a command that moves focus to the search bar.
            OpenFindPageCommand = new Command(() =>
            {
                (CurrentPage as FindPage).SearchBar.Focus();
            });
        }

        /// <inheritdoc />
        public override void ReverseInit(object value)
        {
            // The value comes back from the page being popped; anything other than a boxed bool
            // makes this cast throw.
            _doProductUpdate = (bool)value;
        }

        /// <inheritdoc />
        public void OnDoneButtonClicked(object selectedItem)
        {
            // The iOS picker calls this when its done button is pressed; a null selection changes
            // nothing.
            if (selectedItem != null)
            {
                SetProductsAndSorting((SortingModel)selectedItem);
            }
        }

        /// <summary>
        /// Update only Products
        /// </summary>
        /// <returns></returns>
        public async Task UpdateProducts(bool silent = true, bool clearAll = false)
        {
             // A full reload resets the page to zero and empties both lists before the request, so
             // a failure leaves an empty list with a message.
             if (clearAll)
             {
                 IsRefreshing = true;

                 _currentPage = 0;
                _dataServices.FindPageProducts.Clear();
                 Products.Clear();
            }
            EmptyListMessageIsVisible = false;

            // Calls default to silent, and only non-silent calls show and later dismiss the
            // progress HUD.
            if (!silent)
            {
                Device.BeginInvokeOnMainThread(() => { Hud.Instance.ShowProgress(""); });
            }

            // The request runs on the thread pool; items are added to Products through
            // BeginInvokeOnMainThread.
            await Task.Run(async () => {
                // if we have notification on db we retrieve it, if not we create it
                string searchFilter = SearchFilter ?? "";
                try
                {
                    // The notification step runs before the fetch, so if it throws, the catch
                    // blocks handle it, the products are not fetched and _lastSearchFilter keeps
                    // its old value.
                    await CreateNotification(searchFilter);
                    _lastSearchFilter = searchFilter;

                    // An empty filter is sent as null and any other filter in upper case, with the
                    // sort key and direction taken from SelectedSort.
                    var productsFJson = await _restServices.GetProductsPaginated(string.IsNullOrEmpty(searchFilter) ? null : searchFilter.ToUpper(), _currentPage, sorting: SelectedSort?.Sorting.Value, direction: SelectedSort?.Direction.Value);
                    if (productsFJson == null)
                    {
                        // A null response shows a message only on a full reload, and only when the
                        // shared list is empty or a filter is set; a null appended page leaves the
                        // list as it is.
                        if (clearAll && (_dataServices.FindPageProducts.Count == 0 || !string.IsNullOrEmpty(SearchFilter)))
                        {
                            // Chooses the no-city text or the normal text, then appends the city
                            // name, or nothing when no city is stored.
                            EmptyListMessage = (string.IsNullOrEmpty(_cacheServices.UserCity) ? AppResources.EmptyListMessageIfNoCity : AppResources.EmptyListMessage) + (_cacheServices.UserCity ?? "");
                            EmptyListMessageIsVisible = true;
                        }
                    }
                    else
                    {
                        if (clearAll)
                        {
                            // A full reload replaces the shared list, and Products gets a new
                            // collection holding the same items.
                            _dataServices.FindPageProducts =
                                new ObservableCollection<Product>(JsonApiTransformer.jsonApiToModels<Product>(productsFJson));
                            Products = new ObservableCollection<Product>(_dataServices.FindPageProducts);
                        }
                        else
                        {
                            var productList = JsonApiTransformer.jsonApiToModels<Product>(productsFJson);
                            foreach (var p in productList)
                            {
                                // Each parsed product goes onto the bound collection on the main
                                // thread and straight onto the shared list.
                                Device.BeginInvokeOnMainThread(() => Products.Add(p));
                                _dataServices.FindPageProducts.Add(p);
                            }
                        }
                        // The response parsed but held no products on a fresh load.
                        if (clearAll && Products.Count == 0)
                        {
                            EmptyListMessage = AppResources.EmptyListMessage + (string.IsNullOrEmpty(_cacheServices.UserCity) ? AppResources.EmptyListMessageIfNoCity : _cacheServices.UserCity);
                            EmptyListMessageIsVisible = true;
                        }
                    }
                }
                catch (ApiServicesNotAvailableException)
                {
                    // With the service unavailable, a full reload that has nothing to show gets a
                    // message, while a failed next-page load steps the page number back so the
                    // same page is requested again.
                    if (clearAll && _dataServices.FindPageProducts.Count == 0)
                    {
                        EmptyListMessage = AppResources.ApiServicesNotAvailableExceptionMessage;
                        EmptyListMessageIsVisible = true;
                    }
                    else if (!clearAll)
                    {
                        _currentPage--;
                    }
                }
                catch (Exception)
                {
                    // Any other failure follows the same rules with the generic message.
                    if (clearAll && _dataServices.FindPageProducts.Count == 0)
                    {
                        EmptyListMessage = AppResources.GenericExceptionMessage;
                        EmptyListMessageIsVisible = true;
                    }
                    else if (!clearAll)
                    {
                        _currentPage--;
                    }
                }
                finally
                {
                    // Clearing the spinner here covers success, null responses and both catch
                    // paths.
                    IsRefreshing = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (!silent)
                        {
                            Hud.Instance.Dismiss();
                        }
                    });

                }
            });
        }

        /// <inheritdoc />
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            if (_dataServices != null && _dataServices.User != null)
            {
                PushNotificationSwitchIsActive = _dataServices.User.NewProdNotification;
            }

            // The top bar shows the stored city, or a prompt to choose one when none is set.
            TopBarTitle = (_cacheServices.UserCity != null && _cacheServices.UserCity.Length > 0)
                ? _cacheServices.UserCity
                : "Scegli la tua città";
            TopBarImageVisibile = true;

            EmptyListMessage = "";
            EmptyListMessageIsVisible = false;

            // Device models are fetched only when the data service has none yet.
            if (_dataServices.DeviceModels == null)
            {
                UpdateDeviceModels();
            }

            // The pending reload runs once and the flag is cleared straight away, without waiting
            // for the load to finish.
            if (_doProductUpdate)
            {
                UpdateProducts(clearAll: true);
                _doProductUpdate = false;
            }

            // On iOS the sort picker reports its done button to this class through
            // ITKPickerActions.
            if (Device.RuntimePlatform == Device.iOS)
            {
                (CurrentPage as FindPage).SelectSortPicker.IPickerAction = this;
            }


            UpdateSortingList();

            // Handles a push notification stored while the app was closed; the stored payload is
            // removed as it is read.
            CheckIfOpenFromPushNotification();
            // A default DateTime means no installation date is stored yet, so the first appearance
            // records the current time.
            if ((_cacheServices.InstallationDate - default(DateTime)).TotalSeconds == 0)
            {
                _cacheServices.InstallationDate = DateTime.Now;
            }
            if (_cacheServices != null && string.IsNullOrEmpty(_cacheServices.UserCity))
            {
                TimeSpan sinceInstallation = DateTime.Now - _cacheServices.InstallationDate;
                // The city advice appears at most three times, in tiers after 2, 10 and 30 days.
                // Counter 0 on day 5 leads to the advice and a count of 1; on day 11 the count of
                // 1 passes the second test, is set to 1 and then rises to 2; on day 31 it rises to
                // 3, and no test passes again.
                if ((sinceInstallation.Days > 2 && _cacheServices.TimesThatChooseCityAdviceWasShown == 0) ||
                    (sinceInstallation.Days > 10 && _cacheServices.TimesThatChooseCityAdviceWasShown <= 1) ||
                    (sinceInstallation.Days > 30 && _cacheServices.TimesThatChooseCityAdviceWasShown <= 2)
                )
                {
                    _cacheServices.TimesThatChooseCityAdviceWasShown = 0;
                    if (sinceInstallation.Days > 10)
                    {
                        _cacheServices.TimesThatChooseCityAdviceWasShown = sinceInstallation.Days > 30 ? 2 : 1;
                    }
                    // Runs in the background and is not awaited, so the page appears without
                    // waiting for the position lookup.
                    Task.Run(async () => await ProposeChooseCityAdvice());
                }
            }
        }

        /// <inheritdoc />
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // Records that the find page has been shown at least once.
            _cacheServices.FindPageVisualized = true;
        }

        /// <summary>
        /// If present a notification with that filter, updates it
        /// If not, sends a post to create the new notification
        /// </summary>
        /// <param name="searchfilter">Filter of the notification to check</param>
        /// <returns></returns>
        async Task CreateNotification(string searchfilter)
        {
            // Blank filters create or update no notification.
            if (!string.IsNullOrWhiteSpace(searchfilter))
            {
                // An existing notification for this filter gets a new SeenAt and is patched; the
                // notification list reloads only when the patch returns no errors.
                Notification notif = _dataServices.HasNotificationWith(searchfilter);
                if (notif != null)
                {
                    notif.SeenAt = DateTime.Now;
                    var patchNotificationResponse = await _restServices.PatchNotification(notif);
                    if (patchNotificationResponse.Errors == null)
                    {
                        await UpdateNotifications(true);
                    }
                }
                else
                {
                    // New notifications store the filter in upper case, and a successful response
                    // is inserted at the front of the shared list on the main thread.
                    Notification newNotification = new Notification()
                    {
                        UserAppId = _cacheServices.UserAppId,
                        SearchFilter = searchfilter.ToUpper()
                    };
                    var postNotificationResponse = await _restServices.PostNotification(newNotification);
                    if (postNotificationResponse.Errors == null)
                    {
                        var notificationfjson = JsonApiTransformer.jsonApiToModel<Notification>(postNotificationResponse);
                        Device.BeginInvokeOnMainThread(() => _dataServices.Notifications.Insert(0, notificationfjson));
                    }
                }
            }
        }

        private void UpdateSortingList()
        {
            // Binds a fresh copy of the shared sorting list.
            SortingList = new ObservableCollection<SortingModel>(UsefulData.SortingList);
        }

        protected void CheckIfOpenFromPushNotification()
        {
            // The stored payload is read and then removed and the file cleared, so each push
            // notification is handled once.
            string notificationjson = CrossSettings.Current.GetValueOrDefault(TUConstants.PushNotificationLastOne, string.Empty, TUConstants.PushNotificationFile);
            CrossSettings.Current.Remove(TUConstants.PushNotificationLastOne, TUConstants.PushNotificationFile);
            CrossSettings.Current.Clear(TUConstants.PushNotificationFile);
            if (!string.IsNullOrEmpty(notificationjson))
            {
                IDictionary<string, object> values = JsonConvert.DeserializeObject<IDictionary<string, object>>(notificationjson);
                // Only payloads with a non-null "notification" entry are handled.
                if (values.ContainsKey("notification") && values["notification"] != null)
                {
                    PushNotification notification = new PushNotification(values);
                    notification.ManagePushNotification(_cacheServices);
                }
            }
        }

        /// <summary>
        /// Sets the products and sorting.
        /// </summary>
        /// <param name="sortingMode">Sorting mode.</param>
        private void SetProductsAndSorting(SortingModel sortingMode)
        {
            // Reloads only when the sort has non-blank text and the shared product list exists;
            // the stored position is the sort's index in the shared list, or -1 when it is not in
            // it.
            if (!string.IsNullOrWhiteSpace(sortingMode.Text) && _dataServices.FindPageProducts != null)
            {
                _cacheServices.SortingModePosition = UsefulData.SortingList.IndexOf(sortingMode);
                UpdateProducts(clearAll: true);
            }
        }

        private async Task ProposeChooseCityAdvice()
        {
            // The counter rises before the position lookup, so an attempt that fails still counts
            // toward the three.
            CacheServices.TimesThatChooseCityAdviceWasShown += 1;

           
            await Task.Run(async () =>
            {
                // Asks for the device position and the nearest city; a response with errors leaves
                // city null, which shows the generic advice.
                var myPosition = await RequestUserPosition(false);
                City city = null;
                JsonApiObject<City, Meta, Relationships> responseCities = await _restServices.NearestCity(myPosition.Latitude, myPosition.Longitude);
                if (responseCities.Errors == null)
                {
                    city = JsonApiTransformer.jsonApiToModel<City>(responseCities);
                }
                ShowChooseCityAdvice(city);
            }).ContinueWith(t =>
            {
                // This continuation runs only when the task faults and walks the flattened inner
                // exceptions, so the failure is observed.
                t.Exception?.Flatten().InnerExceptions.ForEach(p => 
                {
                });
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void ShowChooseCityAdvice(City city)
        {
            // Alerts are shown on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if(city != null)
                {
                    var choice = await CoreMethods.DisplayAlert("Personalizza le tue ricerche", "Ti piace FenreTia? Funziona ancora meglio se scegli la tua città! La città con dei risultati più vicina a te è " + city.Name + ".", "Scegli " + city.Name, "Non ora");
                    if (choice)
                    {
                        // When the server update succeeds, the flag is set, the title is refreshed
                        // from the cache and the list reloads from page zero.
                        UpdateCityForUserOnServer(city, (result) => 
                        {
                            if(result)
                            {
                                CacheServices.CityAlreadyAutomaticallyChanged = true;
                                TopBarTitle = (_cacheServices.UserCity != null && _cacheServices.UserCity.Length > 0)
                                    ? _cacheServices.UserCity
                                    : "Scegli la tua città";
                                UpdateProducts(true, true);
                            }
                        }, false);                    
                    }
                }
                else
                {
                    var choice = await CoreMethods.DisplayAlert("Personalizza le tue ricerche", "Ti piace FenreTia? Funziona ancora meglio se scegli la tua città!", "Scegli città", "Non ora");
                    if (choice)
                    {
                        // Accepting the generic advice acts like tapping the city title: it opens
                        // the city page and reloads on return.
                        TopBarCenterTap.Execute(null);
                    }
                }
            });
        }
    }
}
