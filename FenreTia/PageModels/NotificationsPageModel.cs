/*
 * Drives the notifications tab. It shows the cached shared notification list and refreshes it
 * silently each time the view appears. Tapping a notification opens the find page with that
 * notification as data. Deleting asks for confirmation, calls the REST delete and, on success,
 * removes the item from the shared collection on the main thread. The top bar's right button
 * places and shows the tutorial overlay below the notification switch.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using FreshMvvm;
using Evdelia;
using FenreTia.Models;
using FenreTia.Helpers;
using FenreTia.Services;

namespace FenreTia.PageModels
{
    public class NotificationsPageModel : MainTabbedPageModel
    {
        private string _city;
        public string City
        {
            get
            {
                return _city;
            }
            set
            {
                _city = value;
                RaisePropertyChanged("City");
            }
        }

        private ICommand _notificationCellTap;
        public ICommand NotificationCellTap
        {
            get
            {
                return _notificationCellTap;
            }

            set
            {
                _notificationCellTap = value;
                RaisePropertyChanged("NotificationCellTap");
            }
        }

        private ICommand _notificationDeleteTap;
        public ICommand NotificationDeleteTap
        {
            get
            {
                return _notificationDeleteTap;
            }

            set
            {
                _notificationDeleteTap = value;
                RaisePropertyChanged("NotificationDeleteTap");
            }
        }

        #region Constructors

        public NotificationsPageModel(IRestServices restServices, IDataServices dataServices, ICacheServices cacheServices) : base(restServices, dataServices, cacheServices)
        {
            // Taps carrying anything other than a Notification are ignored. Otherwise
            // FindPageModel is pushed with the notification as its init data.
            NotificationCellTap = new Command(async param =>
            {
                var notification = param as Notification;
                if (notification != null)
                {
                    await CoreMethods.PushPageModel<FindPageModel>(notification, false);
                }
            });

            NotificationDeleteTap = new Command(async param =>
            {
                var notification = param as Notification;
                if (notification != null)
                {
                    // Only a confirmed alert proceeds. Cancelling leaves the list and the server
                    // untouched.
                    bool result = await CoreMethods.DisplayAlert("Eliminazione ricerca attiva", "Sei sicuro di voler eliminare la ricerca attiva \"" + notification.SearchFilter.ToUpper() + "\"?", "Elimina", "Annulla");

                    if (result)
                    {
                        Hud.Instance.ShowProgress("");

                        await Task.Run(async () =>
                        {
                            var restResult = await _restServices.DeleteNotification(notification);

                            // Runs on the main thread because the REST call was awaited inside
                            // Task.Run; the HUD closes before success or failure is checked.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Hud.Instance.Dismiss();
                            });

                            if (restResult.Errors == null)
                            {
                                // Removal is marshalled to the main thread because the collection
                                // is bound to the UI. As Notifications shares its instance with
                                // _dataServices.Notifications, the item also disappears from the
                                // cached list.
                                Device.BeginInvokeOnMainThread(() => Notifications.Remove(notification));
                            }
                            else
                            {
                                HandleRestServiceErrors(restResult.Errors);
                            }
                        });
                    }
                }
            });

            TopBarRightTap = new Command(() =>
            {
                // The overlay is placed at the bottom edge of NotificationSwitchLayout. For Y 40
                // and Height 60 it is positioned at 100.
                var tip = (CurrentPage as Pages.NotificationsPage).NotificationSwitchLayout;
                (CurrentPage as Pages.NotificationsPage).updateTutorialOverlayPosition(tip.Y + tip.Height);

                ShowOverlayTutorial(true, true);
            });
        }

        #endregion

        #region Initialize Commands and Properties
        		
        /// <summary>
        /// base.Init runs first, so the inherited tab commands exist before the title and the
        /// notification list are set.
        /// </summary>
        public override void Init (object initData)
        {
            base.Init (initData);

            TopBarTitle = "Notifiche";
            TopBarImageVisibile = false;

            City = _cacheServices.UserCity;

            // Shows the list already held in _dataServices without a network call; the refresh
            // happens in ViewIsAppearing.
            Notifications = _dataServices.Notifications;
        }
        
        #endregion

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // The silent refresh is started without being awaited, so the page appears at once
            // with the cached list, and refresh errors are not reported.
            Task.Run(async () =>
            {
                await UpdateNotifications(true);
            });
        }

    }
}
