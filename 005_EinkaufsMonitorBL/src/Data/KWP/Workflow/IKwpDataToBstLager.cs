using EinkaufsMonitorBL.Data.Types.HT;

namespace EinkaufsMonitorBL.Data.KWP.Workflow;

/// <summary>
/// Schreibt die Materialbuchung eines Belegs in die KWP-Lagertabellen.
/// </summary>
public interface IKwpDataToBstLager
{
	/// <param name="beleg">        The beleg. </param>
	/// <param name="silent">       (Optional) True to silent. </param>
	///
	/// <returns>   True if it succeeds, false if it fails. </returns>

	Task<bool> Book(Beleg beleg, bool silent = false);

	/// <summary>
	/// Bucht einzelne Belegpositionen ins Lager.
	/// </summary>
	Task<bool> Book(Beleg beleg, IReadOnlyList<BstLagerBuchungsPosition> positionen, bool silent = false);
}
