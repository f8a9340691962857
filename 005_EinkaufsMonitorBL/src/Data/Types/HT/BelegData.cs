/*
 * BelegData wraps an existing Beleg and adds view-oriented properties on top of it. The
 * constructor copies every public property of the given Beleg onto the new instance by reflection,
 * so all later reads work on that copied state. The status tuples are read and written through
 * BelegExtensions, and the KWP flags come from KwpBelegExtensions. The permission flags combine
 * those flags with whether a BestellNummer is present. The Quelle label and tooltip are derived
 * from the DateiKategorien set, which is the only state this class adds itself besides DateiTyp.
 */
using EinkaufsMonitorBL.Data;
using EinkaufsMonitorBL.Data.KWP;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;

namespace EinkaufsMonitorBL.Data.Types.HT
{
    
    public class BelegData: Beleg
    {

        /// <summary>
        /// Treats a missing FaelligkeitsDatum as invalid, just like a date before the fixed cutoff
        /// date compared in the getter.
        /// </summary>
        public bool FaelligkeitsDatumInvalid
        {
            get
            {
                if (FaelligkeitsDatum.HasValue)
                    return FaelligkeitsDatum.Value < new DateTime(2020, 1, 1);
                return true;
            }
        }

        /// <summary>
        /// Item1 is the status and Item3 the Quelle in both directions. The getter puts display
        /// text in Item2, while the setter hands Item2 to SetSachlichStatus as the raw hint.
        /// </summary>
        public Tuple<PruefungStatus, string,string> StatusSachlich
        {
            
            get
            {
                string Hinweis;
                string Quelle;
                PruefungStatus status = BelegExtensions.GetSachlichStatus(this, out Hinweis,out Quelle);
                // The display text is the enum name, with ": " and the hint appended only when a
                // hint exists.
                string statusText = status.ToString();
                if (!string.IsNullOrEmpty(Hinweis))
                    statusText += ": " + Hinweis;
                return new Tuple<PruefungStatus, string,string>(status, statusText,Quelle);
            }
            set
            {
                var status = value.Item1;
                var hinweis = value.Item2;
                var quelle = value.Item3;
                BelegExtensions.SetSachlichStatus(this, status, hinweis,quelle);
            }

        }


        /// <summary>
        /// Uses the same tuple layout as StatusSachlich: the getter returns composed text in Item2,
        /// and the setter passes Item2 through unchanged as the hint.
        /// </summary>
        public Tuple<PruefungStatus, string, string> StatusFachlich
        {

            get
            {
                string Hinweis;
                string Quelle;
                PruefungStatus status = BelegExtensions.GetFachlichStatus(this, out Hinweis, out Quelle);
                string statusText = status.ToString();
                if (!string.IsNullOrEmpty(Hinweis))
                    statusText += ": " + Hinweis;
                return new Tuple<PruefungStatus, string, string>(status, statusText, Quelle);
            }
            set
            {
                PruefungStatus status = value.Item1;
                string hinweis = value.Item2;
                string quelle = value.Item3;
                BelegExtensions.SetFachlichStatus(this, status, hinweis, quelle);
            }
        }

        /// <summary>
        /// returns true if a Klaerungsfall is indicated
        /// </summary>
        public bool KlaerungOffen => BelegExtensions.GetKlaerungOffen(this);


        /// <summary>
        /// returns a string with all kinds of info, why there is a hint for Klaerung
        /// </summary>
        public string KlaerungHinweisText
        {
            get
            {
                // When GetKlaerung reports no Klaerung, the result is an empty string rather than
                // a label.
                if (!BelegExtensions.GetKlaerung(this, out var hinweis, out var kontakt, out var faelligkeitsdatum))
                    return string.Empty;
                // Null or empty parts are filtered out before joining. Both present gives "In
                // Klärung (kontakt, dd.MM.yyyy): hinweis", and neither present gives just "In
                // Klärung".
                var subtext= string.Join(", ", new string[2]
                {
                kontakt,
                faelligkeitsdatum.HasValue ? faelligkeitsdatum.GetValueOrDefault().ToString("dd.MM.yyyy") : null
                }.Where<string>(t => !string.IsNullOrEmpty(t)));
                string kltext = (string.IsNullOrEmpty(subtext)) ? "In Klärung" : ("In Klärung (" + subtext + ")");
                if (!string.IsNullOrEmpty(hinweis))
                    return kltext + ": " + hinweis;
                return kltext;
            }
        }


