using Xamarin.Forms;

namespace Evdelia.Renderers
{
	/// <summary>
	/// Views whose extra properties the platform renderers draw (rounded corners, clipping, shadows).
	/// </summary>
	public class ExtendedContentView : ContentView
	{
		/// <summary>
		/// This is a plain property, not bindable like ExtendedBoxView.CornerRadius, so changing it
		/// raises no property change.
		/// </summary>
		public double CornerRadius { get; set; }

		public bool IsClippedToBorder { get; set; }
	}

	public class ExtendedBoxView : BoxView
	{
		/// <summary>
		/// The default of 0 gives square corners.
		/// </summary>
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(double), typeof(ExtendedBoxView), 0d);

		public double CornerRadius
		{
			get { return (double)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}
	}

	public class ExtendedListView : ListView
	{
		public ExtendedListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
		{
		}

		public double CornerRadius { get; set; }

		public void ScrollToTop()
		{
			ScrollTo(0);
		}
	}

	public class ShadowEffect : RoutingEffect
	{
		/// <summary>
		/// The id must be the resolution group name, a ".", then the export name the platform
		/// effect registers under; otherwise no effect is found.
		/// </summary>
		public ShadowEffect() : base("Evdelia.ShadowEffect")
		{
		}

		public float Radius { get; set; }

		public Color Color { get; set; }

		public float Opacity { get; set; }

		public float DistanceX { get; set; }

		public float DistanceY { get; set; }
	}
}
