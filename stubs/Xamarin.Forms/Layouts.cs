// Stand-in for Xamarin.Forms (not served by any registry here): layouts keep their children and attached layout values; nothing is measured.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
	public abstract class Layout : View
	{
		public Thickness Padding { get; set; }
	}

	/// <summary>A child list that parents what is added to it.</summary>
	public class ChildList<T> : Collection<T> where T : View
	{
		readonly Element _owner;

		public ChildList(Element owner)
		{
			_owner = owner;
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			_owner.Adopt(item);
		}

		protected override void RemoveItem(int index)
		{
			this[index].Parent = null;
			base.RemoveItem(index);
		}
	}

	public abstract class Layout<T> : Layout where T : View
	{
		internal readonly ChildList<T> _children;

		protected Layout()
		{
			_children = CreateChildren();
		}

		internal virtual ChildList<T> CreateChildren() => new ChildList<T>(this);

		public IList<T> Children => _children;

		public override IEnumerable<Element> LogicalChildren => _children;
	}

	public class ContentView : Layout
	{
		View _content;

		public View Content
		{
			get { return _content; }
			set
			{
				if (_content != null)
				{
					_content.Parent = null;
				}
				_content = value;
				Adopt(value);
			}
		}

		public override IEnumerable<Element> LogicalChildren => _content == null ? Enumerable.Empty<Element>() : new[] { _content };
	}

	public class StackLayout : Layout<View>
	{
		public StackOrientation Orientation { get; set; }
		public double Spacing { get; set; }
	}

	public class RowDefinition
	{
		public GridLength Height { get; set; }
	}

	public class ColumnDefinition
	{
		public GridLength Width { get; set; }
	}

	public class Grid : Layout<View>
	{
		public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid));
		public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid));
		public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
		public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

		public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
		public IList<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
		public double RowSpacing { get; set; }
		public double ColumnSpacing { get; set; }

		public new GridChildren Children => (GridChildren)_children;

		internal override ChildList<View> CreateChildren() => new GridChildren(this);

		/// <summary>Reading order: row by row, then column.</summary>
		public override IEnumerable<Element> LogicalChildren => _children.OrderBy(GetRow).ThenBy(GetColumn).ToList();

		public static int GetRow(BindableObject view) => (int)view.GetValue(RowProperty);
		public static int GetColumn(BindableObject view) => (int)view.GetValue(ColumnProperty);
		public static void SetRow(BindableObject view, int value) => view.SetValue(RowProperty, value);
		public static void SetColumn(BindableObject view, int value) => view.SetValue(ColumnProperty, value);
		public static void SetRowSpan(BindableObject view, int value) => view.SetValue(RowSpanProperty, value);
		public static void SetColumnSpan(BindableObject view, int value) => view.SetValue(ColumnSpanProperty, value);

		public sealed class GridChildren : ChildList<View>
		{
			public GridChildren(Grid owner) : base(owner)
			{
			}

			/// <summary>
			/// Negative cells are stored as given here, while Xamarin.Forms throws
			/// ArgumentOutOfRangeException for a negative left or top.
			/// </summary>
			public void Add(View view, int left, int top)
			{
				SetColumn(view, left);
				SetRow(view, top);
				base.Add(view);
			}
		}
	}

	public class AbsoluteLayout : Layout<View>
	{
		public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
		public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

		public const double AutoSize = -1;

		public new AbsoluteChildren Children => (AbsoluteChildren)_children;

		internal override ChildList<View> CreateChildren() => new AbsoluteChildren(this);

		public static Rectangle GetLayoutBounds(BindableObject view) => (Rectangle)view.GetValue(LayoutBoundsProperty);
		public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject view) => (AbsoluteLayoutFlags)view.GetValue(LayoutFlagsProperty);
		public static void SetLayoutBounds(BindableObject view, Rectangle bounds) => view.SetValue(LayoutBoundsProperty, bounds);
		public static void SetLayoutFlags(BindableObject view, AbsoluteLayoutFlags flags) => view.SetValue(LayoutFlagsProperty, flags);

		public sealed class AbsoluteChildren : ChildList<View>
		{
			public AbsoluteChildren(AbsoluteLayout owner) : base(owner)
			{
			}

			public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None)
			{
				SetLayoutBounds(view, bounds);
				SetLayoutFlags(view, flags);
				base.Add(view);
			}
		}
	}

	public sealed class Constraint
	{
		public Func<RelativeLayout, double> Measure { get; private set; }

		public static Constraint Constant(double size) => new Constraint { Measure = p => size };

		public static Constraint RelativeToParent(Func<RelativeLayout, double> measure) => new Constraint { Measure = measure };
	}

	public class RelativeLayout : Layout<View>
	{
		public new RelativeChildren Children => (RelativeChildren)_children;

		internal override ChildList<View> CreateChildren() => new RelativeChildren(this);

		public sealed class RelativeChildren : ChildList<View>
		{
			public RelativeChildren(RelativeLayout owner) : base(owner)
			{
			}

			/// <summary>
			/// The constraints are dropped and only the view is added here, whereas Xamarin.Forms
			/// stores each given constraint on the view as an attached layout constraint.
			/// </summary>
			public void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null)
			{
				base.Add(view);
			}
		}
	}
}
