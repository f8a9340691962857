/*
 * Searches the document attached to a Beleg for project, Regie and order numbers and for
 * configured general cost words, then assigns validated results to the Beleg. AnalyzeZugferd and
 * AnalyzeUgl reset AnalyseInfos, remember the Beleg, check its file type, extract the text to scan
 * and pass it to AnalyseString. AnalyseString applies the number formats from the settings through
 * PatternMatcher. HandleKostentraegerAnalyseResult then reads the stored AnalyseInfos, lets
 * IKwpErService filter the candidates and writes the first valid project and order number into the
 * Beleg. Because results live in instance state, an Analyze call must come first, and each one
 * replaces the previous results.
 */
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.ZugFerd;
using SolmeRo.CommonBL.Services;
using Serilog;
using System.Text;
using System.Text.RegularExpressions;

namespace EinkaufsMonitorBL.Import
{
    public class KostentraegerAnalyserService : IKostentraegerAnalyserService
    {
        private readonly ISettingsService _settingsService = null;
        private readonly IKwpErService _kwpErService = null;

        /// <summary>
        /// The document under analysis, set by the Analyze methods and read by the private helpers;
        /// every Analyze call replaces it.
        /// </summary>
        private Beleg _beleg = null;
        public KtAnalyseInfos AnalyseInfos { get; private set; }

        public KostentraegerAnalyserService(ISettingsService settingsService, IKwpErService kwpErService)
        {
            _settingsService = settingsService;
            _kwpErService = kwpErService;
        }

        public void AnalyzeZugferd(Beleg beleg)
        {
            // Reset before any check, so an early return leaves empty lists and FoundData reports
            // false instead of showing the previous document's results.
            AnalyseInfos = new();
            SetCurrentBeleg(beleg);
            if (!CheckBelegZugferd())
            {
                return;
            }
            AnalyseInfos = GetAnalyseInfosZugferd();
        }

        public void AnalyzeUgl(Beleg beleg)
        {
            AnalyseInfos = new();
            SetCurrentBeleg(beleg);
            if (!CheckBelegUgl())
            {
                return;
            }
            AnalyseInfos = GetAnalyseInfosUgl();
        }

        /// <summary>
        /// The candidates come from the most recent Analyze call, whichever document that was; the
        /// argument only receives the results. Returns true when ProjektNummer or BestellNummer was
        /// set, and any exception is logged and reported as false.
        /// </summary>
        public bool HandleKostentraegerAnalyseResult(Beleg beleg)
        {
            try
            {
                bool setData = false;
                if (!FoundData) return false;

                var analyseInfos = AnalyseInfos;

                // ProjektNrListFixed mixes project numbers, Regie numbers and matched general cost
                // words, all checked as KWP projects. Only the first entry of each validated list
                // is assigned; the others appear only in the debug log.
                var projektList = _kwpErService.CheckValidKwpProjekte(analyseInfos.ProjektNrListFixed);
                var bestelList = _kwpErService.CheckValidKwpBestellungen(analyseInfos.BestellNrListFixed);

                if (projektList.Count > 0)
                {
                    Log.Debug($"KT-Analsye: KWP-Projektnummern gefunden:{string.Join(';', projektList)}; Zuordnung:{projektList[0]} ");
                    beleg.ProjektNummer = projektList[0];
                    setData = true;
                }

                // Project and order assignment are independent, so a document can receive both,
                // either or neither.
                if (bestelList.Count > 0)
                {
                    Log.Debug($"KT-Analsye: KWP-Bestellnummern gefunden:{string.Join(';', bestelList)}  Zuordnung:{bestelList[0]} ");
                    beleg.BestellNummer = bestelList[0];
                    setData = true;
                }

                return setData;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler bei der Verarbeitung der Kostenträgeranalyse Ergebnisse.");
                return false;
            }
        }

