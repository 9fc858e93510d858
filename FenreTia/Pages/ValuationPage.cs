/*
 * Builds a device valuation screen whose whole UI is created in code each time the binding context
 * changes. OnBindingContextChanged calls SetupLayout and then SetupTutorialOverlay. SetupLayout
 * places a resellers list, which carries the search box, valuation details and loading or error
 * messages as its scrolling header, under an autocomplete list in one relative layout. Nearly
 * every value and command is bound by property name to the view model.
 * updateTutorialOverlayPosition then uses the search box position to choose which tutorial hint is
 * shown, so it needs both setup methods to have run first.
 */
using System.Windows.Input;

using Xamarin.Forms;

using Evdelia.Renderers;

using CrossPlatformTintedImage;

using FenreTia.Renderers;
using FenreTia.Helpers;
using FenreTia.Pages.Cells;

namespace FenreTia.Pages
{
public class ValuationPage : MainTabbedPage
{
/// <summary>
/// Suggestion list for device models; it is added after the resellers list, so it is drawn above it
/// when visible.
/// </summary>
private ExtendedListView _autocompleteListView { get; set; }
/// <summary>
/// These bindable properties hold view-model commands that the page's event handlers run by hand,
/// because neither the selection event nor the gesture tap takes a command directly.
/// </summary>
public static readonly BindableProperty SearchClearTapCommandProperty = BindableProperty.Create("SearchClearTapCommand", typeof(ICommand), typeof(ValuationPage), null, BindingMode.OneWay);
public static readonly BindableProperty DeviceSelectedCommandProperty = BindableProperty.Create("DeviceSelectedCommand", typeof(ICommand), typeof(ValuationPage), null, BindingMode.OneWay);

#region BindableProperties

public ICommand SearchClearTapCommand
{
    get { return (ICommand)GetValue(SearchClearTapCommandProperty); }
    set { SetValue(SearchClearTapCommandProperty, value); }
}

public ICommand DeviceSelectedCommand
{
    get { return (ICommand)GetValue(DeviceSelectedCommandProperty); }
    set { SetValue(DeviceSelectedCommandProperty, value); }
}

#endregion

public Entry SearchKeyEntry { get; set; }
public AbsoluteLayout SearchKeyAbsoluteLayout { get; set; }
public StackLayout ValuationLayout { get; set; }
public StackLayout ValuationResellersLayout { get; set; }

/// <summary>
/// Its Header holds the search and valuation area, so that whole area scrolls together with the
/// reseller rows.
/// </summary>
public ExtendedListView ValuationResellersListView { get; set; }
public ValuationProductCell ValuationProductCell { get; set; }

private Grid _searchKeyTutorialGrid { get; set; }
private Image _swipeTutorialImage { get; set; }
/// <summary>
/// Vertical scroll offset subtracted from the search box position when the tutorial overlay is
/// placed.
/// </summary>
private double _scrollPosition { get; set; }

#region Public Methods

/// <summary>
/// Needs SearchKeyAbsoluteLayout and _searchKeyTutorialGrid, so calling it before the binding
/// context is first set throws a null reference.
/// </summary>
public void updateTutorialOverlayPosition()
{
    // When the search box's Y is at or above the scroll offset, it counts as scrolled out of view,
    // so the swipe hint is shown in place of the search hint.
    if (SearchKeyAbsoluteLayout.Y - _scrollPosition <= 0)
    {
        _searchKeyTutorialGrid.IsVisible = false;
        _swipeTutorialImage.IsVisible = true;
        return;
    }

    // Places the hint grid just below the search box. With Y = 150, Height = 40 and a scroll of
    // 50, its top is 150 + 40 - 50 = 140. Only the size is proportional, so 140 is in device
    // units.
    AbsoluteLayout.SetLayoutBounds(_searchKeyTutorialGrid, new Rectangle(0, SearchKeyAbsoluteLayout.Y + SearchKeyAbsoluteLayout.Height - _scrollPosition, 1, 1));
    _searchKeyTutorialGrid.IsVisible = true;
    _swipeTutorialImage.IsVisible = false;
}

#endregion

#region - Overrides -

/// <summary>
/// A new binding context rebuilds the whole page and overlay, replacing the earlier views and
/// bindings.
/// </summary>
protected override void OnBindingContextChanged()
{
    base.OnBindingContextChanged();

    // The layout must be built before the overlay, because updateTutorialOverlayPosition reads
    // SearchKeyAbsoluteLayout, which is created here.
    SetupLayout();
    SetupTutorialOverlay();
}

#endregion

#region Private Methods

private void SetupLayout()
{
    var contentRelativeLayout = new RelativeLayout
    {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        BackgroundColor = TUColor.BackgroundColor
    };

    // Each binding below takes the page's current BindingContext as its Source. The cell commands
    // therefore reach the page's view model rather than the reseller item bound to the row.
    DataTemplate resellerDataTemplate = new DataTemplate(typeof(ValuationSwipeableResellerCell));

    resellerDataTemplate.SetBinding(ValuationSwipeableResellerCell.TapOnResellerCellCommandProperty, new Binding("TapOnResellerCell", BindingMode.Default, null, null, null, BindingContext));
    resellerDataTemplate.SetBinding(ValuationSwipeableResellerCell.WhastappTapCommandProperty, new Binding("WhatsappTap", BindingMode.Default, null, null, null, BindingContext));
    resellerDataTemplate.SetBinding(ValuationSwipeableResellerCell.MapTapCommandProperty, new Binding("MapTap", BindingMode.Default, null, null, null, BindingContext));
    resellerDataTemplate.SetBinding(ValuationSwipeableResellerCell.CallTapCommandProperty, new Binding("CallTap", BindingMode.Default, null, null, null, BindingContext));
    resellerDataTemplate.SetBinding(ValuationSwipeableResellerCell.MailTapCommandProperty, new Binding("MailTap", BindingMode.Default, null, null, null, BindingContext));
    resellerDataTemplate.SetBinding(ValuationSwipeableResellerCell.MessengerTapCommandProperty, new Binding("MessengerTap", BindingMode.Default, null, null, null, BindingContext));
    resellerDataTemplate.SetBinding(ValuationSwipeableResellerCell.CellSwipedCommandProperty, new Binding("CellSwiped", BindingMode.Default, null, null, null, BindingContext));

    // TwoWay lets a cell write the row it swiped back to the view model's SwipedReseller.
    resellerDataTemplate.SetBinding(ValuationSwipeableResellerCell.SwipedResellerProperty, new Binding("SwipedReseller", BindingMode.TwoWay, null, null, null, BindingContext));

    // RecycleElement reuses cell instances while scrolling, so cells must get all their state
    // through bindings.
    ValuationResellersListView = new ExtendedListView(ListViewCachingStrategy.RecycleElement)
    {
        BackgroundColor = TUColor.BackgroundColor,
        ItemTemplate = resellerDataTemplate,
        HasUnevenRows = true,
        SeparatorVisibility = SeparatorVisibility.None,
        IsPullToRefreshEnabled = false
    };

    ValuationResellersListView.SetBinding(ExtendedListView.ItemsSourceProperty, new Binding("Resellers"));

    // The resellers list fills the whole parent.
    contentRelativeLayout.Children.Add(ValuationResellersListView, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToParent((parent) => { return parent.Height; }));

    // Must run after ValuationResellersListView exists, because it assigns that list's Header.
    SetupMainScrollViewContent();

    DataTemplate autocompleteTemplate = new DataTemplate(typeof(TextCell));

    autocompleteTemplate.SetValue(TextCell.TextColorProperty, TUColor.TextColor);
    autocompleteTemplate.SetBinding(TextCell.TextProperty, "Label");

    // The autocomplete ItemSelected handler below runs this command, so the binding is set up
    // before any item can be picked.
    this.SetBinding(DeviceSelectedCommandProperty, new Binding("DeviceModelTapCommand"));

    _autocompleteListView = new ExtendedListView(ListViewCachingStrategy.RetainElement)
    {
        CornerRadius = 5.0,
        ItemTemplate = autocompleteTemplate,
        BackgroundColor = TUColor.BackgroundColor
    };

    _autocompleteListView.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
    {
        // The handler also fires with a null SelectedItem when the selection is cleared at its
        // end. This guard stops that second call from running the command.
        if(e == null || e.SelectedItem == null) { return; }

        if (DeviceSelectedCommand != null && DeviceSelectedCommand.CanExecute(e.SelectedItem))
        {
            DeviceSelectedCommand.Execute(e.SelectedItem);
        }

        (sender as ListView).SelectedItem = null;
    };

    _autocompleteListView.SetBinding(IsVisibleProperty, new Binding("AutocompleteIsVisible"));
    _autocompleteListView.SetBinding(ExtendedListView.ItemsSourceProperty, new Binding("DeviceModels"));

    // Extra top offset per platform; other platforms keep only the base padding. If Padding were
    // 10, Android gives 50, the list starts at y = 60 and its height is parent height minus 70.
    double topPadding = TUConstants.Padding;

    switch (Device.RuntimePlatform)
    {
        case Device.Android:

            topPadding += 40;
            break;

        case Device.iOS:

            topPadding += 30;
            break;
    }

    // The x inset is 2 × Padding and the width leaves 4 × Padding, so the list is centred with a 2
    // × Padding margin on each side.
    contentRelativeLayout.Children.Add(
        _autocompleteListView,
        Constraint.Constant(TUConstants.Padding * 2),
        Constraint.Constant(topPadding + TUConstants.Padding),
        Constraint.RelativeToParent(parent => parent.Width - (TUConstants.Padding * 4)),
        Constraint.RelativeToParent(parent => parent.Height - topPadding -(TUConstants.Padding * 2))
    );

    // Replacing ContentLayout drops any layout built by an earlier binding context change.
    ContentLayout = contentRelativeLayout;
    ContentLayout.BackgroundColor = TUColor.BackgroundColor;
}

private void SetupMainScrollViewContent()
{
    var scrollLayoutTitle = new Label()
    {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalTextAlignment = TextAlignment.Center,
        HorizontalTextAlignment = TextAlignment.Center,
        FontSize = TUFonts.VeryBigFontSize,
        FontFamily = Light,
        TextColor = TUColor.TextColor,

        Text = "SCOPRI IL VALORE\nDEL TUO DISPOSITIVO",
        Margin = new Thickness(0, TUConstants.Padding * 2, 0, TUConstants.Padding),
    };

    var scrollLayoutTitle2 = new Label()
    {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalTextAlignment = TextAlignment.Center,
        HorizontalTextAlignment = TextAlignment.Center,
        FontSize = TUFonts.BigFontSize,
        FontFamily = Light,
        TextColor = TUColor.LightTextColor,

        Text = "INSERISCI MARCA E MODELLO"
    };


    SearchKeyEntry = new Entry
    {
        BackgroundColor = Color.White,
        Placeholder = "Iphone, Samsung, ...",
        FontSize = TUFonts.BigFontSize,
        FontFamily = Light
    };

    // These bindings use the page's BindingContext at the time, since the Entry's own context is
    // inherited from its parent.
    SearchKeyEntry.SetBinding(Entry.IsFocusedProperty, new Binding("SearchKeyEntryIsFocused"));
    SearchKeyEntry.SetBinding(Entry.TextProperty, new Binding("SearchKeyText", BindingMode.TwoWay));

    // Proportional bounds (0, 0, 1, 1) with flag All make the Entry fill the absolute layout. The
    // clear button added later sits on top of it.
    AbsoluteLayout.SetLayoutBounds(SearchKeyEntry, new Rectangle(0, 0, 1, 1));
    AbsoluteLayout.SetLayoutFlags(SearchKeyEntry, AbsoluteLayoutFlags.All);

    var scrollLayoutSearchClearImage = new Image()
    {
        HorizontalOptions = LayoutOptions.CenterAndExpand,
        VerticalOptions = LayoutOptions.CenterAndExpand,
        Aspect = Aspect.AspectFit,
        HeightRequest = 20,
        Margin = new Thickness(TUConstants.Padding, 0),
        Source = "delete"
    };

    var scrollLayoutSearchClearImageTapHandlerLayout = new MR.Gestures.StackLayout()
    {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,

        Children =
            {
                scrollLayoutSearchClearImage
            }
    };

    scrollLayoutSearchClearImageTapHandlerLayout.SetBinding(IsVisibleProperty, new Binding("SearchClearImageIsVisible"));

    // With position proportional, x = 1 puts the button at the right edge and y = .5 centres it
    // vertically. Proportional height 1 makes it as tall as the entry.
    AbsoluteLayout.SetLayoutBounds(scrollLayoutSearchClearImageTapHandlerLayout, new Rectangle(1, .5, scrollLayoutSearchClearImageTapHandlerLayout.Width, 1));
    AbsoluteLayout.SetLayoutFlags(scrollLayoutSearchClearImageTapHandlerLayout, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);

    // The clear command is checked and run with a null parameter.
    scrollLayoutSearchClearImageTapHandlerLayout.Tapped += (s, e) =>
    {
        if (SearchClearTapCommand != null && SearchClearTapCommand.CanExecute(null))
        {
            SearchClearTapCommand.Execute(null);
        }
    };

    SetBinding(SearchClearTapCommandProperty, new Binding("SearchClearTap"));

    // Child order sets drawing order, so the clear button stays tappable over the entry.
    SearchKeyAbsoluteLayout = new AbsoluteLayout
    {
        Children =
        {
            SearchKeyEntry,
            scrollLayoutSearchClearImageTapHandlerLayout
        }
    };

    // A fixed 200 height keeps the product area's size steady however its bound image or text
    // loads.
    ValuationProductCell = new ValuationProductCell()
    {
        HeightRequest = 200
    };

    ValuationProductCell.SetBinding(ValuationProductCell.ValuationModelProperty, new Binding("ValuationModel"));
    ValuationProductCell.SetBinding(ValuationProductCell.ValuationPriceProperty, new Binding("ValuationPrice"));
    ValuationProductCell.SetBinding(ValuationProductCell.ValuationImageUrlProperty, new Binding("ValuationImageUrl"));

    var resellersSubtitle = new Label()
    {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        HorizontalTextAlignment = TextAlignment.Center,

        Margin = new Thickness(0, TUConstants.Padding, 0, 0),
        FontFamily = Light,
        FontSize = TUFonts.VeryBigFontSize,
        TextColor = TUColor.TextColor,

        Text = "VISUALIZZA LA LISTA DI RIVENDITORI\nPRESENTI NELLA TUA ZONA"
    };

    var resellersSubtitle2 = new Label()
    {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        HorizontalTextAlignment = TextAlignment.Center,

        FontFamily = Light,
        FontSize = TUFonts.MediumFontSize,
        TextColor = TUColor.TextColor,

        Text = "Contattali per concordare la valutazione\ne portare a termine la vendita."
    };

    var swipeResellersSubtitleImage = new TintedImage()
    {
        Source = "arrow",
        TintColor = TUColor.Primary,

        HorizontalOptions =  LayoutOptions.Center,
        VerticalOptions = LayoutOptions.Center,
        Margin = TUConstants.Padding * 2,
        Rotation = 90
    };

    var resellersSubtitle3 = new Label()
    {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        HorizontalTextAlignment = TextAlignment.Center,

        FontFamily = Light,
        FontSize = TUFonts.SmallFontSize,
        TextColor = TUColor.TextColor,

        Text = "Ogni rivenditore è autonomo e indipendente\ned applica i propri listini."
    };

    var emptyResellersMessage = new Label()
    {
        HorizontalOptions = LayoutOptions.CenterAndExpand,
        VerticalOptions = LayoutOptions.StartAndExpand,
        HorizontalTextAlignment = TextAlignment.Center,

        TextColor = TUColor.LightTextColor,
        FontSize = TUFonts.MediumFontSize,
        FontFamily = Bold,
        Margin = TUConstants.Padding * 2,

        InputTransparent = true
    };

    // This message is not hit-testable, so taps pass through it.
    emptyResellersMessage.SetBinding(Label.TextProperty, new Binding("EmptyListMessage"));
    emptyResellersMessage.SetBinding(IsVisibleProperty, new Binding("EmptyListMessageIsVisible"));

    var valuationResellersInnerLayout = new StackLayout
    {
        HorizontalOptions =  LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand
    };

    var emptyValuationMessage = new ExtendedLabel()
    {
        HorizontalOptions = LayoutOptions.Center,
        VerticalOptions = LayoutOptions.Center,

        HorizontalTextAlignment = TextAlignment.Center
    };

    // The error label and the activity indicator below are shown by separate view-model flags, so
    // the loading and error states can each be turned on alone.
    emptyValuationMessage.SetBinding(IsVisibleProperty, new Binding("ValuationResellerErrorOnLoading"));
    emptyValuationMessage.SetBinding(Label.TextProperty, new Binding("ValuationResellerError"));

    var activityIndicator = new ActivityIndicator
    {
        HorizontalOptions = LayoutOptions.Center,
        VerticalOptions = LayoutOptions.Center,
        IsRunning = false,
        IsVisible = false
    };

    // One flag drives both visibility and spinning, so the indicator only animates while it is
    // shown.
    activityIndicator.SetBinding(IsVisibleProperty, new Binding("ValuationResellerOnLoading"));
    activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("ValuationResellerOnLoading"));

