// Stand-in for ZUGFeRD-csharp (not served here): reads Cross Industry Invoice XML (ZUGFeRD 2.x, Factur-X, XRechnung CII)
// and ZUGFeRD 1.0 (CrossIndustryDocument) into InvoiceDescriptor; UBL goes to UblReader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace s2industries.ZUGFeRD
{
    /// <summary>
    /// Walks rsm:CrossIndustryInvoice, or ZUGFeRD 1.0's rsm:CrossIndustryDocument, by element local
    /// names (prefixes and namespace URIs are not checked). Missing strings become "", missing
    /// numbers and dates null.
    /// </summary>
    internal static class CiiReader
    {
        /// <summary>The element names in which ZUGFeRD 1.0 differs from CII 2.x.</summary>
        private sealed record Names(string Document, string Transaction, string Agreement, string Delivery,
            string Settlement, string HeaderSum, string RefID, string OrderDate, string LineAgreement,
            string LineDelivery, string LineSettlement, string TaxPercent, string LineSum);

        private static readonly Names Cii = new("ExchangedDocument", "SupplyChainTradeTransaction",
            "ApplicableHeaderTradeAgreement", "ApplicableHeaderTradeDelivery", "ApplicableHeaderTradeSettlement",
            "SpecifiedTradeSettlementHeaderMonetarySummation", "IssuerAssignedID", "FormattedIssueDateTime",
            "SpecifiedLineTradeAgreement", "SpecifiedLineTradeDelivery", "SpecifiedLineTradeSettlement",
            "RateApplicablePercent", "SpecifiedTradeSettlementLineMonetarySummation");

        private static readonly Names Zugferd1 = new("HeaderExchangedDocument", "SpecifiedSupplyChainTradeTransaction",
            "ApplicableSupplyChainTradeAgreement", "ApplicableSupplyChainTradeDelivery", "ApplicableSupplyChainTradeSettlement",
            "SpecifiedTradeSettlementMonetarySummation", "ID", "IssueDateTime",
            "SpecifiedSupplyChainTradeAgreement", "SpecifiedSupplyChainTradeDelivery", "SpecifiedSupplyChainTradeSettlement",
            "ApplicablePercent", "SpecifiedTradeSettlementMonetarySummation");

        internal static InvoiceDescriptor Read(Stream stream)
        {
            XDocument doc;
            try
            {
                doc = XDocument.Load(stream, LoadOptions.None);
            }
            catch (System.Xml.XmlException ex)
            {
                throw new NotSupportedException("No ZUGFeRD invoice reader was able to parse this stream!", ex);
            }
            XElement root = doc.Root;
            switch (root?.Name.LocalName)
            {
                case "CrossIndustryInvoice":
                    return Read(root, Cii);
                case "CrossIndustryDocument":
                    return Read(root, Zugferd1);
                case "Invoice":
                case "CreditNote":
                    if (root.Name.NamespaceName.StartsWith(UblReader.Namespace, StringComparison.Ordinal))
                        return UblReader.Read(root);
                    break;
            }
            throw new NotSupportedException("No ZUGFeRD invoice reader was able to parse this stream! Root element: "
                + root?.Name.LocalName);
        }

        private static InvoiceDescriptor Read(XElement root, Names n)
        {
            var inv = new InvoiceDescriptor();

            // Unlike the library's readers, this stub never reads ExchangedDocumentContext, so no
            // profile or guideline ID is taken from the document.
            XElement exDoc = El(root, n.Document);
            inv.InvoiceNo = Str(exDoc, "ID");
            inv.Type = CodeLists.FromNumericCode<InvoiceType>(Str(exDoc, "TypeCode"));
            inv.InvoiceDate = Date(El(exDoc, "IssueDateTime"));
            foreach (XElement note in Els(exDoc, "IncludedNote"))
            {
                inv.Notes.Add(new Note { Content = Str(note, "Content") });
            }

            XElement trans = El(root, n.Transaction);
            foreach (XElement line in Els(trans, "IncludedSupplyChainTradeLineItem"))
            {
                inv.TradeLineItems.Add(ReadLine(line, n));
            }

            XElement agreement = El(trans, n.Agreement);
            inv.ReferenceOrderNo = Str(agreement, "BuyerReference");
            XElement seller = El(agreement, "SellerTradeParty");
            inv.Seller = ReadParty(seller);
            inv.SellerContact = ReadContact(seller);
            foreach (XElement reg in Els(seller, "SpecifiedTaxRegistration"))
            {
                XElement id = El(reg, "ID");
                if (id == null) continue;
                inv.SellerTaxRegistration.Add(new TaxRegistration
                {
                    No = id.Value.Trim(),
                    SchemeID = CodeLists.FromName<TaxRegistrationSchemeID>((string)id.Attribute("schemeID"))
                });
            }
            XElement buyer = El(agreement, "BuyerTradeParty");
            inv.Buyer = ReadParty(buyer);
            inv.BuyerContact = ReadContact(buyer);
            XElement order = El(agreement, "BuyerOrderReferencedDocument");
            inv.OrderNo = Str(order, n.RefID);
            inv.OrderDate = Date(El(order, n.OrderDate));

            XElement delivery = El(trans, n.Delivery);
            inv.ShipTo = ReadParty(El(delivery, "ShipToTradeParty"));
            inv.ActualDeliveryDate = Date(El(delivery, "ActualDeliverySupplyChainEvent", "OccurrenceDateTime"));
            inv.DeliveryNoteReferencedDocument = ReadDeliveryNote(El(delivery, "DeliveryNoteReferencedDocument"), n);

            XElement settlement = El(trans, n.Settlement);
            ReadSettlement(inv, settlement, n);
            return inv;
        }

        private static void ReadSettlement(InvoiceDescriptor inv, XElement settlement, Names n)
        {
            string currency = Str(settlement, "InvoiceCurrencyCode").Trim();
            if (currency.Length > 0)
            {
                inv.Currency = CodeLists.FromName<CurrencyCodes>(currency);
            }
            inv.PaymentReference = Str(settlement, "PaymentReference");
            inv.PaymentMeans.SEPACreditorIdentifier = Str(settlement, "CreditorReferenceID");

            List<XElement> means = Els(settlement, "SpecifiedTradeSettlementPaymentMeans").ToList();
            XElement firstCoded = means.FirstOrDefault(m => El(m, "TypeCode") != null);
            if (firstCoded != null)
            {
                inv.PaymentMeans.TypeCode = CodeLists.FromNumericCode<PaymentMeansTypeCodes>(Str(firstCoded, "TypeCode"));
            }
            foreach (XElement account in means.SelectMany(m => Els(m, "PayerPartyDebtorFinancialAccount")))
            {
                inv.DebitorBankAccounts.Add(new BankAccount { IBAN = Str(account, "IBANID") });
            }

            XElement period = El(settlement, "BillingSpecifiedPeriod");
            inv.BillingPeriodStart = Date(El(period, "StartDateTime"));
            inv.BillingPeriodEnd = Date(El(period, "EndDateTime"));

            foreach (XElement terms in Els(settlement, "SpecifiedTradePaymentTerms"))
            {
                inv.PaymentTerms.Add(ReadPaymentTerms(terms));
                string mandate = Str(terms, "DirectDebitMandateID");
                if (mandate.Length > 0 && inv.PaymentMeans.SEPAMandateReference.Length == 0)
                {
                    inv.PaymentMeans.SEPAMandateReference = mandate;
                }
            }

            XElement sum = El(settlement, n.HeaderSum);
            inv.LineTotalAmount = Dec(El(sum, "LineTotalAmount"));
            inv.ChargeTotalAmount = Dec(El(sum, "ChargeTotalAmount"));
            inv.AllowanceTotalAmount = Dec(El(sum, "AllowanceTotalAmount"));
            inv.TaxBasisAmount = Dec(El(sum, "TaxBasisTotalAmount"));
            inv.TaxTotalAmount = Dec(TaxTotalInInvoiceCurrency(sum, Str(settlement, "InvoiceCurrencyCode").Trim()));
            inv.GrandTotalAmount = Dec(El(sum, "GrandTotalAmount"));
            inv.RoundingAmount = Dec(El(sum, "RoundingAmount"));
            inv.TotalPrepaidAmount = Dec(El(sum, "TotalPrepaidAmount"));
            inv.DuePayableAmount = Dec(El(sum, "DuePayableAmount"));

            foreach (XElement refDoc in Els(settlement, "InvoiceReferencedDocument"))
            {
                inv.InvoiceReferencedDocuments.Add(new InvoiceReferencedDocument { ID = Str(refDoc, n.RefID) });
            }
        }

        /// <summary>TaxTotalAmount may appear twice (invoice and accounting currency); the invoice currency one wins.</summary>
        private static XElement TaxTotalInInvoiceCurrency(XElement sum, string currency)
        {
            List<XElement> totals = Els(sum, "TaxTotalAmount").ToList();
            return totals.FirstOrDefault(t => string.Equals(((string)t.Attribute("currencyID"))?.Trim(), currency,
                       StringComparison.OrdinalIgnoreCase))
                   ?? totals.FirstOrDefault();
        }

        private static PaymentTerms ReadPaymentTerms(XElement terms)
        {
            var pt = new PaymentTerms
            {
                Description = Str(terms, "Description").TrimEnd(),
                DueDate = Date(El(terms, "DueDateDateTime"))
            };
            XElement block = El(terms, "ApplicableTradePaymentDiscountTerms");
            PaymentTermsType kind = PaymentTermsType.SKONTO;
            if (block == null)
            {
                block = El(terms, "ApplicableTradePaymentPenaltyTerms");
                kind = PaymentTermsType.VERZUG;
            }
            if (block != null)
            {
                pt.Percentage = Dec(El(block, "CalculationPercent"));
                pt.BaseAmount = Dec(El(block, "BasisAmount"));
                pt.ActualAmount = Dec(El(block, kind == PaymentTermsType.SKONTO ? "ActualDiscountAmount" : "ActualPenaltyAmount"));
                pt.MaturityDate = Date(El(block, "BasisDateTime"));
                XElement measure = El(block, "BasisPeriodMeasure");
                if (measure != null && string.Equals(((string)measure.Attribute("unitCode"))?.Trim(), "DAY", StringComparison.OrdinalIgnoreCase))
                {
                    decimal? days = Dec(measure);
                    if (days.HasValue) pt.DueDays = (int)decimal.Truncate(days.Value);
                }
                if (pt.Percentage.HasValue)
                {
                    pt.PaymentTermsType = kind;
                }
            }
            return pt;
        }

        private static TradeLineItem ReadLine(XElement line, Names n)
        {
            var item = new TradeLineItem();
            XElement assoc = El(line, "AssociatedDocumentLineDocument");
            if (assoc != null)
            {
                item.AssociatedDocument = new AssociatedDocument { LineID = Str(assoc, "LineID") };
            }

            XElement product = El(line, "SpecifiedTradeProduct");
            item.Name = Str(product, "Name");
            item.Description = Str(product, "Description");
            item.SellerAssignedID = Str(product, "SellerAssignedID");
            item.BuyerAssignedID = Str(product, "BuyerAssignedID");

            XElement agreement = El(line, n.LineAgreement);
            XElement net = El(agreement, "NetPriceProductTradePrice");
            XElement gross = El(agreement, "GrossPriceProductTradePrice");
            item.NetUnitPrice = Dec(El(net, "ChargeAmount"));
            item.GrossUnitPrice = Dec(El(gross, "ChargeAmount"));
            item.UnitQuantity = Dec(El(net, "BasisQuantity")) ?? Dec(El(gross, "BasisQuantity"));

            XElement delivery = El(line, n.LineDelivery);
            // The unitCode attribute of BilledQuantity is dropped, because this stub's
            // TradeLineItem has no unit code, unlike the library's.
            item.BilledQuantity = Dec(El(delivery, "BilledQuantity")) ?? 0m;
            item.ActualDeliveryDate = Date(El(delivery, "ActualDeliverySupplyChainEvent", "OccurrenceDateTime"));
            item.DeliveryNoteReferencedDocument = ReadDeliveryNote(El(delivery, "DeliveryNoteReferencedDocument"), n);

            XElement settlement = El(line, n.LineSettlement);
            item.TaxPercent = Dec(El(settlement, "ApplicableTradeTax", n.TaxPercent)) ?? 0m;
            XElement period = El(settlement, "BillingSpecifiedPeriod");
            item.BillingPeriodStart = Date(El(period, "StartDateTime"));
            item.BillingPeriodEnd = Date(El(period, "EndDateTime"));
            item.LineTotalAmount = Dec(El(settlement, n.LineSum, "LineTotalAmount"));

            foreach (XElement ac in Els(settlement, "SpecifiedTradeAllowanceCharge"))
            {
                bool isCharge = string.Equals(Str(ac, "ChargeIndicator", "Indicator").Trim(), "true", StringComparison.OrdinalIgnoreCase);
                item.AddAllowanceCharge(isCharge, Dec(El(ac, "ActualAmount")) ?? 0m, Str(ac, "Reason"));
            }
            return item;
        }

        private static Party ReadParty(XElement party)
        {
            if (party == null) return null;
            var p = new Party
            {
                ID = new GlobalID { ID = Str(party, "ID") },
                Name = Str(party, "Name")
            };
            // The address's CountryID is not read, because this stub's Party has no country; the
            // library's reader sets Party.Country from it.
            XElement address = El(party, "PostalTradeAddress");
            p.Postcode = Str(address, "PostcodeCode");
            p.City = Str(address, "CityName");
            p.AddressLine3 = Str(address, "LineThree");
            string lineOne = Str(address, "LineOne");
            if (El(address, "LineTwo") != null)
            {
                p.ContactName = lineOne;
                p.Street = Str(address, "LineTwo");
            }
            else
            {
                p.ContactName = null;
                p.Street = lineOne;
            }
            return p;
        }

        private static Contact ReadContact(XElement party)
        {
            XElement contact = El(party, "DefinedTradeContact");
            return contact == null ? null : new Contact { Name = Str(contact, "PersonName") };
        }

        private static DeliveryNoteReferencedDocument ReadDeliveryNote(XElement doc, Names n)
        {
            return doc == null ? null : new DeliveryNoteReferencedDocument { ID = Str(doc, n.RefID) };
        }

        // ---- helpers: children by local name, values (UblReader uses them too) ----

        internal static IEnumerable<XElement> Els(XElement parent, string localName)
        {
            if (parent == null) return Enumerable.Empty<XElement>();
            return parent.Elements().Where(e => e.Name.LocalName == localName);
        }

        internal static XElement El(XElement parent, params string[] path)
        {
            XElement current = parent;
            foreach (string name in path)
            {
                if (current == null) return null;
                current = Els(current, name).FirstOrDefault();
            }
            return current;
        }

        internal static string Str(XElement parent, params string[] path)
        {
            return El(parent, path)?.Value ?? string.Empty;
        }

        internal static decimal? Dec(XElement element)
        {
            string text = element?.Value.Trim();
            if (string.IsNullOrEmpty(text)) return null;
            return decimal.TryParse(text, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out decimal d)
                ? d : (decimal?)null;
        }

        /// <summary>
        /// Date from a holder element such as ram:IssueDateTime, whose udt:/qdt:DateTimeString has
        /// format 102 (yyyyMMdd); also accepts 610 (yyyyMM, first of month), and an element holding an
        /// ISO date itself (UBL's cbc:IssueDate, ZUGFeRD 1.0's order date).
        /// </summary>
        internal static DateTime? Date(XElement holder)
        {
            if (holder == null) return null;
            XElement s = El(holder, "DateTimeString") ?? holder;
            string text = s.Value.Trim();
            if (text.Length == 0) return null;
            string format = ((string)s.Attribute("format"))?.Trim();
            string pattern = format == "610" ? "yyyyMM" : "yyyyMMdd";
            if (DateTime.TryParseExact(text, pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
            {
                return dt;
            }
            // An ISO date: UBL's own form, tolerated in CII where format 102 was expected.
            return DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)
                ? dt : (DateTime?)null;
        }
    }
}
