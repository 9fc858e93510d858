/*
 * Declares sharing a product URL with optional bounds, which may be null.
 */
using Xamarin.Forms;

namespace FenreTia.Helpers
{
	public interface IShare
	{
		void ShareProduct(string productUrl, Rectangle? bounds);
	}
}
