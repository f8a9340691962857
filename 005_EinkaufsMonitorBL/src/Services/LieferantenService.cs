/*
 * Builds and caches one supplier list from two sources: the locally stored Grosshaendler records
 * from IGHService and the supplier addresses in the KWP database. GetLieferantenInfos returns the
 * cached list and rebuilds it synchronously on first use, after ResetCache, or when the last
 * rebuild started more than 30 minutes ago. A rebuild runs GetEMLieferanten first and then
 * GetKwpLieferanten, which enriches the matching local entries in place and appends KWP-only
 * suppliers filtered by the current Mandant. A busy flag stops rebuilds from overlapping, and
 * IsIdle waits on it. TryGetKwpFtpInfos separately fills the FTP settings of a single supplier
 * from KWP.
 */
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Mandanten;
using System.Diagnostics;

namespace EinkaufsMonitorBL.Services
{
    public class LieferantenService : ILieferantenService
    {
        private readonly IKwpDataService _kwpDataService;
        private readonly IGHService _ghService;
        private readonly IMandantenService _mandantenService;

        public LieferantenService(IKwpDataService kwpDataService, IGHService ghService, IMandantenService mandantenService)
        {
            _kwpDataService = kwpDataService;
            _ghService = ghService;
            _mandantenService = mandantenService;
        }

        /// <summary>
        /// The field is static, so every instance shares this list, while the init flag and
        /// timestamp belong to each instance. GetLieferanten replaces the whole list and never adds
        /// to it, so a caller holding the previous list keeps it unchanged.
        /// </summary>
        private static List<LieferantInfos> _lieferanten = new List<LieferantInfos>();
        private bool _firstTimeInitDone;
        private DateTimeOffset _lastUpdate;

        public List<LieferantInfos> GetLieferantenInfos()
        {
            try
            {
                // For example, a call 31 minutes after the last rebuild started triggers a new
                // rebuild, while a call after 29 minutes returns the cached list.
                if (!_firstTimeInitDone || DateTimeOffset.Now - _lastUpdate > new System.TimeSpan(0, 30, 0)) // alle 30 min updaten
                {
                    // While a rebuild is running, the current cached list is returned at once
                    // instead of waiting for it, even if that list is still empty.
                    if (!_getLieferantenActive)
                    {
                        _lastUpdate = DateTimeOffset.Now;
                        GetLieferanten();
                    }
                }
                return _lieferanten;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler beim Abruf der Lieferanten-Informationen!");
            }

            // Reached only when an exception escapes the block above; the caller then gets an
            // empty list and not the cache.
            return new List<LieferantInfos>();
        }

        public List<LieferantInfos> GetKwpLieferanten()
        {
            // Passing null skips the merge with local entries, so every KWP supplier with a
            // creditor number comes back as a new entry, still passed through the Mandant filter.
            return GetKwpLieferanten(null);
        }

        /// <summary>
        /// Fills FTP data for one supplier. When a meldaviaAdressen record exists, its values override
        /// those taken from UglAccounts.
        /// </summary>
        public void TryGetKwpFtpInfos(LieferantInfos lieferant)
        {
            // A failed connect or load is logged and returns without changing the supplier. The
            // finally block disconnects in every case, including after a failed Connect.
            IKwpDataService ds = _kwpDataService;

            try
            {
                try
                {
                    ds.Adressen.Connect();
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "TryGetKwpFtpInfos: Fehler beim Verbinden der KWP-Datenbank.");
                    return;
                }

                // Daten nun innerhalb der verbundenen Sitzung abrufen
                List<UglAccounts> list = new();
                List<meldaviaAdressen> moreList = new();

                IKwpAccess<UglAccounts> uglAccounts = ds.Adressen.UglAccountAccess;
                IKwpAccess<meldaviaAdressen> meldaviaAdressen = ds.Adressen.MeldaviaAdressenAccess;

                try
                {
                    list = uglAccounts.GetItems();
                    moreList = meldaviaAdressen.GetItems();
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "TryGetKwpFtpInfos: Fehler beim Abruf uglAccounts/meldaviaAdressen.");
                    return;
                }

                // UglAccounts-Info
                UglAccounts? uglAccount = list.FirstOrDefault(u => u.AdrNrGes == lieferant.AdrKuerzel);
                if (uglAccount != null)
                {
                    lieferant.FTPServer = uglAccount.ServerAddress;
                    lieferant.FTPUser = uglAccount.Username;
                    lieferant.FTPPasswordDecoded = uglAccount.Password;
                    lieferant.FTPDownloadDirectory = uglAccount.RemoteDirOUT;
                    lieferant.FTPUploadDirectory = uglAccount.RemoteDirIN;
                    lieferant.SFTP = uglAccount.FileServerProtokoll == 2;
                }

