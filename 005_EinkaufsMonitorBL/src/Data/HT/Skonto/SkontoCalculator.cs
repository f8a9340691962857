using System;

namespace EinkaufsMonitorBL.Data.HT.Skonto;

/// <summary>Vervollständigt eine Skonto-Angabe: aus zwei der Größen Basis, Prozent und Betrag wird die dritte berechnet.
/// Passen alle drei nicht zusammen, wird eine Größe korrigiert und der Fall als <see cref="SkontoConflict"/> benannt.</summary>
internal static class SkontoCalculator
{
    /// <summary>Abweichung zwischen berechnetem und gelesenem Betrag, die noch als Rundungseffekt gilt.</summary>
    private static readonly decimal RoundingTolerance = 0.01m;

    /// <param name="angabe">Gelesene Rohwerte (Prozent, Betrag, Basis).</param>
    /// <param name="bruttoGesamt">Brutto des Belegs, vorzeichenbehaftet; dient als Basis, wenn keine verwendbare Basis gelesen wurde.</param>
    /// <param name="gutschrift">Der Beleg ist eine Gutschrift: eine negative Basis ist dann verwendbar.</param>
    internal static SkontoAngabe Complete(SkontoAngabe angabe, decimal? bruttoGesamt, bool gutschrift = false)
    {
        // A zero Brutto counts as missing, so it never becomes a Basis that the Prozent
        // calculation would divide by.
        decimal? brutto = bruttoGesamt == 0m ? null : bruttoGesamt;
        gutschrift = gutschrift || brutto < 0m;
        var basisVerworfen = angabe.Basis is { } c && !Verwendbar(c, gutschrift);
        var basisAusBeleg = angabe.Basis.HasValue && !basisVerworfen;
        var basis = basisAusBeleg ? MitVorzeichen(angabe.Basis!.Value, brutto) : brutto;
        // Prozent and Betrag are kept unsigned here. The result gets its sign from the Basis at
        // the end.
        var prozent = Abs(angabe.Prozent);
        var betrag = Abs(angabe.Betrag);
        var conflict = SkontoConflict.None;

        // Liegt der Betrag näher am Zahlbetrag als am Skontobetrag, wird er verworfen.
        if (prozent is { } p && betrag is { } be && basis is { } ba && IsZahlbetrag(Math.Abs(ba), p, be))
        {
            betrag = null;
            conflict = SkontoConflict.ZahlbetragDiscarded;
        }

        if (betrag is null && prozent is not null && basis is not null)
            betrag = Math.Round(Math.Abs(basis.Value) * prozent.Value / 100m, 2);
        else if (prozent is null && betrag is not null && basis is { } bs)
            prozent = Math.Round(betrag.Value / Math.Abs(bs) * 100m, 3);

        // Skipped after a discarded Zahlbetrag, because the Betrag was just recomputed from Basis
        // and Prozent and so already fits.
        if (conflict == SkontoConflict.None && basis.HasValue && prozent.HasValue && betrag.HasValue)
            (basis, prozent, betrag, conflict) = Unify(angabe, basis.Value, prozent.Value, betrag.Value, basisAusBeleg);

        return angabe with
        {
            Basis = basis,
            Prozent = prozent,
            Betrag = basis < 0m ? -betrag : betrag,
            Conflict = conflict,
            BasisVerworfen = basisVerworfen
        };
    }

    private static bool Verwendbar(decimal basis, bool gutschrift) =>
        basis != 0m && (gutschrift || basis > 0m);

    private static decimal MitVorzeichen(decimal basis, decimal? brutto)
    {
        if (brutto < 0m)
            return -Math.Abs(basis);
        if (brutto > 0m)
            return Math.Abs(basis);
        // With no Brutto or a zero Brutto, the Basis keeps the sign it was read with.
        return basis;
    }

    private static decimal? Abs(decimal? value) => value is { } v ? Math.Abs(v) : null;

    private static bool IsZahlbetrag(decimal basis, decimal prozent, decimal betrag)
    {
        var skonto = basis * prozent / 100m;
        var zahlbetrag = basis - skonto;
        // For example, Basis 100 at 2 % gives Skonto 2 and Zahlbetrag 98. A read Betrag of 97 is
        // closer to 98, so it counts as a Zahlbetrag.
        return Math.Abs(betrag - zahlbetrag) < Math.Abs(betrag - skonto);
    }

    private static (decimal Basis, decimal Prozent, decimal Betrag, SkontoConflict Conflict) Unify(
        SkontoAngabe angabe, decimal basis, decimal prozent, decimal betrag, bool basisFromBeleg)
    {
        var berechnet = Math.Round(Math.Abs(basis) * prozent / 100m, 2);
        // A Prozent of zero returns here, which keeps the division below from dividing by zero.
        if (Math.Abs(berechnet - betrag) <= RoundingTolerance || prozent == 0m)
            return (basis, prozent, betrag, SkontoConflict.None);

        // For example, Betrag 3 at 2 % gives a Basis of 150. The sign of the original Basis is
        // kept.
        var abgeleiteteBasis = Math.Sign(basis) * Math.Round(betrag / prozent * 100m, 2);
        if (!basisFromBeleg)
            return (abgeleiteteBasis, prozent, betrag, SkontoConflict.Unresolvable);

        // If the Betrag origin is default and the Prozent origin is not, the Basis is derived and
        // the Betrag is left as it is.
        if (angabe.BetragSource == default && angabe.ProzentSource != default)
            return (abgeleiteteBasis, prozent, betrag, SkontoConflict.BasisAbgeleitet);

        return (basis, prozent, berechnet, SkontoConflict.BetragRecalculated);
    }
}
