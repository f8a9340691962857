/*
 * Copies active KWP login users into the application's user store once a dialog confirms it. The
 * KWP user database is connected first and all logBenutzer rows are read. Each active user other
 * than admin is then saved as a new User who must set a new password. The finally block
 * disconnects on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Serilog;
using SolmeRo.Common.Data.Types;
using EinkaufsMonitor.BL.Data.KWP.Types;
using SolmeRo.Common.Interfaces;
using EinkaufsMonitor.BL.Data.KWP.Data;

namespace EinkaufsMonitor.BL.Data.KWP.Workflow
{
  public class KwpUserImport
  {
    private readonly IUserService _userService;
    private readonly IKwpDataService _kwpDataService;

    public KwpUserImport(IUserService userService, IKwpDataService kwpDataService)
    {
      this._userService = userService;
      this._kwpDataService = kwpDataService;
    }

    public async Task DoImportAsync()
    {
      List<logBenutzer> kwpBenutzer;
      try
      {
        try
        {
          // If the connection fails, the import stops after a message, and Disconnect still runs
          // in finally.
          this._kwpDataService.Benutzer.Connect();
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Fehler beim Verbinden der KWP-Datenbank!");
          await SolmeRo.Common.Views.ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler", "Fehler beim Verbinden der KWP-Datenbank!");
          return;
        }

        var sourceAccess = this._kwpDataService.Benutzer.LogBenutzerAccess;
        try
        {
          kwpBenutzer = sourceAccess.GetItems();
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Fehler beim Abruf der Benutzer-Daten aus der KWP Datenbank!");
          await SolmeRo.Common.Views.ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler", "Fehler beim Abruf der Benutzer-Daten-Daten aus der KWP Datenbank!");
          return;
        }

        string msgImport = $"Es wurden {kwpBenutzer.Count} Benutzer gefunden. Sollen diese importiert werden?";
        // A dismissed dialog yields null and counts as No; the return then skips the closing hint.
        if (await SolmeRo.Common.Views.ModalView.ConfirmationDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Benutzer übernehmen", msgImport) ?? false)
        {
          try
          {
            foreach (logBenutzer kwpBenutzerknoten in kwpBenutzer)
            {
              // Users whose Aktiv is NULL are skipped, and so are inactive ones.
              if (kwpBenutzerknoten.Aktiv != null && kwpBenutzerknoten.Aktiv.HasValue)
              {
                // The admin check trims and lowercases, so " Admin " is skipped too. A null
                // Anmeldekuerzel throws here, and the catch below turns that into a message and
                // ends the loop.
                if (kwpBenutzerknoten.Aktiv.Value && !kwpBenutzerknoten.Anmeldekuerzel.Trim().ToLower().Equals("admin"))
                {
                  // No password is taken over, which is why ForceNewPassword is set;
                  // Anmeldekuerzel serves as both UserName and Abbreviation.
                  User neuerBenutzer = new User()
                  {
                    UserName = kwpBenutzerknoten.Anmeldekuerzel,
                    Abbreviation = kwpBenutzerknoten.Anmeldekuerzel,
                    FirstName = kwpBenutzerknoten.Vorname,
                    LastName = kwpBenutzerknoten.Nachname,
                    Email = kwpBenutzerknoten.syncEmailAdresse,
                    Active = true,
                    ForceNewPassword = true
                  };
                  this._userService.Save(neuerBenutzer);
                }
              }
            }
          }
          catch (Exception ex)
          {
            // Users saved before the one that failed stay saved.
            Log.Error(ex, "Fehler beim Anlegen der neuen Benutzer!");
            await SolmeRo.Common.Views.ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler", "Fehler beim Anlegen der neuen Benutzer!");
          }
        }
        else
        {
          return;
        }
      }
      finally
      {
        this._kwpDataService.Benutzer.Disconnect();
      }
      await SolmeRo.Common.Views.ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Information", "Bitte vervollständigen Sie alle Einstellungen (Rechte) der neuen Benutzer!");
    }
  }
}
