/*
 * Shows a splash screen inside the BasePage frame, with the top bar's side slots hidden, a logo
 * and a bound loading spinner in the middle, and a bound version label lower down.
 */
using System;
using FreshMvvm;
using Xamarin.Forms;
using FenreTia.Views;
using FenreTia.Helpers;

namespace FenreTia.Pages
{
	public class SplashPage : BasePage
	{
		public SplashPage()
		{
			// The base constructor has already built the frame, so these slots exist by the time
			// this runs; only the centre slot stays visible.
			TopBarLeftLayout.IsVisible = false;
			TopBarRightLayout.IsVisible = false;
			Image logo = new Image()
			{
				Source = "logo_tu"
			};
			ActivityIndicator activityIndicator = new ActivityIndicator
			{
				Color = TUColor.Primary
			};
			activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));

			Label labelVersion = new Label() {
				FontSize = TUFonts.MediumFontSize,
				FontFamily = Regular
			};
			labelVersion.SetBinding(Label.TextProperty, new Binding("Version"));

			// Proportional position (0.5, 0.8) at natural size centres the label horizontally and
			// places it 80 percent of the free height down.
			AbsoluteLayout.SetLayoutBounds(labelVersion, new Rectangle(0.5, 0.8, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(labelVersion, AbsoluteLayoutFlags.PositionProportional);

			// Content is the base page's outer layout, so this colours the whole page behind its
			// layers.
			Content.BackgroundColor = TUColor.BackgroundColor;
			StackLayout logoLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Children = { logo, activityIndicator }
			};
			AbsoluteLayout.SetLayoutBounds(logoLayout, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(logoLayout, AbsoluteLayoutFlags.PositionProportional);
			// Assigning ContentLayout places this layout in the base page's content row.
			ContentLayout = new AbsoluteLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					logoLayout,
					labelVersion
				}
			};
		}
	}
}
