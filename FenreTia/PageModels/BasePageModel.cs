/*
 * Base page model shared by the app's pages. It holds bindable state for the top bar, the tutorial
 * overlay, the keyboard closer and the push-notification switch, plus commands for product and
 * reseller actions: web page, WhatsApp, map, call, mail and Messenger. The constructor stores the
 * injected REST, data and cache services and wires most commands. Tap handlers resolve a Reseller
 * from a Product or Reseller parameter, open an external app or push a page, then post an
 * analytics event in the background. Navigation helpers pop pages one at a time and call
 * themselves again on whichever page model becomes current, until the main tabbed model is
 * reached. Server calls store their results in the data services, and the push switch uses two
 * flags so that only user changes made after the view appears reach the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using FreshMvvm;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Plugin.Settings.Abstractions;
using Plugin.FirebasePushNotification;
using Evdelia;
using Evdelia.Libraries;
using FenreTia.Helpers;
using FenreTia.Models;
using FenreTia.Services;
using Xamarin.Forms;
using Plugin.Geolocator;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using MR.Gestures;
using System.Linq.Expressions;
using FenreTia.Pages;
using FenreTia.Helpers.Extensions;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Serialization;
using Plugin.Geolocator.Abstractions;
using Plugin.Connectivity;
using Plugin.Clipboard;

namespace FenreTia.PageModels
{
    /// <summary>
    /// Derived page models get the three services through this constructor and inherit every
    /// command below. The `this is MainTabbedPageModel` checks in the navigation helpers mean the
    /// main tabbed model is one of these subclasses and ends their unwinding.
    /// </summary>
    public class BasePageModel : TKTabbedPageModel
    {
        private String _topBarTitle;
        /// <summary>
        /// Like most properties here, the setter raises PropertyChanged on every assignment, even
        /// when the value is unchanged, and passes the property name as a string literal. Renaming
        /// a property without changing that literal stops XAML bindings from updating.
        /// </summary>
        public String TopBarTitle {
            get
            {
                return _topBarTitle;
            }
            set
            {
                _topBarTitle = value;
                RaisePropertyChanged("TopBarTitle");
            }
        }

        private bool _topBarImageVisibile;
        /// <summary>
        /// The property name is spelled this way, and bindings must use the same spelling in the
        /// string passed to RaisePropertyChanged.
        /// </summary>
        public bool TopBarImageVisibile
        {
            get
            {
                return _topBarImageVisibile;
            }
            set
            {
                _topBarImageVisibile = value;
                RaisePropertyChanged("TopBarImageVisibile");
            }
        }

        /// <summary>
        /// The field is protected, so derived models can write it directly, but doing so skips the
        /// PropertyChanged notification that the setter raises.
        /// </summary>
        protected bool _pushNotificationSwitchIsVisible;
        public bool PushNotificationSwitchIsVisible
        {
            get
            {
                return _pushNotificationSwitchIsVisible;
            }
            set
            {
                _pushNotificationSwitchIsVisible = value;
                RaisePropertyChanged("PushNotificationSwitchIsVisible");
            }
        }

        protected bool? _pushNotificationSwitchIsActive;
        /// <summary>
        /// Nullable so the switch can be left unset until Init copies the user's
        /// NewProdNotification flag into it.
        /// </summary>
        public bool? PushNotificationSwitchIsActive
        {
            get
            {
                return _pushNotificationSwitchIsActive;
            }
            set
            {
                // Null values and values equal to the current one are ignored entirely, which also
                // leaves the reset flag untouched. A real change only goes to the server if the
                // view has appeared and the change is not a programmatic revert. Example: after
                // the page appears, the user flips false to true, so
                // UpdatePushNotificationStatus(true) runs. If that call fails, it sets
                // _resettedPushNotificationSwitch and assigns false. That assignment takes the
                // else branch, which clears the flag without a second server call. Values set
                // during Init, before the view appears, also take the else branch.
                if (value.HasValue && _pushNotificationSwitchIsActive != value)
                {
                    _pushNotificationSwitchIsActive = value;
                    RaisePropertyChanged("PushNotificationSwitchIsActive");
                    if (!_resettedPushNotificationSwitch && _pageAppeared)
                    {
                        UpdatePushNotificationStatus(value.Value);
                    }
                    else
                    {
                        _resettedPushNotificationSwitch = false;
                    }
                }
            }
        }

        private bool _closeKeyboardInputTransparent;
        /// <summary>
        /// The constructor sets this to true only on iOS. Other platforms use
        /// CloseKeyboardIsVisible instead, so views bind to whichever property matters on their
        /// platform.
        /// </summary>
        public bool CloseKeyboardInputTransparent
        {
            get
            {
                return _closeKeyboardInputTransparent;
            }
            set
            {
                _closeKeyboardInputTransparent = value;
                RaisePropertyChanged("CloseKeyboardInputTransparent");
            }
        }

        private bool _closeKeyboardIsVisible;
        public bool CloseKeyboardIsVisible
        {
            get
            {
                return _closeKeyboardIsVisible;
            }
            set
            {
                _closeKeyboardIsVisible = value;
                RaisePropertyChanged("CloseKeyboardIsVisible");
            }
        }

        private bool _tutorialOverlayLayoutIsVisible;
        public bool TutorialOverlayLayoutIsVisible
        {
            get
            {
                return _tutorialOverlayLayoutIsVisible;
            }
            set
            {
                _tutorialOverlayLayoutIsVisible = value;
                RaisePropertyChanged("TutorialOverlayLayoutIsVisible");
            }
        }

        private bool _bottomBarTutorialIsVisible;
        public bool BottomBarTutorialIsVisible
        {
            get
            {
                return _bottomBarTutorialIsVisible;
            }
            set
            {
                _bottomBarTutorialIsVisible = value;
                RaisePropertyChanged("BottomBarTutorialIsVisible");
            }
        }

        private bool _topBarCenterLayoutIsEnabled;
        public bool TopBarCenterLayoutIsEnabled
        {
            get
            {
                return _topBarCenterLayoutIsEnabled;
            }
            set
            {
                _topBarCenterLayoutIsEnabled = value;
                RaisePropertyChanged("TopBarCenterLayoutIsEnabled");
            }
        }

        /// <summary>
        /// The constructor writes the service fields directly, so no PropertyChanged is raised for
        /// them at construction. Only later assignments through these properties notify.
        /// </summary>
        protected IRestServices _restServices;
        public IRestServices RestServices
        {
            get
            {
                return _restServices;
            }
            set
            {
                _restServices = value;
                RaisePropertyChanged("RestServices");
            }
        }

        protected IDataServices _dataServices;
        public IDataServices DataServices
        {
            get
            {
                return _dataServices;
            }

            set
            {
                _dataServices = value;
                RaisePropertyChanged("DataServices");
            }
        }

        protected ICacheServices _cacheServices;
        public ICacheServices CacheServices
        {
            get
            {
                return _cacheServices;
            }
            set
            {
                _cacheServices = value;
                RaisePropertyChanged("CacheServices");
            }
        }

        /// <summary>
        /// An auto property with no change notification, so a value set after the view has bound to
        /// it is not picked up by the binding. DisplayProductDetailsPage executes a CityPageModel's
        /// BackCommand to close that modal.
        /// </summary>
        public ICommand BackCommand { get; set; }

        private ICommand _topBarRightTap;
        /// <summary>
        /// The constructor sets this command to show the tutorial overlay together with its bottom
        /// bar.
        /// </summary>
        public ICommand TopBarRightTap
        {
            get
            {
                return _topBarRightTap;
            }
            set
            {
                _topBarRightTap = value;
                RaisePropertyChanged("TopBarRightTap");
            }
        }

        private ICommand _topBarRightLongPress;
        /// <summary>
        /// The constructor sets this command to copy diagnostic values to the clipboard.
        /// </summary>
        public ICommand TopBarRightLongPress
        {
            get
            {
                return _topBarRightLongPress;
            }
            set
            {
                _topBarRightLongPress = value;
                RaisePropertyChanged("TopBarRightLongPress");
            }
        }

        private ICommand _topBarLeftTap;
        public ICommand TopBarLeftTap
        {
            get
            {
                return _topBarLeftTap;
            }
            set
            {
                _topBarLeftTap = value;
                RaisePropertyChanged("TopBarLeftTap");
            }
        }

        private ICommand _openCarouselTutorial;
        /// <summary>
        /// Takes an optional TutorialPageDelegate as its parameter and forwards it to the tutorial
        /// page model.
        /// </summary>
        public ICommand OpenCarouselTutorial
        {
            get
            {
                return _openCarouselTutorial;
            }
            set
            {
                _openCarouselTutorial = value;
                RaisePropertyChanged("OpenCarouselTutorial");
            }
        }

        private ICommand _closeTutorialOverlayCommand;
        /// <summary>
        /// Hides the overlay but sets BottomBarTutorialIsVisible to true, unlike
        /// OpenCarouselTutorial, which hides both.
        /// </summary>
        public ICommand CloseTutorialOverlayCommand
        {
            get
            {
                return _closeTutorialOverlayCommand;
            }
            set
            {
                _closeTutorialOverlayCommand = value;
                RaisePropertyChanged("CloseTutorialOverlayCommand");
            }
        }

        private ICommand _detailsTap;
        public ICommand DetailsTap
        {
            get
            {
                return _detailsTap;
            }
            set
            {
                _detailsTap = value;
                RaisePropertyChanged("DetailsTap");
            }
        }

        private ICommand _whatsappTap;
        public ICommand WhatsappTap
        {
            get
            {
                return _whatsappTap;
            }
            set
            {
                _whatsappTap = value;
                RaisePropertyChanged("WhatsappTap");
            }
        }

        private ICommand _mapTap;
        public ICommand MapTap
        {
            get
            {
                return _mapTap;
            }
            set
            {
                _mapTap = value;
                RaisePropertyChanged("MapTap");
            }
        }

        private ICommand _callTap;
        public ICommand CallTap
        {
            get
            {
                return _callTap;
            }
            set
            {
                _callTap = value;
                RaisePropertyChanged("CallTap");
            }
        }

        private ICommand _mailTap;
        public ICommand MailTap
        {
            get
            {
                return _mailTap;
            }
            set
            {
                _mailTap = value;
                RaisePropertyChanged("MailTap");
            }
        }

        private ICommand _messengerTap;
        public ICommand MessengerTap
        {
            get
            {
                return _messengerTap;
            }
            set
            {
                _messengerTap = value;
                RaisePropertyChanged("MessengerTap");
            }
        }

        private ICommand _shareTap;
        public ICommand ShareTap
        {
            get
            {
                return _shareTap;
            }
            set
            {
                _shareTap = value;
                RaisePropertyChanged("ShareTap");
            }
        }

        private ICommand _cellSwiped;
        /// <summary>
        /// Expects a List&lt;object&gt; holding a Direction followed by the MR.Gestures
        /// AbsoluteLayout of the cell to slide.
        /// </summary>
        public ICommand CellSwiped
        {
            get
            {
                return _cellSwiped;
            }
            set
            {
                _cellSwiped = value;
                RaisePropertyChanged("CellSwiped");
            }
        }

        private ICommand _cellPanned;
        public ICommand CellPanned
        {
            get
            {
                return _cellPanned;
            }
            set
            {
                _cellPanned = value;
                RaisePropertyChanged("CellPanned");
            }
        }

        private bool _badgeNewIsVisible;
        public bool BadgeNewIsVisible
        {
            get
            {
                return _badgeNewIsVisible;
            }
            set
            {
                _badgeNewIsVisible = value;
                RaisePropertyChanged("BadgeNewIsVisible");
            }
        }

        ObservableCollection<City> _cities;
        /// <summary>
        /// Filled by UpdateCities. Its first element is always a synthetic "all cities" entry that
        /// has only a Name.
        /// </summary>
        public ObservableCollection<City> Cities
        {
            get
            {
                return _cities;
            }
            set
            {
                _cities = value;
                RaisePropertyChanged("Cities");
            }
        }

        /// <summary>
        /// False until ViewIsAppearing runs. While false, the switch setter never sends changes to
        /// the server, so values assigned in Init only update the UI.
        /// </summary>
        protected bool _pageAppeared;
        /// <summary>
        /// One-shot flag. When set, the next accepted switch value is treated as a revert after a
        /// failed update, and the setter clears the flag instead of calling the server.
        /// </summary>
        protected bool _resettedPushNotificationSwitch;

        public BasePageModel(IRestServices restServices, IDataServices dataServices, ICacheServices cacheServices)
        {
            _restServices = restServices;
            _dataServices = dataServices;
            _cacheServices = cacheServices;

            _pageAppeared = false;
            _resettedPushNotificationSwitch = false;

            // Hidden until ViewIsAppearing decides, from the cache, whether to show the switch for
            // a short time.
            PushNotificationSwitchIsVisible = false;

            // iOS makes the keyboard-closing layer transparent to input. Other platforms hide it
            // instead.
            if (Device.RuntimePlatform == Device.iOS)
            {
                CloseKeyboardInputTransparent = true;
            }
            else
            {
                CloseKeyboardIsVisible = false;
            }

            // Closes the overlay and its bottom bar first, then pushes the tutorial modally with
            // animation, per FreshMvvm's (data, modal, animate) arguments. Any parameter that is
            // not a TutorialPageDelegate is replaced by null.
            OpenCarouselTutorial = new Command(async (object param) =>
            {
                ShowOverlayTutorial(false, false);

                if (param is TutorialPageDelegate)
                {
                    await CoreMethods.PushPageModel<TutorialPageModel>((TutorialPageDelegate)param, true, true);
                }
                else
                {
                    await CoreMethods.PushPageModel<TutorialPageModel>(null, true, true);
                }
            });

            TopBarRightTap = new Command(() =>
            {
                ShowOverlayTutorial(true, true);
            });

            // Whole days since installation: a TimeSpan of 3 days 20 hours gives span.Days = 3.
            // The toast call casts CurrentPage to BasePage, so the command needs the current page
            // to be a BasePage.
            TopBarRightLongPress = new Command(() =>
            {
                TimeSpan span = DateTime.Now - _cacheServices.InstallationDate;
                CrossClipboard.Current.SetText("User app id: " + _cacheServices.UserAppId + "\nFcmToken: " + _cacheServices.FcmToken + "\nTimesThatChooseCityAdviceWasShown: " + _cacheServices.TimesThatChooseCityAdviceWasShown + "\nTimeSpan.Days: " + span.Days);
                ((BasePage)CurrentPage).ShowEasterToast();
            });

            CloseTutorialOverlayCommand = new Command(() =>
            {
                ShowOverlayTutorial(false, true);
            });

            // Only Product parameters are handled; anything else does nothing. The web page is
            // pushed before the analytics event is posted. The id is parsed as an int: "42" gives
            // 42, and a non-numeric id gives 0.
            DetailsTap = new Command(async (object param) =>
            {
                if (param is Product)
                {
                    Product product = (Product)param;
                    await openWebPage(product.ClickTarget);

                    PostAnalyticsEventAsync(new AnalyticsEvent
                    {
                        EventType = AnalyticsEvent.AnalyticsEventType.DETAIL_TAP,
                        Reference = AnalyticsEvent.AnalyticsEventReference.PRODUCT,
                        IdReference = int.TryParse(product.Id, out int productId) ? productId : 0,
                        Source = AnalyticsEvent.AnalyticsEventSource.APP,
                        IdUserApp = _cacheServices.UserAppId
                    });
                }
            });

            // Left slides the cell 150 units to the left over 150 ms, exposing whatever lies
            // behind it. Right slides it back to 0. Other directions do nothing. The casts require
            // exactly the Direction-then-layout list shape.
            CellSwiped = new Command(async (object param) =>
            {
                if (param is List<object>)
                {
                    List<object> args = (List<object>)param;
                    Direction direction = (Direction)args[0];
                    MR.Gestures.AbsoluteLayout al = (MR.Gestures.AbsoluteLayout)args[1];

                    if (direction == Direction.Left)
                    {
                        await al.TranslateTo(-150, 0, length: 150, easing: Easing.CubicOut);
                    }
                    else if (direction == Direction.Right)
                    {
                        await al.TranslateTo(0, 0, length: 150, easing: Easing.CubicOut);
                    }
                }
            });

            // The parameter is a List<object> whose first entry is a Product or Reseller and whose
            // second entry is a bool. A Product contributes its Reseller; any other first entry,
            // or a null Reseller, makes the tap do nothing.
            WhatsappTap = new Command(async (object param) =>
            {
                if (param is List<object>)
                {
                    object product = ((List<object>)param)[0];
                    Boolean isPreferredContactMethod = (Boolean)((List<object>)param)[1];
                    Reseller reseller = null;

                    if (product is Product)
                    {
                        reseller = ((Product)product).Reseller;
                    }
                    else if (product is Reseller)
                    {
                        reseller = (Reseller)product;
                    }

                    if (reseller != null)
                    {
                        // The event is posted before the availability checks, so it is recorded
                        // even when contact is refused. The JSON is built by hand: true.ToString()
                        // gives "True", and ToLower turns it into the JSON literal, producing
                        // {"isPreferredContactMethod": true}.
                        PostAnalyticsEventAsync(CreateAnalyticsEventFromModel(product, AnalyticsEvent.AnalyticsEventType.WHATSAPP_TAP, @"{""isPreferredContactMethod"": " + isPreferredContactMethod.ToString().ToLower() + "}"));
                        // WhatsApp contact is refused when the reseller has turned it off. After
                        // that, the IsInWorkingDateTime extension on the current local time
                        // decides whether the app is opened or an alert is shown.
                        if (reseller.PreferredContactMethodIsActive)
                        {
                            if (DateTime.Now.IsInWorkingDateTime())
                            {
                                // A false result from OpenAppFromLink leads to the alert asking
                                // the user to install WhatsApp.
                                if (!DependencyService.Get<ITKLinks>().OpenAppFromLink("whatsapp://", "send?phone=" + reseller.WhatsappNumber, true))
                                {
                                    await CoreMethods.DisplayAlert("Attenzione!", "Installa whatsapp per contattare il rivenditore.", "Chiudi");
                                }
                            }
                            else
                            {
                                await CoreMethods.DisplayAlert("Attenzione!", "Il contatto diretto con il rivenditore è possibile solamente dalle 8:00 alle 20:00 nei giorni lavorativi", "Chiudi");
                            }
                        }
                        else
                        {
                            await CoreMethods.DisplayAlert("Attenzione!", "Non è possibile contattare il venditore: il venditore ha disabilitato questa tipologia di contatto", "Chiudi");
                        }
                    }
                }
            });

            // Unlike the WhatsApp, call and Messenger taps, this parameter is the Product or
            // Reseller itself, not a list. The map page is pushed non-modally with the reseller as
            // init data, and the event is posted only after the push completes.
            MapTap = new Command(async (object param) =>
            {
                if (param != null)
                {
                    Reseller reseller = null;

                    if (param is Product)
                    {
                        reseller = ((Product)param).Reseller;
                    }
                    else if (param is Reseller)
                    {
                        reseller = (Reseller)param;
                    }

                    if (reseller != null)
                    {
                        await CoreMethods.PushPageModel<MapPageModel>(reseller, false, true);
                        PostAnalyticsEventAsync(CreateAnalyticsEventFromModel(param, AnalyticsEvent.AnalyticsEventType.MAP_TAP));
                    }
                }
            });

            // Same parameter shape as WhatsappTap, but there is no PreferredContactMethodIsActive
            // check. The event is posted whether or not the dialer opened, as long as a reseller
            // was found.
            CallTap = new Command(async (object param) =>
            {
                if (param is List<object>)
                {
                    object product = ((List<object>)param)[0];
                    Boolean isPreferredContactMethod = (Boolean)((List<object>)param)[1];
                    Reseller reseller = null;

                    if (product is Product)
                    {
                        reseller = ((Product)product).Reseller;
                    }
                    else if (product is Reseller)
                    {
                        reseller = (Reseller)product;
                    }

                    if (reseller != null)
                    {
                        DateTime currentDateTime = DateTime.Now;

                        if (currentDateTime.IsInWorkingDateTime())
                        {
                            // The tel: URI is built by string concatenation, so the phone value is
                            // used exactly as stored on the reseller.
                            Device.OpenUri(new Uri("tel:" + reseller.Phone));
                        }
                        else
                        {
                            await CoreMethods.DisplayAlert("Attenzione!", "Il contatto diretto con il rivenditore è possibile solamente dalle 8:00 alle 20:00 nei giorni lavorativi", "Chiudi");
                        }

                        string jsonData = @"{""isPreferredContactMethod"": " + isPreferredContactMethod.ToString().ToLower() + "}";
                        PostAnalyticsEventAsync(CreateAnalyticsEventFromModel(product, AnalyticsEvent.AnalyticsEventType.CALL_TAP, jsonData));
                    }
                }
            });

            // Runs synchronously. The parameter is the Product or Reseller itself, and the mail
            // app opens through a mailto: URI built from the reseller's Email.
            MailTap = new Command((object param) =>
            {
                Reseller reseller = null;

                if (param is Product)
                {
                    reseller = ((Product)param).Reseller;
                }
                else if (param is Reseller)
                {
                    reseller = (Reseller)param;
                }

                if (reseller != null)
                {
                    Device.OpenUri(new Uri("mailto:" + reseller.Email));
                    PostAnalyticsEventAsync(CreateAnalyticsEventFromModel(param, AnalyticsEvent.AnalyticsEventType.MAIL_TAP));
                }
            });

            MessengerTap = new Command((object param) =>
            {
                if (param is List<object>)
                {
                    object product = ((List<object>)param)[0];
                    Boolean isPreferredContactMethod = (Boolean)((List<object>)param)[1];
                    Reseller reseller = null;

                    if (product is Product)
                    {
                        reseller = ((Product)product).Reseller;
                    }
                    else if (product is Reseller)
                    {
                        reseller = (Reseller)product;
                    }

                    if (reseller != null)
                    {
                        // The Uri constructor throws for a null or non-absolute string, so
                        // MessengerLink has to be a full absolute URI for this tap to work.
                        Uri link = new Uri(reseller.MessengerLink);
                        string[] segments = link.Segments;

                        // Android opens the link as is. iOS tries the Messenger app and falls back
                        // to the web form of the link. Other platforms open nothing, although the
                        // analytics event is still posted.
                        switch (Device.RuntimePlatform)
                        {
                            case Device.Android:
                                Device.OpenUri(link);
                                break;
                            case Device.iOS:
                                // The last path segment is used as the thread id: a link whose
                                // path ends in "/abc" gives "user-thread/abc". The fallback is
                                // rebuilt from host, path, query and fragment with an https
                                // scheme.
                                DependencyService.Get<ITKLinks>().OpenAppFromLink("fb-messenger://", "user-thread/" + segments[segments.Length - 1], false, "https://", link.Host + link.PathAndQuery + link.Fragment);
                                break;
                        }

                        string jsonData = @"{""isPreferredContactMethod"": " + isPreferredContactMethod.ToString().ToLower() + "}";
                        PostAnalyticsEventAsync(CreateAnalyticsEventFromModel(product, AnalyticsEvent.AnalyticsEventType.MESSENGER_TAP, jsonData));
                    }
                }
            });
        }

        /// <summary>
        /// Copies the user's notification preference into the switch. Because _pageAppeared is
        /// still false here, the setter does not call the server.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            if (_dataServices != null && _dataServices.User != null)
            {
                PushNotificationSwitchIsActive = _dataServices.User.NewProdNotification;
            }
        }

        /// <summary>
        /// Unwinds navigation one page at a time. On the main tabbed model, one modal is popped per
        /// pass and the method runs again on the model of the page now current, until no modals are
        /// left and the notifications tab opens. On any other model, a pushed page is popped and
        /// the call moves to the revealed page's model. Every page on the way must be a BasePage
        /// whose model is a BasePageModel, or the casts throw.
        /// </summary>
        public void DisplayNotificationsPage()
        {
            if (this is MainTabbedPageModel)
            {
                MainTabbedPageModel mainTabbedModel = (MainTabbedPageModel)this;
                int modalStackCount = App.CurrentApp.Navigation.Navigation.ModalStack.Count;

                if (modalStackCount > 0)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await CoreMethods.PopPageModel(true, true);
                        ((BasePageModel)(((BasePage)App.CurrentApp.Navigation.CurrentPage).GetModel())).DisplayNotificationsPage();
                    });
                }
                else
                {
                    mainTabbedModel.OpenTab(typeof(NotificationsPageModel));
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await CoreMethods.PopPageModel(false, true);
                    ((BasePageModel)(((BasePage)App.CurrentApp.Navigation.CurrentPage).GetModel())).DisplayNotificationsPage();
                });
            }
        }

        /// <summary>
        /// Rebuilds Cities from the server with a leading "Tutte le città" entry. Example: the
        /// server returns [A, B], so Cities becomes [Tutte le città, A, B], and the same collection
        /// instance is stored in _dataServices.Cities. Server errors, a NullReferenceException
        /// while converting, or any other exception leave Cities unchanged.
        /// </summary>
        public async Task UpdateCities()
        {
            try
            {
                //set cities
                Evdelia.JsonApiObjects<City, Meta, Relationships> cityApiResult = await _restServices.GetCities();
                if (cityApiResult.Errors == null)
                {
                    List<City> cities = null;

                    try
                    {
                        cities = JsonApiTransformer.jsonApiToModels<City>(cityApiResult);
                    }
                    catch(NullReferenceException)
                    {
                    }

                    if (cities != null)
                    {
                        City allCities = new City()
                        {
                            Name = "Tutte le città"
                        };
                        List<City> citiesArray = new List<City>();
                        citiesArray.Add(allCities);
                        Cities = new ObservableCollection<City>(citiesArray.Concat(cities).ToList<City>());
                        _dataServices.Cities = Cities;
                    }   
                }                
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Uses the same unwinding as DisplayNotificationsPage. Once the main tabbed model has no
        /// modals left, it opens the find tab and passes a Notification carrying the search key as
        /// that tab's init data.
        /// </summary>
        public void DisplayFindPageWithNotification(string searchKey)
        {
            if (this is MainTabbedPageModel)
            {
                MainTabbedPageModel mainTabbedModel = (MainTabbedPageModel)this;
                int modalStackCount = App.CurrentApp.Navigation.Navigation.ModalStack.Count;

                if (modalStackCount > 0)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await CoreMethods.PopPageModel(true, true);
                        ((BasePageModel)(((BasePage)App.CurrentApp.Navigation.CurrentPage).GetModel())).DisplayFindPageWithNotification(searchKey);
                    });
                }
                else
                {
                    Notification notification = new Notification()
                    {
                        SearchFilter = searchKey
                    };

                    mainTabbedModel.OpenTab(typeof(FindPageModel), notification);
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await CoreMethods.PopPageModel(false, true);
                    ((BasePageModel)(((BasePage)App.CurrentApp.Navigation.CurrentPage).GetModel())).DisplayFindPageWithNotification(searchKey);
                });
            }
        }

        /// <summary>
        /// async void, so callers cannot await it or see its exceptions, which are discarded here.
        /// The product is fetched again on every unwinding pass, and the method continues only when
        /// the product has a valid ClickTarget URI. With modals open, a CityPage at the bottom of
        /// the modal stack is closed through its model's BackCommand; other modals are popped. Once
        /// the main model has no modals left, the product's web page opens. A server error shows an
        /// alert through HandleRestServiceErrors.
        /// </summary>
        public async void DisplayProductDetailsPage(string productId)
        {
            try
            {
                Evdelia.JsonApiObject<Product, Meta, Relationships> productApiResult = await _restServices.GetProduct(productId);
                if (productApiResult.Errors == null)
                {
                    Product product = JsonApiTransformer.jsonApiToModel<Product>(productApiResult);
                    if (product != null && product.ClickTarget != null && TUUtils.IsValidUri(product.ClickTarget))
                    {
                        if (this is MainTabbedPageModel)
                        {
                            if (App.CurrentApp.Navigation.Navigation.ModalStack.Count > 0)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    if (((BasePage)App.CurrentApp.Navigation.Navigation.ModalStack.First()) is CityPage)
                                    {
                                        ((CityPageModel)(((BasePage)App.CurrentApp.Navigation.Navigation.ModalStack.First()).GetModel())).BackCommand.Execute(null);
                                    }
                                    else
                                    {
                                        await CoreMethods.PopPageModel(true, true);
                                    }

                                    ((BasePageModel)(((BasePage)App.CurrentApp.Navigation.CurrentPage).GetModel())).DisplayProductDetailsPage(productId);
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await openWebPage(product.ClickTarget);
                                });
                            }
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await CoreMethods.PopPageModel(false, true);
                                ((BasePageModel)(((BasePage)App.CurrentApp.Navigation.CurrentPage).GetModel())).DisplayProductDetailsPage(productId);
                            });
                        }
                    }
                }
                else
                {
                    HandleRestServiceErrors(productApiResult.Errors);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Null, empty or invalid URLs are ignored with no feedback. A valid URL becomes the init
        /// data of a non-modal web view page.
        /// </summary>
        public async Task openWebPage(String url)
        {
            if (!String.IsNullOrEmpty(url) && TUUtils.IsValidUri(url))
            {
                await CoreMethods.PushPageModel<WebViewPageModel>(url, false, true);
            }
        }

        /// <summary>
        /// Runs on every appearance. It enables server updates from the switch and clears any
        /// leftover revert flag. While the find page has not been visualized, the switch is shown
        /// and a background task hides it 15 seconds later. Each appearance starts its own timer,
        /// and the property is set from a thread-pool task.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            _pageAppeared = true;
            _resettedPushNotificationSwitch = false;
            if (_cacheServices != null && !_cacheServices.FindPageVisualized)
            {
                PushNotificationSwitchIsVisible = true;
                _ = Task.Run(async () => {
                    await Task.Delay(TimeSpan.FromSeconds(15));
                    PushNotificationSwitchIsVisible = false;
                }); // timer puro per la visualizzazione
            }

            TopBarCenterLayoutIsEnabled = true;
        }

        /// <summary>
        /// Sets the overlay and its bottom bar independently, so callers can show the bar without
        /// the overlay, as CloseTutorialOverlayCommand does.
        /// </summary>
        public void ShowOverlayTutorial(Boolean show, Boolean showBottomBar)
        {
            TutorialOverlayLayoutIsVisible = show;
            BottomBarTutorialIsVisible = showBottomBar;
        }

        /// <summary>
        /// Only the first error is inspected, so a non-null array needs at least one entry. The
        /// default message gets the error code appended. Known codes replace the whole message,
        /// code included; for example, Unauthorized yields only the "not authorized" sentence. A
        /// null array produces the generic text alone. The message is shown on the main thread as a
        /// modal alert, or as a HUD error when alert is false.
        /// </summary>
        protected void HandleRestServiceErrors(Error<Meta>[] errors, Boolean alert = true)
        {
            string title = "Errore";
            string message = "Si è verificato un errore non identificato.\n";

            if (errors != null)
            {
                message += "Se il problema si ripete contatta il servizio clienti e segnala l'errore con codice " + errors[0].Code;
                switch (Convert.ToInt32(errors[0].Code))
                {
                    case (int)(ApiErrorCodes.ProductNotFound):
                    case (int)(ApiErrorCodes.ProductAlreadySold):
                    case (int)(ApiErrorCodes.NotificationNotFound):
                        message = "Il prodotto che stai cercando non è stato trovato.\nSe hai aperto l'app da una notifica ricevuta potrebbe significare che il prodotto non è più disponibile.\nCercalo in questa schermata oppure attendi le prossime notifiche";
                        break;
                    case (int)(ApiErrorCodes.NetworkUnreachable):
                        message = "Non siamo riusciti a contattare FenreTia.it.\nControlla la tua connessione internet e riprova, se è un problema temporaneo di FenreTia verrà ripristinato il più presto possibile.";
                        break;
                    case (int)(ApiErrorCodes.Unauthorized):
                        message = "Utente non autorizzato ad eseguire questa operazione";
                        break;
                }
            }


            Device.BeginInvokeOnMainThread(async () =>
            {
                if (alert)
                {
                    await CoreMethods.DisplayAlert(title, message, "Ok");
                }
                else
                {
                    Hud.Instance.ShowError(message);
                }
            });

        }

        /// <summary>
        /// All permission and location work runs on the main thread, and the result comes back
        /// through the TaskCompletionSource. When access is not granted, the rationale alert
        /// appears only if the platform asks for it and silent is false. The request itself
        /// follows.
        /// </summary>
        public async Task<Position> RequestUserPosition(Boolean silent)
        {
            var tcs = new TaskCompletionSource<Position>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var statusLocation = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.LocationPermission>();

                    if (statusLocation != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Location))
                        {
                            if (!silent)
                            {
                                await CoreMethods.DisplayAlert("Localizzazione", "FenreTia ha bisogno della tua posizione per mostrare i rivenditori vicino a te.", "Ok");
                            }
                        }

                        // On iOS 14 and later the request is fired without awaiting it, and the
                        // status is polled every 50 ms. The loop runs only while the status read
                        // so far is Unknown, so a status that starts as Denied is kept as it is.
                        if (Device.RuntimePlatform == Device.iOS && Xamarin.Essentials.DeviceInfo.Version.Major >= 14)
                        {
                            Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.LocationPermission>();

                            while (statusLocation == Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                            {
                                await Task.Delay(50);
                                statusLocation = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.LocationPermission>();
                            }
                        }
                        else
                        {
                            statusLocation = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.LocationPermission>();
                        }
                    }

                    // Granted completes the task with the position, and the TrySetResult(null)
                    // further down then returns false and changes nothing. A status other than
                    // Unknown alerts the user unless silent is true. Unknown, or any exception,
                    // completes with null without an alert.
                    if (statusLocation == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        Position position = await GetCurrentPosition(silent);
                        tcs.TrySetResult(position);
                    }
                    else if (statusLocation != Plugin.Permissions.Abstractions.PermissionStatus.Unknown && !silent)
                    {
                        await CoreMethods.DisplayAlert("Localizzazione", "FenreTia ha bisogno della tua posizione per mostrare i rivenditori vicino a te.", "Ok", null);
                    }

                    tcs.TrySetResult(null);
                }
                catch (Exception)
                {
                    tcs.TrySetResult(null);
                }
            });

            return await tcs.Task;
        }

        /// <summary>
        /// Returns null without any alert when geolocation is disabled or unavailable. Otherwise it
        /// asks the Geolocator plugin for 100-meter accuracy with a 10-second timeout, and alerts
        /// only when that yields null and silent is false.
        /// </summary>
        protected async Task<Position> GetCurrentPosition(Boolean silent)
        {
            Position position = null;

            if (CrossGeolocator.Current.IsGeolocationEnabled && CrossGeolocator.Current.IsGeolocationAvailable)
            {
                CrossGeolocator.Current.DesiredAccuracy = 100;
                position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));

                if (position == null && !silent)
                {
                    await CoreMethods.DisplayAlert("Localizzazione", "Impossibile recuperare la tua posizione.", "Ok");
                }
            }

            return position;
        }

        /// <summary>
        /// Passes position through unchanged, so null is sent to the server when no position is
        /// given. The list replaces NearbyResellers, and each logo is downloaded into
        /// FFImageLoading's cache, kept for 5 days, without being displayed. Any exception leaves
        /// the previous list in place.
        /// </summary>
        public async Task RequestResellersNearPosition(Position position = null)
        {
            try
            {
                Evdelia.JsonApiObjects<Reseller, Meta, Relationships> resellerApiResult = await _restServices.GetResellersNearPosition(_cacheServices.UserAppId, position);
                if (resellerApiResult.Errors == null)
                {
                    List<Reseller> resellers = JsonApiTransformer.jsonApiToModels<Reseller>(resellerApiResult);
                    _dataServices.NearbyResellers = new ObservableCollection<Reseller>(resellers);

                    foreach (Reseller reseller in resellers)
                    {
                        FFImageLoading.ImageService.Instance.LoadUrl(reseller.LogoUrl, TimeSpan.FromDays(5)).DownloadOnly();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fire-and-forget: callers return before the list arrives. Entries whose Brand contains
        /// "@" are dropped and the rest are sorted by Label. Example: labels "Z", "M" and an "@"
        /// brand give ["M", "Z"]. A failed conversion stores an empty collection, while a server
        /// error leaves DeviceModels as it was.
        /// </summary>
        protected void UpdateDeviceModels()
        {
            if (_dataServices != null && _restServices != null)
            {
                Task.Run(async () =>
                {
                    Evdelia.JsonApiObjects<DeviceModel, Meta, Relationships> deviceModelResult = await _restServices.GetDeviceModels();
                    if (deviceModelResult.Errors == null)
                    {
                        List<DeviceModel> deviceModels = null;

                        try
                        {
                            deviceModels = JsonApiTransformer.jsonApiToModels<DeviceModel>(deviceModelResult);
                        }
                        catch (NullReferenceException)
                        {
                        }

                        if (deviceModels != null)
                        {
                            IOrderedEnumerable<DeviceModel> orderedList = deviceModels.Where<DeviceModel>((DeviceModel dm) => { return !(dm.Brand.Contains("@")); }).OrderBy<DeviceModel, String>((DeviceModel dm) => { return dm.Label; });
                            _dataServices.DeviceModels = new ObservableCollection<DeviceModel>(orderedList);
                        }
                        else
                        {
                            _dataServices.DeviceModels = new ObservableCollection<DeviceModel>();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Registers with Firebase only when enabling. The progress HUD goes up, then a background
        /// task sets User.NewProdNotification before patching the user. On success the server's
        /// user replaces the local one, and the switch is hidden once both the find page and the
        /// tutorial have been seen. On a server error the flag is flipped back, and the revert flag
        /// is set just before the switch is reassigned, so the setter skips a second request.
        /// </summary>
        protected void UpdatePushNotificationStatus(Boolean pushNotificationsActive)
        {
            if (_dataServices != null && _restServices != null)
            {
                if (pushNotificationsActive)
                {
                    CrossFirebasePushNotification.Current.RegisterForPushNotifications();
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    Hud.Instance.ShowProgress("");
                });

                Task.Run(async () =>
                {
                    try
                    {
                        _dataServices.User.NewProdNotification = pushNotificationsActive;
                        Evdelia.JsonApiObject<User, Meta, Relationships> userApiResult = await _restServices.PatchUser(_dataServices.User);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Hud.Instance.Dismiss();
                        });

                        if (userApiResult.Errors == null)
                        {
                            _dataServices.User = JsonApiTransformer.jsonApiToModel<User>(userApiResult);
                            // Both cache flags must be true. Otherwise the switch keeps its
                            // current visibility, which may still be controlled by the 15-second
                            // timer from ViewIsAppearing.
                            if (_cacheServices != null && _cacheServices.FindPageVisualized && _cacheServices.TutorialAlreadySeen)
                                PushNotificationSwitchIsVisible = false;
                        }
                        else
                        {
                            // Si è verificato un errore durante la richiesta al server, riporta in DataService il valore a quello antecedente la modifica di stato dello switch
                            _dataServices.User.NewProdNotification = !_dataServices.User.NewProdNotification;
                            _resettedPushNotificationSwitch = true;
                            PushNotificationSwitchIsActive = _dataServices.User.NewProdNotification;

                            HandleRestServiceErrors(userApiResult.Errors);
                        }
                    }
                    catch (Exception)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Hud.Instance.Dismiss();
                        });
                        _resettedPushNotificationSwitch = true;
                        // After an exception the switch is set to the opposite of the requested
                        // value, again behind the revert flag, so the setter restores the UI
                        // without calling the server.
                        PushNotificationSwitchIsActive = !pushNotificationsActive;
                    }
                }).ContinueWith(t =>
                {
                    foreach (Exception ex in t.Exception.Flatten().InnerExceptions)
                    {
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Runs on the main thread and changes the shared User object in place before the patch; a
        /// null city is sent as an empty string. On success the returned user replaces the stored
        /// one, its id and city are cached, and onCompletion gets true. Every failure path reports
        /// false. silence suppresses the HUD and alerts but not the callback.
        /// </summary>
        protected void UpdateCityForUserOnServer(City city, Action<Boolean> onCompletion, Boolean silence = false)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (!silence)
                    {
                        Hud.Instance.ShowProgress("");
                    }

                    User patchUser = _dataServices.User;
                    if (city == null)
                    {
                        patchUser.City = "";
                    }
                    else
                    {
                        patchUser.City = city.Name;
                    }
                    JsonApiObject<User, Meta, Relationships> apiResult = await _restServices.PatchUser(patchUser);

                    if (!silence)
                    {
                        Hud.Instance.Dismiss();
                    }

                    if (apiResult.Errors == null)
                    {
                        User user = JsonApiTransformer.jsonApiToModel<User>(apiResult);

                        if (user != null)
                        {
                            _dataServices.User = user;

                            _cacheServices.UserAppId = user.Id;
                            _cacheServices.UserCity = user.City;

                            if (onCompletion != null) onCompletion(true);
                        }
                        else
                        {
                            if (!silence)
                            {
                                await CoreMethods.DisplayAlert("Errore", "Si è verificato un'errore durante la modifica della città. Riprova, grazie.", "Ok");
                            }

                            if (onCompletion != null) onCompletion(false);
                        }
                    }
                    else
                    {
                        // A server error puts the city back to the last cached value, so the
                        // shared User matches what the server still holds.
                        patchUser.City = _cacheServices.UserCity;

                        if (!silence)
                        {
                            await CoreMethods.DisplayAlert("Errore", "Si è verificato un'errore durante la modifica della città. Riprova, grazie.", "Ok");
                        }

                        if (onCompletion != null) onCompletion(false);
                    }
                }
                catch (Exception)
                {
                    if (!silence)
                    {
                        await CoreMethods.DisplayAlert("Errore", "Si è verificato un'errore durante la modifica della città. Riprova, grazie.", "Ok");
                    }

                    if (onCompletion != null) onCompletion(false);
                }
            });
        }

        /// <summary>
        /// Does nothing unless the user has a positive badge counter. The local counter is zeroed
        /// before the patch, and only a successful patch clears the app icon badge, and only on
        /// iOS. IAppInfo is resolved on the main thread before the background task starts.
        /// </summary>
        protected void ResetBadgeNumber()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IAppInfo appInfo = DependencyService.Get<IAppInfo>();
                User user = _dataServices.User;
                if (user != null && user.badgeCounter > 0)
                {
                    user.badgeCounter = 0;

                    Task.Run(async () =>
                    {
                        Evdelia.JsonApiObject<User, Meta, Relationships> apiResult = await _restServices.PatchUser(user);
                        if (apiResult.Errors == null)
                        {
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    appInfo.SetBadgeNumber(0);
                                });
                            }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Null events are ignored. The task is never awaited, so callers continue immediately and
        /// the result of the post, including any failure, does not reach them.
        /// </summary>
        protected void PostAnalyticsEventAsync(AnalyticsEvent analyticsEvent)
        {
            if (analyticsEvent != null)
            {
                Task task = Task.Run(async () =>
                {
                    await _restServices.PostAnalyticsEvent(analyticsEvent);
                });
            }
        }

        /// <summary>
        /// Source, user id and optional JSON are always filled in. Reference and IdReference are
        /// set only for a Product or Reseller, with a non-numeric id giving 0. Any other parameter
        /// type keeps the defaults of those two fields.
        /// </summary>
        private AnalyticsEvent CreateAnalyticsEventFromModel(object param, AnalyticsEvent.AnalyticsEventType eventType, String jsonData = null)
        {
            AnalyticsEvent analyticsEvent = new AnalyticsEvent
            {
                EventType = eventType,
                Source = AnalyticsEvent.AnalyticsEventSource.APP,
                IdUserApp = _cacheServices.UserAppId,
                JsonData = jsonData
            };

            if (param is Product)
            {
                analyticsEvent.Reference = AnalyticsEvent.AnalyticsEventReference.PRODUCT;
                analyticsEvent.IdReference = int.TryParse(((Product)param).Id, out int productId) ? productId : 0;
            }
            else if (param is Reseller)
            {
                analyticsEvent.Reference = AnalyticsEvent.AnalyticsEventReference.RESELLER;
                analyticsEvent.IdReference = int.TryParse(((Reseller)param).Id, out int resellerId) ? resellerId : 0;
            }

            return analyticsEvent;
        }

    }
}
