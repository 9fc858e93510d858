/*
 * Runs the startup sequence behind the splash screen: on first appearance it checks the app
 * version through Verscker, then resolves or creates the server-side user, and finally navigates
 * to the main tabbed container, loading nearby resellers first when none are held yet. Verscker
 * reports one of three outcomes through commands; the suggested-update and no-update outcomes
 * continue into ShowNextPage, while the required-update outcome stops on the splash and opens the
 * store. ShowNextPage feeds ShowEffectiveNextPage, which always ends in GoToDashboard unless a
 * reseller-loading task is already tracked. The newUserWorkflow flag, set during user resolution,
 * decides whether GoToDashboard registers for push notifications.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using FreshMvvm;
using FenreTia.Helpers;
using FenreTia.Models;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms.Internals;
using Evdelia;
using FenreTia.Services;

namespace FenreTia.PageModels
{
    public class SplashPageModel : BasePageModel
    {
		private IVersckerService _versckerServices;
        private bool _isLoading;
        private string _version;
        /// <summary>
        /// ViewIsAppearing fires on every appearance, so this flag limits the version check to the
        /// first one; later appearances go straight to navigation.
        /// </summary>
        private bool checkVersionAlreadyDone;
        /// <summary>
        /// Set by ShowNextPage when a user is created or when an existing user has no FCM token but
        /// wants notifications; read by GoToDashboard to trigger push registration.
        /// </summary>
        private bool newUserWorkflow;

        public IVersckerService VersckerServices
		{
			get { return _versckerServices; }
			set { _versckerServices = value; RaisePropertyChanged(); }
		}

        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged(); }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Tracks the reseller-loading task started by ShowEffectiveNextPage; its count is checked
        /// there to keep a second loading task from starting.
        /// </summary>
        private List<CancellationTokenSource> _locationPermissionCancellationTokenTasks = new List<CancellationTokenSource>();

        public SplashPageModel(IRestServices restServices, IDataServices dataServices, ICacheServices cacheServices, IVersckerService versckerService) : base(restServices, dataServices, cacheServices)
        {
			_versckerServices = versckerService;
            // The loader starts visible and is only hidden here on the required-update path, where
            // the page stays on screen.
            _isLoading = true;
            _version = string.Empty;
        }

		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);

            if(checkVersionAlreadyDone)
            {
                ShowEffectiveNextPage();
                return;
            }

            checkVersionAlreadyDone = true;

            var appInfo = DependencyService.Get<IAppInfo>();

            this.Version = "v. " + appInfo.AppVersion();

            // The check needs the app id and current version to compare against what the version
            // service reports.
            var verscker = new Verscker(appInfo.AppId(), appInfo.AppVersion(), _versckerServices);
                
            // The alert is only queued on the main thread, so ShowNextPage runs without waiting
            // for the user's answer; navigation proceeds whether the user picks update or ignore.
            verscker.UpdateSuggestedCommand = new Command<VersckerVersion>(async (obj) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var update = await CoreMethods.DisplayAlert("Nuova versione", "È stata rilasciata un nuova versione dell'app. Ti consigliamo di aggiornarla.", "Aggiorna", "Ignora");

                    if (update)
                    {
                        openAppStore();
                    }
                });

                await ShowNextPage();
            });

            // Unlike the other outcomes this never calls ShowNextPage, so the user stays on the
            // splash page once the store opens.
            verscker.UpdateRequiredCommand = new Command<VersckerVersion>((obj) =>
            {
                Device.BeginInvokeOnMainThread(async () => {
                    var message = "È stato rilasciato un aggiornamento critico dell'app. Esegui l'aggiornamento per continuarne l'utilizzo.";

                    await CoreMethods.DisplayAlert("Nuova versione", message, "Ok");

                    // hide loader
                    IsLoading = false;

                    openAppStore();
                });
            });

            verscker.NoUpdateCommand = new Command<VersckerVersion>(async (obj) =>
            {
                await ShowNextPage();
            });

            // The check runs off the UI thread; its commands marshal UI work back with
            // BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                await verscker.Check();
            });

        }
        
        protected async Task ShowNextPage()
        {
            var userAlreadyExists = false;

            // With no cached user id there is nothing to fetch, and the code falls through to
            // creating a new user.
            if (!string.IsNullOrEmpty(_cacheServices.UserAppId))
            {
                var userResponse = await _restServices.GetUser();

                if (userResponse.Errors == null)
                {
                    var user = JsonApiTransformer.jsonApiToModel<User>(userResponse);

                    _dataServices.User = user;
                    _cacheServices.UserAppId = user.Id;
                    _cacheServices.UserCity = user.City;

                    // A user with no FCM token who still has product notifications enabled is
                    // treated like a new user so that push registration happens.
                    if (string.IsNullOrEmpty(user.FcmToken) && user.NewProdNotification)
                    {
                        newUserWorkflow = true;
                    }
                    // The locally held user takes the device's cached FCM token, replacing
                    // whatever the server returned.
                    _dataServices.User.FcmToken = _cacheServices.FcmToken;

                    ResetBadgeNumber();
                    userAlreadyExists = true;
                }
                else if (userResponse.Errors[0].Code == ((int)ApiErrorCodes.Unauthorized).ToString() || userResponse.Errors[0].Code == ((int)ApiErrorCodes.UserNotFound).ToString())
                {
                    _cacheServices.EmptyCache();
                }
                else if (userResponse.Errors[0].Code == ((int)ApiErrorCodes.Unknown).ToString() || userResponse.Errors[0].Code == ((int)ApiErrorCodes.NetworkUnreachable).ToString())
                {
                    ShowEffectiveNextPage(false);
                    return;
                }
                else
                {
                    // Any other error code is treated as if the user exists, letting the app
                    // continue with the cached data.
                    userAlreadyExists = true;
                }
            }

            if (userAlreadyExists)
            {
                ShowEffectiveNextPage();
                return;
            }

            // A new user starts with product notifications on and the cached FCM token.
            var newUser = new User();
            newUser.NewProdNotification = true;
            newUser.FcmToken = _cacheServices.FcmToken;

            var postResponse = await _restServices.PostUser(newUser);

            if (postResponse.Errors != null)
            {
                // The true argument is passed on to HandleRestServiceErrors; nothing further
                // happens here after the errors are handled.
                HandleRestServiceErrors(postResponse.Errors, true);
                return;
            }

            var createdUser = JsonApiTransformer.jsonApiToModel<User>(postResponse);

            if (createdUser != null)
            {
                _dataServices.User = createdUser;
                _cacheServices.UserAppId = createdUser.Id;
                _cacheServices.UserCity = createdUser.City;
                _dataServices.User.FcmToken = _cacheServices.FcmToken;
                newUserWorkflow = true;
                ShowEffectiveNextPage();
                return;
            }

            // Reached only when creation returned no errors but the response produced no user.
            await CoreMethods.DisplayAlert("Errore", "Si è verificato un'errore. Prova a spegnere e riaccendere FenreTia, grazie.", "Ok");
        }

        private void openAppStore()
        {
            // Fallback website for platforms other than iOS and Android.
            var uri = new Uri("http://www.usedgoods-finder.example");

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    uri = new Uri("https://itunes.apple.com/it/app/APP_NAME/idAPP_STORE_ID");
                    break;
                case Device.Android:
                    uri = new Uri("https://play.google.com/store/apps/details?id=APP_PACKAGE_ID");
                    break;
            }
            Device.OpenUri(uri);
        }

        /// <summary>
        /// <param name="loadingResellers">Controlla se caricare o meno i rivenditori associati all'utente corrente.</param> 
        /// </summary>
        private void ShowEffectiveNextPage(bool loadingResellers = true)
        {
            // Reaching this point marks the tutorial as seen.
            CacheServices.TutorialAlreadySeen = true;

            if (loadingResellers == true)
            {
                // Resellers are loaded only when none are held, for instance on a first launch;
                // otherwise navigation is immediate.
                if (_dataServices == null || _dataServices.NearbyResellers == null || _dataServices.NearbyResellers.Count == 0)
                {
                    var cts = new CancellationTokenSource();

                    // se esiste già un task che comprende il caricamento dei rivenditori attendo che finisca e non lo sovrascrivo
                    if (_locationPermissionCancellationTokenTasks.Count == 1)
                    {
                        // With one task already tracked, its token is cancelled and no new task is
                        // started, so the running task keeps ownership of navigation.
                        _locationPermissionCancellationTokenTasks.ForEach(cancellationToken => {
                            // cancello il task in corso
                            cancellationToken.Cancel();
                        });
                        return;
                    }
                    // altrimenti lo appendo alla lista

                    _locationPermissionCancellationTokenTasks.Add(cts);

                    var nextPageTask = Task.Run(async () =>
                    {
                        var position = await RequestUserPosition(false);

                        await RequestResellersNearPosition(position);

                        // The nearest-city lookup runs only once overall, only for a user with no
                        // city, and only when a position was obtained.
                        if (!CacheServices.CityAlreadyAutomaticallyChanged && _dataServices.User != null && _dataServices.User.City == null && position != null)
                        {
                            var restResponse = await _restServices.NearestCity(position.Latitude, position.Longitude);

                            if (restResponse.Errors == null)
                            {
                                var city = JsonApiTransformer.jsonApiToModel<City>(restResponse);

                                // Only a nearest city named "Milano" is applied automatically; any
                                // other result leaves the user's city unset.
                                if (city != null && city.Name == "Milano")
                                {
                                    // The city is marked as changed only when the server update
                                    // succeeds, but the dashboard opens either way.
                                    UpdateCityForUserOnServer(city, (result) =>
                                    {
                                        if (result)
                                        {
                                            CacheServices.CityAlreadyAutomaticallyChanged = true;
                                        }
                                        GoToDashboard();
                                    }, true);
                                }
                                else
                                {
                                    GoToDashboard();
                                }
                            }
                            else
                            {
                                GoToDashboard();
                            }
                        }
                        else
                        {
                            GoToDashboard();
                        }
                    }, cts.Token);

                    return;
                }
            }

            GoToDashboard();
        }

        private void GoToDashboard()
        {
            // Navigation must run on the main thread because callers reach this from background
            // tasks.
            Device.BeginInvokeOnMainThread(() =>
            {
                CoreMethods.SwitchOutRootNavigation("MainTabbedContainer");
                App.CurrentApp.Navigation.BarTextColor = Color.White;

                if (newUserWorkflow)
                {
                    // new user has enough time to tap "Agree" button or skip notification alert
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.RegisterForPushNotifications();
                    });

                    // set switch to Agree button state, after Fcm token has been retrieved
                    _pushNotificationSwitchIsActive = _dataServices.User.NewProdNotification;
                    RaisePropertyChanged("PushNotificationSwitchIsActive");
                }
            });
        }
    }
}