        /// <summary>
        /// True when either candidate list has at least one entry; this is checked before any
        /// validation against KWP.
        /// </summary>
        public bool FoundData => AnalyseInfos.ProjektNrListFixed.Any() || AnalyseInfos.BestellNrListFixed.Any();

        /// <summary>
        /// For ZUGFeRD the XML is pulled out of the PDF bytes, while for XRechnung the bytes are
        /// the XML itself. A missing or empty result returns null.
        /// </summary>
        private KtAnalyseInfos GetAnalyseInfosZugferd()
        {
            KtAnalyseInfos infos = new();
            string xml = string.Empty;

            if (_beleg.Datei.DateiTyp.ToLower().Equals("zugferd"))
            {
                var xmlStrem = PDFtoXML.GetXmlStreamFromByteArray(_beleg.Datei.DateiDaten);
                if (xmlStrem == null)
                {
                    return null;
                }
                xml = GetTextFromStream(xmlStrem);
                if (string.IsNullOrEmpty(xml))
                {
                    return null;
                }
            }

            if (_beleg.Datei.DateiTyp.ToLower().Equals("xrechnung"))
            {
                var stream = new MemoryStream(_beleg.Datei.DateiDaten);
                xml = GetTextFromStream(stream);
                if (string.IsNullOrEmpty(xml))
                {
                    return null;
                }
            }

            AnalyseString(xml, ref infos);

            infos.Xml = xml;

            return infos;
        }

        private KtAnalyseInfos GetAnalyseInfosUgl()
        {
            KtAnalyseInfos infos = new();           

            if (new MemoryStream(_beleg.Datei.DateiDaten) is not MemoryStream stream)
            {
                return null;
            }

            // Customer order number and text are joined with "; ". No pattern built here accepts
            // that two-character separator inside a match, so a number cannot be matched across
            // both fields. Null parts concatenate as empty strings.
            var text = _beleg.KundenauftragsNummer + "; " + _beleg.KundenauftragsText;

            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            AnalyseString(text, ref infos);

            infos.Xml = text;

            return infos;
        }