        /// <summary>
        /// Builds its display text in Item2 the same way as the Sachlich and Fachlich tuples; the
        /// setter forwards all three items unchanged to SetLieferscheinStatus.
        /// </summary>
        public Tuple<LieferscheinPruefungStatus, string,string> StatusLieferschein
        {
            get
            {
                string hinweis;
                string quelle;
                LieferscheinPruefungStatus lieferscheinPruefungStatus = BelegExtensions.GetLieferscheinStatus(this, out hinweis, out quelle);
                string str = lieferscheinPruefungStatus.ToString();
                if (!string.IsNullOrEmpty(hinweis))
                    str = str + ": " + hinweis;
                return new Tuple<LieferscheinPruefungStatus, string,string>(lieferscheinPruefungStatus, str,quelle);
            }
            set => BelegExtensions.SetLieferscheinStatus(this, value.Item1, value.Item2,value.Item3);
        }

        /// <summary>
        /// Follows the same pattern for the Bestellung comparison: the status enum name plus an
        /// optional hint, with the Quelle in Item3.
        /// </summary>
        public Tuple<BestellungAbgleichStatus, string, string> StatusAbgleich
        {
            get
            {
                string hinweis;
                string quelle;
                BestellungAbgleichStatus abgleichStatus = BelegExtensions.GetAbgleichStatus(this, out hinweis, out quelle);
                string str = abgleichStatus.ToString();
                if (!string.IsNullOrEmpty(hinweis))
                    str = str + ": " + hinweis;
                return new Tuple<BestellungAbgleichStatus, string, string>(abgleichStatus, str, quelle);
            }
            set => BelegExtensions.SetAbgleichStatus(this, value.Item1, value.Item2, value.Item3);
        }

        public bool KwpBstGebucht => KwpBelegExtensions.GetKwpBstBooked(this);

        public bool KwpOhneBuchungAbgeschlossen => KwpBelegExtensions.GetKwpOhneBuchungAbgeschlossen(this);

        /// <summary>
        /// Is true only while neither the Bestellung has been booked nor the beleg has already been
        /// closed without booking.
        /// </summary>
        public bool CanSetOhneBuchungAbgeschlossen
        {
            get
            {
                return !KwpBstGebucht && !KwpOhneBuchungAbgeschlossen;
            }
        }

        public bool KwpLieferungGebucht
        {
            get => KwpBelegExtensions.GetKwpLieferungGebucht(this);
            set => KwpBelegExtensions.SetKwpLieferungGebucht(this, value);
        }

        public bool KwpErbUebertragen => KwpBelegExtensions.GetKwpErTransfered(this);

        public string KwpErNr => KwpBelegExtensions.GetKwpErNummer(this);

        public string KwpSachbearbeiter
        {
            get => KwpBelegExtensions.GetKwpSachbearb(this);
            set => KwpBelegExtensions.SetKwpSachbearb(this, value);
        }

        public string KwpAbtNr => KwpBelegExtensions.GetKwpAbtNr(this);

        public string KwpProjektTyp => KwpBelegExtensions.GetKwpProjektTyp(this);

        public bool KwpProjektValid => KwpBelegExtensions.GetKwpProjektValid(this);

        /// <summary>
        /// returns true, if the belegart is a Bestellung OR if we dont have a BestellNummer at all, which we also consider to be valid, since we didnt expect anything.
        /// </summary>
        public bool KwpBestellungValid => KwpBelegExtensions.GetKwpIsBestellung(this) || string.IsNullOrEmpty(this.BestellNummer);


        public bool HasNoBestellNummer => string.IsNullOrEmpty(this.BestellNummer);

        public bool HasBestellNummer => !string.IsNullOrEmpty(this.BestellNummer);

        /// <summary>
        /// Blocks assigning a BestellNummer once either the Lieferung or the Bestellung has been
        /// booked.
        /// </summary>
        public bool CanAssignBestellNummer
        {
            get
            {
                return !KwpLieferungGebucht && !KwpBstGebucht;
            }
        }

        /// <summary>
        /// returnt true wenn BestellNummer vorhanden und Lieferung noch nicht gebucht ist.
        /// </summary>
        public bool CanErzeugeLieferung
        {
            get
            {
                return HasBestellNummer && !KwpLieferungGebucht;
            }
        }

        /// <summary>
        /// returnt true wenn eine Bestellnummer vorhanden ist
        /// </summary>
        public bool CanVerbuchen
        {
            get
            {
                return HasBestellNummer;
            }
        }


        /// <summary>
        /// returns Prüfung, Eingang, Fehlerhaft, Unbekannt
        /// </summary>
        public string EingangStatusText
        {
            get
            {
                // Maps the raw codes 0, 1 and 10 to labels; any other value, including negatives,
                // yields "Unbekannt".
                if (EingangStatus == 0)
                    return "Prüfung";
                 if (EingangStatus == 1)
                    return "Eingang";
                else if (EingangStatus == 10)
                    return "Fehlerhaft";
                return "Unbekannt";
            }
        }

        public bool IsGutschrift
        {
            get
            {
                // Compares BelegArt against the value that BelegArtHandler produces for
                // Gutschrift, not against the enum directly.
                return this.BelegArt == BelegArtHandler.FromBelegArt(EinkaufsMonitorBL.Data.Types.HT.BelegArt.Gutschrift);
            }
        }

