/*
 * Turns one receipt record (BelegData) into an A4-style PDF/A document with QuestPDF: a header
 * naming the document kind and number, address blocks, an optional info box, an article table, and
 * a row with a ZKComponent next to the totals. Compose lays out one page template whose header and
 * content delegate to private helpers that all read the shared Model. GetSubject maps the receipt
 * kind to a German title, which is used both in the metadata and in the header. AddressComponent
 * and TotalAmountComponent are self-contained components that receive their values through their
 * constructors.
 */
using EinkaufsMonitor.BL.Data.Types.HT;
using EinkaufsMonitor.ViewModels.Data;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Globalization;

namespace EinkaufsMonitor.BL.PDF;

public class InvoiceDocument : IDocument
{
    // Public Property to access the document
    public BelegData Model { get; }

    // Constructor
    public InvoiceDocument(BelegData model)
    {
        // QuestPDF.Settings is static, so this sets the license for the whole process every time
        // an instance is created, before the document is generated.
        QuestPDF.Settings.License = LicenseType.Community;
        this.Model = model;
    }
    public DocumentMetadata GetMetadata()
    {
        // The subject is computed once and reused for Title and Subject. For an unmatched receipt
        // kind it is empty, so the title becomes a space followed by the number.
        var docSubject = this.GetSubject();
        return new DocumentMetadata
        {
            Title = docSubject + " " + this.Model.BelegNummer,
            Author = "EinkaufsMonitor",
            Subject = docSubject,
            CreationDate = DateTime.Now,
            Language = "de-DE",
            Producer = "EinkaufsMonitor",
            Creator = "EinkaufsMonitor PDF Generator"
        };
    }

