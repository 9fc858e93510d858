// Small working replacement of FreshMvvm (not served by any registry here), written from FenreTia's calls:
// an IOC container with constructor injection and named registrations, page models resolved to pages by name,
// CoreMethods that navigate through the named navigation service.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
	public static class Constants
	{
		public const string DefaultNavigationServiceName = "DefaultNavigationServiceName";
	}

	public interface IRegisterOptions
	{
		IRegisterOptions AsSingleton();
		IRegisterOptions AsMultiInstance();
	}

	public sealed class FreshIOC
	{
		sealed class Registration : IRegisterOptions
		{
			readonly Func<object> _create;
			Lazy<object> _single;

			public Registration(Func<object> create)
			{
				_create = create;
				AsSingleton();
			}

			public object Get() => _single != null ? _single.Value : _create();

			public IRegisterOptions AsSingleton()
			{
				_single = new Lazy<object>(_create);
				return this;
			}

			public IRegisterOptions AsMultiInstance()
			{
				_single = null;
				return this;
			}
		}

		readonly ConcurrentDictionary<string, Registration> _registrations = new ConcurrentDictionary<string, Registration>();

		public static FreshIOC Container { get; } = new FreshIOC();

		static string Key(Type type, string name) => type.FullName + "|" + name;

		public IRegisterOptions Register<TRegister>(TRegister instance, string name = null) where TRegister : class
		{
			return _registrations[Key(typeof(TRegister), name)] = new Registration(() => instance);
		}

		public IRegisterOptions Register<TRegister, TImplementation>() where TRegister : class where TImplementation : class, TRegister
		{
			return _registrations[Key(typeof(TRegister), null)] = new Registration(() => Build(typeof(TImplementation)));
		}

		public T Resolve<T>(string name = null) where T : class => (T)Resolve(typeof(T), name);

		public object Resolve(Type type, string name = null)
		{
			if (_registrations.TryGetValue(Key(type, name), out var registration))
			{
				return registration.Get();
			}
			if (name == null && !type.IsAbstract && !type.IsInterface)
			{
				return Build(type);
			}
			// A failed lookup throws InvalidOperationException in this stub, whereas FreshMvvm's
			// TinyIoC-based container throws TinyIoCResolutionException.
			throw new InvalidOperationException("FreshIOC: nothing registered for " + type.FullName + (name == null ? "" : " named " + name));
		}

		/// <summary>Constructor injection through the constructor with the most parameters.</summary>
		object Build(Type type)
		{
			var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
			return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
		}
	}

	public interface IFreshNavigationService
	{
		string NavigationServiceName { get; }
		Task PopToRoot(bool animate = true);
		Task PushPage(Page page, FreshBasePageModel model, bool modal = false, bool animate = true);
		Task PopPage(bool modal = false, bool animate = true);
		void NotifyChildrenPageWasPopped();
		Task<FreshBasePageModel> SwitchSelectedRootPageModel<T>() where T : FreshBasePageModel;
	}

	public interface IPageModelCoreMethods
	{
		Task DisplayAlert(string title, string message, string cancel);
		Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
		Task PushPageModel<T>(object data = null, bool modal = false, bool animate = true) where T : FreshBasePageModel;
		Task PopPageModel(bool modal = false, bool animate = true);
		void SwitchOutRootNavigation(string navigationServiceName);
	}

	public class PageModelCoreMethods : IPageModelCoreMethods
	{
		readonly Page _currentPage;
		readonly FreshBasePageModel _currentPageModel;

		public PageModelCoreMethods(Page currentPage, FreshBasePageModel pageModel)
		{
			_currentPage = currentPage;
			_currentPageModel = pageModel;
		}

		IFreshNavigationService Navigation => FreshIOC.Container.Resolve<IFreshNavigationService>(_currentPageModel.CurrentNavigationServiceName);

		public Task DisplayAlert(string title, string message, string cancel) => _currentPage.DisplayAlert(title, message, cancel);

		public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => _currentPage.DisplayAlert(title, message, accept, cancel);

		public async Task PushPageModel<T>(object data = null, bool modal = false, bool animate = true) where T : FreshBasePageModel
		{
			var page = FreshPageModelResolver.ResolvePageModel<T>(data);
			var pageModel = page.GetModel();
			pageModel.PreviousPageModel = _currentPageModel;
			pageModel.CurrentNavigationServiceName = _currentPageModel.CurrentNavigationServiceName;
			await Navigation.PushPage(page, pageModel, modal, animate);
		}

		public Task PopPageModel(bool modal = false, bool animate = true) => Navigation.PopPage(modal, animate);

		public void SwitchOutRootNavigation(string navigationServiceName)
		{
			Application.Current.MainPage = (Page)FreshIOC.Container.Resolve<IFreshNavigationService>(navigationServiceName);
		}
	}

	public class FreshBasePageModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public Page CurrentPage { get; set; }
		public IPageModelCoreMethods CoreMethods { get; set; }
		public FreshBasePageModel PreviousPageModel { get; set; }
		public string CurrentNavigationServiceName { get; set; } = Constants.DefaultNavigationServiceName;

		public virtual void Init(object initData)
		{
		}

		public virtual void ReverseInit(object returnedData)
		{
		}

		protected virtual void ViewIsAppearing(object sender, EventArgs e)
		{
		}

		protected virtual void ViewIsDisappearing(object sender, EventArgs e)
		{
		}

		protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		internal void WireEvents(Page page)
		{
			page.Appearing += ViewIsAppearing;
			page.Disappearing += ViewIsDisappearing;
		}
	}

	public class FreshBaseContentPage : ContentPage
	{
	}

	public static class FreshPageModelResolver
	{
		public static Page ResolvePageModel<T>(object initData = null) where T : FreshBasePageModel => ResolvePageModel(typeof(T), initData);

		/// <summary>XPageModel gets the page XPage (namespace ...PageModels -> ...Pages); Init runs before the page gets its BindingContext.</summary>
		public static Page ResolvePageModel(Type pageModelType, object initData)
		{
			var pageModel = (FreshBasePageModel)FreshIOC.Container.Resolve(pageModelType);
			var pageType = Type.GetType(pageModelType.AssemblyQualifiedName.Replace("PageModel", "Page"), true);
			var page = (Page)FreshIOC.Container.Resolve(pageType);
			pageModel.WireEvents(page);
			pageModel.CurrentPage = page;
			pageModel.CoreMethods = new PageModelCoreMethods(page, pageModel);
			pageModel.Init(initData);
			page.BindingContext = pageModel;
			return page;
		}
	}

	public static class PageExtensions
	{
		public static FreshBasePageModel GetModel(this Page page) => page.BindingContext as FreshBasePageModel;
	}
}
