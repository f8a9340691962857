/*
 * Mirrors incoming invoices and credit notes (Beleg) into the KWP incoming-invoice book and keeps
 * them in step with later changes. Each public entry point runs its guard checks on the Beleg
 * first, then opens the KWP connections with ConnectToKwpDb, hands off to private helpers that
 * read and write through _erAccess and the other KWP access objects, and closes everything again
 * in a finally block. CheckProjektInKwpAndGetSachbearb is the central lookup: it resolves order,
 * project or Regie, fills in and saves the Beleg, and keeps the matches in instance fields that
 * the Betreff handling reads later. It therefore has to run before ER creation or update within
 * the same call. A new ER gets a generated number, optional payment rows and an archive copy, and
 * only then are its number and the transfer flag saved back to the EM document database.
 */
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.KWP.Utilities;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Scripts;
using EinkaufsMonitorBL.Services;
using SolmeRo.CommonBL.Data.SqlSugar;
using SolmeRo.CommonBL.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace EinkaufsMonitorBL.Data.KWP.Workflow
{
    public partial class KwpErService : IKwpErService
    {
        /// <summary>
        /// Supplies every option read in this class (Betreff, cost centre, remark field, archive
        /// target, directories, script rules); values are read at the point of use, so a changed
        /// setting applies from the next call on.
        /// </summary>
        private readonly SolmeRo.CommonBL.Services.ISettingsService _settingsService;
        /// <summary>
        /// Persists the Beleg in the EM database; several helpers save through it in the middle of
        /// the workflow, not only at its end.
        /// </summary>
        private readonly IBelegDbService _belegDbService;
        private readonly SolmeRo.CommonBL.Services.IUserService _userService;
        private readonly SolmeRo.CommonBL.Services.ISysLogService _sysLogService;
        private readonly IKwpDataService _kwpDataService;
        private readonly ILieferantenService _lieferantenService;

        /// <summary>
        /// Assigned only by ConnectToKwpDb and cleared by DisconnectFromKwpDb, so every helper
        /// using it must run between those two calls.
        /// </summary>
        private IKwpAccess<rebEinRechnung> _erAccess;
        /// <summary>
        /// These three hold the matches of the most recent CheckProjektInKwpAndGetSachbearb run,
        /// which resets all of them first; Betreff option 3 reads them in the order order, project,
        /// Regie. They belong to the instance, so a later call on the same instance replaces them.
        /// </summary>
        private Bestellung _bestellung;
        private Projekt _projekt;
        private Regie _regie;
        /// <summary>
        /// Loaded by GetNewErNummer and then read by GetCurrentErNummerPrefix and GetLastErNummer,
        /// so those two only see the format once GetNewErNummer has set it.
        /// </summary>
        private string _erFormat;

        /// <summary>
        /// Only stores the dependencies; no KWP connection is opened until a public method calls
        /// ConnectToKwpDb.
        /// </summary>
        public KwpErService(SolmeRo.CommonBL.Services.ISettingsService settingsService,
            IBelegDbService belegDbService,
            SolmeRo.CommonBL.Services.IUserService userService,
            SolmeRo.CommonBL.Services.ISysLogService sysLogService,
            IKwpDataService kwpDataService,
            ILieferantenService lieferantenService)
        {
            _settingsService = settingsService;
            _belegDbService = belegDbService;
            _userService = userService;
            _sysLogService = sysLogService;
            _kwpDataService = kwpDataService;
            _lieferantenService = lieferantenService;
        }

        /// <summary>
        /// Kopie der Bemerkung in die KWP-DB
        /// </summary>
        public void SetErBemerkung(Beleg beleg, int index, string text)
        {
            // Guard checks run before connecting; on the early returns the finally still calls
            // DisconnectFromKwpDb, whose own catch absorbs errors from services that were never
            // connected. Errors are logged and swallowed, so the caller gets no failure signal.
            try
            {
                //betrifft nur Rechnung, Gutschrift
                if (BelegIsNotRechnung(beleg))
                {
                    return;
                }

                //sind die Belege schon übertragen?
                if (!BelegAlreadyTransfered(beleg))
                {
                    return;
                }

                //bei Erechnungskontrolle nicht in KWP-DB uebertragen
                if (BelegFlagERechnungskontrolle(beleg))
                {
                    return;
                }

                ConnectToKwpDb();

                // index selects one of the five remark fields; values outside 1 to 5 are logged
                // and nothing is saved.
                SetBemerkungInKwpDb(beleg, index, text);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Fehler KWP Eingangsrechungs-SetErBemerkung");
            }
            finally
            {
                //Wieder Verbindung zur KWP-DB schließen
                DisconnectFromKwpDb();
            }
        }


        /// <summary>
        /// Prüfen ob die dem Projekt zugeordnete Bestellnummer in der KWP-DB vorhanden ist (Trims beachten!)
        /// </summary>
        public bool CheckProjektBestellNr(Beleg beleg)
        {
            try
            {
                // There is no document-type or transfer check here, so the lookup and its side
                // effects on the Beleg (trimmed numbers, clerk, department, save to EM) apply to
                // any document passed in.
                ConnectToKwpDb();


                return CheckProjektInKwpAndGetSachbearb(beleg);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler KWP CheckProjektBestellNr");
                // Any failure, including a failed connection, reads as "not found".
                return false;
            }
            finally
            {
                //Wieder Verbindung zur KWP-DB schließen
                DisconnectFromKwpDb();
            }
        }

        /// <summary>
        /// Abfrage Buchungsstatus in KPW-DB
        /// </summary>
        public int GetERBBuchungsStatus(Beleg beleg)
        {
            // Return codes: -1 not an invoice or credit note, 0 not yet transferred, -2 any
            // exception, -3 ER missing in KWP, -4 ER without Buchungsstatus, otherwise the stored
            // KWP value. A transferred but unbooked ER also yields 0, so the value alone does not
            // tell the two apart.
            try
            {
                //betrifft nur Rechnung, Gutschrift
                if (BelegIsNotRechnung(beleg))
                {
                    return -1;
                }

                //sind die Belege schon übertragen?
                if (!BelegAlreadyTransfered(beleg))
                {
                    return 0;
                }

                ConnectToKwpDb();

                return GetBuchungsStatus(beleg);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler KWP GetERBBuchungsStatus");
                return -2;
            }
            finally
            {
                //Wieder Verbindung zur KWP-DB schließen
                DisconnectFromKwpDb();
            }
        }

        /// <summary>
        /// Rechnungsbeleg Datenübertragung von Em nach KWP
        /// </summary>
        public bool HandleBeleg(Beleg beleg, Grosshaendler gh)
        {
            // Returns true when the ER was created or updated in KWP or the document was routed to
            // eRechnungskontrolle; false when it is not an invoice, has no usable supplier,
            // matches no order, project or Regie, or any step throws.
            try
            {
                //betrifft nur Rechnungtype Rechnung, Gutschrift
                if (BelegIsNotRechnung(beleg))
                {
                    return false;
                }

                ConnectToKwpDb();

                //prüfen ob Projekt und Bestellung in KWP-DB gefunden werden, Sachbearb und Abteilungsnr ermitteln
                //gibt true zurück wenn Projekt/Bestellung in der KWP-DB gefunden wurde
                var isBstOrPj = CheckProjektInKwpAndGetSachbearb(beleg);

                //wenn kein Lieferant zugeordnet, dann keine ER-Behandlung
                if (BelegNoLieferant(beleg, gh))
                {
                    return false;
                }

                //bei Erechnungskontrolle nicht in KWP-DB uebertragen
                if (HandleErechnungsKontrolle(beleg, gh))
                {
                    return true;
                }

                // eRechnungskontrolle is checked before the lookup result, so a document of a
                // supplier with that flag leaves the KWP path even when no order or project
                // matched. The lookup itself already ran above, so its changes to the Beleg were
                // saved even when processing stops here.
                if (!isBstOrPj)
                {
                    return false;
                }

                // The transfer flag on the Beleg decides between updating the existing ER, found
                // by its stored number, and creating a new one.
                if (BelegAlreadyTransfered(beleg))
                {
                    //ist die Eingangsrechnung schon gebucht, hat in der Fibu ein Update Datum, dann gibt es keine weiteren Aktionen
                    var erNachUpdate = UpdateErInKwp(beleg);
                    // A null result from UpdateErInKwp (ER missing or already posted to Fibu)
                    // makes HandleBemerkungen do nothing, while the archive update still runs.
                    HandleBemerkungen(beleg, erNachUpdate);
                    HandlePossibleArchivUpdate(beleg);
                }
                else
                {
                    // ErToKwpDb throws when the ER cannot be stored; the catch below then returns
                    // false and none of the following steps run.
                    var er = ErToKwpDb(beleg);
                    HandleBemerkungen(beleg, er);
                    // The payment row links to er.pkER, which ErToKwpDb copied from the stored
                    // row.
                    HandleAbbuchung(beleg, er);
                    // The archive name and entry use the new ER ID and its Kostenstelle, so this
                    // step has to follow ER creation.
                    MovePdfToArchivERB(beleg, er);
                    // The ER number and the transfer flag set by ErToKwpDb reach the EM database
                    // only through the SaveBeleg call that follows, after all KWP writes have run.
                    SetBelegErNummer(beleg, er);
                    SaveBeleg(beleg);
                }


            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Fehler KWP Eingangsrechungs-Handler");
                return false;
            }
            finally
            {
                //Wieder Verbindung zur KWP-DB schließen
                DisconnectFromKwpDb();
            }
            return true;

        }

        /// <summary>
        /// Rechnungsbeleg, noch nicht gebucht, Datenaktualisierung in KWP
        /// </summary>
        public bool UpdateErNachBestellung(Beleg beleg)
        {
            // Used once an order exists. It only refreshes an ER that was already transferred and
            // never creates one, and both the lookup and the supplier check must pass. Returns
            // true when the ER was found and not yet posted to Fibu, whether or not any field
            // changed.
            try
            {

                if (BelegIsNotRechnung(beleg))
                {
                    return false;
                }

                //noch nicht uebertragen
                if (!BelegAlreadyTransfered(beleg))
                {
                    Serilog.Log.Debug($"Rechnung {beleg.BelegNummer} ist noch nicht im KWP-ER-Buch, nach der Bestellanlage wird keine ER erzeugt.");
                    return false;
                }

                //bei Erechnungskontrolle nicht in KWP-DB uebertragen
                if (BelegFlagERechnungskontrolle(beleg))
                {
                    return false;
                }

                ConnectToKwpDb();

                //prüfen ob Projekt und Bestellung in KWP-DB gefunden werden, Sachbearb und Abteilungsnr ermitteln
                if (!CheckProjektInKwpAndGetSachbearb(beleg))
                {
                    return false;
                }

                //wenn kein Lieferant zugeordnet, dann keine ER-Behandlung
                if (BelegNoLieferant(beleg, null))
                {
                    return false;
                }


                //ist die Eingangsrechnung schon gebucht, hat in der Fibu ein Update Datum, dann gibt es keine weiteren Aktionen
                var erNachUpdate = UpdateErInKwp(beleg);
                HandleBemerkungen(beleg, erNachUpdate);
                HandlePossibleArchivUpdate(beleg);

                return erNachUpdate != null;

            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Fehler KWP Eingangsrechnungs-Update nach Bestellanlage");
                return false;
            }
            finally
            {
                //Wieder Verbindung zur KWP-DB schließen
                DisconnectFromKwpDb();
            }
        }

        /// <summary>
        /// Set ER deleted Status
        /// </summary>
        public void SetErRechnungDeleted(Beleg beleg)
        {
            // The KWP row is not removed; SetDeletedInKwpDb only overwrites its Bezeichnung with a
            // fixed text.
            try
            {
                //betrifft nur Rechnung, Gutschrift
                if (BelegIsNotRechnung(beleg))
                {
                    return;
                }

                //KWP-Übertragung erfolgt
                if (!BelegAlreadyTransfered(beleg))
                {
                    return;
                }

                //bei ER-Prüfung in KWP-DB nicht übertragen
                if (BelegFlagERechnungskontrolle(beleg))
                {
                    return;
                }

                ConnectToKwpDb();

                SetDeletedInKwpDb(beleg);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Fehler KWP Eingangsrechungs-SetErRechnungDeleted");
            }
            finally
            {
                //Wieder Verbindung zur KWP-DB schließen
                DisconnectFromKwpDb();
            }
        }

        /// <summary>
        /// ER in KWP-DB aktualisieren
        /// </summary>
        public void SetErRechnungStatus(Beleg beleg)
        {
            // Here the eRechnungskontrolle flag is checked before the transfer state, so a flagged
            // document never triggers a first transfer from this method.
            try
            {
                //betrifft nur Rechnung, Gutschrift
                if (BelegIsNotRechnung(beleg))
                {
                    return;
                }

                //bei ER-Prüfung in KWP-DB nicht übertragen
                if (BelegFlagERechnungskontrolle(beleg))
                {
                    return;
                }

                //KWP-Übertragung erfolgt?
                if (!BelegAlreadyTransfered(beleg))
                {
                    // A document not yet in KWP first goes through the full HandleBeleg workflow.
                    // HandleBeleg disconnects in its own finally, which is why the connection is
                    // opened again right after.
                    HandleBeleg(beleg, null);
                }

                ConnectToKwpDb();

                SetStatusInKwpDb(beleg);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Fehler KWP Eingangsrechungs-SetErRechnungStatus");
            }
            finally
            {
                //Wieder Verbindung zur KWP-DB schließen
                DisconnectFromKwpDb();
            }
        }

        /// <summary>
        /// KWP-DB Projekt/Regie prüfen
        /// </summary>
        public List<string> CheckValidKwpProjekte(List<string> projektNummern)
        {
            // Returns those input numbers, in input order and with duplicates, that match a KWP
            // project or else a Regie entry by exact ProjNr; nothing is trimmed. Null or empty
            // input returns an empty list without connecting, and any error also returns an empty
            // list, dropping matches found so far.
            try
            {
                if (projektNummern == null || projektNummern.Count <= 0)
                {
                    return new List<string>();
                }

                var result = new List<string>();

                ConnectToKwpDb();

                var projekte = _kwpDataService.Projekte.ProjektAccess;
                var regie = _kwpDataService.Regie.RegieAccess;

                foreach (var projektNummer in projektNummern)
                {
                    // Projects are tried first; continue skips the Regie query for a number that
                    // already matched.
                    var projekt = projekte.GetItemsWhere(p => p.ProjNr == projektNummer).FirstOrDefault();
                    if (projekt != null)
                    {
                        result.Add(projektNummer);
                        continue;
                    }
                    var reg = regie.GetItemsWhere(r => r.ProjNr == projektNummer).FirstOrDefault();
                    if (reg != null)
                    {
                        result.Add(projektNummer);
                        continue;
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Fehler CheckValidKwpProjekte");
                return new List<string>();
            }
            finally
            {
                //Wieder Verbindung zur KWP-DB schließen
                DisconnectFromKwpDb();
            }

        }

        /// <summary>
        /// KWP-DB Bestellung prüfen
        /// </summary>
        public List<string> CheckValidKwpBestellungen(List<string> bestellNummern)
        {

            // Same contract as CheckValidKwpProjekte, matched against BestellNr only: input order
            // and duplicates kept, no trimming, and an empty list on null or empty input or on any
            // error.
            try
            {
                if (bestellNummern == null || bestellNummern.Count <= 0)
                {
                    return new List<string>();
                }

                var result = new List<string>();

                ConnectToKwpDb();

                var bestellungen = _kwpDataService.Bestellungen.BestellungAccess;

                foreach (var bestellNummer in bestellNummern)
                {
                    var bestellung = bestellungen.GetItemsWhere(b => b.BestellNr == bestellNummer).FirstOrDefault();
                    if (bestellung != null)
                    {
                        result.Add(bestellNummer);
                        continue;
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Fehler CheckValidKwpBestellungen");
                return new List<string>();
            }
            finally
            {
                //Wieder Verbindung zur KWP-DB schließen
                DisconnectFromKwpDb();
            }
        }

        /// <summary>
        /// Keeps the transferred invoices and credit notes whose KWP Buchungsstatus is exactly 0;
        /// missing ERs (-3) and a null status (-4) are dropped. One connection serves the whole
        /// list.
        /// </summary>
        public List<BelegData> GetFilteredListErUngebucht(List<BelegData> belege)
        {
            List<BelegData> result = new List<BelegData>();


            try
            {

                ConnectToKwpDb();


                foreach (var beleg in belege)
                {
                    //betrifft nur Rechnung, Gutschrift
                    if (BelegIsNotRechnung(beleg))
                    {
                        continue;
                    }

                    //sind die Belege schon übertragen?
                    if (!BelegAlreadyTransfered(beleg))
                    {
                        continue;
                    }

                    //abgrenzen auf eins für Belegauswahlobjekt
                    if (GetBuchungsStatus(beleg) == 0)
                    {
                        result.Add(beleg);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Fehler KWP GetERBBuchungsStatus");
                // Unlike the CheckValid methods, an error returns the matches collected before it
                // instead of an empty list.
                return result;
            }
            finally
            {
                //Wieder Verbindung zur KWP-DB schließen
                DisconnectFromKwpDb();
            }
        }


        /// <summary>
        /// Writes the document to the KWP archive database with its ER number, or without an ER
        /// link when none is stored; it opens no KWP connection itself.
        /// </summary>
        public void BelegToArchiv(Beleg beleg)
        {
            var kwpErNummer = beleg.GetKwpErNummer();

            // Empty is normalised to null so the archive step sees a single "no ER" value.
            if (string.IsNullOrEmpty(kwpErNummer))
            {
                kwpErNummer = null;
            }

            ToArchivDatabase(beleg, kwpErNummer);
        }

        /// <summary>
        ///  Set nur Zahlungsfreigabe
        ///  EmBelegDatenTab-Modell
        /// </summary>
        private void HandleNurZahlungsFreigabe(BelegData beleg)
        {
            // Marks the ER's payment as released, creating the payment row if there is none. ERs
            // already posted to Fibu are refused, and all errors are logged and swallowed, so
            // SetStatusInKwpDb carries on either way.
            try
            {
                //Eingangsrechnung, sie muss eigentlich schon angelegt sein
                var ers = _erAccess.GetItemsWhere(er => er.ID == beleg.GetKwpErNummer()).ToList();

                if (ers.Count <= 0)
                {
                    Serilog.Log.Error($"Zahlungsfreigabe setzen: ER {beleg.GetKwpErNummer()} in KWP-DB nicht gefunden!");
                    return;
                }

                var er = ers.First();

                if (er.FibuUebgDatum != null)
                {
                    Serilog.Log.Error($"Zahlungsfreigabe setzen: ER {beleg.GetKwpErNummer()} in KWP-DB hat FibuUebgDatum bereits gesetzt, keine nachträgliche Veränderung erlaubt!");
                    return;
                }

                IKwpAccess<rebZahlung> zahlungAccess = _kwpDataService.EingangsRechungsbuch.RebZahlungAccess;

                // Vorhandene Datensatz lesen
                List<rebZahlung> zahlungen = zahlungAccess.GetItemsWhere(z => z.fkER == er.pkER).ToList();

                // This fresh instance is replaced by the first existing payment when there is one;
                // only a new row gets the amount defaults below.
                rebZahlung zahlung = new();

                if (!zahlungen.Any())
                {
                    zahlung.fkER = er.pkER;
                    zahlung.ZahlungZeilenNr = 1;

                    zahlung.Betrag = beleg.BruttoGesamtBetrag; //Eingangsrechnung-Betrag übernehmen
                    zahlung.Zahlbetrag = 0.00m;
                    zahlung.Skonto = 0.00m;
                    zahlung.bezahlt = false;

                    // With direct debit the new row is also marked paid: BruttoGesamtBetrag 119.00
                    // and SkontoBetrag1 2.38 give Zahlbetrag 116.62 and Skonto 2.38. Without
                    // Abbuchung it stays unpaid with Zahlbetrag 0.
                    if (beleg.Abbuchung != null)
                    {
                        //Zahlungserstellung bei Abbuchung
                        if (beleg.Abbuchung.Value)
                        {
                            zahlung.bezahlt = true;
                            zahlung.Zahlbetrag = beleg.BruttoGesamtBetrag; //Eingangsrechnung-Betrag übernehmen
                            if (beleg.SkontoBetrag1 != null)
                            {
                                zahlung.Zahlbetrag -= beleg.SkontoBetrag1.Value; //Skonto-Betrag übernehmen
                            }
                            if (beleg.SkontoBetrag1 != null)
                            {
                                zahlung.Skonto = beleg.SkontoBetrag1.Value; //Skonto-Betrag übernehmen
                            }
                        }
                    }

                    zahlung.Nachlass = 0.0m;
                    zahlung.fkZahlungart = -1;
                }
                else
                {
                    zahlung = zahlungen.First();
                }

                // The release fields are set on new and existing rows alike, and the releasing
                // user is the ER's clerk, not the logged-in user.
                zahlung.freigegeben = true;
                zahlung.freigegebenAm = DateTime.Now;
                zahlung.freigegebenDurch = er.fkUserID;

                //speichern
                zahlungAccess.Save(zahlung);
                Serilog.Log.Debug($"KWP Zahlungsfreigabe gesetzt für ER:{er.ID}; Rechnung:{beleg.BelegNummer}");


            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, $"Unerwarteter Fehler KWP Eingangsrechungs-HandleNurZahlungsFreigabe für Rechnung {beleg.BelegNummer}");
            }
        }

        /// <summary>
        /// Writes one remark field of a transferred ER and creates its rebBemerkung row on first
        /// use; it needs _erAccess, so it only works after ConnectToKwpDb.
        /// </summary>
        private void SetBemerkungInKwpDb(Beleg beleg, int index, string text)
        {
            //Schlüssel Eingangsrechnung
            var kwpErNummer = beleg.GetKwpErNummer();

            // Without a stored ER number there is nothing to update.
            if (string.IsNullOrEmpty(kwpErNummer))
            {
                return;
            }


            //Eingangsrechnung
            var ers = _erAccess.GetItemsWhere(er => er.ID == kwpErNummer).ToList();

            if (ers.Count <= 0)
            {
                Serilog.Log.Error($"ER {kwpErNummer} in KWP-DB nicht gefunden!");
                return;
            }

            var er = ers.First();

            var bemerkungAccess = _kwpDataService.EingangsRechungsbuch.RebBemerkungAccess;

            //vorhandene Bemerkung lesen
            var bemerkung = bemerkungAccess.GetItemsWhere(b => b.fkER == er.pkER).FirstOrDefault();
            //Neuanlage
            bemerkung ??= new rebBemerkung { fkER = er.pkER };

            //Bemerkungsfelder befüllen
            switch (index)
            {
                // Indexes 1 to 5 map to Feld1 to Feld5, each cut to 250 characters; any other
                // index logs an error and returns before saving, so no empty remark row gets
                // created.
                case 1: bemerkung.Feld1 = text.MaxLength(250); break;
                case 2: bemerkung.Feld2 = text.MaxLength(250); break;
                case 3: bemerkung.Feld3 = text.MaxLength(250); break;
                case 4: bemerkung.Feld4 = text.MaxLength(250); break;
                case 5: bemerkung.Feld5 = text.MaxLength(250); break;
                default: Serilog.Log.Error($"Ungültiger Bemerkungsindex {index} für ER {kwpErNummer} in KWP-DB!"); return;
            }

            bemerkungAccess.Save(bemerkung);
        }

        /// <summary>
        /// Looks up the ER by the number stored on the Beleg and returns -3 when it is missing, -4
        /// when KWP holds no Buchungsstatus, otherwise the stored value.
        /// </summary>
        private int GetBuchungsStatus(Beleg beleg)
        {

            //bereits übertragen
            var ers = _erAccess.GetItemsWhere(er => er.ID == beleg.GetKwpErNummer()).ToList();

            if (ers.Count <= 0)
            {
                Serilog.Log.Error($"ER {beleg.GetKwpErNummer()} in KWP-DB nicht gefunden!");
                return -3;
            }

            var er = ers.First();

            return er.Buchungsstatus ?? -4;
        }


        /// <summary>
        /// Fills Feld1 of the ER's remark row as the KwpEingangsrechnungFeld1 setting says and
        /// saves only when a value actually changed. Option 7 is not handled here; SetStatusInKwpDb
        /// fills all five fields for it.
        /// </summary>
        private void HandleBemerkungen(Beleg beleg, rebEinRechnung er)
        {
            //no action
            if (er == null)
            {
                return;
            }

            var changed = false;


            // The same option keys as the cost-centre setting are used for the remark field,
            // extended by option 6 for scripted rules.
            var kuerzel = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungFeld1, "");

            //kein Bemerkungsfeld gewählt
            if (string.IsNullOrEmpty(kuerzel) || kuerzel.Equals(KwpKeys.KTR_Option5))
            {
                return;
            }

            var bemerkungAccess = _kwpDataService.EingangsRechungsbuch.RebBemerkungAccess;

            //vorhandene Bemerkung lesen
            var bemerkung = bemerkungAccess.GetItemsWhere(b => b.fkER == er.pkER).FirstOrDefault();
            //Neuanlage
            bemerkung ??= new rebBemerkung { fkER = er.pkER };


            // Option 1 takes the project number when no order number is given and the order number
            // when it matched a KWP order; one condition needs an empty and the other a non-empty
            // BestellNummer, so at most one applies. An order number that matched nothing sets
            // neither.
            if (kuerzel.Equals(KwpKeys.KTR_Option1))
            {
                if (!string.IsNullOrEmpty(beleg.ProjektNummer) && string.IsNullOrEmpty(beleg.BestellNummer) && bemerkung.Feld1 != beleg.ProjektNummer)
                {
                    bemerkung.Feld1 = beleg.ProjektNummer.MaxLength(250);
                    changed = true;
                }
                if (!string.IsNullOrEmpty(beleg.BestellNummer) && beleg.GetKwpIsBestellung() && bemerkung.Feld1 != beleg.BestellNummer)
                {
                    bemerkung.Feld1 = beleg.BestellNummer.MaxLength(250);
                    changed = true;
                }
            }
            else if (kuerzel.Equals(KwpKeys.KTR_Option2))
            {
                if (bemerkung.Feld1 != beleg.ProjektNummer)
                {
                    bemerkung.Feld1 = beleg.ProjektNummer.MaxLength(250);
                    changed = true;
                }
            }
            else if (kuerzel.Equals(KwpKeys.KTR_Option3))
            {
                if (bemerkung.Feld1 != beleg.ExterneAuftragsNummer)
                {
                    bemerkung.Feld1 = beleg.ExterneAuftragsNummer.MaxLength(250);
                    changed = true;
                }
            }
            else if (kuerzel.Equals(KwpKeys.KTR_Option4))
            {
                if (bemerkung.Feld1 != beleg.Info)
                {
                    bemerkung.Feld1 = beleg.Info.MaxLength(250);
                    changed = true;
                }
            }
            else if (kuerzel.Equals(KwpKeys.KTR_Option6))
            {
                // The script comes from the same setting key with the suffix _Skript; the rules
                // read the Beleg and the ER and write into the remark row, and their result
                // decides whether it is saved. A broken script is logged and leaves the row
                // unsaved.
                try
                {
                    var script = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungFeld1 + "_Skript", "");

                    if (!string.IsNullOrEmpty(script))
                    {
                        //JSON deserialisieren
                        var uebertragungsRegeln = JsonConvert.DeserializeObject<UebertragungsRegeln>(script);
                        RuleEngine engine = new RuleEngine();
                        changed = engine.ApplyRules(uebertragungsRegeln, new object[] { beleg, er }, new object[] { bemerkung });
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Fehler beim Anwenden der benutzerdefinierten Skript-Regeln für KWP Quelle Projektleitung.");
                }
            }


            if (changed)
            {
                bemerkungAccess.Save(bemerkung);
            }
        }

        /// <summary>
        /// Only the archive-database target updates an existing archive entry; with the file-export
        /// target nothing happens after the first export.
        /// </summary>
        private void HandlePossibleArchivUpdate(Beleg beleg)
        {
            //Wenn Ziel = Archiv-DB, wird die Tabelle "tblArchiv" für die "Archiv-Datenbank" aktualisiert
            if (!UseArchivDatabase())
            {
                return;
            }

            KwpArchivDb.HandlePossibleArchivUpdate(_kwpDataService, beleg);
        }

        /// <summary>
        /// Brings the ER's direct-debit state in line with beleg.Abbuchung and returns whether the
        /// ER changed; the caller saves the ER. Zahlungsstatus 3 marks a debit. No debit with
        /// status 0, or debit with status 3, are already in step; debit with another status
        /// switches the ER to debit; no debit with status 3 removes it; no debit with another
        /// status, such as 1 after a release, is left alone.
        /// </summary>
        private bool HandlePossibleAbbuchungUpdate(rebEinRechnung er, Beleg beleg)
        {
            if (beleg.Abbuchung != true && er.Zahlungsstatus == 0)
            {
                return false;
            }

            if (beleg.Abbuchung == true && er.Zahlungsstatus == 3)
            {
                return false;
            }

            if (beleg.Abbuchung == true)
            {
                //Abbuchung setzen
                er.Zahlungsstatus = 3;
                er.Rechnungsstatus = 2;
                er.AbbuchungErstellt = true;

                // The paid payment row is created right away, before the ER is saved;
                // HandleAbbuchung skips it when the ER already has any payment.
                HandleAbbuchung(beleg, er);
                return true;
            }

            // Abbuchung is known not to be true at this point, so only Zahlungsstatus decides.
            if (beleg.Abbuchung == true || er.Zahlungsstatus != 3)
            {
                return false;
            }

            //Abbuchung entfernen
            er.Zahlungsstatus = 0;
            er.Rechnungsstatus = 0;
            er.AbbuchungErstellt = false;

            var zahlungAccess = _kwpDataService.EingangsRechungsbuch.RebZahlungAccess;

            // Only the first payment found for the ER is deleted.
            var zahlung = zahlungAccess.GetItemsWhere(z => z.fkER == er.pkER).FirstOrDefault();

            //Freigabe-Datensatz ist vorhanden
            if (zahlung != null)
            {
                zahlungAccess.Delete(zahlung);
            }

            return true;
        }

        /// <summary>
        /// Creates one paid and released direct-debit payment row using the bank flagged as debit
        /// default. Nothing happens when Abbuchung is not true, when no such bank exists, or when
        /// the ER already has any payment.
        /// </summary>
        private void HandleAbbuchung(Beleg beleg, rebEinRechnung er)
        {
            //Abbuchung Flag Default false
            if (beleg.Abbuchung != true)
            {
                return;
            }

            var zahlungAccess = _kwpDataService.EingangsRechungsbuch.RebZahlungAccess;
            var bankverbindungenAccess = _kwpDataService.EingangsRechungsbuch.BankVerbindungenAccess;
            var bankverbindungen = bankverbindungenAccess.GetItemsWhere(b => b.DefaultAbbuchKto == -1); //Diese Bank hat das "Haken" für "Default für Abbuchung "
            if (bankverbindungen.Count < 1)
            {
                Serilog.Log.Error("ER-Abbuchung; keine Abbuchungsbank in Bankverbindung gefunden!");
                return;
            }

            var zahlungen = zahlungAccess.GetItemsWhere(z => z.fkER == er.pkER).ToList();

            if (zahlungen.Any())
            {
                Serilog.Log.Error($"ER-Abbuchung; Zur ER {er.RENr} ist bereits eine Zahlung in der KWP-DB vorhanden!");
                return;
            }

            var bankverbindung = bankverbindungen.FirstOrDefault();

            rebZahlung zahlung = new();


            zahlung.fkER = er.pkER;
            zahlung.ZahlungZeilenNr = 1;

            // BruttoGesamtBetrag 500.00 and SkontoBetrag1 10.00 give Betrag 500.00, Zahlbetrag
            // 490.00 and Skonto 10.00; without SkontoBetrag1 Zahlbetrag equals Betrag and Skonto
            // is left unset.
            zahlung.Betrag = beleg.BruttoGesamtBetrag; //Eingangsrechnung-Betrag übernehmen
            zahlung.Zahlbetrag = beleg.BruttoGesamtBetrag; //Eingangsrechnung-Betrag übernehmen
            if (beleg.SkontoBetrag1 != null)
            {
                zahlung.Zahlbetrag -= beleg.SkontoBetrag1.Value; //Skonto-Betrag übernehmen
            }
            if (beleg.SkontoBetrag1 != null)
            {
                zahlung.Skonto = beleg.SkontoBetrag1.Value; //Skonto-Betrag übernehmen
            }

            zahlung.Nachlass = 0.0m;
            zahlung.freigegeben = true;

            zahlung.freigegebenAm = DateTime.Now;
            zahlung.freigegebenDurch = er.fkUserID;
            zahlung.bezahlt = true;
            // The paid date is the discount date when one exists, else the due date.
            zahlung.bezahltAm = beleg.SkontoDatum1 ?? beleg.FaelligkeitsDatum;
            zahlung.bezahltDurch = er.fkUserID;

            zahlung.fkZahlungart = 3; //Lastschrift

            // The default debit bank is linked by ID on the Von side, and its BIC, name and IBAN
            // are copied into the Auf fields.
            zahlung.fkBankVon = bankverbindung.ID;
            zahlung.BLZVon = null;
            zahlung.BankVon = null;
            zahlung.KontoVon = null;

            zahlung.fkBankAuf = 0;
            zahlung.BLZAuf = bankverbindung.BIC;
            zahlung.BankAuf = bankverbindung.BankName;
            zahlung.KontoAuf = bankverbindung.IBAN;

            zahlungAccess.Save(zahlung);


        }


        /// <summary>
        /// Returns true when the document belongs to eRechnungskontrolle and must stay out of the
        /// KWP invoice book. An already flagged document returns true without writing again;
        /// otherwise only a supplier with KWP_eRechnungskontrolle set leads to the file export. A
        /// missing directory, missing file data or a failed write throw DataException, which
        /// HandleBeleg turns into false.
        /// </summary>
        private bool HandleErechnungsKontrolle(Beleg beleg, Grosshaendler gh)
        {
            if (beleg.GetKwpErechnungskontrolleFlag())
            {
                return true;
            }

            // SetErRechnungStatus passes no supplier, so on that path only the stored flag counts.
            if (gh == null)
            {
                return false;
            }

            if (!gh.KWP_eRechnungskontrolle)
            {
                return false;
            }

            #region KWP_eRechnungskontrolle
            //eRechnungsdatei in spezielles Verzeichnis kopieren und Info in EM-Datenbank setzen

            var erechnungskontrolleDir = _settingsService.GetValue(KwpKeys.KwpeRechnungskontrolleDir, "");
            if (string.IsNullOrEmpty(erechnungskontrolleDir))
            {
                var fehlerText = "Kein gültiges Verzeichnis für KWP eRechnungskontrolle gesetzt!";
                _sysLogService.Error("KWP", fehlerText, "");
                throw new DataException(fehlerText);
            }

            if (beleg.Datei == null || string.IsNullOrEmpty(beleg.DateiNameNeu))
            {
                var fehlerText = "Fehler KWP eRechnungskontrolle! Keine PDF Daten vorhanden oder kein Dateiname hinterlegt.";
                _sysLogService.Error("KWP", fehlerText, "");
                throw new DataException(fehlerText);
            }

            try
            {
                // The flag is saved to the document database only after the file is written, so
                // a failed write leaves the document unflagged and it is placed again later.
                FileEx.EnsureDirectoryExists(erechnungskontrolleDir);
                File.WriteAllBytes(Path.Combine(erechnungskontrolleDir, beleg.DateiNameNeu), beleg.Datei.DateiDaten);

                beleg.SetKwpErechnungskontrolleFlag(true);
                _belegDbService.SaveBelegToDB(beleg, false);

                _sysLogService.Info("KWP", $"KWP eRechnungskontrolle! Datei {beleg.DateiNameNeu};Nr:{beleg.BelegNummer} im Verzeichnis für KWP eRechnungskontrolle gespeichert.", "");
            }
            catch (Exception exc)
            {
                var fehlerText = "Fehler KWP eRechnungskontrolle! Datei konnte nicht im Verzeichnis für KWP eRechnungskontrolle gespeichert werden.";
                _sysLogService.Error("KWP", fehlerText, "");
                throw new DataException(fehlerText, exc);
            }

            #endregion
            return true;
        }

        /// <summary>
        /// Returns true when processing must stop for lack of a supplier. A Beleg without a
        /// supplier key but with a Grosshaendler takes key, catalogue name and number from it and
        /// is saved to EM at once. After that a missing supplier number still stops processing;
        /// that number is what later gets parsed into fkKreditor.
        /// </summary>
        private bool BelegNoLieferant(Beleg beleg, Grosshaendler gh)
        {
            //wenn kein Lieferant zugeordnet, dann keine ER-Behandlung
            if (string.IsNullOrEmpty(beleg.LieferantAdressKuerzel) && gh == null)
            {
                Serilog.Log.Information($"Rechnung {beleg.BelegNummer} ist keinem Lieferanten zugeordnet, keine weitere ER-Behandlung.");
                return true;
            }

            if (string.IsNullOrEmpty(beleg.LieferantAdressKuerzel) && gh != null)
            {
                beleg.LieferantAdressKuerzel = gh.AdrKuerzel;
                beleg.LieferantKatalogName = gh.KatalogName;
                beleg.LieferantenNummer = gh.LieferantenNrGH;
                _belegDbService.SaveBelegToDB(beleg, false);
            }


            if (string.IsNullOrEmpty(beleg.LieferantenNummer))
            {
                Serilog.Log.Error($"Lieferant {beleg.LieferantAdressKuerzel} für Rechnung {beleg.BelegNummer} hat keine Kreditorennummer!");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the current Beleg values onto the existing ER field by field and saves once, only
        /// if something differed. Returns null when the ER is missing or already posted to Fibu
        /// (FibuUebgDatum set), which callers treat as "no further updates"; otherwise returns the
        /// ER, changed or not.
        /// </summary>
        private rebEinRechnung UpdateErInKwp(Beleg beleg)
        {
            //ist die Eingangsrechnung schon vorhanden, Update nach Vorgabe
            var ers = _erAccess.GetItemsWhere(er => er.ID == beleg.GetKwpErNummer()).ToList();

            var changed = false;

            if (ers.Count <= 0)
            {
                Serilog.Log.Error($"ER {beleg.GetKwpErNummer()} in KWP-DB nicht gefunden!");
                return null;
            }

            var er = ers.First();

            //ist die Eingangsrechnung schon gebucht, hat in der Fibu ein Update Datum, dann gibt es keine Aktionen
            if (er.FibuUebgDatum != null)
            {
                Serilog.Log.Error($"ER {beleg.GetKwpErNummer()} in KWP-DB hat FibuUebgDatum bereits gesetzt, keine nachträgliche Veränderung erlaubt!");
                return null;
            }


            // Runs first and sets the initial change flag; it may already have created or deleted
            // a payment row in KWP.
            changed = HandlePossibleAbbuchungUpdate(er, beleg);

            if (er.REDatum != beleg.BelegDatum)
            {
                er.REDatum = beleg.BelegDatum;
                changed = true;
            }

            if (er.Netto != beleg.NettoGesamtBetrag)
            {
                er.Netto = beleg.NettoGesamtBetrag;
                changed = true;
            }

            if (er.Brutto != beleg.BruttoGesamtBetrag)
            {
                er.Brutto = beleg.BruttoGesamtBetrag;
                changed = true;
            }

            if (er.Mwst != beleg.MwStGesamtBetrag)
            {
                er.Mwst = beleg.MwStGesamtBetrag;
                changed = true;
            }

            if (er.Nettofaelligkeit != beleg.FaelligkeitsDatum)
            {
                er.Nettofaelligkeit = beleg.FaelligkeitsDatum;
                changed = true;
            }
            if (er.Skontodatum != beleg.SkontoDatum1)
            {
                er.Skontodatum = beleg.SkontoDatum1;
                changed = true;
            }
            if (er.Skonto != beleg.SkontoBetrag1)
            {
                er.Skonto = (beleg.SkontoBetrag1 ?? 0.0m);
                changed = true;
            }
            if (er.SkontoPrz != KwpUtilities.SafeConvertToDouble(beleg.SkontoProzent1))
            {
                er.SkontoPrz = KwpUtilities.SafeConvertToDouble(beleg.SkontoProzent1);
                changed = true;
            }
            if (er.Skontobasis != beleg.SkontoBasis)
            {
                // A missing Skontobasis falls back to the gross amount, as in GetErFromBeleg.
                er.Skontobasis = beleg.SkontoBasis ?? beleg.BruttoGesamtBetrag;
                changed = true;
            }

            var sachbearb = beleg.GetKwpSachbearb();
            // The clerk is only overwritten by a non-empty value, cut to 8 characters.
            if (!string.IsNullOrEmpty(sachbearb) && sachbearb != er.fkUserID)
            {
                er.fkUserID = sachbearb.MaxLength(8);
                changed = true;
            }


            var betreffOption = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungBetreff, "");

            // The three Betreff options match GetErFromBeleg; any other setting value leaves
            // Bezeichnung as it is.
            if (betreffOption == KwpKeys.BetreffOption1)
            {
                if (er.Bezeichnung != beleg.KundenauftragsText)
                {
                    er.Bezeichnung = beleg.KundenauftragsText;
                    changed = true;
                }
            }

            if (betreffOption == KwpKeys.BetreffOption2)
            {
                // Project P100, supplier ABC, order B7 with direct debit give "P100|ABC|B7|LS";
                // empty parts stay as empty segments, e.g. "P100|ABC|".
                var bezeichnung = $"{beleg.ProjektNummer}|{beleg.LieferantAdressKuerzel}|{beleg.BestellNummer}";
                if (beleg.Abbuchung == true)
                {
                    bezeichnung += "|LS";
                }
                if (er.Bezeichnung != bezeichnung)
                {
                    er.Bezeichnung = bezeichnung;
                    changed = true;
                }
            }

            if (betreffOption == KwpKeys.BetreffOption3)
            {
                var bezeichnung = "";
                // Relies on the matches just stored by CheckProjektInKwpAndGetSachbearb: order
                // text first, then project, then Regie, else empty.
                if (_bestellung != null)
                {
                    bezeichnung = _bestellung.Bezeichnung;
                }
                else if (_projekt != null)
                {
                    bezeichnung = _projekt.ProjBezeichnung;
                }
                else if (_regie != null)
                {
                    bezeichnung = _regie.ProjBezeichnung;
                }
                if (er.Bezeichnung != bezeichnung)
                {
                    er.Bezeichnung = bezeichnung;
                    changed = true;
                }
            }

            changed |= SetErKostenstelle(beleg, er);

            if (!string.IsNullOrEmpty(beleg.LieferantAdressKuerzel) && beleg.LieferantAdressKuerzel != er.fkAdresse)
            {
                er.fkAdresse = beleg.LieferantAdressKuerzel;
                changed = true;
            }

            // A non-numeric supplier number is skipped without an error; the same holds for the
            // department number below.
            if (!string.IsNullOrEmpty(beleg.LieferantenNummer) && int.TryParse(beleg.LieferantenNummer, out var lieferantnr) && lieferantnr != er.fkKreditor)
            {
                er.fkKreditor = lieferantnr;
                changed = true;
            }

            var abtNrStr = beleg.GetKwpAbtNr();
            if (!string.IsNullOrEmpty(abtNrStr) && int.TryParse(abtNrStr, out var abtNr) && abtNr != er.fkDBErloesgruppe)
            {
                er.fkDBErloesgruppe = abtNr;
                changed = true;
            }

            // An ER updated here is always reset to non-private.
            if (er.PrivateER != false)
            {
                er.PrivateER = false;
                changed = true;
            }

            // The length cap is applied on every call but only stored when something else changed.
            er.Bezeichnung = er.Bezeichnung.MaxLength(249);
            if (changed)
            {
                _erAccess.Save(er);
                Serilog.Log.Information($"ER {er.RENr} in KWP-DB aktualisiert.");
            }

            return er;
        }

        /// <summary>
        /// Sets the ER's Kostenstelle as the KwpEingangsrechnungKTR setting says (options 1 to 4,
        /// the same rules as in HandleBemerkungen but capped at 30 characters) and returns whether
        /// it changed; other values leave it alone. GetErFromBeleg ignores the result, while
        /// UpdateErInKwp adds it to its change flag.
        /// </summary>
        private bool SetErKostenstelle(Beleg beleg, rebEinRechnung er)
        {
            var changed = false;
            var kuerzel = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungKTR, "");

            if (kuerzel.Equals(KwpKeys.KTR_Option1))
            {
                if (!string.IsNullOrEmpty(beleg.ProjektNummer) && string.IsNullOrEmpty(beleg.BestellNummer) && er.Kostenstelle != beleg.ProjektNummer)
                {
                    er.Kostenstelle = beleg.ProjektNummer.MaxLength(30);
                    changed = true;
                }
                if (!string.IsNullOrEmpty(beleg.BestellNummer) && beleg.GetKwpIsBestellung() && er.Kostenstelle != beleg.BestellNummer)
                {
                    er.Kostenstelle = beleg.BestellNummer.MaxLength(30);
                    changed = true;
                }
            }
            else if (kuerzel.Equals(KwpKeys.KTR_Option2))
            {
                if (er.Kostenstelle != beleg.ProjektNummer)
                {
                    er.Kostenstelle = beleg.ProjektNummer.MaxLength(30);
                    changed = true;
                }
            }
            else if (kuerzel.Equals(KwpKeys.KTR_Option3))
            {
                if (er.Kostenstelle != beleg.ExterneAuftragsNummer)
                {
                    er.Kostenstelle = beleg.ExterneAuftragsNummer.MaxLength(30);
                    changed = true;
                }
            }
            else if (kuerzel.Equals(KwpKeys.KTR_Option4))
            {
                if (er.Kostenstelle != beleg.Info)
                {
                    er.Kostenstelle = beleg.Info.MaxLength(30);
                    changed = true;
                }
            }

            return changed;
        }

        private bool BelegFlagERechnungskontrolle(Beleg beleg)
        {
            return beleg.GetKwpErechnungskontrolleFlag();
        }

        /// <summary>
        /// The deletion is shown only through the Bezeichnung text, saved at once; no other field
        /// or row is touched.
        /// </summary>
        private void SetDeletedInKwpDb(Beleg beleg)
        {
            //Eingangsrechnung kontrollieren
            var ers = _erAccess.GetItemsWhere(er => er.ID == beleg.GetKwpErNummer()).ToList();

            if (ers.Count <= 0)
            {
                Serilog.Log.Error($"ER {beleg.GetKwpErNummer()} in KWP-DB nicht gefunden!");
                return;
            }

            var er = ers.First();

            er.Bezeichnung = "Rechnung gelöscht im EinkaufsMonitor";
            _erAccess.Save(er);
        }

        /// <summary>
        /// Copies the approval state of the Beleg into the ER and its remark and memo rows.
        /// Sachlich approval fills the TechPruefung fields and Fachlich approval the
        /// WeiterberechnungDebitor fields; any other status clears them. With both approved and
        /// automatic payment release on, the ER gets Rechnungsstatus 2 and, unless it is a direct
        /// debit (Zahlungsstatus 3), Zahlungsstatus 1 and a payment release.
        /// </summary>
        private void SetStatusInKwpDb(Beleg beleg)
        {
            var ers = _erAccess.GetItemsWhere(er => er.ID == beleg.GetKwpErNummer()).ToList();

            if (ers.Count <= 0)
            {
                Serilog.Log.Error($"ER {beleg.GetKwpErNummer()} in KWP-DB nicht gefunden!");
                return;
            }

            var er = ers.First();



            var textMemoAccess = _kwpDataService.EingangsRechungsbuch.RebTextMemoAccess;
            var bemerkungAccess = _kwpDataService.EingangsRechungsbuch.RebBemerkungAccess;


            var sachPruef = beleg.GetSachlichStatus(out var sachGrund, out var sachUser);
            var fachlichPruef = beleg.GetFachlichStatus(out var fachGrund, out var fachUser);

            var techOk = false;
            var dbOk = false;
            // Approved with remark counts as approved, and the timestamp is renewed on every call
            // while the approval holds.
            if (sachPruef is PruefungStatus.Freigegeben or PruefungStatus.FreigegebenMitAnmerkung)
            {
                er.TechPruefungDurch = sachUser;
                er.TechPruefungAm = DateTime.Now;
                techOk = true;

            }
            else
            {
                er.TechPruefungDurch = string.Empty;
                er.TechPruefungAm = null;
            }

            if (fachlichPruef is PruefungStatus.Freigegeben or PruefungStatus.FreigegebenMitAnmerkung)
            {
                er.WeiterberechnungDebitorDurch = fachUser;
                er.WeiterberechnungDebitorAm = DateTime.Now;
                dbOk = true;
            }
            else
            {
                er.WeiterberechnungDebitorDurch = string.Empty;
                er.WeiterberechnungDebitorAm = null;
            }


            if (techOk && dbOk && _settingsService.GetBoolValue(KwpKeys.KwpAutoZahlungsfreigabe))
            {
                er.Rechnungsstatus = 2;
                if (er.Zahlungsstatus != 3)
                {
                    er.Zahlungsstatus = 1;
                    // The payment release runs before the ER save below and re-reads the ER from
                    // KWP for its own checks.
                    HandleNurZahlungsFreigabe(new BelegData(beleg));
                }
            }

            _erAccess.Save(er);



            // The remark row is needed as the parent of the memo row.
            var bemerkung = bemerkungAccess.GetItemsWhere(b => b.fkER == er.pkER).FirstOrDefault();

            if (bemerkung == null)
            {
                // A new row is saved and read back by fkER so that the stored row, with its
                // pkBemerkung, becomes the memo's key.
                bemerkung = new rebBemerkung { fkER = er.pkER };
                bemerkungAccess.Save(bemerkung);
                bemerkung = bemerkungAccess.GetItemsWhere(b => b.fkER == er.pkER).FirstOrDefault();
            }



            // With remark option 7 all five fields are overwritten from the Beleg info texts on
            // every status update.
            if (_settingsService.GetValue(KwpKeys.KwpEingangsrechnungFeld1, "").Equals(KwpKeys.KTR_Option7) && bemerkung != null)
            {
                //Bemerkungsfelder befüllen
                bemerkung.Feld1 = beleg.GetInfo1Text().MaxLength(250);
                bemerkung.Feld2 = beleg.GetInfo2Text().MaxLength(250);
                bemerkung.Feld3 = beleg.GetInfo3Text().MaxLength(250);
                bemerkung.Feld4 = beleg.GetInfo4Text().MaxLength(250);
                bemerkung.Feld5 = beleg.GetInfo5Text().MaxLength(250);

                bemerkungAccess.Save(bemerkung);
            }


            var textMemo = textMemoAccess.GetItemsWhere(t => t.fkBemerkung == bemerkung.pkBemerkung).FirstOrDefault();

            if (textMemo == null)
            {
                textMemo = new rebTextMemo { fkBemerkung = bemerkung.pkBemerkung };
            }

            //Memofeld befüllen
            textMemo.TextMemo = GetFormatedHistorie(beleg);

            // The memo is replaced by the full approval history each time, not appended to.
            textMemoAccess.Save(textMemo);

        }

        /// <summary>
        /// Builds one section per check type with a header line; a blank line separates them only
        /// when both exist. Sachlich entries a and b and Fachlich entry c give the lines Sachlich,
        /// a, b, an empty line, Fachlich, c; with no history at all the result is empty.
        /// </summary>
        private string GetFormatedHistorie(Beleg beleg)
        {
            var result = new List<string>();

            var sachHistory = beleg.GetPruefungsStatusHistory("Sachlich");

            if (sachHistory.Count > 0)
            {
                result.Add("Sachlich");
                result.AddRange(sachHistory);
            }

            var fachHistory = beleg.GetPruefungsStatusHistory("Fachlich");

            if (fachHistory.Count > 0)
            {
                if (result.Count > 0)
                {
                    result.Add(string.Empty);
                }

                result.Add("Fachlich");
                result.AddRange(fachHistory);
            }

            return string.Join(Environment.NewLine, result);
        }


        /// <summary>
        /// betrifft nur Rechnung, Gutschrift
        /// </summary>
        private bool BelegIsNotRechnung(Beleg beleg)
        {
            // A null Beleg counts as not an invoice, so every entry point using this check returns
            // early on null.
            if (beleg == null)
            {
                return true;
            }

            return beleg.BelegArt != BelegArtHandler.FromBelegArt(BelegArt.Rechnung)
                && beleg.BelegArt != BelegArtHandler.FromBelegArt(BelegArt.Gutschrift);
        }

        /// <summary>
        /// Wieder Verbindung zur KWP-DB schließen
        /// </summary>
        private void DisconnectFromKwpDb()
        {
            // Disconnects all four services and clears _erAccess; errors are swallowed so the
            // callers' finally blocks never throw, and an error from one service ends the sequence
            // at that point.
            try
            {
                _kwpDataService.EingangsRechungsbuch.Disconnect();
                _kwpDataService.Projekte.Disconnect();
                _kwpDataService.Regie.Disconnect();
                _kwpDataService.Bestellungen.Disconnect();

                _erAccess = null;
            }
            catch (Exception)
            {
                //do Nothing here, wenn schon disconnected...
            }
        }

        /// <summary>
        /// Verbindung aufbauen zur KWP-Datenbank
        /// </summary>
        private void ConnectToKwpDb()
        {
            // Connects all four KWP services and caches the ER access; any failure is logged and
            // rethrown as a DataException without the inner exception, so callers see only the
            // generic message.
            try
            {
                //Verbindung zur KWP-DB herstellen
                _kwpDataService.EingangsRechungsbuch.Connect();
                _kwpDataService.Projekte.Connect();
                _kwpDataService.Regie.Connect();
                _kwpDataService.Bestellungen.Connect();

                _erAccess = _kwpDataService.EingangsRechungsbuch.RebEinRechnungAccess;
            }
            catch (Exception e)
            {

                Serilog.Log.Error(e, "Fehler Verbindung zur KWP-Datenbank.");
                throw new DataException("Fehler Verbindung zur KWP-Datenbank.");
            }
        }

        private void SaveBeleg(Beleg beleg)
        {
            //Änderung in die EM-Datenbank speichern (ErNr)
            _belegDbService.SaveBelegToDB(beleg, false);
        }

        /// <summary>
        /// Sets the number only on the in-memory Beleg; SaveBeleg stores it.
        /// </summary>
        private void SetBelegErNummer(Beleg beleg, rebEinRechnung er)
        {
            //die KWP-ER-Id in die em-Datenbank anhängen
            var kwpErNummer = er.ID;

            beleg.SetKwpErNummer(kwpErNummer);
        }

        /// <summary>
        /// The next number is the last number found in KWP for the prefix of the document date,
        /// plus one, formatted with ErNrFormat. If the last ER under the current prefix decodes to
        /// 41, the new ID is the formatted 42; with no ER under that prefix numbering starts at 1.
        /// The format is loaded here first because GetLastErNummer reads _erFormat.
        /// </summary>
        private string GetNewErNummer(Beleg beleg)
        {
            //hier neuen aktuellen Wert ermitteln
            _erFormat = _settingsService.GetValue(EmKeys.ErNrFormat, "");

            var result = KwpNumbers.GetFormattedNumber(GetLastErNummer(beleg.BelegDatum) + 1, _erFormat, beleg.BelegDatum);
            Serilog.Log.Information($"Neue ER-Nummer vergeben:{result}");
            return result;
        }

        /// <summary>
        /// The prefix depends on the format and the document date, so documents whose dates give
        /// different prefixes are numbered in separate sequences.
        /// </summary>
        private string GetCurrentErNummerPrefix(DateTime belegDatum)
        {
            return KwpNumbers.GetPrefix(_erFormat, belegDatum);
        }

        /// <summary>
        /// Takes one ER whose ID starts with the prefix, ordered by the ID string with the given
        /// direction flag, and decodes its number with the same format; returns 0 when there is
        /// none.
        /// </summary>
        private int GetLastErNummer(DateTime belegDatum)
        {
            //hier aktuellen Wert ermitteln
            var currentPrefix = GetCurrentErNummerPrefix(belegDatum);
            var erLastNummer = _erAccess.GetItemsWhereOrderByTake(er => er.ID.StartsWith(currentPrefix), er => er.ID, 1, true);

            if (erLastNummer == null || erLastNummer.Count() <= 0)
            {
                return 0;
            }

            var erLast = erLastNummer.First();

            if (erLast == null)
            {
                return 0;
            }

            var lastNummer = KwpNumbers.GetNumberFromFormattedString(erLast.ID, _erFormat);

            Serilog.Log.Information($"Höchste ER-Nummer aus KWP ermittelt:{erLast.ID}");
            return lastNummer;
        }


        /// <summary>
        /// Reads only the flag stored on the Beleg; KWP is not queried, so this works without a
        /// connection.
        /// </summary>
        private bool BelegAlreadyTransfered(Beleg beleg)
        {
            //Eing-Rech 0 noch nicht KWP übertragen
            return beleg.GetKwpErTransfered();
        }


        /// <summary>
        /// The new ID is generated once before the loop, so retries save the same record under the
        /// same number. Success is confirmed by reading the row back by ID and copying its pkER
        /// into newEr, which payments and remarks then use as their link.
        /// </summary>
        private rebEinRechnung ErToKwpDb(Beleg beleg)
        {
            //neues ErSatz generieren
            var newEr = GetErFromBeleg(beleg);
            // With the counter at 3 and the post-decrement check the save is tried up to four
            // times; a failed save jumps straight to the loop condition.
            var tryCounter = 3;
            bool erOk = false;

            //ER anlegen
            do
            {
                try
                {
                    _erAccess.Save(newEr);
                }
                catch (Exception e)
                {
                    Serilog.Log.Error(e, $"Fehler beim Speichern der Eingangsrechnung {beleg.GetKwpErNummer()} in der KWP-DB!");
                    continue;
                }

                //prüfen, Rückgabe ist die ID, wie sie in der KWP-DB angelegt wurde
                var erControl = _erAccess.GetItemsWhere(er => er.ID.Equals(newEr.ID)).FirstOrDefault();

                erOk = erControl != null;

                if (erOk)
                {
                    newEr.pkER = erControl.pkER;
                }

            } while (tryCounter-- > 0 && !erOk);

            if (!erOk)
            {
                //Ohne ER-Eintragung in KWP soll die Rechnung nicht im Em angelegt bleiben
                Serilog.Log.Error($"Die Eingangsrechnung {beleg.GetKwpErNummer()} wurde nicht in der KWP-DB gespeichert!");
                throw new DbException("Fehler beim Speichern in KWP-DB!", null);
            }

            Serilog.Log.Information($"Die Eingangsrechnung {newEr.ID} wurde in der KWP-DB gespeichert.");

            // Set only in memory here; HandleBeleg stores it through SaveBeleg.
            beleg.SetKwpErTransfered(true);

            return newEr;
        }

        /// <summary>
        /// Builds a new, unsaved ER from the Beleg; it draws a new ER number through GetNewErNummer
        /// and needs _erAccess for that.
        /// </summary>
        private rebEinRechnung GetErFromBeleg(Beleg beleg)
        {
            rebEinRechnung result = new();

            result.Zahlungsstatus = 0;
            result.Rechnungsstatus = 0;
            result.AbbuchungErstellt = false;

            // A direct-debit document starts with Zahlungsstatus 3 and Rechnungsstatus 2, the same
            // values HandlePossibleAbbuchungUpdate sets when switching to debit.
            if (beleg.Abbuchung == true)
            {
                result.Zahlungsstatus = 3;
                result.Rechnungsstatus = 2;
                result.AbbuchungErstellt = true;
            }

            result.Buchungsstatus = 0;
            result.fkMwst = 0;
            result.Korrekturbetrag = 0.0m;
            result.KeineZahlungen = false;
            result.Freigabe = false;
            result.fkEinReStatus = 0;
            result.ID = GetNewErNummer(beleg);
            // Clerk order: Sachbearb on the Beleg, then the current user's abbreviation, each cut
            // to 8 characters, else ADMIN.
            result.fkUserID = "ADMIN";

            var sachbearb = beleg.GetKwpSachbearb();
            if (!string.IsNullOrEmpty(sachbearb))
            {
                result.fkUserID = sachbearb.MaxLength(8);
            }
            else
            {
                var kwpUser = _userService.CurrentUser;
                if (kwpUser != null && !string.IsNullOrEmpty(kwpUser.Abbreviation))
                {
                    result.fkUserID = kwpUser.Abbreviation.MaxLength(8);
                }
            }

            result.Netto = beleg.NettoGesamtBetrag;
            result.Brutto = beleg.BruttoGesamtBetrag;
            result.Mwst = beleg.MwStGesamtBetrag;

            // A null or DateTime.MinValue due date leaves Nettofaelligkeit unset.
            if (beleg.FaelligkeitsDatum != null
                && beleg.FaelligkeitsDatum != DateTime.MinValue)
            {
                result.Nettofaelligkeit = beleg.FaelligkeitsDatum;
            }

            var betreffOption = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungBetreff, "");

            if (betreffOption == KwpKeys.BetreffOption1)
            {
                result.Bezeichnung = beleg.KundenauftragsText;
            }

            if (betreffOption == KwpKeys.BetreffOption2)
            {
                var bezeichnung = $"{beleg.ProjektNummer}|{beleg.LieferantAdressKuerzel}|{beleg.BestellNummer}";
                if (beleg.Abbuchung == true)
                {
                    bezeichnung += "|LS";
                }
                result.Bezeichnung = bezeichnung;
            }

            if (betreffOption == KwpKeys.BetreffOption3)
            {
                var bezeichnung = "";
                if (_bestellung != null)
                {
                    bezeichnung = _bestellung.Bezeichnung;
                }
                else if (_projekt != null)
                {
                    bezeichnung = _projekt.ProjBezeichnung;
                }
                else if (_regie != null)
                {
                    bezeichnung = _regie.ProjBezeichnung;
                }
                result.Bezeichnung = bezeichnung;
            }


            result.RENr = beleg.BelegNummer;
            result.REDatum = beleg.BelegDatum;
            result.Valutadatum = beleg.LieferDatum;

            //MaterialKosten...
            result.Kostenart = 90;

            //BuchungsBenutzer
            result.BuchungBenutzer = "ADMIN";
            //BuchungsDatum
            result.BuchungDatum = DateTime.Now;

            result.Eingangsdatum = beleg.BelegDatum;

            //Kostenstelle
            SetErKostenstelle(beleg, result);

            //Adress-Key, Lieferant, Supplier-Key
            result.fkAdresse = beleg.LieferantAdressKuerzel;

            // A non-numeric supplier number leaves fkKreditor unset.
            if (int.TryParse(beleg.LieferantenNummer, out var liefersnr))
            {
                result.fkKreditor = liefersnr;
            }

            // As with the due date, a null or MinValue discount date leaves Skontodatum unset.
            if (beleg.SkontoDatum1 != null && beleg.SkontoDatum1 != DateTime.MinValue)
            {
                result.Skontodatum = beleg.SkontoDatum1;
            }

            result.Skonto = (beleg.SkontoBetrag1 ?? 0.0m);
            result.SkontoPrz = KwpUtilities.SafeConvertToDouble(beleg.SkontoProzent1);
            result.Skontobasis = beleg.SkontoBasis ?? beleg.BruttoGesamtBetrag;
            result.REDatum = beleg.BelegDatum;

            var abtNrStr = beleg.GetKwpAbtNr();
            if (!string.IsNullOrEmpty(abtNrStr) && int.TryParse(abtNrStr, out var abtNr))
            {
                result.fkDBErloesgruppe = abtNr;
            }

            result.PrivateER = false;

            result.Bezeichnung = result.Bezeichnung.MaxLength(249);
            return result;
        }

        /// <summary>
        /// Archives the document for a newly created ER, either into the archive database or as a
        /// file whose name carries the target for KWP.
        /// </summary>
        private void MovePdfToArchivERB(Beleg beleg, rebEinRechnung er)
        {
            if (UseArchivDatabase())
            {
                ToArchivDatabase(beleg, er.ID);
                return;
            }

            // The archive flag is cleared before the export and set again only by
            // SaveToKwpArchivDirectory after a successful write.
            beleg.SetKwpArchivEintragErfolgt(false);
            var idWert1 = "E";
            var idWert2 = er.ID;
            var idWert3 = "R";
            var idWert4 = "E";
            var archivBezeichnung = er.Kostenstelle + "_" + beleg.BelegNummer;
            var archivDateiTyp = "pdf";

            if (!string.IsNullOrEmpty(beleg.DateiNameOriginal))
            {
                archivDateiTyp = Path.GetExtension(beleg.DateiNameOriginal).TrimStart('.');
            }

            var newDateiName = $"1@{idWert1}@{idWert2}@{idWert3}@{idWert4}@{archivBezeichnung}.{archivDateiTyp}";

            //Dateinamensformat für Formularvarianten "1@F@10@S@0@HTtest.pdf"

            // Liste der erlaubten Zeichen
            newDateiName = string.Join("_", newDateiName.Split(Path.GetInvalidFileNameChars()));


            SaveToKwpArchivDirectory(beleg, newDateiName);

        }

        /// <summary>
        /// Archives against the document's project or Regie instead of an ER, using the project
        /// type stored on the Beleg.
        /// </summary>
        private void MovePdfToArchivProjektRegie(Beleg beleg)
        {
            if (UseArchivDatabase())
            {
                ToArchivDatabase(beleg, null);
                return;
            }

            beleg.SetKwpArchivEintragErfolgt(false);
            var proj = beleg.GetKwpProjektTyp();
            // For the file name no type becomes P and W becomes R; any other value is used as it
            // is.
            if (string.IsNullOrEmpty(proj))
            {
                proj = "P";
            }
            else if (proj == "W")
            {
                proj = "R";
            }

            var archivIdWert1 = proj;
            var archivIdWert2 = beleg.ProjektNummer;
            var archivIdWert3 = "R";
            var archivIdWert4 = "E";
            var archivBezeichnung = $"{beleg.LieferantAdressKuerzel}_{beleg.BelegNummer}";
            var archivDateiTyp = "pdf";

            if (!string.IsNullOrEmpty(beleg.DateiNameOriginal))
            {
                archivDateiTyp = Path.GetExtension(beleg.DateiNameOriginal).TrimStart('.');
            }

            var newDateiName = $"1@{archivIdWert1}@{archivIdWert2}@{archivIdWert3}@{archivIdWert4}@{archivBezeichnung}.{archivDateiTyp}";

            //Dateinamensformat für Formularvarianten "1@F@10@S@0@HTtest.pdf"

            // Liste der erlaubten Zeichen
            newDateiName = string.Join("_", newDateiName.Split(Path.GetInvalidFileNameChars()));

            SaveToKwpArchivDirectory(beleg, newDateiName);
        }

        /// <summary>
        /// Archive-database errors are only logged, so ER creation and BelegToArchiv carry on after
        /// a failed archive step.
        /// </summary>
        private void ToArchivDatabase(Beleg beleg, string erId)
        {
            try
            {
                KwpArchivDb.MoveToKwpArchivDb(_kwpDataService, _settingsService, beleg, erId);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Fehler bei Übertragung in KWP-Archiv-DB.");
            }
        }

        /// <summary>
        /// Datei-Export für KWP-bn2OCR: legt die Datei des Belegs unter dem Archiv-Dateinamen im
        /// Verzeichnis KwpArchivPdfDirectory ab, von wo KWP sie ins Archiv übernimmt. Eine Datei
        /// gleichen Namens wird überschrieben.
        /// </summary>
        private void SaveToKwpArchivDirectory(Beleg beleg, string dateiName)
        {
            // Errors are logged, not rethrown, and leave the archive flag as it was before the
            // call.
            try
            {
                var archivDir = _settingsService.GetValue(KwpKeys.KwpArchivPdfDirectory, "");
                FileEx.EnsureDirectoryExists(archivDir);
                File.WriteAllBytes(Path.Combine(archivDir, dateiName), beleg.Datei.DateiDaten);
                beleg.SetKwpArchivEintragErfolgt(true);

                _sysLogService.Info("KWP", $"Datei {dateiName};Nr:{beleg.BelegNummer} im Verzeichnis für KWP-bn2OCR gespeichert.", "");
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Fehler bei Übertragung in das Verzeichnis für KWP-bn2OCR.");
            }
        }

        /// <summary>
        /// Resolves the document against KWP: first the order by BestellNummer, then a project or,
        /// failing that, a Regie entry by ProjektNummer. A match fills clerk, department, project
        /// type, order flag and address data on the Beleg, marks it valid and saves it to EM, and
        /// the matches stay in the instance fields for Betreff option 3. Returns true when an
        /// order, project or Regie was found.
        /// </summary>
        private bool CheckProjektInKwpAndGetSachbearb(Beleg beleg)
        {
            // Reset first so a previous document's matches never reach this one's Betreff.
            _bestellung = null;
            _projekt = null;
            _regie = null;

            var result = false;
            // Both hold the clerk as it was on entry; sachbearb is not updated when the order
            // supplies one, so later checks still see the entry value.
            var sachbearbProvided = beleg.GetKwpSachbearb();
            var sachbearb = beleg.GetKwpSachbearb();

            var sachbearbFromBestellung = string.Empty;
            var abteilungsNrGeSetzt = false;

            Bestellung bestellung = null;
            Projekt projekt = null;
            Regie regie = null;

            // Numbers are trimmed in place on the Beleg and stay trimmed when it is saved.
            if (!string.IsNullOrEmpty(beleg.BestellNummer))
            {
                beleg.BestellNummer = beleg.BestellNummer.Trim();
            }

            if (!string.IsNullOrEmpty(beleg.BestellNummer))
            {
                bestellung = _kwpDataService.Bestellungen.BestellungAccess.GetItemsWhere(b => b.BestellNr == beleg.BestellNummer).FirstOrDefault();

                if (bestellung != null)
                {
                    result = true;
                    beleg.SetKwpIsBestellung(true);
                    _bestellung = bestellung;

                    // The order's clerk is only taken when none was set on entry.
                    if (!string.IsNullOrEmpty(bestellung.SachBearb) && string.IsNullOrEmpty(sachbearb))
                    {
                        sachbearbFromBestellung = bestellung.SachBearb;
                        beleg.SetKwpSachbearb(sachbearbFromBestellung);
                    }

                    // The order's VorgangsNr replaces the project number, so the project lookup
                    // below searches for the order's project.
                    if (!string.IsNullOrEmpty(bestellung.VorgangsNr))
                    {
                        beleg.ProjektNummer = bestellung.VorgangsNr;
                    }

                    // A manually set department number is never overwritten, and
                    // abteilungsNrGeSetzt keeps the project or Regie value from replacing the
                    // order's.
                    if (bestellung.AbteilungsNr.HasValue && !beleg.GetKwpAbtNrManuell())
                    {
                        beleg.SetKwpAbtNr(bestellung.AbteilungsNr.ToString());
                        abteilungsNrGeSetzt = true;
                    }
                }
            }

            if (!result)
            {
                // The order flag is also cleared when an order number was given but not found, so
                // option 1 for Feld1 and Kostenstelle ignores it.
                beleg.SetKwpIsBestellung(false);
            }

            beleg.ProjektNummer = beleg.ProjektNummer?.Trim();
            var projektNr = beleg.ProjektNummer;
            projekt = _kwpDataService.Projekte.ProjektAccess.GetItemsWhere(p => p.ProjNr == projektNr).FirstOrDefault();

            if (projekt != null)
            {
                _projekt = projekt;
                // The project's billing address replaces the whole address supplement list.
                beleg.LieferantAdresseZusatzJson = new List<Adresszusatz> { new() { Bezeichnung = "rechadr", Inhalt = projekt.RechAdr } };
                // For projects, external order number and info are only filled when empty; the
                // Regie branch below overwrites them.
                if (string.IsNullOrEmpty(beleg.ExterneAuftragsNummer))
                {
                    beleg.ExterneAuftragsNummer = projekt.AuftragsNr;
                }

                if (string.IsNullOrEmpty(beleg.Info))
                {
                    beleg.Info = projekt.Info1;
                }

                beleg.SetKwpProjektTyp("P");
                // The project sets the clerk only if none was set on entry and either the order
                // gave none or KwpSachbearbAusBestellung is off, in which case it replaces the
                // order's. The source setting picks SachBearb (option 1) or Vertrieb (option 2);
                // any other option sets an empty clerk.
                if (string.IsNullOrEmpty(sachbearb))
                {
                    var nutzeSachbearbIgnore = !_settingsService.GetBoolValue(KwpKeys.KwpSachbearbAusBestellung);
                    if (string.IsNullOrEmpty(sachbearbFromBestellung) || nutzeSachbearbIgnore)
                    {
                        var quelleProjKuerzel = _settingsService.GetValue(KwpKeys.KwpQuelleProjektleitung, "");
                        var user = string.Empty;
                        if (quelleProjKuerzel.Equals(KwpKeys.Quelle_Option1))
                        {
                            user = projekt.SachBearb;

                        }
                        else if (quelleProjKuerzel.Equals(KwpKeys.Quelle_Option2) && projekt.Vertrieb != null)
                        {
                            user = projekt.Vertrieb;
                        }

                        beleg.SetKwpSachbearb(user);
                    }
                }

                if (projekt.AbtNr.HasValue && !abteilungsNrGeSetzt && !beleg.GetKwpAbtNrManuell())
                {
                    beleg.SetKwpAbtNr(projekt.AbtNr.ToString());
                }

                result = true;
            }
            else
            {
                regie = _kwpDataService.Regie.RegieAccess.GetItemsWhere(r => r.ProjNr == projektNr).FirstOrDefault();
                if (regie != null)
                {
                    _regie = regie;
                    beleg.LieferantAdresseZusatzJson = new List<Adresszusatz> { new() { Bezeichnung = "rechadr", Inhalt = regie.RechAdr } };
                    beleg.ExterneAuftragsNummer = regie.AuftragsNr;
                    beleg.Info = regie.Info1;

                    // Regie type is R, or W when the entry has an AnlagenNummer;
                    // MovePdfToArchivProjektRegie maps W back to R in the file name.
                    beleg.SetKwpProjektTyp("R");

                    if (!string.IsNullOrEmpty(regie.AnlagenNummer))
                    {
                        beleg.SetKwpProjektTyp("W");
                    }

                    // Same clerk rule as for projects, always taking the Regie's SachBearb.
                    if (string.IsNullOrEmpty(sachbearb))
                    {
                        var nutzeSachbearbIgnore = !_settingsService.GetBoolValue(KwpKeys.KwpSachbearbAusBestellung);
                        if (string.IsNullOrEmpty(sachbearbFromBestellung) || nutzeSachbearbIgnore)
                        {
                            beleg.SetKwpSachbearb(regie.SachBearb);
                        }
                    }

                    if (regie.AbtNr.HasValue && !abteilungsNrGeSetzt && !beleg.GetKwpAbtNrManuell())
                    {
                        beleg.SetKwpAbtNr(regie.AbtNr.ToString());
                    }

                    result = true;
                }
            }

            // Only a match sets the valid flag and saves; a failed lookup leaves the stored flag
            // as it was.
            if (result)
            {
                beleg.SetKwpProjektValid(true);
                _belegDbService.SaveBelegToDB(beleg, false);

                try
                {
                    var quelleProjKuerzel = _settingsService.GetValue(KwpKeys.KwpQuelleProjektleitung, "");
                    var script = _settingsService.GetValue(KwpKeys.KwpQuelleProjektleitung + "_Skript", "");

                    // Scripted clerk rules (source option 3) run only when a script is configured
                    // and the Beleg had no clerk on entry.
                    if (quelleProjKuerzel.Equals(KwpKeys.Quelle_Option3) && !string.IsNullOrEmpty(script) && string.IsNullOrEmpty(sachbearbProvided))
                    {
                        LieferantInfos projektleiter = null;

                        if (!string.IsNullOrEmpty(beleg.LieferantAdressKuerzel))
                        {
                            var lieferanten = _lieferantenService.GetLieferantenInfos();

                            var lieferant = lieferanten?.FirstOrDefault(l => l.AdrKuerzel == beleg.LieferantAdressKuerzel);

                            projektleiter = lieferant;
                        }

                        // Missing sources are replaced by empty objects so the rules always get
                        // five non-null inputs.
                        projektleiter ??= new LieferantInfos();

                        bestellung ??= new Bestellung();
                        projekt ??= new Projekt();
                        regie ??= new Regie();

                        //JSON deserialisieren
                        var uebertragungsRegeln = JsonConvert.DeserializeObject<UebertragungsRegeln>(script);

                        // The rules write into a BelegData built from the document; that copy is
                        // saved and its values go back onto the caller's Beleg.
                        var belegData = new BelegData(beleg);

                        RuleEngine engine = new RuleEngine();

                        // The rules read the Beleg copy, order, project, Regie and supplier info,
                        // and write only into the copy.
                        var changed = engine.ApplyRules(uebertragungsRegeln, new object[] { belegData, bestellung, projekt, regie, projektleiter }, new object[] { belegData });
                        if (changed)
                        {
                            _belegDbService.SaveBelegToDB(belegData, false);
                            // All public properties declared on Beleg are copied, not only those
                            // the rules changed.
                            foreach (var property in typeof(Beleg).GetProperties()) property.SetValue(beleg, property.GetValue(belegData));
                        }
                    }
                }
                catch (Exception e)
                {
                    // A rule failure is logged and leaves the result unchanged; the earlier save
                    // to EM stands.
                    Serilog.Log.Error(e, "Fehler beim Anwenden der benutzerdefinierten Skript-Regeln für KWP Quelle Projektleitung.");
                }
            }


            if (!result)
            {
                Serilog.Log.Debug($"KWP-Projekt/Regie {beleg.ProjektNummer} oder Bestellung {beleg.BestellNummer} konnte nicht in der KWP-DB gefunden werden für Beleg {beleg.BelegNummer}.");
            }


            return result;
        }


        /// <summary>
        /// Archive option 2 selects the archive database; any other value, including an empty
        /// setting, selects the file export directory.
        /// </summary>
        private bool UseArchivDatabase()
        {
            return _settingsService.GetValue(KwpKeys.KwpArchivOption, "")
                .Equals(KwpKeys.Archiv_Option2);
        }
    }
}
