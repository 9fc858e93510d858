/*
 * Declares measuring text for a width, font size and optional font name, returning a double.
 */
namespace Evdelia
{
	public interface ITextMeter
	{
		double MeasureTextSize(string text, double width, double fontSize, string fontName = null);
	}
}
