/*
 * Drives the file import of e-invoices on an ImportWorld. Each invoice is written as XML text: the
 * CII built by Rechnung with replaceable fields, UBL, or ZUGFeRD 1.0. It may be wrapped into a PDF
 * by the program's own ZUGFeRD writer, is dropped into the inbox and imported by a new
 * ImportFileService, and the stored Beleg is then read back through Stored. The supplier comes
 * from a wholesaler saved with GrosshaendlerAbc or from address and terms rows inserted into the
 * KWP database, sometimes only after a first import. The assertions cover header fields,
 * positions, payment terms, the stored files, where the source file goes, and the analysis that
 * finds project and order numbers in free text.
 */
using System.Text;
using System.Text.RegularExpressions;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Import;
using EinkaufsMonitorBL.PDF;
using EinkaufsMonitorBL.ZugFerd;
using QuestPDF.Fluent;
using s2industries.ZUGFeRD;

namespace EinkaufsMonitor.Tests.Import;

/// <summary>
/// The Datei-Import of e-invoices (XRechnung XML, ZUGFeRD PDF, plain PDF) with the visualisation PDF and the
/// Kostenträger analysis, and the supplier assigned later. One class: the supplier list of
/// LieferantenService is a static cache.
/// </summary>
public class ERechnungJobTests : IDisposable
{
    private readonly ImportWorld _w = new();

    public void Dispose() => _w.Dispose();

    /// <summary>A CII invoice (ZUGFeRD 2.x / XRechnung) of 100.00 net, 119.00 gross, dated 2025-03-04.</summary>
    private static string Rechnung(string nummer = "R-2025-001", string ustId = "DE123456789", string steuerNr = "", string bestellung = "B25-0042",
        string projekt = "Baustelle Nord P25-0815", string lieferschein = "",
        string zahlungsbedingung = "#SKONTO#TAGE=14#PROZENT=2.00#\n#SKONTO#TAGE=7#PROZENT=3.00#\n") => $"""
        <?xml version="1.0" encoding="UTF-8"?>
        <rsm:CrossIndustryInvoice xmlns:rsm="urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100" xmlns:ram="urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100" xmlns:udt="urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100">
          <rsm:ExchangedDocument>
            <ram:ID>{nummer}</ram:ID>
            <ram:TypeCode>380</ram:TypeCode>
            <ram:IssueDateTime><udt:DateTimeString format="102">20250304</udt:DateTimeString></ram:IssueDateTime>
          </rsm:ExchangedDocument>
          <rsm:SupplyChainTradeTransaction>
            <ram:IncludedSupplyChainTradeLineItem>
              <ram:AssociatedDocumentLineDocument><ram:LineID>1</ram:LineID></ram:AssociatedDocumentLineDocument>
              <ram:SpecifiedTradeProduct><ram:SellerAssignedID>NYM-315</ram:SellerAssignedID><ram:Name>Mantelleitung NYM-J 3x1,5</ram:Name></ram:SpecifiedTradeProduct>
              <ram:SpecifiedLineTradeAgreement><ram:NetPriceProductTradePrice><ram:ChargeAmount>0.50</ram:ChargeAmount></ram:NetPriceProductTradePrice></ram:SpecifiedLineTradeAgreement>
              <ram:SpecifiedLineTradeDelivery><ram:BilledQuantity unitCode="MTR">200</ram:BilledQuantity></ram:SpecifiedLineTradeDelivery>
              <ram:SpecifiedLineTradeSettlement>
                <ram:ApplicableTradeTax><ram:RateApplicablePercent>19</ram:RateApplicablePercent></ram:ApplicableTradeTax>
                <ram:SpecifiedTradeSettlementLineMonetarySummation><ram:LineTotalAmount>100.00</ram:LineTotalAmount></ram:SpecifiedTradeSettlementLineMonetarySummation>
              </ram:SpecifiedLineTradeSettlement>
            </ram:IncludedSupplyChainTradeLineItem>
            <ram:ApplicableHeaderTradeAgreement>
              <ram:BuyerReference>{projekt}</ram:BuyerReference>
              <ram:SellerTradeParty>
                <ram:Name>ABC Elektrogroßhandel</ram:Name>
                <ram:PostalTradeAddress><ram:PostcodeCode>54321</ram:PostcodeCode><ram:LineOne>Industriestr. 5</ram:LineOne><ram:CityName>Handelstadt</ram:CityName></ram:PostalTradeAddress>
                <ram:SpecifiedTaxRegistration><ram:ID schemeID="FC">{steuerNr}</ram:ID></ram:SpecifiedTaxRegistration>
                <ram:SpecifiedTaxRegistration><ram:ID schemeID="VA">{ustId}</ram:ID></ram:SpecifiedTaxRegistration>
              </ram:SellerTradeParty>
              <ram:BuyerTradeParty>
                <ram:ID>4711</ram:ID>
                <ram:Name>Elektro Muster GmbH</ram:Name>
                <ram:PostalTradeAddress><ram:PostcodeCode>12345</ram:PostcodeCode><ram:LineOne>Hauptstr. 1</ram:LineOne><ram:CityName>Musterstadt</ram:CityName></ram:PostalTradeAddress>
              </ram:BuyerTradeParty>
              <ram:BuyerOrderReferencedDocument><ram:IssuerAssignedID>{bestellung}</ram:IssuerAssignedID></ram:BuyerOrderReferencedDocument>
            </ram:ApplicableHeaderTradeAgreement>
            <ram:ApplicableHeaderTradeDelivery><ram:DeliveryNoteReferencedDocument><ram:IssuerAssignedID>{lieferschein}</ram:IssuerAssignedID></ram:DeliveryNoteReferencedDocument></ram:ApplicableHeaderTradeDelivery>
            <ram:ApplicableHeaderTradeSettlement>
              <ram:InvoiceCurrencyCode>EUR</ram:InvoiceCurrencyCode>
              <ram:SpecifiedTradePaymentTerms>
                <ram:Description>{zahlungsbedingung}</ram:Description>
                <ram:DueDateDateTime><udt:DateTimeString format="102">20250403</udt:DateTimeString></ram:DueDateDateTime>
              </ram:SpecifiedTradePaymentTerms>
              <ram:SpecifiedTradeSettlementHeaderMonetarySummation>
                <ram:LineTotalAmount>100.00</ram:LineTotalAmount>
                <ram:TaxBasisTotalAmount>100.00</ram:TaxBasisTotalAmount>
                <ram:TaxTotalAmount currencyID="EUR">19.00</ram:TaxTotalAmount>
                <ram:GrandTotalAmount>119.00</ram:GrandTotalAmount>
                <ram:DuePayableAmount>119.00</ram:DuePayableAmount>
              </ram:SpecifiedTradeSettlementHeaderMonetarySummation>
            </ram:ApplicableHeaderTradeSettlement>
          </rsm:SupplyChainTradeTransaction>
        </rsm:CrossIndustryInvoice>
        """;

