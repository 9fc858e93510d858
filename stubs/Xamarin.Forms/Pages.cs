// Stand-in for Xamarin.Forms (not served by any registry here): application, pages, navigation and alerts.
// Pages get Appearing/Disappearing when they are shown or hidden; alerts wait for the phone's answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public class Application : Element
	{
		readonly List<Page> _modalStack = new List<Page>();
		Page _mainPage;

		public static Application Current { get; set; }

		public Application()
		{
			Current = this;
		}

		public bool IsStarted { get; private set; }
		public IReadOnlyList<Page> ModalStack => _modalStack;

		/// <summary>The page on screen: the last modal page, else the main page.</summary>
		public Page TopPage => _modalStack.Count > 0 ? _modalStack[_modalStack.Count - 1] : _mainPage;

		public Page MainPage
		{
			get { return _mainPage; }
			set
			{
				var shown = IsStarted && _modalStack.Count == 0;
				if (shown)
				{
					_mainPage?.SendDisappearing();
				}
				_mainPage = value;
				Adopt(value);
				if (shown)
				{
					value?.SendAppearing();
				}
			}
		}

		/// <summary>The host has loaded the application: its page appears.</summary>
		public void SendStart()
		{
			IsStarted = true;
			OnStart();
			TopPage?.SendAppearing();
		}

		protected virtual void OnStart()
		{
		}

		internal Task PushModal(Page page)
		{
			TopPage?.SendDisappearing();
			_modalStack.Add(page);
			Adopt(page);
			if (IsStarted)
			{
				page.SendAppearing();
			}
			return Task.CompletedTask;
		}

		internal Task<Page> PopModal()
		{
			if (_modalStack.Count == 0)
			{
				return Task.FromResult<Page>(null);
			}
			var page = TopPage;
			page.SendDisappearing();
			_modalStack.Remove(page);
			if (IsStarted)
			{
				TopPage?.SendAppearing();
			}
			return Task.FromResult(page);
		}
	}

	public interface INavigation
	{
		IReadOnlyList<Page> NavigationStack { get; }
		IReadOnlyList<Page> ModalStack { get; }
		Task PushAsync(Page page, bool animated = true);
		Task<Page> PopAsync(bool animated = true);
		Task PopToRootAsync(bool animated = true);
		Task PushModalAsync(Page page, bool animated = true);
		Task<Page> PopModalAsync(bool animated = true);
		void RemovePage(Page page);
	}

	/// <summary>A page's Navigation: the stack of the NavigationPage that holds it, and the application's modal stack.</summary>
	sealed class NavigationProxy : INavigation
	{
		readonly Element _owner;

		public NavigationProxy(Element owner)
		{
			_owner = owner;
		}

		NavigationPage Host
		{
			get
			{
				for (var element = _owner; element != null; element = element.Parent)
				{
					if (element is NavigationPage navigationPage)
					{
						return navigationPage;
					}
				}
				throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
			}
		}

		public IReadOnlyList<Page> NavigationStack => Host.Stack;
		public IReadOnlyList<Page> ModalStack => Application.Current.ModalStack;
		/// <summary>
		/// The animated flag is ignored, and the pushes and pops return tasks that are already
		/// complete, while Xamarin.Forms waits for the platform's transition.
		/// </summary>
		public Task PushAsync(Page page, bool animated = true) => Host.Push(page);
		public Task<Page> PopAsync(bool animated = true) => Host.Pop();
		public Task PopToRootAsync(bool animated = true) => Host.PopToRoot();
		public Task PushModalAsync(Page page, bool animated = true) => Application.Current.PushModal(page);
		public Task<Page> PopModalAsync(bool animated = true) => Application.Current.PopModal();
		public void RemovePage(Page page) => Host.Remove(page);
	}

	public sealed class AlertArguments
	{
		public string Title { get; }
		public string Message { get; }
		public string Accept { get; }
		public string Cancel { get; }
		public TaskCompletionSource<bool> Result { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

		public AlertArguments(string title, string message, string accept, string cancel)
		{
			Title = title;
			Message = message;
			Accept = accept;
			Cancel = cancel;
		}
	}

	public class Page : VisualElement
	{
		bool _shown;

		public event EventHandler Appearing;
		public event EventHandler Disappearing;

		public string Title { get; set; }
		public bool IsShown => _shown;

		protected virtual void OnAppearing()
		{
		}

		protected virtual void OnDisappearing()
		{
		}

		protected virtual bool OnBackButtonPressed() => false;

		public bool SendBackButtonPressed() => OnBackButtonPressed();

		public virtual void SendAppearing()
		{
			if (_shown)
			{
				return;
			}
			_shown = true;
			OnAppearing();
			Appearing?.Invoke(this, EventArgs.Empty);
		}

		public virtual void SendDisappearing()
		{
			if (!_shown)
			{
				return;
			}
			_shown = false;
			OnDisappearing();
			Disappearing?.Invoke(this, EventArgs.Empty);
		}

		public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

		public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
		{
			var alert = new AlertArguments(title, message, accept, cancel);
			// The alert is only queued in Alerts.Pending, and its task finishes only when
			// something completes Result, while Xamarin.Forms has the platform show a dialog and
			// completes the task with the user's choice.
			lock (Alerts.Pending)
			{
				Alerts.Pending.Add(alert);
			}
			return alert.Result.Task;
		}
	}

	public class ContentPage : Page
	{
		View _content;

		public View Content
		{
			get { return _content; }
			set
			{
				_content = value;
				Adopt(value);
			}
		}

		public override IEnumerable<Element> LogicalChildren => _content == null ? Enumerable.Empty<Element>() : new[] { _content };
	}

	public class NavigationPage : Page
	{
		public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

		readonly List<Page> _stack = new List<Page>();

		public NavigationPage(Page root)
		{
			_stack.Add(root);
			Adopt(root);
		}

		public Color BarTextColor { get; set; }
		public Page CurrentPage => _stack.LastOrDefault();
		public Page RootPage => _stack.FirstOrDefault();
		internal IReadOnlyList<Page> Stack => _stack;

		public override IEnumerable<Element> LogicalChildren => _stack.ToList();

		public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

		public override void SendAppearing()
		{
			if (!IsShown)
			{
				base.SendAppearing();
				CurrentPage?.SendAppearing();
			}
		}

		public override void SendDisappearing()
		{
			if (IsShown)
			{
				CurrentPage?.SendDisappearing();
				base.SendDisappearing();
			}
		}

		protected override bool OnBackButtonPressed()
		{
			if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
			{
				return true;
			}
			if (_stack.Count > 1)
			{
				Pop();
				return true;
			}
			return false;
		}

		internal Task Push(Page page)
		{
			var shown = IsShown;
			if (shown)
			{
				CurrentPage?.SendDisappearing();
			}
			_stack.Add(page);
			Adopt(page);
			if (shown)
			{
				page.SendAppearing();
			}
			return Task.CompletedTask;
		}

		internal Task<Page> Pop()
		{
			if (_stack.Count < 2)
			{
				return Task.FromResult<Page>(null);
			}
			var page = CurrentPage;
			page.SendDisappearing();
			_stack.Remove(page);
			if (IsShown)
			{
				CurrentPage.SendAppearing();
			}
			return Task.FromResult(page);
		}

		internal Task PopToRoot()
		{
			if (_stack.Count > 1)
			{
				CurrentPage.SendDisappearing();
				_stack.RemoveRange(1, _stack.Count - 1);
				if (IsShown)
				{
					CurrentPage.SendAppearing();
				}
			}
			return Task.CompletedTask;
		}

		internal void Remove(Page page)
		{
			if (page == CurrentPage)
			{
				Pop();
			}
			else
			{
				_stack.Remove(page);
			}
		}
	}
}

namespace Xamarin.Forms.Internals
{
	/// <summary>The alerts waiting for the user's answer, oldest first.</summary>
	public static class Alerts
	{
		public static readonly List<AlertArguments> Pending = new List<AlertArguments>();
	}
}
