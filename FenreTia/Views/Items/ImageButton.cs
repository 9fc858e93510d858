/*
 * A tappable icon-and-title control built on a Grid, laid out side by side or stacked depending on
 * the orientation passed in. Tapping anywhere on the grid runs the bindable Command, and two
 * setters recolor the title alone or the title and icon together.
 */
using System.Windows.Input;
using Xamarin.Forms;
using System.ComponentModel;
using FenreTia.Helpers;
using FenreTia.Renderers;
using CrossPlatformTintedImage;
using System.Runtime.CompilerServices;

namespace FenreTia.Views.Items
{
	public class ImageButton : Grid, INotifyPropertyChanged
	{	
		Label TitleButton;
		TintedImage IconButton;

		/// <summary>
		/// Bound from outside, for example by the tab bar page; when nothing is bound it stays null
		/// and taps do nothing.
		/// </summary>
		public static readonly BindableProperty CommandProperty = BindableProperty.Create (propertyName: "Command",
			returnType: typeof(ICommand),
			declaringType: typeof(ImageButton),
			defaultValue: default(ICommand));

		public ICommand Command {
			get { return (ICommand)GetValue (ImageButton.CommandProperty); }
			set {
				SetValue (ImageButton.CommandProperty, value);
			}
		}

		public enum ImageButtonOrientation
		{
			Horizontal,
			Vertical
		}

		/// <summary>
		/// The image string becomes the TintedImage source and the title becomes the label text;
		/// the orientation only changes the grid layout and font size.
		/// </summary>
		public ImageButton (ImageButtonOrientation orientation, string title, string image)
		{
			IconButton = new TintedImage () {
				Source = image
			};

			TitleButton = new ExtendedLabel () {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Text = title,
				FontSize = TUFonts.SmallFontSize,
				FontFamily = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSRegular : TUFonts.AndroidRegular,
				TextColor = Color.White
			};

			var imageTapGestureRecognizer = new TapGestureRecognizer {
				NumberOfTapsRequired = 1
			};
			// The recognizer is on the whole grid, so icon, title and padding all respond. The
			// command runs with a null parameter and only when CanExecute(null) returns true.
			imageTapGestureRecognizer.Tapped += (s, e) => {
				if (Command != null && Command.CanExecute (null)) {
					Command.Execute (null);
				}
			};
			this.GestureRecognizers.Add (imageTapGestureRecognizer);
		
			// Horizontal: two Auto columns put the icon left of the title with 4 units between
			// them, in one star row, and the title switches to the big font.
			if (orientation == ImageButtonOrientation.Horizontal)
			{
				TitleButton.FontSize = TUFonts.BigFontSize;
				this.VerticalOptions = LayoutOptions.FillAndExpand;

				this.RowSpacing = 0;
				this.ColumnSpacing = 4;
				this.ColumnDefinitions.Add (new ColumnDefinition () {
					Width = new GridLength (1, GridUnitType.Auto)
				});
				this.ColumnDefinitions.Add (new ColumnDefinition () {
					Width = new GridLength (1, GridUnitType.Auto)
				});
				this.RowDefinitions.Add (new RowDefinition () {
					Height = new GridLength (1, GridUnitType.Star)
				});

				this.Children.Add (IconButton, 0, 0);
				this.Children.Add (TitleButton, 1, 0);
			}
			else if (orientation == ImageButtonOrientation.Vertical)
			{
				this.RowSpacing = 4;
				this.Padding = 6;
				this.HorizontalOptions = LayoutOptions.Center;
				this.ColumnDefinitions.Add (new ColumnDefinition () {
					Width = new GridLength (1, GridUnitType.Auto)
				});
				this.RowDefinitions.Add (new RowDefinition () {
					Height = new GridLength (1, GridUnitType.Auto)
				});
				this.RowDefinitions.Add (new RowDefinition () {
					Height = new GridLength (1, GridUnitType.Auto)
				});

				this.Children.Add (IconButton, 0, 0);
				this.Children.Add (TitleButton, 0, 1);
			}
		}

		/// <summary>
		/// Recolors only the label and leaves the icon tint alone.
		/// </summary>
		public void SetTitleColor(Color color)
		{
			TitleButton.TextColor = color;
		}

		/// <summary>
		/// Applies the same color to title text and icon tint, so the pair reads as one selected or
		/// unselected state.
		/// </summary>
		public void SetTintColor(Color color)
		{
			TitleButton.TextColor = color;
			IconButton.TintColor = color;
		}
	}
}
