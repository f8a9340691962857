namespace EinkaufsMonitorBL.Services.FeatureGate;

/// <summary>
/// Each flag switches one optional module on or off.
/// </summary>
public interface IFeatureGateService
{
    /// <summary>Gibt an, ob die Materialbuchung aktiviert ist.</summary>
    bool IsMaterialbuchungEnabled { get; }

	/// <summary>Gibt an, ob der Bestellwesen-Kontext aktiviert ist.</summary>
	bool IsBestellwesenKontextEnabled { get; }

	/// <summary>Gibt an, ob die E-Mail-Benachrichtigung aktiviert ist.</summary>
	bool IsEmailBenachrichtigungEnabled { get; }

	/// <summary>Gibt an, ob die Lieferscheinerfassung aktiviert ist.</summary>
	bool IsLieferscheinErfassungEnabled { get; }
}
