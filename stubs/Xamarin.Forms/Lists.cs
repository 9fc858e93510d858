// Stand-in for Xamarin.Forms (not served by any registry here): templates, cells, ListView and CarouselView.
// A list realises one cell per item from its ItemTemplate; a window of rows is "on screen" and raises ItemAppearing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public class DataTemplate
	{
		readonly Type _type;
		readonly List<KeyValuePair<BindableProperty, object>> _values = new List<KeyValuePair<BindableProperty, object>>();
		readonly List<KeyValuePair<BindableProperty, BindingBase>> _bindings = new List<KeyValuePair<BindableProperty, BindingBase>>();

		public DataTemplate(Type type)
		{
			_type = type;
		}

		public void SetValue(BindableProperty property, object value) => _values.Add(new KeyValuePair<BindableProperty, object>(property, value));

		public void SetBinding(BindableProperty property, BindingBase binding) => _bindings.Add(new KeyValuePair<BindableProperty, BindingBase>(property, binding));

		public void SetBinding(BindableProperty property, string path) => SetBinding(property, new Binding(path));

		public object CreateContent()
		{
			var content = (BindableObject)Activator.CreateInstance(_type, true);
			foreach (var value in _values)
			{
				content.SetValue(value.Key, value.Value);
			}
			foreach (var binding in _bindings)
			{
				content.SetBinding(binding.Key, binding.Value);
			}
			return content;
		}
	}

	public abstract class Cell : Element
	{
	}

	public class ViewCell : Cell
	{
		View _view;

		public View View
		{
			get { return _view; }
			set
			{
				_view = value;
				Adopt(value);
			}
		}

		public override IEnumerable<Element> LogicalChildren => _view == null ? Enumerable.Empty<Element>() : new[] { _view };
	}

	public class TextCell : Cell
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(TextCell));
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(TextCell), Color.Default);

		public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
		public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
	}

	public class SelectedItemChangedEventArgs : EventArgs
	{
		public object SelectedItem { get; }
		public int SelectedItemIndex { get; }

		public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex)
		{
			SelectedItem = selectedItem;
			SelectedItemIndex = selectedItemIndex;
		}
	}

	public class ItemVisibilityEventArgs : EventArgs
	{
		public object Item { get; }
		public int ItemIndex { get; }

		public ItemVisibilityEventArgs(object item, int itemIndex)
		{
			Item = item;
			ItemIndex = itemIndex;
		}
	}

	/// <summary>Keeps one realised element per item of an items source, following its changes on the main thread
	/// (a change made on another thread is an app error: Android's list adapter crashes).</summary>
	public sealed class RealizedItems<T> where T : Element
	{
		readonly Element _owner;
		readonly Func<object, T> _create;
		readonly Action _changed;
		IEnumerable _source;
		int _pending;

		public List<object> Items { get; private set; } = new List<object>();
		public List<T> Elements { get; private set; } = new List<T>();

		public RealizedItems(Element owner, Func<object, T> create, Action changed)
		{
			_owner = owner;
			_create = create;
			_changed = changed;
		}

		public void SetSource(IEnumerable source)
		{
			if (_source is INotifyCollectionChanged oldCollection)
			{
				oldCollection.CollectionChanged -= OnCollectionChanged;
			}
			_source = source;
			if (source is INotifyCollectionChanged collection)
			{
				collection.CollectionChanged += OnCollectionChanged;
			}
			Rebuild(true);
		}

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (!UiLoop.IsMainThread)
			{
				// Android's list adapter: its items changed from another thread, the app crashes
				lock (UiLoop.Errors)
				{
					UiLoop.Errors.Add(new InvalidOperationException("The content of the adapter has changed from a background thread (" + e.Action + ")"));
				}
			}
			if (Interlocked.Exchange(ref _pending, 1) == 0)
			{
				UiLoop.Run(() => Rebuild(false));
			}
		}

		public void Rebuild(bool recreateAll)
		{
			_pending = 0;
			var items = Snapshot();
			var old = new Dictionary<object, T>(ReferenceEqualityComparer.Instance);
			for (int i = 0; i < Items.Count && !recreateAll; i++)
			{
				old[Items[i]] = Elements[i];
			}
			var views = items.Select(item => old.TryGetValue(item, out var view) ? view : Realize(item)).ToList();
			foreach (var stale in Elements.Except(views))
			{
				stale.Parent = null;
			}
			Items = items;
			Elements = views;
			_changed();
		}

		T Realize(object item)
		{
			var view = _create(item);
			view.BindingContext = item;
			view.Parent = _owner;
			return view;
		}

		List<object> Snapshot()
		{
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					return _source?.Cast<object>().ToList() ?? new List<object>();
				}
				catch (InvalidOperationException) when (attempt < 20)
				{
					// a background task is changing the collection: read it again
					Thread.Sleep(5);
				}
			}
		}
	}

	public class ListView : View
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ListView), propertyChanged: (b, o, n) => ((ListView)b)._rows.SetSource((IEnumerable)n));
		public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create("IsRefreshing", typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
		public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create("RefreshCommand", typeof(ICommand), typeof(ListView));
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
			propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, ((ListView)b)._rows.Items.IndexOf(n))));

		/// <summary>How many rows the phone's screen shows at once.</summary>
		public static int VisibleRowCount = 4;

		readonly RealizedItems<Cell> _rows;
		readonly HashSet<object> _appeared = new HashSet<object>(ReferenceEqualityComparer.Instance);
		object _header;

		public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
		public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;

		public ListView() : this(ListViewCachingStrategy.RetainElement)
		{
		}

		public ListView(ListViewCachingStrategy cachingStrategy)
		{
			// The caching strategy is ignored. Each item gets its own cell, kept until the item
			// leaves the source, whereas Xamarin.Forms with RecycleElement reuses cells as rows
			// scroll.
			_rows = new RealizedItems<Cell>(this, item => ItemTemplate?.CreateContent() as Cell ?? new TextCell { Text = item?.ToString() }, () => ScrollTo(FirstVisibleIndex));
		}

		public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
		public bool IsRefreshing { get { return (bool)GetValue(IsRefreshingProperty); } set { SetValue(IsRefreshingProperty, value); } }
		public ICommand RefreshCommand { get { return (ICommand)GetValue(RefreshCommandProperty); } set { SetValue(RefreshCommandProperty, value); } }
		public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
		/// <summary>
		/// ItemTemplate and the three properties after it are plain properties here; in
		/// Xamarin.Forms they are bindable, so bindings can't target them in this stub.
		/// </summary>
		public DataTemplate ItemTemplate { get; set; }
		public bool HasUnevenRows { get; set; }
		public SeparatorVisibility SeparatorVisibility { get; set; }
		public bool IsPullToRefreshEnabled { get; set; }

		public object Header
		{
			get { return _header; }
			set
			{
				_header = value;
				Adopt(value as Element);
			}
		}

		public int FirstVisibleIndex { get; private set; }
		public IReadOnlyList<object> Items => _rows.Items;
		public IReadOnlyList<Cell> Rows => _rows.Elements;

		public override IEnumerable<Element> LogicalChildren => (_header is Element header ? new[] { header } : Enumerable.Empty<Element>()).Concat(_rows.Elements);

		/// <summary>Scrolls so that the row at index is the first on screen; rows coming into view raise ItemAppearing (again once they left it).</summary>
		public void ScrollTo(int index)
		{
			// Xamarin.Forms' ScrollTo takes an item, a position and an animation flag. This one
			// takes an index and clamps it so a full screen stays shown: with 10 items and 4
			// visible rows, ScrollTo(8) starts at 6 and raises ItemAppearing for those of rows 6
			// to 9 not already on screen.
			FirstVisibleIndex = Math.Max(0, Math.Min(index, _rows.Items.Count - VisibleRowCount));
			_appeared.IntersectWith(_rows.Items.Skip(FirstVisibleIndex).Take(VisibleRowCount));
			var end = Math.Min(_rows.Items.Count, FirstVisibleIndex + VisibleRowCount);
			for (int i = FirstVisibleIndex; i < end; i++)
			{
				var item = _rows.Items[i];
				if (_appeared.Add(item))
				{
					ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(item, i));
				}
			}
		}

		public void BeginRefresh()
		{
			IsRefreshing = true;
			if (RefreshCommand != null && RefreshCommand.CanExecute(null))
			{
				RefreshCommand.Execute(null);
			}
		}
	}

	public class ItemsView : View
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ItemsView), propertyChanged: (b, o, n) => ((ItemsView)b).OnItemsSourceChanged((IEnumerable)n));

		public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
		public DataTemplate ItemTemplate { get; set; }
		public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
		public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

		protected virtual void OnItemsSourceChanged(IEnumerable itemsSource)
		{
		}
	}

	/// <summary>Shows the item at Position; swiping changes Position.</summary>
	public class CarouselView : ItemsView
	{
		public static readonly BindableProperty PositionProperty = BindableProperty.Create("Position", typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay);

		readonly RealizedItems<View> _views;

		public CarouselView()
		{
			_views = new RealizedItems<View>(this, item => ItemTemplate?.CreateContent() as View ?? new Label { Text = item?.ToString() }, () => { });
		}

		public int Position { get { return (int)GetValue(PositionProperty); } set { SetValue(PositionProperty, value); } }
		public int Count => _views.Items.Count;
		public View CurrentView => Position >= 0 && Position < _views.Elements.Count ? _views.Elements[Position] : null;

		public override IEnumerable<Element> LogicalChildren => _views.Elements;

		protected override void OnItemsSourceChanged(IEnumerable itemsSource) => _views.SetSource(itemsSource);
	}
}
