/*
 * Builds a PDF/A rendering of a BelegData record with QuestPDF. Compose defines one page template
 * whose header, content and page-number footer repeat as content flows over pages. The content
 * stacks the customer and supplier addresses, an info box and the position table, and adds payment
 * terms beside the totals for invoices and credit notes only. GetSubject maps the BelegArt to a
 * German label that feeds both the PDF metadata and the visible heading, and IsRechnungsDokument
 * decides which invoice-only parts appear.
 */
using EinkaufsMonitorBL.Data.Types.HT;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Globalization;

namespace EinkaufsMonitorBL.PDF;

public class InvoiceDocument : IDocument
{
    public BelegData Model { get; }

    public InvoiceDocument(BelegData model)
    {
        // License is a process-wide QuestPDF setting that has to be set before any document is
        // generated, so it is set here before the model is stored.
        QuestPDF.Settings.License = LicenseType.Community;
        Model = model;
    }

    /// <summary>
    /// The title joins the label and the document number, e.g. "Rechnung 4711". CreationDate is the
    /// local time of generation, not the document date.
    /// </summary>
    public DocumentMetadata GetMetadata()
    {
        string belegtyp = GetSubject();

        return new DocumentMetadata
        {
            Title = belegtyp + " " + Model.BelegNummer,
            Author = "EinkaufsMonitor",
            Subject = belegtyp,
            CreationDate = DateTime.Now,
            Language = "de-DE",
            Producer = "EinkaufsMonitor",
            Creator = "EinkaufsMonitor PDF Generator"
        };
    }

