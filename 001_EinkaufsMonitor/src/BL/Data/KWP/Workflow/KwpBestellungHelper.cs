/*
 * Creates a purchase order and its lines in the KWP order tables from a document record, and later
 * marks such orders as finished or looks one up again. CreateBestellung draws the next order
 * number for the current year and writes it into the record. It then saves the header, and only
 * after that builds the lines, whose keys derive from that number. _bestellungAccess is set in
 * CreateBestellung and read by GetLastBestellnummer, so numbering only works within that call.
 * Each public method that opens the database connects first and disconnects in a finally block.
 */
using EinkaufsMonitor.BL.Data.KWP.Access;
using EinkaufsMonitor.BL.Data.KWP.Data;
using EinkaufsMonitor.BL.Data.KWP.Types;
using EinkaufsMonitor.BL.Data.KWP.Utilities;
using EinkaufsMonitor.BL.Data.Types.HT;
using EinkaufsMonitor.ViewModels.Data;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using BelegArt = EinkaufsMonitor.BL.Data.Types.HT.BelegArt;

namespace EinkaufsMonitor.BL.Data.KWP.Workflow;

/// <summary>
/// Helfer-Klasse zum Erzeugen einer Bestellung innerhalb des KWP
/// </summary>
/// <param name="kwpDataService"></param>
public class KwpBestellungHelper(IKwpDataService kwpDataService)
{
    private readonly IKwpDataService _kwpDataService = kwpDataService;
    /// <summary>
    /// Null until CreateBestellung assigns it. GetNewBestellNummer and GetLastBestellnummer depend
    /// on it.
    /// </summary>
    private IKwpAccess<Bestellung> _bestellungAccess;


