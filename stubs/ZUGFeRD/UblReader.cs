// Stand-in for ZUGFeRD-csharp (not served here): reads UBL Invoice-2/CreditNote-2 (XRechnung UBL) into InvoiceDescriptor.
using System;
using System.Linq;
using System.Xml.Linq;
using static s2industries.ZUGFeRD.CiiReader;

namespace s2industries.ZUGFeRD
{
    /// <summary>
    /// Walks ubl:Invoice or ubl:CreditNote by element local names into the members CiiReader fills
    /// from CII. Missing strings become "", missing numbers and dates null.
    /// </summary>
    internal static class UblReader
    {
        /// <summary>Start of the namespaces of the UBL 2 document roots (Invoice-2, CreditNote-2).</summary>
        internal const string Namespace = "urn:oasis:names:specification:ubl:schema:xsd:";

        internal static InvoiceDescriptor Read(XElement root)
        {
            bool creditNote = root.Name.LocalName == "CreditNote";
            var inv = new InvoiceDescriptor
            {
                InvoiceNo = Str(root, "ID"),
                InvoiceDate = Date(El(root, "IssueDate")),
                Type = CodeLists.FromNumericCode<InvoiceType>(Str(root, creditNote ? "CreditNoteTypeCode" : "InvoiceTypeCode")),
                ReferenceOrderNo = Str(root, "BuyerReference"),
                OrderNo = Str(root, "OrderReference", "ID"),
                OrderDate = Date(El(root, "OrderReference", "IssueDate"))
            };
            foreach (XElement note in Els(root, "Note"))
            {
                inv.Notes.Add(new Note { Content = note.Value });
            }

            XElement seller = El(root, "AccountingSupplierParty", "Party");
            inv.Seller = ReadParty(seller);
            inv.SellerContact = ReadContact(seller);
            foreach (XElement scheme in Els(seller, "PartyTaxScheme"))
            {
                // UBL names the VAT ID's scheme "VAT"; the tax number's is "FC" as in CII.
                string schemeId = Str(scheme, "TaxScheme", "ID").Trim();
                inv.SellerTaxRegistration.Add(new TaxRegistration
                {
                    No = Str(scheme, "CompanyID").Trim(),
                    SchemeID = schemeId == "VAT" ? TaxRegistrationSchemeID.VA : CodeLists.FromName<TaxRegistrationSchemeID>(schemeId)
                });
            }
            XElement buyer = El(root, "AccountingCustomerParty", "Party");
            inv.Buyer = ReadParty(buyer);
            inv.BuyerContact = ReadContact(buyer);

            XElement delivery = El(root, "Delivery");
            XElement location = El(delivery, "DeliveryLocation");
            if (location != null)
            {
                inv.ShipTo = ReadAddress(El(location, "Address"));
                inv.ShipTo.Name = Str(delivery, "DeliveryParty", "PartyName", "Name");
            }
            inv.ActualDeliveryDate = Date(El(delivery, "ActualDeliveryDate"));
            XElement despatch = El(root, "DespatchDocumentReference");
            if (despatch != null)
            {
                inv.DeliveryNoteReferencedDocument = new DeliveryNoteReferencedDocument { ID = Str(despatch, "ID") };
            }

            XElement means = El(root, "PaymentMeans");
            if (El(means, "PaymentMeansCode") != null)
            {
                inv.PaymentMeans.TypeCode = CodeLists.FromNumericCode<PaymentMeansTypeCodes>(Str(means, "PaymentMeansCode"));
            }
            inv.PaymentMeans.SEPAMandateReference = Str(means, "PaymentMandate", "ID");
            inv.PaymentMeans.SEPACreditorIdentifier = Els(seller, "PartyIdentification").Select(p => El(p, "ID"))
                .FirstOrDefault(id => (string)id?.Attribute("schemeID") == "SEPA")?.Value ?? string.Empty;
            foreach (XElement account in Els(El(means, "PaymentMandate"), "PayerFinancialAccount"))
            {
                inv.DebitorBankAccounts.Add(new BankAccount { IBAN = Str(account, "ID") });
            }
            foreach (XElement terms in Els(root, "PaymentTerms"))
            {
                inv.PaymentTerms.Add(new PaymentTerms { Description = Str(terms, "Note").TrimEnd(), DueDate = Date(El(root, "DueDate")) });
            }

            XElement sum = El(root, "LegalMonetaryTotal");
            inv.TaxBasisAmount = Dec(El(sum, "TaxExclusiveAmount"));
            inv.TaxTotalAmount = Dec(El(root, "TaxTotal", "TaxAmount"));
            inv.GrandTotalAmount = Dec(El(sum, "TaxInclusiveAmount"));
            inv.TotalPrepaidAmount = Dec(El(sum, "PrepaidAmount"));
            inv.DuePayableAmount = Dec(El(sum, "PayableAmount"));
            foreach (XElement refDoc in Els(root, "BillingReference").Select(b => El(b, "InvoiceDocumentReference")).Where(d => d != null))
            {
                inv.InvoiceReferencedDocuments.Add(new InvoiceReferencedDocument { ID = Str(refDoc, "ID") });
            }

            foreach (XElement line in Els(root, creditNote ? "CreditNoteLine" : "InvoiceLine"))
            {
                inv.TradeLineItems.Add(ReadLine(line, creditNote));
            }
            return inv;
        }

