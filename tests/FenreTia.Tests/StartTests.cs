/*
 * Drives app start through the Device harness. Each test starts a fresh Device, sets start options
 * such as app version or GPS position, and then checks the rendered screen text, the top page,
 * alerts, the phone log, the cache and the user stored on the server. Start returns a phone whose
 * TopPage, Alert and Log belong to that run; StartOnFind is used where the app must already be on
 * the find page. Server state is switched with Unavailable and StopServer. Outcomes that arrive
 * asynchronously are awaited with WaitFor rather than asserted right after starting.
 */
using System.Linq;
using FenreTia.PageModels;
using FenreTia.Pages;
using FenreTia.Resources;
using FenreTia.Services;
using FreshMvvm;
using Plugin.FirebasePushNotification;
using Plugin.Geolocator.Abstractions;
using Xunit;

namespace FenreTia.Tests
{
	/// <summary>Start and splash: version check, user, city by position, dashboard.</summary>
	public class StartTests
	{
		[Fact]
		public void NewUserReachesFindAndIsRememberedWithItsPushToken()
		{
			// Each Device sits in a using block, so it is disposed when the test ends, even if an
			// assertion fails.
			using (var device = new Device())
			{
				device.StartOnFind();
				Assert.Contains("=== FindPage ===", device.Screen);
				// With no city set, the find page shows its full list, first row of 40, together
				// with the prompt to choose a city.
				Assert.Contains("riga 1 di 40", device.Screen);
				Assert.Contains("Scegli la tua città", device.Screen);
				var userId = device.Cache.UserAppId;
				// The push token reaches the server user asynchronously, so the test polls until
				// the user's fcm_token field matches the token the push plugin reports.
				device.WaitFor(() => (string)device.User["fcm_token"] == CrossFirebasePushNotification.Current.Token);

				// A second start on the same Device must reuse the cached user id rather than
				// create another user.
				device.StartOnFind();
				Assert.Equal(userId, device.Cache.UserAppId);
			}
		}

		[Fact]
		public void SuggestedUpdateOpensTheStoreAndGoesOn()
		{
			using (var device = new Device())
			{
				// App version 1.2.0 leads to the optional update alert titled Nuova versione; its
				// two answers are tried in turn below.
				var phone = device.Start(o => o.AppVersion = "1.2.0");
				device.WaitFor(() => phone.Alert != null);
				Assert.Equal("Nuova versione", phone.Alert.Title);
				// Answering Aggiorna opens the store page, logged as an Aperto entry, and start
				// still goes on to the find page.
				device.Do("answer Aggiorna");
				Assert.Contains("Aperto: https://play.google.com/store/apps/details?id=APP_PACKAGE_ID", phone.Log);
				device.WaitFor(() => phone.TopPage is FindPage);

				// The second start shows the alert again; answering Ignora must reach the find
				// page with no store link in this phone's log.
				phone = device.Start(o => o.AppVersion = "1.2.0");
				device.Do("answer Ignora");
				device.WaitFor(() => phone.TopPage is FindPage);
				Assert.DoesNotContain(phone.Log, l => l.StartsWith("Aperto: https://play.google.com"));
			}
		}

		[Fact]
		public void RequiredUpdateStopsOnTheSplash()
		{
			using (var device = new Device())
			{
				// Version 1.0.0 gives the required update alert. After Ok the app stays on the
				// splash page with loading stopped, its version label shown and the store opened.
				var phone = device.Start(o => o.AppVersion = "1.0.0");
				device.WaitFor(() => phone.Alert != null);
				Assert.Contains("aggiornamento critico", phone.Alert.Message);
				device.Do("answer Ok");
				Assert.IsType<SplashPage>(phone.TopPage);
				Assert.False(device.Model<SplashPageModel>().IsLoading);
				Assert.Contains("v. 1.0.0", device.Screen);
				Assert.Contains("Aperto: https://play.google.com/store/apps/details?id=APP_PACKAGE_ID", phone.Log);
				// No user is created while the update is required, so the cached user id stays
				// empty.
				Assert.Equal("", device.Cache.UserAppId);
			}
		}

		[Fact]
		public void CachedUserUnknownToTheServerIsReplacedByANewOne()
		{
			using (var device = new Device())
			{
				// A cached id the server does not know, plus a nonzero advice counter, must both
				// be replaced on start: a new id is stored and the counter goes back to 0.
				device.Cache.UserAppId = "999";
				device.Cache.TimesThatChooseCityAdviceWasShown = 3;
				device.StartOnFind();
				Assert.NotEqual("999", device.Cache.UserAppId);
				Assert.Equal(0, device.Cache.TimesThatChooseCityAdviceWasShown);
				Assert.NotNull(device.User);
			}
		}

		[Fact]
		public void ServerDownOrUnavailableGoesToTheDashboardWithoutResellers()
		{
			using (var device = new Device())
			{
				device.StartOnFind();
				// After one successful start, Unavailable makes a returning start land on the find
				// page with the unavailable message on screen and no alert.
				device.Unavailable();
				var phoneWhileUnavailable = device.Start();
				device.WaitFor(() => phoneWhileUnavailable.TopPage is FindPage && device.Screen.Contains(AppResources.ApiServicesNotAvailableExceptionMessage));
				Assert.Null(phoneWhileUnavailable.Alert);
				// With the server stopped, the find page shows the generic error as its empty-list
				// message and the shared data service holds no resellers; the toggle still
				// completes, with the hud gone and the switch shown off.
				device.StopServer();
				var phone = device.Start(o => o.Gps = new Position(45.47, 9.18));
				device.WaitFor(() => phone.TopPage is FindPage && device.Model<FindPageModel>().EmptyListMessageIsVisible);
				Assert.Equal(AppResources.GenericExceptionMessage, device.Model<FindPageModel>().EmptyListMessage);
				Assert.Empty(FreshIOC.Container.Resolve<IDataServices>().NearbyResellers);
				Assert.Null(phone.Alert);
				device.Do("toggle");
				device.WaitFor(() => phone.Hud == null && device.Screen.Contains("(interruttore OFF)"));
			}
			using (var device = new Device())
			{
				device.Unavailable();
				var phone = device.Start();
				device.WaitFor(() => phone.Alert?.Title == "Errore");
				Assert.Contains("codice 100", phone.Alert.Message);
			}
		}

		[Fact]
		public void PositionNearMilanoChoosesMilanoAndLoadsTheNearestResellers()
		{
			using (var device = new Device())
			{
				// A position near Milano picks that city, which is cached and saved on the server
				// user, and the nearest reseller comes first in the shared data service.
				device.StartOnFind(o => o.Gps = new Position(45.4668, 9.1843));
				device.WaitFor(() => device.Cache.UserCity == "Milano");
				Assert.Equal("Milano", (string)device.User["city"]);
				Assert.Equal("TelefoniaPiù", FreshIOC.Container.Resolve<IDataServices>().NearbyResellers.First().Sign);
			}
			using (var device = new Device())
			{
				// A position in Roma still fills the nearby resellers, but no city is set; the ??
				// treats a null and an empty cached city alike.
				device.StartOnFind(o => o.Gps = new Position(41.9, 12.5));
				Assert.Equal("Ricondizionati Roma", FreshIOC.Container.Resolve<IDataServices>().NearbyResellers.First().Sign);
				Assert.Equal("", device.Cache.UserCity ?? "");
				Assert.Contains("Scegli la tua città", device.Screen);
			}
		}
	}
}
