/*
 * Turns decimals into invariant-culture strings with a dot separator, using two decimals for money
 * (12.5 becomes "12.50") and three for quantities, and parses them back the same way.
 */
using System.Globalization;

namespace Brarovo.Front.Api.EfstaFr.Extension
{
    internal static class StringExtension
    {
        public static string ToMoneyString(this decimal value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        public static decimal FromMoneyStringToDecimal(this string value)
        {
            // NumberStyles.Number accepts a sign and comma thousands separators, so "1,234.50"
            // gives 1234.50. Bad input throws FormatException.
            return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        public static string ToQuantityString(this decimal value)
        {
            // точность количества - 3 знака после запятой
            return value.ToString("0.000", CultureInfo.InvariantCulture);
        }

        internal static decimal FromQuantityStringToDecimal(this string value)
        {
            return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
        }
    }
}
