/*
 * Converts XML text to a parsed XmlDocument for binding, and back to its OuterXml text.
 */
using System;
using System.Windows.Data;

namespace CoreLib
{
    using System.Xml;

    public class XmlStringToXmlDocumentConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string xml = value?.ToString();

            // An empty string or no value gives null instead of a document.
            if (string.IsNullOrEmpty(xml)) return null;

            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities that the text
            // refers to.
            doc.XmlResolver = null;
            // Malformed text makes LoadXml throw an XmlException.
            doc.LoadXml(xml);
            return doc;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var document = value as XmlDocument;

            // Any value that isn't an XmlDocument, null included, converts back to an empty
            // string.
            if (document == null) return string.Empty;

            return document.OuterXml;
        }

        #endregion
    }
}
