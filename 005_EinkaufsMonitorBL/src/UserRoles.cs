/*
 * Constants for role names. The Sachbearbeiter and Projektleiter roles each have a second spelling
 * held in its own constant, so comparing against just one constant misses the alias.
 */
namespace EinkaufsMonitorBL;

public static class UserRoles
{
    /// <summary>Sachbearbeiter (alias: Sachbearbeitung)</summary>
    public const string UR_SACHBEARBEITER = "Sachbearbeiter";
    /// <summary>
    /// Alias of UR_SACHBEARBEITER with a different string; the two constants never compare equal.
    /// </summary>
    public const string UR_SACHBEARBEITUNG = "Sachbearbeitung";

    /// <summary>Projektleiter (alias: Projektleitung)</summary>
    public const string UR_PROJEKTLEITER = "Projektleiter";
    /// <summary>
    /// Alias of UR_PROJEKTLEITER with a different string; the two constants never compare equal.
    /// </summary>
    public const string UR_PROJEKTLEITUNG = "Projektleitung";

    /// <summary>Buchhaltung</summary>
    public const string UR_BUCHHALTUNG = "Buchhaltung";

    /// <summary>Abteilungsleitung</summary>
    public const string UR_ABTLEITUNG = "Abteilungsleitung";

    /// <summary>Geschäftsführung</summary>
    public const string UR_GESCHAEFTSFUEHRUNG = "Geschäftsführung";

    /// <summary>Rechnungseingang</summary>
    public const string UR_RECHNUNGSEINGANG = "Rechnungseingang";

    /// <summary>Lieferscheinerfassung</summary>
    public const string UR_LS_ERFASSUNG = "Lieferscheinerfassung";

    /// <summary>Lieferscheinprüfung</summary>
    public const string UR_LS_PRUEFUNG = "Lieferscheinprüfung";
}
