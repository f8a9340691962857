/*
 * Reads and writes fixed-column fields of UGL lines. Every read goes through ReadUglDatenText,
 * which cuts a field by its 1-based start and length and trims it. GetUglSatzart, GetUglVersion
 * and ReadUglDatenNummer build on it; the last turns a field with implied decimal places into a
 * decimal. The Write methods pad values to the field width, and read errors are logged through
 * Serilog and rethrown.
 */
using EinkaufsMonitorBL.Data.Types.UGL;
using EinkaufsMonitorBL.UGL.Processor.Definition;
using EinkaufsMonitorBL.UGL.Processor.Import;
using Serilog;
using System;
using System.Data;

namespace EinkaufsMonitorBL.UGL.Processor
{
    public static class Tools
    {
        public static string GetUglSatzart(string uglZeile)
        {
            return ReadUglDatenText(uglZeile, new UglFeld(1, 3, UglFeldTyp.Text, 0, "Satzart", ""));
        }

        public static Version GetUglVersion(string[] uglLines)
        {
            try
            {
                foreach (var uglZeile in uglLines)
                {
                    if (GetUglSatzart(uglZeile) == "KOP")
                    {
                        // The first KOP line is parsed with a provisional version 1.0 just to read
                        // its Version; any failure, including a file with no KOP line, ends in the
                        // same DataException.
                        return UglToDto.KopfToDTO(uglZeile, new Version(1, 0)).Version;
                    }
                }
                throw new DataException("Die UGL Version konnte nicht aus der Datei bestimmt werden, Format überprufen.");
            }
            catch (Exception)
            {
                throw new DataException("Die UGL Version konnte nicht aus der Datei bestimmt werden, Format überprufen.");
            }
        }

        public static void SetUglVersion(Version version, UglDaten uglDaten)
        {
            try
            {
                uglDaten.UglVersion = version;
                foreach (var kopf in uglDaten.Kopfdaten)
                {
                    // e.g. Version(3, 1) gives "03.01".
                    kopf.VersionsNr = $"{version.Major:D2}.{version.Minor:D2}";
                }
            }
            catch (Exception)
            {
                throw new DataException("Die UGL Version konnte nicht neu gesetzt werden.");
            }
        }

        /// <summary>
        /// Parse eine Zahl aus dem bezeuchten Textabschnitt einer UGL Zeile.
        /// </summary>
        /// <param name="uglZeile">UGL Satz (Zeile)</param>
        /// <param name="uglFeld">Zahlenfeld</param>
        /// <returns>Zahlenwert aus UGL Feld</returns>
        /// <exception cref="System.Exception"></exception>
        public static decimal ReadUglDatenNummer(string uglZeile, UglFeld uglFeld)
        {
            string uglZahl = string.Empty;
            try
            {
                uglZahl = ReadUglDatenText(uglZeile, uglFeld);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler beim Parsen einer UGL-Zahl:{uglFeld}{Environment.NewLine}{ex.Message}");
                throw;
            }

            // An empty or all-blank field reads as zero.
            if (string.IsNullOrEmpty(uglZahl))
                return decimal.Zero;

            decimal dec = new decimal(lo: 0, mid: 0, hi: 0, isNegative: false, scale: 1);

            try
            {
                // Everything before the first minus is dropped, so a sign after zero padding also
                // counts: "000-1250" becomes "-1250".
                int posMinus = uglZahl.IndexOf('-');
                if (posMinus >= 0)
                    uglZahl = uglZahl.Remove(0, posMinus);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler beim Parsen einer UGL-Zahl (negative Zahl erkennen):{uglZahl} -> {uglFeld}{Environment.NewLine}{ex.Message}");
                throw;
            }

            try
            {
                // Convert.ToDecimal parses with the current culture; anything it cannot read is
                // logged and rethrown.
                dec = Convert.ToDecimal(uglZahl);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler beim Parsen einer UGL-Zahl (ConvertToDecimal): {uglZahl} -> {uglFeld}{Environment.NewLine}{ex.Message}");
                throw;
            }

            try
            {
                // e.g. "-1250" with two Nachkommastellen gives -1250 / 100 = -12.5.
                if (uglFeld.Nachkommastellen > 0)
                    dec /= (decimal)Math.Pow(10, uglFeld.Nachkommastellen);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler beim Parsen einer UGL-Zahl (Nachkommastellen berechnen): {uglZahl} -> {dec} -> {uglFeld}{Environment.NewLine}{ex.Message}");
                throw;
            }
            return dec;
        }

        /// <summary>
        /// Parse einen Text aus dem bezeuchten Textabschnitt einer UGL Zeile.
        /// </summary>
        /// <param name="uglZeile">UGL Satz (Zeile)</param>
        /// <param name="uglFeld">Textfeld</param>
        /// <returns>Textfeld String (trimmed!)</returns>
        public static string ReadUglDatenText(string uglZeile, UglFeld uglFeld)
        {
            try
            {
                // Von is 1-based; a line shorter than Von - 1 + Laenge throws
                // ArgumentOutOfRangeException. Trim removes padding spaces but keeps leading
                // zeros.
                return uglZeile.Substring(uglFeld.Von - 1, uglFeld.Laenge).Trim();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler beim Parsen eines UGL-String:{uglFeld}{Environment.NewLine}{ex.Message}");
                throw;
            }
        }

        public static string WriteUglDatenNummer(decimal uglWert, UglFeld uglFeld)
        {
            // The cast to int truncates extra decimals and overflows above int.MaxValue; negative
            // values take the minus as the first character within the field width.
            var zahl = (int)(uglWert * (decimal)Math.Pow(10, uglFeld.Nachkommastellen));
            // e.g. 12.345 with two decimals and Laenge 8: 1234.5 truncates to 1234 and prints
            // "00001234"; -1.5 with Laenge 6 prints "-00150". D sets only a minimum width, so
            // longer numbers are not cut.
            var format = $"D{uglFeld.Laenge}";
            if (zahl < 0)
                return "-" + (-(long)zahl).ToString($"D{uglFeld.Laenge - 1}");
            return zahl.ToString(format);
        }

        public static string WriteUglDatenText(string uglWert, UglFeld uglFeld)
        {
            // {0,-3} : linksbündig, welchstelligkeit und Leerzeichendelimiter
            var format = $"{{0,-{uglFeld.Laenge - 1}}} ";

            if (string.IsNullOrEmpty(uglWert))
                return string.Format(format, "");
            // Values at least Laenge long are cut to Laenge characters with no trailing space.
            if (uglWert.Length >= uglFeld.Laenge)
                return uglWert.Substring(0, uglFeld.Laenge);
            return string.Format(format, uglWert);
        }

    }
}
