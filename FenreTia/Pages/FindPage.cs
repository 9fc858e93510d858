/*
 * Builds, in code, a product-search page with a push-notification prompt row, a search bar, a
 * pull-to-refresh product list that loads more as it scrolls, an empty-list message laid over that
 * list, and a hidden sort picker. Each of these is wired by string bindings to properties and
 * commands of the page's binding context. SetupUI runs in the constructor and again on every
 * binding-context change, each time replacing the public control properties and ContentLayout with
 * new instances. The tutorial overlay is built only on binding-context change. When the page was
 * opened from a notification, the back button goes to the notifications page model instead.
 */
using System;
using Xamarin.Forms;
using FenreTia.PageModels;
using FenreTia.Renderers;
using FenreTia.Helpers;
using FenreTia.Pages.Cells;
using FenreTia.Views;
using Evdelia.Views;
using Evdelia.Views.TKPicker;
namespace FenreTia.Pages
{
public class FindPage : MainTabbedPage
{
public FindSearchBar SearchBar { get; set; }
public LazyLoadingListView ProductsListView {get;set;}
public StackLayout SearchBarLayout {get;set;}
public TKPicker SelectSortPicker {get; set;}

/// <summary>
/// Defaults to false and is bound one-way in SetupUI, so the binding context decides how the back
/// button behaves.
/// </summary>
public static readonly BindableProperty ShownFromNotificationProperty =
		BindableProperty.Create("ShownFromNotification",
								typeof(bool),
								typeof(FindPage),
								false,
							    BindingMode.OneWay);
public bool ShownFromNotification {
	get { return (bool)GetValue (ShownFromNotificationProperty); }
	set {
		SetValue (ShownFromNotificationProperty, value);
	}
}

public FindPage()
{	
	SetupUI ();
}

/// <summary>
/// The template bindings below capture BindingContext as their source when SetupUI runs, so the UI
/// is rebuilt here to point the cell commands at the new context.
/// </summary>
protected override void OnBindingContextChanged()
{
    base.OnBindingContextChanged();
    SetupUI ();
    SetupTutorialOverlay ();
}

/// <summary>
/// Returning true marks the back press as handled, so the page is not popped after the push to the
/// notifications page model.
/// </summary>
protected override bool OnBackButtonPressed()
{
	if (ShownFromNotification) {
		((FindPageModel)BindingContext).CoreMethods.PushPageModel<NotificationsPageModel>();	
	} else {
		return base.OnBackButtonPressed();
	}

	return true;
}

private void SetupUI()
{
	SetBinding(BasePage.TopBarCenterTapCommandProperty, new Binding ("TopBarCenterTap"));
	SetBinding(ShownFromNotificationProperty, new Binding ("ShownFromNotification"));

	// TopBarLeftLayout is inherited from the base page and is shown on this page.
	TopBarLeftLayout.IsVisible = true;

	SelectSortPicker = new TKPicker(){
		Title = "Ordina",
		IsVisible = false,
	};
	// Entries come from SortingList and show their Text property; the chosen entry flows to
	// SelectedSort.
	SelectSortPicker.SetBinding (Picker.ItemsSourceProperty, new Binding ("SortingList"));
	SelectSortPicker.ItemDisplayBinding = new Binding ("Text");
	SelectSortPicker.SetBinding (Picker.SelectedItemProperty, new Binding ("SelectedSort"));
	SelectSortPicker.SetBinding (IsFocusedProperty, new Binding ("SortPickerIsFocused"));

	// Notification Switch
	var pnsGrid = new Grid {
		RowSpacing = 0,
		ColumnSpacing = 0,
		Padding = TUConstants.Padding * 2,
	};

	// Only iOS gets an explicit auto-height row; on other platforms the grid has no row
	// definitions and places both children in row 0.
	if (Device.RuntimePlatform == Device.iOS)
		pnsGrid.RowDefinitions.Add (new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)});
	
	// Star widths of 4 and 1 split the available width 4:1, so with 250 units left after padding
	// the label gets 200 and the switch gets 50.
	pnsGrid.ColumnDefinitions.Add(new ColumnDefinition (){ Width = new GridLength(4, GridUnitType.Star) });
	pnsGrid.ColumnDefinitions.Add(new ColumnDefinition (){ Width = new GridLength(1, GridUnitType.Star) });
	// The whole prompt row collapses when PushNotificationSwitchIsVisible is false.
	pnsGrid.SetBinding (IsVisibleProperty, new Binding ("PushNotificationSwitchIsVisible"));

	// Three spans share one font size and alternate Light, SemiBold and Light, so only the middle
	// phrase is emphasised.
	var pnsState = new FormattedString ();
	pnsState.Spans.Add (new Span () {
		Text = "Vuoi conoscere i prodotti disponibili in questa città? Attiva le ",    	
    	FontSize = TUFonts.MediumFontSize,
		FontFamily = Light,
	});
	pnsState.Spans.Add (new Span () {
		Text = "notifiche push",
		FontSize = TUFonts.MediumFontSize,
		FontFamily = SemiBold,
	});
	pnsState.Spans.Add (new Span () {
		Text = ", disattivabili in qualsiasi momento.",    	
    	FontSize = TUFonts.MediumFontSize,
		FontFamily = Light,
	});

