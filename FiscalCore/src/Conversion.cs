/*
 * Helpers that turn fixed-point numeric text into decimals and build .NET format strings for a
 * given number of decimal places.
 */
using System;

namespace FiscalCore
{
    /// <summary>
    /// Number conversion class
    /// </summary>
    public static class Conversion
    {
        /// <summary>
        /// Make a number format string
        /// </summary>
        /// <param name="decimals">Number of decimals</param>
        /// <returns>Decimal format</returns>
        public static string getDecimalFormat(int decimals)
        {
            // For example, 2 gives "0.00". Zero or negative decimals give "0", which formats with
            // no fraction.
            if (decimals > 0)
            {
                return "0." + "".PadLeft(decimals, '0');
            }
            else
            {
                return "0";
            }
        }

        /// <summary>
        /// Convert string to decimal using a number of decimals as reference
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="decimals">Number of decimals</param>
        /// <returns>Decimal value</returns>
        public static decimal String2Decimal(string value, int decimals)
        {
            // Drops any text before the first minus sign, so "  -150" becomes "-150".
            if (value.Contains("-"))
                value = value.Substring(value.IndexOf("-"));
            try
            {
                // Integer text is scaled down, so "12345" with 2 decimals gives 123.45. Text that
                // is not an Int32, such as "1.5" or an overflowing value, falls back to
                // decimal.TryParse and then to zero.
                int integerValue = Int32.Parse(value);
                return System.Convert.ToDecimal(integerValue / Math.Pow(10, decimals));
            }
            catch (Exception ex)
            {
                decimal dec;
                if (decimal.TryParse(value, out dec))
                    return dec;
                else
                    return decimal.Zero;
            }
        }

    }


}
