/*
 * Converts a parsed ZUGFeRD invoice (InvoiceDescriptor) into a Beleg with one BelegPosition per
 * trade line item. Get fills the header first and the positions second; the position step reads
 * the BelegArt chosen by the header step and adds to the Positionen list that the header step
 * creates. The header step takes the supplier VAT id (with fallback to the wholesaler's master
 * data), the dates (with a plausibility check on the delivery date), the totals, the due date and
 * up to two discount tiers, and the parties' addresses. For credit notes, positive amounts on the
 * header and on the positions are turned negative. Text values go through SafeTrim or maxLength.
 */
using EinkaufsMonitor.BL.Data.Types;
using EinkaufsMonitor.BL.Data.Types.HT;
using s2industries.ZUGFeRD;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;


namespace EinkaufsMonitor.BL.Data.HT;

/// <summary>
/// Statische Klasse zur Hilfestellung von Erstellung von Belegen aus Zugferd-Rechnungen
/// </summary>
public static class FromZugferd
{
    /// <summary>
    /// liefert einen Beleg auf Basis einer Rechnung im Zugferd-Format
    /// </summary>
    /// <param name="rechnung">ein Zugferd-Object</param>
    /// <param name="gh">evtl. der Großhändler</param>
    /// <returns></returns>
    public static Beleg Get(InvoiceDescriptor rechnung, Grosshaendler gh)
    {
        var ret = new Beleg();
        // Must run before GetPositionsDaten, which compares beleg.BelegArt and calls Add on the
        // Positionen list assigned here.
        GetRechnungsDaten(ret, rechnung, gh);
        GetPositionsDaten(ret, rechnung);
        return ret;
    }