        // Properties to handle file type and categories
        public string DateiTyp { get; set; } // e.g., ZUGFeRD, UGL, etc.
        /// <summary>
        /// The set can be null, and every derived property below checks for null before calling
        /// Contains.
        /// </summary>
        public HashSet<DateiKategorie> DateiKategorien
        {
            get; set;
        }


        /// <summary>
        /// Convenience property to check if the file has an anschauungsdokument (PDF + optionally combined).
        /// </summary>
        public bool HasAnschauung
        {
            get
            {
                // Is true for a plain Anschauungsdokument and also for the combined category,
                // since the combined category includes the PDF.
                return (DateiKategorien != null) && (DateiKategorien.Contains(DateiKategorie.Anschauungsdokument) || DateiKategorien.Contains(DateiKategorie.BeidesKombiniert));
            }
        }

        /// <summary>
        /// Convenience property to check if the file has strukturierteDaten (UGL or combined).
        /// </summary>
        public bool HasStrukturiert
        {
            get
            {
                // Is true for plain StrukturierteDaten and also for the combined category.
                return (DateiKategorien != null) && (DateiKategorien.Contains(DateiKategorie.StrukturierteDaten) || DateiKategorien.Contains(DateiKategorie.BeidesKombiniert));
            }
        }

        /// <summary>
        /// Pure combined check
        /// </summary>
        public bool HasKombiniert
        {
            get
            {
                return (DateiKategorien != null) && DateiKategorien.Contains(DateiKategorie.BeidesKombiniert);
            }
        }

        /// <summary>
        /// Short label for the grid's "Quelle" column.
        /// </summary>
        public string Quelle
        {
            get
            {
                if (DateiKategorien == null || DateiKategorien.Count == 0)
                    return string.Empty;

                // The combined flag selects the "Z" prefix, and the other two flags append "U" and
                // "P" in that fixed order. For example, the set {StrukturierteDaten,
                // Anschauungsdokument} yields "U+P", while {BeidesKombiniert, Anschauungsdokument}
                // yields "Z+P".
                bool kombi = DateiKategorien.Contains(DateiKategorie.BeidesKombiniert);
                bool strukt = DateiKategorien.Contains(DateiKategorie.StrukturierteDaten);
                bool anschau = DateiKategorien.Contains(DateiKategorie.Anschauungsdokument);

                if (kombi)
                {
                    if (strukt && anschau) return "Z+U+P";
                    if (strukt) return "Z+U";
                    if (anschau) return "Z+P";
                    return "Z";
                }
                else
                {
                    if (strukt && anschau) return "U+P";
                    if (strukt) return "U";
                    if (anschau) return "P";
                }
                // Reached only when the set is not empty but contains none of the three checked
                // categories.
                return string.Empty;
            }
        }

        /// <summary>
        /// tooltip for the Quelle column.
        /// </summary>
        public string QuelleTooltip
        {
            get
            {
                // An empty or null set yields the "Keine Datei" tooltip text, whereas the Quelle
                // label returns an empty string in the same case.
                if (DateiKategorien == null || DateiKategorien.Count == 0)
                    return "Keine Datei";

                // Parts are added in a fixed order (combined, structured, PDF) and joined with " +
                // ". If the set holds none of these three categories, the result is an empty
                // string.
                var parts = new List<string>();
                if (DateiKategorien.Contains(DateiKategorie.BeidesKombiniert))
                    parts.Add("ZUGFeRD (PDF + strukturierte Daten)");
                if (DateiKategorien.Contains(DateiKategorie.StrukturierteDaten))
                    parts.Add("UGL / strukturierte Daten");
                if (DateiKategorien.Contains(DateiKategorie.Anschauungsdokument))
                    parts.Add("PDF / Anschauung");
                return string.Join(" + ", parts);
            }
        }

        public int LieferscheinAnzahl
        {
            get
            {
                // Counts the entries of the array that GetVorgangsNummern returns for this beleg.
                return BelegExtensions.GetVorgangsNummern(this).Length;
            }
        }


        /// <summary>
        /// The base constructor runs first, and then the source's property values overwrite the
        /// defaults it set.
        /// </summary>
        public BelegData(Beleg beleg) : base()
        {
           InheritPropertiesFromBase(beleg);
        }

        public void InheritPropertiesFromBase(Beleg beleg)
        {
            // GetProperties() returns the public properties declared on Beleg, so properties added
            // by BelegData are not part of this copy. A property that cannot be written makes
            // SetValue throw, and a null beleg makes GetValue throw for instance properties.
            PropertyInfo[] properties = typeof(Beleg).GetProperties();
            foreach (PropertyInfo property in properties)
            {
                object value = property.GetValue(beleg);
                // Reference-typed values are assigned as they are, so this instance and the source
                // share the same objects afterwards.
                property.SetValue(this, value);

            }
        }
    }
}