    private string GetSubject()
    {
        // Both delivery-note kinds share the label Lieferschein. Any kind not listed keeps the
        // empty string, so the title and heading then show only a space and the number.
        string belegtyp = string.Empty;

        if (Model.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung)) belegtyp = "Rechnung";
        if (Model.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift)) belegtyp = "Gutschrift";
        if (Model.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Lieferavis_LS) ||
            Model.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Lieferschein_LF)) 
            belegtyp = "Lieferschein";
        if (Model.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Auftragsbestätigung_AB)) belegtyp = "Bestellbestätigung";

        return belegtyp;
    }

    /// <summary>
    /// Only invoices and credit notes count as billing documents; only they get the payment-terms
    /// and totals row and the label Rechnungsdatum.
    /// </summary>
    private bool IsRechnungsDokument()
    {
        return Model.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung) ||
            Model.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift);
    }
    /// <summary>
    /// PdfA makes QuestPDF produce a PDF/A archival document.
    /// </summary>
    public DocumentSettings GetSettings() => new DocumentSettings
    {
        PdfA = true
    };

    public void Compose(IDocumentContainer container)
    {
        container.Page(page =>
        {
            page.Margin(50);

            page.Header().Element(ComposeHeader);
            page.Content().Element(ComposeContent);

            // For page 2 of 5 the footer reads "2 / 5".
            page.Footer().AlignCenter().Text(x =>
            {
                x.CurrentPageNumber();
                x.Span(" / ");
                x.TotalPages();
            });
        });
    }

    void ComposeHeader(IContainer container)
    {
        string belegText = GetSubject();
        container.Row(row =>
        {
            row.RelativeItem().Column(column =>
            {
                column.Item().Text($"Datenvisualisierung").FontSize(12);
                column.Item().Text(belegText + " " + Model.BelegNummer).FontSize(14).SemiBold();
                column.Item().Text("Dieses Dokument wurde aus Belegdaten generiert.").FontSize(10);
            });
        });
    }

    void ComposeContent(IContainer container)
    {
        container.PaddingVertical(40).Column(column =>
        {
            column.Spacing(20);

            //Adresse Kunde und Lieferant
            column.Item().Row(row =>
            {
                row.RelativeItem()
                .Column(column =>
                {
                    column.Item().Component(new AddressComponent("An", GetCustomerAddress()));
                });

                // The fixed 50-point gap separates the two address columns, which share the
                // remaining width equally.
                row.ConstantItem(50);

                row.RelativeItem().Column(column =>
                {
                    column.Item().Component(new AddressComponent("Von", GetSellerAddress()));
                    // The supplier's VAT ID line is added only when one is set.
                    if (!string.IsNullOrEmpty(Model.LieferantUsStId))
                        column.Item().PaddingTop(5).Text("USt-IdNr: " + Model.LieferantUsStId);
                });

            });

            //ID/Datum Rechnung
            column.Item().PaddingTop(10).Element(ComposeInfos);

            column.Item().Element(ComposeArticleTable);

            //Zahlungskondition und Gesamtsummen
            if (IsRechnungsDokument())
            {
                column.Item().Row(row =>
                {
                    row.RelativeItem().Component(new ZKComponent(Model));
                    row.ConstantItem(50);
                    row.RelativeItem().Component(new TotalAmountComponent(Model.NettoGesamtBetrag, Model.MwStGesamtBetrag, Model.BruttoGesamtBetrag));
                });
            }
        });
    }

    /// <summary>
    /// City joins postal code and town with a space. Null parts concatenate as empty strings, so
    /// the result is never null and is at worst a single space.
    /// </summary>
    private Address GetCustomerAddress()
    {
        return new Address
        {
            CompanyName = Model.KundenName1,
            Street = Model.KundenAdresseStrasse,
            City = Model.KundenAdressePLZ + " " + Model.KundenAdresseOrt
        };
    }


    /// <summary>
    /// Mirrors GetCustomerAddress, using the supplier fields instead.
    /// </summary>
    private Address GetSellerAddress()
    {
        return new Address
        {
            CompanyName = Model.LieferantName1,
            Street = Model.LieferantAdresseStrasse,
            City = Model.LieferantAdressePLZ + " " + Model.LieferantAdresseOrt
        };
    }

    void ComposeArticleTable(IContainer container)
    {
        TextStyle headerStyle = TextStyle.Default.SemiBold();
        int smallFontSize = 8;

        container.Table(table =>
        {
            // The position column is fixed at 35 points, and the rest is split by the weights 1 :
            // 4 : 0.8 : 0.4 : 0.8. With a total weight of 7, the description gets 4/7 of the
            // remaining width and the quantity 0.4/7.
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(35);
                columns.RelativeColumn();
                columns.RelativeColumn(4);
                columns.RelativeColumn(0.8f);
                columns.RelativeColumn(0.4f);
                columns.RelativeColumn(0.8f);
            });

            table.Header(header =>
            {
                header.Cell().Text("Pos.").FontSize(smallFontSize);
                header.Cell().Text("Artikel-Nr").FontSize(smallFontSize).Style(headerStyle);
                header.Cell().Text("Artikel-Bezeichnung").FontSize(smallFontSize).Style(headerStyle);
                header.Cell().AlignRight().Text("EP").FontSize(smallFontSize).Style(headerStyle);
                header.Cell().AlignRight().Text("#").FontSize(smallFontSize).Style(headerStyle);
                header.Cell().AlignRight().Text("Gesamt").FontSize(smallFontSize).Style(headerStyle);

                // A seventh header cell spanning all six columns forms its own row with only a
                // bottom border, which draws the rule under the header labels.
                header.Cell().ColumnSpan(6).PaddingTop(5).BorderBottom(1).BorderColor(Colors.Black);
            });


            // Rows are sorted by supplier position number. At equal numbers, the key 0 for
            // articles and 1 for surcharges puts article 10 before surcharge 10, and both before
            // position 20.
            foreach (var item in Model.Positionen.OrderBy(p => p.PositionsNummerLieferant).ThenBy(p => p.PositionsArt == PositionsArt.Zuschlag ? 1 : 0))
            {
                // F0 prints the position number without decimals, e.g. 10 rather than 10.00.
                string pos = item.PositionsNummerLieferant.ToString("F0", new CultureInfo("de-DE"));

                // Surcharge rows fill the six cells with a fixed label, the type and name, the
                // daily surcharge price and the total, leaving the quantity blank. Each branch
                // emits exactly six cells, one per column, so every row starts in the first
                // column.
                if (item.PositionsArt == PositionsArt.Zuschlag)
                {
                    //Zuschlagsposition
                    table.Cell().Element(CellStyle).Text(pos ?? "").FontSize(smallFontSize);
                    table.Cell().Element(CellStyle).Text("Zuschlag").FontSize(smallFontSize);
                    table.Cell().Element(CellStyle).Text(item.Zuschlagstyp + "; " + item.Zuschlagbezeichnung).FontSize(smallFontSize);
                    // The :C format writes amounts in the current culture's currency format.
                    table.Cell().Element(CellStyle).AlignRight().Text($"{item.ZuschlagTagespreis:C}").FontSize(smallFontSize);
                    table.Cell().Element(CellStyle).Text(string.Empty).FontSize(smallFontSize);
                    table.Cell().Element(CellStyle).AlignRight().Text($"{item.NettoBetragGesamt:C}").FontSize(smallFontSize);
                }
                else
                {
                    //Artikelposition
                    table.Cell().Element(CellStyle).Text(pos ?? "").FontSize(smallFontSize);
                    table.Cell().Element(CellStyle).Text(item.ArtikelName).FontSize(smallFontSize);
                    table.Cell().Element(CellStyle).Text(item.ArtikelBeschreibung1).FontSize(smallFontSize);
                    table.Cell().Element(CellStyle).AlignRight().Text($"{item.NettoBetragEinzelpreisJePE:C}").FontSize(smallFontSize);
                    // Whole quantities print without decimals and others with two, so 3 gives "3"
                    // and 2.5 gives "2.50".
                    var menge = item.Menge % 1 == 0 ? item.Menge.ToString("F0") : item.Menge.ToString("F2");
                    table.Cell().Element(CellStyle).AlignRight().Text(menge).FontSize(smallFontSize);
                    table.Cell().Element(CellStyle).AlignRight().Text($"{item.NettoBetragGesamt:C}").FontSize(smallFontSize);
                }
            }

            // Every body cell shares this style: a light grey bottom rule and 5 points of vertical
            // padding.
            static IContainer CellStyle(IContainer container) => container.BorderBottom(1).BorderColor(Colors.Grey.Lighten2).PaddingVertical(5);

        });
    }

    /// <summary>
    /// Draws a light grey panel holding only a "Comments" heading, kept whole on one page.
    /// </summary>
    void ComposeComments(IContainer container)
    {
        container
        .ShowEntire()
        .Background(Colors.Grey.Lighten3)
        .Padding(10)
        .Column(column =>
        {
            column.Spacing(5);
            column.Item().Text("Comments").FontSize(14).SemiBold();
        });
    }

    void ComposeInfos(IContainer container)
    {
        // Returns without drawing anything when both the order text and the project number are
        // empty. In that case the order number, date and customer number are not shown either.
        if (string.IsNullOrEmpty(Model.KundenauftragsText) && string.IsNullOrEmpty(Model.ProjektNummer))
            return;

        container.ShowEntire().Background(Colors.Grey.Lighten3)
        .Padding(10).Column(column =>
        {
            column.Spacing(20);

            column.Item().Row(row =>
            {

                row.RelativeItem().Column(c1 =>
                {
                    if (!string.IsNullOrEmpty(Model.KundenauftragsText))
                        c1.Item().Text("Auftragstext: " + Model.KundenauftragsText);
                    if (!string.IsNullOrEmpty(Model.ProjektNummer))
                        c1.Item().Text("Projekt: " + Model.ProjektNummer);
                    if (!string.IsNullOrEmpty(Model.BestellNummer))
                        c1.Item().Text("Bestellung: " + Model.BestellNummer);

                });

                row.ConstantItem(50);

                row.RelativeItem().Column(c2 =>
                {
                    c2.Item().Row(row =>
                    {
                        // The date label switches to Rechnungsdatum for billing documents. The
                        // date uses the current culture's short date pattern.
                        row.RelativeItem().Text(IsRechnungsDokument() ? "Rechnungsdatum: " : "Belegdatum: ").SemiBold();
                        row.RelativeItem().AlignRight().Text($"{Model.BelegDatum:d}");
                    });

                    // The customer-number row is added only when a number is set.
                    if (!string.IsNullOrEmpty(Model.KundenNummer))
                    {
                        c2.Item().Row(row =>
                        {
                            row.RelativeItem().Text("Kundennummer: ").SemiBold();
                            row.RelativeItem().AlignRight().Text(Model.KundenNummer);
                        });
                    }
                });
            });
        });
    }
}
