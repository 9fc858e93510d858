/*
 * Shows a full-screen street map under its own navigation bar, in place of the base page's top and
 * bottom bars, which are hidden and collapsed. The custom bar holds only a back button bound to
 * BackCommand on the binding context. ShopMap is public and created hidden with the user's
 * location off, so it stays invisible until its IsVisible is set to true. The hardware back button
 * pops this page from the navigation stack directly instead of going through the model.
 */
using Xamarin.Forms;
using Evdelia.Renderers;
using FenreTia.Helpers;
using CrossPlatformTintedImage;

using Xamarin.Forms.Maps;
using FenreTia.Views.Items;
using ImageButton = FenreTia.Views.Items.ImageButton;

namespace FenreTia.Pages
{
    public class MapPage : BasePage
    {
        public Map ShopMap;

        public MapPage() : base()
        {
                SetupUI();
        }

        protected override bool OnBackButtonPressed()
        {
            // Pops with animation without awaiting; returning true suppresses the platform's own
            // back handling.
            Navigation.PopAsync(true);
            return true;
        }

        private void SetupUI()
        {

            this.TopBar.IsVisible = false;
            // The base bars are both hidden and given a zero height request.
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

            // Column 0 (star) takes the remaining width and holds the back button; column 1 (Auto)
            // is left empty.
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

            topBar.Children.Add(BackButton, 0, 0);

            ShopMap = new Map
            {
                MapType = MapType.Street,
                IsVisible = false,
                IsShowingUser = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            mainLayout.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Auto)
                });

            // Row 0 (star) holds the custom bar and row 1 (Auto) holds the map, in a single
            // Auto-width column.
            mainLayout.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });

            mainLayout.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Auto)
                });


            mainLayout.Children.Add(topBar, 0, 0);
            mainLayout.Children.Add(ShopMap, 0, 1);

            // The next line casts ContentLayout's parent to ExtendedContentView and sets its
            // corner radius to 0, giving the content square corners.
            this.ContentLayout = mainLayout;
            ((ExtendedContentView)this.ContentLayout.Parent).CornerRadius = 0;
        }
    }
}
