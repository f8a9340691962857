/*
 * Renders the payment terms from BelegData as an 8-point column with a heading, a rule, the net
 * due date, an optional discount line and an optional direct-debit note. ShowEntire moves the
 * whole block to the next page rather than splitting it.
 */
using EinkaufsMonitorBL.Data.Types.HT;

namespace EinkaufsMonitorBL.PDF;

using QuestPDF.Fluent;
using QuestPDF.Infrastructure;


public class ZKComponent : IComponent
{
    private readonly BelegData _beleg;

    public ZKComponent(BelegData beleg)
    {
        _beleg = beleg;
    }

    public void Compose(IContainer container)
    {
        int smallFontSize = 8;

        container
            .ShowEntire()
            .Column(column =>
            {
                column.Spacing(2);

                column.Item().Text("Zahlungskonditionen").FontSize(smallFontSize).SemiBold();
                column.Item().PaddingBottom(2).LineHorizontal(1f);
                column.Item().Text($"Netto bis zum {_beleg.FaelligkeitsDatum:d}").FontSize(smallFontSize);
                // The discount line appears only when SkontoDatum1 has a value; the percentage
                // uses "F", with the culture's default number of decimals.
                if (_beleg.SkontoDatum1 != null)
                {
                    column.Item().Text(
                            $"Skonto {_beleg.SkontoProzent1.Value:F}% / {_beleg.SkontoBetrag1:C} bis zum {_beleg.SkontoDatum1.Value:d}")
                        .FontSize(smallFontSize);
                }

                // The "is true" pattern treats null the same as false, so the direct-debit note is
                // omitted.
                if (_beleg.Abbuchung is true)
                {
                    column.Item().Text("Zahlung per Lastschrifteinzug.").FontSize(smallFontSize);
                }
            });
    }
}
