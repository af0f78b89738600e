// Stand-in for the Aspen HYSYS host program (AspenTech.AspenHysys.Infrastructure.Utilities): number parsing that
// does not depend on the user's culture. A small working replacement: it really parses (invariant culture).
using System;
using System.Globalization;

namespace AspenTech.AspenHysys.Infrastructure.Utilities
{
    public static class LocalizationHelper
    {
        public static bool DoubleTryParseInvariant(string s, out double result)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }

        public static bool Int32TryParseInvariant(string s, out int result)
        {
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }

        public static double ConvertToDouble(string s)
        {
            return Convert.ToDouble(s, CultureInfo.InvariantCulture);
        }
    }
}
