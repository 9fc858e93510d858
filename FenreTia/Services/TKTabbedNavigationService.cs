using System;
using System.Threading.Tasks;
using FreshMvvm;
using FenreTia.PageModels;
using IFreshNavigationService = FreshMvvm.IFreshNavigationService;

namespace FenreTia.Services
{
	/// <summary>
	/// A NavigationPage that also acts as a FreshMvvm navigation service; every push and pop works
	/// on the stack of App.CurrentApp.Navigation, not on this instance's own stack.
	/// </summary>
	public class TKTabbedNavigationService : Xamarin.Forms.NavigationPage, IFreshNavigationService
	{
		public string NavigationServiceName { get; private set; }

		public TKTabbedNavigationService(Xamarin.Forms.Page page, string navigationPageName) : base(page)
		{
			page.GetModel().CurrentNavigationServiceName = navigationPageName;

			// Must be set before RegisterNavigation, which uses it as the container key.
			NavigationServiceName = navigationPageName;

			RegisterNavigation();
		}

		public virtual async Task PopToRoot(bool animate = false)
		{
				await App.CurrentApp.Navigation.Navigation.PopToRootAsync(animate);
		}

		public virtual async Task PushPage(Xamarin.Forms.Page page, FreshBasePageModel model, bool modal = false, bool animate = true)
		{
				// Pages for these three models become the new root, because the stack is cleared
				// behind them after the push.
				if (model is FindPageModel || model is NotificationsPageModel || model is ValuationPageModel)
				{
					await PushAndResetNavigationStack(page, modal, animate);
				}
				else
				{
				if (modal)
				{
					await App.CurrentApp.Navigation.Navigation.PushModalAsync(page, animate);
				}
				else await App.CurrentApp.Navigation.Navigation.PushAsync(page, animate);
				}
		}

		public virtual async Task PopPage(bool modal = false, bool animate = true)
		{
				if (modal)
				{
					await App.CurrentApp.Navigation.Navigation.PopModalAsync(animate);
				}
				else await App.CurrentApp.Navigation.Navigation.PopAsync(animate);
		}

		public Task<FreshBasePageModel> SwitchSelectedRootPageModel<T>() where T : FreshBasePageModel
		{
			return Task.FromResult<FreshBasePageModel>(null);
		}

		public void NotifyChildrenPageWasPopped()
		{
		}

		protected void RegisterNavigation()
		{
			// Registers this instance in the container under its name, so it can be resolved by
			// that name.
			FreshIOC.Container.Register<IFreshNavigationService>(this, NavigationServiceName);
		}

		async Task PushAndResetNavigationStack(Xamarin.Forms.Page page, bool modal = false, bool animate = true)
		{
				if (modal)
				{
					await App.CurrentApp.Navigation.Navigation.PushModalAsync(page, animate);
				}
				else await App.CurrentApp.Navigation.Navigation.PushAsync(page, animate);

				// Removes the bottom page until only the top page remains; for example, [A, B]
				// with C pushed goes from [A, B, C] to [B, C] to [C].
				while (App.CurrentApp.Navigation.Navigation.NavigationStack.Count > 1)
				{
					App.CurrentApp.Navigation.Navigation.RemovePage(App.CurrentApp.Navigation.Navigation.NavigationStack[0]);
				}
		}	}
}