    /// <summary>
    /// The wholesaler the default invoice names. Customer number 4711 is the invoice's buyer ID,
    /// and 70001 reappears as the Beleg's LieferantenNummer. Its VAT ID carries spaces, while the
    /// invoice's has none.
    /// </summary>
    private void GrosshaendlerAbc() => _w.Ghs.SaveGh(new Grosshaendler
    {
        Aktiv = true, AdrKuerzel = "ABC", KatalogName = "ABCKAT", Info = "ABC Elektrogroßhandel",
        KundenNrHW = "4711", LieferantenNrGH = "70001", UsStId = "DE 123 456 789"
    });

    /// <summary>A ZUGFeRD PDF made by the program's own writer: the visualisation of the invoice with its XML attached.</summary>
    private static byte[] ZugferdPdf(string xml)
    {
        var bytes = Encoding.UTF8.GetBytes(xml);
        // Each reader gets its own MemoryStream over the same bytes, so parsing the invoice does
        // not move the position of the stream that gets attached.
        var beleg = FromZugferd.Get(InvoiceDescriptor.Load(new MemoryStream(bytes)), null);
        // The writer draws the Beleg and embeds the XML under the name factur-x.xml. The stream it
        // returns is a MemoryStream here, hence the cast below.
        using var pdf = PdfFromBeleg.CreatePdfFromBeleg(beleg, new MemoryStream(bytes), "factur-x.xml");
        return ((MemoryStream)pdf).ToArray();
    }

