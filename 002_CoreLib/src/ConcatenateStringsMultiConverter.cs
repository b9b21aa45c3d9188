using System;
using System.Windows.Data;

namespace CoreLib
{
    using System.Windows;

    public class ConcatenateStringsMultiConverter: IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = string.Empty;
            
            // The parameter is the separator between items; with none, the items are joined as they are.
            string separator = parameter?.ToString();

            foreach (var item in values)
            {
                // The separator is added only once the result is non-empty, so leading items that
                // render as empty strings (or are null) add no separator.
                if (result != string.Empty) result += separator;

                result += item?.ToString();
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
