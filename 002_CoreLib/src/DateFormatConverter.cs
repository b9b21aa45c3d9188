/*
 * Binding converter that formats an int or a DateTime with the format string passed as parameter,
 * and parses text back into a DateTime.
 */
using System;

namespace CoreLib
{
    using System.Windows.Data;

    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/system.globalization.datetimeformatinfo.aspx
    /// </summary>
    public class DateFormatConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With no parameter, ints get two-digit zero padding, e.g. 7 becomes "07"; a given
            // parameter is trimmed before use.
            string format = "00";

            if (parameter != null)
                format = parameter.ToString().Trim();

            if (value is int) return string.Format("{0:" + format +"}", value);
                
            // Anything else that isn't a DateTime, null included, shows as an empty string.
            if (!(value is DateTime)) return string.Empty;

            return ((DateTime)value).ToString(format, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(DateTime)) return null;

            string str = value.ToString();

            DateTime date = DateTime.MinValue;

            // Text that fails to parse in the binding culture yields DateTime.MinValue rather than
            // an error.
            if (!DateTime.TryParse(str, culture, System.Globalization.DateTimeStyles.None, out date))
            {
                return DateTime.MinValue;
            }

            return date;
        }

        #endregion
    }
}
