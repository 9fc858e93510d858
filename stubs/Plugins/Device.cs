// Stand-ins for the device plug-ins (not served by any registry here): Xam.Plugin.Geolocator, Plugin.Permissions,
// Xam.Plugin.Connectivity, Xam.Plugin.DeviceInfo, Xam.Plugins.Clipboard and Xamarin.Essentials' DeviceInfo.
// Their state is set from the console phone (stubs/Phone).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
	public class Position
	{
		public Position()
		{
		}

		public Position(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public interface IGeolocator
	{
		bool IsGeolocationEnabled { get; }
		bool IsGeolocationAvailable { get; }
		double DesiredAccuracy { get; set; }
		Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
	}
}

namespace Plugin.Geolocator
{
	using Plugin.Geolocator.Abstractions;

	public static class CrossGeolocator
	{
		public static Geolocator Current { get; } = new Geolocator();
	}

	/// <summary>The phone's GPS: its fix, or none when the GPS is off.</summary>
	public sealed class Geolocator : IGeolocator
	{
		public Position Fix { get; set; }
		public bool IsGeolocationEnabled => Fix != null;
		public bool IsGeolocationAvailable => true;
		public double DesiredAccuracy { get; set; }

		/// <summary>
		/// Ignores timeout, token and includeHeading and answers at once, whereas the plugin waits
		/// for a fix within the timeout.
		/// </summary>
		public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
		{
			var fix = Fix;
			return Task.FromResult(fix == null ? null : new Position(fix.Latitude, fix.Longitude));
		}
	}
}

namespace Plugin.Permissions.Abstractions
{
	public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
	public enum Permission { Unknown, Location }
}

namespace Plugin.Permissions
{
	using Plugin.Permissions.Abstractions;

	public class BasePermission
	{
	}

	public class LocationPermission : BasePermission
	{
	}

	public static class CrossPermissions
	{
		public static Permissions Current { get; } = new Permissions();
	}

	/// <summary>The phone's location permission, as the user set it in the system settings.</summary>
	public sealed class Permissions
	{
		public PermissionStatus Location { get; set; } = PermissionStatus.Granted;

		public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(Location);

		/// <summary>
		/// Never prompts, unlike the plugin: it returns the status already set.
		/// </summary>
		public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => Task.FromResult(Location);

		public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(Location == PermissionStatus.Denied);
	}
}

namespace Plugin.Connectivity
{
	public static class CrossConnectivity
	{
		public static Connectivity Current { get; } = new Connectivity();
	}

	public sealed class Connectivity
	{
		public bool IsConnected { get; set; } = true;
	}
}

namespace Plugin.DeviceInfo.Abstractions
{
	public enum Platform { Android, iOS, WindowsPhone, Windows, Unknown }
}

namespace Plugin.DeviceInfo
{
	public static class CrossDeviceInfo
	{
		public static DeviceInfo Current { get; } = new DeviceInfo();
	}

	public sealed class DeviceInfo
	{
		/// <summary>
		/// Always Android here, unlike the plugin, which reports the platform it runs on.
		/// </summary>
		public Abstractions.Platform Platform => Abstractions.Platform.Android;
	}
}

namespace Plugin.Clipboard
{
	public static class CrossClipboard
	{
		public static Clipboard Current { get; } = new Clipboard();
	}

	public sealed class Clipboard
	{
		public string Text { get; private set; }

		public void SetText(string text) => Text = text;
	}
}

namespace Xamarin.Essentials
{
	public static class DeviceInfo
	{
		/// <summary>
		/// Fixed at 10.0, unlike Essentials, which reports the device's OS version.
		/// </summary>
		public static Version Version { get; } = new Version(10, 0);
	}
}
