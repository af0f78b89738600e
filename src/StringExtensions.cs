using System;
using System.Globalization;

namespace Odf2Xaml
{
    public static class StringExtensions
    {
        /// <summary>
        /// Orders two cell texts: numbers by value, before texts; texts alphabetically, ignoring case.
        /// </summary>
        public static int CompareAlphabetical(this string x, string y)
        {
            double dx, dy;
            // The parse uses invariant culture, so "1,5" counts as text. For example "2" < "10" <
            // "abc", and "Abc" compares equal to "abc".
            bool isx = double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out dx);
            bool isy = double.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out dy);
            if (isx && isy)
                return dx.CompareTo(dy);
            if (isx != isy)
                return isx ? -1 : 1;
            return string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
