// Stand-in for Xamarin.Forms (not served by any registry here): the controls, gestures and commands the app uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public class Span
	{
		public string Text { get; set; }
		public double FontSize { get; set; }
		public string FontFamily { get; set; }
	}

	public class FormattedString
	{
		public IList<Span> Spans { get; } = new List<Span>();

		public override string ToString() => string.Concat(Spans.Select(s => s.Text));
	}

	public class Label : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Label));
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Label), Color.Default);
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Label), 14d);
		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(Label));
		public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(Label), TextAlignment.Start);
		public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create("VerticalTextAlignment", typeof(TextAlignment), typeof(Label), TextAlignment.Start);

		public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
		public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
		public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
		public string FontFamily { get { return (string)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
		public TextAlignment HorizontalTextAlignment { get { return (TextAlignment)GetValue(HorizontalTextAlignmentProperty); } set { SetValue(HorizontalTextAlignmentProperty, value); } }
		public TextAlignment VerticalTextAlignment { get { return (TextAlignment)GetValue(VerticalTextAlignmentProperty); } set { SetValue(VerticalTextAlignmentProperty, value); } }
		/// <summary>
		/// A plain property in this stub, with no bindable FormattedTextProperty as in Forms, so it
		/// can be neither bound nor set by a style.
		/// </summary>
		public FormattedString FormattedText { get; set; }
		public LineBreakMode LineBreakMode { get; set; }
		public int MaxLines { get; set; }
	}

	public abstract class ImageSource
	{
		public static ImageSource FromFile(string file) => new FileImageSource { File = file };

		/// <summary>
		/// The assembly is ignored and the resource name is kept as a file name, whereas Forms
		/// returns a stream source that reads the embedded resource from the assembly.
		/// </summary>
		public static ImageSource FromResource(string resource, Assembly sourceAssembly = null) => new FileImageSource { File = resource };

		public static implicit operator ImageSource(string source)
		{
			if (source == null)
			{
				return null;
			}
			return Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http") ? new UriImageSource { Uri = uri } : FromFile(source);
		}
	}

	public sealed class FileImageSource : ImageSource
	{
		public string File { get; set; }

		public override string ToString() => File;
	}

	public sealed class UriImageSource : ImageSource
	{
		public Uri Uri { get; set; }

		public override string ToString() => Uri.ToString();
	}

	public class Image : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(Image));

		public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
		public Aspect Aspect { get; set; }
	}

	public class TextChangedEventArgs : EventArgs
	{
		public string OldTextValue { get; }
		public string NewTextValue { get; }

		public TextChangedEventArgs(string oldTextValue, string newTextValue)
		{
			OldTextValue = oldTextValue;
			NewTextValue = newTextValue;
		}
	}

	/// <summary>A text field: Entry and SearchBar. Text binds two-way.</summary>
	public class InputView : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(InputView), null, BindingMode.TwoWay,
			propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
		public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(InputView));

		public event EventHandler<TextChangedEventArgs> TextChanged;

		public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
		public string Placeholder { get { return (string)GetValue(PlaceholderProperty); } set { SetValue(PlaceholderProperty, value); } }
		public double FontSize { get; set; }
		public string FontFamily { get; set; }
	}

	public class Entry : InputView
	{
	}

	public class SearchBar : InputView
	{
		public static readonly BindableProperty SearchCommandProperty = BindableProperty.Create("SearchCommand", typeof(ICommand), typeof(SearchBar));

		public ICommand SearchCommand { get { return (ICommand)GetValue(SearchCommandProperty); } set { SetValue(SearchCommandProperty, value); } }

		/// <summary>The keyboard's search key: the keyboard closes and the command runs.</summary>
		public void OnSearchButtonPressed()
		{
			// Unlike Forms, this ignores IsEnabled, runs the command with a null parameter where
			// Forms passes SearchCommandParameter, and raises no SearchButtonPressed event.
			Unfocus();
			if (SearchCommand != null && SearchCommand.CanExecute(null))
			{
				SearchCommand.Execute(null);
			}
		}
	}

	public class Switch : View
	{
		/// <summary>
		/// Forms' Switch also raises a Toggled event when this changes; this stub has none, so only
		/// bindings and PropertyChanged see the change.
		/// </summary>
		public static readonly BindableProperty IsToggledProperty = BindableProperty.Create("IsToggled", typeof(bool), typeof(Switch), false, BindingMode.TwoWay);

		public bool IsToggled { get { return (bool)GetValue(IsToggledProperty); } set { SetValue(IsToggledProperty, value); } }
	}

	public class Picker : View
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Picker));
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IList), typeof(Picker));
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(Picker), null, BindingMode.TwoWay);

		public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
		public IList ItemsSource { get { return (IList)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
		public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
		public BindingBase ItemDisplayBinding { get; set; }

		public string ItemText(object item) => (ItemDisplayBinding?.Evaluate(item) ?? item)?.ToString();
	}

	public class ActivityIndicator : View
	{
		public static readonly BindableProperty IsRunningProperty = BindableProperty.Create("IsRunning", typeof(bool), typeof(ActivityIndicator), false);

		public bool IsRunning { get { return (bool)GetValue(IsRunningProperty); } set { SetValue(IsRunningProperty, value); } }
		public Color Color { get; set; }
	}

	public class BoxView : View
	{
		public Color Color { get; set; }
	}

	public abstract class WebViewSource
	{
		public static implicit operator WebViewSource(string url) => url == null ? null : new UrlWebViewSource { Url = url };
	}

	public class UrlWebViewSource : WebViewSource
	{
		public string Url { get; set; }
	}

	public enum WebNavigationEvent { Back, Forward, NewPage, Refresh }
	public enum WebNavigationResult { Success, Cancel, Timeout, Failure }

	public class WebNavigationEventArgs : EventArgs
	{
		public WebNavigationEvent NavigationEvent { get; }
		public WebViewSource Source { get; }
		public string Url { get; }

		protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
		{
			NavigationEvent = navigationEvent;
			Source = source;
			Url = url;
		}
	}

	public class WebNavigatingEventArgs : WebNavigationEventArgs
	{
		public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url)
		{
		}
	}

	public class WebNavigatedEventArgs : WebNavigationEventArgs
	{
		public WebNavigationResult Result { get; }

		public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) : base(navigationEvent, source, url)
		{
			Result = result;
		}
	}

	/// <summary>Loads nothing: setting Source raises Navigating, then Navigated, as a page load does.</summary>
	public class WebView : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(WebViewSource), typeof(WebView), propertyChanged: (b, o, n) => ((WebView)b).Load((WebViewSource)n));

		public event EventHandler<WebNavigatingEventArgs> Navigating;
		public event EventHandler<WebNavigatedEventArgs> Navigated;

		public WebViewSource Source { get { return (WebViewSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }

		void Load(WebViewSource source)
		{
			var url = (source as UrlWebViewSource)?.Url;
			if (url == null)
			{
				return;
			}
			// These event args carry no Cancel flag, unlike Forms, so a Navigating handler cannot
			// stop the load, and Navigated always reports Success.
			Navigating?.Invoke(this, new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url));
			UiLoop.Post(() => Navigated?.Invoke(this, new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success)));
		}
	}

	public interface IGestureRecognizer
	{
	}

	public class GestureRecognizer : Element, IGestureRecognizer
	{
	}

	public sealed class TapGestureRecognizer : GestureRecognizer
	{
		public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(TapGestureRecognizer));

		public event EventHandler Tapped;

		public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
		public object CommandParameter { get; set; }
		public int NumberOfTapsRequired { get; set; } = 1;

		public void SendTapped(View sender)
		{
			if (Command != null && Command.CanExecute(CommandParameter))
			{
				Command.Execute(CommandParameter);
			}
			// Forms passes TappedEventArgs carrying CommandParameter where this stub passes
			// EventArgs.Empty; NumberOfTapsRequired is never checked, so one call counts as the
			// whole gesture.
			Tapped?.Invoke(sender, EventArgs.Empty);
		}
	}

	public class Command : ICommand
	{
		readonly Action<object> _execute;
		readonly Func<object, bool> _canExecute;

		public event EventHandler CanExecuteChanged;

		public Command(Action execute) : this(o => execute())
		{
		}

		public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute())
		{
		}

		public Command(Action<object> execute, Func<object, bool> canExecute = null)
		{
			// No null check here: Forms throws ArgumentNullException for a null execute, while
			// this stub fails only when Execute runs.
			_execute = execute;
			_canExecute = canExecute;
		}

		public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

		public void Execute(object parameter) => _execute(parameter);

		public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
	}

	public sealed class Command<T> : Command
	{
		public Command(Action<T> execute) : base(o => execute((T)o))
		{
		}

		public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute((T)o), o => canExecute((T)o))
		{
		}
	}
}
