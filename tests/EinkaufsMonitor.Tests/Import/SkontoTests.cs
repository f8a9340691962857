/*
 * Checks how the payment terms of an e-invoice become up to two Skonto entries, a due date and
 * coded hints. The first test runs a whole invoice descriptor through FromZugferd.Get. The others
 * pass Zahlungsbedingung records straight to SkontoMapper.From through the Skonto helper, with a
 * fixed document date and 119.00 gross.
 */
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.HT.Skonto;
using s2industries.ZUGFeRD;

namespace EinkaufsMonitor.Tests.Import;

/// <summary>
/// Skonto and due date from the payment terms of an e-invoice (FromZugferd → SkontoMapper,
/// FreeTextReader, KositTagReader, SkontoCalculator, FaelligkeitsMapper), for 119.00 gross dated 2025-03-04.
/// </summary>
public class SkontoTests
{
    private static readonly DateTime Belegdatum = new(2025, 3, 4);

    /// <summary>
    /// The third value is the amount actually paid, so a test can compare it against gross minus
    /// Skonto.
    /// </summary>
    private static SkontoResult Skonto(decimal? zahlbetrag, params Zahlungsbedingung[] bedingungen) =>
        SkontoMapper.From(bedingungen, new SkontoBeleg(Belegdatum, 119.00m, zahlbetrag));

    /// <summary>
    /// Returns code and field pairs, so one assertion checks which fields a hint code was raised
    /// on.
    /// </summary>
    private static IEnumerable<(string Code, string Feld)> Hinweise(SkontoResult result, string code) =>
        result.Hinweise.Where(h => h.Code == code).Select(h => (h.Code, h.Feld));

    [Fact]
    public void Payment_terms_text_gives_Skonto_1_and_2_with_dates_and_amounts_and_the_net_due_date()
    {
        var rechnung = new InvoiceDescriptor
        {
            InvoiceNo = "R-7", InvoiceDate = Belegdatum, GrandTotalAmount = 119.00m, TaxBasisAmount = 100.00m,
            PaymentTerms = { new PaymentTerms { Description = "Bei Zahlung bis 21.03.2025 1 % Skonto, bis 14.03.2025 2 % Skonto, 30 Tage netto" } }
        };

        var beleg = FromZugferd.Get(rechnung, null);

        // The earlier deadline with the higher rate becomes Skonto 1 although the text names it
        // second: 2 % of 119.00 is 2.38, and the base is the gross total.
        Assert.Equal((2m, 2.38m, new DateTime(2025, 3, 14), 119.00m), (beleg.SkontoProzent1, beleg.SkontoBetrag1, beleg.SkontoDatum1, beleg.SkontoBasis));
        // 1 % of 119.00 gives 1.19 for the later deadline.
        Assert.Equal((1m, 1.19m, new DateTime(2025, 3, 21)), (beleg.SkontoProzent2, beleg.SkontoBetrag2, beleg.SkontoDatum2));
        // The due date is the document date plus the 30 net days.
        Assert.Equal(new DateTime(2025, 4, 3), beleg.FaelligkeitsDatum);
    }

    [Fact]
    public void Contradicting_terms_keep_the_structured_rate_and_are_reported()
    {
        // The text says 3 % but the structured rate is 2 %. The paid amount 116.62 is 119.00 minus
        // 2.38, so the discount counts as already deducted.
        var result = Skonto(116.62m,
            new Zahlungsbedingung("3 % Skonto bis 14.03.2025", Prozent: 2m, FaelligkeitsDatum: new DateTime(2025, 3, 14)),
            new Zahlungsbedingung("Skonto", Prozent: 1m, Betrag: 5.00m, FaelligkeitsDatum: new DateTime(2025, 3, 21)));

        Assert.Equal((2m, 2.38m), (result.Skonto1.Prozent, result.Skonto1.Betrag));
        // The given amount 5.00 is kept with the structured 1 %, so the base is 5.00 / 0.01 =
        // 500.00 rather than the gross.
        Assert.Equal((1m, 5.00m, 500.00m), (result.Skonto2.Prozent, result.Skonto2.Betrag, result.Skonto2.Basis));
        Assert.Equal(new[] { ("SKONTO_WIDERSPRUECHLICH", "Skonto1"), ("SKONTO_WIDERSPRUECHLICH", "Skonto2") },
            Hinweise(result, "SKONTO_WIDERSPRUECHLICH"));
        Assert.Equal(new[] { ("SKONTO_BEREITS_ABGEZOGEN", "Skonto1") }, Hinweise(result, "SKONTO_BEREITS_ABGEZOGEN"));
    }

    [Fact]
    public void Unreadable_terms_give_no_Skonto_but_a_hint()
    {
        // Only the second term yields a Skonto. The first and third are reported as incomplete by
        // their index, and the Skonto found is flagged as having no deadline.
        var result = Skonto(null,
            new Zahlungsbedingung("#SKONTO#TAGE=vierzehn#PROZENT=2.00#"),
            new Zahlungsbedingung("3 % Skonto innerhalb 10 Werktagen"),
            new Zahlungsbedingung(Prozent: 150m, FaelligkeitsDatum: new DateTime(2025, 3, 14)));

        // Exactly one of the two slots must be filled, whichever it is: 3 % of 119.00 is 3.57,
        // with no date.
        var skonto = Assert.Single(new[] { result.Skonto1, result.Skonto2 }, s => s != null);
        Assert.Equal((3m, 3.57m, (DateTime?)null), (skonto.Prozent, skonto.Betrag, skonto.Datum));
        Assert.Equal(new[] { ("SKONTO_OHNE_FRIST", "Skonto1") }, Hinweise(result, "SKONTO_OHNE_FRIST"));
        // Sorted so the check does not depend on the order in which hints are raised.
        Assert.Equal(new[] { "Skonto1", "Zahlungsbedingung[0]", "Zahlungsbedingung[2]" },
            Hinweise(result, "SKONTO_UNVOLLSTAENDIG").Select(h => h.Feld).Order());
    }
}
