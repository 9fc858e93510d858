// Stand-in for Xamarin.Forms (not served by any registry here): Device, DependencyService and the main thread.
// The platform is Android, as the app's head is; the console phone (stubs/Phone) runs the main thread's loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Forms
{
	public static class Device
	{
		public const string iOS = "iOS";
		public const string Android = "Android";

		static readonly HashSet<Timer> _timers = new HashSet<Timer>();

		public static string RuntimePlatform { get; set; } = Android;

		public static bool IsInvokeRequired => !Internals.UiLoop.IsMainThread;

		/// <summary>Raised when the app opens a URI (the phone shows it).</summary>
		public static event Action<Uri> UriOpened;

		public static void OpenUri(Uri uri) => UriOpened?.Invoke(uri);

		public static void BeginInvokeOnMainThread(Action action) => Internals.UiLoop.Post(action);

		public static void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(state => Internals.UiLoop.Post(() =>
			{
				if (callback())
				{
					timer.Change(interval, Timeout.InfiniteTimeSpan);
				}
				else
				{
					lock (_timers)
					{
						_timers.Remove(timer);
					}
					timer.Dispose();
				}
			}));
			lock (_timers)
			{
				_timers.Add(timer);
			}
			timer.Change(interval, Timeout.InfiniteTimeSpan);
		}
	}

	public static class DependencyService
	{
		static readonly ConcurrentDictionary<Type, object> _services = new ConcurrentDictionary<Type, object>();

		/// <summary>
		/// Only instances given to RegisterSingleton are found here. Xamarin.Forms also finds
		/// implementations registered with the Dependency attribute. A type with no implementation
		/// gives null in both.
		/// </summary>
		public static T Get<T>() where T : class => _services.TryGetValue(typeof(T), out var service) ? (T)service : null;

		public static void RegisterSingleton<T>(T instance) where T : class => _services[typeof(T)] = instance;
	}
}

namespace Xamarin.Forms.Internals
{
	public static class EnumerableExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
		{
			foreach (var item in enumeration)
			{
				action(item);
			}
		}
	}

	/// <summary>
	/// The main (UI) thread's queue. The thread that calls Attach becomes the main thread: awaits there resume on it,
	/// and work posted from other threads waits until that thread runs it.
	/// </summary>
	public static class UiLoop
	{
		static BlockingCollection<Action> _queue = new BlockingCollection<Action>();
		static int _mainThreadId = -1;

		/// <summary>Exceptions the main thread met (on a device the app would crash).</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		public static bool IsMainThread => Environment.CurrentManagedThreadId == _mainThreadId;

		public static void Attach()
		{
			_queue = new BlockingCollection<Action>();
			_mainThreadId = Environment.CurrentManagedThreadId;
			SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
		}

		public static void Post(Action action) => _queue.Add(action);

		/// <summary>Runs the action now on the main thread, else posts it there.</summary>
		public static void Run(Action action)
		{
			if (IsMainThread)
			{
				action();
			}
			else
			{
				Post(action);
			}
		}

		/// <summary>Runs the next queued action, waiting for one at most the given time.</summary>
		public static bool RunNext(TimeSpan wait)
		{
			if (!_queue.TryTake(out var action, wait))
			{
				return false;
			}
			try
			{
				action();
			}
			catch (Exception e)
			{
				lock (Errors)
				{
					Errors.Add(e);
				}
			}
			return true;
		}

		sealed class MainThreadContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => UiLoop.Post(() => d(state));

			public override SynchronizationContext CreateCopy() => this;
		}
	}
}
