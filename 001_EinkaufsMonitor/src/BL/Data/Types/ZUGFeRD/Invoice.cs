/*
 * Holds one electronic invoice's header as stored data: its number, optional PDF bytes and file
 * name, status, dates, currency, payment and order references, nullable monetary totals and
 * billing period. Its line items are kept only in memory.
 */
using SolmeRo.Common.Data.Types;
using SqlSugar;

namespace EinkaufsMonitor.BL.Data.Types.ZUGFeRD
{
	public class Invoice : Base
	{
		/// <summary>
		/// Limited to 512 characters and part of the index group IndexInvoiceNo.
		/// </summary>
		[SugarColumn(Length = 512, IndexGroupNameList = new string[] { "IndexInvoiceNo" })]
		public string InvoiceNo { get; set; }

		[SugarColumn(IsNullable = true, IsArray = true)]
		public byte[]? PdfFile { get; set; }

		[SugarColumn(IsNullable = true)]
		public string? PdfFileName { get; set; }
		
		[SugarColumn(IsNullable = true)] 
		public InvoiceStatus Status { get; set; }
		
		[SugarColumn(IsNullable = true)]
		public DateTime? InvoiceDate { get; set; }
		
		[SugarColumn(IsNullable = true)]
		public DateTime? OrderDate { get; set; }
		
		[SugarColumn(IsNullable = true)]
		public DateTime? ActualDeliveryDate { get; set; }
		
		public string Currency { get; set; }
		
		/// <summary>
		/// PaymentReference and OrderNo default to empty strings on a new instance, so they are not
		/// null unless explicitly set so.
		/// </summary>
		public string PaymentReference { get; set; } = "";
		
		/// <summary>
		/// Auftragsnummer KW-Api. Kann im BELNR - Feld enthalten sein.
		/// </summary>
		public string OrderNo { get; set; } = "";
		
		public string ReferenceOrderNo { get; set; }
		
		/// <summary>
		/// The totals are nullable, so an amount missing from the source stays distinct from zero.
		/// </summary>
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
		
		[SugarColumn(IsNullable = true)]
		public DateTime? BillingPeriodStart { get; set; }
		
		[SugarColumn(IsNullable = true)]
		public DateTime? BillingPeriodEnd { get; set; }

		[SugarColumn(IsNullable = true)]
		public string? DeliveryNoteReference { get; set; }
		/// <summary>
		/// Excluded from the table, so line items are neither saved nor loaded with the invoice.
		/// Only code in the same assembly can replace the list, which starts empty rather than
		/// null.
		/// </summary>
		[SugarColumn(IsIgnore = true)]
		public List<TradeLine> TradeLines { get; internal set; } = new List<TradeLine>();

	}
}
