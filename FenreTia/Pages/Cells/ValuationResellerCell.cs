/*
 * Restyles the base valuation cell for a reseller entry. It hides the title, left-aligns the text,
 * enlarges and recolours the description title, and shows the slide arrow.
 */
using FenreTia.Models;
using FenreTia.Helpers;
using Xamarin.Forms;
using Evdelia.Renderers;
using FenreTia.Renderers;

namespace FenreTia.Pages.Cells
{
    public class ValuationResellerCell : ValuationGenericCell
    {
		/// <summary>
		/// The base constructor has already built the controls by now. This private SetupCellUI
		/// does not override the base one; it only adjusts controls that already exist.
		/// </summary>
		public ValuationResellerCell()
		{
			//Create UI
			SetupCellUI();
		}

		private void SetupCellUI()
		{
            TitleLabel.IsVisible = false;
            DescriptionTitleLabel.TextColor = TUColor.Primary;
            DescriptionTitleLabel.HorizontalTextAlignment = TextAlignment.Start;
            DescriptionTitleLabel.VerticalTextAlignment = TextAlignment.End;
            DescriptionTitleLabel.FontSize = TUFonts.BigFontSize;
            DescriptionLabel.HorizontalTextAlignment = TextAlignment.Start;
            DescriptionLabel.VerticalTextAlignment = TextAlignment.Center;

            SlideCellImage.IsVisible = true;
        }
    }
}
