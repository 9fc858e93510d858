/*
 * Builds a card-style view used as the shared base for valuation cells. The constructor creates
 * every control and places it in a two-column grid: a title across the top, an image on the left,
 * and a description title, a description and a small row of icons on the right. Every control is
 * exposed through a public property so subclasses and bindings can fill or restyle it after
 * construction. The card gets the shared cell style, a corner radius chosen per platform, and a
 * shadow.
 */
using System;
using CrossPlatformTintedImage;
using FFImageLoading.Forms;
using Evdelia.Renderers;
using FenreTia.Helpers;
using FenreTia.Models;
using FenreTia.Renderers;
using Xamarin.Forms;
namespace FenreTia.Pages.Cells
{
    /// <summary>
    /// Subclasses run their own constructors after this one has finished building the layout, so
    /// they can safely change the controls it created.
    /// </summary>
    public class ValuationGenericCell : ExtendedContentView
    {
        #region Properties

        public Label TitleLabel { get; set; }
        public CachedImage ImageView { get; set; }
        public TintedImage SlideCellImage { get; set; }
        public ExtendedContentView SlideCellWrapper { get; set; }
        public TintedImage ContactMethodImage { get; set; }
        public ExtendedContentView ContactMethodWrapper { get; set; }
        public Xamarin.Forms.Image ResellerBadge { get; set; }
        public ExtendedLabel DescriptionTitleLabel { get; set; }
        public ExtendedLabel DescriptionLabel { get; set; }

        /// <summary>
        /// File name shown by ImageView when an image fails to load.
        /// </summary>
        public string NoImagePlaceholder { get { return "no_image_placeholder.png"; } }

        #endregion

        /// <summary>
        /// The whole visual tree is built here, so every public control property is non-null as
        /// soon as construction ends.
        /// </summary>
        public ValuationGenericCell()
        {
            // Create UI
            SetupCellUI();
        }

        private void SetupCellUI()
        {
            TitleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                FontFamily = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSSemiBold : TUFonts.AndroidSemiBold,
                FontSize = TUFonts.BigFontSize,
                TextColor = TUColor.Primary
            };

            // Height is fixed at 140 and the image is downsampled to the view size to keep decoded
            // bitmaps small. Loaded images stay cached for four hours. On a load failure the
            // placeholder above is shown instead.
            ImageView = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 140,
                CacheDuration = TimeSpan.FromHours(4),
                DownsampleToViewSize = true,
                ErrorPlaceholder = NoImagePlaceholder
            };

            ContactMethodImage = new TintedImage
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Source = ""
            };

            // Half padding above and below keeps the icon from touching the edges of its grid
            // cell.
            ContactMethodWrapper = new ExtendedContentView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, TUConstants.Padding / 2, 0, TUConstants.Padding / 2),
                Content = ContactMethodImage
            };

            // Rotating the back icon 180 degrees makes it point the opposite way. It starts
            // hidden, and the reseller cell turns it on.
            SlideCellImage = new TintedImage
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Rotation = 180,
                Source = "back_circle",
                TintColor = TUColor.Primary,
                IsVisible = false
            };

            SlideCellWrapper = new ExtendedContentView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, TUConstants.Padding / 2, 0, TUConstants.Padding / 2),
                Content = SlideCellImage
            };

            // Starts hidden and takes the widest column of the icon row.
            ResellerBadge = new Xamarin.Forms.Image()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Source = "badge_reseller",
                IsVisible = false
            };

            // Create Product Description Grids
            DescriptionTitleLabel = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                FontFamily = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSSemiBold : TUFonts.AndroidSemiBold,
                FontSize = TUFonts.VeryBigFontSize,
                TextColor = TUColor.TextColor
            };

            DescriptionLabel = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                FontFamily = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSLight : TUFonts.AndroidLight,
                FontSize = TUFonts.MediumFontSize,
                TextColor = TUColor.TextColor
            };

            // Star widths 5:2:2 split the row into ninths. At 180 units wide, the badge gets 100
            // and each icon gets 40.
            var shopTypeGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            shopTypeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            shopTypeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            shopTypeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            shopTypeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            shopTypeGrid.Children.Add(ResellerBadge, 0, 0);
            shopTypeGrid.Children.Add(ContactMethodWrapper, 1, 0);
            shopTypeGrid.Children.Add(SlideCellWrapper, 2, 0);

            var mainGrid = new Grid
            {
                ColumnSpacing = TUConstants.Padding,
                RowSpacing = TUConstants.Padding,
                Padding = new Thickness(TUConstants.Padding * 2)
            };

            // An Auto row sizes itself to the title's height, so the value 2 has no effect here.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Auto) });
            // The three star rows share the height left after the title row. On iOS the ratio is
            // 2:7:3, so the second row gets 2/12 of that height. On other platforms it is 3:7:3,
            // giving 3/13.
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            }
            else
            {
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            }
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });

            // After spacing is removed, the image column gets 3/8 of the width and the text column
            // 5/8.
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

            // Children are added as (view, column, row). The title goes at the top, the image on
            // the left, and the text and icon row on the right.
            mainGrid.Children.Add(TitleLabel, 0, 0);
            mainGrid.Children.Add(ImageView, 0, 1);
            mainGrid.Children.Add(DescriptionTitleLabel, 1, 1);
            mainGrid.Children.Add(DescriptionLabel, 1, 2);
            mainGrid.Children.Add(shopTypeGrid, 1, 3);
            Grid.SetColumnSpan(TitleLabel, 2);
            // The image spans rows 1 to 3, so it runs the full height of the right-hand text
            // column.
            Grid.SetRowSpan(ImageView, 3);

            Style = TUConstants.CellStyle;
            CornerRadius = Device.RuntimePlatform == Device.iOS ? TUConstants.CellCornerRadiusIos : TUConstants.CellCornerRadiusDroid;

            // The shadow's radius reuses the same per-platform corner radius as the card, and it
            // is offset 2 units downward.
            Effects.Add(new ShadowEffect
            {
                Radius = Device.RuntimePlatform == Device.iOS ? TUConstants.CellCornerRadiusIos : TUConstants.CellCornerRadiusDroid,
                Color = Color.Black,
                Opacity = 0.75f,
                DistanceX = 0,
                DistanceY = 2
            });

            // Content is set last, once the grid is fully populated.
            Content = mainGrid;
        }
    }
}
