// Stand-in for Xamarin.Forms (not served by any registry here): value types and enums the app uses.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
	public enum TextAlignment { Start, Center, End }
	public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
	public enum Aspect { AspectFit, AspectFill, Fill }
	public enum StackOrientation { Vertical, Horizontal }
	public enum GridUnitType { Absolute, Star, Auto }
	public enum SeparatorVisibility { Default, None }
	public enum ListViewCachingStrategy { RetainElement, RecycleElement }
	public enum ScrollBarVisibility { Default, Always, Never }
	public enum LayoutAlignment { Start, Center, End, Fill }

	[Flags]
	public enum AbsoluteLayoutFlags
	{
		None = 0,
		XProportional = 1,
		YProportional = 2,
		WidthProportional = 4,
		HeightProportional = 8,
		PositionProportional = 3,
		SizeProportional = 12,
		All = 15
	}

	public struct Color
	{
		public double R { get; }
		public double G { get; }
		public double B { get; }
		public double A { get; }

		public Color(double r, double g, double b, double a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public static readonly Color Default = new Color(-1, -1, -1, -1);
		public static readonly Color Transparent = new Color(1, 1, 1, 0);
		public static readonly Color White = new Color(1, 1, 1, 1);
		public static readonly Color Black = new Color(0, 0, 0, 1);
		public static readonly Color DarkGray = FromHex("A9A9A9");

		/// <summary>"RRGGBB" or "AARRGGBB", with or without '#'.</summary>
		public static Color FromHex(string hex)
		{
			// Only six- and eight-digit forms work here, and a non-hex digit throws
			// FormatException. Xamarin.Forms' FromHex also reads "RGB" and "ARGB" and returns
			// Color.Default for a length it doesn't know. Here "F00" parses as 0x000F00, giving R
			// 0, G 15/255, B 0 and A 1, where Xamarin.Forms gives red.
			hex = hex.TrimStart('#');
			uint value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			double Part(int shift) => ((value >> shift) & 0xFF) / 255.0;
			return new Color(Part(16), Part(8), Part(0), hex.Length == 8 ? Part(24) : 1);
		}
	}

	public struct Thickness
	{
		public double Left { get; }
		public double Top { get; }
		public double Right { get; }
		public double Bottom { get; }

		public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
		{
		}

		public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
		{
		}

		public Thickness(double left, double top, double right, double bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
	}

	public struct LayoutOptions
	{
		public LayoutAlignment Alignment { get; }
		public bool Expands { get; }

		public LayoutOptions(LayoutAlignment alignment, bool expands)
		{
			Alignment = alignment;
			Expands = expands;
		}

		public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
		public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
		public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
		public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
		public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
		public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
		public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
		public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
	}

	public struct Rectangle
	{
		public double X { get; }
		public double Y { get; }
		public double Width { get; }
		public double Height { get; }

		public Rectangle(double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}
	}

	public struct Point
	{
		public double X { get; }
		public double Y { get; }

		public Point(double x, double y)
		{
			X = x;
			Y = y;
		}
	}

	public struct GridLength
	{
		public double Value { get; }
		public GridUnitType GridUnitType { get; }

		public GridLength(double value) : this(value, GridUnitType.Absolute)
		{
		}

		public GridLength(double value, GridUnitType type)
		{
			Value = value;
			GridUnitType = type;
		}

		public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
	}
}
