/*
 * A translucent full-screen tutorial layer stacked in five grid rows: an iOS-only status bar, a
 * top bar with a close icon, a slot for caller-supplied content, three captioned arrows pointing
 * down, and a "watch the tutorial" button. The two tap targets run bindable commands, and the
 * arrow area's visibility comes from the binding context.
 */
using Xamarin.Forms;
using FenreTia.Resources;
using FenreTia.Helpers;
using FenreTia.Renderers;
using FFImageLoading.Forms;
using System.Windows.Input;
using System.ComponentModel;
using CrossPlatformTintedImage;

namespace FenreTia.Views
{
	public class TutorialOverlayView : ContentView
	{
		/// <summary>
		/// The fixed holder placed in row 2 of the grid; ContentLayout only swaps what it shows, so
		/// the grid never has to change.
		/// </summary>
		ContentView _PrivateContentLayout;
		View _ContentLayout;
		
		public View ContentLayout
		{
			get
			{
				return _ContentLayout;
			}
			set
			{
				// The setter writes through to the holder at once, so assigning a view makes it
				// appear in the middle row; assigning null empties that row.
				_ContentLayout = value;
				_PrivateContentLayout.Content = _ContentLayout;
			}
		}

		/// <summary>
		/// Run when the top close area is tapped.
		/// </summary>
		public static readonly BindableProperty CloseTutorialOverlayCommandProperty = BindableProperty.Create(propertyName: "CloseTutorialOverlayCommand",
			returnType: typeof(ICommand),
			declaringType: typeof(TutorialOverlayView),
			defaultValue: default(ICommand));

		public ICommand CloseTutorialOverlayCommand
		{
			get
			{
				return (ICommand)GetValue(TutorialOverlayView.CloseTutorialOverlayCommandProperty);
			}
			set
			{
				SetValue(TutorialOverlayView.CloseTutorialOverlayCommandProperty, value);
			}
		}

		/// <summary>
		/// The property is registered under the name "ShowTutorialCommand" while its wrapper is
		/// ShowTutorialCarouselCommand; a binding set with SetBinding uses this field, so either
		/// name leads to the same value.
		/// </summary>
		public static readonly BindableProperty ShowTutorialCommandProperty = BindableProperty.Create(propertyName: "ShowTutorialCommand",
			returnType: typeof(ICommand),
			declaringType: typeof(TutorialOverlayView),
			defaultValue: default(ICommand));

		public ICommand ShowTutorialCarouselCommand
		{
			get
			{
				return (ICommand)GetValue(TutorialOverlayView.ShowTutorialCommandProperty);
			}
			set
			{
				SetValue(TutorialOverlayView.ShowTutorialCommandProperty, value);
			}
		}

		/// <summary>
		/// Everything is built here once; only ContentLayout and the two commands can change
		/// afterward.
		/// </summary>
		public TutorialOverlayView()
		{
			// Container.
			var container = new Grid()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 0,
			};
			container.ColumnDefinitions.Add (new ColumnDefinition () {
				Width = new GridLength (1, GridUnitType.Star)
			});
			// Rows in order: status bar (Auto), top bar (TUBarHeight), content (Star, takes the
			// remaining height), arrow captions (Auto), watch button (TUBarHeight).
			container.RowDefinitions.Add (new RowDefinition () {
				Height = new GridLength (1, GridUnitType.Auto)
			});
			container.RowDefinitions.Add (new RowDefinition () {
				Height = TUConstants.TUBarHeight
			});
			container.RowDefinitions.Add (new RowDefinition () {
				Height = new GridLength (1, GridUnitType.Star)
			});
			container.RowDefinitions.Add (new RowDefinition () {
				Height = new GridLength (1, GridUnitType.Auto)
			});
			container.RowDefinitions.Add (new RowDefinition () {
				Height = TUConstants.TUBarHeight
			});

			// TopBar
			var closeOverlay = new Image () {
				Source = "tutorial_overlay_close",
			};
			// EndAndExpand pushes the close icon to the right edge, and the gesture sits on the
			// padded StackLayout, so the tap area is larger than the image.
			var topBar = new StackLayout () {
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = TUConstants.Padding * 2,
				Children = {
					closeOverlay
				}
			};
			var topBarTapGesture = new TapGestureRecognizer ();
			topBarTapGesture.Tapped += (sender, e) => {
				// The command runs with a null parameter and only when its CanExecute allows it;
				// with no command bound, the tap does nothing.
				if (CloseTutorialOverlayCommand != null && CloseTutorialOverlayCommand.CanExecute (null)) {
					CloseTutorialOverlayCommand.Execute (null);
				}
			};
			topBar.GestureRecognizers.Add (topBarTapGesture);

