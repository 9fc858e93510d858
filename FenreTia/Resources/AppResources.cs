using System.Resources;

namespace FenreTia.Resources
{
	/// <summary>
	/// The app's texts, from AppResources.resx.
	/// </summary>
	public class AppResources
	{
		/// <summary>
		/// The base name must match the embedded resx's full name, or the first lookup throws
		/// MissingManifestResourceException.
		/// </summary>
		static readonly ResourceManager ResourceManager = new ResourceManager("FenreTia.Resources.AppResources", typeof(AppResources).Assembly);

		/// <summary>
		/// Lookups use the current UI culture and return null for a missing key.
		/// </summary>
		public static string EmptyListMessage => ResourceManager.GetString("EmptyListMessage");

		public static string EmptyListMessageIfNoCity => ResourceManager.GetString("EmptyListMessageIfNoCity");

		public static string ApiServicesNotAvailableExceptionMessage => ResourceManager.GetString("ApiServicesNotAvailableExceptionMessage");

		public static string GenericExceptionMessage => ResourceManager.GetString("GenericExceptionMessage");
	}
}