    valuationResellersInnerLayout.Children.Add(activityIndicator);
    valuationResellersInnerLayout.Children.Add(emptyValuationMessage);

    // Starts hidden and then follows ValuationLayoutIsVisible, so it does not show before the
    // binding first resolves.
    ValuationLayout = new StackLayout
    {
        Orientation = StackOrientation.Vertical,
        IsVisible = false,
        Spacing = 0,
        Padding = new Thickness(TUConstants.Padding, 0),
        Children =
        {
            ValuationProductCell,
            resellersSubtitle,
            resellersSubtitle2,
            swipeResellersSubtitleImage,
            resellersSubtitle3
        }
    };

    ValuationLayout.SetBinding(IsVisibleProperty, new Binding("ValuationLayoutIsVisible"));

    var searchKeyStackLayout = new StackLayout
    {
        VerticalOptions = LayoutOptions.FillAndExpand,
        Orientation = StackOrientation.Vertical,
        BackgroundColor = TUColor.BackgroundColor,
        Spacing = TUConstants.Padding,
        Padding = new Thickness(TUConstants.Padding * 2, 0),

        Children =
        {
            scrollLayoutTitle,
            scrollLayoutTitle2,
            SearchKeyAbsoluteLayout
        }
    };

    // Fixed order inside the header: search area, empty-list message, valuation details, then
    // loading or error feedback.
    var valuationResellersStackLayout = new StackLayout {
        VerticalOptions = LayoutOptions.StartAndExpand,
        Orientation = StackOrientation.Vertical,
        BackgroundColor = TUColor.BackgroundColor,
        Spacing = TUConstants.Padding,
        Padding = 0,

        Children = {
            searchKeyStackLayout,
            emptyResellersMessage,
            ValuationLayout,
            valuationResellersInnerLayout
        }
    };