    /// <summary>
    /// The checks are separate ifs, not else-ifs, so a later match overwrites an earlier one; any
    /// kind matching none of them yields an empty string. Both Lieferavis_LS and Lieferschein_LF
    /// map to the same title.
    /// </summary>
    private string GetSubject()
    {
        var docSubject = string.Empty;
        if (this.Model.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung))
        {
            docSubject = "Rechnung";
        }
        if (this.Model.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift))
        {
            docSubject = "Gutschrift";
        }
        if (this.Model.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Lieferavis_LS) || this.Model.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Lieferschein_LF))
        {
            docSubject = "Lieferschein";
        }

        return docSubject;
    }

    /// <summary>
    /// Requests PDF/A-conformant output for every generated file.
    /// </summary>
    public DocumentSettings GetSettings() => new()
    {
        PdfA = true
    };

    /// <summary>
    /// A single page template is defined; QuestPDF flows overflowing content onto further pages and
    /// repeats header and footer on each, so the footer reads e.g. "2 / 3".
    /// </summary>
    public void Compose(IDocumentContainer container)
    {
        container
            .Page(page =>
            {
                page.Margin(50);
                page
                    .Header()
                    .Element(this.ComposeHeader);

                page
                    .Content()
                    .Element(this.ComposeContent);

                page.Footer()
                    .AlignCenter()
                    .Text(text =>
                    {
                        text.CurrentPageNumber();
                        text.Span(" / ");
                        text.TotalPages();
                    });
            });
    }

    private void ComposeHeader(IContainer container)
    {
        var subject = this.GetSubject();
        container.Row(row =>
        {
            row.RelativeItem().Column(column =>
            {
                column.Item().Text("Datenvisualisierung").FontSize(12);
                column.Item().Text(subject + " " + this.Model.BelegNummer).FontSize(14).SemiBold();
                column.Item().Text("Dieses Dokument wurde aus Belegdaten generiert.").FontSize(10);
            });

        });
    }

    private void ComposeContent(IContainer container)
    {
        // The vertical padding of 40 separates the content from header and footer; Spacing(20)
        // applies between each of the stacked blocks below.
        container.PaddingVertical(40).Column(column =>
        {
            column.Spacing(20);

            column.Item().Row(row =>
            {
                row.RelativeItem().Column(column =>
                    column.Item().Component(new AddressComponent("An", this.GetCustomerAddress())));
                // The fixed 50-point gutter sits between two relative items, which then share the
                // remaining width equally.
                row.ConstantItem(50);
                row.RelativeItem().Column(column =>
                {
                    column.Item().Component(new AddressComponent("Von", this.GetSellerAddress()));
                    // The VAT ID line is added only when the supplier has one, so the seller block
                    // varies in height.
                    if (!string.IsNullOrEmpty(this.Model.LieferantUsStId))
                        column.Item().PaddingTop(5).Text("USt-IdNr: " + this.Model.LieferantUsStId);
                });
            });

            // ComposeInfos may draw nothing, but the item and its spacing remain.
            column.Item().PaddingTop(10).Element(this.ComposeInfos);
            column.Item().Element(this.ComposeArticleTable);
            column.Item().Row(r =>
            {
                r.RelativeItem().Component(new ZKComponent(this.Model));
                r.ConstantItem(50);
                r.RelativeItem().Component(new TotalAmountComponent(this.Model.NettoGesamtBetrag, this.Model.MwStGesamtBetrag, this.Model.BruttoGesamtBetrag));
                
            });
        });
    }

    /// <summary>
    /// PLZ and Ort are joined with a space, so City is never null here; with both parts empty it is
    /// a single space.
    /// </summary>
    private Address GetCustomerAddress() => new()
    {
        CompanyName = this.Model.KundenName1,
        Street = this.Model.KundenAdresseStrasse,
        City = this.Model.KundenAdressePLZ + " " + this.Model.KundenAdresseOrt,
    };

    private Address GetSellerAddress() => new()
    {
        CompanyName = this.Model.LieferantName1,
        Street = this.Model.LieferantAdresseStrasse,
        City = this.Model.LieferantAdressePLZ + " " + this.Model.LieferantAdresseOrt,
    };

    private void ComposeArticleTable(IContainer container)
    {
        var headerStyle = TextStyle.Default.SemiBold();
        var smallFontSize = 8;

        container.Table(table =>
        {
            // step 1
            table.ColumnsDefinition(columns =>
            {
                // The position column is fixed at 35 points; the rest is split in the ratio 1 : 4
                // : 0.8 : 0.4 : 0.8 (total 7), so the description gets 4/7 of the remaining width.
                columns.ConstantColumn(35);
                columns.RelativeColumn(1);
                columns.RelativeColumn(4);
                columns.RelativeColumn(0.8f);
                columns.RelativeColumn(0.4f);
                columns.RelativeColumn(0.8f);
            });

            // step 2
            table.Header(header =>
            {
                // Unlike the other headings, "Pos." is not given headerStyle and so is not
                // semibold.
                header.Cell().Text("Pos.").FontSize(smallFontSize);
                header.Cell().Text("Artikel-Nr").FontSize(smallFontSize).Style(headerStyle);
                header.Cell().Text("Artikel-Bezeichnung").FontSize(smallFontSize).Style(headerStyle);
                header.Cell().AlignRight().Text("EP").FontSize(smallFontSize).Style(headerStyle);
                header.Cell().AlignRight().Text("#").FontSize(smallFontSize).Style(headerStyle);
                header.Cell().AlignRight().Text("Gesamt").FontSize(smallFontSize).Style(headerStyle);

                // This cell spans all six columns to draw the black rule under the headings; as
                // part of the header it repeats on every page the table continues onto.
                header.Cell().ColumnSpan(6).PaddingTop(5).BorderBottom(1).BorderColor(Colors.Black);
            });

            // step 3
            foreach (var item in this.Model.Positionen)
            {
                // "F0" with de-DE drops the fractional part by rounding, e.g. 12.6 becomes "13".
                // The six cells per item fill exactly one table row, so their order must match the
                // column definitions.
                var positionsnummerLiferant = item.PositionsNummerLieferant.ToString("F0", // Fixed: 0 dp
                                  new CultureInfo("de-DE"));

                table.Cell().Element(CellStyle).Text(positionsnummerLiferant ?? "").FontSize(smallFontSize);
                table.Cell().Element(CellStyle).Text(item.ArtikelName).FontSize(smallFontSize);
                table.Cell().Element(CellStyle).Text(item.ArtikelBeschreibung1).FontSize(smallFontSize);
                // The :C format uses the current thread culture rather than de-DE, so the currency
                // symbol and separators depend on the machine settings.
                table.Cell().Element(CellStyle).AlignRight().Text($"{item.NettoBetragEinzelpreisJePE:C}").FontSize(smallFontSize);
                // Whole quantities print without decimals and others with two, e.g. 3 becomes "3"
                // and 2.5 becomes "2.50", using the current culture's separator.
                var anzahl = item.Menge % 1 == 0  // Ganzzahl
                    ? item.Menge.ToString("F0")
                    : item.Menge.ToString("F2");
                table.Cell().Element(CellStyle).AlignRight().Text(anzahl).FontSize(smallFontSize); //#
                table.Cell().Element(CellStyle).AlignRight().Text($"{item.NettoBetragGesamt:C}").FontSize(smallFontSize);
            }
        });

        // Every body cell gets a light-grey bottom border and 5 points of vertical padding, which
        // gives each row its separator line.
        static IContainer CellStyle(IContainer container)
        {
            return container.BorderBottom(1).BorderColor(Colors.Grey.Lighten2).PaddingVertical(5);
        }
    }

    private void ComposeComments(IContainer container)
    {
        container.ShowEntire().Background(Colors.Grey.Lighten3).Padding(10).Column(column =>
        {
            column.Spacing(5);
            column.Item().Text("Comments").FontSize(14).SemiBold();
        });
    }

    private void ComposeInfos(IContainer container)
    {
        // The box is skipped when both the order text and the project number are empty, even if an
        // order number, date or customer number exist.
        if (string.IsNullOrEmpty(this.Model.KundenauftragsText) && string.IsNullOrEmpty(this.Model.ProjektNummer))
            return;

        // ShowEntire keeps the box together: if it does not fit the remaining space, QuestPDF
        // moves it to the next page instead of splitting it.
        container.ShowEntire().Background(Colors.Grey.Lighten3).Padding(10).Column(column =>
        {
            column.Spacing(20);
            column.Item().Row(row =>
            {
                row.RelativeItem().Column(c1 =>
                                    {
                                        if (!string.IsNullOrEmpty(this.Model.KundenauftragsText))
                                            c1.Item().Text("Auftragstext: " + this.Model.KundenauftragsText);

                                        if (!string.IsNullOrEmpty(this.Model.ProjektNummer))
                                            c1.Item().Text("Projekt: " + this.Model.ProjektNummer);

                                        if (!string.IsNullOrEmpty(this.Model.BestellNummer))
                                            c1.Item().Text("Bestellung: " + this.Model.BestellNummer);

                                           
                                    });

                row.ConstantItem(50);

                row.RelativeItem().Column(c2 =>
               {
                   c2.Item().Row(row =>
                   {
                       row.RelativeItem().Text("Rechnungsdatum: ").SemiBold();
                       // :d is the culture-dependent short date format.
                       row.RelativeItem().AlignRight().Text($"{this.Model.BelegDatum:d}");
                   });
                   // The customer number row appears only when one is present; the date row is
                   // always shown.
                   if (!string.IsNullOrEmpty(this.Model.KundenNummer))
                       c2.Item().Row(row =>
                       {
                           row.RelativeItem().Text("Kundennummer: ").SemiBold();
                           row.RelativeItem().AlignRight().Text(this.Model.KundenNummer);
                       });

               });

            });

        });
    }

}

