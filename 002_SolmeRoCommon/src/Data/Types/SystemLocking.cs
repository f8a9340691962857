namespace SolmeRo.Common.Data.Types;

/// <summary>
/// Repräsentiert eine Systemsperre in der Datenbank.
/// Enthält die Instanz-ID, den Dienstnamen und den Zeitpunkt, an dem die Sperre gesetzt wurde.
/// Erlaubt es, bestimmte Prozesse oder Programminstanzen exklusiv zu verwalten.
/// </summary>
public class SystemLocking : Base
{
    /// <summary>
    /// Instanz-ID der Programminstanz, die diese Sperre erstellt hat.
    /// </summary>
    public Guid InstanzId { get; set; }

    /// <summary>
    /// Zeitpunkt, zu dem die Sperre zuletzt aktualisiert oder erstellt wurde.
    /// </summary>
    public DateTime LockDateTime { get; set; }

    /// <summary>
    /// Name des Dienstes oder Prozesses, der durch diese Sperre geschützt wird.
    /// </summary>
    public string LockedService { get; set; }

}
