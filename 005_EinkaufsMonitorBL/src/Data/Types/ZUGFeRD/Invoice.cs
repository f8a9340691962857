/*
 * Defines the stored ZUGFeRD invoice header and its line items. Invoice holds the invoice number,
 * the source file, header dates and the monetary totals. Its TradeLines list is not stored with
 * the header; instead, each TradeLine refers back to its invoice through InvoiceId. Nullable dates
 * and amounts let a value absent from the invoice stay null instead of reading as zero or
 * DateTime.MinValue.
 */
using SolmeRo.CommonBL.Data.Types;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.Types.ZUGFeRD
{
    public class Invoice : Base
    {
        /// <summary>
        /// Rechnungsnummer
        /// </summary>
        [SugarColumn(Length = 512, IndexGroupNameList = new string[] { "IndexInvoiceNo" })]
        public string InvoiceNo { get; set; }

        /// <summary>
        /// Die Rechnung als Pdf-Datei (Null, falls nur XML eingelesen wurde)
        /// </summary>
        [SugarColumn(IsNullable = true, IsArray = true)]
        public byte[] PdfFile { get; set; }

        /// <summary>
        /// Der vollständige Dateiname des eingelesenen Pdf bzw. XML-Files
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string PdfFileName { get; set; }

        /// <summary>
        /// In Rechnung gestellte Auftragsnummer
        /// </summary>
        public string OrderNo { get; set; } = "";

        //Abteilung 1 - Kopfdaten
        [SugarColumn(IsNullable = true)]
        public InvoiceStatus Status { get; set; }
        /// <summary>
        /// Each header date is nullable, so a date missing from the source stays null rather than
        /// defaulting.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public DateTime? InvoiceDate { get; set; }
        [SugarColumn(IsNullable = true)]
        public DateTime? OrderDate { get; set; }
        [SugarColumn(IsNullable = true)]
        public DateTime? ActualDeliveryDate { get; set; }
        /// <summary>
        /// Currency and ReferenceOrderNo start as null, while OrderNo and PaymentReference start as
        /// empty strings; none of these four is marked nullable in the mapping.
        /// </summary>
        public string Currency { get; set; }
        public string PaymentReference { get; set; } = "";
        public string ReferenceOrderNo { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? LineTotalAmount { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? ChargeTotalAmount { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? AllowanceTotalAmount { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? TaxBasisAmount { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? TaxTotalAmount { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? GrandTotalAmount { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? TotalPrepaidAmount { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? RoundingAmount { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? DuePayableAmount { get; set; }

        //Abteilung 2 - Positionsdaten
        [SugarColumn(IsIgnore = true)]
        public List<TradeLine> TradeLines { get; internal set; } = new();

        //Abteilung 3 - Weitere Felder
        [SugarColumn(IsNullable = true)]
        public DateTime? BillingPeriodStart { get; set; }
        /// <summary>
        /// The billing period bounds are independent nullable values; nothing in this type requires
        /// the start to lie before the end.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public DateTime? BillingPeriodEnd { get; set; }
        [SugarColumn(IsNullable = true)]
        public string DeliveryNoteReference { get; set; }
    }

    /// <summary>
    /// One invoice line, stored apart from its Invoice and linked back to it only through
    /// InvoiceId.
    /// </summary>
    public class TradeLine : Base
    {
        // Abteilung 1
        public string LineID { get; set; }
        /// <summary>
        /// Identifier of the owning Invoice; because Invoice.TradeLines is not persisted, this
        /// value is the only stored link between a line and its header.
        /// </summary>
        public Guid InvoiceId { get; set; }
        public string SellerAssignedID { get; set; }
        public string BuyerAssignedID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? UnitQuantity { get; set; }
        /// <summary>
        /// BilledQuantity and TaxPercent are non-nullable and read 0 when never set, unlike
        /// UnitQuantity and the unit prices.
        /// </summary>
        public decimal BilledQuantity { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? LineTotalAmount { get; set; }

        //Abteilung 2 - Weitere Felder
        [SugarColumn(IsNullable = true)]
        public DateTime? BillingPeriodStart { get; set; }
        [SugarColumn(IsNullable = true)]
        public DateTime? BillingPeriodEnd { get; set; }

        //Steuerdaten
        public decimal TaxPercent { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? NetUnitPrice { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? GrossUnitPrice { get; set; }
        /// <summary>
        /// Line-level delivery date, nullable like the header's ActualDeliveryDate.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public DateTime? ActualDeliveryDate { get; set; }
    }

}
