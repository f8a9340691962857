/*
 * Builds a list of Grosshaendler entries from the KWP address database and, once the user
 * confirms, saves them through IGHService. UGL accounts are read first and give one entry per
 * AdrNrGes. Each meldavia address then either enriches an entry already in the list or adds a new
 * one with SFTP or FTP access. Before saving, every entry gets its catalogue name, customer
 * number, supplier number and Info from further KWP lookups. The connection opened at the start is
 * closed in the finally block on every exit path, including the early returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EinkaufsMonitor.BL.Data.KWP.Types;
using EinkaufsMonitor.BL.Data.Types;
using EinkaufsMonitor.BL.Interfaces;
using SolmeRo.Common;
using Serilog;

namespace EinkaufsMonitor.BL.Data.KWP.Workflow
{
  public class KwpGhImport
  {
    private readonly IGHService _ghService;
    private readonly EinkaufsMonitor.BL.Data.KWP.Data.IKwpDataService _kwpDataService;

    public KwpGhImport(IGHService ghService, EinkaufsMonitor.BL.Data.KWP.Data.IKwpDataService kwpDataService)
    {
      this._ghService = ghService;
      this._kwpDataService = kwpDataService;
    }

    public async Task DoImportAsync()
    {
      try
      {
        try
        {
          // If the connection fails, the import ends after a message, and the finally block still
          // calls Disconnect.
          this._kwpDataService.Adressen.Connect();
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Fehler beim Verbinden der KWP-Datenbank!");
          await SolmeRo.Common.Views.ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler", "Fehler beim Verbinden der KWP-Datenbank!");
          return;
        }

        List<UglAccounts> sourceAccounts;
        try
        {
          sourceAccounts = this._kwpDataService.Adressen.UglAccountAccess.GetItems();
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Fehler beim Abruf der Account-Daten aus der KWP Datenbank!");
          await SolmeRo.Common.Views.ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler", "Fehler beim Abruf der UGL-Account-Daten aus der KWP Datenbank!");
          return;
        }
        // Unlike the UGL accounts, a failed read here is only logged, and the import continues
        // with an empty list.
        List<meldaviaAdressen> sourceMeldaviaAdressen = new List<meldaviaAdressen>();
        try
        {
          sourceMeldaviaAdressen = this._kwpDataService.Adressen.MeldaviaAdressenAccess.GetItems();
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Fehler beim Abruf der meldaviaAdressen!");
        }

        List<Grosshaendler> ghList = new List<Grosshaendler>();
        foreach (UglAccounts uglAccount in sourceAccounts)
        {
          // Only the first account per AdrNrGes creates an entry, and later accounts with the same
          // AdrNrGes are ignored. Entries start inactive, and FileServerProtokoll 2 selects SFTP
          // while any other value means FTP.
          if (!ghList.Any(l => l.AdrKuerzel == uglAccount.AdrNrGes))
          {
            Grosshaendler neuerGh = new Grosshaendler()
            {
              Aktiv = false,
              AdrKuerzel = uglAccount.AdrNrGes,
              KatalogName = string.Empty,
              FTPServer = uglAccount.ServerAddress,
              FTPUser = uglAccount.Username,
              FTPPasswordDecoded = uglAccount.Password,
              FTPDownloadDirectory = uglAccount.RemoteDirOUT,
              FTPUploadDirectory = uglAccount.RemoteDirIN,
              SFTP = uglAccount.FileServerProtokoll == 2,
              ZugFerdDownloadDirectory = string.Empty,
              VomGHEncoding = "850",
              ZumGHEncoding = "850"
            };
            ghList.Add(neuerGh);
          }
        }

        foreach (meldaviaAdressen meldaviaAdresse in sourceMeldaviaAdressen)
        {
          // Ebilling_Id is kept in its own spelling only when it starts with "DE" in any case, so
          // "de123" stays "de123", while "AT123" or null gives an empty string.
          string ustIdNr = !string.IsNullOrEmpty(meldaviaAdresse.Ebilling_Id) && meldaviaAdresse.Ebilling_Id.ToUpper().StartsWith("DE") ? meldaviaAdresse.Ebilling_Id : string.Empty;
          // The lookup also finds entries added from earlier meldavia rows, so a second row with
          // the same AdrKuerzel updates the entry the first row created instead of adding another.
          Grosshaendler? existGH = ghList.FirstOrDefault(g => g.AdrKuerzel == meldaviaAdresse.AdrKuerzel);
          if (existGH != null)
          {
            // For a supplier already known from the UGL accounts, the SFTP folder, or else the
            // FTP folder, overwrites the document directory, even when it is empty.
            existGH.ZugFerdDownloadDirectory = !string.IsNullOrEmpty(meldaviaAdresse.SFTPServer) ? meldaviaAdresse.SFTPOrdner : meldaviaAdresse.FTPOrdner;
            // A tax ID already set is kept; only an empty one is filled, and the value filled in
            // may itself be empty.
            if (string.IsNullOrEmpty(existGH.UsStId))
            {
              existGH.UsStId = ustIdNr;
            }
          }
          else
          {
            // SFTP access takes precedence over FTP, and an address with neither server is
            // skipped. New entries get the fixed remote directories "out" and "in".
            if (!string.IsNullOrEmpty(meldaviaAdresse.SFTPServer))
            {
              Grosshaendler neuerGh = new Grosshaendler()
              {
                Aktiv = false,
                AdrKuerzel = meldaviaAdresse.AdrKuerzel,
                KatalogName = string.Empty,
                FTPServer = meldaviaAdresse.SFTPServer,
                FTPUser = meldaviaAdresse.SFTPBenutzer,
                FTPPasswordDecoded = meldaviaAdresse.SFTPPasswort,
                FTPDownloadDirectory = "out",
                FTPUploadDirectory = "in",
                SFTP = true,
                ZugFerdDownloadDirectory = meldaviaAdresse.SFTPOrdner,
                VomGHEncoding = "850",
                ZumGHEncoding = "850",
                UsStId = ustIdNr,
              };
              ghList.Add(neuerGh);
            }
            else if (!string.IsNullOrEmpty(meldaviaAdresse.FTPServer))
            {
              Grosshaendler neuerGh = new Grosshaendler()
              {
                Aktiv = false,
                AdrKuerzel = meldaviaAdresse.AdrKuerzel,
                KatalogName = string.Empty,
                FTPServer = meldaviaAdresse.FTPServer,
                FTPUser = meldaviaAdresse.FTPBenutzer,
                FTPPasswordDecoded = meldaviaAdresse.FTPPasswort,
                FTPDownloadDirectory = "out",
                FTPUploadDirectory = "in",
                SFTP = false,
                ZugFerdDownloadDirectory = meldaviaAdresse.FTPOrdner,
                VomGHEncoding = "850",
                ZumGHEncoding = "850",
                UsStId = ustIdNr,
              };
              ghList.Add(neuerGh);
            }
          }
        }

        string msgImport = $"Es wurden {ghList.Count} Lieferanten gefunden. Sollen diese importiert werden?";
        // A dismissed dialog returns null and counts as No; the return below still passes through
        // finally, and the closing hint is not shown.
        if (await SolmeRo.Common.Views.ModalView.ConfirmationDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Lieferanten übernehmen", msgImport) ?? false)
        {

          // Existing entries are deleted before any new one is saved, so a failure in the save
          // loop leaves only the entries saved up to that point.
          if (await SolmeRo.Common.Views.ModalView.ConfirmationDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Lieferanten löschen", "Sollen die alten Lieferanten gelöscht werden?", "Ja", string.Empty, "Nein") ?? false)
          {
            this._ghService.GetAllGhs().ForEach(gh =>
            {
              this._ghService.DeleteGh(gh);
            });
          }
          try
          {
            foreach (Grosshaendler grosshaendler in ghList)
            {
              string category = string.Empty;
              // A KATALOG row with the AdrKuerzel in KatAdr1 supplies KatZ1, and only when none
              // matches is KatAdr2 checked for KatZ2. With no match the name stays empty and the
              // entry stays inactive.
              KATALOG? katalogDS = this._kwpDataService.Adressen.KatalogAccess.GetItemsWhere(k => k.KatAdr1 == grosshaendler.AdrKuerzel).FirstOrDefault();
              if (katalogDS != null)
              {
                category = katalogDS.KatZ1;
              }
              else
              {
                katalogDS = this._kwpDataService.Adressen.KatalogAccess.GetItemsWhere(k => k.KatAdr2 == grosshaendler.AdrKuerzel).FirstOrDefault();
                if (katalogDS != null)
                {
                  category = katalogDS.KatZ2;
                }
              }

              grosshaendler.KatalogName = category;
              if (string.IsNullOrEmpty(grosshaendler.KatalogName))
              {
                grosshaendler.Aktiv = false;
              }

              // Without a matching adrAdressen row, KundenNrHW, LieferantenNrGH and Info stay
              // unset; a null DebitKreditNr gives an empty LieferantenNrGH.
              adrAdressen? kreditoren = this._kwpDataService.Adressen.AdrAdressenAccess.GetItemsWhere(a => a.AdrNrGes == grosshaendler.AdrKuerzel).FirstOrDefault();
              if (kreditoren != null)
              {
                grosshaendler.KundenNrHW = kreditoren.EigeneKundenNr;
                grosshaendler.LieferantenNrGH = kreditoren.DebitKreditNr.ToString();
                grosshaendler.Info = kreditoren.Name;
              }

              this._ghService.SaveGh(grosshaendler);
            }
          }
          catch (Exception ex)
          {
            // An exception ends the loop: entries saved before it remain, and the rest are not
            // saved.
            Log.Error(ex, "Fehler beim Anlegen der neuen Lieferanten!");
            await SolmeRo.Common.Views.ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler", "Fehler beim Anlegen der neuen Lieferanten!");
          }
        }
        else
        {
          return;
        }
      }
      finally
      {
        this._kwpDataService.Adressen.Disconnect();
      }
      // Reached only when the import was confirmed, including after a save error, and always after
      // Disconnect has run in finally.
      await SolmeRo.Common.Views.ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Information", "Bitte überprüfen Sie alle Einstellungen der neuen Lieferanten auf Vollständigkeit!");
    }
  }
}