	var pnsStateLabel = new Label {
		HorizontalOptions = LayoutOptions.FillAndExpand,
		VerticalOptions = LayoutOptions.CenterAndExpand,
		TextColor = TUColor.TextColor,
		FormattedText = pnsState,
	};


	var pnsSwitch = new Switch {
		HorizontalOptions = LayoutOptions.EndAndExpand,
		VerticalOptions = LayoutOptions.CenterAndExpand,
	};
	pnsSwitch.SetBinding (Switch.IsToggledProperty, new Binding ("PushNotificationSwitchIsActive"));

	pnsGrid.Children.Add (pnsStateLabel, 0, 0);
	pnsGrid.Children.Add (pnsSwitch, 1, 0);


	// SearchBar
	SearchBar = new FindSearchBar () {
		HorizontalOptions = LayoutOptions.FillAndExpand,
		Placeholder = "iPhone 7, Samsung Galaxy S8, ...",
		FontFamily = SemiBold,
		FontSize = TUFonts.VeryBigFontSize,
	};
	// Android gets a fixed height of 40; on other platforms the height is left to the control.
	if (Device.RuntimePlatform == Device.Android) {
		SearchBar.HeightRequest = 40;
	}
	SearchBar.SetBinding (Xamarin.Forms.SearchBar.TextProperty, new Binding ("SearchFilter"));
	SearchBar.SetBinding (IsFocusedProperty, new Binding ("SearchIsFocused"));
	SearchBar.SetBinding (Xamarin.Forms.SearchBar.SearchCommandProperty, new Binding ("SearchCommand"));
	// Focus is dropped only on a change from non-empty to empty text, such as clearing the field,
	// and not when typing starts from an empty field.
	SearchBar.TextChanged += (sender, e) => {
		// Unfocus the search bar when its text is cleared
		if (String.IsNullOrEmpty(e.NewTextValue) && !String.IsNullOrEmpty(e.OldTextValue))
			SearchBar.Unfocus();
	};
   
	SearchBarLayout = new StackLayout () {
		HorizontalOptions = LayoutOptions.FillAndExpand,
		Children = {
			SearchBar,
		}
    };


	// ListView
	var template = new DataTemplate(typeof(ProductCell));
	// The last argument sets the binding source to the page's current BindingContext, so each cell
	// command resolves against the page model rather than the product item bound to the cell.
	template.SetBinding (ProductCell.DetailsTapCommandProperty, new Binding ("DetailsTap", BindingMode.Default, null, null, null, BindingContext));
	template.SetBinding (ProductCell.WhatsappTapCommandProperty, new Binding ("WhatsappTap", BindingMode.Default, null, null, null, BindingContext));
	template.SetBinding (ProductCell.MapTapCommandProperty, new Binding ("MapTap", BindingMode.Default, null, null, null, BindingContext));
	template.SetBinding (ProductCell.CallTapCommandProperty, new Binding ("CallTap", BindingMode.Default, null, null, null, BindingContext));
	template.SetBinding (ProductCell.MailTapCommandProperty, new Binding ("MailTap", BindingMode.Default, null, null, null, BindingContext));
	template.SetBinding (ProductCell.MessengerTapCommandProperty, new Binding ("MessengerTap", BindingMode.Default, null, null, null, BindingContext));
	template.SetBinding (SwipeableCell.ShareTapCommandProperty, new Binding ("ShareTap", BindingMode.Default, null, null, null, BindingContext));
	template.SetBinding (ProductCell.CellSwipedCommandProperty, new Binding ("CellSwiped", BindingMode.Default, null, null, null, BindingContext));
	template.SetBinding (ProductCell.CellPannedCommandProperty, new Binding ("CellPanned", BindingMode.Default, null, null, null, BindingContext));
	// TwoWay lets a cell write the product it swiped back to SwipedProduct on the page model.
	template.SetBinding (ProductCell.SwipedProductProperty, new Binding ("SwipedProduct", BindingMode.TwoWay, null, null, null, BindingContext));

