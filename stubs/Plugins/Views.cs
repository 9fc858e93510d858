// Stand-ins for the view libraries (not served by any registry here): FFImageLoading (CachedImage, ImageService),
// CrossPlatformTintedImage and MR.Gestures. Images are not downloaded or drawn; gestures come from the phone.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace FFImageLoading
{
	public sealed class ImageService
	{
		public static ImageService Instance { get; } = new ImageService();

		/// <summary>
		/// The url and cache duration are ignored; FFImageLoading's LoadUrl keeps them in the
		/// returned TaskParameter for the load that follows.
		/// </summary>
		public TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null) => new TaskParameter();
	}

	/// <summary>A prefetch into the image cache: nothing to fetch on the phone.</summary>
	public sealed class TaskParameter
	{
		public void DownloadOnly()
		{
		}
	}
}

namespace FFImageLoading.Forms
{
	public class CachedImage : Image
	{
		/// <summary>
		/// These are plain properties, where FFImageLoading's CachedImage backs them with bindable
		/// properties, so SetBinding or XAML bindings can't target them here.
		/// </summary>
		public ImageSource LoadingPlaceholder { get; set; }
		public ImageSource ErrorPlaceholder { get; set; }
		public TimeSpan? CacheDuration { get; set; }
		public bool DownsampleToViewSize { get; set; }
	}
}

namespace CrossPlatformTintedImage
{
	public class TintedImage : Image
	{
		/// <summary>
		/// This is also a plain property, unlike the bindable TintColorProperty of the real
		/// TintedImage.
		/// </summary>
		public Color TintColor { get; set; }
	}
}

namespace MR.Gestures
{
	public enum Direction { NotClear, Left, Right, Up, Down }

	public class PanEventArgs : EventArgs
	{
		public Point TotalDistance { get; set; }
	}

	/// <summary>What the phone calls on a tap or a long press; true when something handled it.</summary>
	public interface IGestureAwareControl
	{
		bool SendTapped();
		bool SendLongPressed();
	}

	static class Gestures
	{
		public static bool Run(BindableObject view, BindableProperty commandProperty, EventHandler handler)
		{
			var command = (ICommand)view.GetValue(commandProperty);
			if (command != null && command.CanExecute(null))
			{
				command.Execute(null);
			}
			handler?.Invoke(view, EventArgs.Empty);
			return command != null || handler != null;
		}

		public static BindableProperty CommandProperty(string name, Type owner) => BindableProperty.Create(name, typeof(ICommand), owner);
	}

	public class ContentView : Xamarin.Forms.ContentView, IGestureAwareControl
	{
		public static readonly BindableProperty TappedCommandProperty = Gestures.CommandProperty("TappedCommand", typeof(ContentView));
		public static readonly BindableProperty LongPressedCommandProperty = Gestures.CommandProperty("LongPressedCommand", typeof(ContentView));

		public event EventHandler Tapped;
		public event EventHandler LongPressed;

		public bool SendTapped() => Gestures.Run(this, TappedCommandProperty, Tapped);
		public bool SendLongPressed() => Gestures.Run(this, LongPressedCommandProperty, LongPressed);
	}

	public class StackLayout : Xamarin.Forms.StackLayout, IGestureAwareControl
	{
		public static readonly BindableProperty TappedCommandProperty = Gestures.CommandProperty("TappedCommand", typeof(StackLayout));
		public static readonly BindableProperty LongPressedCommandProperty = Gestures.CommandProperty("LongPressedCommand", typeof(StackLayout));

		public event EventHandler Tapped;
		public event EventHandler LongPressed;

		public bool SendTapped() => Gestures.Run(this, TappedCommandProperty, Tapped);
		public bool SendLongPressed() => Gestures.Run(this, LongPressedCommandProperty, LongPressed);
	}

	public class AbsoluteLayout : Xamarin.Forms.AbsoluteLayout, IGestureAwareControl
	{
		public static readonly BindableProperty TappedCommandProperty = Gestures.CommandProperty("TappedCommand", typeof(AbsoluteLayout));
		public static readonly BindableProperty LongPressedCommandProperty = Gestures.CommandProperty("LongPressedCommand", typeof(AbsoluteLayout));

		public event EventHandler Tapped;
		public event EventHandler LongPressed;

		public bool SendTapped() => Gestures.Run(this, TappedCommandProperty, Tapped);
		public bool SendLongPressed() => Gestures.Run(this, LongPressedCommandProperty, LongPressed);
	}
}
