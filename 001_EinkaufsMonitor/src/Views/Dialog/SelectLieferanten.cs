/*
 * Builds and caches one list of suppliers from two sources and shows selection dialogs over it.
 * GetLieferanten first reads the EM wholesalers, then the KWP supplier addresses. KWP data fills
 * gaps in matching EM entries, and KWP suppliers with no EM match are appended after filtering by
 * the current client. The cached list, its timestamp and the loading flag are static and shared by
 * every caller. The dialog methods poll that flag until loading ends, and the KWP dialog adds FTP
 * or SFTP access data to the chosen supplier.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitorBL.Mandanten;
using SolmeRo.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Serilog;

namespace EinkaufsMonitor.Views.Dialog;

/// <summary>
/// LieferantenFunktion
/// </summary>
public static class SelectLieferanten {
    /// <summary>
    /// GetLieferanten
    /// </summary>
    public static List<LieferantInfos> GetLieferantenInfos() {
        try {
            // A reload starts on the first call, after ResetCache, or once more than 30 minutes
            // have passed since the last attempt; otherwise the cached list is returned unchanged.
            if (!_firstTimeInitDone || (DateTimeOffset.Now - _lastUpdate > new TimeSpan(0, 0, 30, 0))) //alle 30 min neu abrufen
            {
                // While a load is already running, the list currently cached is returned without
                // starting another load, so it may be empty or older.
                if (!_getLieferantenActive) {
                    // The timestamp is set before loading, so a failed load is not retried for 30
                    // minutes unless ResetCache is called.
                    _lastUpdate = DateTimeOffset.Now;
                    // Runs synchronously; the caller waits for both data sources to be read.
                    GetLieferanten();
                }
            }
            return _lieferanten;
        }
        catch (Exception ex) {
            Log.Error(ex, "Fehler beim Abruf der Lieferanten-Informationen!");
        }

        return new List<LieferantInfos>();
    }

    /// <summary>
    /// _lieferanten
    /// </summary>
    private static List<LieferantInfos> _lieferanten = new();

    /// <summary>
    /// Flag, ob die Lieferanten gerade aktiv geladen werden
    /// </summary>
    private static bool _getLieferantenActive;

    /// <summary>
    /// ResetCache
    /// </summary>
    public static void ResetCache() {
        // Only clears the flag, so the cached list stays available until the next
        // GetLieferantenInfos call reloads it regardless of the 30-minute timer.
        _firstTimeInitDone = false;
    }

    /// <summary>
    /// _lastUpdate
    /// </summary>
    private static DateTimeOffset _lastUpdate = DateTimeOffset.MinValue;

    /// <summary>
    /// _firstTimeInitDone
    /// </summary>
    private static bool _firstTimeInitDone;

    /// <summary>
    /// SelectKwpLieferantDialogAsync
    /// </summary>
    public static async Task<LieferantInfos> SelectKwpLieferantDialogAsync(this FrameworkElement element) {
      LieferantInfos? selectedLieferant;
      //Abruf aktiv => 20ms warten
      while (_getLieferantenActive) {
        // Polls every 20 ms until a running GetLieferanten clears the loading flag in its finally
        // block.
        await Task.Delay(20);
      }

      var contentDlg = new SelectLieferantDialog();
      contentDlg.XamlRoot = element.XamlRoot;
      contentDlg.RequestedTheme = element.ActualTheme;
      // Queries KWP directly instead of using the cache, with no EM list, so every KWP supplier
      // with a nonzero DebitKreditNr is offered after the client filter. A connection failure here
      // propagates to the caller.
      contentDlg.Lieferanten = GetKwpLieferanten();

      var result = await contentDlg.ShowAsync();

      // The dialog's Tag must be null or a LieferantInfos. A supplier placed there takes priority
      // over the button result.
      var infos = (LieferantInfos)contentDlg.Tag;
      if (infos != null) {
        // Enriches the returned object in place with the FTP or SFTP data looked up by its
        // AdrKuerzel.
        TryGetKwpFtpInfos(infos);
        return infos;
      }
      if (result == ContentDialogResult.Primary) {
        selectedLieferant = contentDlg.SelectedLieferant;
        TryGetKwpFtpInfos(selectedLieferant);
        return selectedLieferant;
      }
      // Returned when the dialog is closed by any button other than Primary and no Tag is set.
      return null;
    }

    /// <summary>
    /// SelectLieferantDialogAsync
    /// </summary>
    public static async Task<LieferantInfos> SelectLieferantDialogAsync(this FrameworkElement element) {
      LieferantInfos? selectedLieferant;
      //Abruf aktiv => 20ms warten
      while (_getLieferantenActive) {
        await Task.Delay(20);
      }

      var contentDlg = new SelectLieferantDialog();
      contentDlg.XamlRoot = element.XamlRoot;
      contentDlg.RequestedTheme = element.ActualTheme;
      // Uses the cached combined EM and KWP list, which may trigger a reload first.
      contentDlg.Lieferanten = GetLieferantenInfos();

      var result = await contentDlg.ShowAsync();

      // The same Tag rule applies, but the result is not enriched with FTP data.
      var infos = (LieferantInfos)contentDlg.Tag;
      if (infos != null) {
        return infos;
      }
      if (result == ContentDialogResult.Primary) {
        selectedLieferant = contentDlg.SelectedLieferant;
        return selectedLieferant;
      }
      return null;
    }

    /// <summary>
    /// TryGetKwpFtpInfos
    /// </summary>
    private static void TryGetKwpFtpInfos(LieferantInfos lieferant) {
      // Opens its own connection on the address service. Every return below still runs the finally
      // block, so Disconnect is also called after a failed Connect.
      var kwpDataService = AppCommon.Container.Resolve<IKwpDataService>();

      try {
        try {
          kwpDataService.Adressen.Connect();
        }
        catch (Exception ex) {
          Log.Error(ex, $"TryGetKwpFtpInfos: Fehler beim Verbinden der KWP-Datenbank.");
          return;
        }

        List<UglAccounts> uglAccounts = new List<UglAccounts>();
        List<meldaviaAdressen> meldaviaAdressen = new List<meldaviaAdressen>();

        var accUgl = kwpDataService.Adressen.UglAccountAccess;
        var accMeldavia = kwpDataService.Adressen.MeldaviaAdressenAccess;

        try {
          // Both tables are read completely and searched in memory; a read failure leaves the
          // supplier unchanged.
          uglAccounts = accUgl.GetItems();
          meldaviaAdressen = accMeldavia.GetItems();
        }
        catch (Exception ex) {
          Log.Error(ex, $"TryGetKwpFtpInfos: Fehler beim Abruf uglAccounts/meldaviaAdressen.");
          return;
        }

        // Matches the UGL account's AdrNrGes against the supplier's AdrKuerzel and uses the first
        // hit.
        var uglAccount = uglAccounts.FirstOrDefault(u => u.AdrNrGes == lieferant.AdrKuerzel);
        if (uglAccount != null) {
          lieferant.FTPServer = uglAccount.ServerAddress;
          lieferant.FTPUser = uglAccount.Username;
          lieferant.FTPPasswordDecoded = uglAccount.Password;
          lieferant.FTPDownloadDirectory = uglAccount.RemoteDirOUT;
          lieferant.FTPUploadDirectory = uglAccount.RemoteDirIN;
          // Protocol code 2 sets the SFTP flag; any other value clears it.
          lieferant.SFTP = (uglAccount.FileServerProtokoll == 2);
        }

        // This is applied after the UGL account, so a matching meldavia address overwrites the server,
        // user, password and SFTP flag. The UGL download and upload directories are kept, since
        // the folder goes to ZugFerdDownloadDirectory.
        var meldaviaAdresse = meldaviaAdressen.FirstOrDefault(m => m.AdrKuerzel == lieferant.AdrKuerzel);
        if (meldaviaAdresse != null) {
          // SFTP is chosen whenever an SFTP server is entered. Example: SFTPServer empty and
          // FTPServer set gives sftp false, so all four values come from the FTP fields.
          var sftp = !string.IsNullOrEmpty(meldaviaAdresse.SFTPServer);

          var server = sftp ? meldaviaAdresse.SFTPServer : meldaviaAdresse.FTPServer;
          var user = sftp ? meldaviaAdresse.SFTPBenutzer : meldaviaAdresse.FTPBenutzer;
          var pwd = sftp ? meldaviaAdresse.SFTPPasswort : meldaviaAdresse.FTPPasswort;
          var dir = sftp ? meldaviaAdresse.SFTPOrdner : meldaviaAdresse.FTPOrdner;

          lieferant.FTPServer = server;
          lieferant.FTPUser = user;
          lieferant.FTPPasswordDecoded = pwd;
          lieferant.ZugFerdDownloadDirectory = dir;
          lieferant.SFTP = sftp;
        }

      }
      catch (Exception ex) {
        Log.Error(ex, $"TryGetKwpFtpInfos: Unerwarteter Fehler.");
      }
      finally {
        kwpDataService.Adressen.Disconnect();
      }
    }

    /// <summary>
    /// GetLieferanten
    /// </summary>
    private static void GetLieferanten() {
      // Guards against re-entry. The flag is cleared in the finally block whether loading succeeds
      // or fails.
      if (_getLieferantenActive) {
        return;
      }
      _getLieferantenActive = true;
      var ret = new List<LieferantInfos>();

      try {
        Stopwatch sw = new Stopwatch();
        sw.Start();
        // EM suppliers are read first so that the KWP step can match against them and supplement
        // them.
        var emLieferanten = GetEMLieferanten();
        ret.AddRange(emLieferanten);
        var kwpLieferanten = GetKwpLieferanten(emLieferanten);

        ret.AddRange(kwpLieferanten);

        sw.Stop();
        long elapsedMs = sw.ElapsedMilliseconds;
        Log.Debug($"Abruf Lieferanten-Daten Dauer: {elapsedMs} ms");

        // The cache is replaced only after both sources succeed; on any exception the previous
        // list stays.
        _lieferanten = ret;

      }
      catch (Exception ex) {
        Log.Error(ex, $"Fehler beim Abruf der Lieferanten.");
      }
      finally {
        _getLieferantenActive = false;
        // Set even after a failure, so the next reload waits for the 30-minute timer.
        _firstTimeInitDone = true;
      }
    }

    /// <summary>
    /// GetKwpLieferanten
    /// </summary>
    private static List<LieferantInfos> GetKwpLieferanten(List<LieferantInfos> emlieferanten = null) {
      var kwpDataService = AppCommon.Container.Resolve<IKwpDataService>();
      var ret = new List<LieferantInfos>();

      try {
        try {
          kwpDataService.Adressen.Connect();
        }
        catch (Exception ex) {
          Log.Error(ex, $"Fehler beim Verbinden der KWP-Datenbank.");
          // Rethrown so GetLieferanten keeps the previous cache. The finally block still calls
          // Disconnect.
          throw;
        }

        //AdressArt 1: Lieferantenkonto
        List<adrAdressen> lieferanten = new List<adrAdressen>();

        var accLief = kwpDataService.Adressen.AdrAdressenAccess;
        var accKat = kwpDataService.Adressen.KatalogAccess;
        var accOrt = kwpDataService.Adressen.GetGenericAccess<adrOrte>();
        var accZahl = kwpDataService.Adressen.GetGenericAccess<adrKonditionen>();

        Stopwatch sw = new Stopwatch();
        sw.Start();
        // Passing int.MaxValue as the count takes every supplier address, ordered by AdrNrGes.
        lieferanten = accLief.GetItemsWhereOrderByTake(a => a.AdressArt == 1, a => a.AdrNrGes, int.MaxValue);
        var elapsedMs = sw.ElapsedMilliseconds;

        Log.Debug($"Abruf KWP-Lieferanten adrAdressen Dauer:{elapsedMs} ms; Anzahl:{lieferanten.Count}");

        sw.Restart();
        var konditionen = accZahl.GetItems().ToList();
        elapsedMs = sw.ElapsedMilliseconds;
        Log.Debug($"Abruf KWP-Zahlungsbedingungen  Dauer:{elapsedMs} ms; Anzahl:{konditionen.Count}");

        sw.Restart();
        var kataloge = accKat.GetItems().ToList();
        elapsedMs = sw.ElapsedMilliseconds;
        Log.Debug($"Abruf KWP-Kataloge  Dauer:{elapsedMs} ms; Anzahl:{kataloge.Count}");

        sw.Restart();
        var orte = accOrt.GetItems().ToList();
        elapsedMs = sw.ElapsedMilliseconds;
        Log.Debug($"Abruf KWP-Orte  Dauer:{elapsedMs} ms; Anzahl:{orte.Count}");

        sw.Restart();
        foreach (adrAdressen liefKwp in lieferanten) {
          // The first payment condition whose KonditionsNr equals the address's ZahlungsKondition
          // is used; none leaves kondition null.
          var kondsTmp = konditionen.Where(zb => zb.KonditionsNr == liefKwp.ZahlungsKondition);

          adrKonditionen? kondition = null;
          if ((kondsTmp is not null) && kondsTmp.Any()) {
            kondition = kondsTmp.First();
          }


          //Existiert Ausweis bereits in EM
          if ((liefKwp.DebitKreditNr is not null) && ((liefKwp.DebitKreditNr ?? 0) != 0)) {
            var li = emlieferanten?.FirstOrDefault(l => l.AdrKuerzel == liefKwp.AdrNrGes);

            if (li is not null) {
              // Payment conditions from KWP are always written into a matching EM entry, even when
              // the rest is skipped.
              GetKonditionen(li, kondition);

              //Wenn in EM genügend Infos sind, dann überspringen bzw. Info nutzen
              if (!string.IsNullOrEmpty(li.KreditorenNummer) && !string.IsNullOrEmpty(li.UsStId)) {
                // The EM entry already has both creditor number and VAT ID, so nothing more is
                // taken from KWP.
                continue;
              }

            }

            var liefer = GetFromKwp(liefKwp);

            GetKonditionen(liefer, kondition);

            var katalogName = string.Empty;
            var kata = kataloge.FirstOrDefault(k => k.KatAdr1 == liefKwp.AdrNrGes);
            if (kata is not null) {
              katalogName = kata.KatZ1;
            }
            liefer.KatalogName = katalogName;

            var ort = string.Empty;
            var kwpOrt = orte.FirstOrDefault(o => o.OrtID == liefKwp.Ort);
            if (kwpOrt is not null) {
              ort = kwpOrt.Ort;
            }
            liefer.Ort = ort;

            //Liefer an ret (wenn nicht vhden) oder supplementieren
            if (li is null) {
              ret.Add(liefer);
            }
            else {
              //features aus dem kwp nachtragen
              if (string.IsNullOrEmpty(li.KreditorenNummer)) {
                li.KreditorenNummer = liefer.KreditorenNummer;
              }

              if (string.IsNullOrEmpty(li.UsStId)) {
                li.UsStId = liefer.UsStId;
              }
            }
          }
        }
      }
      finally {
        kwpDataService.Adressen.Disconnect();
      }

      // The client filter applies only to suppliers added from KWP; supplemented EM entries sit in
      // the EM list and are not filtered.
      ret = HandleMandantenInfos(ret);

      return ret;
    }

    /// <summary>
    /// HandleMandantenInfos
    /// </summary>
    private static List<LieferantInfos> HandleMandantenInfos(List<LieferantInfos> kwpLieferanten) {
      try {
        var mandantenService = AppCommon.Container.Resolve<IMandantenService>();
        var currentMandant = mandantenService.CurrentMandant;
        if (currentMandant is null) {
          return kwpLieferanten;
        }

        if (currentMandant.LieferantenInfo is null) {
          return kwpLieferanten;
        }

        var mandant = currentMandant;
        // The KST filter takes precedence, and the Benutzerfeld1 filter is checked only when no
        // KST filter is set. Example: filter "10" keeps suppliers with KST "10" or an empty KST
        // and drops "20".
        if (!string.IsNullOrEmpty(mandant.LieferantenInfo.FilterADR_KST)) {
          if (kwpLieferanten.Where(l => !string.IsNullOrEmpty(l.KST)).ToList().Any()) {
            Log.Debug("Folgende Lieferanten haben Mandateninfos im Feld KST gesetzt");
          }
          return kwpLieferanten.Where(l => string.IsNullOrEmpty(l.KST) || l.KST == mandant.LieferantenInfo.FilterADR_KST).ToList();
        }

        if (!string.IsNullOrEmpty(mandant.LieferantenInfo.FilterADR_Benutzerfeld1)) {
          // Suppliers with an empty Benutzerfeld1 are kept, as in the KST filter.
          return kwpLieferanten.Where(l => string.IsNullOrEmpty(l.Benutzerfeld1) || l.Benutzerfeld1 == mandant.LieferantenInfo.FilterADR_Benutzerfeld1).ToList();
        }


      }
      catch (Exception ex) {
        Log.Error(ex, $"Fehler HandleMandantenInfos");
      }
      // Reached when neither filter is set or after an exception, returning the list unfiltered.
      return kwpLieferanten;
    }

    /// <summary>
    /// GetEMLieferanten
    /// </summary>
    private static List<LieferantInfos> GetEMLieferanten() {
      var ret = new List<LieferantInfos>();

      try {
        var ghService = AppCommon.Container.Resolve<IGHService>();
        var ghs = ghService.GetAllGhs();
        foreach (var gh in ghs) {
          ret.Add(GetFromGh(gh));
        }

      }
      catch (Exception ex) {
        // Clears the loading flag before rethrowing, so GetLieferanten's catch keeps the old
        // cache.
        _getLieferantenActive = false;
        Log.Error(ex, $"Fehler beim EM-Lieferantenabruf.");
        throw;
      }

      return ret;
    }

    /// <summary>
    /// GetKonditionen
    /// </summary>
    private static void GetKonditionen(LieferantInfos lieferant, adrKonditionen? kwpKondition) {
      // A null condition leaves every payment field as it was and KwpKonditionenVorhanden unset.
      if (kwpKondition is not null) {
        lieferant.KwpKonditionenVorhanden = true;
        lieferant.Skonto = kwpKondition.Skonto.HasValue ? (decimal)kwpKondition.Skonto.Value : 0.0m;
        lieferant.SkontoTage = kwpKondition.SkontoTage ?? 0;
        lieferant.NettoTage = kwpKondition.NettoTage ?? 0;
        lieferant.Abbuchung = kwpKondition.Abbuchung;

        // Missing values become 0 for Skonto, SkontoTage and NettoTage, but -1 for SkontoArt.
        lieferant.SkontoArt = kwpKondition.SkontoArt ?? -1;
      }
    }

    /// <summary>
    /// GetFromGh
    /// </summary>
    private static LieferantInfos GetFromGh(Grosshaendler gh) {
      // Normalizes the VAT ID for comparison, e.g. " de 123 456 " becomes "DE123456"; a null ID
      // stays null.
      var usStId = gh.UsStId?.Trim().ToUpper().Replace(" ", "");

      return new LieferantInfos() {
        AdrKuerzel = gh.AdrKuerzel,
        KatalogName = gh.KatalogName,
        Name = gh.Info,
        EigeneKundenNummer = gh.KundenNrHW,
        KreditorenNummer = gh.LieferantenNrGH,
        UsStId = usStId,
        KWP_eRechnungskontrolle = gh.KWP_eRechnungskontrolle
      };
    }

    /// <summary>
    /// GetFromKwp
    /// </summary>
    private static LieferantInfos GetFromKwp(adrAdressen adr) {
      // Uses the same normalization as GetFromGh, so VAT IDs from both sources share one format.
      var usStId = adr.UmsatzSteuerID?.Trim().ToUpper().Replace(" ", "");

      // KatalogName starts empty and is filled by GetKwpLieferanten from the catalog table.
      return new LieferantInfos() {
        AdrKuerzel = adr.AdrNrGes,
        KatalogName = "",
        EigeneKundenNummer = adr.EigeneKundenNr,
        KreditorenNummer = adr.DebitKreditNr.ToString(),
        Name = adr.Name,
        UsStId = usStId,
        KST = adr.KST,
        Benutzerfeld1 = adr.BenutzerFeld1
      };
    }
  }
