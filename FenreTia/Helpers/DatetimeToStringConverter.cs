/*
 * A one-way binding converter that shows DateTime values as local day/month/year text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FenreTia.Helpers
{
    public class DatetimeToStringConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if(value == null)
            {
                return string.Empty;
            } 
            else if (value is DateTime)
            {
                DateTime dateValue = (DateTime)value;
                // ToLocalTime treats Unspecified values as UTC. The fixed pattern ignores the
                // culture argument.
                return dateValue.ToLocalTime().ToString("dd/MM/yyyy");
            } 

            // Values that are not DateTime, such as strings, pass through unchanged.
            return value;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Converting back throws, so a TwoWay binding cannot write back through this
            // converter.
            throw new NotImplementedException();
        }
    }
}
