/*
 * Builds a shared page frame: a full-screen AbsoluteLayout that stacks a four-row grid (Android
 * status bar, top bar, page content, bottom bar) under a keyboard-dismiss layer and a tutorial
 * overlay. The constructor picks platform font names first and then runs SetupUI, which calls
 * SetupTopBar, so the title label can use the semibold font. Derived pages put their view into
 * ContentLayout, which forwards it into the rounded inner content view. Most visual state comes
 * from bindings to property names on the binding context, such as TopBarTitle, TopBarLeftTap and
 * CloseKeyboardIsVisible. On Android, the back button on a root page needs a second press within
 * two seconds to take effect.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using FreshMvvm;
using FenreTia.Helpers;
using FenreTia.Views;
using Evdelia;
using Evdelia.Renderers;
using Xamarin.Forms;

namespace FenreTia.Pages {
	public class BasePage : FreshBaseContentPage
	{
		/// <summary>
		/// Bindable commands for the bar slots; the wrapper properties below read and write through
		/// these, so a value set by a binding and one set in code share the same slot.
		/// </summary>
		public static readonly BindableProperty TopBarCenterTapCommandProperty = BindableProperty.Create(propertyName: "TopBarCenterTapCommand",
   returnType: typeof(ICommand), declaringType: typeof(BasePage));

		public static readonly BindableProperty RightBarTapCommandProperty = BindableProperty.Create(propertyName: "RightBarTapCommand",
   returnType: typeof(ICommand), declaringType: typeof(BasePage));

		public static readonly BindableProperty LeftBarTapCommandProperty = BindableProperty.Create(propertyName: "LeftBarTapCommand",
   returnType: typeof(ICommand), declaringType: typeof(BasePage));

		public static readonly BindableProperty OpenCarouselTutorialCommandProperty = BindableProperty.Create(propertyName: "OpenCarouselTutorialCommand",
   returnType: typeof(ICommand), declaringType: typeof(BasePage));

		public ICommand TopBarCenterTapCommand
		{
			set { SetValue(TopBarCenterTapCommandProperty, value); }
			get { return (ICommand)GetValue(TopBarCenterTapCommandProperty); }
		}

		public ICommand RightBarTapCommand
		{
			set { SetValue(RightBarTapCommandProperty, value); }
			get { return (ICommand)GetValue(RightBarTapCommandProperty); }
		}

		public ICommand LeftBarTapCommand
		{
			set { SetValue(LeftBarTapCommandProperty, value); }
			get { return (ICommand)GetValue(LeftBarTapCommandProperty); }
		}

		public ICommand OpenCarouselTutorialCommand
		{
			set { SetValue(OpenCarouselTutorialCommandProperty, value); }
			get { return (ICommand)GetValue(OpenCarouselTutorialCommandProperty); }
		}

		 Grid _MainGridContentLayout;
		 /// <summary>
		 /// Inner view that hosts whatever is assigned to ContentLayout; it sits in the grid's star
		 /// row.
		 /// </summary>
		 ExtendedContentView _PrivateContentLayout;
		/// <summary>
		/// Full-screen layer above the grid; the binding context decides whether it catches
		/// touches, through InputTransparent on iOS and IsVisible elsewhere.
		/// </summary>
		public MR.Gestures.AbsoluteLayout CloseKeyboardLayout { get; set; }
		 AbsoluteLayout _MainLayout;
		public ContentView TopBarLeftLayout;
		public ContentView TopBarCenterLayout;
		public ContentView TopBarRightLayout;
		public TutorialOverlayView TutorialOverlayLayout;
		 TUBar _TopBar;
		 TUBar _BottomBar;
		public TUBar TopBar
		{
			get
			{
				return _TopBar;
			}

			set
			{
				_TopBar = value;
			}
		}

		public TUBar BottomBar
		{
			get
			{
				return _BottomBar;
			}

			set
			{
				_BottomBar = value;
			}
		}

		View _ContentLayout;

		public View ContentLayout
		{
			get
			{
				return _ContentLayout;
			}

			set
			{
				_ContentLayout = value;
				// Relies on _PrivateContentLayout, which SetupUI creates in the constructor; each
				// assignment replaces the previous content.
				_PrivateContentLayout.Content = _ContentLayout;
			}
		}

		public string Bold { get; set; }
		public string SemiBold { get; set; }
		public string Italic { get; set; }
		public string Light { get; set; }
		public string Regular { get; set; }

		public string TutorialDefaultFont { get; set; }

		/// <summary>
		/// Font names must be set before SetupUI, because SetupTopBar reads SemiBold when it builds
		/// the title label; on any platform other than iOS or Android they all stay null.
		/// </summary>
		public BasePage()
		{
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					Bold = TUFonts.IOSBold;
					SemiBold = TUFonts.IOSSemiBold;
					Italic = TUFonts.IOSItalic;
					Light = TUFonts.IOSLight;
					Regular = TUFonts.IOSRegular;
					TutorialDefaultFont = TUFonts.IOSTutorialDefaultFont;
					break;
				case Device.Android:
					Bold = TUFonts.AndroidBold;
					SemiBold = TUFonts.AndroidSemiBold;
					Italic = TUFonts.AndroidItalic;
					Light = TUFonts.AndroidLight;
					Regular = TUFonts.AndroidRegular;
					TutorialDefaultFont = TUFonts.AndroidTutorialDefaultFont;
					break;
			}
			SetupUI();
		}

		public void ShowEasterToast()
		{
			Xamarin.Forms.DependencyService.Get<IToastMessage>().ShowToast(":+1:");
		}

		bool DoubleBackToExitPressedOnce = false;

		/// <summary>
		/// Returning false lets the platform handle back (pop a page or leave), while returning
		/// true swallows the press, as it always does off Android. Example on Android: root page,
		/// no modal, flag clear gives a toast, sets the flag and returns true; a second press
		/// within two seconds finds the flag set and returns false.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				// on a pushed or modal page back only goes back; on a tab it leaves when pressed twice
				if (DoubleBackToExitPressedOnce || App.CurrentApp.Navigation.Navigation.ModalStack.Count > 0 || App.CurrentApp.Navigation.Navigation.NavigationStack.Count > 1)
				{
					return false;
				}
				else
				{
					DoubleBackToExitPressedOnce = true;
					Xamarin.Forms.DependencyService.Get<IToastMessage>().ShowToast("Premi nuovamente il tasto back per uscire da FenreTia");
					// Not awaited, so this method returns at once and the flag clears two seconds
					// later.
					ResetDoubleBack();
				}
			}
            return true;
        }

		async void ResetDoubleBack()
		{
			await Task.Delay(TimeSpan.FromSeconds(2));
			DoubleBackToExitPressedOnce = false;
		}

		void SetupUI()
		{
			// Hide navigation bar
			NavigationPage.SetHasNavigationBar(this, false);

			// Creates the page layout
			_MainLayout = new AbsoluteLayout();
			// Rows: 0 status bar, 1 top bar, 2 content taking all leftover height, 3 bottom bar;
			// zero spacing keeps the bars flush with the content.
			_MainGridContentLayout = new Grid { RowSpacing = 0 };
			_MainGridContentLayout.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Auto)
			});
			_MainGridContentLayout.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Auto)
			});
			_MainGridContentLayout.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			_MainGridContentLayout.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Auto)
			});
			_TopBar = new TUBar() { };
			_BottomBar = new TUBar() { };
			// Pads the top bar by twice and the bottom bar by three times TUConstants.Padding; on
			// other devices the bars keep their own padding.
			if (App.IsiPhoneX)
			{
				_TopBar.Padding = new Thickness(0, TUConstants.Padding * 2, 0, 0);
				_BottomBar.Padding = new Thickness(0, 0, 0, TUConstants.Padding * 3);
			}
			CloseKeyboardLayout = new MR.Gestures.AbsoluteLayout();

			// On iOS the layer stays in the tree and input transparency lets touches pass through
			// it; elsewhere it is shown or hidden instead.
			if (Device.RuntimePlatform == Device.iOS)
			{
				CloseKeyboardLayout.SetBinding(VisualElement.InputTransparentProperty, new Binding("CloseKeyboardInputTransparent"));
			}
			else
			{
				CloseKeyboardLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("CloseKeyboardIsVisible"));
			}
			

			// _TopBar must already exist here, since SetupTopBar assigns its Content.
			SetupTopBar();


			_PrivateContentLayout = new ExtendedContentView
			{
				BackgroundColor = TUColor.BackgroundColor,
				IsClippedToBorder = true,
				CornerRadius = Device.RuntimePlatform == Device.iOS ? TUConstants.CellCornerRadiusIos : TUConstants.CellCornerRadiusDroid
			};

			// Only Android fills row 0; elsewhere the row is empty and, being Auto, takes no
			// height.
			if (Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.Android)
			{
				_MainGridContentLayout.Children.Add(new TUStatusBar(), 0, 0);
			}
			_MainGridContentLayout.Children.Add(_TopBar, 0, 1);
			_MainGridContentLayout.Children.Add(_PrivateContentLayout, 0, 2);
			_MainGridContentLayout.Children.Add(_BottomBar, 0, 3);
			BackgroundColor = TUColor.Primary;

			
			// Starts hidden; once a binding context is set, its visibility and both commands come
			// from there.
			TutorialOverlayLayout = new TutorialOverlayView()
			{
				IsVisible = false
			};

			TutorialOverlayLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("TutorialOverlayLayoutIsVisible"));
			TutorialOverlayLayout.SetBinding(TutorialOverlayView.CloseTutorialOverlayCommandProperty, new Binding("CloseTutorialOverlayCommand"));
			TutorialOverlayLayout.SetBinding(TutorialOverlayView.ShowTutorialCommandProperty, new Binding("OpenCarouselTutorial"));

			// Sets up layout bounds and flags
			AbsoluteLayout.SetLayoutBounds(_MainGridContentLayout, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(_MainGridContentLayout, AbsoluteLayoutFlags.All);

			AbsoluteLayout.SetLayoutBounds(CloseKeyboardLayout, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(CloseKeyboardLayout, AbsoluteLayoutFlags.All);

			AbsoluteLayout.SetLayoutBounds(TutorialOverlayLayout, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(TutorialOverlayLayout, AbsoluteLayoutFlags.All);

			// Children added later draw on top, so the tutorial overlay covers the keyboard layer,
			// which in turn covers the grid.
			_MainLayout.Children.Add(_MainGridContentLayout);
			_MainLayout.Children.Add(CloseKeyboardLayout);
			_MainLayout.Children.Add(TutorialOverlayLayout);

			Content = _MainLayout;

		}

		/// <summary>
		/// Fills the top bar with a three-column grid: the sort image on the left, the bound title
		/// with an optional edit image in the centre, and the icon_quest image on the right. The
		/// two star columns split the width left after the Auto centre column equally, which keeps
		/// the title centred whatever the side contents are.
		/// </summary>
		void SetupTopBar()
		{
			var titleLabelInternal = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontFamily = SemiBold,
				FontSize = TUFonts.VeryBigFontSize,
				TextColor = Color.White
			};

			Image image_edit = new Image
			{
				Source = "edit",
				IsVisible = false
			};

			titleLabelInternal.SetBinding(Label.TextProperty, new Binding("TopBarTitle"));
			image_edit.SetBinding(Image.IsVisibleProperty, new Binding("TopBarImageVisibile"));

			StackLayout titleLabel = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = { titleLabelInternal, image_edit }
			};

			StackLayout rightIcon = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Children = { 
					new Image {
						Source = "icon_quest"
					}
				}
			};

			StackLayout leftIcon = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Children = { 
					new Image {
						Source = "sort"
					}
				}
			};

			Grid grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(TUConstants.TUBarHeight) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			// The left slot starts hidden, so a page must show it before its tap can be reached.
			TopBarLeftLayout = new ContentView
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Padding = new Thickness(TUConstants.Padding * 2, 0, 0, 0),
				IsVisible = false
			};

			TopBarCenterLayout = new ContentView
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			TopBarCenterLayout.IsEnabled = true;

			// Created as an MR.Gestures view so that its tap and long-press commands can be bound
			// below, even though the field is typed as a plain ContentView.
			TopBarRightLayout = new MR.Gestures.ContentView
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Padding = new Thickness(0, 0, TUConstants.Padding * 2, 0),
			};

			TopBarCenterLayout.Content = titleLabel;
			TopBarRightLayout.Content = rightIcon;
			TopBarLeftLayout.Content = leftIcon;

			TapGestureRecognizer centerTapped = new TapGestureRecognizer();
			// Reads the command at tap time, so a later change to TopBarCenterTapCommand takes
			// effect without re-adding the recognizer; a null or non-executable command makes the
			// tap do nothing.
			centerTapped.Tapped += (sender, e) => {
				if (TopBarCenterTapCommand != null && TopBarCenterTapCommand.CanExecute(null))
					TopBarCenterTapCommand.Execute(null);
			};
			TopBarCenterLayout.GestureRecognizers.Add(centerTapped);

			TopBarRightLayout.SetBinding(MR.Gestures.ContentView.TappedCommandProperty, "TopBarRightTap");
			TopBarRightLayout.SetBinding(MR.Gestures.ContentView.LongPressedCommandProperty, "TopBarRightLongPress");

			TapGestureRecognizer leftTapped = new TapGestureRecognizer();
			leftTapped.Tapped += (sender, e) => {
				if (LeftBarTapCommand != null && LeftBarTapCommand.CanExecute(null))
					LeftBarTapCommand.Execute(null);
			};
			TopBarLeftLayout.GestureRecognizers.Add(leftTapped);

			// The left tap reaches the binding context through this page-level binding of
			// LeftBarTapCommand, whereas the right slot binds its gesture commands directly on the
			// view.
			SetBinding(LeftBarTapCommandProperty, "TopBarLeftTap");

			grid.Children.Add(TopBarLeftLayout, 0, 0);
			grid.Children.Add(TopBarCenterLayout, 1, 0);
			grid.Children.Add(TopBarRightLayout, 2, 0);

			_TopBar.Content = grid;

		}
	}
}