                // meldaviaAdressen-Info
                meldaviaAdressen? meldaviaDatensatz = moreList.FirstOrDefault(m => m.AdrKuerzel == lieferant.AdrKuerzel);
                if (meldaviaDatensatz != null)
                {
                    // A non-empty SFTPServer makes all four values come from the SFTP columns.
                    // Otherwise the FTP columns are used even when they are empty, and they
                    // overwrite the UglAccounts values.
                    bool istSftp = !string.IsNullOrEmpty(meldaviaDatensatz.SFTPServer);
                    string ftpServer = istSftp ? meldaviaDatensatz.SFTPServer : meldaviaDatensatz.FTPServer;
                    string ftpBenutzer = istSftp ? meldaviaDatensatz.SFTPBenutzer : meldaviaDatensatz.FTPBenutzer;
                    string ftpPasswort = istSftp ? meldaviaDatensatz.SFTPPasswort : meldaviaDatensatz.FTPPasswort;
                    string ftpOrdner = istSftp ? meldaviaDatensatz.SFTPOrdner : meldaviaDatensatz.FTPOrdner;

                    lieferant.FTPServer = ftpServer;
                    lieferant.FTPUser = ftpBenutzer;
                    lieferant.FTPPasswordDecoded = ftpPasswort;
                    // The meldaviaAdressen folder goes into the ZugFerd directory, while the upload
                    // and download directories keep their UglAccounts values.
                    lieferant.ZugFerdDownloadDirectory = ftpOrdner;
                    lieferant.SFTP = istSftp;
                }

