using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using System;
using System.Linq;

namespace EinkaufsMonitor.ViewModels
{
  /// <summary>
  /// Anzeige-Zeile für das Abgleich-Grid.
  /// </summary>
  public class PositionAbgleichRow
  {
    public BelegPosition        UglPosition     { get; set; }
    public BestellPos           BestellPosition { get; set; }

    /// <summary>
    /// A row without a delivery-note position always counts as NurBestellung, whatever the order
    /// position holds.
    /// </summary>
    public PositionAbgleichStatus Status => UglPosition?.AbgleichStatus ?? PositionAbgleichStatus.NurBestellung;

    /// <summary>
    /// Unknown enum values fall back to their enum name instead of throwing.
    /// </summary>
    public string StatusAnzeige => Status switch
    {
      PositionAbgleichStatus.NichtAbgeglichen    => "Nicht abgeglichen",
      PositionAbgleichStatus.Uebereinstimmung    => "Übereinstimmung",
      PositionAbgleichStatus.MengenDifferenz     => "Mengendifferenz",
      PositionAbgleichStatus.NurLieferschein     => "Nur Lieferschein",
      PositionAbgleichStatus.NurBestellung       => "Nur Bestellung",
      PositionAbgleichStatus.ManuellOk           => "Manuell OK",
      PositionAbgleichStatus.Teillieferung       => "Teillieferung",
      PositionAbgleichStatus.Ueberlieferung      => "Überlieferung",
      _ => Status.ToString()
    };

    public string Pos
    {
      get {
        // The supplier position number wins only when nonzero; zero falls through to the order's
        // running number, then its position text.
        if (UglPosition != null && UglPosition.PositionsNummerLieferant != 0)
          return ((int)UglPosition.PositionsNummerLieferant).ToString();
        if (BestellPosition != null)
        {
          if (BestellPosition.BestLfdNr is > 0) return BestellPosition.BestLfdNr.Value.ToString();
          if (!string.IsNullOrWhiteSpace(BestellPosition.PosNr)) return BestellPosition.PosNr.Trim();
        }
        // Reached when no source gave a number; a delivery-note position still shows its zero
        // here, an order-only row with no numbers shows empty.
        return UglPosition == null ? "" : ((int)UglPosition.PositionsNummerLieferant).ToString();
      }
    }
    public string PosTyp     => UglPosition?.PositionsTyp ?? "";
    public string ArtNr      => !string.IsNullOrEmpty(UglPosition?.ArtikelNummerLieferant) ? UglPosition.ArtikelNummerLieferant : BestellPosition?.sArtNr ?? "";
    public string Artikel
    {
      get {
        if (!string.IsNullOrEmpty(UglPosition?.ArtikelName)) return UglPosition.ArtikelName;
        // Joins both order text lines with one space, skipping blank ones; the long text is used
        // only when both are blank.
        var text = string.Join(" ", new[] { BestellPosition?.ArtText1, BestellPosition?.ArtText2 }.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()));
        return !string.IsNullOrEmpty(text) ? text : BestellPosition?.ArtLText ?? "";
      }
    }
    /// <summary>
    /// A corrected quantity, when present, replaces the quantity read from the delivery note.
    /// </summary>
    public decimal? MengeLs =>
      UglPosition?.EffektiveMenge ?? UglPosition?.Menge;

    /// <summary>Ursprünglich gelesene LS-Menge, vor einer Korrektur.</summary>
    public decimal? MengeLsOriginal => UglPosition?.Menge;

    /// <summary>
    /// Counts as corrected only when the effective quantity exists and differs; setting it equal to
    /// the original shows no correction.
    /// </summary>
    public bool   MengeLsKorrigiert => UglPosition?.EffektiveMenge.HasValue == true && UglPosition.EffektiveMenge.Value != UglPosition.Menge;
    public string MengeLsTooltip    => MengeLsKorrigiert
      ? $"Korrigiert. Original LS-Menge: {MengeLsOriginal:0.###} {MengenEinheit}".Trim()
      : string.Empty;
    /// <summary>
    /// Order quantity is double while delivery-note quantities are decimal, so mixed sums cast the
    /// decimal to double.
    /// </summary>
    public double? MengeBest => BestellPosition?.BestMenge;
    public string MengenEinheit => !string.IsNullOrEmpty(UglPosition?.Mengeneinheit) ? UglPosition.Mengeneinheit : BestellPosition?.Einheit ?? "";

