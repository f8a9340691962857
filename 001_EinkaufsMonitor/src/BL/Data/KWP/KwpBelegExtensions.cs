/*
 * Extension methods that store KWP-related flags and texts on a Beleg as named status entries
 * under the "KWP" context. Each getter reads the key its matching setter writes. String getters
 * return an empty string when the status is missing. Bool getters ignore GetBoolStatus's return
 * value and pass on its out value. GetKwpArchivEintragErfolgt is the exception: it reads the raw
 * string and returns a nullable bool.
 */
using EinkaufsMonitor.BL.Data.Types.HT;

namespace EinkaufsMonitor.BL.Data.KWP;

public static class KwpBelegExtensions
{
    // Strings the same like in EinkaufsMonitor
    const string KwpEingangsRechungGebucht = "KwpEingangsRechungGebucht";

    /// <summary>
    /// The key string values, not the constant names, are what is stored, so changing a value loses
    /// access to existing entries.
    /// </summary>
    const string KwpEingangsRechungNummer = "KwpEingangsRechungNummer";

    // Strings the same like in EA_Installer
    const string KwpArchivEintragErfolgt = "KwpArchivEintragErfolgt";
    /// <summary>
    /// The stored key is spelled "KwpBstLagerGebucht", with different casing from the constant
    /// name.
    /// </summary>
    const string Kwpbstlagergebucht = "KwpBstLagerGebucht";
    const string KwpSachbearb = "KwpSachbearb";
    const string KwpAbtNr = "KwpAbtNr";
    const string KwpIsBestellung = "KwpIsBestellung";
    const string KwpProjektValid = "KwpProjektValid";
    const string KwpProjektTyp = "KwpProjektTyp";
    const string KwpErechnungskontrolleFlag = "KwpErechnungskontrolleFlag";

    /// <summary>
    /// The context that every key in this class is stored under.
    /// </summary>
    const string KwpContext = "KWP";

    /// <summary>
    /// Ignores whether the status existed and returns whatever out value GetBoolStatus sets.
    /// </summary>
    public static bool GetKwpBstBooked(this Beleg beleg)
    {
        beleg.GetBoolStatus(KwpContext, Kwpbstlagergebucht, out var result);
        return result;
    }

    public static string GetKwpErNummer(this Beleg beleg)
    {
        // A missing status yields an empty string rather than null.
        if (!beleg.GetStatus(KwpContext, KwpEingangsRechungNummer, out var erNummer)) return string.Empty;
        return erNummer;
    }

    public static bool GetKwpErTransfered(this Beleg beleg)
    {
        beleg.GetBoolStatus(KwpContext, KwpEingangsRechungGebucht, out var result);
        return result;
    }

    /// <summary>
    /// Reads the raw text to give three states. Missing or empty gives null. Otherwise the text is
    /// compared after lowercasing and trimming, e.g. " TRUE " gives true and "1" gives false.
    /// </summary>
    public static bool? GetKwpArchivEintragErfolgt(this Beleg beleg)
    {
        beleg.GetStatus(KwpContext, KwpArchivEintragErfolgt, out var archivEintragErfolgt);
        if (!string.IsNullOrEmpty(archivEintragErfolgt)) return archivEintragErfolgt.ToLower().Trim().Equals("true");

        return null;
    }

    public static bool GetKwpIsBestellung(this Beleg beleg)
    {
        beleg.GetBoolStatus(KwpContext, KwpIsBestellung, out var result);
        return result;
    }

    public static bool GetKwpProjektValid(this Beleg beleg)
    {
        beleg.GetBoolStatus(KwpContext, KwpProjektValid, out var result);
        return result;
    }

    /// <summary>
    /// A missing status yields an empty string.
    /// </summary>
    public static string GetKwpSachbearb(this Beleg beleg)
    {
        if (!beleg.GetStatus(KwpContext, KwpSachbearb, out var sachbearb)) return string.Empty;
        return sachbearb;
    }
    public static string GetKwpAbtNr(this Beleg beleg)
    {
        if (!beleg.GetStatus(KwpContext, KwpAbtNr, out var abtNr)) return string.Empty;
        return abtNr;
    }

    public static string GetKwpProjektTyp(this Beleg beleg)
    {
        if (!beleg.GetStatus(KwpContext, KwpProjektTyp, out var typ)) return string.Empty;
        return typ;
    }

    /// <summary>
    /// Same pattern as the other bool getters: the existence result of GetBoolStatus is discarded.
    /// </summary>
    public static bool GetKwpErechnungskontrolleFlag(this Beleg beleg)
    {
        beleg.GetBoolStatus(KwpContext, KwpErechnungskontrolleFlag, out var result);
        return result;
    }

    /// <summary>
    /// Writes under the same key that GetKwpBstBooked reads.
    /// </summary>
    public static void SetKwpBstBooked(this Beleg beleg, bool value)
    {
        beleg.SetBoolStatus(KwpContext, Kwpbstlagergebucht, value);
    }

    public static void SetKwpErNummer(this Beleg beleg, string erNummer)
    {
        beleg.SetStatus(KwpContext, KwpEingangsRechungNummer, erNummer);
    }

    public static void SetKwpErTransfered(this Beleg beleg, bool value)
    {
        beleg.SetBoolStatus(KwpContext, KwpEingangsRechungGebucht, value);
    }

    /// <summary>
    /// Written as a bool status but read back as text by GetKwpArchivEintragErfolgt, which only
    /// treats "true" (after trimming and lowercasing) as true.
    /// </summary>
    public static void SetKwpArchivEintragErfolgt(this Beleg beleg, bool value)
    {
        beleg.SetBoolStatus(KwpContext, KwpArchivEintragErfolgt, value);
    }

    public static void SetKwpIsBestellung(this Beleg beleg, bool value)
    {
        beleg.SetBoolStatus(KwpContext, KwpIsBestellung, value);
    }

    public static void SetKwpProjektValid(this Beleg beleg, bool value)
    {
        beleg.SetBoolStatus(KwpContext, KwpProjektValid, value);
    }

    /// <summary>
    /// Stored as given, so an empty value reads back the same as a missing one.
    /// </summary>
    public static void SetKwpSachbearb(this Beleg beleg, string sachbearb)
    {
        beleg.SetStatus(KwpContext, KwpSachbearb, sachbearb);
    }

    public static void SetKwpAbtNr(this Beleg beleg, string abtNr)
    {
        beleg.SetStatus(KwpContext, KwpAbtNr, abtNr);
    }

    public static void SetKwpProjektTyp(this Beleg beleg, string typ)
    {
        beleg.SetStatus(KwpContext, KwpProjektTyp, typ);
    }

    public static void SetKwpErechnungskontrolleFlag(this Beleg beleg, bool flag)
    {
        beleg.SetBoolStatus(KwpContext, KwpErechnungskontrolleFlag, flag);
    }
}