    /// <summary>
    /// Erzeugt eine Bestellung mit ihren Positionen aus den Daten des Belegs
    /// </summary>
    /// <param name="beleg"></param>
    public void CreateBestellung(BelegData beleg, string currentUser)
    {
        try
        {
            ConnectToKwpDb();
            _bestellungAccess = _kwpDataService.Bestellungen.BestellungAccess;

            //Generieren der neuen Bestellnummer
            string bestellNr = GetNewBestellNummer();

            Bestellung bestellung = new Bestellung();
            bestellung.BestellNr = bestellNr;
            // Written back into the record before the lines are built, because ErzeugePositionen
            // reads beleg.BestellNummer for each line's key and order number.
            beleg.BestellNummer = bestellNr;
            bestellung.SachBearb = beleg.KwpSachbearbeiter;
            bestellung.BestellFortschritt = (int)KwpBestellungFortschritt.InBearbeitung;
            bestellung.UserCreate = currentUser;
            bestellung.DateCreate = DateTime.Now;
            bestellung.BestellAdr = beleg.LieferantAdressKuerzel;
            bestellung.LieferTermin = beleg.LieferDatum;

            // The order header is saved before its lines; errors are logged and passed on to the
            // caller.
            _bestellungAccess.Save(bestellung);
            List<BestellPos> bestellTdPositionenNeu = ErzeugePositionen(beleg, currentUser);
            foreach (BestellPos bestellPos in bestellTdPositionenNeu)
            {
                _kwpDataService.Bestellungen.BestellungPosAccess.Save(bestellPos);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler beim Erzeugen der Bestellung");
            throw;
        }
        finally
        {
            DisconnectFromKwpDb();
        }
    }

    public List<BestellPos> ErzeugePositionen(Beleg beleg, string currentUser)
    {
        List<BestellPos> erg = new List<BestellPos>();
        // A null or empty position list gives an empty list, so CreateBestellung then saves only
        // the header.
        if (beleg.Positionen == null || beleg.Positionen.Count == 0) return erg;
        //Für jede Beleg-Position eine TD-Bestell-Position erzeugen.
        foreach (BelegPosition belegPos in beleg.Positionen)
        {
            if (belegPos.PositionsArt != PositionsArt.ArtikelPosition) //nur Artikel und keine Textpositionen.
            {
                continue;
            }

            BestellPos bestellPos = new BestellPos();
            // The supplier position number is cast to int for BestKey and BestLfdNr, which drops
            // any fraction: 10.5 becomes 10. PosNr and PosNrGH keep the text form of the full
            // decimal.
            decimal posAnzeige = belegPos.PositionsNummerLieferant;
            string bestKey = FormatPrimaryKey(beleg.BestellNummer, (int)posAnzeige);

            //1. Positionsdaten
            bestellPos.BestKey = bestKey;
            bestellPos.BestLfdNr = (int)posAnzeige;
            bestellPos.BestellNr = beleg.BestellNummer;
            bestellPos.ProjNr = beleg.ProjektNummer;
            bestellPos.PosNr = posAnzeige.ToString();
            bestellPos.PosNrGH = posAnzeige.ToString();

            bestellPos.ArtKat = beleg.LieferantKatalogName;
            bestellPos.ArtNr = belegPos.ArtikelNummerLieferant;
            bestellPos.ArtText1 = belegPos.ArtikelName;
            bestellPos.ArtText2 = belegPos.ArtikelBeschreibung1;
            bestellPos.ArtLText = belegPos.ArtikelBeschreibung2;

            bestellPos.BestMenge = (float)belegPos.Menge;
            bestellPos.Einheit = belegPos.Mengeneinheit;
            bestellPos.NettoEP = belegPos.NettoBetragEinzelpreisJePE;
            bestellPos.NNettoEP = belegPos.NettoBetragEinzelpreisJePE;

            // The price unit is cast to int and so loses any fraction. Quantity and discounts are
            // narrowed to float.
            bestellPos.PreisEH = (int)belegPos.PreiseinheitMenge;
            bestellPos.Rabatt1 = (float)belegPos.Rabatt1;
            bestellPos.Rabatt2 = (float)belegPos.Rabatt2;
            bestellPos.Status = (int)KwpBestellPositionsStatus.InBearbeitung;

            bestellPos.UserCreate = currentUser;
            bestellPos.DateCreate = DateTime.Now;
            bestellPos.KoArt = (int)KwpBestellPositionsArt.Material;

            // A position key is set only when the line has a LeistungsVerzeichnisNummer. It uses
            // the trimmed project number or, if that is blank, the trimmed customer order number,
            // which is empty when null.
            if (!string.IsNullOrEmpty(belegPos.LeistungsVerzeichnisNummer))
            {
                string formattedPosKey = GetFormattedPosKey(string.IsNullOrEmpty(beleg.ProjektNummer?.Trim()) ? beleg.KundenauftragsNummer?.Trim() ?? "" : beleg.ProjektNummer.Trim(), belegPos.LeistungsVerzeichnisNummer);
                bestellPos.PosKey = formattedPosKey;
            }

            erg.Add(bestellPos);
        }

        return erg;
    }

    /// <summary>
    /// Aufbau eines Primary Keys für die Bestell-Position aus Bestellnummer und Positionsnummer
    /// 30.000.580-BP 252.0020
    /// </summary>
    /// <param name="bestellnummer"></param>
    /// <param name="positionsNummer"></param>
    /// <returns></returns>
    public static string FormatPrimaryKey(string bestellnummer, int positionsNummer)
    {
        string erg = KwpUtilities.FormatPrimaryKey(bestellnummer, positionsNummer, 30, 20, 9);
        return erg;
    }

    public string GetFormattedPosKey(string projektNummer, string leistungsVerzeichnisNummer)
    {
        string erg = KwpUtilities.GetFormattedString(15, projektNummer, leistungsVerzeichnisNummer);
        return erg;
    }

    private string GetNewBestellNummer()
    {
        // With prefix "Byy-" for the current two-digit year and a highest existing number of 41,
        // the new number is "Byy-0042". With no order under that prefix, it is "Byy-0001".
        int lastNr = GetLastBestellnummer();
        int newNr = lastNr + 1;
        string nr = $"{GetCurrentBestellnummerPrefix()}{newNr:D4}";
        Log.Information("Neue Bestell-Nummer vergeben:" + nr);
        return nr;
    }

    private string GetCurrentBestellnummerPrefix()
    {
        string jhBuchstabe = string.Empty;
        if (string.IsNullOrEmpty(jhBuchstabe))
        {
            jhBuchstabe = "B";
        }

        // Gives "B", the last two digits of the current year and a hyphen. Because
        // GetLastBestellnummer searches only within this prefix, numbering restarts at 0001 each
        // year.
        jhBuchstabe = $"{jhBuchstabe.Trim()}{DateTime.Now:yy}-";
        return jhBuchstabe;
    }

    private int GetLastBestellnummer()
    {
        string currentPrefix = GetCurrentBestellnummerPrefix();

        // Only orders whose number starts with the current prefix are considered. The single
        // record from the query ordered by BestellNr is taken as the last one. Ordering by text
        // matches numeric order because the numbers are padded to four digits.
        List<Bestellung> bestellungList =
            _bestellungAccess.GetItemsWhereOrderByTake(b => b.BestellNr.StartsWith(currentPrefix), b => b.BestellNr, 1,
                true);
        if (bestellungList is not null && bestellungList.Count() > 0)
        {
            Bestellung bestellung = bestellungList.First();
            if (bestellung is not null)
            {
                string bestNrLetzte = bestellung.BestellNr.Replace(currentPrefix, "");
                Log.Information("Höchste Bestell-Nummer aus KWP ermittelt:" + bestellung.BestellNr);
                // Convert.ToInt32 throws if the text left after removing the prefix is not a
                // number. That exception reaches CreateBestellung, which logs and rethrows it.
                return Convert.ToInt32(bestNrLetzte);
            }
        }

        return 0;
    }

    /// <summary>
    /// Sets each order referenced by the given records to Abgeschlossen. Records with a blank order
    /// number, and numbers with no matching order, are skipped.
    /// </summary>
    public void SetBestellungfinalized(List<BelegData> belege)
    {
        try
        {
            ConnectToKwpDb();
            IKwpAccess<Bestellung> bestellungAccess = _kwpDataService.Bestellungen.BestellungAccess;
            foreach (BelegData beleg in belege)
            {
                if (string.IsNullOrWhiteSpace(beleg.BestellNummer))
                {
                    continue;
                }
                Bestellung bestellung = bestellungAccess
                    .GetItemsWhere(b => b.BestellNr == beleg.BestellNummer)
                    .FirstOrDefault();
                if (bestellung is not null)
                {
                    bestellung.BestellFortschritt = (int)KwpBestellungFortschritt.Abgeschlossen;
                    bestellungAccess.Save(bestellung);
                }
            }
        }
        catch (Exception e)
        {
            // Unlike CreateBestellung, errors are only logged and not rethrown. Orders saved
            // before the failure stay finished, and the caller gets no signal.
            Log.Error(e, "Fehler Setzen Bestellung abgeschlossen");
        }
        finally
        {
            DisconnectFromKwpDb();
        }
    }

    /// <summary>
    /// Sucht die zum Beleg gehörende Bestellung und gibt diese mit demm bool-Status TRUE zurück. Sollte der Beleg keine Bestellung enthalten oder die Bestellung nicht gefunden werden wird  FALSE zurück gegeben.
    /// </summary>
    /// <param name="beleg"></param>
    /// <param name="bestellung"></param>
    /// <returns></returns>
    public bool GetBestellungForBeleg(Beleg beleg, out Bestellung bestellung)
    {
        bestellung = null;
        try
        {
            // Only invoices and credit notes are looked up. Other types return false before
            // connecting, and the finally block still runs.
            if (BelegIsNotRechnung(beleg))
            {
                return false;
            }
            ConnectToKwpDb();
            IKwpAccess<Bestellung> bestellungAccess = _kwpDataService.Bestellungen.BestellungAccess;
            bestellung = bestellungAccess
                .GetItemsWhere(b => b.BestellNr == beleg.BestellNummer)
                .FirstOrDefault();
            if (bestellung is null)
            {
                return false;
            }
            return true;
        }
        catch (Exception e)
        {
            // Any error is logged and reported to the caller as false through the return below.
            Log.Error(e, "Fehler Abruf Bestell-Informationen");
        }
        finally
        {
            DisconnectFromKwpDb();
        }
        return false;
    }

    private bool BelegIsNotRechnung(Beleg beleg)
    {
        return beleg.BelegArt != BelegArtHandler.FromBelegArt(BelegArt.Rechnung) && beleg.BelegArt != BelegArtHandler.FromBelegArt(BelegArt.Gutschrift);
    }

    #region Connection

    /// <summary>
    /// Acts on the order service's connection. Each public method that calls Connect pairs it with
    /// this call in finally.
    /// </summary>
    private void DisconnectFromKwpDb()
    {
        _kwpDataService.Bestellungen.Disconnect();
    }

    private void ConnectToKwpDb()
    {
        _kwpDataService.Bestellungen.Connect();
    }

    #endregion
}
