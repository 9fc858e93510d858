/*
 * Builds a full-screen tutorial page in code. It removes the base page's overlay and hides its
 * bars, then stacks three rows: a tap-to-close header, a carousel of slides and position
 * indicators. All data comes through bindings on the BindingContext. "Tutorials" feeds both the
 * carousel and the indicators, and "CarouselPosition" is two-way on the carousel but read-only on
 * the indicators, so a swipe moves the indicator. "CloseIsVisible" shows or hides the close label
 * and icon, and "CloseTutorialTap" supplies the command run on a tap. Each slide is a
 * TutorialTemplate bound to one tutorial item.
 */
using System.Windows.Input;
using FenreTia.Helpers;
using FenreTia.Vendors;
using Xamarin.Forms;

namespace FenreTia.Pages
{
    public class TutorialPage : BasePage
    {
        /// <summary>
        /// One-way with a null default, so the command flows only from the view model into the
        /// page, and taps do nothing until the binding supplies a value.
        /// </summary>
        public static readonly BindableProperty CloseTapCommandProperty =
            BindableProperty.Create(nameof(CloseTapCommand), typeof(ICommand), typeof(TutorialPage), null, BindingMode.OneWay);

        public ICommand CloseTapCommand
        {
            get => (ICommand)GetValue(CloseTapCommandProperty);
            set => SetValue(CloseTapCommandProperty, value);
        }

        /// <summary>
        /// The whole visual tree is built once here. Binding paths are resolved when a
        /// BindingContext is set, so the page can be created before its view model is assigned.
        /// </summary>
        public TutorialPage() => SetupUI();

        void SetupUI()
        {
            // remove the base overlay and hide the bars
            ((AbsoluteLayout)Content).Children.Remove(TutorialOverlayLayout);
            // The cast above needs the base Content to be an AbsoluteLayout, or it throws
            // InvalidCastException. If the overlay is not among its children, Remove just returns
            // false.
            TopBar.IsVisible = false;
            BottomBar.IsVisible = false;

            // bindings
            SetBinding(CloseTapCommandProperty, new Binding("CloseTutorialTap"));

            // created templates
            var tutorialTemplate = new DataTemplate(typeof(TutorialTemplate));

            // tutorial close message layout
            var tutorialCloseLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                FontSize = TUFonts.MediumFontSize,
                FontFamily = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSLight : TUFonts.AndroidLight,
                Text = "Ho capito, grazie"
            };
            // The label and the icon below bind to the same flag, so they always show or hide
            // together.
            tutorialCloseLabel.SetBinding(IsVisibleProperty, new Binding("CloseIsVisible"));

            var tutorialImageClose = new CrossPlatformTintedImage.TintedImage
            {
                TintColor = Color.White,
                Source = "tutorial_close"
            };
            tutorialImageClose.SetBinding(IsVisibleProperty, new Binding("CloseIsVisible"));

            // The first column is star-sized and the second is auto-sized. The label takes all
            // width the icon leaves free, and its end alignment keeps the text right next to the
            // icon.
            var tutorialCloseGrid = new Grid
            {
                Padding = TUConstants.Padding * 2,
                ColumnSpacing = TUConstants.Padding,

                RowDefinitions =
                                {
                                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                                },

                ColumnDefinitions =
                                {
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                                },

                Children = {
                                 { tutorialCloseLabel, 0, 0 },
                                 { tutorialImageClose, 1, 0 }
                            }
            };

            // tap on the close layout
            var gesture = new TapGestureRecognizer();
            // The property is read on every tap, so a command rebound after construction is still
            // used. CanExecute gates execution, and a missing command is skipped instead of
            // throwing.
            gesture.Tapped += (sender, e) =>
            {
                var command = CloseTapCommand;
                if (command != null && command.CanExecute(null))
                    command.Execute(null);
            };

            // The recognizer sits on the grid, not on the label or icon. Hiding those two through
            // CloseIsVisible leaves the padded grid area tappable, so only CanExecute can block
            // the command.
            tutorialCloseGrid.GestureRecognizers.Add(gesture);

            // carousel to host all tutorials
            var tutorialCarouselView = new CarouselView
            {
                ItemTemplate = tutorialTemplate,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };

            // bind collection and position
            tutorialCarouselView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Tutorials"));
            // Two-way, so a swipe writes the new index back to CarouselPosition, and the
            // indicators read it from there.
            tutorialCarouselView.SetBinding(CarouselView.PositionProperty, new Binding("CarouselPosition", BindingMode.TwoWay));

            // carousel indicators
            var carouselIndicators = new CarouselIndicators
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IndicatorHeight = 16,
                IndicatorWidth = 16,
                UnselectedIndicator = "unselected_circle",
                SelectedIndicator = "selected_circle"
            };

            // bind collection and position
            carouselIndicators.SetBinding(CarouselIndicators.PositionProperty, new Binding("CarouselPosition"));
            // The indicators bind the same collection as the carousel, so their count matches the
            // slides. For example, three tutorials give three circles, with the one at
            // CarouselPosition shown as selected.
            carouselIndicators.SetBinding(CarouselIndicators.ItemsSourceProperty, new Binding("Tutorials"));

            // The rows are an auto-height close header, a star-height carousel taking the
            // remaining space, and a fixed 50-unit indicator strip. Opacity 0.85 applies to the
            // whole grid, children included, so text and images are also slightly translucent.
            var mainGrid = new Grid
            {
                BackgroundColor = TUColor.TutorialOverlayBackgroundColor,
                Opacity = 0.85,

                RowDefinitions =
                                {
                                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                                    new RowDefinition { Height = new GridLength(50) }
                                },

                ColumnDefinitions =
                                {
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                },

                Children =
                                {
                                    { tutorialCloseGrid, 0, 0 },
                                    { tutorialCarouselView, 0, 1 },
                                    { carouselIndicators, 0, 2 }
                                }
            };


            // Assigned last, once the tree is complete, through the base page's content setter.
            ContentLayout = mainGrid;
        }

        /// <summary>
        /// The DataTemplate creates one instance per tutorial item. The carousel sets each
        /// instance's BindingContext to its item, so the binding paths below are relative to that
        /// item, not to the page's view model.
        /// </summary>
        private class TutorialTemplate : Grid
        {
            public TutorialTemplate()
            {
                // header layout
                var headerLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    FontSize = TUFonts.MediumFontSize,
                    FontFamily = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSSemiBold : TUFonts.AndroidSemiBold
                };
                headerLabel.SetBinding(Label.TextProperty, new Binding("HeaderLabel"));


                // description layout
                var stepLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Start,
                    TextColor = Color.White,
                    FontSize = TUFonts.MediumFontSize,
                    FontFamily = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSLight : TUFonts.AndroidLight,
                    Margin = new Thickness(0, 0, 0, TUConstants.Padding * 2)
                };
                // The bottom margin on this label is the only gap between the description and the
                // image, since RowSpacing is zero.
                stepLabel.SetBinding(Label.TextProperty, new Binding("DescriptionLabel"));

                // tutorial image layout
                var tutorialImage = new Image
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Aspect = Aspect.AspectFit
                };
                // AspectFit keeps the image's proportions inside the star row, so it may leave
                // empty bands instead of cropping.
                tutorialImage.SetBinding(Image.SourceProperty, new Binding("TutorialImageSource"));

                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The two auto rows size to the header and description text. The star row then
                // gives all remaining height to the image, so longer text shrinks the image.
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                RowSpacing = 0;

                Children.Add(headerLabel, 0, 0);
                Children.Add(stepLabel, 0, 1);
                Children.Add(tutorialImage, 0, 2);
            }
        }
    }
}
