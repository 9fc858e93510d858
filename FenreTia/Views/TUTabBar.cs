using Xamarin.Forms;
using FenreTia.Helpers;
using FenreTia.Views.Items;

namespace FenreTia.Views
{
	/// <summary>
	/// The tab bar: Notifiche (with the badge of new products), Cerca, Vendi.
	/// </summary>
	public class TUTabBar : Grid
	{
		public ImageButton NotificationTabBarButton { get; private set; }
		public ImageButton FindTabBarButton { get; private set; }
		public ImageButton RatingTabBarButton { get; private set; }
		public BadgeLayout BadgeLayout { get; private set; }

		public TUTabBar()
		{
			HeightRequest = TUConstants.TUBarHeight;
			RowSpacing = 0;
			ColumnSpacing = 0;
			for (int i = 0; i < 3; i++)
			{
				ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			}

			NotificationTabBarButton = new ImageButton(ImageButton.ImageButtonOrientation.Vertical, "Notifiche", "tab_notifications");
			FindTabBarButton = new ImageButton(ImageButton.ImageButtonOrientation.Vertical, "Cerca", "tab_find");
			RatingTabBarButton = new ImageButton(ImageButton.ImageButtonOrientation.Vertical, "Vendi", "tab_valuation");

			BadgeLayout = new BadgeLayout
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Start,
				IsVisible = false
			};

			Children.Add(NotificationTabBarButton, 0, 0);
			Children.Add(BadgeLayout, 0, 0);
			Children.Add(FindTabBarButton, 1, 0);
			Children.Add(RatingTabBarButton, 2, 0);
		}
	}
}
