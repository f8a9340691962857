/*
 * Stores one line of a ZUGFeRD invoice, linked to its invoice through InvoiceId. It holds seller
 * and buyer article ids, name, description, quantities, unit prices, tax percent, line total,
 * billing period and delivery date.
 */
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.Types;
using SqlSugar;
using System;

namespace EinkaufsMonitor.BL.Data.Types.ZUGFeRD
{
    public class TradeLine : Base
    {
        public Guid InvoiceId { get; set; }

        public string LineID { get; set; }
        public string SellerAssignedID { get; set; }
        public string BuyerAssignedID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Only members marked IsNullable accept NULL. The strings, the Guid and the decimals
        /// without that attribute are created as NOT NULL, SqlSugar's default.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public decimal? UnitQuantity { get; set; }
        public decimal BilledQuantity { get; set; }
        [SugarColumn(IsNullable = true)]
        public decimal? LineTotalAmount { get; set; }

        [SugarColumn(IsNullable = true)]
        public DateTime? BillingPeriodStart { get; set; }

        [SugarColumn(IsNullable = true)]
        public DateTime? BillingPeriodEnd { get; set; }

        public decimal TaxPercent { get; set; }

        [SugarColumn(IsNullable = true)]
        public decimal? NetUnitPrice { get; set; }

        [SugarColumn(IsNullable = true)]
        public decimal? GrossUnitPrice { get; set; }

        [SugarColumn(IsNullable = true)]
        public DateTime? ActualDeliveryDate { get; set; }

    }
}