    /// <summary>
    /// Expectations for the default Rechnung(): one line of 200 × 0.50 = 100.00 net; 19 % tax gives
    /// 19.00 and a gross of 119.00.
    /// </summary>
    private static void AssertRechnungR2025001(Beleg beleg)
    {
        // Type code 380 is stored as RNG. Short name, catalogue and supplier number come from the
        // saved wholesaler, since the XML has none of them.
        Assert.Equal(("RNG", "ABC", "ABCKAT", "70001"), (beleg.BelegArt, beleg.LieferantAdressKuerzel, beleg.LieferantKatalogName, beleg.LieferantenNummer));
        Assert.Equal(new DateTime(2025, 3, 4), beleg.BelegDatum);
        Assert.Equal((100.00m, 19.00m, 119.00m), (beleg.NettoGesamtBetrag, beleg.MwStGesamtBetrag, beleg.BruttoGesamtBetrag));
        // The VAT ID is the invoice's unspaced form, not the wholesaler's spaced one.
        Assert.Equal(("ABC Elektrogroßhandel", "Industriestr. 5", "DE123456789"), (beleg.LieferantName1, beleg.LieferantAdresseStrasse, beleg.LieferantUsStId));
        var position = Assert.Single(beleg.Positionen);
        Assert.Equal(("NYM-315", 200m, 0.50m, 100.00m, 19m), (position.ArtikelNummerLieferant, position.Menge, position.NettoBetragEinzelpreisJePE, position.NettoBetragGesamt, position.MwStProzent));
        Assert.Equal(new DateTime(2025, 4, 3), beleg.FaelligkeitsDatum);
        // The terms text lists 14 days at 2 % first and 7 days at 3 % second, yet Skonto 1 is the
        // 7-day term. Skonto 1 is 3 % of the gross 119.00 = 3.57, seven days after the issue date;
        // Skonto 2 is 2 % = 2.38, fourteen days after. The discount is thus taken on the gross,
        // and the terms are reordered.
        Assert.Equal((3.00m, 3.57m, new DateTime(2025, 3, 11)), (beleg.SkontoProzent1, beleg.SkontoBetrag1, beleg.SkontoDatum1));
        Assert.Equal((2.00m, 2.38m, new DateTime(2025, 3, 18)), (beleg.SkontoProzent2, beleg.SkontoBetrag2, beleg.SkontoDatum2));
    }

    [Fact]
    public void An_XRechnung_becomes_a_Beleg_with_its_visualisation_PDF_carrying_the_XML()
    {
        GrosshaendlerAbc();
        var xml = Rechnung();
        // Drop writes the file into the inbox and returns its path, which is checked at the end to
        // be gone.
        var inboxFile = _w.Drop("R-2025-001.xml", xml);

        _w.NewImportFileService().ImportFiles();

        var beleg = _w.Stored(b => b.BelegNummer == "R-2025-001");
        AssertRechnungR2025001(beleg);
        Assert.Equal(1, beleg.EingangStatus);
        // Both stored names get .pdf appended. The original keeps its own name, while the new one
        // is built from the number, _GH_ and the wholesaler's short name.
        Assert.Equal(("R-2025-001.xml.pdf", "R-2025-001_GH_ABC.pdf.pdf"), (beleg.DateiNameOriginal, beleg.DateiNameNeu));
        // An XML invoice is stored as its visualisation PDF, typed XRechnung_PDF, and the XML read
        // back from it must equal the input text unchanged.
        var pdf = Assert.Single(beleg.Dateien, d => d.DateiTyp == "XRechnung_PDF").DateiDaten;
        Assert.Equal(xml, new StreamReader(PDFtoXML.GetXmlStreamFromByteArray(pdf)).ReadToEnd());
        // PdfSharp opens the bytes in import mode only to read the document info, whose title is
        // Rechnung followed by the invoice number.
        var dokument = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(pdf), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
        Assert.Equal("Rechnung R-2025-001", dokument.Info.Title);
        Assert.False(File.Exists(inboxFile));
        // The source XML leaves the inbox and is archived under Archiv in the data folder. The
        // search is recursive, so the subfolder layout is not fixed here.
        Assert.Single(Directory.GetFiles(Path.Combine(_w.DatenDir, "Archiv"), "R-2025-001.xml", SearchOption.AllDirectories));
    }

    [Fact]
    public void A_ZUGFeRD_PDF_becomes_a_Beleg_and_a_PDF_without_invoice_data_goes_to_Erfassung()
    {
        GrosshaendlerAbc();
        var zugferd = ZugferdPdf(Rechnung());
        // A PDF drawn by QuestPDF from a nearly empty Beleg, with no invoice XML attached.
        var ohneDaten = new InvoiceDocument(new BelegData(new Beleg { BelegNummer = "Scan 7", Positionen = new() })).GeneratePdf();
        _w.Drop("R-2025-001.pdf", zugferd);
        _w.Drop("scan7.pdf", ohneDaten);

        _w.NewImportFileService().ImportFiles();

        var beleg = _w.Stored(b => true);
        AssertRechnungR2025001(beleg);
        var datei = Assert.Single(beleg.Dateien);
        Assert.Equal("ZUGFeRD", datei.DateiTyp);
        // Unlike an XML invoice, a ZUGFeRD PDF is stored byte for byte as dropped, typed ZUGFeRD.
        Assert.Equal(zugferd, datei.DateiDaten);
        // The PDF without invoice data is moved unchanged to the Erfassung folder under the data
        // folder, and the inbox ends empty.
        Assert.Equal(ohneDaten, File.ReadAllBytes(Path.Combine(_w.DatenDir, "Erfassung", "scan7.pdf")));
        Assert.Empty(Directory.GetFiles(_w.Inbox));
    }

