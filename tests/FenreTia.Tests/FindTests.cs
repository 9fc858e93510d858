using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FenreTia.Helpers;
using FenreTia.Helpers.Extensions;
using FenreTia.Models;
using FenreTia.PageModels;
using FenreTia.Pages;
using FenreTia.Resources;
using Plugin.Geolocator.Abstractions;
using Xunit;

namespace FenreTia.Tests
{
	/// <summary>Find tab, City page and product actions: list, search, sort, paging, city, advice, push switch, contacts.</summary>
	public class FindTests
	{
		/// <summary>
		/// Read again from the local clock on each access, so a test that runs across a
		/// working-hours boundary can compare against a different value than the app used.
		/// </summary>
		static bool Working => DateTime.Now.IsInWorkingDateTime();

		/// <summary>
		/// The GPS position alone makes the app pick Milano; the wait ends only once the cache
		/// holds that city and the list shows its first row of 40.
		/// </summary>
		static void StartInMilano(Device device)
		{
			device.StartOnFind(o => o.Gps = new Position(45.4668, 9.1843));
			device.WaitFor(() => device.Cache.UserCity == "Milano" && device.Screen.Contains("riga 1 di 40"));
		}

		/// <summary>
		/// Screen is read again after the wait, so the returned text is the screen that already
		/// contains the expected text. If the text never appears, WaitFor fails the test and dumps
		/// the screen.
		/// </summary>
		static string Shows(Device device, string command, string text)
		{
			device.Do(command);
			device.WaitFor(() => device.Screen.Contains(text));
			return device.Screen;
		}

		/// <summary>
		/// Piece 0 of the split is the text above the first row separator, so row 1 is the first
		/// product. The leading "[n] " element numbers are then removed from each line. A row
		/// number past the end gives an empty list. For example, Row(screen, 2) returns the lines
		/// between the second and third separators.
		/// </summary>
		static List<string> Row(string screen, int row) => Regex.Split(screen, @"\[\d+\] --- riga \d+ di \d+ ---").Skip(row).Take(1)
			.SelectMany(r => r.Split('\n')).Select(l => Regex.Replace(l, @"^\[\d+\] ", "").Trim()).ToList();

		/// <summary>
		/// Keeps the six action labels in screen order, together with any "(disabilitato)" suffix,
		/// so a single sequence check covers both order and enabled state.
		/// </summary>
		static IEnumerable<string> Buttons(List<string> row) => row.Where(l => Regex.IsMatch(l, "^(Chiama|Mappa|Messenger|Mail|Whatsapp|Share)"));

		/// <summary>
		/// Ids are taken from the page model and not from the screen, so rows that were scrolled
		/// off still count.
		/// </summary>
		static List<string> Ids(Device device) => device.Model<FindPageModel>().Products.Select(p => p.Id).ToList();

		/// <summary>
		/// Row lines are checked after skipping each row's first line. The contact icons shown
		/// inside rows depend on the hour, but the expanded buttons of rows 2 and 4 do not.
		/// </summary>
		[Fact]
		public void FindListsTheCityProductsWithResellerAndContacts()
		{
			using (var device = new Device())
			{
				StartInMilano(device);
				var screen = device.Screen;
				Assert.Contains("[2] Milano", screen);
				var first = Row(screen, 1);
				Assert.Equal(new[] { "APPLE IPHONE 11 PRO", "136 €" }, first.Skip(1).Take(2));
				Assert.Contains("Venduto da:", first);
				Assert.Contains("(img https://media.fenretia.example/loghi/1.png)", first);
				Assert.Contains("Milano (MI)", first);
				Assert.Contains("Ricondizionato, caricabatterie incluso.", first);
				Assert.Equal(Working, first.Contains("(img call_big)"));
				Assert.Equal(Working, Row(screen, 2).Contains("(img whatsapp_std)"));
				Assert.Equal(Working, Row(screen, 3).Contains("(img messenger_big)"));
				// The fourth product has neither the first product's description nor any large
				// contact icon or the standard WhatsApp icon.
				Assert.DoesNotContain(Row(screen, 4), l => l.StartsWith("Ottime condizioni") || l.EndsWith("_big)") || l == "(img whatsapp_std)");

				device.Do("tap back_circle#2");
				screen = device.Do("tap back_circle#4");
				Assert.Equal(new[] { "Chiama (disabilitato)", "Mappa", "Messenger", "Mail", "Whatsapp", "Share" }, Buttons(Row(screen, 2)));
				Assert.Equal(new[] { "Chiama", "Mappa (disabilitato)", "Messenger (disabilitato)", "Mail", "Whatsapp (disabilitato)", "Share" }, Buttons(Row(screen, 4)));
			}
		}

