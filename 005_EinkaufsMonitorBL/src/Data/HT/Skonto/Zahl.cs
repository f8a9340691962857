/*
 * Parses a number written with German or English separators into a decimal after stripping a
 * trailing percent sign, and returns null when the text cannot be parsed.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace EinkaufsMonitorBL.Data.HT.Skonto
{
    internal static class Zahl
    {
        // Tausenderpunkte ohne Dezimalstellen ("14.000") sind keine Nachkommastellen.
        private static readonly Regex NurTausenderpunkte = new(@"^\d{1,3}(?:\.\d{3})+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        internal static decimal? Lies(string raw, bool betrag = false)
        {
            var normalized = raw.Trim().TrimEnd('%').Trim();
            // With both separators present, dots are thousands separators and the comma is the
            // decimal mark: "1.234,56" becomes 1234.56. For amounts, "14.000" becomes 14000, while
            // as a rate it parses as 14.
            if (betrag && NurTausenderpunkte.IsMatch(normalized)
                || normalized.Contains('.') && normalized.Contains(','))
            {
                normalized = normalized.Replace(".", string.Empty).Replace(',', '.');
            }
            else if (normalized.Contains(','))
            {
                // With only a comma present, the comma is the decimal mark: "2,5" becomes 2.5.
                normalized = normalized.Replace(',', '.');
            }

            // Only a leading sign and a decimal point are allowed, so inner spaces or leftover
            // separators make the result null.
            return decimal.TryParse(normalized, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value) ? value : null;
        }
    }
}