    [Fact]
    public void A_ZUGFeRD_invoice_without_payment_terms_takes_those_of_the_KWP_supplier()
    {
        // No wholesaler is saved, so the supplier is the KWP address. Its row carries the
        // invoice's VAT ID and points through ZahlungsKondition 3 at the terms row below. Short
        // name and supplier number come from AdrNrGes and DebitKreditNr.
        _w.Kwp.Insertable(new adrAdressen { AdrNrGes = "ABC", AdressArt = 1, Name = "ABC Handel", DebitKreditNr = 70001, UmsatzSteuerID = "DE123456789", ZahlungsKondition = 3 }).ExecuteCommand();
        _w.Kwp.Insertable(new adrKonditionen { KonditionsNr = 3, Skonto = 2, SkontoTage = 10, NettoTage = 25, SkontoArt = 1 }).ExecuteCommand();
        // Singleline lets .* span lines, so the whole payment terms block, due date included, is
        // removed and the invoice sets no terms of its own.
        var ohneBedingungen = Regex.Replace(Rechnung(), "<ram:SpecifiedTradePaymentTerms>.*</ram:SpecifiedTradePaymentTerms>", "", RegexOptions.Singleline);
        _w.Drop("R-2025-001.pdf", ZugferdPdf(ohneBedingungen));

        _w.NewImportFileService().ImportFiles();

        var beleg = _w.Stored(b => true);
        Assert.Equal(("ABC", "70001"), (beleg.LieferantAdressKuerzel, beleg.LieferantenNummer));
        // Both dates come from the KWP terms: the due date lies 25 net days and the discount date
        // 10 days after the same day, which puts them 15 days apart. The discount is 2 % of a
        // SkontoBasis of the gross 119.00, giving 2.38.
        Assert.Equal(new DateTime(2025, 3, 25), beleg.FaelligkeitsDatum);
        Assert.Equal((2m, 119.00m, 2.38m, new DateTime(2025, 3, 10)), (beleg.SkontoProzent1, beleg.SkontoBasis, beleg.SkontoBetrag1, beleg.SkontoDatum1));
    }

    [Fact]
    public void The_import_assigns_the_KWP_project_and_order_that_the_invoice_or_its_delivery_note_names()
    {
        GrosshaendlerAbc();
        _w.Kwp.Insertable(new Projekt { ProjNr = "P25-0815" }).ExecuteCommand();
        // Two orders under project P25-0815; the second is reachable only through the delivery
        // note below.
        _w.Kwp.Insertable(new Bestellung { BestellNr = "B25-0042", VorgangsNr = "P25-0815" }).ExecuteCommand();
        _w.Kwp.Insertable(new Bestellung { BestellNr = "B25-0043", VorgangsNr = "P25-0815" }).ExecuteCommand();
        // A stored delivery note from ABC, numbered V-1001, that carries order B25-0043.
        _w.Belege.SaveBelegToDB(new Beleg { BelegArt = "LF", VorgangsNummer = "V-1001", LieferantAdressKuerzel = "ABC", BestellNummer = "B25-0043" });
        // R-1 names its project loosely in the buyer reference, in lower case and spaced, and
        // carries order B25-0042.
        _w.Drop("R-1.xml", Rechnung(nummer: "R-1", projekt: "Baustelle Nord p 25 0815"));
        // R-2 names no project number and no order, only delivery note V-1001.
        _w.Drop("R-2.pdf", ZugferdPdf(Rechnung(nummer: "R-2", projekt: "Baustelle Nord", bestellung: "", lieferschein: "V-1001")));

        _w.NewImportFileService().ImportFiles();

        var mitNummern = _w.Stored(b => b.BelegNummer == "R-1");
        // p 25 0815 is normalised to P25-0815, and the order is the invoice's own.
        Assert.Equal(("P25-0815", "B25-0042"), (mitNummern.ProjektNummer, mitNummern.BestellNummer));
        var ausLieferschein = _w.Stored(b => b.BelegNummer == "R-2");
        // The order comes from the delivery note. The project P25-0815, which R-2's text does not
        // contain, is the one that order belongs to.
        Assert.Equal(("P25-0815", "B25-0043"), (ausLieferschein.ProjektNummer, ausLieferschein.BestellNummer));
    }