		/// <summary>
		/// Typing "iphone" and searching both filters the list and stores the search on the back
		/// end with the number of matches found. Single() also checks that running the same search
		/// again does not create a second record, only resets its counter to zero.
		/// </summary>
		[Fact]
		public void SearchListsMatchesSavesTheSearchAndClearingListsAllAgain()
		{
			using (var device = new Device())
			{
				StartInMilano(device);
				var model = device.Model<FindPageModel>();
				device.Do("type iphone");
				Shows(device, "search", "riga 1 di 17 ---");
				var saved = device.Get("notifications?user_app_id=" + device.Cache.UserAppId).Single()["attributes"];
				Assert.Equal("iphone", (string)saved["param_text"]);
				Assert.Equal(17, (int)saved["products_counter"]);
				device.Do("search");
				device.WaitFor(() => (int)device.Get("notifications?user_app_id=" + device.Cache.UserAppId).Single()["attributes"]["products_counter"] == 0);

				Shows(device, "clear", "riga 1 di 40 ---");
				device.Do("type galaxy s9");
				// Two matches. The first row has no line ending in "€", so no price is shown for
				// it.
				var screen = Shows(device, "search", "riga 2 di 2 ---");
				Assert.Equal(new[] { "18", "41" }, Ids(device));
				Assert.DoesNotContain(Row(screen, 1), l => l.EndsWith("€"));
				Assert.Contains("416 €", Row(screen, 2));
				device.Do("type nokia");
				device.Do("search");
				device.WaitFor(() => model.EmptyListMessageIsVisible);
				// The empty-list message ends with the user's city name.
				Assert.Equal(AppResources.EmptyListMessage + "Milano", model.EmptyListMessage);
			}
		}

		/// <summary>
		/// Without a GPS position there is no city, so the empty-list message ends with the "all
		/// cities" text. With the back end answering 503, both refresh and search show the service
		/// message, and IsRefreshing is cleared afterwards.
		/// </summary>
		[Fact]
		public void NothingFoundAndServerErrorsShowTheirMessages()
		{
			using (var device = new Device())
			{
				device.StartOnFind();
				var model = device.Model<FindPageModel>();
				device.Do("type nokia");
				device.Do("search");
				device.WaitFor(() => model.EmptyListMessageIsVisible);
				Assert.Equal(AppResources.EmptyListMessage + AppResources.EmptyListMessageIfNoCity, model.EmptyListMessage);

				Shows(device, "clear", "riga 1 di 40 ---");
				device.Unavailable();
				Shows(device, "refresh", AppResources.ApiServicesNotAvailableExceptionMessage);
				device.Do("type iphone");
				Shows(device, "search", AppResources.ApiServicesNotAvailableExceptionMessage);
				Assert.False(model.IsRefreshing);
			}
		}

		[Fact]
		public void SortPickerReloadsInTheChosenOrder()
		{
			using (var device = new Device())
			{
				var phone = device.StartOnFind();
				device.Do("tap sort");
				// The picker must list UsefulData.SortingList in its own order.
				Assert.Equal(UsefulData.SortingList, phone.OpenPicker.ItemsSource.Cast<SortingModel>());
				device.Do("pick Meno recenti");
				device.WaitFor(() => Ids(device).FirstOrDefault() == "59");
				// The back end is asked with the same sorting, direction and page size of 40, so
				// the app's order must match it item for item.
				var expected = device.Get("products?user_app_id=" + device.Cache.UserAppId + "&sorting=time&direction=asc&limit=40").Select(p => (string)p["id"]);
				Assert.Equal(expected, Ids(device));
			}
		}

		[Fact]
		public void ScrollingToTheEndLoadsTheNextPageAndRefreshStartsOver()
		{
			using (var device = new Device())
			{
				StartInMilano(device);
				// This scroll happens while the back end is unavailable, so loading the next page
				// fails. The later scroll, with the back end answering again, must still load it.
				device.Unavailable();
				device.Do("scroll");
				device.Unavailable(false);
				device.Do("scroll top");
				Shows(device, "scroll", "di 45 ---");
				device.Do("scroll");
				// A further scroll at the end adds nothing, and the failed attempt left no
				// duplicates: ids 1 to 45 exactly, in order.
				Assert.Equal(Enumerable.Range(1, 45).Select(i => i.ToString()), Ids(device));
				Shows(device, "refresh", "riga 1 di 40 ---");
				device.NoAppErrors();
			}
		}

