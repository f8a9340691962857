// Stand-in for ZUGFeRD-csharp (not served here): the invoice object model that the callers read.
using System;
using System.Collections.Generic;
using System.IO;

namespace s2industries.ZUGFeRD
{
    /// <summary>One electronic invoice, read from CII (ZUGFeRD 2.x, Factur-X, XRechnung), ZUGFeRD 1.0 or UBL XML.</summary>
    public class InvoiceDescriptor
    {
        /// <summary>
        /// The library's InvoiceDescriptor also has a Profile property (Basic, Comfort, Extended,
        /// XRechnung and others) that its readers fill; this stub has no such member.
        /// </summary>
        public string InvoiceNo { get; set; } = string.Empty;
        public DateTime? InvoiceDate { get; set; }
        public InvoiceType Type { get; set; } = InvoiceType.Invoice;
        public List<Note> Notes { get; set; } = new List<Note>();

        public string ReferenceOrderNo { get; set; } = string.Empty;
        public string OrderNo { get; set; } = string.Empty;
        public DateTime? OrderDate { get; set; }

        public Party Seller { get; set; }
        public Contact SellerContact { get; set; }
        public List<TaxRegistration> SellerTaxRegistration { get; set; } = new List<TaxRegistration>();
        public Party Buyer { get; set; }
        public Contact BuyerContact { get; set; }
        public Party ShipTo { get; set; }

        public DateTime? ActualDeliveryDate { get; set; }
        public DeliveryNoteReferencedDocument DeliveryNoteReferencedDocument { get; set; }

        public CurrencyCodes Currency { get; set; } = CurrencyCodes.EUR;
        public string PaymentReference { get; set; } = string.Empty;
        public PaymentMeans PaymentMeans { get; set; } = new PaymentMeans();
        public List<BankAccount> DebitorBankAccounts { get; set; } = new List<BankAccount>();
        public List<PaymentTerms> PaymentTerms { get; set; } = new List<PaymentTerms>();
        public DateTime? BillingPeriodStart { get; set; }
        public DateTime? BillingPeriodEnd { get; set; }

        public decimal? LineTotalAmount { get; set; }
        public decimal? ChargeTotalAmount { get; set; }
        public decimal? AllowanceTotalAmount { get; set; }
        public decimal? TaxBasisAmount { get; set; }
        public decimal? TaxTotalAmount { get; set; }
        public decimal? GrandTotalAmount { get; set; }
        public decimal? RoundingAmount { get; set; }
        public decimal? TotalPrepaidAmount { get; set; }
        public decimal? DuePayableAmount { get; set; }

        public List<TradeLineItem> TradeLineItems { get; set; } = new List<TradeLineItem>();

        internal List<InvoiceReferencedDocument> InvoiceReferencedDocuments { get; } = new List<InvoiceReferencedDocument>();

        /// <summary>Preceding invoices this document refers to (ram:InvoiceReferencedDocument).</summary>
        public List<InvoiceReferencedDocument> GetInvoiceReferencedDocuments() => InvoiceReferencedDocuments;

        /// <summary>Reads the invoice XML from the stream's current position; the stream is left open.</summary>
        public static InvoiceDescriptor Load(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            return CiiReader.Read(stream);
        }

        /// <summary>Reads the invoice XML from a file.</summary>
        public static InvoiceDescriptor Load(string filename)
        {
            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return CiiReader.Read(fs);
            }
        }
    }

    /// <summary>
    /// The library's TradeLineItem also carries a unit code and a global product ID; this stub has
    /// neither, so quantities come without their unit.
    /// </summary>
    public class TradeLineItem
    {
        public AssociatedDocument AssociatedDocument { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string SellerAssignedID { get; set; } = string.Empty;
        public string BuyerAssignedID { get; set; } = string.Empty;
        public decimal BilledQuantity { get; set; }
        public decimal? UnitQuantity { get; set; }
        public decimal? NetUnitPrice { get; set; }
        public decimal? GrossUnitPrice { get; set; }
        public decimal TaxPercent { get; set; }
        public decimal? LineTotalAmount { get; set; }
        public DateTime? BillingPeriodStart { get; set; }
        public DateTime? BillingPeriodEnd { get; set; }
        public DateTime? ActualDeliveryDate { get; set; }
        public DeliveryNoteReferencedDocument DeliveryNoteReferencedDocument { get; set; }

        internal List<TradeCharge> Charges { get; } = new List<TradeCharge>();
        internal List<TradeAllowance> Allowances { get; } = new List<TradeAllowance>();

        internal void AddAllowanceCharge(bool isCharge, decimal amount, string reason)
        {
            if (isCharge)
                Charges.Add(new TradeCharge { ActualAmount = amount, Reason = reason });
            else
                Allowances.Add(new TradeAllowance { ActualAmount = amount, Reason = reason });
        }

        public IList<TradeCharge> GetSpecifiedTradeCharges() => Charges;
        public IList<TradeAllowance> GetSpecifiedTradeAllowances() => Allowances;
    }

    public abstract class AbstractTradeAllowanceCharge
    {
        public bool ChargeIndicator { get; set; }
        public decimal ActualAmount { get; set; }
        public string Reason { get; set; } = string.Empty;
    }

    public class TradeCharge : AbstractTradeAllowanceCharge
    {
        public TradeCharge() { ChargeIndicator = true; }
    }

    public class TradeAllowance : AbstractTradeAllowanceCharge
    {
        public TradeAllowance() { ChargeIndicator = false; }
    }

    /// <summary>
    /// The library's Party also holds a country and a country subdivision; this stub has neither,
    /// so neither reader keeps them.
    /// </summary>
    public class Party
    {
        public GlobalID ID { get; set; } = new GlobalID();
        public string Name { get; set; } = string.Empty;
        /// <summary>Address line one when a line two exists, else null.</summary>
        public string ContactName { get; set; }
        public string Street { get; set; } = string.Empty;
        public string AddressLine3 { get; set; } = string.Empty;
        public string Postcode { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
    }

    /// <summary>
    /// The library's GlobalID pairs the value with an identifier scheme; this stub keeps only the
    /// value.
    /// </summary>
    public class GlobalID
    {
        public string ID { get; set; } = string.Empty;
    }

    public class Contact
    {
        public string Name { get; set; } = string.Empty;
    }

    public class TaxRegistration
    {
        public string No { get; set; } = string.Empty;
        public TaxRegistrationSchemeID SchemeID { get; set; }
    }

    public class PaymentMeans
    {
        public PaymentMeansTypeCodes? TypeCode { get; set; }
        public string SEPAMandateReference { get; set; } = string.Empty;
        public string SEPACreditorIdentifier { get; set; } = string.Empty;
    }

    public class BankAccount
    {
        public string IBAN { get; set; } = string.Empty;
    }

    public class PaymentTerms
    {
        public string Description { get; set; } = string.Empty;
        public DateTime? DueDate { get; set; }
        public PaymentTermsType? PaymentTermsType { get; set; }
        public int? DueDays { get; set; }
        public DateTime? MaturityDate { get; set; }
        public decimal? Percentage { get; set; }
        public decimal? BaseAmount { get; set; }
        public decimal? ActualAmount { get; set; }
    }

    public class Note
    {
        public string Content { get; set; } = string.Empty;
    }

    public class AssociatedDocument
    {
        public string LineID { get; set; } = string.Empty;
    }

    public class DeliveryNoteReferencedDocument
    {
        public string ID { get; set; } = string.Empty;
    }

    public class InvoiceReferencedDocument
    {
        public string ID { get; set; } = string.Empty;
    }
}
