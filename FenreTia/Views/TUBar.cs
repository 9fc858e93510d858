using Xamarin.Forms;
using FenreTia.Helpers;

namespace FenreTia.Views
{
	/// <summary>
	/// The red bar at the top and bottom of every page.
	/// </summary>
	public class TUBar : ContentView
	{
		public TUBar()
		{
			BackgroundColor = TUColor.Primary;
		}
	}
}
