using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EinkaufsMonitorBL.Data.Types.HT
{
    /// <summary>
    /// Status-Ablage eines Belegs und Hilfen rund um Datei und Vorgangsnummern.
    /// Die Status stehen in <see cref="Beleg.StatusJson"/> als JSON-Objekt, je Gruppe (Kontext) ein
    /// Objekt mit Schlüssel/Wert-Texten, z.B. {"KWP":{"KwpBstLagerGebucht":"true"},"Sachlich":{...}}.
    /// Die Setter ändern nur den Beleg im Speicher; gespeichert wird mit dem Beleg.
    /// </summary>
    public static class BelegExtensions
    {
        // Gruppen
        private const string Sachlich = nameof(Sachlich);
        private const string Fachlich = nameof(Fachlich);
        private const string Lieferschein = nameof(Lieferschein);
        private const string Abgleich = nameof(Abgleich);
        private const string Klaerung = nameof(Klaerung);
        private const string Info = nameof(Info);
        private const string Gutschrift = nameof(Gutschrift);
        private const string Export = nameof(Export);

        // Schlüssel
        private const string Status = nameof(Status);
        private const string Hinweis = nameof(Hinweis);
        private const string Quelle = nameof(Quelle);
        private const string Historie = nameof(Historie);
        private const string Kontakt = nameof(Kontakt);
        private const string FaelligkeitsDatum = nameof(FaelligkeitsDatum);
        private const string Exportiert = nameof(Exportiert);
        private const string AnfBetrag = nameof(AnfBetrag);

        /// <summary>
        /// Trennzeichen mehrerer Vorgangsnummern in <see cref="Beleg.VorgangsNummer"/>, z.B. "4711;4712".
        /// </summary>
        private const char VorgangsNummernTrenner = ';';

        #region Allgemeine Status

        /// <summary>
        /// Liest den Text zu Gruppe und Schlüssel; false und null, wenn er nicht gesetzt ist.
        /// </summary>
        public static bool GetStatus(this Beleg beleg, string context, string key, out string value)
        {
            value = (string)(Lesen(beleg)[context] as JObject)?[key];
            return value != null;
        }

        public static void SetStatus(this Beleg beleg, string context, string key, string value)
        {
            var status = Lesen(beleg);
            Gruppe(status, context)[key] = value;
            Schreiben(beleg, status);
        }

        /// <summary>
        /// Ein nicht gesetzter oder nicht lesbarer Wert gilt als false.
        /// </summary>
        public static bool GetBoolStatus(this Beleg beleg, string context, string key, out bool value)
        {
            value = false;
            return beleg.GetStatus(context, key, out var text) && bool.TryParse(text, out value);
        }

        public static void SetBoolStatus(this Beleg beleg, string context, string key, bool value)
        {
            beleg.SetStatus(context, key, value ? "true" : "false");
        }

        #endregion

        #region Prüfstatus

        /// <summary>
        /// Sachliche Prüfung; ohne gesetzten Status NichtGeprueft. quelle ist der Benutzer, der den
        /// Status gesetzt hat.
        /// </summary>
        public static PruefungStatus GetSachlichStatus(this Beleg beleg, out string hinweis, out string quelle)
        {
            return GetStatusMitHinweis<PruefungStatus>(beleg, Sachlich, out hinweis, out quelle);
        }

        /// <summary>
        /// Setzt den Status und trägt ihn in die Historie der sachlichen Prüfung ein.
        /// </summary>
        public static void SetSachlichStatus(this Beleg beleg, PruefungStatus status, string hinweis, string quelle)
        {
            SetStatusMitHinweis(beleg, Sachlich, status, hinweis, quelle, true);
        }

        public static PruefungStatus GetFachlichStatus(this Beleg beleg, out string hinweis, out string quelle)
        {
            return GetStatusMitHinweis<PruefungStatus>(beleg, Fachlich, out hinweis, out quelle);
        }

        public static void SetFachlichStatus(this Beleg beleg, PruefungStatus status, string hinweis, string quelle)
        {
            SetStatusMitHinweis(beleg, Fachlich, status, hinweis, quelle, true);
        }

        /// <summary>
        /// Die Einträge der Historie zur Prüfungsart ("Sachlich" oder "Fachlich"), ältester zuerst;
        /// eine leere Liste, wenn es keine gibt.
        /// </summary>
        public static List<string> GetPruefungsStatusHistory(this Beleg beleg, string pruefungsArt)
        {
            return (Lesen(beleg)[pruefungsArt] as JObject)?[Historie]?.ToObject<List<string>>() ?? new List<string>();
        }

        public static LieferscheinPruefungStatus GetLieferscheinStatus(this Beleg beleg, out string hinweis, out string quelle)
        {
            return GetStatusMitHinweis<LieferscheinPruefungStatus>(beleg, Lieferschein, out hinweis, out quelle);
        }

        public static void SetLieferscheinStatus(this Beleg beleg, LieferscheinPruefungStatus status, string hinweis, string quelle)
        {
            SetStatusMitHinweis(beleg, Lieferschein, status, hinweis, quelle, false);
        }

        /// <summary>
        /// Ergebnis des Abgleichs mit der Bestellung; ohne gesetzten Status NichtAbgeglichen.
        /// </summary>
        public static BestellungAbgleichStatus GetAbgleichStatus(this Beleg beleg, out string hinweis, out string quelle)
        {
            return GetStatusMitHinweis<BestellungAbgleichStatus>(beleg, Abgleich, out hinweis, out quelle);
        }

        public static void SetAbgleichStatus(this Beleg beleg, BestellungAbgleichStatus status, string hinweis, string quelle)
        {
            SetStatusMitHinweis(beleg, Abgleich, status, hinweis, quelle, false);
        }

        /// <summary>
        /// Liefert die Angaben zum Klärungsfall; false, wenn keiner erfasst ist.
        /// </summary>
        public static bool GetKlaerung(this Beleg beleg, out string hinweis, out string kontakt, out DateTime? faelligkeitsdatum)
        {
            var klaerung = Lesen(beleg)[Klaerung] as JObject;
            hinweis = (string)klaerung?[Hinweis];
            kontakt = (string)klaerung?[Kontakt];
            faelligkeitsdatum = DateTime.TryParseExact((string)klaerung?[FaelligkeitsDatum], "yyyy-MM-dd",
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var datum)
                ? datum : null;
            return klaerung != null;
        }

        public static bool GetKlaerungOffen(this Beleg beleg)
        {
            return beleg.GetKlaerung(out _, out _, out _);
        }

        /// <summary>
        /// Erfasst den Klärungsfall mit Hinweis und Kontakt (ohne Fälligkeitsdatum).
        /// </summary>
        public static void SetKlaerung(this Beleg beleg, string hinweis, string kontakt)
        {
            var daten = Lesen(beleg);
            daten[Klaerung] = new JObject { [Hinweis] = hinweis, [Kontakt] = kontakt };
            Schreiben(beleg, daten);
        }

        /// <summary>
        /// Entfernt den Klärungsfall; danach ist keine Klärung mehr offen.
        /// </summary>
        public static void ClearKlaerung(this Beleg beleg)
        {
            var daten = Lesen(beleg);
            daten.Remove(Klaerung);
            Schreiben(beleg, daten);
        }

        /// <summary>
        /// Übernimmt den sachlichen Status (mit Hinweis und Quelle) in einen anderen Beleg; dort
        /// kommt er in die Historie.
        /// </summary>
        public static void CopySachlichPruefungsStatusTo(this Beleg beleg, Beleg ziel)
        {
            var status = beleg.GetSachlichStatus(out var hinweis, out var quelle);
            ziel.SetSachlichStatus(status, hinweis, quelle);
        }

        public static void CopyFachlichPruefungsStatusTo(this Beleg beleg, Beleg ziel)
        {
            var status = beleg.GetFachlichStatus(out var hinweis, out var quelle);
            ziel.SetFachlichStatus(status, hinweis, quelle);
        }

        /// <summary>
        /// Gutschrift-Status einer Rechnung; ohne gesetzten Status KeineGutschrift.
        /// </summary>
        public static GutschriftStatus GetGutschriftStatus(this Beleg beleg)
        {
            return GetStatusMitHinweis<GutschriftStatus>(beleg, Gutschrift, out _, out _);
        }

        public static void SetGutschriftStatus(this Beleg beleg, GutschriftStatus status)
        {
            SetStatusMitHinweis(beleg, Gutschrift, status, null, null, false);
        }

        /// <summary>
        /// Der bei "Gutschrift anfordern" erfasste Betrag; nicht gesetzt = 0.
        /// </summary>
        public static decimal GetGutschriftAnfBetrag(this Beleg beleg)
        {
            return beleg.GetStatus(Gutschrift, AnfBetrag, out var text)
                && decimal.TryParse(text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var betrag)
                ? betrag : 0m;
        }

        public static void SetGutschriftAnfBetrag(this Beleg beleg, decimal betrag)
        {
            beleg.SetStatus(Gutschrift, AnfBetrag, betrag.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Ob der Beleg schon exportiert wurde (Export aus der Rechnungsprüfung); nicht gesetzt = false.
        /// </summary>
        public static bool GetExportFlag(this Beleg beleg)
        {
            beleg.GetBoolStatus(Export, Exportiert, out var exportiert);
            return exportiert;
        }

        public static void SetExportFlag(this Beleg beleg, bool exportiert)
        {
            beleg.SetBoolStatus(Export, Exportiert, exportiert);
        }

        #endregion

        #region Info1-5 (ERB-Bemerkungsfelder)

        public static string GetInfo1Text(this Beleg beleg) => GetInfoText(beleg, 1);
        public static string GetInfo2Text(this Beleg beleg) => GetInfoText(beleg, 2);
        public static string GetInfo3Text(this Beleg beleg) => GetInfoText(beleg, 3);
        public static string GetInfo4Text(this Beleg beleg) => GetInfoText(beleg, 4);
        public static string GetInfo5Text(this Beleg beleg) => GetInfoText(beleg, 5);

        /// <summary>
        /// Ein nicht gesetzter Text ergibt einen leeren String, nie null.
        /// </summary>
        private static string GetInfoText(Beleg beleg, int nummer)
        {
            return beleg.GetStatus(Info, $"Info{nummer}", out var text) ? text : string.Empty;
        }

        /// <summary>
        /// Übernimmt die Texte Info1 bis Info5 in einen anderen Beleg.
        /// </summary>
        public static void CopyInfo1_5_To(this Beleg beleg, Beleg ziel)
        {
            for (var nummer = 1; nummer <= 5; nummer++)
                ziel.SetStatus(Info, $"Info{nummer}", GetInfoText(beleg, nummer));
        }

        #endregion

        #region Vorgangsnummern

        /// <summary>
        /// Die einzelnen Vorgangsnummern des Belegs; leer, wenn er keine hat.
        /// </summary>
        public static string[] GetVorgangsNummern(this Beleg beleg)
        {
            return (beleg.VorgangsNummer ?? string.Empty)
                .Split(VorgangsNummernTrenner, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        /// <summary>
        /// Ergänzt die Vorgangsnummern des Belegs um die Lieferscheinnummern der Positionen (jede
        /// Nummer einmal).
        /// </summary>
        public static void SetVorgangsNummernFromPositionen(this Beleg beleg)
        {
            var nummern = beleg.GetVorgangsNummern()
                .Concat((beleg.Positionen ?? new List<BelegPosition>()).Select(p => p.LieferscheinNummer?.Trim()))
                .Where(n => !string.IsNullOrEmpty(n))
                .Distinct();
            beleg.VorgangsNummer = string.Join(VorgangsNummernTrenner, nummern);
        }

        /// <summary>
        /// Beleg- oder Vorgangsnummer für den Vergleich: ohne Leerzeichen, in Großbuchstaben;
        /// null ergibt einen leeren String.
        /// </summary>
        public static string NormalizeBelegNummer(string nummer)
        {
            return new string((nummer ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
        }

        #endregion

        #region Datei

        /// <summary>
        /// SHA-256 über die Daten der Datei des Belegs, für die Erkennung bereits eingelesener Dateien.
        /// </summary>
        public static void SetFileHash(this Beleg beleg)
        {
            beleg.FileHash = SHA256.HashData(beleg.Datei.DateiDaten);
        }

        /// <summary>
        /// Hängt die Datei an den Beleg und übernimmt die Dateinamen. Mit neueDatei wird immer eine
        /// neue Datei angelegt (eine vorhandene bleibt in der Datenbank erhalten), sonst wird eine
        /// schon vorhandene Datei des Belegs überschrieben.
        /// </summary>
        public static void SetDatei(this Beleg beleg, byte[] dateiDaten, string dateiTyp, string dateiNameOriginal, string dateiNameNeu, bool neueDatei = false)
        {
            if (neueDatei || beleg.Datei == null)
            {
                beleg.Datei = new Datei();
            }

            beleg.Datei.BelegId = beleg.ID;
            beleg.Datei.DateiDaten = dateiDaten;
            beleg.Datei.DateiTyp = dateiTyp;
            beleg.DateiNameOriginal = dateiNameOriginal;
            beleg.DateiNameNeu = dateiNameNeu;
        }

        #endregion

        private static T GetStatusMitHinweis<T>(Beleg beleg, string context, out string hinweis, out string quelle) where T : struct, Enum
        {
            var gruppe = Lesen(beleg)[context] as JObject;
            hinweis = (string)gruppe?[Hinweis];
            quelle = (string)gruppe?[Quelle];
            return Enum.TryParse<T>((string)gruppe?[Status], out var status) ? status : default;
        }

        /// <summary>
        /// Der Status wird als Zahl abgelegt; mit historie kommt eine Zeile
        /// "Datum Uhrzeit Status (Benutzer): Hinweis" in die Historie der Gruppe.
        /// </summary>
        private static void SetStatusMitHinweis<T>(Beleg beleg, string context, T status, string hinweis, string quelle, bool historie) where T : struct, Enum
        {
            var daten = Lesen(beleg);
            var gruppe = Gruppe(daten, context);
            gruppe[Status] = status.ToString("D");
            gruppe[Hinweis] = hinweis;
            gruppe[Quelle] = quelle;

            if (historie)
            {
                if (gruppe[Historie] is not JArray eintraege)
                {
                    eintraege = new JArray();
                    gruppe[Historie] = eintraege;
                }

                var eintrag = $"{DateTime.Now:dd.MM.yyyy HH:mm} {status}";
                if (!string.IsNullOrEmpty(quelle))
                    eintrag += $" ({quelle})";
                if (!string.IsNullOrEmpty(hinweis))
                    eintrag += ": " + hinweis;
                eintraege.Add(eintrag);
            }

            Schreiben(beleg, daten);
        }

        private static JObject Lesen(Beleg beleg)
        {
            return string.IsNullOrEmpty(beleg.StatusJson) ? new JObject() : JObject.Parse(beleg.StatusJson);
        }

        private static JObject Gruppe(JObject daten, string context)
        {
            if (daten[context] is not JObject gruppe)
            {
                gruppe = new JObject();
                daten[context] = gruppe;
            }
            return gruppe;
        }

        private static void Schreiben(Beleg beleg, JObject daten)
        {
            beleg.StatusJson = daten.ToString(Formatting.None);
        }
    }
}
