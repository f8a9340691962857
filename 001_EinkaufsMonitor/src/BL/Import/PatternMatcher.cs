/*
 * Turns a simple number format into a regular expression, finds all its matches in a text and
 * rewrites each match into the format's canonical spelling. In a format, 'x' stands for one digit
 * and uppercase letters for themselves, each with optional surrounding whitespace. A '-' is an
 * optional hyphen within whitespace, other digits are literal, and every other character is
 * ignored. FindMatches builds the regex once, then passes each non-blank match to FormatMatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EinkaufsMonitor.BL.Import;

	public class PatternMatcher
	{
		public static List<string> FindMatches(string text, string pattern)
		{
			var matches = new List<string>();

			if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(pattern))
				return matches;
			
			// Only an uppercase first character adds the lookbehind, which keeps a match from
			// starting right after a letter.
			bool startsWithLetter = pattern.Length > 0 && char.IsUpper(pattern[0]);
			// A trailing 'x' adds a lookahead, so a match cannot end directly before another
			// digit.
			bool endsWithX = pattern.Length > 0 && pattern[pattern.Length - 1] == 'x';

			Regex regex = new Regex(BuildRegexPattern(pattern, startsWithLetter, endsWithX));
			foreach (Match match in regex.Matches(text))
			{
				if (match.Success && !string.IsNullOrWhiteSpace(match.Value))
				{
					var formattedMatch = FormatMatch(match.Value, pattern);
					if (!string.IsNullOrEmpty(formattedMatch))
					{
						matches.Add(formattedMatch);
					}
				}
			}
			
			return matches;
		}
		
		private static string BuildRegexPattern(string pattern, bool startsWithLetter, bool endsWithX)
				{
					StringBuilder regexBuilder = new StringBuilder();
		
					// LookBehind nur hinzufügen, wenn Pattern mit einem Buchstaben beginnt
					if (startsWithLetter)
					{
						regexBuilder.Append(@"(?<![A-Za-z])");
					}
		
					foreach (char c in pattern)
					{
						if (c == '-')
						{
							regexBuilder.Append(@"\s*\-?\s*");
						}
						else if (c == 'x')
						{
							regexBuilder.Append(@"\s*\d\s*");
						}
						else
						{
							if (char.IsUpper(c))
							{
								regexBuilder.Append(@"\s*" + c + @"\s*");
							}
							else if (char.IsDigit(c))
							{
								regexBuilder.Append(c);
							}
						}
					}
				
					// Both replacements only shorten the expression where pieces meet; \s*\s*
					// matches the same as \s*, so what the regex matches stays the same.
					string regex = regexBuilder.ToString()
								.Replace(@"\s*\s*", @"\s*")
								.Replace(@"\s*\d\s*\s*\d", @"\s*\d\s*\d");
				
					// Negative LookAhead nur hinzufügen, wenn Pattern mit 'x' endet
					if (endsWithX)
					{
						regex += @"(?!\d)";
					}
				
					return regex;
					}

		/// <summary>
		/// Normalises a match, then walks the format alongside it. Any mismatch throws
		/// ArgumentException, which FindMatches does not catch, so one malformed match aborts the
		/// whole search.
		/// </summary>
		private static string FormatMatch(string input, string pattern)
		{
			StringBuilder result = new StringBuilder();
			
			// Entferne mehrfache Leerzeichen zwischen Ziffern
			string cleaned = System.Text.RegularExpressions.Regex.Replace(input.ToUpper(), @"(\d)\s+(\d)", "$1$2");
			
			// Entferne unerwünschte Zeichen
			cleaned = System.Text.RegularExpressions.Regex.Replace(cleaned, @"[^\dA-Z]", "");
			
			int cleanedIndex = 0;

			int expectedDigits = pattern.Count(c => c == 'x');
			int foundDigits = cleaned.Count(char.IsDigit);
			
			// A match with fewer digits than the format has 'x' placeholders is rejected up front.
			if (foundDigits < expectedDigits)
			{
				throw new ArgumentException($"Nicht genügend Ziffern. Erwartet: {expectedDigits}, Gefunden: {foundDigits}");
			}

			
			foreach (char p in pattern)
			{
				// A cleaned match shorter than the format ends the walk early and returns the
				// partial result.
				if (cleanedIndex >= cleaned.Length)
					break;
				
				if (p == 'x')
				{
					if (char.IsDigit(cleaned[cleanedIndex]))
					{
						result.Append(cleaned[cleanedIndex]);
						cleanedIndex++;
					}
					else
					{
						throw new ArgumentException($"Ungültiges Zeichen an Position {cleanedIndex}. Erwartet: Ziffer, Gefunden: {cleaned[cleanedIndex]}");
					}
				}
				else if (p == '-')
				{
					// Cleaning has already removed every hyphen, so this branch always emits the
					// format's hyphen. Example: "123 - 2023" with format "xxx-xxxx" cleans to
					// "1232023" and is rebuilt as "123-2023".
					if (cleanedIndex < cleaned.Length && cleaned[cleanedIndex] == '-')
					{
						result.Append('-');
						cleanedIndex++;
					}
					else
					{
						// Nur das Muster-Zeichen übernehmen, ohne cleanedIndex zu erhöhen
						result.Append('-');
					}
				}
				else if (!char.IsUpper(p) && !char.IsDigit(p))
				{
					// Characters the regex ignored, such as '.', are skipped here too and add
					// nothing to the output.
					continue;
				}
				else if (char.ToUpper(cleaned[cleanedIndex]) == p)
				{
					result.Append(p);
					cleanedIndex++;
				}
				else
				{
					throw new ArgumentException($"Ungültiges Zeichen an Position {cleanedIndex}. Erwartet: {p}, Gefunden: {cleaned[cleanedIndex]}");
				}
			}
			
			return result.ToString();
		}
	}
