/*
 * A QuestPDF component that draws a two-column totals block for net, VAT and gross. Labels sit on
 * the left and amounts are right-aligned in the "C" currency format of the current culture. The
 * gross row is semibold.
 */
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EinkaufsMonitorBL.PDF;

using QuestPDF.Fluent;

public class TotalAmountComponent : IComponent
{
    private readonly decimal _netto;
    private readonly decimal _mwst;
    private readonly decimal _brutto;

    public TotalAmountComponent(decimal netto, decimal mwst, decimal brutto)
    {
        _netto = netto;
        _mwst = mwst;
        _brutto = brutto;
    }

    public void Compose(IContainer container)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn();
                columns.RelativeColumn();
            });

            // BorderBottom(0) draws no visible line, so the border color has no effect and rows
            // are separated only by 1 point of vertical padding.
            IContainer CellStyle(IContainer container) =>
                container.BorderBottom(0)
                    .BorderColor(Colors.Grey.Lighten2)
                    .PaddingVertical(1);

            table.Cell().Element(CellStyle).Text("Netto:");
            table.Cell().Element(CellStyle).AlignRight().Text($"{_netto:C}");

            table.Cell().Element(CellStyle).Text("MwSt:");
            table.Cell().Element(CellStyle).AlignRight().Text($"{_mwst:C}");

            table.Cell().Element(CellStyle).Text("Brutto:").SemiBold();
            table.Cell().Element(CellStyle).AlignRight().Text($"{_brutto:C}").SemiBold();
        });
    }
}
