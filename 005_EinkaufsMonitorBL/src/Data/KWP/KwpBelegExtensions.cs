/*
 * Reads and writes KWP workflow state for a Beleg as named status entries in the "KWP" group. Each
 * flag or text value has a private key and a matching Get and Set extension method. Bool values go
 * through GetBoolStatus and SetBoolStatus, and text values through GetStatus and SetStatus.
 * GetKwpArchivEintragErfolgt is the exception: it reads its bool key back as raw text so it can
 * report "not set" separately from true and false.
 */
using System;
using EinkaufsMonitorBL.Data.Types.HT;

namespace EinkaufsMonitorBL.Data.KWP
{
    /// <summary>
    /// KWP-spezifische Status-Keys und Extension-Methods für Beleg.
    /// </summary>
    public static class KwpBelegExtensions
    {
        /// <summary>
        /// Group name under which every key below is stored; it equals "KWP".
        /// </summary>
        private const string KWP = nameof(KWP);

        // Interne Status-Keys
        private const string KwpEingangsRechungGebucht = $"{nameof(KwpEingangsRechungGebucht)}";
        /// <summary>
        /// Each key's stored text equals its constant name, because nameof is inlined into the
        /// interpolated constant.
        /// </summary>
        private const string KwpEingangsRechungNummer = $"{nameof(KwpEingangsRechungNummer)}";
        private const string KwpArchivEintragErfolgt = $"{nameof(KwpArchivEintragErfolgt)}";
        /// <summary>
        /// Written as a literal, so the stored key is "KwpBstLagerGebucht", which differs in casing
        /// from the constant name. Any rename must keep this exact text to match existing data.
        /// </summary>
        private const string Kwpbstlagergebucht = "KwpBstLagerGebucht";
        private const string KwpLieferungGebucht = $"{nameof(KwpLieferungGebucht)}";
        private const string KwpSachbearb = $"{nameof(KwpSachbearb)}";
        private const string KwpAbtNr = $"{nameof(KwpAbtNr)}";
        private const string KwpAbtNrManuell = $"{nameof(KwpAbtNrManuell)}";
        private const string KwpIsBestellung = $"{nameof(KwpIsBestellung)}";
        private const string KwpProjektValid = $"{nameof(KwpProjektValid)}";
        private const string KwpProjektTyp = $"{nameof(KwpProjektTyp)}";
        private const string KwpErechnungskontrolleFlag = $"{nameof(KwpErechnungskontrolleFlag)}";
        private const string KwpOhneBuchungAbgeschlossen = $"{nameof(KwpOhneBuchungAbgeschlossen)}";

        #region Extension-Methods

        public static bool GetKwpBstBooked(this Beleg beleg)
        {
            // The success result of GetBoolStatus is ignored; the getter returns only the out
            // value, whatever GetBoolStatus puts there for a missing key.
            beleg.GetBoolStatus(KWP, Kwpbstlagergebucht, out var val);
            return val;
        }

        public static bool GetKwpLieferungGebucht(this Beleg beleg)
        {
            beleg.GetBoolStatus(KWP, KwpLieferungGebucht, out var val);
            return val;
        }

        public static string GetKwpErNummer(this Beleg beleg)
        {
            // Falls back to string.Empty when GetStatus reports the key as not found, so callers
            // never get the value from a failed lookup.
            return beleg.GetStatus(KWP, KwpEingangsRechungNummer, out var val) ? val : string.Empty;
        }

        public static bool GetKwpErTransfered(this Beleg beleg)
        {
            beleg.GetBoolStatus(KWP, KwpEingangsRechungGebucht, out var val);
            return val;
        }

        /// <summary>
        /// Returns null when the entry is missing or empty, true only for text equal to "true" once
        /// lowercased and trimmed, and false for any other text. Example: " TRUE " gives true,
        /// "false" or "1" gives false, "" gives null.
        /// </summary>
        public static bool? GetKwpArchivEintragErfolgt(this Beleg beleg)
        {
            beleg.GetStatus(KWP, KwpArchivEintragErfolgt, out var val);
            // This relies on the form SetBoolStatus writes, read back through GetStatus as text.
            return !string.IsNullOrEmpty(val) ? val.ToLower().Trim().Equals("true") : null;
        }

