/*
 * Turns ZUGFeRD invoice XML into the program's Beleg model in two stages. FixZugferdXml works on
 * the raw text with regular expressions: it adds missing namespace declarations to the root
 * elements and missing rsm:/ram: prefixes, and it hands back the unchanged bytes whenever a step
 * fails. Get maps an already parsed InvoiceDescriptor. It fills in header data, the seller VAT ID,
 * addresses and totals first, then adds one position per trade line item plus an optional
 * surcharge position. Payment terms are converted once into Zahlungsbedingung records, which feed
 * both the due-date mapper and the discount (Skonto) mapper, and the hints those mappers return
 * are logged. For credit notes, amounts are forced negative.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EinkaufsMonitorBL.Data.HT.Skonto;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using Serilog;
using s2industries.ZUGFeRD;

namespace EinkaufsMonitorBL.Data.HT;

/// <summary>
/// Holds no fields, so no state is shared between calls; the only required call order is the one
/// Get sets up internally.
/// </summary>
public static class FromZugferd
{
    /// <summary>
    /// Versucht, fehlende oder falsche Namespace-Angaben im ZUGFeRD-XML zu korrigieren.
    /// Fügt fehlende xmlns-Deklarationen an den Root-Knoten (rsm:CrossIndustryInvoice) und ggf. CrossIndustryDocument.
    /// Elemente mit einer Default-Namespace-Deklaration eines bekannten Namespaces erhalten das passende Präfix.
    /// Ersetzt Tags ohne Präfix, die eigentlich Präfixe benötigen (z.B. <ExchangedDocument> zu <rsm:ExchangedDocument>).
    /// </summary>
    public static Stream FixZugferdXml(Stream stream)
    {
        
        // The outer catch gives back the caller's own stream if even copying fails. The inner
        // catches give back the copied MemoryStream, rewound to the start.
        try
        {
            // Stream vollständig einlesen, da wir ihn bearbeiten müssen.
            MemoryStream ms = new MemoryStream();
            try
            {
                // Rewinding is tried only on seekable streams, and a failing Seek is swallowed.
                // Copying then starts from wherever the stream stands.
                if (stream.CanSeek) stream.Seek(0, SeekOrigin.Begin);
            }
            catch { }
            stream.CopyTo(ms);
            // Rewound so the reader starts at the first byte and so every early return below hands
            // out a stream at position 0.
            ms.Position = 0;

            string xml;
            System.Text.Encoding detectedEncoding;
            try
            {
                // UTF-8 is the default, but byte-order-mark detection lets a BOM select UTF-16 or
                // UTF-32 instead. A buffer size of -1 selects the default size, and leaveOpen
                // keeps ms usable for the fallback returns.
                using (var reader = new StreamReader(ms, System.Text.Encoding.UTF8, true, -1, leaveOpen: true))
                {
                    xml = reader.ReadToEnd();
                    // After reading, CurrentEncoding reflects the BOM detection. The repaired text
                    // is written back with this same encoding, so a UTF-16 input stays UTF-16.
                    detectedEncoding = reader.CurrentEncoding ?? System.Text.Encoding.UTF8;
                }
            }
            catch
            {
                ms.Position = 0;
                return ms;
            }

            // Empty or whitespace-only content is returned as read and never goes through the
            // regex steps.
            if (string.IsNullOrWhiteSpace(xml))
            {
                ms.Position = 0;
                return ms;
            }

            // The four steps run in order on one string, and each step sees the previous step's
            // result. Any exception discards every edit made so far.
            try
            {
                // Wir versuchen, den Default-Namespace aus dem Tag zu lesen, falls vorhanden
                var defaultNsMatch = Regex.Match(xml, @"xmlns\s*=\s*""(?<ns>[^""]+)""",
                    RegexOptions.IgnoreCase);
                // Takes the first xmlns="..." anywhere in the text, not necessarily the one on the
                // root. If there is none, the value stays empty and the rsm override in step 1 is
                // skipped.
                string defaultNamespace = defaultNsMatch.Success ? defaultNsMatch.Groups["ns"].Value : string.Empty;

                // Erlaubte Präfixe und ihre URIs. 
                // Falls korrekte Präfixe oder Namespaces fehlen, werden sie ergänzt.
                var allowedPrefixToNamespace = new Dictionary<string, string>
                {
                    { "rsm", "urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100" },
                    { "ram", "urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100" },
                    { "udt", "urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100" },
                    { "qdt", "urn:un:unece:uncefact:data:standard:QualifiedDataType:100" }
                };
                // Reverse lookup from URI to prefix, used in step 3. The four URIs are distinct,
                // so ToDictionary meets no duplicate key.
                var namespaceToPrefix = allowedPrefixToNamespace.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);

                // 1. Root-Knoten anpassen: rsm:CrossIndustryInvoice
                var rootMatch = Regex.Match(xml,
                    @"<(?<before>\s*/?\s*)(?!(\?|!))(?<prefix>[A-Za-z0-9_\-]*:)?(?<rootName>CrossIndustryInvoice)(?<rest>[^>]*)>",
                    RegexOptions.Singleline);
                // The pattern finds the first tag named CrossIndustryInvoice, with or without a
                // prefix. The lookahead keeps processing instructions and comments from matching,
                // and rest runs to the first '>' so the whole start tag, attributes included, is
                // captured.
                if (rootMatch.Success)
                {
                    string rawTag = rootMatch.Value;
                    
                    var namespacesToAdd = new List<string>();
                    
                    // Fehlende Namespace-Deklarationen hinzufügen
                    foreach (var kvp in allowedPrefixToNamespace)
                    {
                        string prefixPattern = @"xmlns:" + Regex.Escape(kvp.Key) + @"\s*=";
                        // Each prefix is checked only inside the root start tag; a declaration on
                        // a deeper element does not count. For example, a root that declares rsm
                        // and ram but neither udt nor qdt gets exactly two declarations added.
                        if (!Regex.IsMatch(rawTag, prefixPattern, RegexOptions.IgnoreCase))
                        {
                            namespacesToAdd.Add($"xmlns:{kvp.Key}=\"{kvp.Value}\"");
                        }
                    }

                    // Default Namespace des Dokuments (falls vorhanden) als rsm übernehmen,
                    // wenn der Root-Knoten kein xmlns:rsm deklariert.
                    if (!string.IsNullOrEmpty(defaultNamespace) && defaultNamespace.Contains("CrossIndustryInvoice"))
                    {
                        // If the document's default namespace mentions CrossIndustryInvoice and
                        // the root does not declare xmlns:rsm, the standard rsm entry queued above
                        // is dropped. The default URI is put first instead, so rsm binds to
                        // whatever URI the file itself uses.
                        bool hasRsm = Regex.IsMatch(rawTag, @"xmlns:rsm\s*=", RegexOptions.IgnoreCase);
                        if (!hasRsm)
                        {
                            // Fehlt rsm, ergänzen wir rsm an erster Stelle
                            namespacesToAdd.RemoveAll(ns => ns.StartsWith("xmlns:rsm="));
                            namespacesToAdd.Insert(0, $"xmlns:rsm=\"{defaultNamespace}\"");
                        }
                    }

                    if (namespacesToAdd.Count > 0)
                    {
                        // rawTag ends with '>', so inserting at Length-1 places the declarations
                        // just before it. For example, <rsm:CrossIndustryInvoice> that lacks udt
                        // and qdt becomes <rsm:CrossIndustryInvoice xmlns:udt="..."
                        // xmlns:qdt="...">.
                        int closeBracketIdx = rawTag.Length - 1;
                        string namespacesString = " " + string.Join(" ", namespacesToAdd);
                        string newRootTag = rawTag.Insert(closeBracketIdx, namespacesString);
                        // Splicing by rootMatch.Index is valid because xml has not changed since
                        // the match was taken.
                        xml = xml.Substring(0, rootMatch.Index) + newRootTag + xml.Substring(rootMatch.Index + rawTag.Length);
                    }
                }

                // 2. Root-Knoten CrossIndustryDocument (falls vorhanden) anpassen
                var docRootMatch = Regex.Match(xml,
                    @"<(?:[A-Za-z0-9_\-]*:)?CrossIndustryDocument(?<rest>[^>]*)>",
                    RegexOptions.Singleline);
                // Root of the older ZUGFeRD 1 layout, which uses other ram and udt URIs (…:12 and
                // …:15). Only these two prefixes are checked and added here; rsm is not.
                if (docRootMatch.Success)
                {
                    var cidAllowedPrefixToNamespace = new Dictionary<string, string>
                    {
                        { "ram", "urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:12" },
                        { "udt", "urn:un:unece:uncefact:data:standard:UnqualifiedDataType:15" }
                    };

                    string rawTag = docRootMatch.Value;
                    var namespacesToAdd = new List<string>();
                    
                    foreach (var kvp in cidAllowedPrefixToNamespace)
                    {
                        string prefixPattern = @"xmlns:" + Regex.Escape(kvp.Key) + @"\s*=";
                        if (!Regex.IsMatch(rawTag, prefixPattern, RegexOptions.IgnoreCase))
                        {
                            namespacesToAdd.Add($"xmlns:{kvp.Key}=\"{kvp.Value}\"");
                        }
                    }
                    
                    if (namespacesToAdd.Count > 0)
                    {
                        int closeBracketIdx = rawTag.Length - 1;
                        string namespacesString = " " + string.Join(" ", namespacesToAdd);
                        string newRootTag = rawTag.Insert(closeBracketIdx, namespacesString);
                        // Same splice as for the CrossIndustryInvoice root; xml is unchanged since
                        // docRootMatch was computed.
                        xml = xml.Substring(0, docRootMatch.Index) + newRootTag + xml.Substring(docRootMatch.Index + rawTag.Length);
                    }
                }

                
                // 3. Elemente ohne Präfix, die per xmlns-Attribut einen bekannten Namespace deklarieren,
                // erhalten das passende Präfix; die xmlns-Deklaration entfällt und das Schließ-Tag wird angepasst.
                // Mehrfache Durchläufe (höchstens 100) erlauben, um verschachtelte Tags sauber zu korrigieren.
                bool foundAndReplaced = true;
                // Every single rewrite shifts string indices and so invalidates the remaining
                // matches. The loop therefore rescans the whole text after each rewrite and stops
                // when a pass changes nothing or after 100 passes, whichever comes first.
                int maxDurchlaeufe = 100;
                int durchlauf = 0;
                while (foundAndReplaced && durchlauf < maxDurchlaeufe)
                {
                    foundAndReplaced = false;
                    durchlauf++;
                    // Matches a start tag that carries a default xmlns attribute. beforeXmlns and
                    // afterXmlns keep the other attributes so they survive the rewrite. For
                    // example, <ExchangedDocument xmlns="…CrossIndustryInvoice:100" id="a">
                    // becomes <rsm:ExchangedDocument id="a">.
                    var innerTagMatches = Regex.Matches(xml, @"<(?<elementName>[A-Za-z0-9_\-]+)(?<beforeXmlns>[^>]*?)\s+xmlns\s*=\s*""(?<nsUri>[^""]+)""(?<afterXmlns>[^>]*)>");
                    foreach (Match innerMatch in innerTagMatches)
                    {
                        string elementName = innerMatch.Groups["elementName"].Value;
                        string beforeXmlns = innerMatch.Groups["beforeXmlns"].Value;
                        string nsUri = innerMatch.Groups["nsUri"].Value;
                        string afterXmlns = innerMatch.Groups["afterXmlns"].Value;
                        
                        // Only URIs from the :100 table lead to a rewrite. An element that
                        // declares any other default namespace stays as it is.
                        if (!elementName.Contains(":") && namespaceToPrefix.TryGetValue(nsUri, out var assignedPrefix))
                        {
                            string newOpenTag = $"<{assignedPrefix}:{elementName}{beforeXmlns}{afterXmlns}>";
                            string newClosingTag = $"</{assignedPrefix}:{elementName}>";
                            
                            string rawOpenTag = innerMatch.Value;
                            int startIdx = innerMatch.Index;
                            
                            // The partner end tag is found by counting depth. Each further <Name
                            // seen before the next </Name> raises the depth, each </Name> lowers
                            // it, and the end tag that brings the depth to 0 is the partner. For
                            // <A xmlns=…><A></A></A>, the first </A> drops the depth to 1 and the
                            // second drops it to 0.
                            int openCount = 1;
                            int current = startIdx + rawOpenTag.Length;
                            int closeIdx = -1;
                            
                            while (openCount > 0 && current < xml.Length)
                            {
                                int nextOpen = xml.IndexOf("<" + elementName, current);
                                int nextClose = xml.IndexOf("</" + elementName + ">", current);
                                // With no further end tag the element counts as unclosed, closeIdx
                                // stays -1, and the tag is left unchanged.
                                if (nextClose == -1) break;
                                
                                if (nextOpen != -1 && nextOpen < nextClose)
                                {
                                    openCount++;
                                    // Skips past "<" plus the name, so the next search starts
                                    // after this occurrence.
                                    current = nextOpen + elementName.Length + 1;
                                }
                                else
                                {
                                    openCount--;
                                    if (openCount == 0) { closeIdx = nextClose; break; }
                                    // The skip adds 3 for the characters "</" and ">" around the
                                    // name.
                                    current = nextClose + elementName.Length + 3;
                                }
                            }
                            
                            if (closeIdx != -1)
                            {
                                // The start tag is replaced first. The end tag lies after it, so
                                // closeIdx is shifted by the length difference before the second
                                // splice; a 60-character tag replaced by a 30-character one moves
                                // closeIdx back by 30.
                                xml = xml.Substring(0, startIdx) + newOpenTag + xml.Substring(startIdx + rawOpenTag.Length);
                                int offsetAdjust = newOpenTag.Length - rawOpenTag.Length;
                                closeIdx += offsetAdjust;
                                
                                string rawClosingTag = "</" + elementName + ">";
                                xml = xml.Substring(0, closeIdx) + newClosingTag + xml.Substring(closeIdx + rawClosingTag.Length);
                                
                                foundAndReplaced = true;
                                // Leaves the now-stale match list. The while loop rescans because
                                // foundAndReplaced is true.
                                break;
                            }
                        }
                    }
                }

                // 4. Fehlende Präfixe für ZUGFeRD-bekannte Tags automatisch hinzufügen:
                // Diese Schleife ersetzt Tags ohne Präfix durch das Präfix ram:,
                // danach erhalten die Dokument-Knoten das Präfix rsm:.
                var namesToRamPrefix = new[]
                {
                    "ID", "Name", "TypeCode", "Content",
                    "SubjectCode", "LineID", "SellerAssignedID", "ChargeAmount", "BilledQuantity",
                    "CategoryCode", "RateApplicablePercent", "LineTotalAmount", "BuyerReference",
                    "DefinedTradeContact", "PersonName", "TelephoneUniversalCommunication", "CompleteNumber",
                    "EmailURIUniversalCommunication", "URIID", "PostalTradeAddress",
                    "PostcodeCode", "LineOne", "LineTwo", "CityName", "CountryID",
                    "URIUniversalCommunication", "SpecifiedTaxRegistration",
                    "AssociatedDocumentLineDocument", "SpecifiedTradeProduct",
                    "SpecifiedLineTradeAgreement", "NetPriceProductTradePrice",
                    "SpecifiedLineTradeDelivery", "SpecifiedLineTradeSettlement", "ApplicableTradeTax",
                    "SpecifiedTradeSettlementLineMonetarySummation", "BuyerOrderReferencedDocument",
                    "IssuerAssignedID", "SpecifiedProcuringProject",
                    "ActualDeliverySupplyChainEvent", "OccurrenceDateTime", "InvoiceCurrencyCode",
                    "SpecifiedTradeSettlementPaymentMeans", "PayeePartyCreditorFinancialAccount",
                    "IBANID", "AccountName", "PayeeSpecifiedCreditorFinancialInstitution", "BICID",
                    "CalculatedAmount", "BasisAmount",
                    "SpecifiedTradePaymentTerms", "DueDateDateTime",
                    "SpecifiedTradeSettlementHeaderMonetarySummation",
                    "TaxBasisTotalAmount", "TaxTotalAmount", "GrandTotalAmount",
                    "TotalPrepaidAmount", "DuePayableAmount",
                    "ApplicableHeaderTradeAgreement", "SellerTradeParty", "BuyerTradeParty",
                    "ApplicableHeaderTradeDelivery", "ApplicableHeaderTradeSettlement",
                    "IncludedSupplyChainTradeLineItem",
                    "Description",
                    "ApplicableTradePaymentDiscountTerms", "ApplicableTradePaymentPenaltyTerms",
                    "BasisDateTime", "BasisPeriodMeasure", "CalculationPercent",
                    "ActualDiscountAmount", "ActualPenaltyAmount"
                };

                foreach (var elementName in namesToRamPrefix)
                {
                    // An optional slash lets both start and end tags be rewritten, and names that
                    // already carry one of the four known prefixes are skipped. The trailing \b
                    // needs a non-word character after the name, so <ID> and </ID> become <ram:ID>
                    // and </ram:ID> while <IDNumber stays untouched. Because '<' must come
                    // directly before the name, <IBANID never matches ID.
                    string tagPattern = @"<(?<slash>/?)(?!(?:rsm|ram|udt|qdt):)" + Regex.Escape(elementName) + @"\b";
                    xml = Regex.Replace(xml, tagPattern,
                        m => 
                        {
                            string slash = m.Groups["slash"].Value;
                            // Matching here is case-sensitive, so <id> is left alone, unlike the
                            // rsm pass below, which ignores case.
                            return "<" + slash + "ram:" + elementName;
                        });
                }
                // The document-level names get rsm:. CrossIndustryInvoice is in the list, so an
                // unprefixed root also gets rsm:, which fits the xmlns:rsm that step 1 ensured on
                // it.
                var namesToRsmPrefix = "CrossIndustryInvoice;ExchangedDocumentContext;ExchangedDocument;SupplyChainTradeTransaction";
                
                var namesToRsmPrefixArr = namesToRsmPrefix.Split(';');
                foreach (var elementName in namesToRsmPrefixArr)
                {
                    // The trailing \b keeps ExchangedDocument from matching inside
                    // ExchangedDocumentContext, which is handled under its own name. The before
                    // group keeps any slash and whitespace of end tags.
                    string tagPattern = @"<(?<before>\s*/?\s*)(?:(?<prefix>[A-Za-z0-9_\-]+):)?(?<name>" + Regex.Escape(elementName) + @")\b";
                    xml = Regex.Replace(xml, tagPattern,
                        m => 
                        {
                            var prefixGroup = m.Groups["prefix"];
                            string before = m.Groups["before"].Value;
                            string name = m.Groups["name"].Value;
                            
                            // Any existing prefix, whether rsm or another, returns the tag
                            // unchanged through one of these two checks. Only bare names fall
                            // through and get rsm:.
                            if (prefixGroup.Success && string.Equals(prefixGroup.Value, "rsm", StringComparison.OrdinalIgnoreCase))
                                return m.Value;
                            if (prefixGroup.Success && !string.Equals(prefixGroup.Value, "rsm", StringComparison.OrdinalIgnoreCase))
                                return m.Value;
                            return "<" + before + "rsm:" + name;
                        }, RegexOptions.IgnoreCase);
                }
                    
            }
            
            catch
            {
                // Falls während der Bearbeitung unerwartete Fehler auftreten, wird der unveränderte Inhalt zurückgegeben
                ms.Position = 0;
                return ms;
            }

            // Byte-Array konvertieren
            byte[] fixedBytes = detectedEncoding.GetBytes(xml);
            MemoryStream fixedStream = new MemoryStream();
            fixedStream.Write(fixedBytes, 0, fixedBytes.Length);
            // The new stream is rewound so the caller reads the repaired XML from the start.
            fixedStream.Position = 0;
            return fixedStream;
        }
        catch (Exception)
        {
            // Returned at whatever position the failed copy left it.
            return stream;
        }
    }

    /// <summary>
    /// Header data comes first because GetPositionsDaten reads beleg.BelegArt to decide on
    /// credit-note negation and reads beleg.ID for each position. SetVorgangsNummernFromPositionen
    /// runs last so it sees every position. gh may be null; the supplier fields taken from it are
    /// then skipped.
    /// </summary>
    public static Beleg Get(InvoiceDescriptor rechnung, Grosshaendler gh)
    {
        var beleg = new Beleg();
        GetRechnungsDaten(beleg, rechnung, gh);
        GetPositionsDaten(beleg, rechnung);
        beleg.SetVorgangsNummernFromPositionen();
        
        
        return beleg;
    }

    /// <summary>
    /// Adds one Normal position per trade line item. When an item's charges and allowances do not
    /// cancel out, a Zuschlag position follows directly after it, so positions stay in line order.
    /// </summary>
    private static void GetPositionsDaten(Beleg beleg, InvoiceDescriptor rechnung)
    {
        foreach (var tradelineItem in rechnung.TradeLineItems)
        {
            var pos = new BelegPosition();
            pos.BelegId = beleg.ID;
            // Without an associated document line, PositionsNummerLieferant keeps its default.
            if (tradelineItem.AssociatedDocument != null)
            {
                pos.PositionsNummerLieferant = GetPosNr(tradelineItem.AssociatedDocument.LineID);
            }
            pos.PositionsArt = PositionsArt.Normal;
            // Texts are cut to 255 characters by maxLength; null stays null.
            pos.ArtikelName = maxLength(tradelineItem.Name, 255);
            pos.ArtikelBeschreibung1 = maxLength(tradelineItem.Description, 255);
            pos.ArtikelNummerLieferant = maxLength(tradelineItem.SellerAssignedID, 255);
            pos.ArtikelNummerKunde = maxLength(tradelineItem.BuyerAssignedID, 255);
            pos.MwStProzent = tradelineItem.TaxPercent;
            if (tradelineItem.LineTotalAmount.HasValue)
            {
                pos.NettoBetragGesamt = tradelineItem.LineTotalAmount.Value;
            }
            if (tradelineItem.NetUnitPrice.HasValue)
            {
                pos.NettoBetragEinzelpreisJePE = tradelineItem.NetUnitPrice.Value;
            }
            pos.Menge = tradelineItem.BilledQuantity;
            if (tradelineItem.UnitQuantity.HasValue)
            {
                pos.PreiseinheitMenge = tradelineItem.UnitQuantity.Value;
            }

            // pruefe auf Zu-/Abschlag
            BelegPosition aufAbschlagPos = null;
            // The net surcharge is the sum of charges minus the sum of allowances. A 5.00 charge
            // and a 2.00 allowance give 3.00; a lone 2.00 allowance gives -2.00.
            var aufAbschlagwert = tradelineItem.GetSpecifiedTradeCharges().Sum(c => c.ActualAmount)
                - tradelineItem.GetSpecifiedTradeAllowances().Sum(a => a.ActualAmount);
            if (aufAbschlagwert != 0)
            {
                // The surcharge is moved out of the item total into its own position, so the two
                // positions still add up to the XML line total. A total of 103.00 with a 3.00
                // surcharge leaves 100.00 on the item and 3.00 on the Zuschlag position. A net
                // allowance also yields a Zuschlag position, with a negative amount.
                pos.NettoBetragGesamt -= aufAbschlagwert;
                // Reasons from all charges come first, then all allowances, joined with "; ".
                // Empty reasons are dropped, so the resulting text may be empty.
                string aufAbschlagText = string.Join("; ",
                    tradelineItem.GetSpecifiedTradeCharges().Concat<AbstractTradeAllowanceCharge>(tradelineItem.GetSpecifiedTradeAllowances())
                        .Select(c => c.Reason)
                        .Where(r => !string.IsNullOrEmpty(r)));
                // Reuses the item's supplier position number, which ties the surcharge to its
                // line.
                aufAbschlagPos = new()
                {
                    BelegId = beleg.ID,
                    PositionsArt = PositionsArt.Zuschlag,
                    PositionsNummerLieferant = pos.PositionsNummerLieferant,
                    Zuschlagbezeichnung = maxLength(aufAbschlagText, 255),
                    NettoBetragGesamt = aufAbschlagwert
                };
            }

            // For credit notes, the item's amounts become negative whatever their sign in the XML.
            // Values that are already negative, and zero, stay as they are.
            if (beleg.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift))
            {
                // The combined line total is captured before the item is negated. For item 100.00
                // with surcharge 3.00, zeilenSumme is 103.00; the item becomes -100.00 and the
                // surcharge -103.00 - (-100.00) = -3.00. For item 105.00 with surcharge -5.00,
                // zeilenSumme is 100.00; the item becomes -105.00 and the surcharge -100.00 +
                // 105.00 = 5.00.
                decimal zeilenSumme = pos.NettoBetragGesamt + (aufAbschlagPos?.NettoBetragGesamt ?? 0);
                pos.NettoBetragGesamt = EnsureNegativeValue(pos.NettoBetragGesamt);
                pos.NettoBetragEinzelpreisJePE = EnsureNegativeValue(pos.NettoBetragEinzelpreisJePE);
                if (aufAbschlagPos != null)
                {
                    // Item and surcharge position together keep the negated line total.
                    aufAbschlagPos.NettoBetragGesamt = EnsureNegativeValue(zeilenSumme) - pos.NettoBetragGesamt;
                }
            }

            // The delivery note ID is copied without trimming, unlike the header fields.
            if (tradelineItem.DeliveryNoteReferencedDocument != null)
            {
                pos.LieferscheinNummer =
                    tradelineItem.DeliveryNoteReferencedDocument.ID;
            }

            beleg.Positionen.Add(pos);
            if (aufAbschlagPos != null)
            {
                beleg.Positionen.Add(aufAbschlagPos);
            }
        }
    }

    /// <summary>
    /// Parses only the text after the last '-'. "10-3" gives 3, "20" gives 20, and a non-numeric
    /// tail gives 0. Split always yields at least one element, so parts[^1] exists.
    /// </summary>
    private static decimal GetPosNr(string associatedDocumentLineId)
    {
        var parts = associatedDocumentLineId.Split('-');
        return decimal.TryParse(parts[^1], out var posNr) ? posNr : 0;
    }

    private static void GetRechnungsDaten(Beleg beleg, InvoiceDescriptor rechnung, Grosshaendler gh)
    {
        // Set first, because later steps here and in GetPositionsDaten compare against it.
        beleg.BelegArt = GetBelegArt(rechnung);
        // A fresh list, so the positions added later are the only ones.
        beleg.Positionen = new();
        beleg.BelegNummer = SafeTrim(rechnung.InvoiceNo);
        beleg.KundenauftragsNummer = SafeTrim(rechnung.OrderNo);
        beleg.KundenauftragsText = SafeTrim(rechnung.ReferenceOrderNo);
        // VAT ID precedence is the VA registration from the XML, then the value stored for gh,
        // then the FC registration. The gh value is used as stored, not trimmed or upper-cased.
        TaxRegistration? st = rechnung.SellerTaxRegistration.FirstOrDefault(t =>
            t.SchemeID == TaxRegistrationSchemeID.VA);
        // The XML value is upper-cased and then trimmed, so a VA registration of " de123 " gives
        // "DE123".
        if (st != null && !string.IsNullOrEmpty(st.No))
        {
            beleg.LieferantUsStId = SafeTrim(st.No.ToUpper());
        }
        else if (gh != null && !string.IsNullOrEmpty(gh.UsStId))
        {
            beleg.LieferantUsStId = gh.UsStId;
        }
        else
        {
            st = rechnung.SellerTaxRegistration.FirstOrDefault(t =>
                t.SchemeID == TaxRegistrationSchemeID.FC);
            if (st != null && !string.IsNullOrEmpty(st.No))
            {
                beleg.LieferantUsStId = SafeTrim(st.No.ToUpper());
            }
        }

        if (gh != null)
        {
            // Copied as stored for gh, without SafeTrim.
            beleg.LieferantAdressKuerzel = gh.AdrKuerzel;
            beleg.LieferantKatalogName = gh.KatalogName;
            beleg.LieferantenNummer = gh.LieferantenNrGH;
        }

        if (rechnung.DeliveryNoteReferencedDocument != null)
        {
            beleg.VorgangsNummer = SafeTrim(rechnung.DeliveryNoteReferencedDocument.ID);
        }
        if (rechnung.InvoiceDate.HasValue)
        {
            beleg.BelegDatum = rechnung.InvoiceDate.Value;
        }
        if (rechnung.OrderDate.HasValue)
        {
            beleg.BestellDatum = rechnung.OrderDate.Value;
        }
        // The delivery date defaults to the invoice date. ActualDeliveryDate replaces it only when
        // the two lie fewer than 730 whole days apart in either direction; a delivery 9 days
        // before the invoice is accepted, while one 800 days away is logged as an error and the
        // invoice date is kept.
        beleg.LieferDatum = beleg.BelegDatum;
        if (rechnung.ActualDeliveryDate.HasValue)
        {
            if (Math.Abs((beleg.BelegDatum - rechnung.ActualDeliveryDate.Value).Days) < 730)
                beleg.LieferDatum = rechnung.ActualDeliveryDate.Value;
            else
                Log.Error($"Fehler in ZUgferd-Daten für Rechnung {beleg.BelegNummer} von {beleg.LieferantAdressKuerzel}. LieferDatum wird auf RechnungsDatum gesetzt.");
        }
        // Totals are only set when the XML supplies them; otherwise the Beleg defaults remain.
        if (rechnung.GrandTotalAmount.HasValue)
        {
            beleg.BruttoGesamtBetrag = rechnung.GrandTotalAmount.Value;
        }
        if (rechnung.TaxBasisAmount.HasValue)
        {
            beleg.NettoGesamtBetrag = rechnung.TaxBasisAmount.Value;
        }
        if (rechnung.TaxTotalAmount.HasValue)
        {
            beleg.MwStGesamtBetrag = rechnung.TaxTotalAmount.Value;
        }

        // Runs before the credit-note block below. The mappers therefore see the gross total with
        // the XML's own sign, and the Skonto amounts they produce are negated afterwards together
        // with the totals.
        ZahlungskonditionenAusZugferd(beleg, rechnung);

        // Positive totals and Skonto amounts become negative, while SkontoProzent values keep
        // their sign.
        if (beleg.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift))
        {
            beleg.BruttoGesamtBetrag = EnsureNegativeValue(beleg.BruttoGesamtBetrag);
            beleg.NettoGesamtBetrag = EnsureNegativeValue(beleg.NettoGesamtBetrag);
            beleg.MwStGesamtBetrag = EnsureNegativeValue(beleg.MwStGesamtBetrag);
            if (beleg.SkontoBasis.HasValue)
                beleg.SkontoBasis = EnsureNegativeValue(beleg.SkontoBasis.Value);
            if (beleg.SkontoBetrag1.HasValue)
                beleg.SkontoBetrag1 = EnsureNegativeValue(beleg.SkontoBetrag1.Value);
            if (beleg.SkontoBetrag2.HasValue)
                beleg.SkontoBetrag2 = EnsureNegativeValue(beleg.SkontoBetrag2.Value);
            // Only the first referenced invoice is used as ReferenzBeleg.
            var ivrd = rechnung.GetInvoiceReferencedDocuments().FirstOrDefault();
            if (ivrd != null && !string.IsNullOrEmpty(ivrd.ID))
            {
                beleg.ReferenzBeleg = SafeTrim(ivrd.ID);
            }
        }

        // Buyer fields are each trimmed and empty when null; KundenName2 takes the buyer's contact
        // name.
        if (rechnung.Buyer != null)
        {
            beleg.KundenName1 = SafeTrim(rechnung.Buyer.Name);
            beleg.KundenName2 = SafeTrim(rechnung.Buyer.ContactName);
            beleg.KundenName3 = SafeTrim(rechnung.Buyer.AddressLine3);
            beleg.KundenAdressePLZ = SafeTrim(rechnung.Buyer.Postcode);
            beleg.KundenAdresseOrt = SafeTrim(rechnung.Buyer.City);
            beleg.KundenAdresseStrasse = SafeTrim(rechnung.Buyer.Street);
            beleg.KundenNummer = SafeTrim(rechnung.Buyer.ID.ID);
        }
        if (rechnung.BuyerContact != null)
        {
            beleg.Besteller = SafeTrim(rechnung.BuyerContact.Name);
        }
        if (rechnung.ShipTo != null)
        {
            beleg.LieferAdresseName1 = SafeTrim(rechnung.ShipTo.Name);
            beleg.LieferAdresseName2 = SafeTrim(rechnung.ShipTo.ContactName);
            beleg.LieferAdresseName3 = SafeTrim(rechnung.ShipTo.AddressLine3);
            beleg.LieferAdressePLZ = SafeTrim(rechnung.ShipTo.Postcode);
            beleg.LieferAdresseOrt = SafeTrim(rechnung.ShipTo.City);
            beleg.LieferAdresseStrasse = SafeTrim(rechnung.ShipTo.Street);
        }
        if (rechnung.Seller != null)
        {
            beleg.LieferantName1 = SafeTrim(rechnung.Seller.Name);
            beleg.LieferantName2 = SafeTrim(rechnung.Seller.ContactName);
            beleg.LieferantName3 = SafeTrim(rechnung.Seller.AddressLine3);
            beleg.LieferantAdressePLZ = SafeTrim(rechnung.Seller.Postcode);
            beleg.LieferantAdresseOrt = SafeTrim(rechnung.Seller.City);
            beleg.LieferantAdresseStrasse = SafeTrim(rechnung.Seller.Street);
        }

        if (rechnung.SellerContact != null)
        {
            beleg.Sachbearbeiter = SafeTrim(rechnung.SellerContact.Name);
        }
    }

    /// <summary>Text aus ZUGFeRD trimmen; null oder leer ergibt einen leeren Text.</summary>
    private static string SafeTrim(string value)
    {
        // Returns string.Empty for null or empty input, unlike maxLength, which passes null
        // through. Fields filled through SafeTrim are therefore never null.
        try
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return value.Trim();
        }
        catch (Exception)
        {
        }
        return string.Empty;
    }

    /// <summary>
    /// Fälligkeit und Skonto aus den ZUGFeRD-Zahlungsbedingungen ermitteln.
    /// Bei einem Fehler bleiben beide leer.
    /// </summary>
    private static void ZahlungskonditionenAusZugferd(Beleg beleg, InvoiceDescriptor rechnung)
    {
        // Abbuchung is only ever set to true here, never to false, so an existing value survives
        // when the invoice is not a direct debit.
        if (IsAbbuchung(rechnung))
        {
            beleg.Abbuchung = true;
        }

        // Without payment terms, neither due date nor discount is set and no hints are logged.
        if (rechnung.PaymentTerms != null && rechnung.PaymentTerms.Count >= 1)
        {
            try
            {
                // strukturierte Quelle wird 'einmalig' für Skonto und Fälligkeit aufbereitet.
                var bedingungen = Zahlungsbedingungen(rechnung);
                var hinweise = new List<SkontoHinweis>();

                // The due date is set before the discount. The equality check runs after both
                // because it compares the Skonto dates with FaelligkeitsDatum.
                SetFaelligkeitsDatum(beleg, rechnung, bedingungen, hinweise);
                HandleSkonto(beleg, rechnung, bedingungen, hinweise);

                //Zusatz-Check: Fälligkeitstag identisch zum Skontotag wird protokolliert
                hinweise.AddRange(FaelligkeitGleichSkontofrist(beleg));

                ProtokolliereHinweise(beleg, hinweise);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "ZUGFeRD-Rechnung {BelegNummer}: Fehler bei Skonto und Fälligkeit; beides bleibt leer.",
                    beleg.BelegNummer);
                // Clears whatever a mapper had already written before the exception, so no partial
                // result survives. Abbuchung is kept, and hints collected so far are not logged.
                LeereZahlungskonditionen(beleg);
            }
        }
    }

    /// <summary>
    /// Resets the due date and all Skonto fields of both discount levels, including the shared
    /// basis.
    /// </summary>
    private static void LeereZahlungskonditionen(Beleg beleg)
    {
        beleg.FaelligkeitsDatum = null;
        beleg.SkontoBasis = null;
        beleg.SkontoProzent1 = null;
        beleg.SkontoBetrag1 = null;
        beleg.SkontoDatum1 = null;
        beleg.SkontoProzent2 = null;
        beleg.SkontoBetrag2 = null;
        beleg.SkontoDatum2 = null;
    }

    /// <summary>
    /// ZUGFeRD-Zahlungsbedingungen in die von der HT-Logik erwartete Struktur
    /// übersetzen.
    /// </summary>
    private static List<Zahlungsbedingung> Zahlungsbedingungen(InvoiceDescriptor rechnung)
    {
        // Produces one Zahlungsbedingung per payment term, in source order.
        return rechnung.PaymentTerms.Select(paymentTerm =>
        {
            //leerer, null- oder unplausibler Termin gilt als fehlend; dann Rechnungsdatum als Bezug.
            var refDate = PlausiblesDatum(paymentTerm.MaturityDate) ?? rechnung.InvoiceDate;

            // Due days count as structured only with a reference date and a value from 0 to 3650
            // inclusive. With no plausible MaturityDate, invoice date D and DueDays 14 give D+14
            // and the flag true. DueDays of 5000 or null fall back to the plausible MaturityDate,
            // possibly null, with the flag false.
            bool hasStructuredDueDate = refDate.HasValue
                && paymentTerm.DueDays is >= 0 and <= 3650;

            // The last argument marks penalty (VERZUG) terms.
            return new Zahlungsbedingung(
                paymentTerm.Description,
                paymentTerm.Percentage,
                paymentTerm.BaseAmount,
                paymentTerm.ActualAmount,
                PlausiblesDatum(paymentTerm.DueDate),
                //bei plausiblen Zahlungstagen das daraus berechnete Datum, sonst das MaturityDate
                hasStructuredDueDate
                    ? refDate!.Value.AddDays(paymentTerm.DueDays!.Value)
                    : PlausiblesDatum(paymentTerm.MaturityDate),
                hasStructuredDueDate,
                paymentTerm.PaymentTermsType == PaymentTermsType.VERZUG);
        }).ToList();
    }

    /// <summary>
    /// Datumsangaben bis einschließlich 01.01.2010 gelten als unplausibel und fehlend.
    /// </summary>
    private static DateTime? PlausiblesDatum(DateTime? datum)
    {
        // The comparison is strictly greater, so the cutoff day at midnight is implausible while
        // any later time on that same day passes.
        if (datum.HasValue && datum.Value > new DateTime(2010,1,1))
        {
            return datum;
        }
        return null;
    }

    /// <summary>
    /// Bestimme Skonto1 und Skonto 2 in einer tieferen Schicht
    /// unabhängig von rechnung
    /// </summary>
    private static void HandleSkonto(Beleg beleg, InvoiceDescriptor rechnung,
        List<Zahlungsbedingung> bedingungen, List<SkontoHinweis> hinweise)
    {
        // Discounts are only computed when the gross total is at least 0.01 away from zero in
        // either direction. For 0.00 or 0.004 the Skonto fields stay unset.
        if ((beleg.BruttoGesamtBetrag>=0.01m) || beleg.BruttoGesamtBetrag <= -0.01m)
        {
            // Receives the gross total not yet negated, the Gutschrift flag, the amount due, the
            // prepaid amount and the non-blank note texts.
            var result = SkontoMapper.From(bedingungen, new SkontoBeleg(
                    rechnung.InvoiceDate,
                    Brutto:              beleg.BruttoGesamtBetrag,
                    Zahlbetrag:    rechnung.DuePayableAmount,
                    Anzahlung: rechnung.TotalPrepaidAmount,
                    Gutschrift: beleg.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift),
                    Notizen:            rechnung.Notes.Select(n => n.Content).Where(c => !string.IsNullOrWhiteSpace(c)).ToList())
            );
            hinweise.AddRange(result.Hinweise);
            if (result.Skonto1 != null)
            {
                // SkontoBasis comes only from level 1; level 2 sets just its percentage, amount
                // and date.
                beleg.SkontoBasis = result.Skonto1.Basis;
                beleg.SkontoProzent1 = result.Skonto1.Prozent;
                beleg.SkontoBetrag1 = result.Skonto1.Betrag;
                beleg.SkontoDatum1 = result.Skonto1.Datum;
            }
            if (result.Skonto2 != null)
            {
                beleg.SkontoProzent2 = result.Skonto2.Prozent;
                beleg.SkontoBetrag2 = result.Skonto2.Betrag;
                beleg.SkontoDatum2 = result.Skonto2.Datum;
            }
        }
    }
    
    /// <summary>
    /// Bestimme FaelligkeitsDatum über Faelligkeits-Mapper in tieferer Schicht
    /// </summary>
    private static void SetFaelligkeitsDatum(Beleg beleg, InvoiceDescriptor rechnung, List<Zahlungsbedingung> bedingungen, List<SkontoHinweis> hinweise)
    {
        
        // A null Abbuchung counts as false. FaelligkeitsDatum is overwritten even when the mapper
        // returns no date.
        var fr = FaelligkeitsMapper.From(bedingungen, rechnung.InvoiceDate, beleg.Abbuchung.GetValueOrDefault());
        beleg.FaelligkeitsDatum = fr.Datum;
        hinweise.AddRange(fr.Hinweise);
    }

    /// <summary>
    /// Warnt, falls Fälligkeitstag und Skontofrist auf denselben Tag fallen (dann nur ein Termin angegeben).
    /// </summary>
    private static IEnumerable<SkontoHinweis> FaelligkeitGleichSkontofrist(Beleg beleg)
    {
        (decimal? Prozent, decimal? Betrag, DateTime? Datum)[] stufen =
        {
            (beleg.SkontoProzent1, beleg.SkontoBetrag1, beleg.SkontoDatum1),
            (beleg.SkontoProzent2, beleg.SkontoBetrag2, beleg.SkontoDatum2),
        };

        // An iterator, so it reads beleg only when enumerated; the AddRange call right after the
        // mappers does that at once. Each level that has a percentage or amount and a date equal
        // to the due date yields one hint, so 0, 1 or 2 hints result.
        for (int i = 0; i < stufen.Length; i++)
        {
            var (prozent, betrag, datum) = stufen[i];
            if (prozent == null && betrag == null) continue;
            if (datum == null || datum != beleg.FaelligkeitsDatum) continue;

            yield return new SkontoHinweis(
                "FAELLIGKEIT_GLEICH_SKONTOFRIST",
                $"Faelligkeit und Skontofrist {i + 1} fallen auf den {datum.Value:yyyy-MM-dd}; der Beleg nennt " +
                $"nur einen Termin, bei Lastschrift ist es der Einzugstermin.",
                "FaelligkeitsDatum");
        }
    }

    /// <summary>
    /// Hinweise aus dem Freitext werden als Information protokolliert,
    /// alle übrigen Hinweise als Warnung.
    /// </summary>
    private static void ProtokolliereHinweise(Beleg beleg, List<SkontoHinweis> hinweise)
    {
        foreach (var hinweis in hinweise)
        {
            // Codes are compared exactly. Only these two text-derived codes are logged at
            // Information; every other code, including FAELLIGKEIT_GLEICH_SKONTOFRIST, is logged
            // at Warning.
            if (hinweis.Code == "SKONTO_AUS_TEXT" || hinweis.Code == "FAELLIGKEIT_AUS_TEXT")
            {
                Log.Information("ZUGFeRD-Rechnung {BelegNummer}: {Code} ({Feld}) {Text}",
                    beleg.BelegNummer, hinweis.Code, hinweis.Feld, hinweis.Text);
            }
            else
            {
                Log.Warning("ZUGFeRD-Rechnung {BelegNummer}: {Code} ({Feld}) {Text}",
                    beleg.BelegNummer, hinweis.Code, hinweis.Feld, hinweis.Text);
            }
        }
    }

    private static decimal EnsureNegativeValue(decimal value)
    {
        // 5 becomes -5, while -5 and 0 are returned unchanged.
        return value > 0 ? -value : value;
    }

    private static string GetBelegArt(InvoiceDescriptor rechnung)
    {
        var belegArt = BelegArt.Rechnung;
        // A credit note results from type CreditNote or Corrected, or from a grand total that is
        // present and negative; a missing total never causes one. The result is the string form
        // from BelegArtHandler, which is why callers compare against the same conversion.
        if (rechnung.Type == InvoiceType.CreditNote || rechnung.Type == InvoiceType.Corrected ||
            (rechnung.GrandTotalAmount.HasValue && rechnung.GrandTotalAmount < 0.0M))
            belegArt = BelegArt.Gutschrift;
        return BelegArtHandler.FromBelegArt(belegArt);
    }

    private static bool IsAbbuchung(InvoiceDescriptor rechnung)
    {
        // DirectDebit and SEPADirectDebit always count as a debit. StandingAgreement counts only
        // with a mandate reference, a creditor identifier or at least one debtor account. Every
        // other type returns false.
        if (rechnung.PaymentMeans.TypeCode == PaymentMeansTypeCodes.DirectDebit ||
            rechnung.PaymentMeans.TypeCode == PaymentMeansTypeCodes.SEPADirectDebit)
            return true;

        if (rechnung.PaymentMeans.TypeCode == PaymentMeansTypeCodes.StandingAgreement)
        {
            if (!string.IsNullOrWhiteSpace(rechnung.PaymentMeans.SEPAMandateReference)
                || !string.IsNullOrWhiteSpace(rechnung.PaymentMeans.SEPACreditorIdentifier)
                || rechnung.DebitorBankAccounts.Count > 0)
                return true;
        }

        return false;
    }


    private static string maxLength(string text, int length)
    {
        // Null and empty text pass through unchanged. Longer text is cut to its first length
        // characters, so 300 characters become 255.
        if (string.IsNullOrEmpty(text)) return text;
        return text.Length > length ? text.Substring(0, length) : text;
    }
}
