using System;
using System.Text;
using System.Text.RegularExpressions;

namespace EinkaufsMonitorBL.Data.KWP.Utilities
{
    /// <summary>
    /// Functions to work with Numbers
    /// </summary>
    public static class KwpNumbers
    {
        /// <summary>
        /// Generates a formatted number with configurable format and increment handling.
        /// Supports year placeholders (jj, jjjj), date placeholders (mm, tt), and increment placeholders (x, xx).
        /// </summary>
        /// <param name="number">The number to be formatted.</param>
        /// <param name="format">Format for the number. Placeholders: 'jj' (2-digit year), 'jjjj' (4-digit year), 
        /// 'mm' (2-digit month), 'tt' (2-digit day), 'x' (digit), 'xx' (2-digit year).</param>
        /// <param name="dateTime">Optional parameter to get the date for format placeholders. If not given, date now is used.</param>
        /// <returns>The formatted number.</returns>
        /// <exception cref="ArgumentException">Thrown when format is invalid or contains unsupported placeholders.</exception>
        public static string GetFormattedNumber(int number, string format, DateTime? dateTime = null)
        {
            // A null or empty format returns the plain decimal number, and validation is skipped,
            // so no exception is thrown for it.
            if (string.IsNullOrEmpty(format))
            {
                return number.ToString();
            }

            // Validate format before processing
            ValidateFormat(format);

            // The same reference date feeds every date placeholder, so one call never mixes two
            // moments around midnight or a year change.
            DateTime referenceDate = DateTime.Now;
            if (dateTime.HasValue)
            {
                referenceDate = dateTime.Value;
            }

            StringBuilder result = new StringBuilder();
            int i = 0;

            // The scan is greedy and left to right: "jjjj" is tested before "jj", and a lone 'j',
            // 'm' or 't' falls through to the literal branch and is copied as is.
            while (i < format.Length)
            {
                char currentChar = format[i];

                // Handle year pattern: jjjj (4-digit year) or jj (2-digit year)
                if (currentChar == 'j' && i + 1 < format.Length && format[i + 1] == 'j')
                {
                    // With "jjj" the first two letters become a 2-digit year and the third 'j' is
                    // copied literally, for example 2025 gives "25j".
                    if (i + 3 < format.Length && format[i + 2] == 'j' && format[i + 3] == 'j')
                    {
                        // jjjj - 4-digit year format  
                        result.Append(referenceDate.ToString("yyyy"));
                        i += 4;
                    }
                    else
                    {
                        // jj - 2-digit year format
                        result.Append(referenceDate.ToString("yy"));
                        i += 2;
                    }
                }
                // Handle month pattern: mm (2-digit month MM)
                else if (currentChar == 'm' && i + 1 < format.Length && format[i + 1] == 'm')
                {
                    // Only lowercase "mm" is a month; uppercase letters are always literals, which
                    // is what lets them act as the prefix before "xx-".
                    result.Append(referenceDate.ToString("MM"));
                    i += 2;
                }
                // Handle day pattern: tt (2-digit day dd)
                else if (currentChar == 't' && i + 1 < format.Length && format[i + 1] == 't')
                {
                    result.Append(referenceDate.ToString("dd"));
                    i += 2;
                }
                // Handle increment pattern: x, xx, xxx, etc.
                else if (currentChar == 'x')
                {
                    // Special case: xx- pattern for year, only after capital letters
                    if (IsYearPatternXX(format, i))
                    {
                        // xx- pattern for year (just after capital letters, before any other placeholders)
                        result.Append(referenceDate.ToString("yy"));
                        // The dash after "xx" is not consumed here; the next pass copies it as a
                        // literal, so "RExx-xxxx" in 2025 with number 7 gives "RE25-0007".
                        i += 2; // Skip "xx"
                    }
                    else
                    {
                        // Regular x pattern for number increment
                        int xCount = 0;
                        // Every consecutive 'x' is taken as one counter field; "xxx" means at
                        // least three digits.
                        while (i < format.Length && format[i] == 'x')
                        {
                            xCount++;
                            i++;
                        }

                        // Format the number according to x pattern
                        if (number >= 0)
                        {
                            // "D" pads to at least xCount digits but never truncates, so 12345
                            // with "xxx" gives "12345" and the string grows longer than the
                            // format.
                            string formatString = $"D{xCount}";
                            result.Append(number.ToString(formatString));
                        }
                        else
                        {
                            // For negative numbers, just use zeros for the 'x' pattern
                            result.Append(new string('0', xCount));
                        }
                    }
                }
                // Literal character: just copy it
                else
                {
                    // Any other character, including digits, separators and uppercase letters, is
                    // copied unchanged.
                    result.Append(currentChar);
                    i++;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Extracts the numerical part from a formatted string using the provided format.
        /// Returns the numerical part as an integer. Returns 0 if no number can be extracted.
        /// </summary>
        /// <param name="formattedString">The formatted string to extract the number from.</param>
        /// <param name="format">The format pattern that was used to create the string.</param>
        /// <returns>The numerical part as an integer, or 0 if extraction fails.</returns>
        /// <exception cref="ArgumentException">Thrown when format is invalid.</exception>
        public static int GetNumberFromFormattedString(string formattedString, string format)
        {
            // Null or empty input on either side yields 0, and 0 is also the result of every
            // failed parse, so a caller cannot tell a real zero from a failure.
            if (string.IsNullOrEmpty(formattedString) || string.IsNullOrEmpty(format))
            {
                return 0;
            }

            // Validate format before processing
            ValidateFormat(format);

            try
            {
                // Build regex pattern based on format
                string regexPattern = BuildRegexPatternForExtraction(format);
                // Matching ignores case, so literal letters in the format match either case in the
                // input.
                Regex regex = new Regex(regexPattern, RegexOptions.IgnoreCase);

                Match match = regex.Match(formattedString);
                if (match.Success && match.Groups["number"].Success)
                {
                    string numberPart = match.Groups["number"].Value;
                    // A counter longer than int range fails TryParse and falls through to 0.
                    if (int.TryParse(numberPart, out int result))
                    {
                        // Always return the absolute (positive) value
                        return Math.Abs(result);
                    }
                }
            }
            catch (Exception)
            {
                // Ignore errors in number extraction
            }

            return 0;
        }

        /// <summary>
        /// Extracts the year from a formatted string using the provided format.
        /// Returns the year as an integer. Returns the current year if no year can be extracted.
        /// </summary>
        /// <param name="formattedString">The formatted string to extract the year from.</param>
        /// <param name="format">The format pattern that was used to create the string.</param>
        /// <returns>The year as an integer, or current year if extraction fails.</returns>
        /// <exception cref="ArgumentException">Thrown when format is invalid.</exception>
        public static int GetYearFromFormattedString(string formattedString, string format)
        {
            // Every failure path returns the current year, so the result depends on the clock when
            // extraction does not succeed.
            if (string.IsNullOrEmpty(formattedString) || string.IsNullOrEmpty(format))
            {
                return DateTime.Now.Year;
            }

            // Validate format before processing
            ValidateFormat(format);

            try
            {
                // Build regex pattern based on format
                string regexPattern = BuildRegexPatternForYearExtraction(format);
                Regex regex = new Regex(regexPattern, RegexOptions.IgnoreCase);

                Match match = regex.Match(formattedString);
                if (match.Success && match.Groups["year"].Success)
                {
                    string yearPart = match.Groups["year"].Value;
                    if (int.TryParse(yearPart, out int year))
                    {
                        // Convert 2-digit year to 4-digit year (20xx)
                        if (year < 100)
                        {
                            // Two-digit years always map into 2000 to 2099; "98" becomes 2098,
                            // never 1998.
                            year += 2000;
                        }

                        // Validate the year is reasonable (between 1900 and 2199)
                        if (year >= 1900 && year <= 2199)
                        {
                            return year;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Ignore errors in year extraction
            }

            return DateTime.Now.Year;
        }

        /// <summary>
        /// Builds an anchored pattern that must match the whole string; only the first counter
        /// field is captured as the named group "number".
        /// </summary>
        private static string BuildRegexPatternForExtraction(string format)
        {
            StringBuilder pattern = new StringBuilder("^");
            int i = 0;
            bool hasNumberGroup = false;

            while (i < format.Length)
            {
                char currentChar = format[i];

                if (currentChar == 'j' && i + 1 < format.Length && format[i + 1] == 'j')
                {
                    if (i + 3 < format.Length && format[i + 2] == 'j' && format[i + 3] == 'j')
                    {
                        pattern.Append(@"\d{4}"); // 4-digit year
                        i += 4;
                    }
                    else
                    {
                        pattern.Append(@"\d{2}"); // 2-digit year
                        i += 2;
                    }
                }
                else if (currentChar == 'm' && i + 1 < format.Length && format[i + 1] == 'm')
                {
                    pattern.Append(@"\d{2}"); // 2-digit month
                    i += 2;
                }
                else if (currentChar == 't' && i + 1 < format.Length && format[i + 1] == 't')
                {
                    pattern.Append(@"\d{2}"); // 2-digit day
                    i += 2;
                }
                else if (currentChar == 'x')
                {
                    // Special case: xx- pattern for year is handled like jj (2-digit year)
                    if (IsYearPatternXX(format, i))
                    {
                        // The "xx-" year is matched as exactly two digits and is not captured, so
                        // it never competes with the counter.
                        pattern.Append(@"\d{2}"); // Same as jj pattern
                        i += 2; // Skip "xx"
                    }
                    else
                    {
                        int xCount = 0;
                        while (i < format.Length && format[i] == 'x')
                        {
                            xCount++;
                            i++;
                        }

                        if (!hasNumberGroup)
                        {
                            // The first counter allows an optional minus and any digit count from
                            // xCount upwards, mirroring GetFormattedNumber, which does not
                            // truncate long numbers.
                            pattern.Append($@"-?(?<number>\d{{{xCount},}})");
                            hasNumberGroup = true;
                        }
                        else
                        {
                            // Later counter fields must have exactly their own width and are not
                            // captured.
                            pattern.Append($@"\d{{{xCount}}}");
                        }
                    }
                }
                else if (currentChar == '-')
                {
                    pattern.Append(@"-");
                    i++;
                }
                else if (char.IsLetter(currentChar) || char.IsDigit(currentChar))
                {
                    // Literal characters are escaped so that regex metacharacters in a format such
                    // as '.' or '+' match themselves.
                    pattern.Append(Regex.Escape(currentChar.ToString()));
                    i++;
                }
                else
                {
                    pattern.Append(Regex.Escape(currentChar.ToString()));
                    i++;
                }
            }

            pattern.Append("$");
            return pattern.ToString();
        }

        /// <summary>
        /// Same walk as BuildRegexPatternForExtraction, but the first year placeholder ("jj",
        /// "jjjj" or "xx-") becomes the named group "year".
        /// </summary>
        private static string BuildRegexPatternForYearExtraction(string format)
        {
            StringBuilder pattern = new StringBuilder("^");
            int i = 0;
            bool hasYearGroup = false;

            while (i < format.Length)
            {
                char currentChar = format[i];

                if (currentChar == 'j' && i + 1 < format.Length && format[i + 1] == 'j')
                {
                    if (i + 3 < format.Length && format[i + 2] == 'j' && format[i + 3] == 'j')
                    {
                        // jjjj - 4-digit year format
                        if (!hasYearGroup)
                        {
                            // Only the first year placeholder is captured; any later one just has
                            // to be digits of the same width.
                            pattern.Append(@"(?<year>\d{4})");
                            hasYearGroup = true;
                        }
                        else
                        {
                            pattern.Append(@"\d{4}");
                        }
                        i += 4;
                    }
                    else
                    {
                        // jj - 2-digit year format
                        if (!hasYearGroup)
                        {
                            pattern.Append(@"(?<year>\d{2})");
                            hasYearGroup = true;
                        }
                        else
                        {
                            pattern.Append(@"\d{2}");
                        }
                        i += 2;
                    }
                }
                else if (currentChar == 'm' && i + 1 < format.Length && format[i + 1] == 'm')
                {
                    pattern.Append(@"\d{2}"); // 2-digit month
                    i += 2;
                }
                else if (currentChar == 't' && i + 1 < format.Length && format[i + 1] == 't')
                {
                    pattern.Append(@"\d{2}"); // 2-digit day
                    i += 2;
                }
                else if (currentChar == 'x')
                {
                    // Special case: xx- pattern for year is handled like jj (2-digit year)
                    if (IsYearPatternXX(format, i))
                    {
                        if (!hasYearGroup)
                        {
                            pattern.Append(@"(?<year>\d{2})");
                            hasYearGroup = true;
                        }
                        else
                        {
                            pattern.Append(@"\d{2}");
                        }
                        i += 2; // Skip "xx"
                    }
                    else
                    {
                        int xCount = 0;
                        while (i < format.Length && format[i] == 'x')
                        {
                            xCount++;
                            i++;
                        }
                        // Counters are fixed width here, so a number longer than its 'x' run makes
                        // the whole match fail and the current year is returned.
                        pattern.Append($@"\d{{{xCount}}}"); // x count with fixed width for year extraction
                    }
                }
                else if (currentChar == '-')
                {
                    pattern.Append(@"-");
                    i++;
                }
                else if (char.IsLetter(currentChar) || char.IsDigit(currentChar))
                {
                    pattern.Append(Regex.Escape(currentChar.ToString()));
                    i++;
                }
                else
                {
                    pattern.Append(Regex.Escape(currentChar.ToString()));
                    i++;
                }
            }

            pattern.Append("$");
            return pattern.ToString();
        }

        /// <summary>
        /// Validates the format string for proper grammar and placement rules.
        /// Throws ArgumentException if the format is invalid.
        /// </summary>
        /// <param name="format">The format string to validate.</param>
        /// <exception cref="ArgumentException">Thrown when format is invalid.</exception>
        private static void ValidateFormat(string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                throw new ArgumentException("Ungültiges Format: Format darf nicht null oder leer sein.", nameof(format));
            }

            // Check for specific xx- pattern validation
            for (int i = 0; i < format.Length - 2; i++)
            {
                if (format[i] == 'x' && format[i + 1] == 'x' && format[i + 2] == '-' && (i == 0 || format[i - 1] != 'x'))
                {
                    // Check if this xx- pattern is properly preceded by at least one capital letter
                    bool hasPrecedingCapitalLetter = false;
                    // Walking left, separators such as '-' or '/' are skipped; the first letter or
                    // digit decides, and only an uppercase one is accepted.
                    for (int j = i - 1; j >= 0; j--)
                    {
                        if (char.IsUpper(format[j]))
                        {
                            hasPrecedingCapitalLetter = true;
                            break;
                        }
                        else if (char.IsLower(format[j]) || char.IsDigit(format[j]))
                        {
                            // Found lowercase letter or digit before any capital letter
                            throw new ArgumentException($"Ungültiges Format: 'xx-' Pattern ist nur nach Großbuchstaben erlaubt. Gefunden: '{GetContextAroundPosition(format, i)}'", nameof(format));
                        }
                    }

                    if (!hasPrecedingCapitalLetter)
                    {
                        // This is reached when only separators, or nothing at all, stand before
                        // "xx-", for example "xx-xxxx".
                        throw new ArgumentException($"Ungültiges Format: 'xx-' Pattern benötigt mindestens einen Großbuchstaben davor. Gefunden: '{GetContextAroundPosition(format, i)}'", nameof(format));
                    }
                }
            }

            // Continue with other format validation rules...
            ValidateOtherFormatRules(format);
        }

        /// <summary>
        /// Validates other format rules (placeholders, increment usage, etc.)
        /// </summary>
        private static void ValidateOtherFormatRules(string format)
        {
            // A date placeholder directly next to 'x' must be a double placeholder (jj, mm, tt)
            // Allow "xx-" pattern for yearly sequences as special exception
            for (int i = 0; i < format.Length - 1; i++)
            {
                char current = format[i];
                char next = format[i + 1];

                // Check for single letter followed by x (invalid)
                if ((current == 'j' || current == 'm' || current == 't') && next == 'x')
                {
                    // Allow "jj" pattern followed by x
                    bool isValidYearPattern = false;
                    if (current == 'j')
                    {
                        // A 'j' followed by 'x' is accepted when the 'j' before it makes a pair,
                        // as in "jjxxx".
                        if (i > 0 && format[i - 1] == 'j')
                        {
                            isValidYearPattern = true;
                        }
                        else if (i + 2 < format.Length && format[i + 1] == 'j')
                        {
                            isValidYearPattern = true;
                        }
                    }
                    else if (current == 'm' && i > 0 && format[i - 1] == 'm')
                    {
                        isValidYearPattern = true;
                    }
                    else if (current == 't' && i > 0 && format[i - 1] == 't')
                    {
                        isValidYearPattern = true;
                    }

                    if (!isValidYearPattern)
                    {
                        throw new ArgumentException($"Ungültiges Format: Einzelner Datums-Platzhalter '{current}' darf nicht direkt von 'x' gefolgt werden. " +
                            $"Verwenden Sie '{current}{current}' für gültige Datums-Pattern. Gefunden: '{GetContextAroundPosition(format, i)}'",
                            nameof(format));
                    }
                }

                // Check for x followed by single letter (invalid) 
                if (current == 'x' && (next == 'j' || next == 'm' || next == 't'))
                {
                    // Allow only when this x is the second x of an "xx-" pattern
                    if (!(i > 0 && format[i - 1] == 'x' && i + 2 < format.Length && format[i + 2] == '-'))
                    {
                        throw new ArgumentException($"Ungültiges Format: 'x' darf nicht direkt von Datums-Platzhalter '{next}' gefolgt werden. " +
                            $"Gefunden: '{GetContextAroundPosition(format, i)}'", nameof(format));
                    }
                }
            }
        }

        /// <summary>
        /// Gets a context string around a position for error reporting
        /// </summary>
        private static string GetContextAroundPosition(string format, int position)
        {
            // Shows up to 3 characters before the position and 7 in total, clipped at both ends of
            // the string.
            int start = Math.Max(0, position - 3);
            int length = Math.Min(format.Length - start, 7);
            return format.Substring(start, length);
        }

        /// <summary>
        /// Determines if the "xx" at the given position is part of an "xx-" pattern for yearly sequences.
        /// The "xx-" pattern is only valid when preceded by at least one capital letter (which acts as separator).
        /// </summary>
        /// <param name="format">The format string</param>
        /// <param name="position">Position of the first 'x' in potential "xx-" pattern</param>
        /// <returns>True if this is an "xx-" pattern (preceded by capital letter), false otherwise</returns>
        private static bool IsYearPatternXX(string format, int position)
        {
            // Check if we have "xx-" pattern
            if (position + 2 < format.Length &&
                format[position] == 'x' &&
                format[position + 1] == 'x' &&
                format[position + 2] == '-')
            {
                // Check if it's preceded by at least one capital letter
                for (int i = position - 1; i >= 0; i--)
                {
                    // The same leftward scan as in ValidateFormat, so validation and formatting
                    // agree on which "xx-" runs are years.
                    if (char.IsUpper(format[i]))
                    {
                        return true; // Found capital letter, this is valid xx- pattern
                    }
                    else if (char.IsLower(format[i]) || char.IsDigit(format[i]))
                    {
                        return false; // Found lowercase letter or digit, not a valid xx- pattern
                    }
                    // Continue checking if we hit other characters (like special chars)
                }
            }
            return false;
        }

        /// <summary>
        /// Validates the format and returns validation result with error message if invalid.
        /// </summary>
        /// <param name="format">The format string to validate.</param>
        /// <param name="errorMessage">Output parameter with error message when validation fails.</param>
        /// <returns>True if format is valid, false if invalid.</returns>
        public static bool IsValidFormat(string format, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                ValidateFormat(format);
                return true;
            }
            catch (ArgumentException ex)
            {
                // Extract just the German error message without parameter name info
                errorMessage = ex.Message;

                // Remove parameter name info if present
                int paramIndex = errorMessage.LastIndexOf("Parameter name:", StringComparison.OrdinalIgnoreCase);
                // Both the older "Parameter name:" suffix and the current "(Parameter '...')"
                // suffix that ArgumentException appends are stripped, so only the German text is
                // left.
                if (paramIndex <= 0)
                {
                    paramIndex = errorMessage.LastIndexOf("(Parameter '", StringComparison.OrdinalIgnoreCase);
                }
                if (paramIndex > 0)
                {
                    errorMessage = errorMessage.Substring(0, paramIndex).TrimEnd();
                }

                return false;
            }
            catch (Exception ex)
            {
                errorMessage = $"Unerwarteter Fehler bei der Format-Validierung: {ex.Message}";
                return false;
            }
        }

        /// <summary>
        /// Extracts the text prefix from a formatted string using the provided format.
        /// Returns the text prefix up to the first numeric placeholder (x, xx, xxx, etc.).
        /// Returns empty string if no prefix can be extracted.
        /// </summary>
        /// <param name="format">The format pattern whose prefix should be extracted.</param>
        /// <param name="dateTime">Optional parameter to get the date for format placeholders. If not given, date now is used.</param>
        /// <returns>The text prefix, or empty string if format is null/empty or has no text prefix.</returns>
        /// <exception cref="ArgumentException">Thrown when format is invalid.</exception>
        public static string GetPrefix(string format, DateTime? dateTime = null)
        {
            // Unlike GetFormattedNumber, an empty format yields an empty prefix rather than a
            // number.
            if (string.IsNullOrEmpty(format))
            {
                return string.Empty;
            }

            // Validate format before processing
            ValidateFormat(format);

            DateTime referenceDate = DateTime.Now;
            if (dateTime.HasValue)
            {
                referenceDate = dateTime.Value;
            }

            StringBuilder result = new StringBuilder();
            int i = 0;

            while (i < format.Length)
            {
                char currentChar = format[i];

                // Handle date placeholders - continue processing like GetFormattedNumber
                // but stop when we reach the first numeric placeholder ('x')
                if (currentChar == 'j' && i + 1 < format.Length && format[i + 1] == 'j')
                {
                    if (i + 3 < format.Length && format[i + 2] == 'j' && format[i + 3] == 'j')
                    {
                        // jjjj - 4-digit year format
                        result.Append(referenceDate.ToString("yyyy"));
                        i += 4;
                    }
                    else
                    {
                        // jj - 2-digit year format
                        result.Append(referenceDate.ToString("yy"));
                        i += 2;
                    }
                }
                // Handle month pattern: mm (2-digit month MM)
                else if (currentChar == 'm' && i + 1 < format.Length && format[i + 1] == 'm')
                {
                    result.Append(referenceDate.ToString("MM"));
                    i += 2;
                }
                // Handle day pattern: tt (2-digit day dd)
                else if (currentChar == 't' && i + 1 < format.Length && format[i + 1] == 't')
                {
                    result.Append(referenceDate.ToString("dd"));
                    i += 2;
                }
                // Handle increment pattern: x, xx, xxx, etc. - STOP HERE
                else if (currentChar == 'x')
                {
                    // Special case: xx- pattern is included in prefix and stops processing
                    if (IsYearPatternXX(format, i))
                    {
                        // xx- pattern for year (just after capital letters, before any other placeholders)
                        result.Append(referenceDate.ToString("yy"));
                        // For "RExx-xxxx" in 2025 the prefix is "RE25-", including the dash, which
                        // fits a starts-with search over numbers of one year.
                        result.Append("-"); // Include the dash in prefix
                        i += 3; // Skip "xx-"
                        break; // Stop processing after xx- - this is the prefix
                    }
                    // Regular x pattern - stop processing here (this is the prefix end)
                    break;
                }
                // Literal character: just copy it
                else
                {
                    result.Append(currentChar);
                    i++;
                }
            }

            return result.ToString();
        }
    }
}
