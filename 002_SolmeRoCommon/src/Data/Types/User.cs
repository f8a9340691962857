using SqlSugar;

namespace SolmeRo.Common.Data.Types;

/// <summary>
/// Repräsentiert einen Benutzer der Anwendung. Enthält persönliche Daten,
/// Authentifizierungsinformationen und Berechtigungsrollen.
/// </summary>
public class User : Base
{
    /// <summary>
    /// Loginname des Benutzers.
    /// </summary>
    public string UserName { get; set; }

    /// <summary>
    /// Nachname des Benutzers.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string LastName { get; set; }

    /// <summary>
    /// Vorname des Benutzers.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string FirstName { get; set; }

    /// <summary>
    /// Abteilung des Benutzers.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string Department { get; set; }

    /// <summary>
    /// Abkürzung/Kürzel des Benutzers.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string Abbreviation { get; set; }

    /// <summary>
    /// Vertreter, für diesen Benutzer.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string Substitutes { get; set; }

    /// <summary>
    /// E-Mail des Benutzers.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string Email { get; set; }

    /// <summary>
    /// Hashwert des Passworts.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string PasswordHash { get; set; }

    /// <summary>
    /// Salt zur zusätzlichen Verstärkung der Passwortsicherheit.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string PasswordSalt { get; set; }

    /// <summary>
    /// Kennzeichnet, ob der Benutzer aktiv ist.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public bool Active { get; set; }

    /// <summary>
    /// Falls True, muss der Benutzer beim nächsten Login ein neues Passwort wählen.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public bool ForceNewPassword { get; set; }

    /// <summary>
    /// Kennzeichnet, ob der Benutzer Adminrechte besitzt.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public bool IsAdmin { get; set; }

    /// <summary>
    /// Zeichenkette mit zugeordneten Rollennamen.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string UserRoles { get; set; }

    /// <summary>
    /// Liefert den vollständigen Namen bestehend aus Nachname und Vorname.
    /// Die Eigenschaft ist nicht mit der Datenbank verknüpft (IsIgnore = true).
    /// </summary>
    [SugarColumn(IsIgnore = true)]
    public string FullName
    {
        get
        {
            var name = string.Empty;
            // The full name is built as "LastName, FirstName". The comma appears only when both
            // parts exist, and a fallback text is used when both are empty.
            if (!string.IsNullOrEmpty(LastName))
            {
                name += LastName;
                if (!string.IsNullOrEmpty(FirstName))
                {
                    name += ", ";
                }
            }

            if (!string.IsNullOrEmpty(FirstName))
            {
                name += FirstName;
            }

            if (string.IsNullOrEmpty(name))
                name = "Kein Name angegeben";

            return name;
        }
    }

    /// <summary>
    /// Liefert die Liste der Abteilungsnamen, basierend auf der Zeichenkette <see cref="Department"/>.
    /// Die Eigenschaft ist nicht mit der Datenbank verknüpft (IsIgnore = true).
    /// </summary>
    [SugarColumn(IsIgnore = true)]
    public List<string> Departments
    {
        get
        {
            if (string.IsNullOrWhiteSpace(Department))
                return new List<string>();

            // The hyphen and the dot also split, so a department name that contains either of them
            // is broken into parts.
            var splitter = new char[] { ',', ';', '-', '.' };
            // Splitting drops empty entries before trimming, so whitespace-only parts like " "
            // still come through as empty strings.
            return Department.Split(splitter, StringSplitOptions.RemoveEmptyEntries)
                .ToList()
                .Select(s => s.Trim())
                .ToList();
        }
    }

    /// <summary>
    /// Liefert eine lesbare Darstellung des Benutzers, bestehend aus Benutzername, Nachname und Vorname.
    /// </summary>
    public override string ToString()
    {
        // The user name always appears in parentheses. For example, ("mm", "Muster", "Max") gives
        // "(mm) : Muster, Max".
        var sout = $"({UserName})";
        if (!string.IsNullOrEmpty(LastName))
        {
            sout += $" : {LastName}";
        }

        if (!string.IsNullOrEmpty(FirstName))
        {
            sout += $", {FirstName}";
        }

        return sout;
    }



}
