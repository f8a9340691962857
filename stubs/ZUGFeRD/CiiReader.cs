// Stand-in for ZUGFeRD-csharp (not served here): reads Cross Industry Invoice XML (ZUGFeRD 2.x, Factur-X, XRechnung CII) into InvoiceDescriptor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace s2industries.ZUGFeRD
{
    /// <summary>
    /// Walks rsm:CrossIndustryInvoice by element local names (prefixes and namespace URIs are not
    /// checked). Missing strings become "", missing numbers and dates null.
    /// </summary>
    internal static class CiiReader
    {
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
            if (root == null || root.Name.LocalName != "CrossIndustryInvoice")
            {
                throw new NotSupportedException("No ZUGFeRD invoice reader was able to parse this stream! Root element: "
                    + root?.Name.LocalName);
            }

            var inv = new InvoiceDescriptor();

            XElement exDoc = El(root, "ExchangedDocument");
            inv.InvoiceNo = Str(exDoc, "ID");
            inv.Type = CodeLists.FromNumericCode<InvoiceType>(Str(exDoc, "TypeCode"));
            inv.InvoiceDate = Date(El(exDoc, "IssueDateTime"));
            foreach (XElement note in Els(exDoc, "IncludedNote"))
            {
                inv.Notes.Add(new Note { Content = Str(note, "Content") });
            }

            XElement trans = El(root, "SupplyChainTradeTransaction");
            foreach (XElement line in Els(trans, "IncludedSupplyChainTradeLineItem"))
            {
                inv.TradeLineItems.Add(ReadLine(line));
            }

            XElement agreement = El(trans, "ApplicableHeaderTradeAgreement");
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
            inv.OrderNo = Str(order, "IssuerAssignedID");
            inv.OrderDate = Date(El(order, "FormattedIssueDateTime"));

            XElement delivery = El(trans, "ApplicableHeaderTradeDelivery");
            inv.ShipTo = ReadParty(El(delivery, "ShipToTradeParty"));
            inv.ActualDeliveryDate = Date(El(delivery, "ActualDeliverySupplyChainEvent", "OccurrenceDateTime"));
            inv.DeliveryNoteReferencedDocument = ReadDeliveryNote(El(delivery, "DeliveryNoteReferencedDocument"));

            XElement settlement = El(trans, "ApplicableHeaderTradeSettlement");
            ReadSettlement(inv, settlement);
            return inv;
        }

        private static void ReadSettlement(InvoiceDescriptor inv, XElement settlement)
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

            XElement sum = El(settlement, "SpecifiedTradeSettlementHeaderMonetarySummation");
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
                inv.InvoiceReferencedDocuments.Add(new InvoiceReferencedDocument { ID = Str(refDoc, "IssuerAssignedID") });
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

        private static TradeLineItem ReadLine(XElement line)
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

            XElement agreement = El(line, "SpecifiedLineTradeAgreement");
            XElement net = El(agreement, "NetPriceProductTradePrice");
            XElement gross = El(agreement, "GrossPriceProductTradePrice");
            item.NetUnitPrice = Dec(El(net, "ChargeAmount"));
            item.GrossUnitPrice = Dec(El(gross, "ChargeAmount"));
            item.UnitQuantity = Dec(El(net, "BasisQuantity")) ?? Dec(El(gross, "BasisQuantity"));

            XElement delivery = El(line, "SpecifiedLineTradeDelivery");
            item.BilledQuantity = Dec(El(delivery, "BilledQuantity")) ?? 0m;
            item.ActualDeliveryDate = Date(El(delivery, "ActualDeliverySupplyChainEvent", "OccurrenceDateTime"));
            item.DeliveryNoteReferencedDocument = ReadDeliveryNote(El(delivery, "DeliveryNoteReferencedDocument"));

            XElement settlement = El(line, "SpecifiedLineTradeSettlement");
            item.TaxPercent = Dec(El(settlement, "ApplicableTradeTax", "RateApplicablePercent")) ?? 0m;
            XElement period = El(settlement, "BillingSpecifiedPeriod");
            item.BillingPeriodStart = Date(El(period, "StartDateTime"));
            item.BillingPeriodEnd = Date(El(period, "EndDateTime"));
            item.LineTotalAmount = Dec(El(settlement, "SpecifiedTradeSettlementLineMonetarySummation", "LineTotalAmount"));

            foreach (XElement ac in Els(settlement, "SpecifiedTradeAllowanceCharge"))
            {
                bool isCharge = string.Equals(Str(ac, "ChargeIndicator", "Indicator").Trim(), "true", StringComparison.OrdinalIgnoreCase);
                decimal amount = Dec(El(ac, "ActualAmount")) ?? 0m;
                string reason = Str(ac, "Reason");
                if (isCharge)
                    item.Charges.Add(new TradeCharge { ActualAmount = amount, Reason = reason });
                else
                    item.Allowances.Add(new TradeAllowance { ActualAmount = amount, Reason = reason });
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

        private static DeliveryNoteReferencedDocument ReadDeliveryNote(XElement doc)
        {
            return doc == null ? null : new DeliveryNoteReferencedDocument { ID = Str(doc, "IssuerAssignedID") };
        }

        // ---- helpers: children by local name, values ----

        private static IEnumerable<XElement> Els(XElement parent, string localName)
        {
            if (parent == null) return Enumerable.Empty<XElement>();
            return parent.Elements().Where(e => e.Name.LocalName == localName);
        }

        private static XElement El(XElement parent, params string[] path)
        {
            XElement current = parent;
            foreach (string name in path)
            {
                if (current == null) return null;
                current = Els(current, name).FirstOrDefault();
            }
            return current;
        }

        private static string Str(XElement parent, params string[] path)
        {
            return El(parent, path)?.Value ?? string.Empty;
        }

        private static decimal? Dec(XElement element)
        {
            string text = element?.Value.Trim();
            if (string.IsNullOrEmpty(text)) return null;
            return decimal.TryParse(text, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out decimal d)
                ? d : (decimal?)null;
        }

        /// <summary>
        /// Date from a holder element such as ram:IssueDateTime, whose udt:/qdt:DateTimeString has
        /// format 102 (yyyyMMdd); also accepts 610 (yyyyMM, first of month).
        /// </summary>
        private static DateTime? Date(XElement holder)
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
            // Tolerated: an ISO date written where format 102 was expected.
            return DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)
                ? dt : (DateTime?)null;
        }
    }
}
