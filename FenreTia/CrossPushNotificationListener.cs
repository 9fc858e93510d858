/*
 * Attaches handlers to the Firebase push plugin's token-refresh, notification-received and
 * notification-opened events, and passes notification payloads to the app's own PushNotification
 * handling. On a token refresh, the new token goes into the cache service and, on Android, into a
 * settings file. If a user is loaded, a background task then patches that user on the server.
 * Received and opened notifications are handed on only while App.CurrentApp is set, and on iOS
 * this also clears the user's badge count on the server and on the icon. Each call to Init adds
 * another set of handlers.
 */
using Xamarin.Forms;
using Plugin.FirebasePushNotification;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using FenreTia.Models;
using FreshMvvm;
using FenreTia.Services;
using Plugin.Settings;
using FenreTia.Helpers;
using Evdelia;

namespace FenreTia
{
    public class CrossPushNotificationListener
    {
        public static void Init()
        {
            /* Token Refresh */

            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                Debug.WriteLine("TUTUTU ===============>OnTokenRefresh CrossPushNotificationListener");

                // The work runs on a background task. The empty catch discards any exception from
                // service resolution or the patch, so a failed update leaves no trace and is not
                // retried.
                Task.Run(async () =>
                {
                    try
                    {
                        //manage token
                        var cacheService = FreshIOC.Container.Resolve<ICacheServices>();
                        cacheService.FcmToken = p.Token;

                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // On Android the token is also written under the key "FcmToken" in the
                            // PushNotificationFile settings file, so it is kept outside the cache
                            // service.
                            CrossSettings.Current.AddOrUpdateValue("FcmToken", p.Token, TUConstants.PushNotificationFile);
                        }

                        // if remote token is changed we should update user token on server
                        var globalDataService = FreshIOC.Container.Resolve<IDataServices>();
                        // With no user loaded, the token is only stored locally and nothing is
                        // sent.
                        if (globalDataService.User != null)
                        {
                            globalDataService.User.FcmToken = p.Token;
                            await FreshIOC.Container.Resolve<IRestServices>().PatchUser(globalDataService.User);
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            };

            /* Data Received*/
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                Debug.WriteLine("TUTUTU ===============>OnNotificationReceived" + (App.CurrentApp == null));
                foreach (var data in p.Data)
                {
                    Debug.WriteLine($"Key: {data.Key}");
                }
                // Without an app instance the payload is only logged and then dropped.
                if (App.CurrentApp != null)
                {
                    HandlePushNotificationForOpenedApp(new PushNotification(p.Data));
                }

            };
            /* Notification Opened */
            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                Debug.WriteLine("TUTUTU ===============>OnNotificationOpened " + (App.CurrentApp == null));
                foreach (var data in p.Data)
                {
                    Debug.WriteLine($"Key: {data.Key}");
                }
                // The action identifier is only logged and does not change how the notification is
                // handled.
                if (!string.IsNullOrEmpty(p.Identifier))
                {
                    Debug.WriteLine($"<================hasActionIdentifier======= " + p.Identifier);
                }
                else
                {
                    Debug.WriteLine("<================NOTasActionIdentifier=======");
                }

                if (App.CurrentApp != null)
                {
                    HandlePushNotificationForOpenedApp(new PushNotification(p.Data));
                }
            };
        }

        /// <summary>
        /// Returns true for every notification.
        /// </summary>
        public bool ShouldShowNotification()
        {
            return true;
        }

        /// <summary>
        /// Shared by the received and opened handlers.
        /// </summary>
        static void HandlePushNotificationForOpenedApp(PushNotification pushNotification)
        {
            var cacheService = FreshIOC.Container.Resolve<ICacheServices>();

            var restService = FreshIOC.Container.Resolve<IRestServices>();
            if (Device.RuntimePlatform == Device.iOS)
            {
                var globalDataService = FreshIOC.Container.Resolve<IDataServices>();
                var appInfo = DependencyService.Get<IAppInfo>();
                var user = globalDataService.User;
                if (user != null)
                {
                    // The counter is zeroed on the local user before the patch, so it stays 0
                    // locally even if the server call fails.
                    user.badgeCounter = 0;
                    Task.Run(async () =>
                    {
                        var result = await restService.PatchUser(user);
                        // The icon badge is cleared only when the server reply carries no Errors.
                        // That call is sent to the main thread because the patch finishes on a
                        // background task.
                        if (result.Errors == null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                appInfo.SetBadgeNumber(0);
                            });
                        }
                    });
                }
            }
            // Runs on every platform straight away, without waiting for the badge patch to finish.
            pushNotification.ManagePushNotification(cacheService);
        }
    }
}
