/*
 * Converts an enum value to true when its name equals the configured EnumName, ignoring case, and
 * converts true back to that member of the target enum type.
 */
using System;

namespace CoreLib
{
    using System.Windows.Data;

    public class EnumMatchToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Must be set before either method is used; ConvertBack parses it as a member name of the
        /// target enum type.
        /// </summary>
        private string enumName;
        public string EnumName
        {
            get { return enumName; }
            set { enumName = value; }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value never matches.
            if (value == null) return false;
            string enumValue = value.ToString();

            return enumValue.Equals(this.EnumName, StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;

            bool useValue = (bool)value;

            // Unchecking gives back null rather than a different enum value. The name is parsed
            // ignoring case, as Convert matched it.
            if (useValue) return Enum.Parse(targetType, EnumName, true);

            return null;
        }
        #endregion
    }
}
