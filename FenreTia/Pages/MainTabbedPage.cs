/*
 * Builds the main page's bottom bar: a TUTabBar whose three buttons get their commands, and whose
 * badge gets its visibility and count, by binding to the page's BindingContext. The finished bar
 * is then set as BottomBar content.
 */
using Xamarin.Forms;
using FenreTia.Helpers;
using FenreTia.PageModels;
using FenreTia.Views;
using FenreTia.Views.Items;
using FenreTia.Renderers;

namespace FenreTia.Pages
{
	public class MainTabbedPage : BasePage
	{
		public MainTabbedPage ()
		{
			SetupUI ();
		}

		void SetupUI ()
		{
			var tabBar = new TUTabBar ();
			// The paths are plain strings resolved at runtime against the BindingContext, so
			// renaming a view-model member needs the matching string changed here.
			tabBar.NotificationTabBarButton.SetBinding (ImageButton.CommandProperty, new Binding ("OpenNotificationPageCommand"));
			tabBar.RatingTabBarButton.SetBinding (ImageButton.CommandProperty, new Binding ("OpenRatingPageCommand"));
			tabBar.FindTabBarButton.SetBinding (ImageButton.CommandProperty, new Binding ("OpenFindPageCommand"));

			tabBar.BadgeLayout.SetBinding (BadgeLayout.IsVisibleProperty, new Binding ("BadgeLayoutIsVisible"));
			tabBar.BadgeLayout.SetBinding (BadgeLayout.BadgeNumberProperty, new Binding ("BadgeNumber"));

			BottomBar.Content = tabBar;
		}
	}
}