    [Fact]
    public void An_invoice_without_a_known_supplier_gets_the_KWP_supplier_with_its_VAT_ID_later_not_its_tax_number()
    {
        // Neither a wholesaler nor a KWP address exists yet. The invoice carries a spaced VAT ID
        // and also a tax number.
        _w.Drop("R-2025-009.xml", Rechnung(nummer: "R-2025-009", ustId: "DE 999 888 777", steuerNr: "123/456/78901"));
        _w.NewImportFileService().ImportFiles();
        var ohneLieferant = _w.Stored(b => true);
        // The invoice is imported without a supplier: the short name is empty and the VAT ID is
        // kept as written, spaces included.
        Assert.Equal(("", "DE 999 888 777"), (ohneLieferant.LieferantAdressKuerzel, ohneLieferant.LieferantUsStId));
        // The KWP address added afterwards has the VAT ID in lower case without spaces, and no tax
        // number.
        _w.Kwp.Insertable(new adrAdressen { AdrNrGes = "XYZ", AdressArt = 1, Name = "XYZ Handel", DebitKreditNr = 70099, UmsatzSteuerID = "de999888777" }).ExecuteCommand();

        // Matching DE 999 888 777 to de999888777 shows that the comparison ignores spaces and
        // case.
        _w.NewImportFileService().AssignRechnungWithoutLieferant();

        var beleg = _w.Stored(b => true);
        Assert.Equal(("XYZ", "70099"), (beleg.LieferantAdressKuerzel, beleg.LieferantenNummer));
        // The reassigned Beleg keeps its position.
        Assert.Single(beleg.Positionen);
    }

    [Fact]
    public void An_XRechnung_of_a_seller_not_yet_known_received_twice_is_stored_once()
    {
        var xml = Rechnung(nummer: "R-2025-009", ustId: "DE999888777");
        _w.Drop("R-2025-009.xml", xml);
        _w.NewImportFileService().ImportFiles();
        // The same XML is dropped again after the first import, while the seller is still unknown
        // to both the wholesalers and KWP.
        var inboxFile = _w.Drop("R-2025-009.xml", xml);

        _w.NewImportFileService().ImportFiles();

        // There is still one Beleg, still without a supplier, and the second copy does not stay in
        // the inbox.
        Assert.Equal("", Assert.Single(_w.Belege.GetAllBelege()).LieferantAdressKuerzel);
        Assert.False(File.Exists(inboxFile));
    }

    [Fact]
    public void The_positions_of_a_credit_note_with_a_line_discount_add_up_to_its_net_total()
    {
        GrosshaendlerAbc();
        // Type code 381 makes the invoice a credit note. A line allowance (ChargeIndicator false)
        // of 5.00 is inserted before the line summation, whose total stays 100.00.
        var gutschrift = Rechnung(nummer: "G-2025-004").Replace("<ram:TypeCode>380</ram:TypeCode>", "<ram:TypeCode>381</ram:TypeCode>")
            .Replace("<ram:SpecifiedTradeSettlementLineMonetarySummation>",
                "<ram:SpecifiedTradeAllowanceCharge><ram:ChargeIndicator><udt:Indicator>false</udt:Indicator></ram:ChargeIndicator>"
                + "<ram:ActualAmount>5.00</ram:ActualAmount><ram:Reason>Rabatt</ram:Reason></ram:SpecifiedTradeAllowanceCharge>"
                + "<ram:SpecifiedTradeSettlementLineMonetarySummation>");
        _w.Drop("G-2025-004.xml", gutschrift);

        _w.NewImportFileService().ImportFiles();

        var beleg = _w.Stored(b => b.BelegNummer == "G-2025-004");
        // Credit note amounts are negative. The normal position shows -105.00, the line before its
        // 5.00 allowance, so the other positions must add +5.00 to sum to the net total of
        // -100.00.
        Assert.Equal(-105.00m, Assert.Single(beleg.Positionen, p => p.PositionsArt == PositionsArt.Normal).NettoBetragGesamt);
        Assert.Equal((-100.00m, -100.00m), (beleg.NettoGesamtBetrag, beleg.Positionen.Sum(p => p.NettoBetragGesamt)));
    }

