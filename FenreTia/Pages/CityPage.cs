/*
 * Builds a city-selection screen on top of BasePage: a back button in the shared top bar, then a
 * tinted logo, a prompt label and a picker stacked in a one-column grid. All data moves through
 * bindings to the page's binding context, which the back handler expects to be a CityPageModel
 * exposing BackCommand. The picker reads its list from Cities and writes the chosen item to
 * SelectedCity. The picker is public and is unfocused each time the page disappears.
 */
using System.Collections.Generic;

using Xamarin.Forms;


using FenreTia.Helpers;
using CrossPlatformTintedImage;
using Evdelia.Views;
using Evdelia.Views.TKPicker;
using FenreTia.Views.Items;
using FenreTia.Models;
using ImageButton = FenreTia.Views.Items.ImageButton;

namespace FenreTia.Pages
{
    public class CityPage : BasePage
    {
        /// <summary>
        /// Created in SetupUI, which the constructor calls, so it is already set when
        /// OnDisappearing runs.
        /// </summary>
        public TKPicker SelectCityPicker { get; set; }

        public CityPage() : base()
        {

            SetupUI();
        }

        protected override void OnDisappearing ()
        {
            base.OnDisappearing ();

            // Unfocus is queued on the UI thread so that a picker left open is closed after the
            // page leaves the screen, which also pushes false back through the two-way
            // SelectCityIsFocused binding.
            Device.BeginInvokeOnMainThread(() => { 
                SelectCityPicker.Unfocus();
            });
        }

        protected override bool OnBackButtonPressed()
        {
            (this.BindingContext as FenreTia.PageModels.CityPageModel).BackCommand.Execute(null);
            // Returning true stops the platform's default back navigation, so leaving the page is
            // left to the model's BackCommand, the same command the top-bar button is bound to.
            return true;
        }

        /// <summary>
        /// First removes the tutorial overlay from the base page's AbsoluteLayout content, so this
        /// page shows none, then fills TopBarLeftLayout and ContentLayout and hides the right side
        /// of the top bar.
        /// </summary>
        private void SetupUI()
        {
            (Content as AbsoluteLayout).Children.Remove(this.TutorialOverlayLayout);
            // Top bar layout

            var BackButton = new ImageButton(ImageButton.ImageButtonOrientation.Horizontal, "Indietro", "back_arrow");
            BackButton.SetTintColor(Color.White); 
            BackButton.SetBinding(ImageButton.CommandProperty, "BackCommand");

            TopBarLeftLayout.Content = BackButton;
            TopBarLeftLayout.IsVisible = true;

            TopBarRightLayout.IsVisible = false;


            // Logo

            var LogoImage = new TintedImage
            {
                Source = "city_background",
                TintColor = TUColor.Primary,
                Aspect = Aspect.AspectFit
            };




            // Label

            var selectCityLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = TUFonts.VeryBigFontSize,
                FontFamily = SemiBold,
                TextColor = TUColor.TextColor,
                Text = "Seleziona la tua città:"
            };

            // Picker

            SelectCityPicker = new TKPicker
            {
                Title = "Tocca per selezionare"
            };
            // Each item in Cities is displayed by its Name property, while SelectedCity receives
            // the chosen item itself, not its index or its name.
            SelectCityPicker.SetBinding(Picker.ItemsSourceProperty, "Cities");
            SelectCityPicker.ItemDisplayBinding = new Binding("Name");
            SelectCityPicker.SetBinding(Picker.SelectedItemProperty, "SelectedCity");
            // Two-way, so the model can both observe and set whether the picker is open.
            SelectCityPicker.SetBinding(VisualElement.IsFocusedProperty, new Binding("SelectCityIsFocused", BindingMode.TwoWay));
            // The Title given in the initializer is replaced once the binding context supplies a
            // SelectCityTitle value.
            SelectCityPicker.SetBinding(Picker.TitleProperty, "SelectCityTitle");

            var LoginGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(TUConstants.Padding * 2, 0),
                RowSpacing = TUConstants.Padding * 2
            };



            LoginGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });


            // Three equal star rows give the logo, label and picker the same share of height,
            // placed in rows 0, 1 and 2 below.
            LoginGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            LoginGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
   
            LoginGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            LoginGrid.Children.Add(LogoImage, 0, 0);
            LoginGrid.Children.Add(selectCityLabel, 0, 1);
            LoginGrid.Children.Add(SelectCityPicker, 0, 2);

            this.ContentLayout = LoginGrid;
        }
    }
}