	// RecycleElement reuses cell instances while scrolling, so cells are fed through bindings
	// instead of being built per item.
	ProductsListView = new LazyLoadingListView (ListViewCachingStrategy.RecycleElement) {
		BackgroundColor = Color.Transparent,
		ItemTemplate = template,
		HasUnevenRows = true,
		SeparatorVisibility = SeparatorVisibility.None, 
		IsPullToRefreshEnabled = true,
	};
	ProductsListView.SetBinding (ListView.IsRefreshingProperty, new Binding ("IsRefreshing"));
	ProductsListView.SetBinding (ListView.RefreshCommandProperty, new Binding ("RefreshCommand"));
	ProductsListView.SetBinding (LazyLoadingListView.ItemsSourceProperty, new Binding ("Products"));
	// LoadProductCommand is the list's load-more hook, separate from RefreshCommand, which is used
	// for pull-to-refresh.
	ProductsListView.SetBinding (LazyLoadingListView.LoadMoreCommandProperty, new Binding ("LoadProductCommand"));
	// Clears the selection straight away, so tapped rows stay unhighlighted and the same row can
	// raise ItemSelected again.
	ProductsListView.ItemSelected += (sender, e) => ((ListView)sender).SelectedItem = null;

	// Empty List Message
	var emptyLayout = new AbsoluteLayout {
		HorizontalOptions = LayoutOptions.FillAndExpand, 
		VerticalOptions = LayoutOptions.FillAndExpand,
	};

	// InputTransparent lets touches pass through the label to the list it covers.
	var emptyLabel = new Label {
		HorizontalOptions = LayoutOptions.FillAndExpand, 
		VerticalOptions = LayoutOptions.FillAndExpand,
		HorizontalTextAlignment = TextAlignment.Center,
		VerticalTextAlignment = TextAlignment.Start,
		TextColor = TUColor.LightTextColor,
		FontSize = TUFonts.MediumFontSize,
		FontFamily = Bold,
		Margin = TUConstants.Padding * 2,
		InputTransparent = true,
	};

	emptyLabel.SetBinding (Label.TextProperty, new Binding ("EmptyListMessage"));
	emptyLabel.SetBinding (BasePage.IsVisibleProperty, new Binding ("EmptyListMessageIsVisible"));

	// With all flags set, the rectangle (0,0,1,1) is proportional, so the list and the label each
	// fill the whole layout. The label is added second, so it is drawn on top.
	emptyLayout.Children.Add (ProductsListView, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);
	emptyLayout.Children.Add (emptyLabel, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);

	// Page
	ContentLayout = new StackLayout {
		VerticalOptions = LayoutOptions.FillAndExpand,
		Orientation = StackOrientation.Vertical,
		BackgroundColor = TUColor.BackgroundColor,
		Spacing = 0,
		Padding = 0,
		Children = {
			pnsGrid,
			SearchBarLayout,
			emptyLayout,
			SelectSortPicker,
		},
	};
}

/// <summary>
/// Three equal columns; rows 0 and 1 size to their content and row 2 takes the remaining height.
/// </summary>
private void SetupTutorialOverlay()
{
	var mainGrid = new Grid {
		HorizontalOptions = LayoutOptions.FillAndExpand,
		VerticalOptions = LayoutOptions.FillAndExpand,
		RowSpacing = 0,
		ColumnSpacing = 0,
		Padding = 0,
	};

	mainGrid.ColumnDefinitions.Add (new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) });
	mainGrid.ColumnDefinitions.Add (new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) });
	mainGrid.ColumnDefinitions.Add (new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) });

	mainGrid.RowDefinitions.Add (new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)});
	mainGrid.RowDefinitions.Add (new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)});
	mainGrid.RowDefinitions.Add (new RowDefinition{Height = new GridLength(1, GridUnitType.Star)});

	//  generale
	var img = new Image {
		HorizontalOptions = LayoutOptions.FillAndExpand,
		VerticalOptions = LayoutOptions.CenterAndExpand,
		Source = "tutorial_overlay_cercamodello",
		Aspect = Aspect.AspectFit,
	};

	// Children.Add takes column then row: each caption sits in row 1 under a rotated arrow in row
	// 0 of the same column, and column 2 is left empty in those rows.
	mainGrid.Children.Add ( 
		new Label {
			Style = TUConstants.TutorialOverlayTextStyle,
			VerticalTextAlignment = TextAlignment.Start,
			Text = "Filtri\ndi ricerca",
		}, 
		0,
		1
	);
	mainGrid.Children.Add ( 
		new Image {
			Rotation = 180,
			Source = "tutorial_overlay_arrow",
		}, 
		0,
		0
	);
	mainGrid.Children.Add ( 
		new Label {
			Style = TUConstants.TutorialOverlayTextStyle,
			VerticalTextAlignment = TextAlignment.Start,
			Text = "Cambia\nla città",
		}, 
		1,
		1
	);
	mainGrid.Children.Add ( 
		new Image {
			Rotation = 180,
			Source = "tutorial_overlay_arrow",
		}, 
		1,
		0
	);

	mainGrid.Children.Add (
		img, 0, 2
	);
	// The main tutorial image spans all three columns of the bottom star row.
	Grid.SetColumnSpan (img, 3);

	// Replaces whatever overlay content the base page held, so each binding-context change
	// installs a fresh grid.
	TutorialOverlayLayout.ContentLayout = mainGrid;
}
}
}
