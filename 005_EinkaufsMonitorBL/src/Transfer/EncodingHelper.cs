/*
 * Turns a configured encoding setting, given either as a code page number or as a name, into an
 * Encoding that writes "_" for characters it cannot map.
 */
using System.Text;

namespace EinkaufsMonitorBL.Transfer
{
    public static class EncodingHelper
    {
        /// <summary>
        /// Example: "1252" resolves as code page 1252; "utf-8" fails the Int32 conversion and
        /// resolves by name; an unknown or empty value returns Encoding.UTF8, which lacks the "_"
        /// fallback.
        /// </summary>
        public static Encoding GetEncoding(string encodingNameOrCodePageNumberAsString)
        {
            try
            {
                // Versuch, die Kodierung als Zahl (Codepage) zu interpretieren
                return Encoding.GetEncoding(
                    Convert.ToInt32(encodingNameOrCodePageNumberAsString),
                    encoderFallback: new EncoderReplacementFallback("_")
                    ,decoderFallback: new DecoderReplacementFallback("_"));
            }
            catch (Exception)
            {
                try
                {
                    // Versuch, die Kodierung nach Namen zu holen
                    return Encoding.GetEncoding(
                        encodingNameOrCodePageNumberAsString,
                        encoderFallback : new EncoderReplacementFallback("_"),
                        decoderFallback: new DecoderReplacementFallback("_"));
                }
                catch (Exception)
                {
                    // Fallback: UTF8
                    return Encoding.UTF8;
                }
            }
        }
    }
}
