using System;
using System.Collections.Generic;
using System.IO;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Import;
using SolmeRo.CommonBL.Services;

namespace EinkaufsMonitorBL.Data.KWP.Utilities
{
    /// <summary>
    /// Collection of static utility methods for KWP operations
    /// </summary>
    public static class KwpUtilities
    {
        /// <summary>
        /// Formats the composite primary key of KwpBestellung12Pos
        /// </summary>
        /// <param name="bestellnummer">Bestellnummer (20 chars, left-aligned with space padding)</param>
        /// <param name="positionsNummer">Positionsnummer (9 chars, right-aligned)</param>
        /// <param name="totalLength">Total length of the formatted string (default 30)</param>
        /// <param name="orderNumberWidth">Width for order number field (default 20)</param>
        /// <param name="positionWidth">Width for position number field (default 9)</param>
        /// <returns>Formatted string for composite primary key</returns>
        /// <exception cref="ArgumentException">Thrown when parameters are invalid</exception>
        public static string FormatPrimaryKey(string bestellnummer, int positionsNummer, int totalLength = 30, int orderNumberWidth = 20, int positionWidth = 9)
        {
            // A negative position is rejected, but a null order number is treated as empty.
            if (positionsNummer < 0)
                throw new ArgumentException("Positionsnummer kann nicht negativ sein", nameof(positionsNummer));

            string positionsnummerStr = positionsNummer.ToString();
            string bestellnummerStr = bestellnummer ?? "";

            // Format: OrderNumberWidth chars (left-aligned with space padding) + space + PositionWidth chars (right-aligned) = totalLength total chars
            string formatted = string.Format($"{{0,-{orderNumberWidth}}} {{1,{positionWidth}}}", bestellnummerStr, positionsnummerStr);

            // Pad to exact total length if needed
            formatted = formatted.Length > totalLength ? formatted.Substring(0, totalLength) : formatted.PadRight(totalLength);

            return formatted;
        }

        /// <summary>
        /// Gets formatted string for description based on length and filled strings
        /// </summary>
        /// <param name="lengthString1"></param>
        /// <param name="string1"></param>
        /// <param name="string2"></param>
        /// <returns>Formatted string for description</returns>
        public static string GetFormattedString(int lengthString1, string string1, string string2)
        {
            // Null is turned into empty so the Length and PadRight calls below cannot throw.
            if (string.IsNullOrEmpty(string1))
            {
                string1 = string.Empty;
            }
            if (string.IsNullOrEmpty(string2))
            {
                string2 = string.Empty;
            }

            // string1 is cut or padded to exactly lengthString1 characters, so string2 always
            // starts at the same column.
            string formattedString = string1.Length > lengthString1 ? string1.Substring(0, lengthString1) : string1.PadRight(lengthString1);
            formattedString = formattedString + string2;
            return formattedString;
        }

        /// <summary>
        /// Gets the Vorgangsart based on the project number and settings
        /// </summary>
        /// <param name="projektNummer"></param>
        /// <returns></returns>
        public static Vorgangsart GetVorgangsart(string projektNummer, ISettingsService settingsService)
        {
            // Formats come from settings with an empty default; the project format is tried before
            // the Regie format, so a number matching both counts as Projekt.
            if (string.IsNullOrEmpty(projektNummer))
            {
                return Vorgangsart.Sonstiges;
            }

            string projektNrFormat = settingsService.GetValue(EmKeys.ProjektNrFormat, "");
            string regieNrFormat = settingsService.GetValue(EmKeys.RegieNrFormat, "");

            try
            {
                List<string> searchPatternProjekt = PatternMatcher.FindMatches(projektNummer, projektNrFormat);
                if (searchPatternProjekt is not null && searchPatternProjekt.Count > 0)
                {
                    return Vorgangsart.Projekt;
                }

                searchPatternProjekt = PatternMatcher.FindMatches(projektNummer, regieNrFormat);
                if (searchPatternProjekt is not null && searchPatternProjekt.Count > 0)
                {
                    return Vorgangsart.Regie;
                }
            }
            catch (Exception)
            {
            }

            return Vorgangsart.Sonstiges;
        }

        /// <summary>
        /// Truncates the given text to the specified length. If the text is null or empty, this will return the original text.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string MaxLength(this string text, int length)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // A negative length reaches the range operator and throws.
            return text.Length <= length ? text : text[..length];
        }


        /// <summary>
        /// Converts a string to decimal with fallback value and error handling
        /// </summary>
        /// <param name="value">The string value to convert</param>
        /// <param name="defaultValue">Default value to return if conversion fails</param>
        /// <returns>The converted decimal value or defaultValue if conversion fails</returns>
        public static decimal SafeConvertToDecimal(string value, decimal defaultValue = 0m)
        {
            if (string.IsNullOrEmpty(value))
                return defaultValue;

            // TryParse uses the current culture, so the same text can give different values under
            // different decimal separators.
            if (decimal.TryParse(value, out decimal result))
                return result;

            return defaultValue;
        }

        /// <summary>
        /// Converts a nullable decimal to nullable double with error handling
        /// </summary>
        /// <param name="value">The nullable decimal value to convert</param>
        /// <returns>The converted double value or 0 if value is null or conversion fails</returns>
        public static double? SafeConvertToDouble(decimal? value)
        {
            double? convertedValue = 0d;

            try
            {
                convertedValue = Convert.ToDouble(value);
            }
            catch (Exception)
            {
                convertedValue = 0d;
            }

            return convertedValue;
        }

        /// <summary>
        /// Converts a string to integer with fallback value and error handling
        /// </summary>
        /// <param name="value">The string value to convert</param>
        /// <param name="defaultValue">Default value to return if conversion fails</param>
        /// <returns>The converted integer value or defaultValue if conversion fails</returns>
        public static int SafeConvertToInt(this string value, int defaultValue = 0)
        {
            if (string.IsNullOrEmpty(value))
                return defaultValue;

            if (int.TryParse(value, out int result))
                return result;

            return defaultValue;
        }

        /// <summary>
        /// Sanitizes a filename by replacing invalid filename characters with a replacement character.
        /// </summary>
        /// <param name="fileName">The original filename to sanitize</param>
        /// <param name="replacement">The character to replace invalid characters with (default is underscore)</param>
        /// <returns>The sanitized filename safe for file system use, or the original value if it is null or empty</returns>
        public static string SanitizeFileName(string fileName, char replacement = '_')
        {
            // Invalid characters are split out and the pieces joined again, so each invalid
            // character becomes one replacement character; the set depends on the operating
            // system.
            if (string.IsNullOrEmpty(fileName))
                return fileName;

            // Get invalid filename characters for current OS
            char[] invalidChars = Path.GetInvalidFileNameChars();

            // Replace each invalid character with the replacement character
            return string.Join(replacement.ToString(), fileName.Split(invalidChars));
        }
    }
}