		/// <summary>
		/// Choosing the city that is already set only shows an alert. A new city asks for
		/// confirmation, returns to Find with that city's four products, and stores the city on the
		/// back-end user.
		/// </summary>
		[Fact]
		public void CityPageSavesTheChosenCityAndFindReloadsForIt()
		{
			using (var device = new Device())
			{
				var phone = device.StartOnFind();
				device.Do("tap Scegli la tua città");
				device.WaitFor(() => phone.OpenPicker != null);
				Assert.IsType<CityPage>(phone.TopPage);
				Assert.Equal(new[] { "Tutte le città", "Milano", "Torino", "Roma", "Bologna", "Napoli", "Reggio Emilia" }, phone.OpenPicker.ItemsSource.Cast<City>().Select(c => c.Name));
				device.Do("pick Tutte le città");
				Assert.Equal("FenreTia è già impostata su \"Tutte le città\"", phone.Alert.Message);
				device.Do("answer Ok");
				device.Do("pick Torino");
				Assert.Equal("Sei sicuro?", phone.Alert.Title);
				var screen = Shows(device, "answer Sì", "riga 1 di 4 ---");
				Assert.IsType<FindPage>(phone.TopPage);
				Assert.Contains("[2] Torino", screen);
				Assert.Equal("Torino", (string)device.User["city"]);

				device.Do("tap Torino");
				device.WaitFor(() => phone.OpenPicker != null);
				device.Do("pick Torino");
				Assert.Equal("La città che hai selezionato è già la tua città", phone.Alert.Message);
				device.Do("answer Ok");
				// If saving the city fails, an "Errore" alert appears and the app stays on
				// CityPage. Back then returns to Find.
				device.Unavailable();
				device.Do("pick Milano");
				device.Do("answer Sì");
				Assert.Equal("Errore", phone.Alert.Title);
				device.Do("answer Ok");
				Assert.IsType<CityPage>(phone.TopPage);
				device.Unavailable(false);
				device.Do("back");
				Assert.IsType<FindPage>(phone.TopPage);
			}
		}

		/// <summary>
		/// The nearest-city advice needs an installation older than two days. Answering "Non ora"
		/// is counted in the cache. A second start uses the same data folder, so it reads the older
		/// installation date set just before it, and choosing the proposed city saves it on the
		/// back end.
		/// </summary>
		[Fact]
		public void AfterTwoDaysWithoutCityFindProposesTheNearestOne()
		{
			using (var device = new Device())
			{
				device.Cache.InstallationDate = DateTime.Now.AddDays(-3);
				var phone = device.StartOnFind(o => o.Gps = new Position(45.07, 7.69));
				device.WaitFor(() => phone.Alert != null);
				device.Do("answer Non ora");
				Assert.Equal(1, device.Cache.TimesThatChooseCityAdviceWasShown);

				device.Cache.InstallationDate = DateTime.Now.AddDays(-12);
				phone = device.StartOnFind(o => o.Gps = new Position(45.07, 7.69));
				device.WaitFor(() => phone.Alert != null);
				Assert.Equal("Personalizza le tue ricerche", phone.Alert.Title);
				var screen = Shows(device, "answer Scegli Torino", "riga 1 di 4 ---");
				Assert.Contains("[2] Torino", screen);
				Assert.Equal("Torino", (string)device.User["city"]);
			}
		}

		/// <summary>
		/// The push switch starts on and is saved as off. With the server stopped, a toggle fails,
		/// and the switch is back on OFF once the error alert is closed. After a restart with no
		/// back end, Find shows no switch at all.
		/// </summary>
		[Fact]
		public void PushSwitchSavesTheChoiceAndGoesBackWhenRefused()
		{
			using (var device = new Device())
			{
				var phone = device.StartOnFind();
				Assert.True((bool)device.User["new_prod_notification"]);
				Assert.Contains("(interruttore OFF)", device.Do("toggle"));
				device.WaitFor(() => !(bool)device.User["new_prod_notification"]);

				device.StopServer();
				device.Do("toggle");
				device.WaitFor(() => phone.Alert?.Title == "Errore");
				Assert.Contains("(interruttore OFF)", device.Do("answer Ok"));

				device.Do("tap APPLE IPHONE 11 PRO");
				device.Do("back");
				phone = device.Start();
				device.WaitFor(() => phone.TopPage is FindPage);
				Assert.DoesNotContain("(interruttore", device.Screen);
			}
		}

