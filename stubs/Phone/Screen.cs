// The console phone's screen (stand-in for the Android device's display): the page on top as text, one numbered
// line per visible element, in layout order. What a later full-size layer covers is not shown, as on a real screen.
using System;
using System.Collections.Generic;
using System.Linq;
using MR.Gestures;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Phone
{
	public sealed class ScreenLine
	{
		public int Id { get; set; }
		public string Text { get; set; }
		public Element Element { get; set; }
	}

	static class Screen
	{
		public static List<ScreenLine> Read(Page page)
		{
			var lines = new List<ScreenLine>();
			if (page != null)
			{
				Walk(page, lines);
			}
			return lines;
		}

		public static bool IsDisabled(Element element)
		{
			for (; element != null; element = element.Parent)
			{
				if (element is VisualElement visual && !visual.IsEnabled)
				{
					return true;
				}
			}
			return false;
		}

		static void Add(List<ScreenLine> lines, Element element, string text)
		{
			if (!string.IsNullOrWhiteSpace(text))
			{
				lines.Add(new ScreenLine { Id = lines.Count + 1, Element = element, Text = text.Replace("\r", "").Replace("\n", " / ").Trim() });
			}
		}

		static string ImageName(ImageSource source)
		{
			var name = source?.ToString();
			return string.IsNullOrEmpty(name) ? null : "(img " + name + ")";
		}

		static void Walk(Element element, List<ScreenLine> lines)
		{
			if (element is VisualElement visual && !visual.IsVisible)
			{
				return;
			}
			switch (element)
			{
				case NavigationPage navigation:
					Walk(navigation.CurrentPage, lines);
					return;
				case Label label:
					Add(lines, label, label.Text ?? label.FormattedText?.ToString());
					return;
				case Xamarin.Forms.Image image:
					Add(lines, image, ImageName(image.Source));
					return;
				case SearchBar searchBar:
					Add(lines, searchBar, "(ricerca \"" + searchBar.Placeholder + "\": " + searchBar.Text + ")" + (searchBar.IsFocused ? " [tastiera]" : ""));
					return;
				case Entry entry:
					Add(lines, entry, "(campo \"" + entry.Placeholder + "\": " + entry.Text + ")" + (entry.IsFocused ? " [tastiera]" : ""));
					return;
				case Switch toggle:
					Add(lines, toggle, "(interruttore " + (toggle.IsToggled ? "ON" : "OFF") + ")");
					return;
				case Picker picker:
					Add(lines, picker, "(scelta \"" + picker.Title + "\": " + picker.ItemText(picker.SelectedItem) + ")");
					return;
				case ActivityIndicator indicator:
					Add(lines, indicator, indicator.IsRunning ? "(caricamento...)" : null);
					return;
				case TextCell cell:
					Add(lines, cell, cell.Text);
					return;
				case WebView webView:
					Add(lines, webView, "(pagina web " + (webView.Source as UrlWebViewSource)?.Url + ")");
					return;
				case Map map:
					var center = map.VisibleRegion?.Center;
					Add(lines, map, "(mappa" + (center == null ? "" : " centrata su " + center.Value.Latitude + ", " + center.Value.Longitude) + ")");
					foreach (var pin in map.Pins)
					{
						Add(lines, map, "(pin " + pin.Label + " - " + pin.Address + ")");
					}
					return;
				case CarouselView carousel:
					Add(lines, carousel, "(carosello " + (carousel.Position + 1) + " di " + carousel.Count + ")");
					if (carousel.CurrentView != null)
					{
						Walk(carousel.CurrentView, lines);
					}
					return;
				case ListView list:
					WalkList(list, lines);
					return;
				case Xamarin.Forms.AbsoluteLayout absolute:
					var children = absolute.Children.ToList();
					for (int i = 0; i < children.Count; i++)
					{
						if (!children.Skip(i + 1).Any(Covers))
						{
							Walk(children[i], lines);
						}
					}
					return;
			}
			foreach (var child in element.LogicalChildren.ToList())
			{
				Walk(child, lines);
			}
		}

		static void WalkList(ListView list, List<ScreenLine> lines)
		{
			if (list.Header is Element header)
			{
				Walk(header, lines);
			}
			var rows = list.Rows;
			var end = Math.Min(rows.Count, list.FirstVisibleIndex + ListView.VisibleRowCount);
			for (int i = list.FirstVisibleIndex; i < end; i++)
			{
				Add(lines, rows[i], "--- riga " + (i + 1) + " di " + rows.Count + " ---");
				Walk(rows[i], lines);
			}
			if (list.IsRefreshing)
			{
				Add(lines, list, "(aggiornamento...)");
			}
		}

		/// <summary>A visible, opaque layer laid over the whole layout, not slid away, with something in it.</summary>
		static bool Covers(View view)
		{
			var bounds = Xamarin.Forms.AbsoluteLayout.GetLayoutBounds(view);
			var flags = Xamarin.Forms.AbsoluteLayout.GetLayoutFlags(view);
			// Only a layer laid over the whole layout hides what lies under it. A smaller layer,
			// or one that is transparent but filled, hides nothing or everything here, whereas a
			// real display shows whatever is not painted over.
			bool full = bounds.X == 0 && bounds.Y == 0 && bounds.Width == 1 && bounds.Height == 1 && flags.HasFlag(AbsoluteLayoutFlags.SizeProportional);
			bool filled = (view is Xamarin.Forms.ContentView content && content.Content != null) || (view is Layout<View> layout && layout.Children.Count > 0);
			return full && filled && view.IsVisible && !view.InputTransparent && view.TranslationX == 0 && view.TranslationY == 0;
		}

		/// <summary>A tap where the element is: the nearest element that handles taps takes it.</summary>
		public static bool Tap(Element target)
		{
			for (var element = target; element != null && !(element is Page); element = element.Parent)
			{
				if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
				{
					foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
					{
						// Every tap recognizer on the view fires, whatever its
						// NumberOfTapsRequired. On a device, a single tap raises only the
						// recognizers that require one tap.
						recognizer.SendTapped(view);
					}
					return true;
				}
				switch (element)
				{
					case IGestureAwareControl gestures when gestures.SendTapped():
						return true;
					case Switch toggle:
						toggle.IsToggled = !toggle.IsToggled;
						return true;
					case InputView field:
						field.Focus();
						return true;
					case Picker picker:
						picker.Focus();
						return true;
					case Cell cell when cell.Parent is ListView list:
						list.SelectedItem = cell.BindingContext;
						return true;
				}
			}
			return false;
		}

		public static bool LongPress(Element target)
		{
			for (var element = target; element != null; element = element.Parent)
			{
				if (element is IGestureAwareControl gestures && gestures.SendLongPressed())
				{
					return true;
				}
			}
			return false;
		}
	}
}
