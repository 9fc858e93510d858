using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace FenreTia.Vendors
{
	/// <summary>
	/// One indicator per item of a carousel; the one at Position is selected.
	/// </summary>
	public class CarouselIndicators : StackLayout
	{
		public static readonly BindableProperty PositionProperty = BindableProperty.Create("Position", typeof(int), typeof(CarouselIndicators), 0, propertyChanged: (bindable, oldValue, newValue) => ((CarouselIndicators)bindable).UpdateIndicators());

		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(CarouselIndicators), propertyChanged: (bindable, oldValue, newValue) => ((CarouselIndicators)bindable).UpdateIndicators());

		public int Position
		{
			get { return (int)GetValue(PositionProperty); }
			set { SetValue(PositionProperty, value); }
		}

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public double IndicatorWidth { get; set; }

		public double IndicatorHeight { get; set; }

		public string SelectedIndicator { get; set; }

		public string UnselectedIndicator { get; set; }

		public CarouselIndicators()
		{
			Orientation = StackOrientation.Horizontal;
		}

		void UpdateIndicators()
		{
			Children.Clear();
			int count = ItemsSource?.Cast<object>().Count() ?? 0;
			for (int i = 0; i < count; i++)
			{
				Children.Add(new Image
				{
					Source = i == Position ? SelectedIndicator : UnselectedIndicator,
					WidthRequest = IndicatorWidth,
					HeightRequest = IndicatorHeight
				});
			}
		}
	}
}