    /// <summary>An XRechnung in UBL of 200.00 net: a cable line and a line of 100.00 that carries a copper surcharge of 5.00.</summary>
    private const string UblRechnung = """
        <?xml version="1.0" encoding="UTF-8"?>
        <ubl:Invoice xmlns:ubl="urn:oasis:names:specification:ubl:schema:xsd:Invoice-2" xmlns:cac="urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2" xmlns:cbc="urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2">
          <cbc:ID>R-UBL-7</cbc:ID>
          <cbc:IssueDate>2025-03-04</cbc:IssueDate>
          <cbc:DueDate>2025-04-03</cbc:DueDate>
          <cbc:InvoiceTypeCode>380</cbc:InvoiceTypeCode>
          <cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>
          <cbc:BuyerReference>Baustelle Nord</cbc:BuyerReference>
          <cac:OrderReference><cbc:ID>B25-0042</cbc:ID></cac:OrderReference>
          <cac:AccountingSupplierParty><cac:Party>
            <cac:PartyName><cbc:Name>ABC Elektrogroßhandel</cbc:Name></cac:PartyName>
            <cac:PostalAddress><cbc:StreetName>Industriestr. 5</cbc:StreetName><cbc:CityName>Handelstadt</cbc:CityName><cbc:PostalZone>54321</cbc:PostalZone></cac:PostalAddress>
            <cac:PartyTaxScheme><cbc:CompanyID>DE123456789</cbc:CompanyID><cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:PartyTaxScheme>
          </cac:Party></cac:AccountingSupplierParty>
          <cac:AccountingCustomerParty><cac:Party>
            <cac:PartyIdentification><cbc:ID>4711</cbc:ID></cac:PartyIdentification>
            <cac:PartyLegalEntity><cbc:RegistrationName>Elektro Muster GmbH</cbc:RegistrationName></cac:PartyLegalEntity>
          </cac:Party></cac:AccountingCustomerParty>
          <cac:PaymentTerms><cbc:Note>Zahlbar bis 03.04.2025 ohne Abzug</cbc:Note></cac:PaymentTerms>
          <cac:TaxTotal><cbc:TaxAmount currencyID="EUR">38.00</cbc:TaxAmount></cac:TaxTotal>
          <cac:LegalMonetaryTotal>
            <cbc:TaxExclusiveAmount currencyID="EUR">200.00</cbc:TaxExclusiveAmount>
            <cbc:TaxInclusiveAmount currencyID="EUR">238.00</cbc:TaxInclusiveAmount>
            <cbc:PayableAmount currencyID="EUR">238.00</cbc:PayableAmount>
          </cac:LegalMonetaryTotal>
          <cac:InvoiceLine>
            <cbc:ID>1</cbc:ID>
            <cbc:InvoicedQuantity unitCode="MTR">200</cbc:InvoicedQuantity>
            <cbc:LineExtensionAmount currencyID="EUR">100.00</cbc:LineExtensionAmount>
            <cac:Item><cbc:Name>Mantelleitung NYM-J 3x1,5</cbc:Name><cac:SellersItemIdentification><cbc:ID>NYM-315</cbc:ID></cac:SellersItemIdentification>
              <cac:ClassifiedTaxCategory><cbc:ID>S</cbc:ID><cbc:Percent>19</cbc:Percent><cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:ClassifiedTaxCategory></cac:Item>
            <cac:Price><cbc:PriceAmount currencyID="EUR">0.50</cbc:PriceAmount></cac:Price>
          </cac:InvoiceLine>
          <cac:InvoiceLine>
            <cbc:ID>2</cbc:ID>
            <cbc:InvoicedQuantity unitCode="MTR">100</cbc:InvoicedQuantity>
            <cbc:LineExtensionAmount currencyID="EUR">100.00</cbc:LineExtensionAmount>
            <cac:AllowanceCharge><cbc:ChargeIndicator>true</cbc:ChargeIndicator><cbc:AllowanceChargeReason>Kupferzuschlag</cbc:AllowanceChargeReason><cbc:Amount currencyID="EUR">5.00</cbc:Amount></cac:AllowanceCharge>
            <cac:Item><cbc:Name>Erdkabel NYY-J 3x2,5</cbc:Name><cac:SellersItemIdentification><cbc:ID>NYY-325</cbc:ID></cac:SellersItemIdentification>
              <cac:ClassifiedTaxCategory><cbc:ID>S</cbc:ID><cbc:Percent>19</cbc:Percent><cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:ClassifiedTaxCategory></cac:Item>
            <cac:Price><cbc:PriceAmount currencyID="EUR">0.95</cbc:PriceAmount></cac:Price>
          </cac:InvoiceLine>
        </ubl:Invoice>
        """;

