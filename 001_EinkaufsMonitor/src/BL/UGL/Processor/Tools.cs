/*
 * Fixed-width field helpers for UGL lines. Each field is cut out by the 1-based start position and
 * length of a UglFeld, and numbers are digit strings with implied decimal places. The read methods
 * serve the import, and the write methods produce padded field text. GetUglVersion bootstraps
 * parsing by reading the first KOP header with version 1.0 field positions, so later records can
 * use the real version. Read errors are logged through Serilog and rethrown unchanged, whereas
 * both version helpers replace any failure with a DataException.
 */
using EinkaufsMonitor.BL.Data.Types.UGL;
using EinkaufsMonitor.BL.UGL.Processor.Definition;
using EinkaufsMonitor.BL.UGL.Processor.Import;

namespace EinkaufsMonitor.BL.UGL.Processor
{
    public static class Tools
    {
        /// <summary>
        /// The record type sits in columns 1 to 3. A line shorter than three characters makes
        /// Substring throw.
        /// </summary>
        public static string GetUglSatzart(string uglZeile)
        {
            return ReadUglDatenText(uglZeile, new UglFeld(1, 3, UglFeldTyp.Text, 0, "Satzart", ""));
        }

        /// <summary>
        /// Reads the first KOP line with version 1.0 positions and returns the version found in it.
        /// Any error, including a file without a KOP line, becomes the same DataException.
        /// </summary>
        public static Version GetUglVersion(string[] uglLines)
        {
            try
            {
                foreach (string uglLine in uglLines)
                {
                    if (GetUglSatzart(uglLine) != "KOP")
                    {
                        continue;
                    }

                    var kopf = UglToDto.KopfToDTO(uglLine, new Version(1, 0));
                    return kopf.Version;
                }

                throw new System.Data.DataException(
                    $"Die UGL Version konnte nicht aus der Datei bestimmt werden, Format überprufen.");
            }
            catch (Exception)
            {
                throw new System.Data.DataException(
                    $"Die UGL Version konnte nicht aus der Datei bestimmt werden, Format überprufen.");
            }
        }

        /// <summary>
        /// Stores the version and writes it into every header as two-digit major and minor parts;
        /// for example, version 3.1 gives "03.01".
        /// </summary>
        public static void SetUglVersion(Version version, UglDaten uglDaten)
        {
            try
            {
                uglDaten.UglVersion = version;
                foreach (var kopf in uglDaten.Kopfdaten)
                {
                    kopf.VersionsNr = $"{version.Major:D2}.{version.Minor:D2}";
                }
            }
            catch (Exception)
            {
                throw new System.Data.DataException($"Die UGL Version konnte nicht neu gesetzt werden.");
            }
        }

        /// <summary>
        /// Returns 0 for an empty field. Otherwise it drops the text before the first minus sign,
        /// parses with Convert.ToDecimal under the current culture and divides by ten to the power
        /// of the decimal places. For example, "0012345" with 2 places gives 12345 / 100 = 123.45.
        /// </summary>
        public static decimal ReadUglDatenNummer(string uglZeile, UglFeld uglFeld)
        {
            string uglText = string.Empty;
            decimal val = 0.0m;

            try
            {
                uglText = ReadUglDatenText(uglZeile, uglFeld);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, $"Fehler beim Parsen einer UGL-Zahl:{uglFeld}{Environment.NewLine}{ex.Message}");
                throw;
            }

            if (string.IsNullOrEmpty(uglText))
            {
                return 0m;
            }

            try
            {
                // Keeps the text from the minus sign onward, so "00-1250" becomes "-1250".
                int dashPos = uglText.IndexOf('-');
                if (dashPos >= 0)
                {
                    uglText = uglText.Remove(0, dashPos);
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, $"Fehler beim Parsen einer UGL-Zahl (negative Zahl erkennen):{uglText} -> {uglFeld}{Environment.NewLine}{ex.Message}");
                throw;
            }

            try
            {
                val = Convert.ToDecimal(uglText);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, $"Fehler beim Parsen einer UGL-Zahl (ConvertToDecimal): {uglText} -> {uglFeld}{Environment.NewLine}{ex.Message}");
                throw;
            }

            try
            {
                if (uglFeld.Nachkommastellen > 0)
                {
                    val /= (decimal)Math.Pow(10, uglFeld.Nachkommastellen);
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, $"Fehler beim Parsen einer UGL-Zahl (Nachkommastellen berechnen): {uglText} -> {val} -> {uglFeld}{Environment.NewLine}{ex.Message}");
                throw;
            }

            return val;
        }

        public static string ReadUglDatenText(string uglZeile, UglFeld uglFeld)
        {
            try
            {
                // Von is 1-based, hence the minus one. A field that runs past the end of the line
                // makes Substring throw, which is logged and rethrown.
                return uglZeile.Substring(uglFeld.Von - 1, uglFeld.Laenge).Trim();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, $"Fehler beim Parsen eines UGL-String:{uglFeld}{Environment.NewLine}{ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Scales by the decimal places, truncates toward zero through the int cast and zero-pads
        /// to the field length. A negative value reserves one character for the sign. For example,
        /// 12.345 with 2 places and length 7 gives "0001234", and -12.3 gives "-001230". A scaled
        /// value outside the int range throws an OverflowException.
        /// </summary>
        public static string WriteUglDatenNummer(decimal uglWert, UglFeld uglFeld)
        {
            int intValue = (int)(uglWert * (decimal)Math.Pow(10, uglFeld.Nachkommastellen));

            string zeroFormat = intValue < 0 ? $"D{uglFeld.Laenge - 1}" : $"D{uglFeld.Laenge}";
            return intValue < 0 ? "-" + Math.Abs((long)intValue).ToString(zeroFormat) : intValue.ToString(zeroFormat);
        }

        /// <summary>
        /// Shorter values are padded left-aligned to Laenge-1 characters plus one trailing blank,
        /// while longer or equal values are cut to exactly Laenge. With length 5, "AB" gives "AB
        /// " and "ABCDEFG" gives "ABCDE".
        /// </summary>
        public static string WriteUglDatenText(string uglWert, UglFeld uglFeld)
        {
            string format = $"{{0,-{(uglFeld.Laenge - 1)}}} ";

            if (string.IsNullOrEmpty(uglWert))
            {
                return string.Format(format, "");
            }

            if (uglWert.Length >= uglFeld.Laenge)
            {
                return uglWert.Substring(0, uglFeld.Laenge);
            }

            return string.Format(format, uglWert);
        }
    }

    public class UglException : Exception
    {
        /// <summary>
        /// A null message becomes an empty string.
        /// </summary>
        public UglException(string message) : base(message ?? "")
        {
        }
    }
}