			// TopTutorialArea
			_PrivateContentLayout = new ContentView ();

			// BottomTutorialArea
			var bottomTutorialArea = new Grid {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = 0,
				RowSpacing = 0,
				ColumnSpacing = 0,
			};
			// Three equal star columns, one per caption, with captions in row 0 and arrow images
			// below them in row 1.
			bottomTutorialArea.ColumnDefinitions.Add (new ColumnDefinition () {
				Width = new GridLength (1, GridUnitType.Star)
			});
			bottomTutorialArea.ColumnDefinitions.Add (new ColumnDefinition () {
				Width = new GridLength (1, GridUnitType.Star)
			});
			bottomTutorialArea.ColumnDefinitions.Add (new ColumnDefinition () {
				Width = new GridLength (1, GridUnitType.Star)
			});
			bottomTutorialArea.RowDefinitions.Add (new RowDefinition () {
				Height = new GridLength (1, GridUnitType.Auto)
			});
			bottomTutorialArea.RowDefinitions.Add (new RowDefinition () {
				Height = new GridLength (1, GridUnitType.Auto)
			});
			// Resolved against the inherited BindingContext, so a view model can hide the captions
			// and arrows while leaving the rest of the overlay showing.
			bottomTutorialArea.SetBinding (IsVisibleProperty, new Binding ("BottomBarTutorialIsVisible"));

			var searchLabel = new Label {
				Style = TUConstants.TutorialOverlayTextStyle,
				VerticalTextAlignment = TextAlignment.End,
				Text = "Accedi\nall'area\nNotifiche"
			};
			var ratingLabel = new Label {
				Style = TUConstants.TutorialOverlayTextStyle,
				VerticalTextAlignment = TextAlignment.End,
				Text = "Ricerca\nmodello\nspecifico"
			};
			var notificationLabel = new Label {
				Style = TUConstants.TutorialOverlayTextStyle,
				VerticalTextAlignment = TextAlignment.End,
				Text = "Scopri\nil valore\ndel tuo\nsmartphone"
			};
			// Each caption sits above its own arrow image in the same column; the order left to
			// right is set only by these column indexes.
			bottomTutorialArea.Children.Add (searchLabel, 0, 0);
			bottomTutorialArea.Children.Add (ratingLabel, 1, 0);
			bottomTutorialArea.Children.Add (notificationLabel, 2, 0);
			bottomTutorialArea.Children.Add (new Image () {
				Source = "tutorial_overlay_arrow",
			}, 0, 1);
			bottomTutorialArea.Children.Add (new Image () {
				Source = "tutorial_overlay_arrow",
			}, 1, 1);
			bottomTutorialArea.Children.Add (new Image () {
				Source = "tutorial_overlay_arrow",
			}, 2, 1);

			// Watch tutorial bottom button
			var arrowTintedIcon = new TintedImage () {
				Source = "arrow",
				TintColor = Color.White
			};
			var watchTutorialLabel = new Label {
				Style = TUConstants.TutorialOverlayTextStyle,
				FontFamily = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSRegular : TUFonts.AndroidRegular,
				Text = "Guarda il tutorial",
			};
			// EndAndExpand puts the label and its white arrow at the right edge; as with the close
			// area, the whole padded stack is the tap target.
			var watchTutorialButton = new StackLayout () {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = TUConstants.Padding * 2,
				Children = {
					watchTutorialLabel,
					arrowTintedIcon
				}
			};
			var watchTutorialTapGesture = new TapGestureRecognizer ();
			watchTutorialTapGesture.Tapped += (sender, e) => {
				if (ShowTutorialCarouselCommand != null && ShowTutorialCarouselCommand.CanExecute (null)) {
					ShowTutorialCarouselCommand.Execute (null);
				}
			};
			watchTutorialButton.GestureRecognizers.Add (watchTutorialTapGesture);
			// Row 0 is Auto, so on other platforms it holds nothing and has zero height, leaving
			// the top bar at the top.
			if(Device.RuntimePlatform == Device.iOS)
				container.Children.Add (new TUStatusBar (), 0, 0);
			container.Children.Add (topBar, 0, 1);
			container.Children.Add (_PrivateContentLayout, 0, 2);
			container.Children.Add (bottomTutorialArea, 0, 3);
			container.Children.Add (watchTutorialButton, 0, 4);

			this.BackgroundColor = TUColor.TutorialOverlayBackgroundColor;
			// Opacity applies to the whole view, children included, so the added content, captions
			// and icons are drawn at 85% too and the page below shows through all of them.
			this.Opacity = .85;
			this.Content = container;
		}
	}
}