    /// <summary>A ZUGFeRD 1.0 invoice (CrossIndustryDocument) of 50.00 net for four switch boxes.</summary>
    private const string Zugferd1Rechnung = """
        <?xml version="1.0" encoding="UTF-8"?>
        <rsm:CrossIndustryDocument xmlns:rsm="urn:ferd:CrossIndustryDocument:invoice:1p0" xmlns:ram="urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:12" xmlns:udt="urn:un:unece:uncefact:data:standard:UnqualifiedDataType:15">
          <rsm:HeaderExchangedDocument>
            <ram:ID>R-ZF1-3</ram:ID>
            <ram:TypeCode>380</ram:TypeCode>
            <ram:IssueDateTime><udt:DateTimeString format="102">20250305</udt:DateTimeString></ram:IssueDateTime>
          </rsm:HeaderExchangedDocument>
          <rsm:SpecifiedSupplyChainTradeTransaction>
            <ram:ApplicableSupplyChainTradeAgreement>
              <ram:SellerTradeParty>
                <ram:Name>ABC Elektrogroßhandel</ram:Name>
                <ram:PostalTradeAddress><ram:PostcodeCode>54321</ram:PostcodeCode><ram:LineOne>Industriestr. 5</ram:LineOne><ram:CityName>Handelstadt</ram:CityName></ram:PostalTradeAddress>
                <ram:SpecifiedTaxRegistration><ram:ID schemeID="VA">DE123456789</ram:ID></ram:SpecifiedTaxRegistration>
              </ram:SellerTradeParty>
              <ram:BuyerOrderReferencedDocument><ram:IssueDateTime>2025-02-20</ram:IssueDateTime><ram:ID>B25-0042</ram:ID></ram:BuyerOrderReferencedDocument>
            </ram:ApplicableSupplyChainTradeAgreement>
            <ram:ApplicableSupplyChainTradeDelivery><ram:DeliveryNoteReferencedDocument><ram:ID>LS-88</ram:ID></ram:DeliveryNoteReferencedDocument></ram:ApplicableSupplyChainTradeDelivery>
            <ram:ApplicableSupplyChainTradeSettlement>
              <ram:InvoiceCurrencyCode>EUR</ram:InvoiceCurrencyCode>
              <ram:SpecifiedTradePaymentTerms><ram:DueDateDateTime><udt:DateTimeString format="102">20250404</udt:DateTimeString></ram:DueDateDateTime></ram:SpecifiedTradePaymentTerms>
              <ram:SpecifiedTradeSettlementMonetarySummation>
                <ram:TaxBasisTotalAmount currencyID="EUR">50.00</ram:TaxBasisTotalAmount>
                <ram:TaxTotalAmount currencyID="EUR">9.50</ram:TaxTotalAmount>
                <ram:GrandTotalAmount currencyID="EUR">59.50</ram:GrandTotalAmount>
              </ram:SpecifiedTradeSettlementMonetarySummation>
            </ram:ApplicableSupplyChainTradeSettlement>
            <ram:IncludedSupplyChainTradeLineItem>
              <ram:AssociatedDocumentLineDocument><ram:LineID>1</ram:LineID></ram:AssociatedDocumentLineDocument>
              <ram:SpecifiedSupplyChainTradeAgreement><ram:NetPriceProductTradePrice><ram:ChargeAmount>12.50</ram:ChargeAmount></ram:NetPriceProductTradePrice></ram:SpecifiedSupplyChainTradeAgreement>
              <ram:SpecifiedSupplyChainTradeDelivery><ram:BilledQuantity unitCode="C62">4</ram:BilledQuantity></ram:SpecifiedSupplyChainTradeDelivery>
              <ram:SpecifiedSupplyChainTradeSettlement>
                <ram:ApplicableTradeTax><ram:ApplicablePercent>19.00</ram:ApplicablePercent></ram:ApplicableTradeTax>
                <ram:SpecifiedTradeSettlementMonetarySummation><ram:LineTotalAmount>50.00</ram:LineTotalAmount></ram:SpecifiedTradeSettlementMonetarySummation>
              </ram:SpecifiedSupplyChainTradeSettlement>
              <ram:SpecifiedTradeProduct><ram:SellerAssignedID>SD-16</ram:SellerAssignedID><ram:Name>Schalterdose 16A</ram:Name></ram:SpecifiedTradeProduct>
            </ram:IncludedSupplyChainTradeLineItem>
          </rsm:SpecifiedSupplyChainTradeTransaction>
        </rsm:CrossIndustryDocument>
        """;