    ValuationResellersListView.Header = valuationResellersStackLayout;
}

/// <summary>
/// Builds two mutually exclusive hints, a search hint grid and a full-size swipe image. Both start
/// hidden until updateTutorialOverlayPosition picks one.
/// </summary>
private void SetupTutorialOverlay()
{
    var overlayLabel = new ExtendedLabel()
    {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        HorizontalTextAlignment = TextAlignment.Center,
        Style = TUConstants.TutorialOverlayTextStyle,
        Text = "Inserisci marca e modello del dispositivo che intendi valutare. Usa i suggerimenti automatici per una ricerca più precisa.",
        StrokeColor = Color.White,
        StrokeWidth = 3
    };


    var overlayLabelContentView = new ContentView() {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        Padding = TUConstants.Padding,
        Content = overlayLabel
    };

    _searchKeyTutorialGrid = new Grid() {

        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.StartAndExpand,

        RowSpacing = 0,
        ColumnSpacing = 0,
        IsVisible = false
    };

    // One star column and two auto rows, so the grid's height follows the arrow and the text.
    _searchKeyTutorialGrid.ColumnDefinitions.Add(new ColumnDefinition() {
        Width = new GridLength(1, GridUnitType.Star)
    });

    _searchKeyTutorialGrid.RowDefinitions.Add(new RowDefinition() {
        Height = new GridLength(1, GridUnitType.Auto)
    });

    _searchKeyTutorialGrid.RowDefinitions.Add(new RowDefinition() {
        Height = new GridLength(1, GridUnitType.Auto)
    });

    // The text goes in row 1 and the arrow image, turned 180 degrees, goes in row 0 above it, so
    // the arrow points up at the search box.
    _searchKeyTutorialGrid.Children.Add(overlayLabelContentView, 0, 1);
    _searchKeyTutorialGrid.Children.Add(new Image() {
        Source = "tutorial_overlay_arrow",
        Rotation = 180
    }, 0, 0);

    _swipeTutorialImage = new Image() {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        Source = "tutorial_overlay_valuta",
        Aspect = Aspect.AspectFit,

        IsVisible = false
    };

    var absoluteLayout = new AbsoluteLayout();

    // SizeProportional makes the width and height fill the layout while the position stays
    // absolute. updateTutorialOverlayPosition later sets that position in device units.
    AbsoluteLayout.SetLayoutBounds(_searchKeyTutorialGrid, new Rectangle(0, 0, 1, 1));
    AbsoluteLayout.SetLayoutFlags(_searchKeyTutorialGrid, AbsoluteLayoutFlags.SizeProportional);

    absoluteLayout.Children.Add(_searchKeyTutorialGrid);

    // With flag All, the swipe image fills the whole overlay.
    AbsoluteLayout.SetLayoutBounds(_swipeTutorialImage, new Rectangle(0, 0, 1, 1));
    AbsoluteLayout.SetLayoutFlags(_swipeTutorialImage, AbsoluteLayoutFlags.All);

    absoluteLayout.Children.Add(_swipeTutorialImage);

    // The overlay is given to the base page's TutorialOverlayLayout, replacing the content from
    // any earlier rebuild.
    TutorialOverlayLayout.ContentLayout = absoluteLayout;
}

#endregion
}
}
