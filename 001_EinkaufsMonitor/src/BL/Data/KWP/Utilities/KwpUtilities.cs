/*
 * Static helpers for cutting and padding text to fixed widths, parsing numbers with a default
 * fallback, replacing characters not allowed in file names, and building a fixed-width key from an
 * order number and a position.
 */
using System;
using System.IO;

namespace EinkaufsMonitor.BL.Data.KWP.Utilities
{
  public static class KwpUtilities
  {
    /// <summary>
    /// Null or empty input comes back unchanged; otherwise the text is cut to at most length
    /// characters, so ("Lieferant", 4) gives "Lief".
    /// </summary>
    public static string MaxLength(string text, int length)
    {
      if (string.IsNullOrEmpty(text))
      {
        return text;
      }
      if (text.Length <= length)
      {
        return text;
      }
      return text.Substring(0, length);
    }

    public static double? SafeConvertToDouble(decimal? value)
    {
      double? conv = Convert.ToDouble(0);
      try
      {
        conv = Convert.ToDouble(value);
      }
      catch (Exception)
      {
        conv = Convert.ToDouble(0);
      }

      return conv;
    }

    /// <summary>
    /// string1, with null counted as empty, is cut or right-padded to exactly lengthString1
    /// characters before string2 is appended, so (5, "AB", "x") gives "AB   x".
    /// </summary>
    public static string GetFormattedString(int lengthString1, string string1, string string2)
    {
      if (string.IsNullOrEmpty(string1))
      {
        string1 = string.Empty;
      }

      if (string.IsNullOrEmpty(string2))
      {
        string2 = string.Empty;
      }

      string formattedString = (string1.Length > lengthString1 ? string1.Substring(0, lengthString1) : string1.PadRight(lengthString1)) + string2;

      return formattedString;
    }

    public static int SafeConvertToInt(string? value, int defaultValue = 0)
    {
      if (string.IsNullOrEmpty(value))
      {
        return defaultValue;
      }
      if (int.TryParse(value, out int result))
      {
        return result;
      }
      return defaultValue;
    }

    /// <summary>
    /// Parses with the current culture, so the decimal separator that is accepted follows the
    /// thread's culture; text that does not parse returns defaultValue.
    /// </summary>
    public static decimal SafeConvertToDecimal(string? value, decimal defaultValue = 0)
    {
      if (string.IsNullOrEmpty(value))
      {
        return defaultValue;
      }

      if (decimal.TryParse(value, out decimal result))
      {
        return result;
      }
      return defaultValue;
    }

    /// <summary>
    /// Each invalid character becomes one replacement character, so on Windows "a:b?c" gives
    /// "a_b_c"; the set of invalid characters comes from the running platform.
    /// </summary>
    public static string SanitizeFileName(string fileName, char replacement = '_')
    { 
      if (string.IsNullOrEmpty(fileName))
      {
        return fileName;
      }

      // Liste der ungültigen Zeichen für Dateinamen
      char[] invalidChars = Path.GetInvalidFileNameChars();

      // Alle ungültigen Zeichen durch den angegebenen Ersatz ersetzen
      return string.Join(replacement.ToString(), fileName.Split(invalidChars));
    }

    /// <summary>
    /// The order number, with null counted as empty, is left-aligned in at least 20 characters and
    /// the position right-aligned in at least 9, joined by one space, then cut or padded to
    /// totalLength; ("B1", 7) gives "B1", 27 spaces and "7", 30 characters in all.
    /// </summary>
    public static string FormatPrimaryKey(string? bestellnummer, int positionsNummer, int totalLength = 30, int orderNumberWidth  = 20, int positionWidth = 9)
    {
      // Validiere die Positionsnummer
      if (positionsNummer < 0)
      {
        throw new ArgumentException("Positionsnummer kann nicht negativ sein", nameof(positionsNummer));
      }

      // Konvertiere die Positionsnummer in einen String
      string positionString = positionsNummer.ToString();

      // Erstelle den Bestellnummern-Teil mit fester Länge
      string orderNumberPart = $"{(bestellnummer ?? ""),-20}";

      // Erstelle den Positionsnummer-Teil mit fester Länge
      string positionPart = $"{(positionString),9}";

      // Kombiniere beide Teile
      string result = orderNumberPart + " " + positionPart;

      // Stelle sicher, dass am Ende die maximale Länge wird
      result = result.Length > totalLength
          ? result.Substring(0, totalLength)
          : result.PadRight(totalLength);

      // An order number longer than 20 characters pushes the position to the right: with 25
      // characters, the cut to 30 keeps only leading spaces of the position part.
      return result;
    }
  }
}
