using Xamarin.Forms;
using FreshMvvm;
using Evdelia;
using FenreTia.PageModels;
using FenreTia.Services;

namespace FenreTia
{
	public class App : Application
	{
		public static App CurrentApp { get; private set; }

		/// <summary>
		/// The notch insets are for iPhone X; the head is Android.
		/// </summary>
		public static bool IsiPhoneX => false;

		/// <summary>
		/// The tabbed navigation (Notifiche, Cerca, Vendi) the dashboard runs in.
		/// </summary>
		public TKTabbedNavigationService Navigation { get; private set; }

		public App()
		{
			// Set before the push handlers are hooked up, because they act only while
			// App.CurrentApp is non-null.
			CurrentApp = this;

			// Registered before Init and before any page model is resolved, since both take these
			// services from the container.
			FreshIOC.Container.Register<IRestServices, Api>();
			FreshIOC.Container.Register<IDataServices>(new MemorySingletonDataServices());
			FreshIOC.Container.Register<ICacheServices, Cache>();
			FreshIOC.Container.Register<IVersckerService, VersckerService>();

			CrossPushNotificationListener.Init();

			Navigation = new TKTabbedNavigationService(FreshPageModelResolver.ResolvePageModel<FindPageModel>(), "MainTabbedContainer");
			MainPage = FreshPageModelResolver.ResolvePageModel<SplashPageModel>();
		}
	}
}