    /// <summary>
    /// Holt die Positionsdaten aus der Zugferddatei
    /// </summary>
    /// <param name="beleg">der Beleg, in den die Positionsdaten eingetragen werden</param>
    /// <param name="rechnung">Zugferd-Informationen (xml-Dokument)</param>
    private static void GetPositionsDaten(Beleg beleg, InvoiceDescriptor rechnung)
    {
        // Schleife über alle Positionen
        foreach (var pos in rechnung.TradeLineItems)
        {
            var belegPos = new BelegPosition
            {
                BelegId = beleg.ID,
            };
            if (pos.AssociatedDocument != null)
            {
                // Only the segment after the last hyphen becomes the supplier's position number,
                // e.g. "IV-145-14" gives 14.
                belegPos.PositionsNummerLieferant = GetPosNr(pos.AssociatedDocument.LineID);
            }
            belegPos.PositionsArt = PositionsArt.Normal;
            // Text fields are cut to at most 255 characters. A null or empty value passes through
            // unchanged, so these may stay null.
            belegPos.ArtikelName = maxLength(pos.Name, 255);
            belegPos.ArtikelBeschreibung1 = maxLength(pos.Description, 255);
            belegPos.ArtikelNummerLieferant = maxLength(pos.SellerAssignedID, 255);
            belegPos.ArtikelNummerKunde = maxLength(pos.BuyerAssignedID, 255);

            belegPos.MwStProzent = pos.TaxPercent;

            if(pos.LineTotalAmount != null)
            {
                belegPos.NettoBetragGesamt = pos.LineTotalAmount.Value;
            }
            if (pos.NetUnitPrice != null)
            {
                belegPos.NettoBetragEinzelpreisJePE = pos.NetUnitPrice.Value;
            }
            // The quantity is copied without any sign change; for credit notes only the net
            // amounts below are negated.
            belegPos.Menge = pos.BilledQuantity;
            if (pos.UnitQuantity != null)
            {
                belegPos.PreiseinheitMenge = pos.UnitQuantity.Value;
            }
            // BelegArt holds the string form from BelegArtHandler, so it is compared against the
            // converted Gutschrift value. A net line total of 12.50 becomes -12.50, while -3 and 0
            // stay as they are.
            if (beleg.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift))
            {
                belegPos.NettoBetragGesamt = EnsureNegativeValue(belegPos.NettoBetragGesamt);
                belegPos.NettoBetragEinzelpreisJePE = EnsureNegativeValue(belegPos.NettoBetragEinzelpreisJePE);
            }

            if( pos.DeliveryNoteReferencedDocument != null)
            {
                // The line-level delivery note number; the invoice-level one becomes
                // VorgangsNummer in GetRechnungsDaten.
                belegPos.LieferscheinNummer = pos.DeliveryNoteReferencedDocument.ID;
            }
            beleg.Positionen.Add(belegPos);
        }
    }

    /// <summary>
    /// Versucht aus der AssociatedDocumentLineId die Positionsnummer zu finden, erwartet wird eine Zahl am Ende
    /// </summary>
    /// <param name="associatedDocumentLineId">z.B. IV-145-14</param>
    /// <returns>14.0 bzw 0 im nicht-Erfolgsfall</returns>
    private static decimal GetPosNr(string associatedDocumentLineId)
    {
        // A value without a hyphen gives a single part, so the whole string is parsed ("7" gives
        // 7). A non-numeric last part such as "IV-145-A" gives 0. Parsing uses the current
        // culture.
        var parts = associatedDocumentLineId.Split('-');
        if (decimal.TryParse(parts[parts.Length - 1], out var retVal))
        {
            return retVal;
        }
        return decimal.Zero;
    }

    /// <summary>
    /// Rechnungsdaten holen
    /// </summary>
    /// <param name="beleg">der erstellt Beleg</param>
    /// <param name="rechnung">die Zugferd-Informationen aus der Rechnung</param>
    /// <param name="gh">evtl. der Großhändler für USTId in Ermangelung im Zugferd</param>
    private static void GetRechnungsDaten(Beleg beleg, InvoiceDescriptor rechnung, Grosshaendler gh)
    {
        // Set first because the credit-note sign handling at the end of this method and in
        // GetPositionsDaten depends on it.
        beleg.BelegArt = GetBelegArt(rechnung);
        // Replaces any existing list with an empty one, which GetPositionsDaten then fills.
        beleg.Positionen = new List<BelegPosition>();
        beleg.BelegNummer = SafeTrim(rechnung.InvoiceNo);
        beleg.KundenauftragsNummer = SafeTrim(rechnung.OrderNo);
        beleg.KundenauftragsText = SafeTrim(rechnung.ReferenceOrderNo);

        // USTId
        var tr = rechnung.SellerTaxRegistration.FirstOrDefault(t => t.SchemeID == TaxRegistrationSchemeID.VA);
        // VAT id priority: first the invoice's VA registration (upper-cased and trimmed), then the
        // wholesaler's UsStId (taken as is), then the FC tax number. If none is present,
        // LieferantUsStId is left untouched.
        if (tr != null && !string.IsNullOrEmpty(tr.No))
        {
            beleg.LieferantUsStId = SafeTrim(tr.No.ToUpper());
        }
        else if(gh != null && !string.IsNullOrEmpty(gh.UsStId))
        {
            // keine USt-Id in der Rechnung, also aus den Stammdaten
            beleg.LieferantUsStId = gh.UsStId;
        }
        else
        {
            // letzte Möglichkeit: FC = SteuerNr, die ist aber auch nicht immer so wichtig
            tr = rechnung.SellerTaxRegistration.FirstOrDefault(t => t.SchemeID == TaxRegistrationSchemeID.FC);
            if (tr != null && !string.IsNullOrEmpty(tr.No))
            {
                beleg.LieferantUsStId = SafeTrim(tr.No.ToUpper());
            }
        }
        // The supplier short code, catalog name and supplier number come only from the wholesaler;
        // without gh they stay unset, and the error log below then shows an empty code.
        if(gh != null)
        {
            beleg.LieferantAdressKuerzel = gh.AdrKuerzel;
            beleg.LieferantKatalogName = gh.KatalogName;
            beleg.LieferantenNummer = gh.LieferantenNrGH;
        }

        // VorgangsNummer
        if(rechnung.DeliveryNoteReferencedDocument != null)
        {
            beleg.VorgangsNummer = SafeTrim(rechnung.DeliveryNoteReferencedDocument.ID);
        }
        // Datums
        if(rechnung.InvoiceDate.HasValue) { beleg.BelegDatum = rechnung.InvoiceDate.Value; }
        // A missing invoice or order date leaves the Beleg's existing value in place.
        if(rechnung.OrderDate.HasValue) { beleg.BestellDatum = rechnung.OrderDate.Value; }
        // The delivery date starts as the invoice date and is replaced only by a plausible actual
        // delivery date.
        beleg.LieferDatum = beleg.BelegDatum;
        // The delivery date is accepted only if it lies fewer than 730 days from the invoice date,
        // in either direction. For example, 30 days after the invoice is kept, while 800 days
        // before it is logged and replaced by the invoice date.
        if (rechnung.ActualDeliveryDate.HasValue)
        {
            // Prüfung der Plausibilität, bei Unsinn bleibt es beim Belegdatum.
            if(Math.Abs((beleg.BelegDatum - rechnung.ActualDeliveryDate.Value).Days) < 730)
            {
                beleg.LieferDatum = rechnung.ActualDeliveryDate.Value;
            }
            else
            {
                Log.Error($"Fehler in ZUgferd-Daten für Rechnung {beleg.BelegNummer} von {beleg.LieferantAdressKuerzel}. LieferDatum wird auf RechnungsDatum gesetzt.");
            }
        }

        // Summen
        if (rechnung.GrandTotalAmount.HasValue) { beleg.BruttoGesamtBetrag = rechnung.GrandTotalAmount.Value; }
        // Each total is overwritten only when the invoice supplies it.
        if (rechnung.TaxBasisAmount.HasValue) { beleg.NettoGesamtBetrag = rechnung.TaxBasisAmount.Value; }
        if (rechnung.TaxTotalAmount.HasValue) { beleg.MwStGesamtBetrag = rechnung.TaxTotalAmount.Value; }

        // FälligkeitsDatum und Skontowerte aus der ZUGFerd-Rechnung holen
        ZahlungskonditionenAusZugferd(beleg, rechnung);

        // This runs after the payment terms are read, so discount amounts derived from the
        // still-positive gross total are negated along with it. The discount percentages keep
        // their sign.
        if (beleg.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Gutschrift))
        {
            beleg.BruttoGesamtBetrag = EnsureNegativeValue(beleg.BruttoGesamtBetrag);
            beleg.NettoGesamtBetrag = EnsureNegativeValue(beleg.NettoGesamtBetrag);
            beleg.MwStGesamtBetrag = EnsureNegativeValue(beleg.MwStGesamtBetrag);

            // The discount fields are nullable and are negated only when the payment-terms step
            // filled them.
            if(beleg.SkontoBasis != null)
            {
                beleg.SkontoBasis = EnsureNegativeValue(beleg.SkontoBasis.Value);
            }
            if (beleg.SkontoBetrag1 != null)
            {
                beleg.SkontoBetrag1 = EnsureNegativeValue(beleg.SkontoBetrag1.Value);
            }
            if (beleg.SkontoBetrag2 != null)
            {
                beleg.SkontoBetrag2 = EnsureNegativeValue(beleg.SkontoBetrag2.Value);
            }
        }


        // Käufer
        if (rechnung.Buyer != null)
        {
            beleg.KundenName1 = SafeTrim(rechnung.Buyer.Name);
            beleg.KundenName2 = SafeTrim(rechnung.Buyer.ContactName);
            beleg.KundenName3 = SafeTrim(rechnung.Buyer.AddressLine3);
            beleg.KundenAdressePLZ = SafeTrim(rechnung.Buyer.Postcode);
            beleg.KundenAdresseOrt = SafeTrim(rechnung.Buyer.City);
            beleg.KundenAdresseStrasse = SafeTrim(rechnung.Buyer.Street);
            // The customer number is the identifier value held in the buyer party's ID.
            beleg.KundenNummer = SafeTrim(rechnung.Buyer.ID.ID);
        }

        // Bestellung
        if (rechnung.BuyerContact != null)
        {
            // The ordering person is taken from the buyer contact's name.
            beleg.Besteller = SafeTrim(rechnung.BuyerContact.Name);
        }

        // Lieferadresse
        if (rechnung.ShipTo != null)
        {
            // The ship-to party fills the delivery address fields in the same order as the buyer
            // block.
            beleg.LieferAdresseName1 = SafeTrim(rechnung.ShipTo.Name);
            beleg.LieferAdresseName2 = SafeTrim(rechnung.ShipTo.ContactName);
            beleg.LieferAdresseName3 = SafeTrim(rechnung.ShipTo.AddressLine3);
            beleg.LieferAdressePLZ = SafeTrim(rechnung.ShipTo.Postcode);
            beleg.LieferAdresseOrt = SafeTrim(rechnung.ShipTo.City);
            beleg.LieferAdresseStrasse = SafeTrim(rechnung.ShipTo.Street);
        }

        // Lieferant
        if (rechnung.Seller != null)
        {
            // The seller party fills the supplier's name and address fields.
            beleg.LieferantName1 = SafeTrim(rechnung.Seller.Name);
            beleg.LieferantName2 = SafeTrim(rechnung.Seller.ContactName);
            beleg.LieferantName3 = SafeTrim(rechnung.Seller.AddressLine3);
            beleg.LieferantAdressePLZ = SafeTrim(rechnung.Seller.Postcode);
            beleg.LieferantAdresseOrt = SafeTrim(rechnung.Seller.City);
            beleg.LieferantAdresseStrasse = SafeTrim(rechnung.Seller.Street);
        }
        if (rechnung.SellerContact != null)
        {
            // The seller contact's name becomes the Sachbearbeiter.
            beleg.Sachbearbeiter = SafeTrim(rechnung.SellerContact.Name);
        }


    }

    /// <summary>
    /// Gibt den Wert oder einen Leerstring für 'value' zurück
    /// </summary>
    /// <param name="value">die werte</param>
    /// <returns>trimmed</returns>
    private static string SafeTrim(string value)
    {
        try
        {
            // Unlike maxLength, this never returns null. Null or empty input gives an empty
            // string, anything else is trimmed, and any exception also yields an empty string.
            if (string.IsNullOrEmpty(value))
            {
                return String.Empty;
            }
            return value.Trim();
        }
        catch(Exception) { }
        return string.Empty;
    }


    /// <summary>
    /// liest Zahlungskondition aus ZUGFeRD-Rechnung
    /// </summary>
    /// <param name="beleg">dort werden die Daten eingetragen</param>
    /// <param name="rechnung">das Zugferd-Datenobjekt (XML-Inhalt) </param>
    private static void ZahlungskonditionenAusZugferd(Beleg beleg, InvoiceDescriptor rechnung)
    {
        // Only ever sets Abbuchung to true; a false value is never written here.
        if (IsAbbuchung(rechnung))
        {
            beleg.Abbuchung = true;
        }

        // Counts the discount tiers already filled. The first complete term fills tier 1 along
        // with SkontoBasis, and every later complete term overwrites tier 2.
        var skontoIndex = 0;
        if (rechnung.PaymentTerms != null && rechnung.PaymentTerms.Count >= 1)
        {
            // Net due date: among the terms that have a DueDate and no positive percentage, the
            // one with the latest DueDate wins (e.g. terms due in 10 and 30 days give the 30-day
            // date). When no term qualifies, DefaultIfEmpty yields a single null, so Aggregate
            // does not throw and pt is null.
            var pt = rechnung.PaymentTerms.Where(p =>
            {
                return p.DueDate != null && (p.Percentage == null || p.Percentage <= 0.0m);

            }).DefaultIfEmpty()
            .Aggregate((max, current) =>
            {
                if (max != null && (current.DueDate == null || current.DueDate <= max.DueDate))
                {
                    return max;
                }
                return current;
            });
            beleg.FaelligkeitsDatum = pt?.DueDate;
            // Fallback when no qualifying term has a DueDate: take the largest positive DueDays
            // among terms without a positive percentage and add it to the invoice date. For
            // example, 14 and 30 give invoice date + 30. Without an invoice date, the due date
            // stays null.
            if( beleg.FaelligkeitsDatum == null)
            {
                // Fälligkeit ist aus Tagen berechnet worden, lt KWP muss es Fälligkeit geben
                var pt2 = rechnung.PaymentTerms.Where(p =>
                {
                    return p.DueDays != null && p.DueDays > 0 && (p.Percentage == null || p.Percentage <= 0.0m);

                }).DefaultIfEmpty()
                .Aggregate((max, current) =>
                {
                    if (max != null && (current.DueDays <= max.DueDays))
                    {
                        return max;
                    }
                    return current;
                });
                if (pt2 != null && pt2.DueDays != null && (pt2.Percentage == null || pt2.Percentage <= 0.0m))
                {
                    beleg.FaelligkeitsDatum = rechnung.InvoiceDate?.AddDays((double)pt2.DueDays);
                }
            }

            // Every term is tried as a discount tier. A plain net term with zero or missing
            // percentage and amount ends up incomplete and is skipped below.
            foreach (var paymentTerm in rechnung.PaymentTerms)
            {
                // X-Rechnung hat 0.0m als Prozent, es ist aber in allen mir nun vorliegenden Fällen das Skonto
                // (auch Rabatt -- hat aber manchmal double-negatives, d.h. beide mit positivem Prozent)
                decimal? skontoProzent = null;
                decimal? skontoBetrag = null;
                decimal? skontoBasis = null;
                DateTime? skontoDatum = null;
                // A zero percentage, amount or base is treated as not given.
                if (paymentTerm.Percentage != null && paymentTerm.Percentage != 0.0000m )
                {
                    skontoProzent = paymentTerm.Percentage;
                }
                if(paymentTerm.ActualAmount != null && paymentTerm.ActualAmount != 0.0000m)
                {
                    skontoBetrag = paymentTerm.ActualAmount;
                }
                if (paymentTerm.BaseAmount != null && paymentTerm.BaseAmount != 0.0000m )
                {
                    skontoBasis = paymentTerm.BaseAmount;
                }
                // Datum Skonto
                if (paymentTerm.DueDate != null && paymentTerm.DueDate > new DateTime(2010, 1, 1) )
                {
                    // A DueDate counts only if it is later than the fixed cutoff in the code;
                    // otherwise MaturityDate and DueDays are tried.
                    skontoDatum = paymentTerm.DueDate.Value;
                }
                else
                {
                    if (paymentTerm.MaturityDate != null && paymentTerm.MaturityDate > new DateTime(2010, 1, 1))
                    {
                        skontoDatum = paymentTerm.MaturityDate.Value;

                    }
                    // DueDays are added to the MaturityDate if one was accepted, otherwise to the
                    // invoice date. For example, no usable dates and 10 DueDays give invoice date
                    // + 10.
                    if (paymentTerm.DueDays != null && paymentTerm.DueDays > 0)
                    {
                        if (skontoDatum == null)
                        {
                            skontoDatum = rechnung.InvoiceDate.Value;
                        }
                        skontoDatum = skontoDatum.Value.AddDays((double)paymentTerm.DueDays);
                    }
                }

                // evtl. noch selber nachrechnen, sind nicht immer angeben
                if (skontoProzent != null)
                {
                    // Amount from percentage, with the base defaulting to the gross total: 2 % of
                    // 1,190.00 gives 23.80, rounded to 2 decimals.
                    if (skontoBetrag == null)
                    {
                        if (skontoBasis == null)
                        {
                            skontoBasis = beleg.BruttoGesamtBetrag;
                        }
                        skontoBetrag = (skontoBasis * skontoProzent) / 100;
                        skontoBetrag = Math.Round(skontoBetrag.Value, 2);
                    }
                }
                else if(skontoBetrag != null)
                {
                    // Percentage from amount, with the base defaulting to the gross total: 23.80 /
                    // 1,190.00 * 100 gives 2.000, rounded to 3 decimals.
                    if (skontoBasis == null)
                    {
                        skontoBasis = beleg.BruttoGesamtBetrag;
                    }
                    skontoProzent = (skontoBetrag / skontoBasis) * 100;
                    skontoProzent = Math.Round(skontoProzent.Value,3);
                }
                // Reached when both percentage and amount were given but no base. For example,
                // 23.80 and 2 give a base of 1,190.
                if(skontoBasis == null && skontoBetrag != null && skontoProzent != null)
                {
                    skontoBasis = (skontoBetrag / skontoProzent) * 100;
                }

                // Only terms with base, percentage, amount and date all set become a discount
                // tier.
                if (skontoBasis != null && skontoProzent != null && skontoBetrag != null && skontoDatum != null)
                {
                    if (skontoIndex == 0)
                    {
                        // The continue keeps the first complete term out of tier 2. Tier 2 has no
                        // base of its own and shares SkontoBasis with tier 1.
                        skontoIndex++;
                        beleg.SkontoBasis = skontoBasis;
                        beleg.SkontoProzent1 = skontoProzent;
                        beleg.SkontoBetrag1 = skontoBetrag;
                        beleg.SkontoDatum1 = skontoDatum;
                        continue; 
                    }
                    beleg.SkontoProzent2 = skontoProzent;
                    beleg.SkontoBetrag2 = skontoBetrag;
                    beleg.SkontoDatum2 = skontoDatum;
                }

            }
        }
    }

    /// <summary>
    /// stellt fest, ob ein Absolutwert negativ wird -- brauchen werden beim Anlegen von Gutschriften
    /// </summary>
    /// <param name="value">der Wert</param>
    /// <returns>negative Version des Wertes</returns>
    private static decimal EnsureNegativeValue(decimal value)
    {
        // Zero and negative values are returned unchanged; only positive values are negated.
        if (value > decimal.Zero)
        {
            return -value;
        }
        return value;
    }

    /// <summary>
    /// Gibt die BelegArt (e.g. Rechnung) zurück
    /// </summary>
    /// <param name="rechnung">Informationen aus der Zugferd-Datei</param>
    /// <returns></returns>
    private static string GetBelegArt(InvoiceDescriptor rechnung)
    {
        var belegArt = BelegArt.Rechnung;

        // The invoice becomes Gutschrift if its type is CreditNote or DebitAdvice, or if the grand
        // total is negative even with type Invoice. It is Rechnung otherwise.
        var negativeTotal = rechnung.GrandTotalAmount != null && rechnung.GrandTotalAmount < 0.0m;
        // Typ-Test ist Type innerhalb von INVOICE

        if (
              (rechnung.Type == InvoiceType.CreditNote
            || rechnung.Type == InvoiceType.DebitAdvice) || negativeTotal)
        {
            belegArt = BelegArt.Gutschrift;
        }
        // Returned in BelegArtHandler's string form, which is the form the callers compare
        // against.
        return BelegArtHandler.FromBelegArt(belegArt);
    }

    /// <summary>
    /// ermittelt, ob Lastschrift
    /// </summary>
    /// <param name="rechnung">objekt mit zu prüfenden Daten</param>
    /// <returns>true wenn Abbuchung (Lastschrift)</returns>
    private static bool IsAbbuchung(InvoiceDescriptor rechnung)
    {
        // Direct debit, SEPA direct debit and standing agreement count as Abbuchung; any other
        // payment means does not.
        if (rechnung.PaymentMeans.TypeCode == PaymentMeansTypeCodes.DirectDebit
                || rechnung.PaymentMeans.TypeCode == PaymentMeansTypeCodes.SEPADirectDebit
                || rechnung.PaymentMeans.TypeCode == PaymentMeansTypeCodes.StandingAgreement
        )
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// evtl die Text einkürzen
    /// </summary>
    /// <param name="text"></param>
    /// <param name="length">die maximale Länge</param>
    /// <returns></returns>
    private static string? maxLength(string? text, int length)
    {
        // Null or empty text is returned as is. Longer text is cut to its first length characters,
        // e.g. 300 characters become 255.
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        if (text.Length <= length)
        {
            return text;
        }
        return text.Substring(0, length);
    }


}
