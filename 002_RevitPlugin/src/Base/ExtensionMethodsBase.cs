/*
 * String and number extension helpers. They build messages for empty or zero fields, join and
 * clean strings, send caught errors to ErrorLog and convert millimetres to feet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RevitPlugin.Base
{
    internal static class ExtensionMethodsBase
    {
        /// <summary>
        /// A foot is 304.8 mm, so MmToFoot(304.8) gives 1.0 and 1000 mm gives about 3.28 ft.
        /// </summary>
        private const double _mm_to_foot = 1.0 / 304.8;
        public static string cannotBeEmpty(this string fieldName)
        {
            return fieldName + " Cannot Be Empty";
        }
        public static string cannotBeZero(this string fieldName)
        {
            return fieldName + " Cannot Be Zero";
        }
        public static string convertListToString(this List<string> Lstr,int i)
        {
            StringBuilder builder = new StringBuilder();
            Lstr.ForEach(m =>
            {
                // Unlike the BaseClass joiners, the trailing comma is kept, so a and b give
                // "a,b,".
                builder.Append(m).Append(",");
            });
            return builder.ToString();
        }
        public static void CatchError(this string error)
        {
            ErrorLog.logError(error, ErrorTypeEnums.Catch);
        }
        public static string RemoveSpecialCharacters(this string str)
        {
            // Each run of characters outside ASCII letters and digits becomes a single space, so
            // "a--b!" becomes "a b ".
            return Regex.Replace(str, "[^a-zA-Z0-9]+", " ", RegexOptions.Compiled);
        }
        public static string TrimStringTab(this string str)
        {
            return str.Replace("\t", "").Replace("\r", "").Replace("\n", "").Trim();
        }
        internal static double MmToFoot(this double length_in_mm)
        {
            return _mm_to_foot * length_in_mm;
        }

    }
}
