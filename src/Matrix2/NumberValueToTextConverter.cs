/*
 * Shows any of three sentinel strings as empty text, and turns null or empty text back into the
 * short sentinel when a binding writes back; other strings pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Odf2Xaml.Matrix2
{
    public class NumberValueToTextConverter : IValueConverter
    {
        // This converter is required for Xaml binding conversion.

        public static readonly NumberValueToTextConverter Default = new NumberValueToTextConverter();

        /// <summary>
        /// Three spellings of one sentinel: bare, with a period decimal and with a comma decimal;
        /// matching below is exact.
        /// </summary>
        private const string EmptyString1 = "-32767";
        private const string EmptyString2 = "-32767.0"; //english
        private const string EmptyString3 = "-32767,0"; // local

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue) return null;
            // A non-string value, such as a boxed int, becomes null here and so displays as
            // nothing.
            var str = value as string;

            return (str == EmptyString1 || str == EmptyString2 || str == EmptyString3) ? string.Empty : str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue) return null;
            var str = value as string;

            // Empty input always writes back the short form, so "-32767,0" shown as empty returns
            // as "-32767".
            return string.IsNullOrEmpty(str) ? EmptyString1 : str;
        }
    }
}
