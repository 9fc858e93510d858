/*
 * Shared Xamarin.Forms color palette kept in public static fields, each parsed from a hex string
 * once before the class is first used, so pages read them as TUColor.Primary with no instance.
 */
using Xamarin.Forms;

namespace FenreTia.Helpers
{
    public class TUColor
    {
        public TUColor()
        {
        }
        /// <summary>
        /// These fields are not readonly, so assigning one changes the color for every later
        /// reader.
        /// </summary>
        public static Color Transparent = Color.FromHex("00000000");

        public static Color Primary = Color.FromHex("F9140F");

        public static Color BackgroundColor = Color.FromHex("EBEBEB");

        public static Color TutorialBackgroundColor = Color.FromHex("AFAFAF");

        public static Color TextColor = Color.FromHex("1D1D1B");

        public static Color LightTextColor = Color.FromHex("8E8E93");

        public static Color TutorialOverlayBackgroundColor = Color.FromHex("222222");

        public static Color SearchBarTextBackgroundColor = Color.FromHex("E3E3E5");

        public static Color SearchBarTextColor = Color.FromHex("7F7F7F");

        public static Color BadgeBackgroundColor = Color.FromHex("A2A3A2");
    }
}
