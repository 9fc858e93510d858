/*
 * A one-way binding converter that negates bool values and returns any other value unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FenreTia.Helpers
{
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if (value is bool)
                return !(bool)value;

            return value;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Converting back throws, so a TwoWay binding writing through this converter fails.
            throw new NotImplementedException();
        }
    }
}
