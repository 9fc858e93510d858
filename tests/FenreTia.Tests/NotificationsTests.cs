/*
 * Tests of the Notifications tab, the tab bar, push notifications, the hardware back button and
 * the diagnostics copied by a long press. Most tests drive a Device, reading saved searches and
 * the user back from the back end. The last test builds PushNotification objects directly, against
 * in-memory data services registered in FreshIOC. Process-wide objects such as App.CurrentApp,
 * FreshIOC.Container and CrossFirebasePushNotification.Current are read between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenreTia.Models;
using FenreTia.PageModels;
using FenreTia.Pages;
using FenreTia.Services;
using FreshMvvm;
using Newtonsoft.Json.Linq;
using Plugin.FirebasePushNotification;
using Plugin.Geolocator.Abstractions;
using Plugin.Settings;
using Xunit;

namespace FenreTia.Tests
{
	/// <summary>Notifications tab, tab bar, push notifications, back button and long-press diagnostics.</summary>
	public class NotificationsTests
	{
		/// <summary>
		/// Passed as GPS so that the user's city becomes Milano, as in the Find tests.
		/// </summary>
		static readonly Position Milano = new Position(45.4668, 9.1843);

		/// <summary>
		/// Returns the line after the last "Notifiche" line, which is where the tab bar shows its
		/// badge count. If no line reads "Notifiche", LastIndexOf gives -1 and the first line is
		/// returned.
		/// </summary>
		static string TabBadge(Device device)
		{
			var lines = device.Phone.Lines.Select(l => l.Text).ToList();
			return lines[lines.LastIndexOf("Notifiche") + 1];
		}

		static JToken Searches(Device device) => device.Get("notifications?user_app_id=" + device.Cache.UserAppId);

		/// <summary>
		/// Waits for the push alert before answering it, because the alert can appear after the
		/// push command returns.
		/// </summary>
		static void Push(Device device, string push, string answer)
		{
			device.Do("push " + push);
			device.WaitFor(() => device.Phone.Alert != null);
			device.Do("answer " + answer);
		}

		/// <summary>
		/// A depth of 1 means the tab opened as the only page, with no history behind it.
		/// </summary>
		static int NavigationDepth => App.CurrentApp.Navigation.Navigation.NavigationStack.Count;

		[Fact]
		public void TabsOpenWithoutHistoryAndNotificheShowsTheNewProductsOfTheSavedSearches()
		{
			using (var device = new Device())
			{
				device.StartOnFind(o => o.Gps = Milano);
				device.Do("tap Notifiche");
				// With no saved searches, no badge is shown on the Notifications page.
				Assert.False(device.Model<NotificationsPageModel>().BadgeLayoutIsVisible);

				device.Do("tap Cerca");
				foreach (var text in new[] { "iphone", "samsung" })
				{
					device.Do("type " + text);
					device.Do("search");
					device.WaitFor(() => Searches(device).Any(n => (string)n["attributes"]["param_text"] == text));
				}
				device.Do("tap Notifiche");
				// After two saved searches, the tab badge shows their new products, 29 in all.
				device.WaitFor(() => TabBadge(device) == "29");
				device.NoAppErrors();

				// A tab page is opened without history, so back only shows the "press again" toast
				// and the same page stays on top.
				device.Do("tap Vendi");
				Assert.IsType<ValuationPage>(device.Phone.TopPage);
				Assert.Equal(1, NavigationDepth);
				device.Do("back");
				Assert.IsType<ValuationPage>(device.Phone.TopPage);
				Assert.Contains("Toast: Premi nuovamente il tasto back per uscire da FenreTia", device.Phone.Log);

				device.Do("tap Cerca");
				Assert.IsType<FindPage>(device.Phone.TopPage);
				Assert.Equal(1, NavigationDepth);
			}
		}

		[Fact]
		public void SavedSearchOpensFindAndCanBeDeleted()
		{
			using (var device = new Device())
			{
				device.StartOnFind(o => o.Gps = Milano);
				device.Do("type iphone");
				device.Do("search");
				device.WaitFor(() => Searches(device).Any());
				device.Do("tap Notifiche");
				device.WaitFor(() => device.Screen.Contains("IPHONE") && TabBadge(device) == "17");
				Assert.Contains("] Milano", device.Screen);
				// Before the tab bar icon, the saved search shows its 17 new products.
				Assert.Contains("] 17\n", device.Screen.Split("(img tab_notifications)")[0]);

				// Opening a saved search fills Find with its filter and resets the search's
				// counter on the back end. Back returns to Notifications with no badge and no
				// count left.
				device.Do("tap IPHONE");
				var find = device.Model<FindPageModel>();
				Assert.Equal("iphone", find.SearchFilter);
				device.WaitFor(() => find.Products.Count == 17);
				Assert.Equal(0, (int)Searches(device)[0]["attributes"]["products_counter"]);

				device.Do("back");
				Assert.IsType<NotificationsPage>(device.Phone.TopPage);
				Assert.False(device.Model<NotificationsPageModel>().BadgeLayoutIsVisible);
				Assert.DoesNotContain("] 17\n", device.Screen);

				// The push switch on this page also saves to the user. With the back end
				// unavailable, a toggle fails and the switch returns to OFF.
				device.Do("toggle");
				device.WaitFor(() => (bool)device.User["new_prod_notification"] == false);
				device.Unavailable();
				device.Do("toggle");
				device.WaitFor(() => device.Phone.Alert?.Title == "Errore");
				Assert.Contains("(interruttore OFF)", device.Do("answer Ok"));
				device.Unavailable(false);
				device.Do("toggle");
				device.WaitFor(() => (bool)device.User["new_prod_notification"]);

				// Deletion needs confirmation: "Annulla" keeps the search, while "Elimina" removes
				// it from the screen and from the back end.
				device.Do("tap delete");
				Assert.Equal("Eliminazione ricerca attiva", device.Phone.Alert.Title);
				device.Do("answer Annulla");
				Assert.Contains("IPHONE", device.Screen);
				device.Do("tap delete");
				device.Do("answer Elimina");
				device.WaitFor(() => !device.Screen.Contains("IPHONE"));
				Assert.Empty(Searches(device));
				device.NoAppErrors();
			}
		}

		/// <summary>
		/// A refreshed token must differ from the first one and appear on the back-end user, in the
		/// cache and in the push settings file.
		/// </summary>
		[Fact]
		public void RefreshedPushTokenIsCachedStoredAndSavedOnTheUser()
		{
			using (var device = new Device())
			{
				device.StartOnFind();
				var first = device.Cache.FcmToken;
				device.Do("push token");
				var token = CrossFirebasePushNotification.Current.Token;
				Assert.NotEqual(first, token);
				device.WaitFor(() => (string)device.User["fcm_token"] == token);
				Assert.Equal(token, device.Cache.FcmToken);
				Assert.Equal(token, CrossSettings.Current.GetValueOrDefault("FcmToken", "", "PushNotificationFile"));
			}
		}

		[Fact]
		public void PushWhileRunningLeadsToItsDestination()
		{
			using (var device = new Device())
			{
				var phone = device.StartOnFind();
				device.Do("push received title=Avviso message=Ciao type=none");
				// An alert with type none has only a cancel button, "Ok", and no accept button.
				Assert.Equal(("Avviso", "Ciao", null, "Ok"), (phone.Alert.Title, phone.Alert.Message, phone.Alert.Accept, phone.Alert.Cancel));
				device.Do("answer Ok");

				// A received section push that is cancelled stays on Find, while "Vai" opens the
				// section, whether the push was received or opened.
				Push(device, "received type=section section=valuation", "Annulla");
				Assert.IsType<FindPage>(phone.TopPage);
				Push(device, "opened type=section section=valuation", "Vai");
				Assert.IsType<ValuationPage>(phone.TopPage);
				Push(device, "received type=section section=notifications", "Vai");
				Assert.IsType<NotificationsPage>(phone.TopPage);
				Push(device, "received type=section section=search", "Vai");
				Assert.IsType<FindPage>(phone.TopPage);

				Push(device, "received type=uri uri=https://www.fenretia.example/offerte", "Visualizza");
				Assert.Contains("(pagina web https://www.fenretia.example/offerte)", device.Screen);
				device.Do("back");
				// A destination that is not a valid URI opens nothing and leaves Find on top.
				Push(device, "opened type=uri uri=offerte", "Visualizza");
				Assert.IsType<FindPage>(phone.TopPage);
			}
		}

		[Fact]
		public void OlderPushOpensItsSearchOrTheNotifications()
		{
			using (var device = new Device())
			{
				var phone = device.StartOnFind();
				// A key-based push for a single search opens Find with the search text from its
				// arguments and marks it as shown from a notification. The "multiple" key opens
				// the Notifications page instead.
				Push(device, "opened key=new_products_single args=3,iphone", "Visualizza");
				Assert.Equal("iphone", device.Model<FindPageModel>().SearchFilter);
				Assert.True(device.Model<FindPageModel>().ShownFromNotification);

				Push(device, "received key=new_products_multiple args=3", "Visualizza");
				Assert.IsType<NotificationsPage>(phone.TopPage);
			}
		}

		/// <summary>
		/// A push stored before the start is shown once the app is running. Coming back to Find
		/// later must not show it again.
		/// </summary>
		[Fact]
		public void PushOpenedBeforeTheStartIsHandledOnceWhenFindAppears()
		{
			using (var device = new Device())
			{
				var phone = device.Start(o => o.StoredPush = "title=Valuta message=Scopri type=section section=valuation");
				device.WaitFor(() => phone.Alert != null);
				Assert.Equal("Valuta", phone.Alert.Title);
				device.Do("answer Vai");
				Assert.IsType<ValuationPage>(phone.TopPage);
				device.Do("tap Cerca");
				Assert.IsType<FindPage>(phone.TopPage);
				Assert.Null(phone.Alert);
			}
		}

		[Fact]
		public void BackOnATabLeavesOnlyWhenPressedAgainWithinTwoSeconds()
		{
			using (var device = new Device())
			{
				var phone = device.StartOnFind();
				device.Do("back");
				// The wait of 2.5 seconds is longer than the two-second window, so the second back
				// shows the toast again. Only a third back, inside the window, closes the app.
				device.Do("wait 2500");
				device.Do("back");
				Assert.Equal(2, phone.Log.Count(l => l == "Toast: Premi nuovamente il tasto back per uscire da FenreTia"));
				Assert.False(phone.AppClosed);
				device.Do("back");
				Assert.True(phone.AppClosed);
			}
		}

		[Fact]
		public void LongPressOnTheHelpIconCopiesTheDiagnostics()
		{
			using (var device = new Device())
			{
				var phone = device.StartOnFind();
				// With the installation five days and one hour ago, the copied text reports 5
				// days.
				device.Cache.InstallationDate = DateTime.Now.AddDays(-5).AddHours(-1);
				device.Cache.TimesThatChooseCityAdviceWasShown = 2;
				device.Do("longpress icon_quest");
				Assert.Contains("Appunti: User app id: " + device.Cache.UserAppId + "\nFcmToken: " + device.Cache.FcmToken
					+ "\nTimesThatChooseCityAdviceWasShown: 2\nTimeSpan.Days: 5", phone.Log);
				Assert.Contains("Toast: :+1:", phone.Log);
			}
		}

		[Fact]
		public void PushPayloadPrefersTheProductsToTheDestination()
		{
			// Registering in-memory data services lets the test read the product ids the payload
			// stores.
			FreshIOC.Container.Register<IDataServices>(new MemorySingletonDataServices());
			var push = new PushNotification(new Dictionary<string, object>
			{
				["notification"] = "{\"title\":\"T\",\"title_loc_args\":[],\"body_loc_key\":\"k\",\"body_loc_args\":[\"a\"]}",
				["message"] = "M",
				["custom"] = "{\"products_ids\":[\"5\"],\"destination\":{\"type\":\"uri\",\"uri\":\"https://x.it\"}}"
			});
			// The products in the custom data are stored in the data services, and the destination
			// is then not read, so destinationType stays null. The title and the body key and
			// arguments come from the notification JSON, and the body comes from "message".
			Assert.Equal(("T", "M", "k", "a", null), (push.Title, push.Body, push.BodyKey, push.BodyArgs.Single(), push.destinationType));
			Assert.Equal(new[] { "5" }, FreshIOC.Container.Resolve<IDataServices>().ProductsIds);

			push = new PushNotification(new Dictionary<string, object> { ["notification"] = "{\"title\":\"P\"}", ["message"] = "N", ["custom"] = "{\"destination\":{\"type\":\"none\"}}" });
			// Without products, the destination type is read. Since there are no body_loc_args,
			// BodyArgs stays null.
			Assert.Equal(("P", "N", null, "none"), (push.Title, push.Body, push.BodyArgs, push.destinationType));

			// A payload with only custom data leaves ProductsIds null and does not replace the ids
			// stored by the first push.
			push = new PushNotification(new Dictionary<string, object> { ["custom"] = "{\"products_ids\":[\"6\"]}" });
			Assert.Null(push.ProductsIds);
			Assert.Equal(new[] { "5" }, FreshIOC.Container.Resolve<IDataServices>().ProductsIds);
		}
	}
}
