/*
 * WPF binding converter that negates a bool in both directions; any value that isn't a bool, null
 * included, converts to false.
 */
using System;
using System.Text;

namespace CoreLib
{
    using System.Windows.Data;

    public class BooleanInverseConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is bool)) return false;
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Negation is its own inverse, so converting back just reuses Convert.
            return this.Convert(value, targetType, parameter, culture);
        }

        #endregion
    }
}
