/*
 * View model for a tab where the user searches device models, picks one to see its valuation
 * (label, image and a whole-euro price), and browses nearby resellers. Typing into SearchKeyText
 * refilters DeviceModels on every change. Picking a model through SelectedDeviceModel runs
 * ValuationCommand and rewrites the search text. Resellers come from the shared
 * _dataServices.NearbyResellers when it is non-empty; otherwise they are fetched once by position
 * and stored there for later valuations. Focus changes on the search entry animate the page's
 * reseller list. Losing focus also restores the selected model's label or triggers the not-found
 * message through CheckToResetSearchKeyText.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Evdelia;
using Xamarin.Forms;
using Plugin.Settings;
using FenreTia.Models;
using FenreTia.Services;
using Plugin.Geolocator.Abstractions;
using FenreTia.Pages;
using Plugin.Connectivity;
using Plugin.Geolocator;
using FenreTia.Pages.Cells;
using FenreTia.Helpers;

namespace FenreTia.PageModels
{
    public class ValuationPageModel : MainTabbedPageModel
    {

        #region Properties

        private bool _autocompleteIsVisible;
        /// <summary>
        /// Bound to the autocomplete list's visibility; the SearchKeyEntryIsFocused setter keeps it
        /// equal to the focus state.
        /// </summary>
        public bool AutocompleteIsVisible
        {
            set
            {
                _autocompleteIsVisible = value;
                RaisePropertyChanged();
            }
            get { return _autocompleteIsVisible; }
        }
        
        private bool _searchKeyEntryIsFocused;
        /// <summary>
        /// Animations and text resets run only when the focus state actually changes.
        /// AutocompleteIsVisible is updated on every set, even a repeated one.
        /// </summary>
        public bool SearchKeyEntryIsFocused
        {
            set
            {
                var valueChanged = _searchKeyEntryIsFocused != value;
                _searchKeyEntryIsFocused = value;
                RaisePropertyChanged();
                var page = CurrentPage as ValuationPage;
                if(valueChanged)
                {
                    if(!value)
                    {
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                // iOS resolves the search text immediately; platforms other than
                                // iOS and Android get no reset at all.
                                SearchKeyText = CheckToResetSearchKeyText();
                            break;
                            case Device.Android:
                                // Returning false from the timer callback makes it fire only once,
                                // 200 ms after focus is lost.
                                Device.StartTimer(TimeSpan.FromMilliseconds(200), () => {
                                    SearchKeyText = CheckToResetSearchKeyText();
                                    return false;
                                });
                            break;
                        }
                        if (page != null)
                        {
                            // Slides the reseller list back to its resting offset and then scrolls
                            // it to the top.
                            Device.BeginInvokeOnMainThread ( async () =>
                            {
                                await Task.WhenAll(new Task[]
                                {
                                    page.ValuationResellersListView.TranslateTo(0, 0, 250, Easing.CubicInOut)
                                });
                                page.ValuationResellersListView.ScrollToTop();
                            });
                        }

                    }
                    else
                    {

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            page.ValuationResellersListView.ScrollToTop();

                            // Moves the list up by the search layout's Y minus the padding. For
                            // example, Y = 120 with padding 10 translates it by -110.
                            await Task.WhenAll(new Task[] {
                                page.ValuationResellersListView.TranslateTo(
                                    0,
                                    -(page.SearchKeyAbsoluteLayout.Y - TUConstants.Padding),
                                    250,
                                    Easing.CubicInOut)
                            });
                        });
                        
                        // The clear icon is shown on focus, but this setter never hides it again.
                        SearchClearImageIsVisible = true;
                    }
                }
                AutocompleteIsVisible = value;
            }
            get { return _searchKeyEntryIsFocused; }
        }

        private string _searchKeyText;
        public string SearchKeyText
        {
            // Every assignment, including those made by SelectedDeviceModel and
            // CheckToResetSearchKeyText, reruns FilterDeviceModels.
            set
            {
                _searchKeyText = value;
                RaisePropertyChanged();
                FilterDeviceModels();
            }
            get { return _searchKeyText; }
        }

        private ICommand _searchClearTap;
        public ICommand SearchClearTap
        {
            set
            {
                _searchClearTap = value;
                RaisePropertyChanged();
            }
            get { return _searchClearTap; }
        }

        private ICommand _tapOnResellerCell;
        public ICommand TapOnResellerCell
        {
            set
            {
                _tapOnResellerCell = value;
                RaisePropertyChanged();
            }
            get { return _tapOnResellerCell; }
        }

        private bool _searchClearImageIsVisible;
        public bool SearchClearImageIsVisible
        {
            set
            {
                _searchClearImageIsVisible = value;
                RaisePropertyChanged();
            }
            get { return _searchClearImageIsVisible; }
        }
        
        Reseller _swipedReseller;
        public Reseller SwipedReseller
        {
            set
            {
                _swipedReseller = value;
                RaisePropertyChanged();
            }
            get { return _swipedReseller; }
        }

        ObservableCollection<DeviceModel> _deviceModels;
        public ObservableCollection<DeviceModel> DeviceModels
        {
            set { _deviceModels = value; RaisePropertyChanged (); }
            get { return _deviceModels; }
        }

        private DeviceModel _selectedDeviceModel;
        /// <summary>
        /// Raises no PropertyChanged. A non-null model first runs ValuationCommand, then copies its
        /// Label into SearchKeyText, which refilters the list. Setting null clears the text, so the
        /// unfiltered list returns.
        /// </summary>
        public DeviceModel SelectedDeviceModel
        {
            set
            {
                _selectedDeviceModel = value;
                if(value != null && ValuationCommand != null && ValuationCommand.CanExecute(_selectedDeviceModel)) {
                    ValuationCommand.Execute(_selectedDeviceModel);
                }
                if (value != null) {
                    SearchKeyText = value.Label;
                } else {
                    SearchKeyText = null;
                }
            }
            get { return _selectedDeviceModel; }
        }

        private string _valuationModel;
        public string ValuationModel
        {
            set
            {
                _valuationModel = value;
                RaisePropertyChanged();
            }
            get { return _valuationModel; }
        }

        private string _valuationPrice;
        /// <summary>
        /// Holds either the formatted euro amount or the literal text "null" set by
        /// ValuationCommand when the model's price is zero.
        /// </summary>
        public string ValuationPrice
        {
            set
            {
                _valuationPrice = value;
                RaisePropertyChanged();
            }
            get { return _valuationPrice; }
        }

        private string _valuationImageUrl;
        public string ValuationImageUrl
        {
            set
            {
                _valuationImageUrl = value;
                RaisePropertyChanged();
            }
            get { return _valuationImageUrl; }
        }

        ObservableCollection<Reseller> _resellers;
        public ObservableCollection<Reseller> Resellers
        {
            set { _resellers = value; RaisePropertyChanged (); }
            get { return _resellers; }
        }

        private ICommand _valuationCommand;
        public ICommand ValuationCommand
        {
            set
            {
                _valuationCommand = value;
                RaisePropertyChanged();
            }
            get { return _valuationCommand; }
        }

        private bool _deviceModelTapIsEnabled;
        public bool DeviceModelTapIsEnabled
        {
            set
            {
                _deviceModelTapIsEnabled = value;
                RaisePropertyChanged();
            }
            get { return _deviceModelTapIsEnabled; }
        }

        private ICommand _deviceModelTapCommand;
        public ICommand DeviceModelTapCommand
        {
            set
            {
                _deviceModelTapCommand = value;
                RaisePropertyChanged();
            }
            get { return _deviceModelTapCommand; }
        }

        private bool _valuationLayoutIsVisible;
        public bool ValuationLayoutIsVisible
        {
            set { _valuationLayoutIsVisible = value; RaisePropertyChanged (); }
            get { return _valuationLayoutIsVisible; }
        }

        private bool _valuationResellerOnLoading;
        public bool ValuationResellerOnLoading
        {
            set { _valuationResellerOnLoading = value; RaisePropertyChanged (); }
            get { return _valuationResellerOnLoading; }
        }

        private bool _valuationResellerErrorOnLoading;
        public bool ValuationResellerErrorOnLoading
        {
            set { _valuationResellerErrorOnLoading = value; RaisePropertyChanged (); }
            get { return _valuationResellerErrorOnLoading; }
        }

        private string _valuationResellerError;
        public string ValuationResellerError
        {
            set { _valuationResellerError = value; RaisePropertyChanged (); }
            get { return _valuationResellerError; }
        }

        private string _emptyListMessage;
        public string EmptyListMessage
        {
            set { _emptyListMessage = value; RaisePropertyChanged (); }
            get { return _emptyListMessage; }
        }

        private bool _emptyListMessageIsVisible;
        public bool EmptyListMessageIsVisible
        {
            set { _emptyListMessageIsVisible = value; RaisePropertyChanged (); }
            get { return _emptyListMessageIsVisible; }
        }

        Rectangle _searchKeyTutorialBounds;
        public Rectangle SearchKeyTutorialBounds
        {
            set
            {
                _searchKeyTutorialBounds = value;
                RaisePropertyChanged();
            }
            get { return _searchKeyTutorialBounds; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Commands are created here, so they exist before Init runs. FilterDeviceModels is called
        /// with SearchKeyText still null, so DeviceModels starts as the unfiltered
        /// _dataServices.DeviceModels.
        /// </summary>
        public ValuationPageModel (IRestServices restServices, IDataServices dataServices, ICacheServices cacheServices) : base(restServices, dataServices, cacheServices)
        {
            SearchKeyEntryIsFocused = false;
            SearchClearImageIsVisible = false;
            FilterDeviceModels();
            

            // Its CanExecute requires a selected model. CheckToResetSearchKeyText calls Execute
            // directly with no model to reach the not-found branch.
            ValuationCommand = new Command(obj =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (SelectedDeviceModel != null)
                    {
                        // Cached nearby resellers are reused across valuations, so the network is
                        // hit only while none have been loaded.
                        if (_dataServices.NearbyResellers != null && _dataServices.NearbyResellers.Count() > 0)
                        {
                            Resellers = _dataServices.NearbyResellers;
                        }

                        if(Resellers == null || Resellers.Count() == 0)
                        {
                            // Runs on a background task so that getting the position and calling
                            // the reseller service do not block the main thread.
                            Task.Run(async () =>
                            {
                                var position = await RequestUserPosition(false);
                                await RequestResellersNearPosition(position);
                            });
                        }
                        ValuationModel = SelectedDeviceModel.Label;
                        ValuationImageUrl = SelectedDeviceModel.ImageUrl;
                        if(SelectedDeviceModel.Price == 0)
                        {
                            ValuationPrice = "null";
                        }
                        else
                        {
                            // Price is treated as cents and rounded to whole euros with
                            // Math.Round's default to-even rule. For example, 12345 gives 123.45
                            // and then 123, while 12250 gives 122.5 and then 122.
                            ValuationPrice = "€ " + Math.Round((SelectedDeviceModel.Price / 100d), 0).ToString();
                        }
                        EmptyListMessageIsVisible = false;
                        ValuationLayoutIsVisible = true;
                    }
                    else
                    {
                        // Shown when no model is selected; it tells the user the product is not in
                        // the system and suggests contacting a local reseller.
                        EmptyListMessage = "Il prodotto che vuoi valutare non è presente nei nostri sistemi.\nContatta uno dei rivenditori della tua zona per una valutazione personalizzata.";
                        EmptyListMessageIsVisible = true;
                        ValuationLayoutIsVisible = false;
                    }
                });
            },
            (arg) => SelectedDeviceModel != null);

            // Tapping stays disabled while the handler runs. Assigning SelectedDeviceModel already
            // executes ValuationCommand, whose work is posted to the main thread, so the
            // visibility flags set here can be overwritten when that work runs.
            DeviceModelTapCommand = new Command((obj) =>
            {
                DeviceModelTapIsEnabled = false;
                if (obj != null && obj is DeviceModel)
                {
                    SelectedDeviceModel = obj as DeviceModel;
                    SearchKeyText = SelectedDeviceModel.Label;
                    ValuationLayoutIsVisible = false;
                    EmptyListMessageIsVisible = false;
                    // Logs the chosen model's label as JSON of the form {"model": label}.
                    PostAnalyticsEventAsync (new AnalyticsEvent () {
                        EventType = AnalyticsEvent.AnalyticsEventType.VALUATION,
                        Source = AnalyticsEvent.AnalyticsEventSource.APP,
                        IdUserApp = _cacheServices.UserAppId,
                        JsonData = JsonConvert.SerializeObject(new { model = SearchKeyText })
                    });
                }
                else
                {
                    SelectedDeviceModel = null;
                }
                // Unfocusing the entry closes the search area once the tap has been handled.
                if (CurrentPage is ValuationPage)
                {
                    (CurrentPage as ValuationPage).SearchKeyEntry.Unfocus();
                }
                DeviceModelTapIsEnabled = true;
            });

            // A tap with an empty entry closes the search. A tap with text keeps the entry focused
            // and empties it.
            SearchClearTap = new Command(() =>
            {
                var page = (CurrentPage as ValuationPage);
                if(string.IsNullOrEmpty(page.SearchKeyEntry.Text))
                {
                    page.SearchKeyEntry.Unfocus();
                    SearchKeyEntryIsFocused = false;
                }
                else
                {
                    page.SearchKeyEntry.Focus();
                    SearchKeyEntryIsFocused = true;
                    page.SearchKeyEntry.Text = "";
                }
            });

            // Builds a destination URL in priority order: the reseller's valuator URL, then a
            // subdomain built from Nickname, then WebsiteUrl. If none applies, the URL stays empty
            // and the final IsValidUri check skips the tap.
            TapOnResellerCell = new Command(async (param) =>
            {
                if(param is Reseller)
                {
                    var reseller = param as Reseller;
                    string url = "";
                    int idResellerCell = 0;
                    if (!string.IsNullOrEmpty(reseller.ValutatoreSpecificoUrl) && TUUtils.IsValidUri(reseller.ValutatoreSpecificoUrl))
                    {
                        // Adds from_app and the URL-encoded user city as query parameters. A URL
                        // without '?' gets '?from_app=true&from_city=…', while one that already
                        // has a query gets '&' instead.
                        url = $"{reseller.ValutatoreSpecificoUrl}{(reseller.ValutatoreSpecificoUrl.Contains("?") ? "&" : "?")}from_app=true&from_city={System.Net.WebUtility.UrlEncode(cacheServices.UserCity)}";
                    }else if(!string.IsNullOrEmpty(reseller.Nickname)) {
                        url = $"http://{reseller.Nickname}.fenretia.store";
                    } else if (!string.IsNullOrEmpty(reseller.WebsiteUrl) && TUUtils.IsValidUri(reseller.WebsiteUrl))
                    {
                        url = reseller.WebsiteUrl;
                    }
                    if (TUUtils.IsValidUri (url)) {
                        await openWebPage(url);
                        // Posted only after the page has been opened. A reseller Id that is not
                        // numeric is logged as 0.
                        PostAnalyticsEventAsync (new AnalyticsEvent () {
                            EventType = AnalyticsEvent.AnalyticsEventType.DETAIL_TAP,
                            Reference = AnalyticsEvent.AnalyticsEventReference.RESELLER,
                            IdReference = int.TryParse(reseller.Id, out idResellerCell) ? idResellerCell : 0,
                            Source = AnalyticsEvent.AnalyticsEventSource.APP,
                            IdUserApp = _cacheServices.UserAppId
                        });
                    }
                }
            });

            // Toggles a swipeable reseller cell between open and closed; any other parameter is
            // ignored.
            CellSwiped = new Command((param) => {
                if(param is ValuationSwipeableResellerCell) {
                    ValuationSwipeableResellerCell vsrc = param as ValuationSwipeableResellerCell;
                    if(vsrc.IsOpen) {
                        vsrc.Close(true, false);
                    } else {
                        vsrc.Open(true, false);
                    }
                }
            });


            TopBarRightTap = new Command(() => {
                var page = CurrentPage as ValuationPage;
                // Recomputes the overlay position before showing the tutorial, so it matches the
                // current layout.
                page.updateTutorialOverlayPosition();
                ShowOverlayTutorial(true, true);
            });
            
        }

        /// <summary>
        /// Sets the top bar title, hides its image and enables device-model taps, which start
        /// disabled until this runs.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            TopBarTitle = "Vendi";
            TopBarImageVisibile = false;

            DeviceModelTapIsEnabled = true;
        }

        #endregion

        #region Life cycle

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// With a blank search the full shared collection is used. Otherwise each model with a
        /// non-null Value is kept when every search word appears in its lowercased Value, Models
        /// and Keywords joined by spaces. If the shared collection is null and text is present,
        /// DeviceModels is left as it was.
        /// </summary>
        protected void FilterDeviceModels()
        {
            if (string.IsNullOrWhiteSpace(SearchKeyText))
            {
                DeviceModels = _dataServices.DeviceModels;
            }
            else
            {
                if (_dataServices.DeviceModels != null)
                {
                    var matchingDeviceModels = _dataServices.DeviceModels.Where(dm =>
                    {
                        var fullLabel = dm.Value?.ToLower();
                        if (dm.Models != null) fullLabel += " " + dm.Models.ToLower();
                        if (dm.Keywords != null) fullLabel += " " + dm.Keywords.ToLower();
                        // For example, the search "Galaxy S9" becomes the words "galaxy" and "s9",
                        // and both must occur somewhere in the combined label.
                        return dm.Value != null && SearchKeyText != null && containsEveryWords(SearchKeyText.ToLower(), fullLabel);
                    }).ToList();
                    
                    if (matchingDeviceModels != null)
                    {
                        DeviceModels = new ObservableCollection<DeviceModel>(matchingDeviceModels);
                    }
                    else
                    {
                        DeviceModels = new ObservableCollection<DeviceModel>();
                    }
                }
            }
        }

        /// <summary>
        /// A null position is passed straight to the rest service. The loading flag brackets the
        /// request on both the success and error paths.
        /// </summary>
        protected async Task RequestResellersNearPosition(Position position = null)
        {
            ValuationResellerOnLoading = true;
            var jsonApi = await _restServices.GetResellersNearPosition(_cacheServices.UserAppId, position);
            if (jsonApi.Errors == null)
            {
                var resellers = JsonApiTransformer.jsonApiToModels<Reseller>(jsonApi);
                // Storing the results in _dataServices lets later runs of ValuationCommand reuse
                // them instead of fetching again.
                _dataServices.NearbyResellers = new ObservableCollection<Reseller>(resellers);
                Resellers = _dataServices.NearbyResellers;
                ValuationResellerErrorOnLoading = false;
            }
            else
            {
                ValuationResellerErrorOnLoading = true;
                // Only the first error's Title is shown, after an Italian prefix meaning "error
                // while retrieving nearby resellers".
                ValuationResellerError = $"Errore durante il recupero dei rivenditori nelle vicinanze: {jsonApi.Errors[0].Title}";
            }
            ValuationResellerOnLoading = false;
        }

        /// <summary>
        /// Decides what the search text should become when the entry loses focus. It returns an
        /// empty string when there are no models or no text. The current text is kept when it is
        /// exactly one model's Label. Otherwise the selected model's Label is restored when one
        /// exists.
        /// </summary>
        private string CheckToResetSearchKeyText()
        {
            var toReturn = "";
            // Check if we need to reset SearchKeyText Entry
            if (_dataServices.DeviceModels != null && SearchKeyText != null && _dataServices.DeviceModels.Count () > 0)
            {
                toReturn = SearchKeyText;
                var matchingDeviceModels = _dataServices.DeviceModels.Where(dm =>
                {
                    var fullLabel = dm.Value?.ToLower();
                    if (dm.Models != null) fullLabel += " " + dm.Models.ToLower();
                    if (dm.Keywords != null) fullLabel += " " + dm.Keywords.ToLower();
                    return containsEveryWords(SearchKeyText.ToLower(), fullLabel);
                }).ToList();
                // Any result other than a single match whose Label equals the text
                // case-sensitively counts as an unresolved search. For example, "iphone" matching
                // three models, or one model labelled "iPhone 8", is unresolved.
                if (matchingDeviceModels.Count() != 1 || (matchingDeviceModels.Count() == 1 && matchingDeviceModels[0].Label != SearchKeyText))
                {
                    if (_selectedDeviceModel != null)
                    {
                        toReturn = _selectedDeviceModel.Label;
                        return toReturn;
                    }
                }
                // Reached with zero matches only when no model is selected. The field is cleared
                // directly so the setter does not clear the text. ValuationCommand is then
                // executed directly, bypassing CanExecute, which shows the not-found message.
                if (matchingDeviceModels.Count() == 0)
                {
                    _selectedDeviceModel = null;
                    ValuationCommand.Execute(_selectedDeviceModel);
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Returns false when either argument is null or when the search has no non-space words.
        /// Otherwise it returns true only if every space-separated word occurs as an ordinal,
        /// case-sensitive substring, which is why callers lowercase both sides first.
        /// </summary>
        private bool containsEveryWords(string wordsToSearch, string stringWhereToSearchInto)
        {
            var toReturn = false;
            if (wordsToSearch != null && stringWhereToSearchInto != null)
            {
                var words = wordsToSearch.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0)
                {
                    toReturn = true;
                    foreach (string word in words)
                    {
                        if (!stringWhereToSearchInto.Contains(word))
                        {
                            toReturn = false;
                            break;
                        }
                    }
                }
            }
            return toReturn;
        }

        #endregion

    }
}
