/*
 * Font family names and sizes for the SourceSansPro and tutorial typefaces. Android entries use
 * the Xamarin.Forms "file.ttf#Font name" form, which points at a bundled font file, while iOS
 * entries use the bare font name.
 */
using Xamarin.Forms;

namespace FenreTia.Helpers
{
    public class TUFonts
    {
        /// <summary>
        /// Every member is static, so an instance carries no data.
        /// </summary>
        public TUFonts()
        {
        }
		
		/// <summary>
		/// These interpolated strings have no placeholders, so each one is a plain literal.
		/// </summary>
		public static readonly string AndroidBold = $"SourceSansPro-Bold.ttf#SourceSansPro-Bold";
		public static readonly string AndroidSemiBold = $"SourceSansPro-Semibold.ttf#SourceSansPro-Semibold";
		public static readonly string AndroidItalic = $"SourceSansPro-Italic.ttf#SourceSansPro-Italic";
		public static readonly string AndroidLight = $"SourceSansPro-Light.ttf#SourceSansPro-Light";
        public static readonly string AndroidRegular = $"SourceSansPro-Regular.ttf#SourceSansPro-Regular";

        public static readonly string IOSBold = "SourceSansPro-Bold";
        public static readonly string IOSSemiBold = "SourceSansPro-Semibold";
        public static readonly string IOSItalic = "SourceSansPro-Italic";
        public static readonly string IOSLight = "SourceSansPro-Light";
        public static readonly string IOSRegular = "SourceSansPro-Regular";

		public static readonly string IOSTutorialDefaultFont = "DJBChalkItUp";
		public static readonly string AndroidTutorialDefaultFont = "DJBChalkItUp-Regular.ttf#DJBChalkItUp-Regular";

        /// <summary>
        /// Sizes from largest to smallest: 22, 18, 16 and 14.
        /// </summary>
        public static readonly int VeryBigFontSize = 22;
        public static readonly int BigFontSize = 18;
        public static readonly int MediumFontSize = 16;
        public static readonly int SmallFontSize = 14;
    }
}
