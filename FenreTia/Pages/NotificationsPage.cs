/*
 * Builds a notifications tab from code: a push-notification switch, a header showing the bound
 * city, and a list of notification cells, plus a separate tutorial overlay. Both are rebuilt each
 * time the binding context changes, and the view model supplies City, Notifications,
 * PushNotificationSwitchIsActive and the two cell commands. The tutorial arrow and caption sit in
 * a grid that callers can move vertically with updateTutorialOverlayPosition.
 */
using System;
using Xamarin.Forms;

using FenreTia.Pages.Cells;
using FenreTia.Helpers;

namespace FenreTia.Pages
{
    public class NotificationsPage : MainTabbedPage
    {

		public Grid NotificationSwitchLayout { get; set; }

		public Grid NotificationSwitchTutorialGrid { get; set; }

		/// <summary>
		/// Every binding context change rebuilds both layouts from scratch. This is needed because
		/// the cell template captures the current BindingContext as a fixed binding source, so a
		/// later context would not reach it otherwise.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			SetupUI();

			SetupTutorialOverlay();
		}

		/// <summary>
		/// Only the y coordinate is absolute, because the flags set in SetupTutorialOverlay make
		/// only the size proportional. For example, y = 120 puts the grid's top 120 units down
		/// while it still spans the full width and height. The grid exists only after the binding
		/// context has been set once.
		/// </summary>
		public void updateTutorialOverlayPosition(double y)
		{
			AbsoluteLayout.SetLayoutBounds(NotificationSwitchTutorialGrid, new Rectangle(0, y, 1, 1));
		}

		void SetupUI()
		{
			NotificationSwitchLayout = new Grid()
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				Margin = new Thickness(0, 0, 0, TUConstants.Padding * 2)
			};

			// The single Auto-height row is declared only on iOS; on other platforms the grid uses
			// its implicit row.
			if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
			{
				NotificationSwitchLayout.RowDefinitions.Add(new RowDefinition
				{
					Height = new GridLength(1f, GridUnitType.Auto)
				});
			}

