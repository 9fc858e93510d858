/*
 * Shared constants for push-notification storage keys, spacing, corner radii and Xamarin.Forms
 * Style objects. The styles are built once, in static initializers. The label styles choose the
 * iOS or Android font name from TUFonts by checking Device.RuntimePlatform at that moment.
 * CellStyle and BadgeBoxViewStyle target the ExtendedBoxView renderer and set its
 * CornerRadiusProperty, which comes in through the static import.
 */
using FenreTia.Views;
using Xamarin.Forms;
using static Evdelia.Renderers.ExtendedBoxView;

namespace FenreTia.Helpers
{
	internal static class TUConstants
	{
		/// <summary>
		/// The name of the settings file where the push listener stores the Android token.
		/// </summary>
		public static readonly string PushNotificationFile = "PushNotificationFile";
		public static readonly string PushNotificationPushIdKey = "PushNotificationId";
		public static readonly string PushNotificationLastOne = "LastPushReceived";

        // --- PADDING --- //
        public static readonly double Padding = 6;
        public static readonly double Padding8 = 8;
		public static readonly double ProductCellPadding = 12;

        public static readonly float CellCornerRadiusIos = 6;
        public static readonly float CellCornerRadiusDroid = 30;
        public static readonly float RadiusBadge = 10;

		// --- CELL STYLES --- //
		public static readonly float TUBarHeight = 50f;
		/// <summary>
		/// Static fields are initialized in the order they are written, so Padding (6) is already
		/// set when CellStyle reads it for a uniform 6-unit margin. If CellStyle were moved above
		/// Padding, the margin would be 0. The corner radius here is a fixed 10, not one of the
		/// platform radius constants.
		/// </summary>
		public static readonly Style CellStyle = new Style(typeof(Evdelia.Renderers.ExtendedBoxView))
		{
			Setters =
			{
				new Setter { Property = CornerRadiusProperty, Value = 10 },
				new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White },
                new Setter { Property = View.MarginProperty, Value = new Thickness(TUConstants.Padding) }
            }
		};

		/// <summary>
		/// The badge is sized RadiusBadge * 2, so 20 by 20, with a corner radius of 10, which makes
		/// the box render as a circle.
		/// </summary>
		public static readonly Style BadgeBoxViewStyle = new Style(typeof(Evdelia.Renderers.ExtendedBoxView))
		{
			Setters =
			{
				new Setter { Property = CornerRadiusProperty, Value = RadiusBadge },
				new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
				new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
				new Setter { Property = VisualElement.BackgroundColorProperty, Value = TUColor.BadgeBackgroundColor },
				new Setter { Property = VisualElement.HeightRequestProperty, Value = RadiusBadge * 2 },
				new Setter { Property = VisualElement.WidthRequestProperty, Value = RadiusBadge * 2 },
			}
		};


		// --- NAVIGATION BAR STYLES --- //
		public static readonly Style NavigationBarStyle = new Style(typeof(ContentView))
		{
			Setters = {
				new Setter { Property = VisualElement.HeightRequestProperty, Value = 50 },
				new Setter { Property = VisualElement.BackgroundColorProperty, Value = TUColor.Primary }
			}
		};

		// --- TUTORIAL STYLES --- //
		public static readonly Style TutorialOverlayBigTextStyle = new Style(typeof(Label))
		{
			Setters = {
				new Setter { Property = Label.FontFamilyProperty, Value = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSTutorialDefaultFont : TUFonts.AndroidTutorialDefaultFont },
				new Setter { Property = Label.FontSizeProperty, Value = TUFonts.VeryBigFontSize },
                new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
				new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
				new Setter { Property = Label.TextColorProperty, Value = Color.White },
			}
		};

		/// <summary>
		/// Matches TutorialOverlayBigTextStyle except for the font size, which is MediumFontSize
		/// (16) instead of VeryBigFontSize (22).
		/// </summary>
		public static readonly Style TutorialOverlayTextStyle = new Style(typeof(Label))
		{
			Setters = {
				new Setter { Property = Label.FontFamilyProperty, Value = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSTutorialDefaultFont : TUFonts.AndroidTutorialDefaultFont },
				new Setter { Property = Label.FontSizeProperty, Value = TUFonts.MediumFontSize },
				new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
				new Setter { Property = Label.TextColorProperty, Value = Color.White },
			}
		};

		// --- GENERIC STYLES --- //
		public static readonly Style DescriptionTextStyle = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                new Setter { Property = Label.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand},
				new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start},
                new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center},
                new Setter { Property = Label.FontFamilyProperty, Value = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSLight : TUFonts.AndroidLight},
                new Setter { Property = Label.FontSizeProperty, Value = TUFonts.MediumFontSize},
                new Setter { Property = Label.TextColorProperty, Value = TUColor.TextColor}
            }
        };

	}
}