    // ── String-formatierte Zahlen (X.###) für gleichmäßige Anzeigebreite ──
    private const string MengenFormat = "0.###";

    /// <summary>
    /// "0.###" drops trailing zeros and rounds to three decimals, e.g. 12.5 shows "12.5" and 3.0
    /// shows "3".
    /// </summary>
    public string MengeBestAnzeige => MengeBest.HasValue ? MengeBest.Value.ToString(MengenFormat) : "";
    /// <summary>Bereits früher gelieferte Menge dieser Bestellposition (ohne den aktuellen LS).
    /// Nur gesetzt wenn &gt;0 — sonst leer.</summary>
    public string BereitsGeliefertAnzeige => (BereitsGeliefertMenge is > 0) ? BereitsGeliefertMenge.Value.ToString(MengenFormat) : "";
    public string MengeLsAnzeige   => MengeLs.HasValue    ? MengeLs.Value.ToString(MengenFormat)    : "";

    /// <summary>Vorlieferungs-Info für Tooltip: "12 bereits geliefert (3 frühere Lieferungen, letzte am 19.05.2026)". Leer wenn keine Vorlieferung.</summary>
    public string BereitsGeliefertTooltip
    {
      get
      {
        // A missing amount counts as zero, so no earlier delivery yields an empty tooltip.
        var menge = BereitsGeliefertMenge ?? 0;
        if (menge <= 0) return string.Empty;
        var anzahl = AnzahlVorlieferungen;
        // A missing last date shows "?" rather than dropping the clause; the format follows the
        // current culture.
        var letzte = LetzteVorlieferungAm?.ToShortDateString() ?? "?";
        // Only exactly one delivery takes the singular; zero uses the plural.
        var lsWord = anzahl == 1 ? "frühere Lieferung" : "frühere Lieferungen";
        return $"{menge.ToString(MengenFormat)} bereits geliefert ({anzahl} {lsWord}, letzte am {letzte})";
      }
    }

    /// <summary>Vom Caller gesetzt: kumulierte Menge früherer LS-Positionen mit gleicher Bestellposition.</summary>
    public double? BereitsGeliefertMenge { get; set; }

    /// <summary>Anzahl früherer Lieferungen für den Tooltip. Wird vom Caller gesetzt.</summary>
    public int AnzahlVorlieferungen { get; set; }

    /// <summary>Datum der letzten Vorlieferung. Wird vom Caller gesetzt.</summary>
    public System.DateTime? LetzteVorlieferungAm { get; set; }

    /// <summary>Rest der Bestellposition nach sämtlichen Vorlieferungen = BestMenge − BereitsGeliefertMenge.</summary>
    public double? OffenMenge => MengeBest is double b
      ? b - (BereitsGeliefertMenge ?? 0)
      : null;

    /// <summary>Vollständig mit diesem LS: BereitsGeliefert + MengeLs ≥ MengeBest.</summary>
    public bool WirdVollstaendigMitDiesemLs =>
      MengeBest is double mb && MengeLs is decimal menge &&
      (BereitsGeliefertMenge ?? 0) + (double)menge >= mb;

    /// <summary>
    /// Order-only rows are the fallback label; a row with neither position also shows "nur Best".
    /// </summary>
    public string Quelle     => UglPosition != null && BestellPosition != null ? "LS+Best"
                              : UglPosition != null ? "nur LS"
                              : "nur Best";

    /// <summary>Nur sinnvoll wenn LS-Position existiert und keine passende BestellPosition.</summary>
    public bool CanNeuanlageBestellPos =>
      UglPosition != null && BestellPosition == null;

