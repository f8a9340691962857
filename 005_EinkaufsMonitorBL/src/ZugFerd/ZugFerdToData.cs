/*
 * Reads a ZUGFeRD invoice with the ZUGFeRD library's InvoiceDescriptor.Load and copies it into the
 * application's own Invoice and TradeLine types. Header amounts, dates and references are copied
 * field by field, and the new invoice is marked as Imported. Each trade line item becomes a
 * TradeLine linked to the invoice and added to its TradeLines collection.
 */
using EinkaufsMonitorBL.Data.Types.ZUGFeRD;
using s2industries.ZUGFeRD;
using System.IO;

namespace EinkaufsMonitorBL.ZugFerd
{
    public static class ZugFerdToData
    {
        /// <summary>
        /// Rechnung aus Datenstream lesen.
        /// </summary>
        /// <param name="stream">Datenstream</param>
        /// <returns>Rechnungsobject</returns>
        public static EinkaufsMonitorBL.Data.Types.ZUGFeRD.Invoice Get(Stream stream)
        {

            // Parsing errors from Load are not caught here and reach the caller.
            var inv = InvoiceDescriptor.Load(stream);


            var invSql = new EinkaufsMonitorBL.Data.Types.ZUGFeRD.Invoice();
            invSql.Status = InvoiceStatus.Imported;
            invSql.OrderNo = inv.OrderNo;
            invSql.OrderDate = inv.OrderDate;
            invSql.InvoiceNo = inv.InvoiceNo;
            invSql.InvoiceDate = inv.InvoiceDate;
            // Currency is stored as the text form of the library's currency value.
            invSql.Currency = inv.Currency.ToString();
            invSql.GrandTotalAmount = inv.GrandTotalAmount;
            invSql.AllowanceTotalAmount = inv.AllowanceTotalAmount;
            invSql.ChargeTotalAmount = inv.ChargeTotalAmount;
            invSql.LineTotalAmount = inv.LineTotalAmount;
            invSql.DuePayableAmount = inv.DuePayableAmount;
            invSql.RoundingAmount = inv.RoundingAmount;
            invSql.TaxTotalAmount = inv.TaxTotalAmount;
            invSql.TaxBasisAmount = inv.TaxBasisAmount;
            invSql.TotalPrepaidAmount = inv.TotalPrepaidAmount;
            invSql.PaymentReference = inv.PaymentReference;
            invSql.ActualDeliveryDate = inv.ActualDeliveryDate;
            invSql.BillingPeriodStart = inv.BillingPeriodStart;
            invSql.BillingPeriodEnd = inv.BillingPeriodEnd;
            invSql.ReferenceOrderNo = inv.ReferenceOrderNo;
            // The delivery note reference is optional; without one, DeliveryNoteReference keeps
            // its default.
            if (inv.DeliveryNoteReferencedDocument != null)
            {
                invSql.DeliveryNoteReference = inv.DeliveryNoteReferencedDocument.ID;
            }


            foreach (var trdtIn in inv.TradeLineItems)
            {
                var trdtSql = new TradeLine();
                // InvoiceId copies the ID the new Invoice holds at this point; the line is also
                // linked through the TradeLines collection below.
                trdtSql.InvoiceId = invSql.ID;
                trdtSql.LineTotalAmount = trdtIn.LineTotalAmount;
                trdtSql.BillingPeriodStart = trdtIn.BillingPeriodStart;
                trdtSql.BillingPeriodEnd = trdtIn.BillingPeriodEnd;
                trdtSql.ActualDeliveryDate = trdtIn.ActualDeliveryDate;
                trdtSql.BilledQuantity = trdtIn.BilledQuantity;
                trdtSql.BuyerAssignedID = trdtIn.BuyerAssignedID;
                trdtSql.Description = trdtIn.Description;
                trdtSql.GrossUnitPrice = trdtIn.GrossUnitPrice;
                trdtSql.Name = trdtIn.Name;
                trdtSql.NetUnitPrice = trdtIn.NetUnitPrice;
                trdtSql.SellerAssignedID = trdtIn.SellerAssignedID;
                trdtSql.TaxPercent = trdtIn.TaxPercent;
                trdtSql.UnitQuantity = trdtIn.UnitQuantity;
                invSql.TradeLines.Add(trdtSql);
            }
            return invSql;
        }
    }

}