/// <summary>
/// Renders a titled address block: the title, a horizontal rule, and then company, street and city
/// lines, kept on one page by ShowEntire.
/// </summary>
public class AddressComponent(string title, Address address) : IComponent
{
    /// <summary>
    /// Ziel der Adresse (lieferadresse, Rechnungsadresse, Verkäufer)
    /// </summary>
    private string Title { get; } = title;

    private Address Address { get; } = address;

    public void Compose(IContainer container)
    {
        container.ShowEntire().Column(column =>
        {
            column.Spacing(2);
            column.Item().Text(this.Title).SemiBold();
            column.Item().PaddingBottom(5).LineHorizontal(1);
            column.Item().Text(this.Address.CompanyName);
            column.Item().Text(this.Address.Street);
            // The null fallback guards callers that build an Address without a City;
            // GetCustomerAddress and GetSellerAddress always set one.
            column.Item().Text((this.Address.City ?? ""));
        });
    }
}

/// <summary>
/// Displays three given amounts as a label/value table; it adds nothing up, so the gross amount
/// shown is exactly the one passed in.
/// </summary>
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
            // step 1
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn();
                columns.RelativeColumn();
            });

            
            // Cells fill the two columns left to right, so each label/value pair forms one row;
            // Brutto is the only bold pair.
            table.Cell().Element(CellStyle).Text($"Netto:");
            table.Cell().Element(CellStyle).AlignRight().Text($"{_netto:C}");

            table.Cell().Element(CellStyle).Text($"MwSt:");
            table.Cell().Element(CellStyle).AlignRight().Text($"{_mwst:C}");

            table.Cell().Element(CellStyle).Text($"Brutto:").SemiBold();
            table.Cell().Element(CellStyle).AlignRight().Text($"{_brutto:C}").SemiBold();


        });

        static IContainer CellStyle(IContainer container)
        {
            // With a zero-width border, rows are separated only by the 1-point vertical padding.
            return container.BorderBottom(0).BorderColor(Colors.Grey.Lighten2).PaddingVertical(1);
        }
    }
}