                return;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "TryGetKwpFtpInfos: Unerwarteter Fehler.");
                return;
            }
            finally
            {
                ds.Adressen.Disconnect();
            }
        }

        /// <summary>
        /// The flag is set for the whole of GetLieferanten and cleared in its finally block. IsIdle
        /// polls it every 20 ms, so a caller can await the end of a running rebuild.
        /// </summary>
        private bool _getLieferantenActive = false;
        public async Task IsIdle()
        {
            while (_getLieferantenActive)
            {
                await Task.Delay(20);
            }
        }

        public void ResetCache()
        {
            // Only forces the next GetLieferantenInfos call to rebuild; the cached list stays
            // available until then.
            _firstTimeInitDone = false;
        }

        private void GetLieferanten()
        {
            if (_getLieferantenActive)
            {
                return;
            }

            _getLieferantenActive = true;
            List<LieferantInfos> ret = new List<LieferantInfos>();

            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // Local entries come first so that GetKwpLieferanten can find them by AdrKuerzel
                // and enrich them. KWP-only suppliers are appended after them.
                List<LieferantInfos> emlieferanten = GetEMLieferanten();
                ret.AddRange(emlieferanten);

                List<LieferantInfos> kwpLieferanten = GetKwpLieferanten(emlieferanten);
                ret.AddRange(kwpLieferanten);

                sw.Stop();
                long dauer = sw.ElapsedMilliseconds;

                Serilog.Log.Debug($"Abruf Lieferanten-Daten Dauer: {dauer} ms");

                // The cache is replaced only after both sources succeed; on an exception the
                // previous list stays.
                _lieferanten = ret;
                return;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler beim Abruf der Lieferanten.");
            }
            finally
            {
                _getLieferantenActive = false;
                // This is also set after a failure, so a failed first load is retried only 30
                // minutes after _lastUpdate or after ResetCache.
                _firstTimeInitDone = true;
            }
        }

        private List<LieferantInfos> GetKwpLieferanten(IEnumerable<LieferantInfos>? emlieferanten)
        {
            IKwpDataService ds = _kwpDataService;

            List<LieferantInfos> lieferanten = new List<LieferantInfos>();

            try
            {
                try
                {
                    ds.Adressen.Connect();
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Fehler beim Verbinden der KWP-Datenbank.");
                    // Rethrown so that GetLieferanten keeps the old cache; the finally block below
                    // still calls Disconnect.
                    throw;
                }

                IKwpAccess<adrAdressen> adrAccess = ds.Adressen.AdrAdressenAccess;
                IKwpAccess<KATALOG> katalog = ds.Adressen.KatalogAccess;
                IKwpAccess<adrOrte> adrOrte = ds.Adressen.GetGenericAccess<adrOrte>("");
                IKwpAccess<adrKonditionen> adrKonditionen = ds.Adressen.GetGenericAccess<adrKonditionen>("");

                // Only addresses with AdressArt 1 are read, ordered by AdrNrGes, and int.MaxValue
                // leaves the take effectively unlimited.
                List<adrAdressen> kwpLieferanten = adrAccess.GetItemsWhereOrderByTake(a => a.AdressArt == 1, a => a.AdrNrGes, int.MaxValue, false);

                // Conditions, catalog entries and locations are each loaded in full once and then
                // matched in memory for each address.
                List<adrKonditionen> kwpkonditionen = adrKonditionen.GetItems().ToList();
                List<KATALOG> kwpkataloginfos = katalog.GetItems().ToList();
                List<adrOrte> kwpOrte = adrOrte.GetItems().ToList();

                foreach (adrAdressen liefKwp in kwpLieferanten)   
                {
                    // When several conditions share a number, the first one found is used. When
                    // none matches, kondition stays null and no condition fields are set.
                    IEnumerable<adrKonditionen> kondis = kwpkonditionen.Where(zb => zb.KonditionsNr == liefKwp.ZahlungsKondition);
                    adrKonditionen? kondition = null;

                    if (kondis != null && kondis.Any())
                    {
                        kondition = kondis.First();
                    }

                    // Addresses with no creditor number or with 0 are skipped entirely, so they
                    // neither appear as KWP entries nor enrich a local entry.
                    if (liefKwp.DebitKreditNr.HasValue && liefKwp.DebitKreditNr != 0.0)
                    {
                        // Suche wg ggf. vorhandenen EinkaufsMonitor-Informationen
                        LieferantInfos? emLieferant = emlieferanten?.FirstOrDefault(l => l.AdrKuerzel == liefKwp.AdrNrGes);
                        // Whenever a KWP condition exists, it overwrites the condition values of
                        // the local entry.
                        if (emLieferant != null)
                        {
                            GetKonditionen(emLieferant, kondition);
                        }

                        // A KWP entry is built even when a local entry matches, because its name,
                        // tax id, address and location are used below to fill that local entry.
                        LieferantInfos lkwp = GetFromKwp(liefKwp);
                        GetKonditionen(lkwp, kondition);

                        string katname = "";
                        KATALOG? katalogeintrag = kwpkataloginfos.FirstOrDefault(k => k.KatAdr1 == liefKwp.AdrNrGes);
                        if (katalogeintrag != null)
                        {
                            katname = katalogeintrag.KatZ1;
                        }

                        lkwp.KatalogName = katname;

                        // Suche den dazugehörigen Ort
                        string ort = string.Empty;
                        string plz = string.Empty;
                        adrOrte? adrOrt = kwpOrte.FirstOrDefault(o => o.OrtID == liefKwp.Ort);
                        if (adrOrt != null)
                        {
                            ort = adrOrt.Ort;
                            plz = adrOrt.PLZ;
                        }

                        lkwp.Ort = ort;
                        lkwp.PLZ = plz;

                        // A matching local entry is already in the rebuild's result list, so it is
                        // only updated. Creditor number, tax id and name are filled only when
                        // empty, while street, postcode and town always take the KWP values, even
                        // empty ones.
                        if (emLieferant == null)
                        {
                            lieferanten.Add(lkwp);
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(emLieferant.KreditorenNummer))
                            {
                                emLieferant.KreditorenNummer = lkwp.KreditorenNummer;
                            }
                            if (string.IsNullOrEmpty(emLieferant.UsStId))
                            {
                                emLieferant.UsStId = lkwp.UsStId;
                            }
                            if (string.IsNullOrEmpty(emLieferant.Name))
                            {
                                emLieferant.Name = lkwp.Name;
                            }
                            emLieferant.Strasse = lkwp.Strasse;
                            emLieferant.PLZ = lkwp.PLZ;
                            emLieferant.Ort = lkwp.Ort;
                        }
                    }
                }
            }
            finally
            {
                ds.Adressen.Disconnect();
            }

            // Only the KWP-only entries go through the Mandant filter; enriched local entries are
            // kept whatever their values.
            return HandleMandantenInfos(lieferanten); ;
        }

        private List<LieferantInfos> HandleMandantenInfos(List<LieferantInfos> kwpLieferanten)
        {
            try
            {
                IMandantenService srvc = _mandantenService;
                MandantenInfo ci = srvc.CurrentMandant;
                // Without a current Mandant or its supplier settings, the list is returned
                // unfiltered.
                if (ci == null || ci.LieferantenInfo == null) return kwpLieferanten;

                // The KST filter takes precedence: when it is set, the Benutzerfeld1 filter is not
                // applied.
                if (!string.IsNullOrEmpty(ci.LieferantenInfo.FilterADR_KST))
                {
                    if (kwpLieferanten.Where(l => !string.IsNullOrEmpty(l.KST)).ToList().Any())
                    {
                        Serilog.Log.Debug("Folgende Lieferanten haben Mandateninfos im Feld KST gesetzt");
                    }
                    // Entries with an empty KST are kept. For example, with filter "A", entries
                    // with KST "", "A" and "B" leave only the first two.
                    return kwpLieferanten.Where(l => string.IsNullOrEmpty(l.KST) || l.KST == ci.LieferantenInfo.FilterADR_KST).ToList();
                }

                if (!string.IsNullOrEmpty(ci.LieferantenInfo.FilterADR_Benutzerfeld1))
                {
                    // Entries without a Benutzerfeld1 are kept; only entries with a different
                    // Benutzerfeld1 are removed.
                    return kwpLieferanten.Where(l => string.IsNullOrEmpty(l.Benutzerfeld1) || l.Benutzerfeld1 == ci.LieferantenInfo.FilterADR_Benutzerfeld1).ToList();
                }

                return kwpLieferanten;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler HandleMandantenInfos");
            }

            // Any error in the filtering returns the unfiltered list.
            return kwpLieferanten;
        }

        private LieferantInfos GetFromKwp(adrAdressen adr)
        {
            // The tax id is normalized by trimming, uppercasing and removing inner spaces, so " de
            // 123 456 " becomes "DE123456"; a null id stays null.
            string usstid = adr.UmsatzSteuerID?.Trim().ToUpper().Replace(" ", "");

            return new LieferantInfos
            {
                AdrKuerzel = adr.AdrNrGes,
                KatalogName = string.Empty,
                EigeneKundenNummer = adr.EigeneKundenNr,
                KreditorenNummer = adr.DebitKreditNr.ToString(),
                Name = adr.Name,
                Strasse = adr.Strasse,
                UsStId = usstid,
                KST = adr.KST,
                Benutzerfeld1 = adr.BenutzerFeld1
            };
        }

        /// <summary>
        /// With a null condition nothing changes, so KwpKonditionenVorhanden keeps whatever value
        /// the entry already had.
        /// </summary>
        private void GetKonditionen(LieferantInfos lieferant, adrKonditionen? kwpKondition)
        {
            // Konditionen aus KWP setzen
            if (kwpKondition != null)
            {
                lieferant.KwpKonditionenVorhanden = true;
                // Missing values default to 0, and a missing SkontoArt defaults to -1.
                lieferant.Skonto = kwpKondition.Skonto == null ? 0.0M : (decimal)kwpKondition.Skonto.Value;
                lieferant.SkontoTage = kwpKondition.SkontoTage == null ? 0 : kwpKondition.SkontoTage.Value;
                lieferant.NettoTage = kwpKondition.NettoTage == null ? 0 : kwpKondition.NettoTage.Value;
                lieferant.Abbuchung = kwpKondition.Abbuchung;
                lieferant.SkontoArt = kwpKondition.SkontoArt == null ? -1 : kwpKondition.SkontoArt.Value;
            }
        }

        private List<LieferantInfos> GetEMLieferanten()
        {
            List<LieferantInfos> result = new List<LieferantInfos>();

            try
            {
                // GetAllGhs returns the records ordered by Created, and that order carries into
                // the combined list.
                List<Grosshaendler> ghs = _ghService.GetAllGhs();
                foreach (Grosshaendler gh in ghs)
                {
                    result.Add(GetFromGh(gh));
                }
            }
            catch (Exception ex)
            {
                // The busy flag is cleared before rethrowing; GetLieferanten catches the
                // exception, and its finally block clears the flag again.
                _getLieferantenActive = false;
                Serilog.Log.Error(ex, "Fehler beim EM-Lieferantenabruf.");
                throw;
            }

            return result;
        }

        private LieferantInfos GetFromGh(Grosshaendler gh)
        {
            // Name comes from Info and EigeneKundenNummer from KundenNrHW. The tax id gets the
            // same normalization as in GetFromKwp.
            string usstid = gh.UsStId?.Trim().ToUpper().Replace(" ", "");

            return new LieferantInfos
            {
                AdrKuerzel = gh.AdrKuerzel,
                KatalogName = gh.KatalogName,
                Name = gh.Info,
                EigeneKundenNummer = gh.KundenNrHW,
                KreditorenNummer = gh.LieferantenNrGH,
                UsStId = usstid,
                KWP_eRechnungskontrolle = gh.KWP_eRechnungskontrolle,
                BelegartBestellanlage = gh.BelegartBestellanlage
            };
        }
    }
}
