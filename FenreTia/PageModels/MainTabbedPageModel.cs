/*
 * Keeps the notification list and the notification badge for the tabbed main screen, and supplies
 * commands that switch between its tabs. Init must run first, because it creates the three tab
 * commands. UpdateNotifications fetches notifications on a worker thread and converts the JSON:API
 * result into Notification models. It then sets the badge from their product counters, sorts them
 * newest first and stores one shared collection in both _dataServices.Notifications and
 * Notifications. Subclasses such as NotificationsPageModel inherit the commands, the badge state
 * and the refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using FreshMvvm;
using Evdelia;
using FenreTia.Helpers;
using FenreTia.Models;
using FenreTia.Services;
using Xamarin.Forms;

namespace FenreTia.PageModels
{
    public class MainTabbedPageModel : BasePageModel
    {
        /// <summary>
        /// Assigned only in Init, so this and the other two tab commands are null until Init has
        /// run.
        /// </summary>
        public ICommand OpenNotificationPageCommand
        {
            get;
            protected set;
        }

        public ICommand OpenFindPageCommand
        {
            get;
            protected set;
        }

        public ICommand OpenRatingPageCommand
        {
            get;
            protected set;
        }

        private ObservableCollection<Notification> _notifications;
        public ObservableCollection<Notification> Notifications
        {
            get
            {
                return _notifications;
            }

            set
            {
                _notifications = value;
                RaisePropertyChanged("Notifications");
            }
        }

        /// <summary>
        /// Holds the sum of ProductsCounter from the last successful fetch; BadgeNumber receives it
        /// only when the sum is positive.
        /// </summary>
        private int _notificationBadgeCounter;
        private int _badgeNumber;
        public int BadgeNumber
        {
            get
            {
                return _badgeNumber;
            }

            set
            {
                _badgeNumber = value;
                RaisePropertyChanged("BadgeNumber");
            }
        }

        private bool _badgeLayoutIsVisible;
        public bool BadgeLayoutIsVisible
        {
            get
            {
                return _badgeLayoutIsVisible;
            }

            set
            {
                _badgeLayoutIsVisible = value;
                RaisePropertyChanged("BadgeLayoutIsVisible");
            }
        }

        #region Constructors

        public MainTabbedPageModel(IRestServices restServices, IDataServices dataServices, ICacheServices cacheServices) : base(restServices, dataServices, cacheServices)
        {

        }

        #endregion

        #region Initialize Commands and Properties

        /// <summary>
        /// Calls base.Init before building the commands, so subclasses that call base.Init get the
        /// commands already in place.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            OpenNotificationPageCommand = new Command(() =>
            {
                // The runtime type test makes the command do nothing when this page model already
                // is the target tab's model, for example when it is invoked from
                // NotificationsPageModel.
                if (!(this is NotificationsPageModel))
                {
                    OpenTab(typeof(NotificationsPageModel));
                }
            });

            OpenFindPageCommand = new Command(() =>
            {
                if (!(this is FindPageModel))
                {
                    OpenTab(typeof(FindPageModel));
                }
            });


            OpenRatingPageCommand = new Command(() =>
            {
                if (!(this is ValuationPageModel))
                {
                    OpenTab(typeof(ValuationPageModel));
                }
            });
        }

        #endregion

        #region Update Notifications

        /// <summary>
        /// With silent true, no progress HUD is shown and REST errors are not passed to
        /// HandleRestServiceErrors, which suits background refreshes.
        /// </summary>
        public async Task UpdateNotifications(bool silent = false)
        {
            if (!silent)
            {
                Hud.Instance.ShowProgress("");
            }

            await Task.Run(async () =>
            {
                var restResult = await _restServices.GetNotifications();

                if (!silent)
                {
                    // The HUD is dismissed through the main thread because this code runs inside
                    // Task.Run; it is dismissed before the result is checked, so it closes whether
                    // or not the call failed.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Hud.Instance.Dismiss();
                    });
                }
               
                if (restResult.Errors == null)
                {
                    var notifications = Helpers.JsonApiTransformer.jsonApiToModels<Notification>(restResult);

                    // Reset before summing so repeated refreshes do not add to the previous total.
                    _notificationBadgeCounter = 0;

                    foreach (var notification in notifications)
                    {
                        _notificationBadgeCounter += notification.ProductsCounter;
                    }

                    // For counters 2, 0 and 3 the sum is 5, so the badge is shown with 5. If every
                    // counter is 0, the badge is hidden and BadgeNumber keeps its old value.
                    if (_notificationBadgeCounter > 0)
                    {
                        BadgeLayoutIsVisible = true;
                        BadgeNumber = _notificationBadgeCounter;
                    }
                    else
                    {
                        BadgeLayoutIsVisible = false;
                    }
                  
                    // Orders the list by CreatedAt descending, so a newer notification comes
                    // before an older one. A pair where either date is missing compares as equal.
                    notifications.Sort((x, y) => x.CreatedAt.HasValue && y.CreatedAt.HasValue ? y.CreatedAt.Value.CompareTo(x.CreatedAt.Value) : 0);

                    // Notifications ends up as the same instance as _dataServices.Notifications,
                    // so later edits through either property change the shared list.
                    _dataServices.Notifications = new ObservableCollection<Notification>(notifications);
                    Notifications = _dataServices.Notifications;
                }
                else
                {
                    if (!silent)
                    {
                        HandleRestServiceErrors(restResult.Errors);
                    }
                }
            });
        }

        #endregion

        #region Utils

        /// <summary>
        /// Resolves the navigation service registered under the name "MainTabbedContainer"; the
        /// cast throws InvalidCastException if the registered service is of another type.
        /// </summary>
        TKTabbedNavigationService GetNavigationService()
        {
            return (TKTabbedNavigationService)FreshIOC.Container.Resolve<IFreshNavigationService>("MainTabbedContainer");
        }

        #endregion
    }
}
