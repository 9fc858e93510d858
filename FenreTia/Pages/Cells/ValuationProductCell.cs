/*
 * Shows one product valuation by filling the base cell's controls from three string bindable
 * properties. Each property change is handled in OnPropertyChanged, which sets the title, the
 * image or the price text. It also chooses which fixed description text to show.
 */
using System;
using FenreTia.Models;
using FenreTia.Helpers;
using Xamarin.Forms;
using Evdelia.Renderers;

namespace FenreTia.Pages.Cells
{
    public class ValuationProductCell : ValuationGenericCell
    {
        #region Valuation Bindable Properties


        /// <summary>
        /// All three properties default to an empty string and bind one-way. The names passed to
        /// Create must match the strings tested in OnPropertyChanged, or the handlers never run.
        /// </summary>
        public static readonly BindableProperty ValuationModelProperty = BindableProperty.Create("ValuationModel", typeof(string), typeof(ValuationProductCell), "", BindingMode.OneWay);
        public string ValuationModel
        {
            get { return (string)GetValue(ValuationModelProperty); }
            set { SetValue(ValuationModelProperty, value); }
        }

        public static readonly BindableProperty ValuationPriceProperty = BindableProperty.Create("ValuationPrice", typeof(string), typeof(ValuationProductCell), "", BindingMode.OneWay);
        public string ValuationPrice
        {
            get { return (string)GetValue(ValuationPriceProperty); }
            set { SetValue(ValuationPriceProperty, value); }
        }

        public static readonly BindableProperty ValuationImageUrlProperty = BindableProperty.Create("ValuationImageUrl", typeof(string), typeof(ValuationProductCell), "", BindingMode.OneWay);
        public string ValuationImageUrl
        {
            get { return (string)GetValue(ValuationImageUrlProperty); }
            set { SetValue(ValuationImageUrlProperty, value); }
        }

        #endregion

        #region Bindable Properties management

        /// <summary>
        /// The base handler runs first so normal bindable-property notification is kept. After
        /// that, each branch sets DescriptionLabel, so its text comes from whichever of the three
        /// properties changed last.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "ValuationModel")
            {
                // This check only fails if the property is explicitly set to null, because the
                // default is an empty string. ToUpper uses the current culture.
                if (ValuationModel != null)
                {
                    // This will be the product name
                    TitleLabel.Text = ValuationModel.ToUpper();
                    DescriptionLabel.Text = "Stima riferita a prodotto completo, in ottimo stato e libero da vincoli.";
                }
            }
            else if (propertyName == "ValuationPrice")
            {
                // This compares against the literal text "null", not a null reference. For that
                // value the price is cleared and a not-found message replaces the description.
                if (ValuationPrice == "null")
                {
                    DescriptionTitleLabel.Text = "";
                    DescriptionLabel.Text = "Il prodotto che vuoi valutare non è presente nei nostri sistemi.\nContatta uno dei rivenditori della tua zona per una valutazione personalizzata.";
                }
                else
                {
                    DescriptionTitleLabel.Text = ValuationPrice;
                    DescriptionLabel.Text = "Stima riferita a prodotto completo, in ottimo stato e libero da vincoli.";
                }
            }
            else if (propertyName == "ValuationImageUrl")
            {
                // The string is converted implicitly to an image source. If loading fails, the
                // placeholder set in the base cell is shown.
                ImageView.Source = ValuationImageUrl;
                DescriptionLabel.Text = "Stima riferita a prodotto completo, in ottimo stato e libero da vincoli.";
            }
        }

        #endregion
    }
}