    [Fact]
    public void A_UBL_XRechnung_and_a_ZUGFeRD_1_0_PDF_become_Belege_with_seller_totals_and_positions()
    {
        GrosshaendlerAbc();
        _w.Drop("R-UBL-7.xml", UblRechnung);
        // The ZUGFeRD 1.0 XML goes through the same writer, so it arrives as a PDF with the XML
        // attached.
        _w.Drop("R-ZF1-3.pdf", ZugferdPdf(Zugferd1Rechnung));

        _w.NewImportFileService().ImportFiles();

        var ubl = _w.Stored(b => b.BelegNummer == "R-UBL-7");
        Assert.Equal(("RNG", "ABC", "ABC Elektrogroßhandel", "Industriestr. 5", "DE123456789"),
            (ubl.BelegArt, ubl.LieferantAdressKuerzel, ubl.LieferantName1, ubl.LieferantAdresseStrasse, ubl.LieferantUsStId));
        // The UBL order reference lands in KundenauftragsNummer, and the customer name and number
        // come from the buyer party.
        Assert.Equal(("B25-0042", "Elektro Muster GmbH", "4711"), (ubl.KundenauftragsNummer, ubl.KundenName1, ubl.KundenNummer));
        Assert.Equal((new DateTime(2025, 3, 4), new DateTime(2025, 4, 3)), (ubl.BelegDatum, ubl.FaelligkeitsDatum));
        Assert.Equal((200.00m, 38.00m, 238.00m), (ubl.NettoGesamtBetrag, ubl.MwStGesamtBetrag, ubl.BruttoGesamtBetrag));
        Assert.Equal(new[] { ("NYM-315", 200m, 0.50m, 100.00m, 19m), ("NYY-325", 100m, 0.95m, 95.00m, 19m), ("", 0m, 0m, 5.00m, 0m) },
            ubl.Positionen.OrderBy(p => p.PositionsNummerLieferant).ThenBy(p => p.PositionsArt)
                .Select(p => (p.ArtikelNummerLieferant ?? "", p.Menge, p.NettoBetragEinzelpreisJePE, p.NettoBetragGesamt, p.MwStProzent)));
        var zf1 = _w.Stored(b => b.BelegNummer == "R-ZF1-3");
        // From ZUGFeRD 1.0, the delivery note LS-88 becomes the VorgangsNummer, the order ID the
        // KundenauftragsNummer, and the order's issue date the BestellDatum.
        Assert.Equal(("RNG", "ABC", "ABC Elektrogroßhandel", "LS-88", "B25-0042"),
            (zf1.BelegArt, zf1.LieferantAdressKuerzel, zf1.LieferantName1, zf1.VorgangsNummer, zf1.KundenauftragsNummer));
        Assert.Equal((new DateTime(2025, 3, 5), new DateTime(2025, 2, 20), new DateTime(2025, 4, 4)), (zf1.BelegDatum, zf1.BestellDatum, zf1.FaelligkeitsDatum));
        Assert.Equal((50.00m, 9.50m, 59.50m), (zf1.NettoGesamtBetrag, zf1.MwStGesamtBetrag, zf1.BruttoGesamtBetrag));
        var position = Assert.Single(zf1.Positionen);
        // 4 × 12.50 = 50.00 at 19 %.
        Assert.Equal(("SD-16", 4m, 12.50m, 50.00m, 19m), (position.ArtikelNummerLieferant, position.Menge, position.NettoBetragEinzelpreisJePE, position.NettoBetragGesamt, position.MwStProzent));
        Assert.Empty(Directory.GetFiles(_w.Inbox));
    }

    [Fact]
    public void The_analysis_finds_numbers_by_the_configured_formats_and_keeps_the_first_one_KWP_knows()
    {
        // The program's default settings: Pjj-xxxx, Sxx-xxxx, Bxx-xxxx and the general cost carrier "Lager".
        _w.Kwp.Insertable(new Projekt { ProjNr = "Lager" }).ExecuteCommand();
        // KWP knows the order B25-0042 and the cost carrier Lager, but not the project P25-0999
        // found below.
        _w.Kwp.Insertable(new Bestellung { BestellNr = "B25-0042" }).ExecuteCommand();
        // The order field holds p25 0999, and the text holds a spaced Lag er and b 25 0042. All
        // three must be found despite case and spacing.
        var ugl = new Beleg { KundenauftragsNummer = "p25 0999", KundenauftragsText = "Lag er Nachschub, Best. b 25 0042" };
        ugl.SetDatei(new byte[] { 1 }, "UGL", "a.ugl", "");

        _w.Kostentraeger.AnalyzeUgl(ugl);

        // Candidates are listed in the order found, normalised: the order field's P25-0999 before
        // the text's Lager.
        Assert.Equal(new[] { "P25-0999", "Lager" }, _w.Kostentraeger.AnalyseInfos.ProjektNrListFixed);
        Assert.Equal(new[] { "B25-0042" }, _w.Kostentraeger.AnalyseInfos.BestellNrListFixed);
        // Handling the result returns true and takes the first number from each list that KWP
        // knows: Lager, skipping the unknown P25-0999, and B25-0042.
        Assert.True(_w.Kostentraeger.HandleKostentraegerAnalyseResult(ugl));
        Assert.Equal(("Lager", "B25-0042"), (ugl.ProjektNummer, ugl.BestellNummer));
    }

    [Fact]
    public void Pattern_placeholders_match_spaced_and_unpunctuated_numbers_but_not_parts_of_longer_ones()
    {
        // Pjj-xxxx finds P25-0815 as written, p 25 0816 upper-cased and joined, and P250817 with
        // its dash added. XP25-0818 is refused for the letter before it, and P25-08199 for the
        // digit after it.
        Assert.Equal(new[] { "P25-0815", "P25-0816", "P25-0817" },
            PatternMatcher.FindMatches("Projekt P25-0815, p 25 0816; P250817; XP25-0818; P25-08199", "Pjj-xxxx"));
        // A pattern of fixed digits and placeholders finds 241234 standing alone, but not inside
        // 1241234.
        Assert.Equal(new[] { "241234" }, PatternMatcher.FindMatches("Auftrag 241234 und 1241234", "24xxxx"));
    }
}