    /// <summary>Überlieferung bestätigbar, solange die Position weder gebucht noch verknüpft
    /// noch im Baustellenlager gebucht ist. ManuellOk lässt sich zurücknehmen.</summary>
    public bool CanUeberlieferungBestaetigen =>
      UglPosition != null && BestellPosition != null &&
      Status == PositionAbgleichStatus.Ueberlieferung && !IstGebucht && !IstErVerknuepft && !BstLagerGebucht;

    /// <summary>
    /// Withdrawing a manual OK needs no order position, unlike confirming an over-delivery.
    /// </summary>
    public bool CanManuellOkZuruecknehmen =>
      UglPosition != null && Status == PositionAbgleichStatus.ManuellOk && !IstGebucht && !IstErVerknuepft && !BstLagerGebucht;

    /// <summary>Position bereits in KWP gebucht. Caller setzt.</summary>
    public bool IstGebucht { get; set; }
    /// <summary>Position in einer Eingangsrechnung verknüpft → Lieferung kann nicht mehr geändert oder verbucht werden.</summary>
    public bool IstErVerknuepft { get; set; }
    /// <summary>Kopf-Flag des Belegs: Baustellenlager gebucht.</summary>
    public bool BelegBstGebucht { get; set; }

    /// <summary>KWP-Baustellenlager gebucht: Position-Flag ODER Kopf-Flag (Beleg-weit).</summary>
    public bool BstLagerGebucht => (UglPosition?.BstLagerGebucht ?? false) || BelegBstGebucht;

    /// <summary>Korrektur möglich wenn weder in KWP gebucht, noch verknüpft, noch BstLager.</summary>
    public bool KannMengeKorrigieren   => UglPosition != null && !IstGebucht && !IstErVerknuepft && !BstLagerGebucht;

    /// <summary>Korrektur-Knopf sichtbar wenn UGL-Position existiert (egal ob Korrektur erlaubt).
    /// Disabled-State callerseitig passend zu KannMengeKorrigieren.</summary>
    public bool IstKorrekturSichtbar        => UglPosition  != null;
    /// <summary>«Eintragen»-Knopf für NurBestellung-Zeilen, solange das Beleg-Baustellenlager
    /// noch offen ist.</summary>
    public bool IstEintragenSichtbar          => UglPosition  == null && BestellPosition != null && !BelegBstGebucht;

    /// <summary>Anzeigeschlüssel (Status-Icon): 🔒 verknüpft (gesperrt),
    /// ✓ gebucht (KWP bzw. BST), — ungebucht.</summary>
    public string BuchungAnzeige
    {
      get {
        // Order matters: a link to an incoming invoice outranks any booking state, then KWP and
        // site-store booking share one mark.
        if (IstErVerknuepft) return "🔒";
        if (IstGebucht || BstLagerGebucht) return "✓";
        return "—";
      }
    }

    public string BuchungTooltip
    {
      get {
        // The invoice number is added only when the caller set one; the default is empty.
        if (IstErVerknuepft)
          return string.IsNullOrEmpty(ErRechNr)
            ? "Bereits in einer Eingangsrechnung gebucht — gesperrt"
            : "Bereits in Eingangsrechnung " + ErRechNr + " gebucht — gesperrt";
        // Booked in KWP with the site store still open tells the user how to finish the site-store
        // booking.
        if (IstGebucht) return BstLagerGebucht ? "Lieferung in KWP gebucht, Baustellenlager gebucht"
                                                : "Lieferung in KWP gebucht, Baustellenlager noch offen (über 'LS verbuchen' nachholen)";
        if (BstLagerGebucht) return "Baustellenlager gebucht";
        return "Noch nicht gebucht";
      }
    }

    /// <summary>Rechnungsnummer falls IstErVerknuepft — für Tooltip. Wird caller-seitig gesetzt.</summary>
    public string  ErRechNr  { get; set; } = string.Empty;
  }
}