        public static bool GetKwpIsBestellung(this Beleg beleg)
        {
            beleg.GetBoolStatus(KWP, KwpIsBestellung, out var val);
            return val;
        }

        public static bool GetKwpProjektValid(this Beleg beleg)
        {
            beleg.GetBoolStatus(KWP, KwpProjektValid, out var val);
            return val;
        }

        public static string GetKwpSachbearb(this Beleg beleg)
        {
            return beleg.GetStatus(KWP, KwpSachbearb, out var val) ? val : string.Empty;
        }

        public static string GetKwpAbtNr(this Beleg beleg)
        {
            return beleg.GetStatus(KWP, KwpAbtNr, out var val) ? val : string.Empty;
        }

        public static string GetKwpProjektTyp(this Beleg beleg)
        {
            return beleg.GetStatus(KWP, KwpProjektTyp, out var val) ? val : string.Empty;
        }

        public static bool GetKwpErechnungskontrolleFlag(this Beleg beleg)
        {
            beleg.GetBoolStatus(KWP, KwpErechnungskontrolleFlag, out var val);
            return val;
        }

        public static void SetKwpBstBooked(this Beleg beleg, bool value)
        {
            // Writes the same key that GetKwpBstBooked reads, including its literal casing.
            beleg.SetBoolStatus(KWP, Kwpbstlagergebucht, value);
        }

        public static void SetKwpLieferungGebucht(this Beleg beleg, bool value)
        {
            beleg.SetBoolStatus(KWP, KwpLieferungGebucht, value);
        }

        public static void SetKwpErNummer(this Beleg beleg, string erNummer)
        {
            // Stored as given; GetKwpErNummer returns string.Empty only when GetStatus reports the
            // key missing.
            beleg.SetStatus(KWP, KwpEingangsRechungNummer, erNummer);
        }

        public static void SetKwpErTransfered(this Beleg beleg, bool value)
        {
            beleg.SetBoolStatus(KWP, KwpEingangsRechungGebucht, value);
        }

        public static void SetKwpArchivEintragErfolgt(this Beleg beleg, bool value)
        {
            // Read back by GetKwpArchivEintragErfolgt through the text compare, not through
            // GetBoolStatus.
            beleg.SetBoolStatus(KWP, KwpArchivEintragErfolgt, value);
        }

        public static void SetKwpIsBestellung(this Beleg beleg, bool value)
        {
            beleg.SetBoolStatus(KWP, KwpIsBestellung, value);
        }

        public static void SetKwpProjektValid(this Beleg beleg, bool value)
        {
            beleg.SetBoolStatus(KWP, KwpProjektValid, value);
        }

        public static void SetKwpSachbearb(this Beleg beleg, string sachbearb)
        {
            beleg.SetStatus(KWP, KwpSachbearb, sachbearb);
        }

        public static void SetKwpAbtNr(this Beleg beleg, string abtNr)
        {
            beleg.SetStatus(KWP, KwpAbtNr, abtNr);
        }

        /// <summary>
        /// Kept separate from KwpAbtNr, so setting the department number does not change this flag.
        /// </summary>
        public static bool GetKwpAbtNrManuell(this Beleg beleg)
        {
            beleg.GetBoolStatus(KWP, KwpAbtNrManuell, out var val);
            return val;
        }

        public static void SetKwpAbtNrManuell(this Beleg beleg, bool value)
        {
            beleg.SetBoolStatus(KWP, KwpAbtNrManuell, value);
        }

        public static void SetKwpProjektTyp(this Beleg beleg, string typ)
        {
            beleg.SetStatus(KWP, KwpProjektTyp, typ);
        }

        public static void SetKwpErechnungskontrolleFlag(this Beleg beleg, bool flag)
        {
            beleg.SetBoolStatus(KWP, KwpErechnungskontrolleFlag, flag);
        }

        /// <summary>
        /// Like the other bool getters, this ignores the found result and returns only the out
        /// value.
        /// </summary>
        public static bool GetKwpOhneBuchungAbgeschlossen(this Beleg beleg)
        {
            beleg.GetBoolStatus(KWP, KwpOhneBuchungAbgeschlossen, out var val);
            return val;
        }

        public static void SetKwpOhneBuchungAbgeschlossen(this Beleg beleg, bool value)
        {
            beleg.SetBoolStatus(KWP, KwpOhneBuchungAbgeschlossen, value);
        }

        #endregion
    }
}
