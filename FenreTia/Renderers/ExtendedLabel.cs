using Xamarin.Forms;

namespace FenreTia.Renderers
{
	/// <summary>
	/// A label whose text the platform renderer can outline.
	/// </summary>
	public class ExtendedLabel : Label
	{
		/// <summary>
		/// Plain CLR properties, not bindable, so they can only be set in code, not bound.
		/// </summary>
		public Color StrokeColor { get; set; }

		public double StrokeWidth { get; set; }
	}
}