		/// <summary>
		/// Tapping the product name opens its web page, and back_circle expands or collapses the
		/// action buttons. The call and WhatsApp actions either open their links or show an alert,
		/// depending on Working; mail, Messenger, share and map always work.
		/// </summary>
		[Fact]
		public void ProductActionsOpenTheirTargetsAndAreCounted()
		{
			using (var device = new Device())
			{
				StartInMilano(device);
				var phone = device.Phone;
				Assert.Contains("(pagina web https://www.fenretia.example/prodotti/1)", device.Do("tap APPLE IPHONE 11 PRO"));
				device.Do("back");
				Assert.Contains("Chiama", device.Do("tap back_circle"));
				device.Do("tap Chiama");
				if (Working)
				{
					Assert.Contains("Aperto: tel:+390200000001", phone.Log);
				}
				else
				{
					Assert.Equal("Attenzione!", phone.Alert.Title);
					device.Do("answer Chiudi");
				}
				device.Do("tap Mail");
				device.Do("tap Messenger");
				device.Do("tap Whatsapp");
				if (Working)
				{
					Assert.Contains("Aperto: whatsapp://send?phone=+393330000001", phone.Log);
					// whatsapp_std is the icon shown inside another row, so this opens a second
					// number.
					device.Do("tap whatsapp_std");
					Assert.Contains("Aperto: whatsapp://send?phone=+393330000002", phone.Log);
				}
				else
				{
					Assert.Contains("8:00 alle 20:00", phone.Alert.Message);
					device.Do("answer Chiudi");
				}
				device.Do("tap Share");
				Assert.Contains("Aperto: mailto:info@telefoniapiu.example", phone.Log);
				Assert.Contains("Aperto: https://m.me.example/telefoniapiu", phone.Log);
				Assert.Contains("Condividi: https://www.fenretia.example/milano/apple-iphone-11-pro-1", phone.Log);
				Assert.Contains("(pin TelefoniaPiù - Via Dante 12", device.Do("tap Mappa"));
				device.Do("back");
				Assert.DoesNotContain("Chiama", device.Do("tap back_circle"));

				// Each action must reach the back end as an analytics event for product 1. The
				// check waits because the events can arrive after the taps.
				var events = new[] { "detail_tap", "call_tap", "mail_tap", "messenger_tap", "whatsapp_tap", "share_tap", "map_tap" };
				device.WaitFor(() => events.All(e => device.Get("analytics_events").Any(a => (string)a["attributes"]["event_type"] == e && (int)a["attributes"]["id_reference"] == 1)));
			}
		}

		/// <summary>
		/// The installed check gives way to the hours check outside working hours. The third
		/// "huawei p30" result (id 55) gets the "disabled contact" message whatever the hour, and
		/// no WhatsApp link is ever opened.
		/// </summary>
		[Fact]
		public void WhatsAppNeedsAnActiveContactWorkingHoursAndTheApp()
		{
			using (var device = new Device())
			{
				var phone = device.StartOnFind(o => o.WhatsAppInstalled = false);
				device.Do("tap back_circle#2");
				device.Do("tap Whatsapp");
				Assert.Contains(Working ? "Installa whatsapp" : "8:00 alle 20:00", phone.Alert.Message);
				device.Do("answer Chiudi");
				device.Do("type huawei p30");
				Shows(device, "search", "riga 3 di 3 ---");
				Assert.Equal("55", Ids(device)[2]);
				device.Do("tap back_circle#3");
				device.Do("tap Whatsapp");
				Assert.Contains("il venditore ha disabilitato questa tipologia di contatto", phone.Alert.Message);
				Assert.DoesNotContain(phone.Log, l => l.Contains("whatsapp://"));
			}
		}

		/// <summary>
		/// The pushed ids 1 and 3 get the "new" badge after a refresh, even when the push alert is
		/// cancelled. Expanding row 1 clears only its own badge.
		/// </summary>
		[Fact]
		public void ProductsOfAPushShowTheNewBadgeUntilTapped()
		{
			using (var device = new Device())
			{
				device.StartOnFind();
				device.Do("push received products=1,3");
				device.Do("answer Annulla");
				var screen = Shows(device, "refresh", "riga 1 di 40 ---");
				Assert.Contains("(img badge_new)", Row(screen, 1));
				Assert.DoesNotContain("(img badge_new)", Row(screen, 2));
				Assert.Contains("(img badge_new)", Row(screen, 3));
				device.Do("tap back_circle");
				screen = Shows(device, "refresh", "riga 1 di 40 ---");
				Assert.DoesNotContain("(img badge_new)", Row(screen, 1));
				Assert.Contains("(img badge_new)", Row(screen, 3));
			}
		}

		/// <summary>
		/// The first case falls on a Sunday, so it is outside working hours even at ten. 7:59 is
		/// too early, 8:00 is inside, a Saturday at 19:59 is inside, and 20:00 is already outside.
		/// </summary>
		[Fact]
		public void WorkingHoursAreEightToTwentyExceptOnSundays()
		{
			Assert.False(new DateTime(2025, 3, 2, 10, 0, 0).IsInWorkingDateTime());
			Assert.False(new DateTime(2025, 3, 3, 7, 59, 0).IsInWorkingDateTime());
			Assert.True(new DateTime(2025, 3, 3, 8, 0, 0).IsInWorkingDateTime());
			Assert.True(new DateTime(2025, 3, 8, 19, 59, 0).IsInWorkingDateTime());
			Assert.False(new DateTime(2025, 3, 3, 20, 0, 0).IsInWorkingDateTime());
		}
	}
}