        private static TradeLineItem ReadLine(XElement line, bool creditNote)
        {
            XElement product = El(line, "Item");
            var item = new TradeLineItem
            {
                AssociatedDocument = new AssociatedDocument { LineID = Str(line, "ID") },
                Name = Str(product, "Name"),
                Description = Str(product, "Description"),
                SellerAssignedID = Str(product, "SellersItemIdentification", "ID"),
                BuyerAssignedID = Str(product, "BuyersItemIdentification", "ID"),
                TaxPercent = Dec(El(product, "ClassifiedTaxCategory", "Percent")) ?? 0m,
                BilledQuantity = Dec(El(line, creditNote ? "CreditedQuantity" : "InvoicedQuantity")) ?? 0m,
                NetUnitPrice = Dec(El(line, "Price", "PriceAmount")),
                UnitQuantity = Dec(El(line, "Price", "BaseQuantity")),
                LineTotalAmount = Dec(El(line, "LineExtensionAmount"))
            };
            foreach (XElement ac in Els(line, "AllowanceCharge"))
            {
                bool isCharge = string.Equals(Str(ac, "ChargeIndicator").Trim(), "true", StringComparison.OrdinalIgnoreCase);
                item.AddAllowanceCharge(isCharge, Dec(El(ac, "Amount")) ?? 0m, Str(ac, "AllowanceChargeReason"));
            }
            return item;
        }

        /// <summary>cac:Party: identification, name (or the legal entity's registered name) and postal address.</summary>
        private static Party ReadParty(XElement party)
        {
            if (party == null) return null;
            // cac:Country/cbc:IdentificationCode is not read, because this stub's Party has no
            // country; the library's UBL reader sets Party.Country from it.
            Party p = ReadAddress(El(party, "PostalAddress"));
            p.ID = new GlobalID { ID = Str(party, "PartyIdentification", "ID") };
            p.Name = Str(party, "PartyName", "Name");
            if (p.Name.Length == 0)
            {
                p.Name = Str(party, "PartyLegalEntity", "RegistrationName");
            }
            return p;
        }

        /// <summary>A UBL address: street line, line two as AddressLine3 (else line three), no contact name.</summary>
        private static Party ReadAddress(XElement address)
        {
            string lineTwo = Str(address, "AdditionalStreetName");
            return new Party
            {
                Street = Str(address, "StreetName"),
                AddressLine3 = lineTwo.Length > 0 ? lineTwo : Str(address, "AddressLine", "Line"),
                Postcode = Str(address, "PostalZone"),
                City = Str(address, "CityName")
            };
        }

        private static Contact ReadContact(XElement party)
        {
            XElement contact = El(party, "Contact");
            return contact == null ? null : new Contact { Name = Str(contact, "Name") };
        }
    }
}
