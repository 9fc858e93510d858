/*
 * Checks the help overlay, the tutorial carousel, and the map and web pages by sending text
 * commands through Device.Do, which returns the rendered screen as text. Device.Phone supplies the
 * top page and the log. Each test starts on the find page and moves with taps on labels or image
 * names, swipes and back. It then asserts on fragments of the screen text.
 */
using System.Linq;
using System.Text.RegularExpressions;
using FenreTia.Pages;
using Xunit;

namespace FenreTia.Tests
{
	/// <summary>Tutorial overlay and carousel, Map page, WebView page.</summary>
	public class TutorialMapWebTests
	{
		[Fact]
		public void QuestionMarkShowsThePageOverlayAndXClosesIt()
		{
			using (var device = new Device())
			{
				device.StartOnFind();
				// The same overlay steps run for three tabs. Each tuple pairs a tab with the help
				// text only its overlay shows; the other three phrases are expected in every
				// overlay.
				foreach (var (tab, text) in new[] { ("Cerca", "Filtri / di ricerca"), ("Notifiche", "Interruttore / notifiche / Push"),
					("Vendi", "Inserisci marca e modello del dispositivo che intendi valutare.") })
				{
					device.Do("tap " + tab);
					var screen = device.Do("tap icon_quest");
					Assert.Contains(text, screen);
					Assert.Contains("Accedi / all'area / Notifiche", screen);
					Assert.Contains("Scopri / il valore / del tuo / smartphone", screen);
					Assert.Contains("Guarda il tutorial", screen);
					// Closing removes the tab's text and brings back the question-mark icon, so
					// the overlay can be opened again on the next tab.
					screen = device.Do("tap tutorial_overlay_close");
					Assert.DoesNotContain(text, screen);
					Assert.Contains("(img icon_quest)", screen);
				}
			}
		}

		[Fact]
		public void CarouselShowsFivePagesAndClosesFromTheLast()
		{
			using (var device = new Device())
			{
				device.StartOnFind();
				// The flag is cleared first so the test can see that opening the carousel sets it.
				device.Cache.TutorialAlreadySeen = false;
				device.Do("tap icon_quest");
				var screen = device.Do("tap Guarda il tutorial");
				Assert.IsType<TutorialPage>(device.Phone.TopPage);
				Assert.True(device.Cache.TutorialAlreadySeen);
				var titles = new[] { "SCEGLI LA TUA CITTA'", "RICERCA", "COMPRA", "RIMANI AGGIORNATO", "VENDI" };
				for (int i = 0; i < 5; i++)
				{
					Assert.Contains($"(carosello {i + 1} di 5)", screen);
					Assert.Contains(titles[i], screen);
					// The dots are read from the screen in order, each unselected circle as o and
					// the selected one as x; for i = 2 the expected pattern is ooxoo.
					Assert.Equal("ooooo".Remove(i, 1).Insert(i, "x"), string.Concat(Regex.Matches(screen, "(un)?selected_circle").Select(m => m.Value[0] == 'u' ? "o" : "x")));
					// The closing button must appear only on the fifth page.
					Assert.Equal(i == 4, screen.Contains("Ho capito, grazie"));
					screen = device.Do("swipe left");
				}
				// The loop's last swipe left stays on page five, so one swipe right leaves the
				// page with the button and one swipe left comes back to it.
				Assert.DoesNotContain("Ho capito, grazie", device.Do("swipe right"));
				device.Do("swipe left");
				screen = device.Do("tap Ho capito, grazie");
				Assert.IsType<FindPage>(device.Phone.TopPage);
				Assert.DoesNotContain("Guarda il tutorial", screen);

				// The second path closes the carousel with back instead of the last page's button;
				// it must land on the find page without logging the press-again toast.
				device.Do("tap icon_quest");
				device.Do("tap Guarda il tutorial");
				device.Do("back");
				Assert.IsType<FindPage>(device.Phone.TopPage);
				Assert.DoesNotContain(device.Phone.Log, l => l.StartsWith("Toast: Premi nuovamente"));
			}
		}

		[Fact]
		public void MapShowsTheResellerPinAndBackClosesIt()
		{
			using (var device = new Device())
			{
				device.StartOnFind();
				device.Do("screen");
				// Tapping back_circle opens the first reseller's panel, whose Mappa action opens a
				// map centred on that reseller with one pin for its name and address.
				device.Do("tap back_circle");
				var screen = device.Do("tap Mappa");
				var map = Assert.IsType<MapPage>(device.Phone.TopPage).ShopMap;
				// Precision 4 makes xUnit round both values to four decimals before comparing.
				Assert.Equal(45.4668, map.VisibleRegion.Center.Latitude, 4);
				Assert.Equal(9.1843, map.VisibleRegion.Center.Longitude, 4);
				Assert.Contains("(pin TelefoniaPiù - Via Dante 12 / Milano (MI) - 20121)", screen);
				device.Do("back");
				Assert.IsType<FindPage>(device.Phone.TopPage);
			}
		}

		[Fact]
		public void WebPageShowsItsUrlAndLoadingBarOnlyWithoutConnection()
		{
			using (var device = new Device())
			{
				device.StartOnFind();
				device.Do("screen");
				// Tapping a product row opens its web page; the loading text must stay hidden
				// while the network is on.
				var screen = device.Do("tap APPLE IPHONE 11 PRO");
				Assert.Contains("(pagina web https://www.fenretia.example/prodotti/1)", screen);
				Assert.DoesNotContain("Caricamento in corso...", screen);
				device.Do("tap Indietro");
				Assert.IsType<FindPage>(device.Phone.TopPage);

				// With the network off, the same tap shows the loading text, and the back button
				// closes the page just as Indietro did.
				device.Do("network off");
				Assert.Contains("Caricamento in corso...", device.Do("tap APPLE IPHONE 11 PRO"));
				device.Do("back");
				Assert.IsType<FindPage>(device.Phone.TopPage);
			}
		}
	}
}
