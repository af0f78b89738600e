using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Odf2Xaml
{
    public class MyStringComparer : IComparer<string>
    {
        /// <summary>
        /// Compare 2 strings with detection of number
        /// </summary>
        /// <param name="sx">1st string</param>
        /// <param name="sy">2nd string</param>
        /// <returns>1 if sx > sy, -1 if sx < sy, 0 if sx = sy</returns>
        public int Compare(string sx, string sy)
        {
            // process null or empty string first
            if (string.IsNullOrEmpty(sx) && string.IsNullOrEmpty(sy))
            {
                return 0;
            }
            // Null and empty strings sort after any non-empty string, so blank keys end up last in
            // ascending order.
            if (string.IsNullOrEmpty(sx) && !string.IsNullOrEmpty(sy))
            {
                return 1;
            }
            if (!string.IsNullOrEmpty(sx) && string.IsNullOrEmpty(sy))
            {
                return -1;
            }

            // after null process, if both string are starts with number, extract the number part and compare the integer.
            if (Regex.IsMatch(sx, @"^\d+") && Regex.IsMatch(sy, @"^\d+"))
            {
                string strx = Regex.Match(sx, @"^\d+").Value;
                string stry = Regex.Match(sy, @"^\d+").Value;
                int x = -1, y = -1;
                // Only the leading digits are compared, so "10a" and "10b" are equal and "9x"
                // sorts before "10x". If either digit prefix is too long for an int, the two
                // strings compare equal.
                if (int.TryParse(strx, out x) && int.TryParse(stry, out y))
                { return x.CompareTo(y); }
                return 0;
            }

            // if one of the strings started with number, set the string that is numerical to be the smaller string
            if (Regex.IsMatch(sx, @"^\d+") || Regex.IsMatch(sy, @"^\d+"))
            {
                // A string with a leading number sorts before one without, e.g. "2b" before "a".
                return Regex.IsMatch(sx, @"^\d+") ? -1 : 1;
            }

            // neither string starts with number !
            return string.Compare(sx, sy);
        }
    }
}
