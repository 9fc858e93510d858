using System;
using FreshMvvm;

namespace FenreTia.Services
{
	/// <summary>
	/// A page model living in the tabbed navigation: it can open the other tabs.
	/// </summary>
	public class TKTabbedPageModel : FreshBasePageModel
	{
		/// <summary>
		/// Pushes the tab of the given page model through this page's navigation service, which resets the stack.
		/// </summary>
		public void OpenTab(Type pageModelType, object data = null)
		{
			var page = FreshPageModelResolver.ResolvePageModel(pageModelType, data);
			var pageModel = page.GetModel();
			pageModel.PreviousPageModel = this;
			pageModel.CurrentNavigationServiceName = CurrentNavigationServiceName;
			FreshIOC.Container.Resolve<IFreshNavigationService>(CurrentNavigationServiceName).PushPage(page, pageModel);
		}
	}
}
