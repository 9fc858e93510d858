/*
 * Covers the Vendi valuation flow: model search, the valuation itself, nearby resellers, their web
 * pages and their contact panel. Private helpers share the common steps. OpenValuation starts near
 * Milano, waits for the cached city and opens Vendi, optionally choosing a fixed model. ChangeCity
 * switches city through the Cerca tab, and Events reads the analytics events stored on the server.
 * Expectations that depend on working hours use Working, so they hold whether the tests run inside
 * or outside those hours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenreTia.Helpers.Extensions;
using FenreTia.PageModels;
using FenreTia.Pages;
using Plugin.Geolocator.Abstractions;
using Xunit;

namespace FenreTia.Tests
{
	/// <summary>Vendi: model search, valuation, nearby resellers, their page and their actions.</summary>
	public class ValuationTests
	{
		/// <summary>
		/// Evaluated once from the local clock; call and WhatsApp icons and actions are expected
		/// only when it is true.
		/// </summary>
		static readonly bool Working = DateTime.Now.IsInWorkingDateTime();

		/// <summary>
		/// Waiting for the cached city means later steps see Milano resellers. With choose set, the
		/// returned screen is the one after picking the model; otherwise it is the Vendi tab as
		/// first shown.
		/// </summary>
		static string OpenValuation(Device device, bool choose = false)
		{
			device.StartOnFind(o => o.Gps = new Position(45.4668, 9.1843));
			device.WaitFor(() => device.Cache.UserCity == "Milano");
			var screen = device.Do("tap Vendi");
			return choose ? ChooseIphone8(device) : screen;
		}

		/// <summary>
		/// Taps the current city name on Cerca, picks the new one, confirms and returns to Vendi;
		/// from must be the city currently shown.
		/// </summary>
		static void ChangeCity(Device device, string from, string to)
		{
			device.Do("tap Cerca");
			device.Do("tap " + from);
			device.Do("pick " + to);
			device.Do("answer Sì");
			device.Do("tap Vendi");
		}

		static string ChooseIphone8(Device device)
		{
			// Typing narrows the suggestions so the exact label can be tapped; the returned screen
			// is the valuation after the choice.
			device.Do("type iphone 8");
			return device.Do("tap Apple iPhone 8 64GB");
		}

		static List<string> Suggestions(Device device) => device.Model<ValuationPageModel>().DeviceModels.Select(m => m.Label).ToList();

		/// <summary>
		/// Splitting on the row marker leaves the text before the first row at index 0, so n is row
		/// n counted from 1; asking for a missing row throws IndexOutOfRangeException.
		/// </summary>
		static string Row(string screen, int n) => screen.Split("--- riga ")[n];

		/// <summary>
		/// Each event becomes its type, reference, reference id and data joined by spaces, with
		/// empty fields dropped, for example detail_tap reseller 1 when there is no data.
		/// </summary>
		static List<string> Events(Device device) => device.Get("analytics_events").Select(e => string.Join(" ",
			new[] { "event_type", "reference", "id_reference", "data" }.Select(k => (string)e["attributes"][k]).Where(v => !string.IsNullOrEmpty(v)))).ToList();

		[Fact]
		public void ModelSearchSuggestsFiltersOnEveryWordAndClears()
		{
			using (var device = new Device())
			{
				OpenValuation(device);
				var screen = device.Do("tap Iphone, Samsung");
				// Tapping the field lists all 13 models before anything is typed; the labels must
				// be sorted and none may contain an at sign.
				Assert.Contains("riga 1 di 13", screen);
				var all = Suggestions(device);
				Assert.Equal(all.OrderBy(l => l), all);
				Assert.DoesNotContain(all, l => l.Contains("@"));

				// Every typed word must match: iphone 128 keeps one model, a1905 finds a model
				// although no label contains it, and 10 keeps both an iPhone X and a Galaxy S10.
				device.Do("type iphone 128");
				Assert.Equal(new[] { "Apple iPhone 11 128GB" }, Suggestions(device));
				device.Do("type a1905");
				Assert.Equal(new[] { "Apple iPhone 8 64GB" }, Suggestions(device));
				device.Do("type 10");
				Assert.Equal(new[] { "Apple iPhone X 64GB", "Samsung Galaxy S10 128GB" }, Suggestions(device));

				// The first delete clears the text but keeps the keyboard and the full list; a
				// second delete on the empty field hides both.
				screen = device.Do("tap delete");
				Assert.Contains("(campo \"Iphone, Samsung, ...\": ) [tastiera]", screen);
				Assert.Contains("riga 1 di 13", screen);
				screen = device.Do("tap delete");
				Assert.DoesNotContain("[tastiera]", screen);
				Assert.DoesNotContain("--- riga", screen);
			}
		}

		[Fact]
		public void ChosenModelShowsItsValuationAndIsKeptOnLeavingTheEntry()
		{
			using (var device = new Device())
			{
				OpenValuation(device);
				const string missing = "Il prodotto che vuoi valutare non è presente nei nostri sistemi.";
				device.Do("type xyz");
				// A query with no match followed by done shows the not-found message and keeps the
				// typed text.
				var screen = device.Do("done");
				Assert.Contains(missing, screen);
				Assert.Contains("\": xyz)", screen);

				screen = ChooseIphone8(device);
				Assert.Contains("APPLE IPHONE 8 64GB", screen);
				Assert.Contains("€ 180", screen);
				Assert.Contains("Stima riferita a prodotto completo", screen);
				Assert.DoesNotContain(missing, screen);
				// Choosing a valued model logs a valuation event whose data holds the model label
				// as JSON.
				device.WaitFor(() => Events(device).Contains("valuation {\"model\":\"Apple iPhone 8 64GB\"}"));

				device.Do("type qqq");
				// Leaving the entry with an unmatched query puts back the chosen model's label and
				// keeps its valuation.
				screen = device.Do("done");
				Assert.Contains("\": Apple iPhone 8 64GB)", screen);
				Assert.Contains("€ 180", screen);

				device.Do("type 6s");
				// This model shows its title, but with the not-found message and no price.
				screen = device.Do("tap Apple iPhone 6s 32GB");
				Assert.Contains("APPLE IPHONE 6S 32GB", screen);
				Assert.Contains(missing, screen);
				Assert.DoesNotContain("€ ", screen);

				device.Do("type ipad");
				device.Do("tap Apple iPad 9.7\" 32GB");
				// The iPad label contains a double quote, so the event data escapes it inside the
				// JSON string.
				device.WaitFor(() => Events(device).Contains("valuation {\"model\":\"Apple iPad 9.7\\\" 32GB\"}"));
			}
		}

		[Fact]
		public void NearbyResellersShowUnderTheValuation()
		{
			using (var device = new Device())
			{
				var screen = OpenValuation(device, true);
				// After the valuation, 8 resellers follow. Only the first has the badge; its call
				// icon, like row 3's WhatsApp icon, shows only in working time, and row 4 never
				// shows a call icon.
				Assert.Contains("riga 1 di 8", screen);
				var first = Row(screen, 1);
				Assert.Contains("TELEFONIAPIÙ", first);
				Assert.Contains("TelefoniaPiù S.r.l. / Via Dante 12 / Milano (MI) - 20121", first);
				Assert.Contains("(img badge_reseller)", first);
				Assert.Equal(Working, first.Contains("(img call_big)"));
				Assert.DoesNotContain("badge_reseller", Row(screen, 2));
				Assert.Equal(Working, Row(screen, 3).Contains("(img whatsapp_std)"));
				Assert.Contains("USATO SICURO TORINO", Row(screen, 4));
				Assert.DoesNotContain("call_big", Row(screen, 4));
			}
		}

		[Fact]
		public void ResellersAreFetchedWhenNoneAreLoadedAndTheirErrorShows()
		{
			using (var device = new Device())
			{
				OpenValuation(device);
				device.Do("gps 45.07 7.69");
				// After the city changes, choosing a model fetches resellers again, with the
				// Torino reseller first for a position near Torino.
				ChangeCity(device, "Milano", "Torino");
				Assert.Contains("USATO SICURO TORINO", Row(ChooseIphone8(device), 1));

				ChangeCity(device, "Torino", "Roma");
				// While the server is unavailable, the reseller error shows under the valuation;
				// once it is back, the next choice fetches again and the error is gone.
				device.Unavailable();
				Assert.Contains("Errore durante il recupero dei rivenditori nelle vicinanze", ChooseIphone8(device));
				device.Unavailable(false);
				device.Do("type galaxy s9");
				var screen = device.Do("tap Samsung Galaxy S9 64GB");
				Assert.Contains("USATO SICURO TORINO", Row(screen, 1));
				Assert.DoesNotContain("Errore durante il recupero", screen);

				ChangeCity(device, "Roma", "Bologna");
				// With the server stopped, the error carries the connection message and no
				// reseller rows are shown.
				device.StopServer();
				screen = ChooseIphone8(device);
				Assert.Contains("Errore durante il recupero dei rivenditori nelle vicinanze: Impossibile contattare FenreTia: controlla la connessione.", screen);
				Assert.DoesNotContain("--- riga", screen);
			}
		}

		[Fact]
		public void TappingAResellerOpensItsPageAndCountsTheTap()
		{
			using (var device = new Device())
			{
				OpenValuation(device, true);
				// Each reseller opens its own page; the first gets from_app and from_city with the
				// cached city appended, while the second and third open without those parameters.
				Assert.Contains("(pagina web https://valuta.telefoniapiu.example?from_app=true&from_city=Milano)", device.Do("tap TELEFONIAPIÙ"));
				device.Do("back");
				Assert.Contains("(pagina web http://smartriparo.fenretia.store)", device.Do("tap SMART RIPARO"));
				device.Do("back");
				Assert.Contains("(pagina web https://www.fenretia.example/rivenditori/cellulari-e-co)", device.Do("tap CELLULARI & CO."));
				// Every tap is counted as a detail_tap event with the reseller id, awaited here
				// for ids 1 to 3.
				device.WaitFor(() => new[] { 1, 2, 3 }.All(id => Events(device).Contains("detail_tap reseller " + id)));

				device.Do("back");
				ChangeCity(device, "Milano", "Reggio Emilia");
				ChooseIphone8(device);
				device.Do("scroll");
				// A city name with a space is form-encoded with a plus, and the parameters follow
				// the link's own query after an ampersand.
				Assert.Contains("(pagina web https://www.techbottega.example/valuta?canale=app&from_app=true&from_city=Reggio+Emilia)", device.Do("tap TECH BOTTEGA"));
			}
		}

		[Fact]
		public void ResellerPanelOffersItsContacts()
		{
			using (var device = new Device())
			{
				OpenValuation(device, true);
				var phone = device.Phone;
				// Tapping the round button opens the first row's panel, whose Chiama action is
				// enabled.
				var screen = device.Do("tap back_circle");
				Assert.Contains("Chiama", Row(screen, 1));
				Assert.DoesNotContain("disabilitato", Row(screen, 1));

				// calls and WhatsApp go through from 8 to 20 in working days
				foreach (var (button, uri, open) in new[] { ("Chiama", "tel:+390200000001", Working), ("Whatsapp", "whatsapp://send?phone=+393330000001", Working) })
				{
					// Outside working time the link is not opened, and the Attenzione! alert must
					// be dismissed before the next tap.
					device.Do("tap " + button);
					Assert.Equal(open, phone.Log.Contains("Aperto: " + uri));
					Assert.Equal(!open, phone.Alert?.Title == "Attenzione!");
					if (!open)
					{
						device.Do("answer Chiudi");
					}
				}
				device.Do("tap Mail");
				Assert.Contains("Aperto: mailto:info@telefoniapiu.example", phone.Log);
				device.Do("tap Messenger");
				Assert.Contains("Aperto: https://m.me.example/telefoniapiu", phone.Log);
				device.Do("tap Mappa");
				Assert.IsType<MapPage>(phone.TopPage);
				device.Do("back");
				// Intersect drops duplicates, so a count of 5 means each expected event was logged
				// at least once; the data marks calling as this reseller's preferred contact and
				// the others as not.
				device.WaitFor(() => Events(device).Intersect(new[] { "call_tap reseller 1 {\"isPreferredContactMethod\": true}",
					"whatsapp_tap reseller 1 {\"isPreferredContactMethod\": false}", "mail_tap reseller 1",
					"messenger_tap reseller 1 {\"isPreferredContactMethod\": false}", "map_tap reseller 1" }).Count() == 5);

				// A second tap on the same button closes the panel.
				Assert.DoesNotContain("Chiama", device.Do("tap back_circle"));
				// The #n suffix targets the nth round button: on row 3 calling is disabled but
				// mail is not, and opening row 2's panel closes row 3's and shows mail disabled.
				screen = device.Do("tap back_circle#3");
				Assert.Contains("Chiama (disabilitato)", Row(screen, 3));
				Assert.DoesNotContain("Mail (disabilitato)", Row(screen, 3));
				screen = device.Do("tap back_circle#2");
				Assert.DoesNotContain("Chiama", Row(screen, 3));
				Assert.Contains("Mail (disabilitato)", Row(screen, 2));
			}
		}
	}
}
