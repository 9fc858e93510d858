// Stand-in for Xamarin.Forms.Maps (not served by any registry here): a map keeps its pins and region; nothing is drawn.
using System.Collections.Generic;

namespace Xamarin.Forms.Maps
{
	public enum MapType { Street, Satellite, Hybrid }
	public enum PinType { Generic, Place, SavedPin, SearchResult }

	public struct Position
	{
		public double Latitude { get; }
		public double Longitude { get; }

		/// <summary>
		/// Kept as given here, while Xamarin.Forms.Maps clamps latitude and wraps longitude.
		/// </summary>
		public Position(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}
	}

	public struct Distance
	{
		public double Meters { get; }

		public Distance(double meters)
		{
			Meters = meters;
		}

		public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
	}

	public sealed class MapSpan
	{
		public Position Center { get; private set; }
		public Distance Radius { get; private set; }

		public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan { Center = center, Radius = radius };
	}

	public class Pin
	{
		public PinType Type { get; set; }
		public Position Position { get; set; }
		public string Label { get; set; }
		public string Address { get; set; }
	}

	public class Map : View
	{
		public MapType MapType { get; set; }
		public bool IsShowingUser { get; set; }
		public IList<Pin> Pins { get; } = new List<Pin>();
		public MapSpan VisibleRegion { get; private set; }

		/// <summary>
		/// Sets VisibleRegion at once here, while in Xamarin.Forms.Maps the renderer sets it later.
		/// </summary>
		public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;
	}
}
