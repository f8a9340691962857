// Stand-in for ZUGFeRD-csharp (not served here): code-list enums with the UN/CEFACT codes the callers compare.
using System;

namespace s2industries.ZUGFeRD
{
    /// <summary>UNTDID 1001 document type code (rsm:ExchangedDocument/ram:TypeCode).</summary>
    public enum InvoiceType
    {
        Unknown = 0,
        SelfBilledCreditNote = 261,
        PartialInvoice = 326,
        Invoice = 380,
        CreditNote = 381,
        DebitNote = 383,
        Corrected = 384,
        PrepaymentInvoice = 386,
        SelfBilledInvoice = 389,
        DebitAdvice = 456,
        InvoiceInformation = 751,
        PartialConstructionInvoice = 875,
        PartialFinalConstructionInvoice = 876,
        FinalConstructionInvoice = 877
    }

    /// <summary>UNTDID 4461 payment means code (ram:SpecifiedTradeSettlementPaymentMeans/ram:TypeCode).</summary>
    public enum PaymentMeansTypeCodes
    {
        Unknown = 0,
        NotDefined = 1,
        InCash = 10,
        Cheque = 20,
        CreditTransfer = 30,
        PaymentToBankAccount = 42,
        BankCard = 48,
        DirectDebit = 49,
        StandingAgreement = 57,
        SEPACreditTransfer = 58,
        SEPADirectDebit = 59
    }

    /// <summary>Scheme of a seller tax registration: VA = VAT ID, FC = national tax number.</summary>
    public enum TaxRegistrationSchemeID
    {
        Unknown = 0,
        FC,
        VA
    }

    /// <summary>Kind of a payment term: discount (Skonto) or penalty (Verzug).</summary>
    public enum PaymentTermsType
    {
        SKONTO,
        VERZUG
    }

    /// <summary>ISO 4217 currency; <c>ToString()</c> gives the code.</summary>
    public enum CurrencyCodes
    {
        Unknown = 0,
        EUR, CHF, USD, GBP, DKK, SEK, NOK, PLN, CZK, HUF, RON, BGN, JPY, CNY, CAD, AUD, TRY
    }

    internal static class CodeLists
    {
        /// <summary>Numeric code to an enum member whose value is that code; Unknown otherwise.</summary>
        internal static T FromNumericCode<T>(string code) where T : struct, Enum
        {
            if (int.TryParse(code?.Trim(), System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture, out int n)
                && Enum.IsDefined(typeof(T), n))
            {
                return (T)Enum.ToObject(typeof(T), n);
            }
            return default;
        }

        /// <summary>Alphabetic code to the enum member of that name; Unknown otherwise.</summary>
        internal static T FromName<T>(string code) where T : struct, Enum
        {
            string c = code?.Trim();
            if (!string.IsNullOrEmpty(c) && !int.TryParse(c, out _)
                && Enum.TryParse(c, true, out T value) && Enum.IsDefined(typeof(T), value))
            {
                return value;
            }
            return default;
        }
    }
}
