using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Odf2Xaml
{
    /// <summary>
    /// Shows the icon of a checkbox state: the IsChecked value (true, false or null)
    /// against the state named by the parameter ("True", "False", "ThirdState").
    /// </summary>
    public class CheckBoxImageVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// One shared instance serves every binding; the converter keeps no state between calls.
        /// </summary>
        private static readonly CheckBoxImageVisibilityConverter _converter = new CheckBoxImageVisibilityConverter();

        public static IValueConverter Converter
        {
            get { return _converter; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? isChecked = value as bool?;
            // A null IsChecked, or any value that is not a bool, maps to "ThirdState". True and
            // false come from bool.ToString, so the parameter must be exactly "True" or "False".
            string state = isChecked == null ? "ThirdState" : isChecked.Value.ToString();
            return state == (string)parameter ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Dims the icons of a disabled checkbox: IsEnabled to opacity.
    /// </summary>
    public class CheckBoxOpacityConverter : IValueConverter
    {
        private static readonly CheckBoxOpacityConverter _converter = new CheckBoxOpacityConverter();

        public static IValueConverter Converter
        {
            get { return _converter; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-bool value counts as disabled and gives 0.5.
            return value is bool && (bool)value ? 1.0 : 0.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
