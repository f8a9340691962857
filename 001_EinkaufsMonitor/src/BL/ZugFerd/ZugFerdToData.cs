/*
 * Loads a ZUGFeRD invoice from an XML stream through the s2industries ZUGFeRD library and maps it
 * onto the application's Invoice and TradeLine types. Header totals, dates and references are
 * copied field by field, and the invoice is marked Imported. Each trade line item becomes a
 * TradeLine linked to the invoice through its ID.
 */
using EinkaufsMonitor.BL.Data.Types.ZUGFeRD;
using InvoiceStatus = EinkaufsMonitor.BL.Data.Types.ZUGFeRD.InvoiceStatus;

namespace EinkaufsMonitor.BL.ZugFerd
{
    public static class ZugFerdToData
    {
        /// <summary>
        /// The stream must contain the XML itself, such as a stream returned by PDFtoXML, not the
        /// PDF.
        /// </summary>
        public static Invoice Get(Stream stream)
        {
            var zugferdInvoice = s2industries.ZUGFeRD.InvoiceDescriptor.Load(stream);
            var invoice = new Invoice();

            invoice.Status = InvoiceStatus.Imported;

            invoice.OrderNo = zugferdInvoice.OrderNo;
            invoice.OrderDate = zugferdInvoice.OrderDate;

            invoice.InvoiceNo = zugferdInvoice.InvoiceNo;
            invoice.InvoiceDate = zugferdInvoice.InvoiceDate;
            // The currency is stored as text through ToString.
            invoice.Currency = zugferdInvoice.Currency.ToString();

            invoice.GrandTotalAmount = zugferdInvoice.GrandTotalAmount;
            invoice.AllowanceTotalAmount = zugferdInvoice.AllowanceTotalAmount;
            invoice.ChargeTotalAmount = zugferdInvoice.ChargeTotalAmount;
            invoice.LineTotalAmount = zugferdInvoice.LineTotalAmount;
            invoice.DuePayableAmount = zugferdInvoice.DuePayableAmount;
            invoice.RoundingAmount = zugferdInvoice.RoundingAmount;
            invoice.TaxTotalAmount = zugferdInvoice.TaxTotalAmount;
            invoice.TaxBasisAmount = zugferdInvoice.TaxBasisAmount;
            invoice.TotalPrepaidAmount = zugferdInvoice.TotalPrepaidAmount;
            invoice.PaymentReference = zugferdInvoice.PaymentReference;

            invoice.ActualDeliveryDate = zugferdInvoice.ActualDeliveryDate;
            invoice.BillingPeriodStart = zugferdInvoice.BillingPeriodStart;
            invoice.BillingPeriodEnd = zugferdInvoice.BillingPeriodEnd;

            invoice.ReferenceOrderNo = zugferdInvoice.ReferenceOrderNo;
            // Only the delivery note's ID is kept, and only when the document carries a delivery
            // note reference.
            if (zugferdInvoice.DeliveryNoteReferencedDocument != null)
            {
                invoice.DeliveryNoteReference = zugferdInvoice.DeliveryNoteReferencedDocument.ID;
            }

            foreach (var zugferdTradeLine in zugferdInvoice.TradeLineItems)
            {
                var tradeLine = new TradeLine();
                // Links each line through the ID that the new Invoice holds at this point.
                tradeLine.InvoiceId = invoice.ID;
                tradeLine.LineTotalAmount = zugferdTradeLine.LineTotalAmount;
                tradeLine.BillingPeriodStart = zugferdTradeLine.BillingPeriodStart;
                tradeLine.BillingPeriodEnd = zugferdTradeLine.BillingPeriodEnd;
                tradeLine.ActualDeliveryDate = zugferdTradeLine.ActualDeliveryDate;
                tradeLine.BilledQuantity = zugferdTradeLine.BilledQuantity;
                tradeLine.BuyerAssignedID = zugferdTradeLine.BuyerAssignedID;
                tradeLine.Description = zugferdTradeLine.Description;
                tradeLine.GrossUnitPrice = zugferdTradeLine.GrossUnitPrice;
                tradeLine.Name = zugferdTradeLine.Name;
                tradeLine.NetUnitPrice = zugferdTradeLine.NetUnitPrice;
                tradeLine.SellerAssignedID = zugferdTradeLine.SellerAssignedID;
                tradeLine.TaxPercent = zugferdTradeLine.TaxPercent;
                tradeLine.UnitQuantity = zugferdTradeLine.UnitQuantity;
                invoice.TradeLines.Add(tradeLine);
            }

            return invoice;
        }
    }

}