        /// <summary>
        /// Decodes as UTF-8 unless a byte-order mark says otherwise; disposing the reader also
        /// disposes the stream passed in.
        /// </summary>
        private string GetTextFromStream(Stream xmlStream)
        {
            using (StreamReader reader = new StreamReader(xmlStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }


        /// <summary>
        /// Each format setting is optional, and an empty value skips that search. Matches from the
        /// project and Regie formats both go into ProjektNrListFixed, and order-format matches go
        /// into BestellNrListFixed. An ArgumentException thrown while formatting a match is not
        /// caught here and escapes the Analyze call.
        /// </summary>
        private void AnalyseString(string text, ref KtAnalyseInfos infos)
        {
            var format = _settingsService.GetValue(EmKeys.ProjektNrFormat, "");
            List<string> matches;
            if (!string.IsNullOrEmpty(format))
            {
                matches = GetMatchesFromFormat(text, format);
                infos.ProjektNrListFixed.AddRange(matches);
            }

            format = _settingsService.GetValue(EmKeys.RegieNrFormat, "");
            if (!string.IsNullOrEmpty(format))
            {
                matches = GetMatchesFromFormat(text, format);
                infos.ProjektNrListFixed.AddRange(matches);
            }

            format = _settingsService.GetValue(EmKeys.BestellNrFormat, "");
            if (!string.IsNullOrEmpty(format))
            {
                matches = GetMatchesFromFormat(text, format);
                infos.BestellNrListFixed.AddRange(matches);
            }
            // AllgemeineKostentraeger is a semicolon-separated word list. Each non-blank word
            // found case-insensitively in the text is added in its configured spelling, not as it
            // appeared in the text.
            var pattern = _settingsService.GetValue(EmKeys.AllgemeineKostentraeger, "");
            if(!string.IsNullOrEmpty(pattern))
            {
                string[] ktList = pattern.Split(';');
                foreach (var item in ktList)
                {
                    var word = item.Trim();
                    if (string.IsNullOrEmpty(word))
                    {
                        continue;
                    }
                    string allgemeinPattern = GetAllgemeinKostenPattern(word);
                    if (Regex.Matches(text, allgemeinPattern, RegexOptions.IgnoreCase).Select(m => m.Value).ToList().Any())
                    {
                        infos.ProjektNrListFixed.Add(word);
                    }
                }
            }
        }

        private string GetFixedNummer(string nr, string inputFormat)
        {
            var retVal = nr.Trim().Replace(" ", "");
            var pos = 0;
            if (inputFormat.Contains('-'))
            {
                pos = inputFormat.IndexOf('-');

                if (!retVal.Contains('-'))
                {
                    retVal = retVal.Insert(pos, "-");
                }
            }
            else
            {
                retVal = retVal.Replace("-", "");
            }
            return retVal;
        }

        /// <summary>
        /// Words of up to three characters must match exactly as a whole word. Longer words allow
        /// one extra character at any inner position: "Lager" yields
        /// L.?ager|La.?ger|Lag.?er|Lage.?r, so "Lag-er" and "La ger" also match. The array holds
        /// exactly one entry per split point, from 1 to Length-1.
        /// </summary>
        private string GetAllgemeinKostenPattern(string word)
        {
            if (word.Length <= 3)
            {
                return $@"\b({word})\b";
            }

            // Generate substrings dynamically
            string[] subPatterns = new string[word.Length - 1];
            for (int i = 1; i <= word.Length - 1; i++)
            {
                string first = Regex.Escape(word[..i]);
                string second = Regex.Escape(word[i..]);
                subPatterns[i - 1] = $"{first}.?{second}";
            }

            // Create final regex pattern
            return $@"\b({string.Join("|", subPatterns)})\b";
        }

        /// <summary>
        /// The HashSet drops repeated matches within one format, so a number cited several times is
        /// listed once; HashSet does not guarantee that the list follows text order.
        /// </summary>
        private List<string> GetMatchesFromFormat(string xml, string format)
        {
            return new List<string>(new HashSet<string>(PatternMatcher.FindMatches(xml, format)));
        }

        private void SetCurrentBeleg(Beleg beleg) => _beleg = beleg;

        /// <summary>
        /// Shared precondition for both analyses: a Beleg with a Datei that carries data.
        /// </summary>
        private bool CheckBeleg()
        {
            if (_beleg == null) return false;
            if (_beleg.Datei == null) return false;
            if (_beleg.Datei.DateiDaten == null) return false;
            return true;
        }

        /// <summary>
        /// Accepts both "zugferd" and "xrechnung", the two types GetAnalyseInfosZugferd can read.
        /// </summary>
        private bool CheckBelegZugferd()
        {
            if (!CheckBeleg()) return false;
            if (!_beleg.Datei.DateiTyp.ToLower().Equals("zugferd") && !_beleg.Datei.DateiTyp.ToLower().Equals("xrechnung")) return false;
            return true;
        }

        private bool CheckBelegUgl()
        {
            if (!CheckBeleg()) return false;
            if (!_beleg.Datei.DateiTyp.ToLower().Equals("ugl")) return false;
            return true;
        }

        private static string GeneratePatternFromString(string format)
        {
            string text = string.Empty;
            int startIndex = format.IndexOf('x');
            if(startIndex != -1)
            {
                text = format.Substring(0,startIndex);
            }
            string[] parts = format.Split('-');
            int firstPartCount = parts[0].Count(c => c == 'x');
            int secondPartCount = parts.Length > 1 ? parts[1].Count(c => c == 'x') : 0;
            
            string firstPattern = $@"\d{{{firstPartCount}}}";
            string secondPattern = secondPartCount > 0 ? $@"\d{{{secondPartCount}}}" : "";

            return $@"\b{text}\s?{firstPattern}\s*-?\s*{secondPattern}\b";
        }
    }

    /// <summary>
    /// Result holder; both lists start empty, so FoundData can be evaluated right after a reset.
    /// </summary>
    public class KtAnalyseInfos
    {
        public List<string> ProjektNrListFixed { get; set; } = new();
        public List<string> BestellNrListFixed { get; set; } = new();

        public string Xml { get; set; }
    }

    /// <summary>
    /// Matches numbers described by a small format language. Each of x, j, m and t stands for one
    /// digit, '-' for an optional hyphen, an uppercase letter for that letter in either case and a
    /// digit for itself; any other character in the format is ignored. Matches are then rebuilt in
    /// the format's shape.
    /// </summary>
    public class PatternMatcher
    {
        private static readonly char[] NumericPlaceholders = { 'x', 'j', 'm', 't' };

        /// <summary>
        /// Returns an empty list for empty text or an empty format. Every match is rebuilt through
        /// FormatMatch, which may throw ArgumentException; that exception ends the whole search.
        /// </summary>
        public static List<string> FindMatches(string text, string pattern)
        {
            var results = new List<string>();
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(pattern))
                return results;

            // Only an uppercase first character counts as a letter start, matching how
            // BuildRegexPattern handles letters.
            bool startsWithLetter = pattern.Length > 0 && char.IsUpper(pattern[0]);
            bool startsWithDigit = pattern.Length > 0 && char.IsDigit(pattern[0]);
            bool startsWithNumericPlaceholder = pattern.Length > 0 && IsNumericPlaceholder(pattern[0]);
            bool endsWithNumericPlaceholder = pattern.Length > 0 && IsNumericPlaceholder(pattern[pattern.Length - 1]);

            // No RegexOptions are set, so case-insensitivity comes only from the [Pp]-style
            // classes built for letters.
            var regex = new Regex(BuildRegexPattern(pattern, startsWithLetter, startsWithDigit, startsWithNumericPlaceholder, endsWithNumericPlaceholder));
            foreach (Match match in regex.Matches(text))
            {
                if (match.Success && !string.IsNullOrWhiteSpace(match.Value))
                {
                    string formattedMatch = FormatMatch(match.Value, pattern, startsWithDigit);
                    if (!string.IsNullOrEmpty(formattedMatch))
                    {
                        results.Add(formattedMatch);
                    }
                }
            }

            return results;
        }

        private static bool IsNumericPlaceholder(char c) => NumericPlaceholders.Contains(c);

        /// <summary>
        /// The lookbehinds stop a match from starting inside a longer word or number, and a
        /// trailing (?!\d) stops it from ending inside a longer number. Example: format "P-xxxx"
        /// becomes (?&lt;![A-Za-z])\s*[Pp]\s*\-?\s*\d\s*\d\s*\d\s*\d\s*(?!\d), which accepts
        /// "P-1234", "p 12 34" and "P1234".
        /// </summary>
        private static string BuildRegexPattern(string pattern, bool startsWithLetter, bool startsWithDigit, bool startsWithNumericPlaceholder, bool endsWithNumericPlaceholder)
        {
            var regex = new StringBuilder();

            if (startsWithLetter) regex.Append(@"(?<![A-Za-z])");
            if (startsWithDigit || startsWithNumericPlaceholder) regex.Append(@"(?<!\d)");
            // Strict mode is used unless the format starts with a digit, and it allows whitespace
            // around every element. A digit-first format such as "20xx-xxx" becomes
            // (?<!\d)20\d\d\-?\d\d\d(?!\d) and must appear without inner spaces.
            bool useStrictMode = !startsWithDigit;

            foreach (char c in pattern)
            {
                switch (c)
                {
                    case 'j':
                    case 'm':
                    case 't':
                    case 'x':
                        if (useStrictMode)
                            regex.Append(@"\s*\d\s*");
                        else
                            regex.Append(@"\d");
                        break;
                    case '-':
                        if (useStrictMode)
                            regex.Append(@"\s*\-?\s*");
                        else
                            regex.Append(@"\-?");
                        break;
                    default:
                        if (char.IsUpper(c))
                        {
                            if (useStrictMode)
                                regex.Append(@"\s*[").Append(char.ToUpper(c)).Append(char.ToLower(c)).Append(@"]\s*");
                            else
                                regex.Append("[").Append(char.ToUpper(c)).Append(char.ToLower(c)).Append("]");
                        }
                        else if (char.IsDigit(c))
                        {
                            regex.Append(c);
                        }
                        break;
                }
            }

            string finalPattern = regex.ToString();
            if (useStrictMode)
            {
                // Joining the elements produces runs such as \s*\s*, and these Replace calls
                // collapse them into a single \s*.
                finalPattern = finalPattern.Replace(@"\s*\s*", @"\s*").Replace(@"\s*\d\s*\s*\d", @"\s*\d\s*\d");
            }

            if (endsWithNumericPlaceholder)
                finalPattern += @"(?!\d)";

            return finalPattern;
        }

        /// <summary>
        /// Cleans the raw match down to uppercase letters, digits and hyphens, then walks the
        /// format. A placeholder consumes one digit. '-' always writes a hyphen but consumes one
        /// only if present. A letter or digit must equal the next character. Example: " p 12 34"
        /// with "P-xxxx" is cleaned to "P1234" and rebuilt as "P-1234". Too few digits or a
        /// mismatch throws ArgumentException, and input left after the format is dropped.
        /// </summary>
        private static string FormatMatch(string input, string pattern, bool startsWithNumber)
        {
            var formattedOutput = new StringBuilder();
            string processedInput;
            // Digit-first formats have all spaces removed. Otherwise, spaces between digits are
            // joined first, and the filter then removes any remaining whitespace and punctuation
            // in both cases.
            if (startsWithNumber)
            {
                processedInput = input.ToUpper().Replace(" ", "");
                processedInput = Regex.Replace(processedInput, @"[^\dA-Z-]", "");

            }
            else
            {
                processedInput = Regex.Replace(input.ToUpper(), @"(\d)\s+(\d)", "$1$2");
                processedInput = Regex.Replace(processedInput, @"[^\dA-Z-]", "");
            }

            int index = 0;
            int requiredDigits = pattern.Count(IsNumericPlaceholder);
            int foundDigits = processedInput.Count(char.IsDigit);

            if (foundDigits < requiredDigits)
            {
                throw new ArgumentException($"Nicht genügend Ziffern. Erwartet: {requiredDigits}, Gefunden: {foundDigits}");
            }

            foreach (char c in pattern)
            {
                // Stops once the cleaned input is used up, so trailing format elements can be
                // missing from the result.
                if (index >= processedInput.Length) break;

                if (IsNumericPlaceholder(c))
                {

                    if (char.IsDigit(processedInput[index]))
                    {
                        formattedOutput.Append(processedInput[index]);
                        index++;
                    }
                    else
                    {
                        throw new ArgumentException($"Ungültiges Zeichen an Position {index}. Erwartet: Ziffer, Gefunden: {processedInput[index]}");
                    }
                }
                else if (c == '-')
                {
                    if (index < processedInput.Length && processedInput[index] == '-')
                    {
                        formattedOutput.Append('-');
                        index++;
                    }
                    else
                    {
                        formattedOutput.Append('-');
                    }
                }
                else if (char.IsUpper(c) || char.IsDigit(c))
                {
                    if (index < processedInput.Length && char.ToUpper(processedInput[index]) == c)
                    {
                        formattedOutput.Append(c);
                        index++;
                    }
                    else
                    {
                        string foundChar = index < processedInput.Length ? processedInput[index].ToString() : "EOF";
                        throw new ArgumentException($"Ungültiges Zeichen an Position {index}. Erwartet: {c}, Gefunden: {foundChar}");
                    }
                }
            }

            return formattedOutput.ToString();
        }
    }
}
