/*
 * Converts between numbers written with a '.' decimal point, as CSS values use, and doubles in the
 * current culture. It swaps '.' for the culture's decimal separator before parsing, and swaps it
 * back after formatting.
 */
using System;

namespace PelnoVex.Shared.Helpers
{
    public static class ConvertHelper
    {
        public static double ConvertStringToDouble(this string propertyValue)
        {
            return Convert.ToDouble(propertyValue.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
        }

        public static double ConvertUnitToDouble(this string propertyValue)
        {
            return Convert.ToDouble(propertyValue.Replace("em", string.Empty).Replace("px", string.Empty).Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
        }

        public static string ConvertUnitToString(this double? propertyValue)
        {
            if (propertyValue == null)
                return string.Empty;
            else
                return propertyValue.Value.ToString().Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
        }

        public static string GetOpacityString(int opacityPerc)
        {
            // Maps a percentage to a two-decimal fraction, so 45 gives "0.45" in any culture.
            return (Convert.ToDouble(opacityPerc) / 100).ToString("N2").Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
        }

        /// <summary>
        /// "rgba(255,0,0,0.5)" splits into "255", "0", "0" and "0.5"; any spaces after the commas
        /// stay in the parts.
        /// </summary>
        public static string[] GetRgbaValues(this string propertyValue) => propertyValue.Replace("rgba(", string.Empty).Replace(")", string.Empty).Split(',');
    }
}