			// The 4* and 1* columns split the width four to one: in 300 units, the label gets 240
			// and the switch gets 60.
			NotificationSwitchLayout.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(4.0, GridUnitType.Star)
			});

			NotificationSwitchLayout.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1.0, GridUnitType.Star)
			});

			// The middle span uses SemiBold so the phrase stands out between the two Light spans.
			// Both font families come from the base page.
			var formattedText = new FormattedString();
			formattedText.Spans.Add(new Span
			{
				Text = "Vuoi conoscere i prodotti disponibili in questa città? Attiva le ",
				FontSize = TUFonts.MediumFontSize,
				FontFamily = Light
			});
			formattedText.Spans.Add(new Span
			{
				Text = "notifiche push",
				FontSize = TUFonts.MediumFontSize,
				FontFamily = SemiBold
			});
			formattedText.Spans.Add(new Span
			{
				Text = ", disattivabili in qualsiasi momento.",
				FontSize = TUFonts.MediumFontSize,
				FontFamily = Light
			});

			var switchLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				TextColor = TUColor.TextColor,
				FormattedText = formattedText
			};

			var notificationSwitch = new Switch
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			// Switch.IsToggled binds two-way by default, so flipping the switch writes back to the
			// view model.
			notificationSwitch.SetBinding(Switch.IsToggledProperty, new Binding("PushNotificationSwitchIsActive"));
			
			NotificationSwitchLayout.Children.Add(switchLabel, 0, 0);
			NotificationSwitchLayout.Children.Add(notificationSwitch, 1, 0);

			var notificationsTitleBar = new Grid()
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				Margin = new Thickness(0, TUConstants.Padding)
			};

			if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
			{
				notificationsTitleBar.RowDefinitions.Add(new RowDefinition
				{
					Height = new GridLength(1f, GridUnitType.Auto)
				});
			}

			notificationsTitleBar.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1.0, GridUnitType.Auto)
			});

			notificationsTitleBar.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1.0, GridUnitType.Star)
			});

			notificationsTitleBar.Children.Add(new Label
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontFamily = SemiBold,
				FontSize = TUFonts.BigFontSize,
				TextColor = TUColor.TextColor,
				Text = "RICERCHE ATTIVE"
			}, 0, 0);

			var notificationsCityTitleLabel = new Label
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontFamily = SemiBold,
				FontSize = TUFonts.VeryBigFontSize,
				TextColor = TUColor.Primary,
				HorizontalTextAlignment = TextAlignment.End,
			};
			notificationsCityTitleLabel.SetBinding(Label.TextProperty, new Binding("City"));

			notificationsTitleBar.Children.Add(notificationsCityTitleLabel, 1, 0);

			var notificationsCellTemplate = new DataTemplate(typeof(NotificationCell));
			// These bindings use the page's view model as an explicit source, so each recycled
			// cell invokes the page-level commands instead of looking them up on its own list
			// item.
			notificationsCellTemplate.SetBinding(NotificationCell.CellTapCommandProperty, new Binding("NotificationCellTap", source: BindingContext));
			notificationsCellTemplate.SetBinding(NotificationCell.DeleteTapCommandProperty, new Binding("NotificationDeleteTap", source: BindingContext));

			var notificationsList = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				BackgroundColor = Color.Transparent,
				ItemTemplate = notificationsCellTemplate,
				HasUnevenRows = true,
				SeparatorVisibility = SeparatorVisibility.None,
			};
			notificationsList.SetBinding(ListView.ItemsSourceProperty, new Binding("Notifications"));
			// Selection is cleared right away so rows never stay highlighted. Taps reach the view
			// model through the cell commands, not through SelectedItem.
			notificationsList.ItemSelected += (sender, e) =>
			{
				var selectedListView = ((ListView)sender);
				selectedListView.SelectedItem = null;
			};

			var metaLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				BackgroundColor = TUColor.BackgroundColor,
				Spacing = 0,
				Padding = TUConstants.Padding * 2
			};

			// The children stack in this order: switch row, a one-unit divider, the title bar,
			// another divider, then the list, which fills the remaining height.
			metaLayout.Children.Add(NotificationSwitchLayout);
			metaLayout.Children.Add(new BoxView { 
				Color = TUColor.TextColor, 
				HeightRequest = 1 
			});
			metaLayout.Children.Add(notificationsTitleBar);
			metaLayout.Children.Add(new BoxView { 
				Color = TUColor.TextColor, 
				HeightRequest = 1 
			});
			metaLayout.Children.Add(notificationsList);

			ContentLayout = metaLayout;
		}

		void SetupTutorialOverlay()
		{
			NotificationSwitchTutorialGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				RowSpacing = 0,
				ColumnSpacing = 0,
				Padding = new Thickness(TUConstants.Padding, 0)
			};

			NotificationSwitchTutorialGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1.0, GridUnitType.Star)
			});

			// There are three Auto rows: the arrow goes in row 0 and the caption in row 1, while
			// row 2 is left empty.
			NotificationSwitchTutorialGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1.0, GridUnitType.Auto)
			});

			NotificationSwitchTutorialGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1.0, GridUnitType.Auto)
			});

			NotificationSwitchTutorialGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1.0, GridUnitType.Auto)
			});

			NotificationSwitchTutorialGrid.Children.Add(new Label
			{
				Style = TUConstants.TutorialOverlayTextStyle,
				Text = "Interruttore\nnotifiche\nPush"
			}, 0, 1);

			// Rotating the arrow by 180 degrees turns the artwork around so it points the other
			// way toward the switch.
			NotificationSwitchTutorialGrid.Children.Add(new Image
			{
				Source = "tutorial_overlay_arrow",
				Rotation = 180
			}, 0, 0);

			AbsoluteLayout.SetLayoutBounds(NotificationSwitchTutorialGrid, new Rectangle(0, 0, 1, 1));
			// SizeProportional keeps x and y absolute, which is why updateTutorialOverlayPosition
			// can pass y in layout units.
			AbsoluteLayout.SetLayoutFlags(NotificationSwitchTutorialGrid, AbsoluteLayoutFlags.SizeProportional);

			var tutorialOverlay = new Image
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Source = "tutorial_overlay_notifiche",
				Aspect = Aspect.AspectFit
			};
			AbsoluteLayout.SetLayoutBounds(tutorialOverlay, new Rectangle(0, 0, 1, 1));
			// With All flags, the bounds (0, 0, 1, 1) are fractions, so the overlay image fills
			// the whole layout.
			AbsoluteLayout.SetLayoutFlags(tutorialOverlay, AbsoluteLayoutFlags.All);

			var absoluteLayout = new AbsoluteLayout();
			absoluteLayout.Children.Add(NotificationSwitchTutorialGrid);
			// The image is added after the arrow grid, so it is drawn on top of it.
			absoluteLayout.Children.Add(tutorialOverlay);
			TutorialOverlayLayout.ContentLayout = absoluteLayout;
		}
    }
}
