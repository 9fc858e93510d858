/*
 * Displays a web page whose address comes from the ClickTarget binding, under a custom bar with a
 * back button and above a loader bar that shows a spinner and a loading message. The base page's
 * top and bottom bars are hidden. Two flags set to true in the constructor track the first
 * Navigating and the first Navigated event. The Navigated handler hides the loader bar the first
 * time a navigation completes while the device reports a connection; nothing in this page shows
 * the bar again after that.
 */
using Xamarin.Forms;
using Evdelia.Renderers;
using FenreTia.Helpers;
using CrossPlatformTintedImage;
using Plugin.Connectivity;
using FenreTia.Views.Items;
using ImageButton = FenreTia.Views.Items.ImageButton;

namespace FenreTia.Pages
{
    public class WebViewPage : BasePage
    {
        /// <summary>
        /// Kept as a member so webOnNavigated can hide it after the first completed load.
        /// </summary>
        private Grid LoaderBar { get; set; }
        /// <summary>
        /// Both flags start true in the constructor and each is cleared at most once by its event
        /// handler, always on the UI thread.
        /// </summary>
        private bool isFirstNavigating { get; set; }
        private bool isFirstNavigated { get; set; }

        public WebViewPage() : base()
        {
            this.isFirstNavigating = true;
            this.isFirstNavigated = true;
            SetupUI();
        }

        protected override bool OnBackButtonPressed()
        {
            // Pops this page directly with animation rather than through BackCommand; returning
            // true stops the default back action.
            Navigation.PopAsync(true);
            return true;
        }
        private void SetupUI()
        {

            this.TopBar.IsVisible = false;
            this.TopBar.HeightRequest = 0;

            this.BottomBar.IsVisible = false;
            this.BottomBar.HeightRequest = 0;

            var mainLayout = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = TUColor.BackgroundColor
            };

            var topBar = new Grid
            {
                Style = TUConstants.NavigationBarStyle,
                Padding = new Thickness(TUConstants.Padding * 2, 0, 0, 0)
            };

            topBar.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            topBar.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });

            topBar.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            var BackButton = new ImageButton(ImageButton.ImageButtonOrientation.Horizontal, "Indietro", "back_arrow");
            BackButton.SetTintColor(Xamarin.Forms.Color.White);
            BackButton.SetBinding(ImageButton.CommandProperty, "BackCommand");

            topBar.Children.Add(BackButton, 0, 1);

            // Styled like the navigation bar; column 0 (Auto) holds the spinner, column 1 (star)
            // the centred message, and column 2 (Auto) is left empty.
            LoaderBar = new Grid
            {
                Style = TUConstants.NavigationBarStyle,
                Padding = new Thickness(TUConstants.Padding * 3, 0, 0, 0),
            };


            LoaderBar.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });

            LoaderBar.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            LoaderBar.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });

            LoaderBar.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });



            var ActivityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Start,
                Color = Xamarin.Forms.Color.White,
                IsRunning = true
            };

            var LabelBar = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Caricamento in corso...",
                FontSize = TUFonts.BigFontSize,
                FontFamily = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSRegular : TUFonts.AndroidRegular,
                TextColor = Color.White
            };

            LoaderBar.Children.Add(ActivityIndicator, 0, 0);
            LoaderBar.Children.Add(LabelBar, 1, 0);

            mainLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });

            // Rows are 0 (star) for the custom bar, 1 (Auto) for the web view and 2 (star) for the
            // loader bar, all in one Auto-width column.
            mainLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            mainLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            mainLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            var webView = new WebView
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            webView.Navigated += webOnNavigated;
            webView.Navigating += webOnNavigating;
            // Source follows ClickTarget on the binding context, and each load it starts raises
            // the two events handled below.
            webView.SetBinding(WebView.SourceProperty, "ClickTarget");


            mainLayout.Children.Add(topBar, 0, 0);
            mainLayout.Children.Add(webView, 0, 1);
            mainLayout.Children.Add(LoaderBar, 0, 2);

            this.ContentLayout = mainLayout;
            ((ExtendedContentView)this.ContentLayout.Parent).CornerRadius = 0;
        }

        /// <summary>
        /// Clears isFirstNavigating on the first Navigating event, queued on the UI thread; later
        /// events find it false and change nothing.
        /// </summary>
        void webOnNavigating (object sender, WebNavigatingEventArgs e)
        {

            Device.BeginInvokeOnMainThread(() => { 
                if (isFirstNavigating)
                {
                    isFirstNavigating = false;
                }
            });
        }

        void webOnNavigated (object sender, WebNavigatedEventArgs e)
        {

            // Queued on the UI thread because it changes a view's visibility and the flag that
            // later events also read.
            Device.BeginInvokeOnMainThread(() => { 
                // Both conditions must hold. If the first completed navigation happens while
                // offline, the bar stays visible and the flag stays true, so a later Navigated
                // while connected can still hide it: for example an offline load followed by a
                // reconnected reload hides the bar on the second event.
                if (isFirstNavigated && CrossConnectivity.Current.IsConnected)
                {
                    LoaderBar.IsVisible = false;
                    isFirstNavigated = false;
                }
            });
        }
    }
}
