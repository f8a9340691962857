/*
 * Keeps the app's invoices and credit notes in step with the incoming-invoice tables of the KWP
 * database. Each public method follows the same pattern: skip anything that is not an invoice,
 * open the KWP connections, do its work, log and swallow exceptions, and disconnect in finally.
 * HandleBeleg is the main path. It looks up the order, project or Regie to fill in clerk and
 * project data, takes the supplier from the wholesaler, and sends e-invoice-control invoices to a
 * folder. It then either updates the existing ER or creates a new numbered ER with its remark,
 * debit payment and archive entry. The lookup results and _erAccess are instance fields, valid
 * only between connect and disconnect of one call.
 */
using EinkaufsMonitor.BL.Data.KWP.Access;
using EinkaufsMonitor.BL.Data.KWP.Data;
using EinkaufsMonitor.BL.Data.KWP.Settings;
using EinkaufsMonitor.BL.Data.KWP.Types;
using EinkaufsMonitor.BL.Data.KWP.Utilities;
using EinkaufsMonitor.BL.Data.Types;
using EinkaufsMonitor.BL.Data.Types.HT;
using EinkaufsMonitor.BL.Interfaces;
using EinkaufsMonitor.BL.Scripts;
using EinkaufsMonitor.ViewModels.Data;
using EinkaufsMonitor.Views.Dialog;
using SolmeRo.Common.Data;
using SolmeRo.Common.Interfaces;
using SolmeRo.Common.Misc;
using SolmeRo.Common.SysLog;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using EinkaufsMonitor.BL.Data.ExportData.EExchangeUtil;
using ISettingsService = SolmeRo.Common.Interfaces.ISettingsService;
using IUserService = SolmeRo.Common.Interfaces.IUserService;

namespace EinkaufsMonitor.BL.Data.KWP.Workflow
{
    public partial class KwpErService : IKwpErService
    {
        private readonly ISettingsService _settingsService;
        private readonly IBelegDbService _belegDbService;
        private readonly IUserService _userService;
        private readonly ISysLogService _sysLogService;
        /// <summary>
        /// Set only by ConnectToKwpDb and set to null by DisconnectFromKwpDb, so every private
        /// method that reads it must run between the two.
        /// </summary>
        private IKwpAccess<rebEinRechnung> _erAccess;
        private readonly IKwpDataService _kwpDataService;
        /// <summary>
        /// The last order, project and Regie found by CheckProjektInKwpAndGetSachbearb. They are
        /// cleared at the start of each lookup and read later in the same call when the subject
        /// setting builds the ER Bezeichnung from the KWP description.
        /// </summary>
        private Bestellung _bestellung;
        private Projekt _projekt;
        private Regie _regie;
        

        /// <summary>
        /// Only stores the services; no KWP connection is opened here.
        /// </summary>
        public KwpErService(ISettingsService settingsService, IBelegDbService belegDbService, IUserService userService, ISysLogService sysLogService, IKwpDataService kwpDataService)
        {
            _settingsService = settingsService;
            _belegDbService = belegDbService;
            _userService = userService;
            _sysLogService = sysLogService;
            _kwpDataService = kwpDataService;
        }

        /// <summary>
        /// Prüft ob die Projektnummer der Rechnung in der KWP-DB vorhanden ist (Rückgabe true), und setzt ggf. den KWP-Sachbearbeiter im Rechnungsbeleg.
        /// Kann für die Anzeige von Programmhinweisen verwendet werden.
        /// Wird bei jeder Bearbeitung der Rechnung aufgerufen (Prüfliste, Bearbeiten-Hintergrund)
        /// </summary>
        /// <param name="beleg">Rechnungsbuch-Eintrag</param>
        /// <returns>true, wenn die Projektnummer in der KWP-DB vorhanden ist</returns>
        public bool CheckProjektBestellNr(Beleg beleg)
        {
            try
            {
                // BelegIsNotRechnung also returns true for a null Beleg, so null returns false
                // without touching the database. The finally still runs DisconnectFromKwpDb, which
                // swallows its own errors.
                if (BelegIsNotRechnung(beleg)) return false;

                // A failed connection throws DataException, which the catch below turns into
                // false.
                ConnectToKwpDb();

                // Besides returning the result, the lookup can change the Beleg (project number,
                // clerk, department, address addition) and saves it when a match is found.
                return CheckProjektInKwpAndGetSachbearb(beleg);

            }
            catch (Exception e)
            {
                Log.Error(e, $"Fehler KWP {nameof(CheckProjektBestellNr)}");
                return false;
            }
            finally
            {
                DisconnectFromKwpDb();
            }
        }

        /// <summary>
        /// Prüft und setzt den Buchungsstatus im Rechnungsbeleg anhand des Wertes in der ER-Tabelle
        /// die Bool-Werte werden für die Checkbox in der Prüfliste angezeigt in Spalte KwpIsBooked im Beleganzeigedaten-Objekt.
        /// Wird jedesmal bei RefreshData aufgerufen (Prüfung).
        /// </summary>
        /// <param name="beleg"></param>
        /// <returns>Buchungsstatus der ER; 0 wenn noch nicht übertragen, -1 wenn keine Rechnung, -2 bei Fehler.</returns>
        public int GetERBBuchungsStatus(Beleg beleg)
        {
            try
            {
                // The status stored in KWP can also be -3 (ER not found) or -4 (no status stored),
                // so callers see more values than the three listed above.
                if (BelegIsNotRechnung(beleg)) return -1;

                // An invoice that was never transferred returns 0 without opening a connection.
                if (!BelegAlreadyTransfered(beleg))
                    return 0;

                ConnectToKwpDb();

                return GetBuchungsStatus(beleg);
            }
            catch (Exception e)
            {
                Log.Error(e, $"Fehler KWP {nameof(GetERBBuchungsStatus)}");
                return -2;
            }
            finally
            {
                DisconnectFromKwpDb();
            }
        }

        /// <summary>
        /// Skript für Hintergrund in der Rechnungsbearbeitung (Speichern oder Schließen).
        /// Aufrufe im Bearbeiten-Dialog und bei EndflagZuordnung ohne Bearbeiten-Dialog (Flag muss gesetzt sein für Ausführung Script).
        /// Behandelt die ER in der KWP-DB (neu anlegen oder aktualisieren).
        /// </summary>
        /// <param name="beleg"></param>
        /// <param name="gh"></param>
        public void HandleBeleg(Beleg beleg, Grosshaendler gh)
        {
            try
            {
                if (BelegIsNotRechnung(beleg)) return;

                ConnectToKwpDb();

                // Runs before the supplier and e-invoice checks, so the project data and clerk are
                // stored on the Beleg even when one of those checks stops the transfer.
                var hasProjekt = CheckProjektInKwpAndGetSachbearb(beleg);

                // May copy the supplier from the wholesaler and save the Beleg. It stops the
                // transfer when no supplier can be found or the supplier has no creditor number.
                if (BelegNoLieferant(beleg, gh)) return;

                // True means the invoice goes through KWP e-invoice control instead, so no ER is
                // written to the KWP tables.
                if (HandleErechnungsKontrolle(beleg, gh)) return;

                if (!hasProjekt) return;

                // The transferred flag decides between updating the ER found by the stored ER
                // number and creating a new one.
                if (BelegAlreadyTransfered(beleg))
                {
                    // Returns null when the ER is missing or already posted to accounting.
                    // HandleBemerkungen then does nothing, but the archive update still runs.
                    var er = UpdateErInKwp(beleg);
                    HandleBemerkungen(beleg, er);
                    HandlePossibleArchivUpdate(beleg);
                }
                else
                {
                    // Throws if the ER cannot be read back after saving. The catch below then
                    // skips every following step, so the Beleg is neither marked nor saved.
                    var er = ErToKwpDb(beleg);
                    HandleBemerkungen(beleg, er);
                    HandleAbbuchung(beleg, er);
                    // The archive step runs before the ER number is stored on the Beleg and takes
                    // the number from the ER itself.
                    MovePdfToArchivERB(beleg, er);
                    SetBelegErNummer(beleg, er);
                    // Until this save, the transferred flag set in ErToKwpDb and the ER number
                    // exist only on the in-memory Beleg.
                    SaveBeleg(beleg);
                }

                return;
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler KWP Eingangsrechungs-Handler");
                return;
            }
            finally
            {
                DisconnectFromKwpDb();
            }
        }

        /// <summary>
        /// In ER der KWP-DB wird das Lösch-Flag gesetzt, wenn die Rechnung im EM geupdatet wird (UpdateErInKwp).
        /// Hier prüfen wir ob der Beleg bereits als Eingangsrechnung in der KWP-DB gespeichert ist, und markieren als gelöscht in der KWP-DB.
        /// Wird immer aufgerufen, wenn die Rechnung gelöscht wird!!
        /// </summary>
        /// <param name="beleg"></param>
        /// <returns>Void</returns>
        public void SetErRechnungDeleted(Beleg beleg)
        {
            try
            {
                if (BelegIsNotRechnung(beleg)) return;

                // Only invoices that already have an ER in KWP can be marked.
                if (!BelegAlreadyTransfered(beleg)) return;

                // Invoices under e-invoice control never got an ER through HandleBeleg, so there
                // is nothing to mark.
                if (BelegFlagERechnungskontrolle(beleg)) return;

                ConnectToKwpDb();

                // Marking only replaces the ER's Bezeichnung with a fixed text; the ER itself
                // stays in the table.
                SetDeletedInKwpDb(beleg);

                return;

            }
            catch (Exception e)
            {
                Log.Error(e, $"Fehler KWP Eingangsrechungs-{nameof(SetErRechnungDeleted)}");
                return;
            }
            finally
            {
                DisconnectFromKwpDb();
            }


        }

        /// <summary>
        /// Wird beim ER Buttondruck-Skript aufgerufen, und der Status für die Rechnungsbearbeitung (Prüfstatus)
        /// wird auch in der ER in der KWP-DB abgelegt.
        /// Wäre schön, wenn der Status auch in der Prüfliste des Rechnungsbuches übernommen werden könnte, es wird aber hier nicht gespeichert.
        /// </summary>
        /// <param name="beleg"></param>
        /// <returns>void</returns>
        public void SetErRechnungStatus(Beleg beleg)
        {
            try
            {
                if (BelegIsNotRechnung(beleg)) return;

                // Invoices under e-invoice control are left alone, matching SetErRechnungDeleted.
                if (BelegFlagERechnungskontrolle(beleg)) return;

                // HandleBeleg opens and closes its own connection, so the connection below is a
                // fresh one. It passes no wholesaler, so the Beleg needs its own supplier
                // abbreviation. If no ER was created, SetStatusInKwpDb only logs that the ER is
                // missing.
                if (!BelegAlreadyTransfered(beleg)) HandleBeleg(beleg, null);

                ConnectToKwpDb();

                SetStatusInKwpDb(beleg);

                return;
            }
            catch (Exception e)
            {
                Log.Error(e, $"Fehler KWP Eingangsrechungs-{nameof(SetErRechnungStatus)}");
                return;
            }
            finally
            {
                DisconnectFromKwpDb();
            }
        }


        /// <summary>
        /// Der Aufruf wird beim OnNavigatedTo im BuchhaltungsController gemacht.
        /// </summary>
        /// <param name="belege"></param>
        /// <returns>Liste mit Belegen, die ungebucht sind.</returns>
        public List<BelegData> GetFilteredListErUngebucht(List<BelegData> belege)
        {
            var resultBelege = new List<BelegData>();

            try
            {
                // One connection serves the whole list instead of one per Beleg.
                ConnectToKwpDb();

                foreach (var beleg in belege)
                {
                    if (BelegIsNotRechnung(beleg)) continue;

                    if (!BelegAlreadyTransfered(beleg)) continue;

                    // Keeps only an ER status of exactly 0. Not-found (-3) and missing status (-4)
                    // are dropped along with booked ones.
                    if (GetBuchungsStatus(beleg) != 0) continue;

                    resultBelege.Add(beleg);
                }

                return resultBelege;
            }
            catch (Exception e)
            {
                Log.Error(e, $"Fehler KWP {nameof(GetERBBuchungsStatus)}");
                // On an exception the Belege collected before the failure are still returned.
                return resultBelege;
            }
            finally
            {
                DisconnectFromKwpDb();
            }

        }

        /// <summary>
        /// Wird beim Löschen einer Rechnung aus der Prüfliste/aus den Daten aufgerufen.
        /// </summary>
        /// <param name="beleg"></param>
        public void BelegToArchiv(Beleg beleg)
        {
            var kwpErNr = beleg.GetKwpErNummer();

            // An empty ER number is passed on as null so the archive entry has no ER reference.
            if (string.IsNullOrEmpty(kwpErNr))
            {
                kwpErNr = null;
            }

            // No KWP connection is opened here, and ToArchivDatabase logs and swallows its errors.
            ToArchivDatabase(beleg, kwpErNr);
        }

        /// <summary>
        /// Gibt den Status einer ER anhand der KwpErNummer (BelegerweiterungKWP.KwpErNummer)
        /// </summary>
        /// <param name="beleg"></param>
        /// <returns> 0:offen -1:gebucht -2:Fehler -3:ER nicht gefunden</returns>
        private int GetBuchungsStatus(Beleg beleg)
        {
            // Looks the ER up by its number string (the ER ID), not by the table key, so the
            // connection must be open.
            var ers = _erAccess.GetItemsWhere(er => er.ID == beleg.GetKwpErNummer()).ToList();
            if (ers.Count <= 0)
            {
                Log.Error("ER " + beleg.GetKwpErNummer() + " in KWP-DB nicht gefunden!");
                return -3;
            }

            // Returns the stored status as it is; -4 stands for an ER whose status field is null.
            return ers.First().Buchungsstatus ?? -4;
        }

        /// <summary>
        /// kopiert die Bemerkungen aus dem Beleg in die Bemerkungs-Tabelle.
        /// KWP-DB-Update;
        /// </summary>
        /// <param name="beleg"></param>
        /// <param name="er"></param>
        private void HandleBemerkungen(Beleg beleg, rebEinRechnung er)
        {
            // Null comes from UpdateErInKwp when the ER is missing or already posted to
            // accounting.
            if (er == null) return; //ER nicht gefunden, sollte nicht sein hier

            bool hasChanges = false;


            var destinationFeld = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungFeld1, "");
            // An empty setting or option 5 means no remark field is written at all.
            if (string.IsNullOrEmpty(destinationFeld) || destinationFeld.Equals(KwpKeys.KTR_Option5)) return;

            //KWP-DB Referenz
            var bemerkungAccess = _kwpDataService.EingangsRechungsbuch.RebBemerkungAccess;

            // At most one remark row per ER is used; when none exists a new one is prepared and
            // stored only if a value below changes it.
            var bemerkung = bemerkungAccess.GetItemsWhere(b => b.fkER == er.pkER).FirstOrDefault();
            if (bemerkung == null)
            {
                bemerkung = new rebBemerkung { fkER = er.pkER };
            }

            // Adaptive choice. Project "P1" with no order number gives Feld1 "P1". Order number
            // "B7" that was found as a KWP order gives "B7", even over a project number. An order
            // number not found in KWP leaves Feld1 as it was.
            if (destinationFeld.Equals(KwpKeys.KTR_Option1)) //Adaptiv nach Projekt/Auftragsnr "ER"
            {
                if (!string.IsNullOrEmpty(beleg.ProjektNummer) && string.IsNullOrEmpty(beleg.BestellNummer))
                {
                    if (bemerkung.Feld1 != beleg.ProjektNummer)
                    {
                        // Values are cut to 250 characters before storing.
                        bemerkung.Feld1 = KwpUtilities.MaxLength(beleg.ProjektNummer, 250);
                        hasChanges = true;
                    }
                }
                if (!string.IsNullOrEmpty(beleg.BestellNummer) && beleg.GetKwpIsBestellung())
                {
                    if (bemerkung.Feld1 != beleg.BestellNummer)
                    {
                        bemerkung.Feld1 = KwpUtilities.MaxLength(beleg.BestellNummer, 250);
                        hasChanges = true;
                    }
                }
            }
            else if (destinationFeld.Equals(KwpKeys.KTR_Option2)) // Projektnummer
            {
                if (bemerkung.Feld1 != beleg.ProjektNummer)
                {
                    bemerkung.Feld1 = KwpUtilities.MaxLength(beleg.ProjektNummer, 250);
                    hasChanges = true;
                }
            }
            else if (destinationFeld.Equals(KwpKeys.KTR_Option3)) // Auftragsnummer "ANr"
            {
                if (bemerkung.Feld1 != beleg.ExterneAuftragsNummer)
                {
                    bemerkung.Feld1 = KwpUtilities.MaxLength(beleg.ExterneAuftragsNummer, 250);
                    hasChanges = true;
                }
            }
            else if (destinationFeld.Equals(KwpKeys.KTR_Option4)) // Info1 "InfoBeleg"
            {
                if (bemerkung.Feld1 != beleg.Info)
                {
                    bemerkung.Feld1 = KwpUtilities.MaxLength(beleg.Info, 250);
                    hasChanges = true;
                }
            }
            else if (destinationFeld.Equals(KwpKeys.KTR_Option6)) // Ansprechpartner "UserAsk"
            {
                // Option 6 fills the remark through JSON transfer rules kept under the Feld1
                // setting key plus "_Skript". The Beleg and ER are the sources and the remark is
                // the target. The engine's result decides whether to save.
                try
                {
                    var strRules = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungFeld1 + "_Skript", "");

                    if (!string.IsNullOrEmpty(strRules))
                    {
                        var rules = JsonSerializer.Deserialize<UebertragungsRegeln>(strRules);

                        var engine = new RuleEngine();

                        hasChanges = engine.ApplyRules(rules, new object[] { beleg, er }, new object[] { bemerkung });
                    }
                     
                }
                catch (Exception e)
                {
                    // A bad rule script is only logged, so the remark stays unsaved and the rest
                    // of HandleBeleg goes on.
                    Log.Error(e, "Fehler beim Anwenden der benutzerdefinierten Skript-Regeln für KWP Quelle Projektleitung.");
                }
            }


            // A new remark that nothing changed is never stored.
            if (hasChanges)
                bemerkungAccess.Save(bemerkung);
        }

        /// <summary>
        /// Aktualisiert den Archiveintrag in der KWP-Archiv-DB, wenn diese verwendet wird.
        /// </summary>
        /// <param name="beleg"></param>
        private void HandlePossibleArchivUpdate(Beleg beleg)
        {
            // With file archiving selected, an already transferred invoice gets no archive update
            // here.
            if (!UseArchivDatabase()) return;

            KwpArchivDb.HandlePossibleArchivUpdate(_kwpDataService, beleg);
        }

        /// <summary>
        /// Gleicht den Abbuchungsstatus der ER mit dem Abbuchungsflag des Belegs ab.
        /// </summary>
        /// <param name="er"></param>
        /// <param name="beleg"></param>
        /// <returns>true, wenn die ER geändert wurde</returns>
        private bool HandlePossibleAbbuchungUpdate(rebEinRechnung er, Beleg beleg)
        {
            // No change when the Beleg has no Abbuchung and the ER shows no Abbuchung (status other
            // than 3), or when both already show Abbuchung (status 3).
            if ((beleg.Abbuchung != true) && (er.Zahlungsstatus != 3)) return false;

            // Together with the check above: only a mismatch between the Beleg's debit flag and
            // payment status 3 leads to a change.
            if ((beleg.Abbuchung == true) && er.Zahlungsstatus == 3) return false;

            if (beleg.Abbuchung == true) //Abbuchung muss jetzt sein
            {
                // The same status values that GetErFromBeleg sets for a new debit ER.
                er.Zahlungsstatus = 3;
                er.Rechnungsstatus = 2;
                er.AbbuchungErstellt = true;
                // Creates the payment row unless one already exists for this ER; the ER itself is
                // saved by UpdateErInKwp.
                HandleAbbuchung(beleg, er);
                return true;
            }

            //Abbuchung muss auf 0 gesetzt werden, und Zahlungseintrag auf null
            er.Zahlungsstatus = 0;
            er.Rechnungsstatus = 0;
            er.AbbuchungErstellt = false;
            var rebZahlungsAccess = _kwpDataService.EingangsRechungsbuch.RebZahlungAccess;

            // The payment is not deleted. Its ER link is set to null, which detaches it.
            var bezahlung = rebZahlungsAccess.GetItemsWhere(z => z.fkER == er.pkER).FirstOrDefault();
            if (bezahlung != null)
            {
                bezahlung.fkER = null;
                rebZahlungsAccess.Save(bezahlung);
            }

            // True makes UpdateErInKwp save the reset ER.
            return true;
        }

        /// <summary>
        /// Zahlungspositionen bei Eingangsrechnung buchen für die Abbuchung.
        /// aufgerufen bei der initialen Übertragung einer neuen Rechnung.
        /// </summary>
        /// <param name="beleg"></param>
        /// <param name="er"></param>
        private void HandleAbbuchung(Beleg beleg, rebEinRechnung er)
        {
            // Only a Beleg whose Abbuchung is explicitly true gets a payment; null counts as no
            // debit.
            if (!beleg.Abbuchung.HasValue || beleg.Abbuchung.Value != true) return;

            var zahlungsAccess = _kwpDataService.EingangsRechungsbuch.RebZahlungAccess;


            // Bank accounts marked with DefaultAbbuchKto -1 are the candidates; the first one
            // found is the paying account.
            var kwpBankverbindungen =
                _kwpDataService.EingangsRechungsbuch.BankVerbindungenAccess.GetItemsWhere(b => b.DefaultAbbuchKto == -1);
            if (kwpBankverbindungen.Count < 1)
            {
                Log.Error("ER-Abbuchung; keine Abbuchungsbank in Bankverbindung gefunden!");
                return;
            }

            // Prevents a second payment row when the ER already has one, for example after an
            // earlier debit.
            if (zahlungsAccess.GetItemsWhere(z => z.fkER == er.pkER).Any())
            {
                Log.Error("ER-Abbuchung; Zur ER " + er.RENr + " ist bereits eine Zahlung in der KWP-DB vorhanden!");
                return;
            }

            var kwpBankverbindung = kwpBankverbindungen.FirstOrDefault();

            // The payment is created as released and paid, dated on the first discount date or
            // else the due date. The ER's clerk is recorded as releaser and payer.
            var newZahlung = new rebZahlung
            {
                fkER = er.pkER,
                ZahlungZeilenNr = 1,
                Betrag = beleg.BruttoGesamtBetrag,
                Zahlbetrag = beleg.BruttoGesamtBetrag,
                Nachlass = 0.0m,
                freigegeben = true,
                freigegebenAm = DateTime.Now,
                freigegebenDurch = er.fkUserID,
                bezahlt = true,
                bezahltAm = beleg.SkontoDatum1 ?? beleg.FaelligkeitsDatum,
                bezahltDurch = er.fkUserID,
                fkZahlungart = 3,
                fkBankVon = kwpBankverbindung.ID,
                BLZVon = null,
                BankVon = null,
                KontoVon = null,
                fkBankAuf = 0,
                BLZAuf = kwpBankverbindung.BIC,
                BankAuf = kwpBankverbindung.BankName,
                KontoAuf = kwpBankverbindung.IBAN
            };
            //Abzgl. Skonto wenn Beleg -> Abbuchung -> Skonto
            if (beleg.SkontoBetrag1 != null)
            {
                // Example: gross 119.00 with discount 2.38 gives Betrag 119.00, Zahlbetrag 116.62
                // and Skonto 2.38.
                newZahlung.Zahlbetrag -= (decimal)beleg.SkontoBetrag1;
            }
            if (beleg.SkontoBetrag1 != null)
            {
                newZahlung.Skonto = (decimal)beleg.SkontoBetrag1;
            }

            zahlungsAccess.Save(newZahlung);

        }

        /// <summary>
        /// Legt die Rechnung für die KWP eRechnungskontrolle im eingestellten Verzeichnis ab.
        /// </summary>
        /// <param name="beleg"></param>
        /// <param name="gh"></param>
        /// <returns>true, wenn die Rechnung der eRechnungskontrolle unterliegt</returns>
        private bool HandleErechnungsKontrolle(Beleg beleg, Grosshaendler gh)
        {
            // An invoice already placed for e-invoice control returns true at once, so the file is
            // not written again and no ER is created.
            if (beleg.GetKwpErechnungskontrolleFlag()) return true;

            // Only wholesalers with the e-invoice-control option are diverted. A null wholesaler,
            // as passed from SetErRechnungStatus, never is.
            if (gh == null || !gh.KWP_eRechnungskontrolle) return false;

            var dir = _settingsService.GetValue(KwpKeys.KwpeRechnungskontrolleDir, "");
            if (string.IsNullOrEmpty(dir))
            {
                _sysLogService.Error("KWP", "Kein gültiges Verzeichnis für KWP eRechnungskontrolle gesetzt!", "");

                // Returns true without setting the flag, so the invoice is kept out of the ER
                // tables and tried again on every later call.
                return true;
            }

            if (beleg.Datei == null || string.IsNullOrEmpty(beleg.DateiNameNeu))
            {
                _sysLogService.Error("KWP", "Fehler KWP eRechnungskontrolle! Keine PDF Daten vorhanden oder kein Dateiname hinterlegt.", "");
                return true;
            }

            try
            {
                // The flag is saved only after the file is written, so a failed write leaves the
                // Beleg unflagged and it is placed again on the next run.
                FileEx.EnsureDirectoryExists(dir);
                // The file is named after DateiNameNeu; an existing file with that name in the
                // folder is overwritten.
                File.WriteAllBytes(Path.Combine(dir, beleg.DateiNameNeu), beleg.Datei.DateiDaten);
                beleg.SetKwpErechnungskontrolleFlag(true);
                _belegDbService.SaveBelegToDB(beleg, false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler KWP eRechnungskontrolle.");
                _sysLogService.Error("KWP", "Fehler KWP eRechnungskontrolle! Datei konnte nicht im Verzeichnis für KWP eRechnungskontrolle gespeichert werden.", "");
                return true;
            }

            // True tells HandleBeleg to stop, both after success and after each error above.
            return true;
        }


        /// <summary>
        /// Prüft, ob der Lieferant im Belegsatz/Adresse gesetzt ist. Wenn nicht: ist es ein Grosshändler? !(dann verwenden wir die Adresse aus dem Grosshändler)
        /// Bei Hausübernahme ist ggf. der Lieferant im Kopf nicht gesetzt und wir übernehmen, wenn gesetzt, die Adresse aus dem Grosshändler.
        /// Wenn Beleg noch keinen Lieferant im Belegsatz hat, aber die Adresse/Adrkuerzel gesetzt ist: kein Update
        /// </summary>
        /// <param name="beleg"></param>
        /// <param name="gh"></param>
        /// <returns></returns>
        private bool BelegNoLieferant(Beleg beleg, Grosshaendler gh)
        {
            // With no supplier abbreviation and no wholesaler the invoice cannot be assigned, so
            // the transfer stops.
            if (string.IsNullOrEmpty(beleg.LieferantAdressKuerzel) && gh == null)
            {
                Log.Information("Rechnung " + beleg.BelegNummer + " ist keinem Lieferanten zugeordnet, keine weitere ER-Behandlung.");
                return true;
            }

            if (string.IsNullOrEmpty(beleg.LieferantAdressKuerzel) && gh != null)
            {
                // Supplier data comes from the wholesaler only when the Beleg has none, and it is
                // saved at once.
                beleg.LieferantAdressKuerzel = gh.AdrKuerzel;
                beleg.LieferantKatalogName = gh.KatalogName;
                beleg.LieferantenNummer = gh.LieferantenNrGH;
                _belegDbService.SaveBelegToDB(beleg, false);
            }

            // The supplier number becomes the ER creditor, so it is required even when the
            // supplier abbreviation is set.
            if (string.IsNullOrEmpty(beleg.LieferantenNummer))
            {
                Log.Error($"Lieferant {beleg.LieferantAdressKuerzel} für Rechnung {beleg.BelegNummer} hat keine Kreditorennummer!");
                return true;
            }

            return false;
        }


        /// <summary>
        /// Update in KWP-DB, für eine bereits übertragene Rechnung.
        /// </summary>
        /// <param name="beleg"></param>
        private rebEinRechnung UpdateErInKwp(Beleg beleg)
        {
            var hasChanges = false;

            // The ER is found by the ER number stored on the Beleg.
            var ers = _erAccess.GetItemsWhere(er => er.ID == beleg.GetKwpErNummer()).ToList();
            if (ers.Count <= 0)
            {
                Log.Error("ER " + beleg.GetKwpErNummer() + " in KWP-DB nicht gefunden!");
                return null;
            }

            var er = ers.First();

            //Abbuchung ausführen, wenn !gebucht (Scriptdialog vermutl. durchlaufen, ohne zu speichern)
            if (er.FibuUebgDatum != null)
            {
                Log.Error("ER " + beleg.GetKwpErNummer() + " in KWP-DB hat FibuUebgDatum bereits gesetzt, keine nachträgliche Veränderung erlaubt!");
                return null;
            }

            // The debit check runs first and sets the starting value of hasChanges; the checks
            // below only ever set it to true.
            hasChanges = HandlePossibleAbbuchungUpdate(er, beleg);


            if (er.REDatum != beleg.BelegDatum)
            {
                er.REDatum = beleg.BelegDatum;
                hasChanges = true;
            }

            if (er.Netto != beleg.NettoGesamtBetrag)
            {
                er.Netto = beleg.NettoGesamtBetrag;
                hasChanges = true;
            }

            if (er.Brutto != beleg.BruttoGesamtBetrag)
            {
                er.Brutto = beleg.BruttoGesamtBetrag;
                hasChanges = true;
            }

            if (er.Mwst != beleg.MwStGesamtBetrag)
            {
                er.Mwst = beleg.MwStGesamtBetrag;
                hasChanges = true;
            }

            if (er.Nettofaelligkeit != beleg.FaelligkeitsDatum)
            {
                er.Nettofaelligkeit = beleg.FaelligkeitsDatum;
                hasChanges = true;
            }

            if (er.Skontodatum != beleg.SkontoDatum1)
            {
                er.Skontodatum = beleg.SkontoDatum1;
                hasChanges = true;
            }

            if (er.Skonto != beleg.SkontoBetrag1)
            {
                er.Skonto = beleg.SkontoBetrag1 ?? 0.0m;
                hasChanges = true;
            }

            // The discount percentage is converted to double before comparing, so both sides use
            // the same type.
            if (er.SkontoPrz != KwpUtilities.SafeConvertToDouble(beleg.SkontoProzent1))
            {
                er.SkontoPrz = KwpUtilities.SafeConvertToDouble(beleg.SkontoProzent1);
                hasChanges = true;
            }

            if (er.Skontobasis != beleg.SkontoBasis)
            {
                er.Skontobasis = beleg.SkontoBasis ?? beleg.BruttoGesamtBetrag;
                hasChanges = true;
            }

            var sachbearb = beleg.GetKwpSachbearb();

            // An empty clerk on the Beleg never clears the ER's clerk; the stored value is cut to
            // 8 characters.
            if (!string.IsNullOrEmpty(sachbearb) && sachbearb != er.fkUserID)
            {
                er.fkUserID = KwpUtilities.MaxLength(sachbearb, 8);
                hasChanges = true;
            }

            var kwpBetreff = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungBetreff, "");

            // The subject setting chooses the Bezeichnung source; any other value leaves the
            // Bezeichnung as it is.
            if (kwpBetreff == KwpKeys.BetreffOption1 && er.Bezeichnung != beleg.KundenauftragsText)
            {
                er.Bezeichnung = beleg.KundenauftragsText;
                hasChanges = true;
            }
            else if (kwpBetreff == KwpKeys.BetreffOption2)
            {
                // Example: project P1, supplier ABC, order B7 with debit gives "P1|ABC|B7|LS";
                // empty parts stay as empty segments.
                var bezeichnung = $"{beleg.ProjektNummer}|{beleg.LieferantAdressKuerzel}|{beleg.BestellNummer}";
                if (beleg.Abbuchung == true) bezeichnung += "|LS";
                if (er.Bezeichnung != bezeichnung)
                {
                    er.Bezeichnung = bezeichnung;
                    hasChanges = true;
                }
            }
            else if (kwpBetreff == KwpKeys.BetreffOption3)
            {
                var bezeichnung = string.Empty;
                // Order, then project, then Regie, as found by the lookup earlier in the same
                // HandleBeleg call. If none was found, the Bezeichnung is set to an empty string.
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
                    hasChanges = true;
                }
            }

            // The OR keeps earlier changes when the cost-centre step reports none.
            hasChanges |= SetErKostenstelle(beleg, er);

            if (!string.IsNullOrEmpty(beleg.LieferantAdressKuerzel) && beleg.LieferantAdressKuerzel != er.fkAdresse)
            {
                er.fkAdresse = beleg.LieferantAdressKuerzel;
                hasChanges = true;
            }

            // A supplier number that is not numeric leaves the creditor unchanged.
            if (!string.IsNullOrEmpty(beleg.LieferantenNummer) &&
                int.TryParse(beleg.LieferantenNummer, out var kreditor) && kreditor != er.fkKreditor)
            {
                er.fkKreditor = kreditor;
                hasChanges = true;
            }

            var innerAbtNr = beleg.GetKwpAbtNr();
            // The department number set by the lookup goes to fkDBErloesgruppe when it parses as
            // an integer.
            if (!string.IsNullOrEmpty(innerAbtNr) &&
                int.TryParse(innerAbtNr, out var abtNr) && abtNr != er.fkDBErloesgruppe)
            {
                er.fkDBErloesgruppe = abtNr;
                hasChanges = true;
            }

            // The ER is always forced to non-private.
            if (er.PrivateER != false)
            {
                er.PrivateER = false;
                hasChanges = true;
            }

            if (hasChanges)
            {
                _erAccess.Save(er);
                Log.Information("ER " + er.RENr + " in KWP-DB aktualisiert.");
            }

            return er;
        }


        /// <summary>
        /// Same option scheme as the remark field, read from the cost-centre setting and cut to 30
        /// characters. Option 5, an empty setting or an unknown value leaves the cost centre as it
        /// is. Returns whether anything changed.
        /// </summary>
        private bool SetErKostenstelle(Beleg beleg, rebEinRechnung er)
        {
            var hasChanges = false;

            var ktrDestination = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungKTR, "");

            if (ktrDestination.Equals(KwpKeys.KTR_Option1)) //Adaptiv nach Projekt/Auftragsnummer "ER"
            {
                if (!string.IsNullOrEmpty(beleg.ProjektNummer) && string.IsNullOrEmpty(beleg.BestellNummer))
                {
                    if (er.Kostenstelle != beleg.ProjektNummer)
                    {
                        er.Kostenstelle = KwpUtilities.MaxLength(beleg.ProjektNummer, 30);
                        hasChanges = true;
                    }
                }

                if (!string.IsNullOrEmpty(beleg.BestellNummer) && beleg.GetKwpIsBestellung())
                {
                    if (er.Kostenstelle != beleg.BestellNummer)
                    {
                        er.Kostenstelle = KwpUtilities.MaxLength(beleg.BestellNummer, 30);
                        hasChanges = true;
                    }
                }
            }
            else if (ktrDestination.Equals(KwpKeys.KTR_Option2)) // Projektnummer
            {
                if (er.Kostenstelle != beleg.ProjektNummer)
                {
                    er.Kostenstelle = KwpUtilities.MaxLength(beleg.ProjektNummer, 30);
                    hasChanges = true;
                }
            }
            else if (ktrDestination.Equals(KwpKeys.KTR_Option3)) // Auftragsnummer "ANr"
            {
                if (er.Kostenstelle != beleg.ExterneAuftragsNummer)
                {
                    er.Kostenstelle = KwpUtilities.MaxLength(beleg.ExterneAuftragsNummer, 30);
                    hasChanges = true;
                }
            }
            else if (ktrDestination.Equals(KwpKeys.KTR_Option4)) // Info1 "InfoBeleg"
            {
                if (er.Kostenstelle != beleg.Info)
                {
                    er.Kostenstelle = KwpUtilities.MaxLength(beleg.Info, 30);
                    hasChanges = true;
                }
            }

            return hasChanges;
        }



        private bool BelegFlagERechnungskontrolle(Beleg beleg)
        {
            return beleg.GetKwpErechnungskontrolleFlag();
        }

        private void SetDeletedInKwpDb(Beleg beleg)
        {
            // Uses the ER number on the Beleg; a missing ER is only logged.
            var ers = _erAccess.GetItemsWhere(er => er.ID == beleg.GetKwpErNummer()).ToList();

            if (ers.Count <= 0)
            {
                Log.Error("ER " + beleg.GetKwpErNummer() + " in KWP-DB nicht gefunden!");
                return;
            }

            var er = ers.First();
            er.Bezeichnung = "Rechnung gelöscht im EinkaufsMonitor";
            _erAccess.Save(er);
            return;
        }

        /// <summary>
        /// Diese Funktion behandelt den Status für die Rechnungsbearbeitung (Prüfstatus)
        /// wird auch in der ER in der KWP-DB abgelegt.
        /// </summary>
        /// <param name="beleg"></param>
        private void SetStatusInKwpDb(Beleg beleg)
        {
            var ers = _erAccess.GetItemsWhere(er => er.ID == beleg.GetKwpErNummer()).ToList();

            if (ers.Count <= 0)
            {
                Log.Error("ER " + beleg.GetKwpErNummer() + " in KWP-DB nicht gefunden!");
                return;
            }

            var er = ers.First();

            //Status sachlich/fachlich holen
            var textMemoAccess = _kwpDataService.EingangsRechungsbuch.RebTextMemoAccess;
            var bemerkungAccess = _kwpDataService.EingangsRechungsbuch.RebBemerkungAccess;

            // The reviewer names come from the status history through the out parameters; the
            // dates are left out.
            var sachStatus = beleg.GetSachlichStatus(out _, out var sachPruefer);
            var fachStatus = beleg.GetFachlichStatus(out _, out var fachPruefer);

            // Only approval, with or without a note, writes the reviewer and the current time. Any
            // other status clears both, so a withdrawn approval removes them from the ER. Each
            // call while approved moves the time to now.
            if (sachStatus is PruefungStatus.Freigegeben or PruefungStatus.FreigegebenMitAnmerkung)
            {
                er.TechPruefungDurch = sachPruefer;
                er.TechPruefungAm = DateTime.Now;
            }
            else
            {
                er.TechPruefungDurch = string.Empty;
                er.TechPruefungAm = null;
            }

            if (fachStatus is PruefungStatus.Freigegeben or PruefungStatus.FreigegebenMitAnmerkung)
            {
                er.WeiterberechnungDebitorDurch = fachPruefer;
                er.WeiterberechnungDebitorAm = DateTime.Now;
            }
            else
            {
                er.WeiterberechnungDebitorDurch = string.Empty;
                er.WeiterberechnungDebitorAm = null;
            }

            // The ER is saved before the memo, so the status fields are stored even if the memo
            // step fails.
            _erAccess.Save(er);

            var bemerkung = bemerkungAccess.GetItemsWhere(b => b.fkER == er.pkER).FirstOrDefault();

            //Wenn eine aktuelle Eingangsrechnung gebucht wird, sind nach dem speichern keine Bemerkungen und Text-Memo vorhanden,
            if (bemerkung == null)
            {
                bemerkung = new rebBemerkung { fkER = er.pkER };
                // A new remark row gets its key in the database, so it is read back to obtain
                // pkBemerkung before the memo can point to it.
                bemerkungAccess.Save(bemerkung);

                //und wir müssen erst die ID der Bemerkung (pkBemerkung) holen. Echt nervig!
                bemerkung = bemerkungAccess.GetItemsWhere(b => b.fkER == er.pkER).FirstOrDefault();
            }

            // At most one memo per remark is used, created if missing.
            var memo = textMemoAccess.GetItemsWhere(t => t.fkBemerkung == bemerkung.pkBemerkung).FirstOrDefault();

            if (memo == null)
            {
                memo = new rebTextMemo { fkBemerkung = bemerkung.pkBemerkung };
            }

            // The memo text is replaced completely by the current history, not appended.
            memo.TextMemo = GetFormatedHistorie(beleg);

            textMemoAccess.Save(memo);
        }

        /// <summary>
        /// Example: sachlich entries a and b plus fachlich entry c give "Sachlich", a, b, an empty
        /// line, "Fachlich", c, joined by line breaks. The empty line appears only when both parts
        /// exist, and no history gives an empty string.
        /// </summary>
        private string GetFormatedHistorie(Beleg beleg)
        {
            var historieSachlich = new List<string>();
            var statusesSachlich = beleg.GetPruefungsStatusHistory("Sachlich");
            if (statusesSachlich.Count > 0)
            {
                historieSachlich.Add("Sachlich");
                historieSachlich.AddRange(statusesSachlich);
            }

            var statusesFachlich = beleg.GetPruefungsStatusHistory("Fachlich");
            if (statusesFachlich.Count > 0)
            {

                if (historieSachlich.Count > 0)
                {
                    historieSachlich.Add(string.Empty);
                }

                historieSachlich.Add("Fachlich");
                historieSachlich.AddRange(statusesFachlich);
            }

            return string.Join(Environment.NewLine, historieSachlich);
        }




        /// <summary>
        /// Prüft den Belegtyp auf nicht Rechnung und nicht Gutschrift
        /// </summary>
        /// <param name="beleg"></param>
        /// <returns></returns>
        private bool BelegIsNotRechnung(Beleg beleg)
        {
            // Null counts as not an invoice, so every caller skips it.
            if (beleg == null) return true;

            // Credit notes are handled like invoices.
            return (beleg.BelegArt != BelegArtHandler.FromBelegArt(BelegArt.Rechnung)) &&
                   (beleg.BelegArt != BelegArtHandler.FromBelegArt(BelegArt.Gutschrift));
        }


        private void DisconnectFromKwpDb()
        {
            // If one disconnect throws, the remaining ones and the reset of _erAccess are skipped,
            // and the error is swallowed.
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
                //nothing to do
            }
        }


        private void ConnectToKwpDb()
        {

            try
            {
                // Connects the invoice book, projects, Regie and orders in this order. _erAccess
                // is set only after all four succeed.
                _kwpDataService.EingangsRechungsbuch.Connect();
                _kwpDataService.Projekte.Connect();
                _kwpDataService.Regie.Connect();
                _kwpDataService.Bestellungen.Connect();
                _erAccess = _kwpDataService.EingangsRechungsbuch.RebEinRechnungAccess;
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler Verbindung zur KWP-Datenbank.");
                // Any connection error becomes a DataException; connections already opened are
                // closed by the caller's finally.
                throw new DataException("Fehler Verbindung zur KWP-Datenbank.");
            }


        }


        /// <summary>
        /// Nach erfolgreicher Übertragung des Belegs in die KWP, wird der Beleg in der EM-DB mit der KWP-ER-ID (pkER) aktualisiert.
        /// wird nur einmal gemacht, da dann die KWP-ER-Nummer nicht mehr null ist und späteres Create neue KWP-ER-Nummer anlegt!
        /// </summary>
        /// <param name="beleg"></param>
        /// <returns>void</returns>
        private void SaveBeleg(Beleg beleg)
        {
            // Saves with false as the second argument, like every other save of a Beleg in this
            // class.
            _belegDbService.SaveBelegToDB(beleg, false);
        }



        /// <summary>
        /// Setze die Beleg-Erweiterung-Daten mit der neuen ER-Nummer (als string) im Beleg.
        /// </summary>
        /// <param name="beleg"></param>
        /// <param name="er">Eingangsrechnung</param>
        /// <returns>void</returns>
        private void SetBelegErNummer(Beleg beleg, rebEinRechnung er)
        {
            // The stored value is the ER ID string used by all later lookups, not the numeric
            // table key.
            var newErId = er.ID;
            beleg.SetKwpErNummer(newErId);
        }

        /// <summary>
        /// Vergibt die nächste ER-Nummer aus der KWP-Datenbank (ERx-Tabelle)
        /// </summary>
        /// <returns></returns>
        private string GetNewErNummer()
        {
            var lastNr = GetLastErNummer();

            lastNr++; // Create neue ER-Nummer der letzten in der KWP-DB nachfolgend.

            // Example: prefix "ER" plus year plus "-" and last number 41 give the prefix followed
            // by "0042". D4 pads to at least four digits, and numbers above 9999 get five.
            var newErNr = $"{GetCurrentErNummerPrefix()}{lastNr:D4}";

            Log.Information("Neue ER-Nummer vergeben:" + newErNr);

            return newErNr;
        }

        /// <summary>
        /// Erzeugt aus dem Wert in Settings und der letzten zwei Ziffern des Aktuellen Jahres das Prefix für die ER (z.B. ER24-)
        /// </summary>
        /// <returns>Der gültige Prefix für die ER-Nummer</returns>
        private string GetCurrentErNummerPrefix()
        {
            // An empty setting falls back to "ER"; surrounding spaces in the setting are trimmed.
            var erPrefix = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungPrefix, "");
            if (string.IsNullOrEmpty(erPrefix))
            {
                erPrefix = "ER";
            }

            //Prüfe ob Jahr noch gültig (letzte ziffern im jahr)
            erPrefix = $"{erPrefix.Trim()}{DateTime.Now:yy}-";

            return erPrefix;
        }

        private int GetLastErNummer()
        {
            var currentPrefix = GetCurrentErNummerPrefix();

            // Only ERs with the current prefix are searched. The one row taken, ordered by the ID
            // string, counts as the last number, and with four-digit padding text order matches
            // number order.
            var ers = _erAccess.GetItemsWhereOrderByTake(er => er.ID.StartsWith(currentPrefix), er => er.ID, 1, true);

            // With no ER under the current prefix the count starts at 0, so the first number is
            // 0001.
            if (ers == null || ers.Count() <= 0)
            {
                return 0;
            }

            // Die ID-Struktur ist ER25-0001, gib als Ausgangspunkt die letzten vier Werte zurück (0001)
            var lastEr = ers.First();

            if (lastEr == null) return 0;

            // Everything after the prefix must be digits. Otherwise Convert.ToInt32 throws, the
            // new ER is not created, and HandleBeleg logs the error.
            var sLastErNr = lastEr.ID.Replace(currentPrefix, "");

            Log.Information("Höchste ER-Nummer aus KWP ermittelt:" + lastEr.ID);

            return Convert.ToInt32(sLastErNr);
        }

        private bool BelegAlreadyTransfered(Beleg beleg)
        {
            // The flag is set in ErToKwpDb and saved with the Beleg at the end of HandleBeleg.
            return beleg.GetKwpErTransfered();
        }




        /// <summary>
        /// Überträgt die neue ER in die KWP-DB und vergibt die nächste ER-Nummer.
        /// 
        /// </summary>
        /// <param name="beleg"></param>
        /// <returns>die neue ER</returns>
        private rebEinRechnung ErToKwpDb(Beleg beleg)
        {
            // The ER number is given out once, when the record is built, and every attempt below
            // saves the same record.
            var newEr = GetErFromBeleg(beleg);

            // With a post-decrement check the loop body runs at most five times before giving up.
            var retry = 4;
            var isSaved = false;
            rebEinRechnung result;

            do
            {
                _erAccess.Save(newEr); //Create new

                // Success is checked by reading the ER back by its number. The generated key is
                // then copied onto the record so the remark, payment and archive steps can use it.
                result = _erAccess.GetItemsWhere(er => er.ID.Equals(newEr.ID)).FirstOrDefault();
                isSaved = result != null;

                if (isSaved) newEr.pkER = result.pkER;
                
            } while (retry-- > 0 && !isSaved);

            if (!isSaved)
            {
                Log.Error("Die Eingangsrechnung " + beleg.GetKwpErNummer() + " wurde nicht in der KWP-DB gespeichert!");
                // The exception ends HandleBeleg before the Beleg is marked or saved.
                throw new DbException("Fehler beim Speichern in KWP-DB!", null);
            }
            else
            {
                Log.Information("Die Eingangsrechnung " + newEr.ID + " wurde in der KWP-DB gespeichert.");

                //newEr wurde implizit aktualisiert, da Pointer gleich sind.
                beleg.SetKwpErTransfered(true);
            }

            return newEr;
        }

        /// <summary>
        /// Gibt die ER gefüllt mit den Daten vom Beleg mit den Anpassungen für KWP zurück.
        /// </summary>
        private rebEinRechnung GetErFromBeleg(Beleg beleg)
        {
            var er = new rebEinRechnung();

            // A new ER starts as unpaid and open, and a debit Beleg switches it to the same values
            // HandlePossibleAbbuchungUpdate uses.
            er.Zahlungsstatus = 0;
            er.Rechnungsstatus = 0;
            er.AbbuchungErstellt = false;

            if (beleg.Abbuchung == true)
            {
                er.Zahlungsstatus = 3;
                er.Rechnungsstatus = 2;
                er.AbbuchungErstellt = true;
            }

            er.Buchungsstatus = 0;
            er.fkMwst = 0;
            er.Korrekturbetrag = 0.0m;
            er.KeineZahlungen = false;
            er.Freigabe = false;
            er.fkEinReStatus = 0;

            // The number needs the open connection, because the highest existing number is read
            // from KWP.
            er.ID = GetNewErNummer();

            // Clerk order: the clerk on the Beleg, else the current user's abbreviation, else
            // "ADMIN", cut to 8 characters.
            er.fkUserID = "ADMIN";
            var sachbearb = beleg.GetKwpSachbearb();


            if (!string.IsNullOrEmpty(sachbearb))
            {
                er.fkUserID = KwpUtilities.MaxLength(sachbearb, 8);
            }
            else
            {
                var user = _userService.CurrentUser;
                if (user != null && !string.IsNullOrEmpty(user.Abbreviation))
                {
                    er.fkUserID = KwpUtilities.MaxLength(user.Abbreviation, 8);
                }
            }

            er.Netto = beleg.NettoGesamtBetrag;
            er.Brutto = beleg.BruttoGesamtBetrag;
            er.Mwst = beleg.MwStGesamtBetrag;
            // DateTime.MinValue counts as no date, like null.
            if (beleg.FaelligkeitsDatum != null && beleg.FaelligkeitsDatum != DateTime.MinValue)
            {
                er.Nettofaelligkeit = beleg.FaelligkeitsDatum;
            }

            var kwpBetreff = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungBetreff, "");

            if (kwpBetreff == KwpKeys.BetreffOption1)
            {
                er.Bezeichnung = beleg.KundenauftragsText;
            }
            else if (kwpBetreff == KwpKeys.BetreffOption2)
            {
                var bezeichnung = $"{beleg.ProjektNummer}|{beleg.LieferantAdressKuerzel}|{beleg.BestellNummer}";
                if (beleg.Abbuchung == true) bezeichnung += "|LS";
                er.Bezeichnung = bezeichnung;
            }
            else if (kwpBetreff == KwpKeys.BetreffOption3)
            {
                var bezeichnung = string.Empty;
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

                er.Bezeichnung = bezeichnung;
            }

            er.RENr = beleg.BelegNummer;
            er.REDatum = beleg.BelegDatum;
            er.Valutadatum = beleg.LieferDatum;
            er.Kostenart = 90;
            er.BuchungBenutzer = "ADMIN";
            er.BuchungDatum = DateTime.Now;
            er.Eingangsdatum = beleg.BelegDatum;

            // The return value is not needed for a new record.
            SetErKostenstelle(beleg, er);

            er.fkAdresse = beleg.LieferantAdressKuerzel;
            // A supplier number that is not numeric leaves the creditor at its default.
            if (int.TryParse(beleg.LieferantenNummer, out var kreditor))
            {
                er.fkKreditor = kreditor;
            }

            // A discount date of MinValue is left out like a missing one.
            if (beleg.SkontoDatum1 != null && beleg.SkontoDatum1 != DateTime.MinValue)
            {
                er.Skontodatum = beleg.SkontoDatum1;
            }

            er.Skonto = beleg.SkontoBetrag1 ?? 0.0m;
            er.SkontoPrz = KwpUtilities.SafeConvertToDouble(beleg.SkontoProzent1);
            // Without a discount base the gross total is used.
            er.Skontobasis = beleg.SkontoBasis ?? beleg.BruttoGesamtBetrag;

            //Startdatum in Kwp-DB wie Eingagsdatum angenommen.
            er.REDatum = beleg.BelegDatum;

            var innerAbtNr = beleg.GetKwpAbtNr();
            if (!string.IsNullOrEmpty(innerAbtNr) && int.TryParse(innerAbtNr, out var abtNr))
            {
                er.fkDBErloesgruppe = abtNr;
            }

            er.PrivateER = false;

            return er;
        }



        /// <summary>
        /// Wird bei der initialen Übertragung einer neuen Rechnung ausgeführt.
        /// </summary>
        /// <param name="beleg"></param>
        /// <param name="er"></param>
        /// <returns></returns>
        private void MovePdfToArchivERB(Beleg beleg, rebEinRechnung er)
        {
            // With the archive database selected, the entry is written there, linked to the ER
            // number, instead of a file.
            if (UseArchivDatabase())
            {
                ToArchivDatabase(beleg, er.ID);
                return;
            }

            // Clears the archive flag first so a new entry is always made.
            beleg.SetKwpArchivEintragErfolgt(false); //reset and create a new one, because changes could occur.

            var fpm1 = ("E");
            var fpm2 = er.ID; // @"71-0014";
            var fpm3 = ("R");
            var fpm4 = "E";
            var fpm5 = er.Kostenstelle + "_" + beleg.BelegNummer; // @"1706213363984398";
            var fpm6Extension = "pdf";
            if(!string.IsNullOrEmpty(beleg.DateiNameOriginal))
                fpm6Extension = Path.GetExtension(beleg.DateiNameOriginal).TrimStart('.');

            var fileNew = $"{1}@{fpm1}@{fpm2}@{fpm3}@{fpm4}@{fpm5}.{fpm6Extension}"; //1@E@717@R@E@Vorgang_BelegNr.pdf
            // Characters not allowed in file names, such as a slash in a cost centre, are replaced
            // by underscores.
            fileNew = string.Join("_", fileNew.Split(Path.GetInvalidFileNameChars()));

            SaveToKwpArchivDirectory(beleg, fileNew);
        }

        private void MovePdfToArchivProjektRegie(Beleg beleg)
        {


            // In archive-database mode the entry has no ER reference.
            if (UseArchivDatabase())
            {
                ToArchivDatabase(beleg, null);
                return;
            }

            beleg.SetKwpArchivEintragErfolgt(false); //reset and create a new one, because changes could occur.

            var projektTyp = beleg.GetKwpProjektTyp();

            // An empty project type is treated as project "P".
            if (string.IsNullOrEmpty(projektTyp)) projektTyp = "P";

            var fpm1 = (projektTyp);
            var fpm2 = beleg.ProjektNummer;
            var fpm3 =("R");
            var fpm4 = "E";
            // Unlike the ER variant, the name uses the project number and the supplier
            // abbreviation instead of the ER number and cost centre.
            var fpm5 = beleg.LieferantAdressKuerzel + "_" + beleg.BelegNummer; 
            var fpm6Extension = "pdf";
            if (!string.IsNullOrEmpty(beleg.DateiNameOriginal))
                fpm6Extension = Path.GetExtension(beleg.DateiNameOriginal).TrimStart('.');

            var fileNew = $"{1}@{fpm1}@{fpm2}@{fpm3}@{fpm4}@{fpm5}.{fpm6Extension}"; //1@E@717@R@E@Vorgang_BelegNr.pdf
            fileNew = string.Join("_", fileNew.Split(Path.GetInvalidFileNameChars()));

            SaveToKwpArchivDirectory(beleg, fileNew);
        }

        private void ToArchivDatabase(Beleg beleg, string erId)
        {
            try
            {
                // Errors are logged and not rethrown, so HandleBeleg still stores the ER number
                // and saves the Beleg when archiving fails.
                KwpArchivDb.MoveToKwpArchivDb(_kwpDataService,beleg, erId);
            }
            catch (Exception e)
            {
                Log.Error(e, "Fehler bei Übertragung in KWP-Archiv-DB.");
            }
        }

        /// <summary>
        /// Ermittelt ob es in der KWP-Projekt/Regie oder Bestellungsdatenbank eine Übereinstimmung gibt.
        /// Wenn das Projekt in der Bestelldatenbank vorhanden ist, dann wird der KWP-Sachbearbeiter von der Bestellung verwendet.
        /// Somit findet Überschreibung durch Projekt statt. Wenn die Bestellung im KWP nicht pflegt wird, ist der KWP-Sachbearbeiter vom Regie/Projekt gesetzt.
        /// </summary>
        /// <param name="beleg"></param>
        /// <returns>true when KWP-Projekt oder KWP-Regie gültig, sonst false</returns>
        private bool CheckProjektInKwpAndGetSachbearb(Beleg beleg)
        {
            // Clearing these keeps a lookup from an earlier call from reaching the Bezeichnung of
            // this invoice.
            _bestellung = null;
            _projekt = null;
            _regie = null;

            var hasProject = false;
            // Captured before any change. Every clerk assignment below runs only when it was
            // empty, so a clerk once set is never overwritten here.
            var sachbearbExisting = beleg.GetKwpSachbearb();

            //Check for valid bestellungs eingabe lt. KWP-Table

            var newSachbearb = string.Empty;


            Bestellung bestellung = null;
            Projekt projekt = null;
            Regie regie = null;

            if (!string.IsNullOrEmpty(beleg.BestellNummer))
            {
                // The trimmed order number is written back to the Beleg and used for the exact
                // match below.
                beleg.BestellNummer = beleg.BestellNummer.Trim();
            }

            if (!string.IsNullOrEmpty(beleg.BestellNummer))
            {
                bestellung = _kwpDataService.Bestellungen.BestellungAccess
                    .GetItemsWhere(b => b.BestellNr == beleg.BestellNummer).FirstOrDefault();

                if (bestellung != null)
                {
                    hasProject = true;
                    beleg.SetKwpIsBestellung(true);
                    _bestellung = bestellung; //set for project checkup later
                    if (!string.IsNullOrEmpty(bestellung.SachBearb) && string.IsNullOrEmpty(sachbearbExisting))
                    {
                        newSachbearb = bestellung.SachBearb;
                        beleg.SetKwpSachbearb(newSachbearb);
                    }

                    if (!string.IsNullOrEmpty(bestellung.VorgangsNr))
                    {
                        // An order's process number replaces the project number, so the project
                        // lookup below uses it.
                        beleg.ProjektNummer = bestellung.VorgangsNr;
                    }

                    if (bestellung.AbteilungsNr != null)
                    {
                        beleg.SetKwpAbtNr(bestellung.AbteilungsNr.ToString());
                    }
                }
            }
            if (!hasProject)
            {
                beleg.SetKwpIsBestellung(false);
            }

            beleg.ProjektNummer = beleg.ProjektNummer?.Trim();
            var projektNr = beleg.ProjektNummer;

            // The project is looked up even after an order matched, and a null project number is
            // looked up as it is.
            projekt = _kwpDataService.Projekte.ProjektAccess
                .GetItemsWhere(p => p.ProjNr == projektNr).FirstOrDefault();

            if (projekt != null)
            {
                _projekt = projekt; //set for project checkup later
                // The address additions are replaced by a single "rechadr" entry with the
                // project's invoice address.
                beleg.LieferantAdresseZusatzJson = new List<Adresszusatz>
                {
                    new Adresszusatz
                    {
                        Bezeichnung = "rechadr",
                        Inhalt = projekt.RechAdr
                    }
                };
                // The order number and info are filled from the project only when the Beleg has
                // none.
                if (string.IsNullOrEmpty(beleg.ExterneAuftragsNummer))
                {
                    beleg.ExterneAuftragsNummer = projekt.AuftragsNr;
                }

                if (string.IsNullOrEmpty(beleg.Info))
                {
                    beleg.Info = projekt.Info1;
                }

                beleg.SetKwpProjektTyp("P");
                if (string.IsNullOrEmpty(sachbearbExisting))
                {
                    // Example: with the setting on and order clerk "MUE" found, the order's clerk
                    // stays. With the setting off, the project source below overrides it.
                    var forceSachbearbFromProjekt = !_settingsService.GetBoolValue(KwpKeys.KwpSachbearbAusBestellung);
                    if (string.IsNullOrEmpty(newSachbearb) || forceSachbearbFromProjekt)
                    {
                        var quelle = _settingsService.GetValue(KwpKeys.KwpQuelleProjektleitung, "");

                        var sachbearb = string.Empty;
                        // Source option 1 uses the project clerk, option 2 the sales rep when
                        // present. Any other source writes an empty clerk, which also removes a
                        // clerk taken from the order.
                        if (quelle.Equals(KwpKeys.Quelle_Option1))
                        {
                            sachbearb = projekt.SachBearb;
                        }
                        else if (quelle.Equals(KwpKeys.Quelle_Option2) && projekt.Vertrieb != null)
                        {
                            sachbearb = projekt.Vertrieb;
                        }

                        beleg.SetKwpSachbearb(sachbearb);
                    }
                }

                // A department number from the order takes precedence over the project's.
                if (projekt.AbtNr != null && string.IsNullOrEmpty(beleg.GetKwpAbtNr()))
                {
                    beleg.SetKwpAbtNr(projekt.AbtNr.ToString());
                }

                hasProject = true;
            }
            else
            {
                // Regie is tried only when no project matched on the same number.
                regie = _kwpDataService.Regie.RegieAccess
                    .GetItemsWhere(r => r.ProjNr == projektNr).FirstOrDefault();
                if (regie != null)
                {
                    _regie = regie; //set for project checkup later
                    beleg.LieferantAdresseZusatzJson = new List<Adresszusatz>
                    {
                        new Adresszusatz
                        {
                            Bezeichnung = "rechadr",
                            Inhalt = regie.RechAdr
                        }
                    };
                    // Unlike a project, a Regie always overwrites the order number, info and
                    // department number, even a department taken from the order.
                    beleg.ExterneAuftragsNummer = regie.AuftragsNr;
                    beleg.Info = regie.Info1;
                    beleg.SetKwpProjektTyp("R");
                    if (string.IsNullOrEmpty(sachbearbExisting))
                    {
                        var forceSachbearbFromProjekt = !_settingsService.GetBoolValue(KwpKeys.KwpSachbearbAusBestellung);
                        if (string.IsNullOrEmpty(newSachbearb) || forceSachbearbFromProjekt)
                        {
                            beleg.SetKwpSachbearb(regie.SachBearb);
                        }
                    }

                    if (regie.AbtNr != null)
                    {
                        beleg.SetKwpAbtNr(regie.AbtNr.ToString());
                    }

                    hasProject = true;
                }
            }

            if (hasProject)
            {
                // The valid flag is only ever set to true here; a failed lookup does not reset it,
                // and the Beleg is saved only on a match.
                beleg.SetKwpProjektValid(true);
                _belegDbService.SaveBelegToDB(beleg, false);

                try
                {
                    var sachbearbQuelle = _settingsService.GetValue(KwpKeys.KwpQuelleProjektleitung, "");
                    var strRules = _settingsService.GetValue(KwpKeys.KwpQuelleProjektleitung + "_Skript", "");
                    // The rule script runs only for source option 3, a non-empty script and a
                    // Beleg that had no clerk before this call.
                    if (sachbearbQuelle.Equals(KwpKeys.Quelle_Option3) && !string.IsNullOrEmpty(strRules) && string.IsNullOrEmpty(sachbearbExisting))
                    {
                        // Supplier data comes from the supplier list by abbreviation, with an
                        // empty object when there is no abbreviation or no match.
                        var lieferant = string.IsNullOrEmpty(beleg.LieferantAdressKuerzel) ? 
                            new LieferantInfos() : SelectLieferanten.GetLieferantenInfos()?.FirstOrDefault(l => l.AdrKuerzel == beleg.LieferantAdressKuerzel) ?? new LieferantInfos();

                        // Missing lookups become empty objects so the rules always get five
                        // non-null sources.
                        bestellung ??= new Bestellung();
                        projekt ??= new Projekt();
                        regie ??= new Regie();

                        var rules = JsonSerializer.Deserialize<UebertragungsRegeln>(strRules);     

                        var engine = new RuleEngine();

                        BelegData belegData = new BelegData(beleg);

                        // The Beleg is saved again only when the engine reports a change.
                        if(engine.ApplyRules(rules, new object[] { belegData, bestellung, projekt, regie, lieferant }, new object[] { belegData }))
                        {
                            _belegDbService.SaveBelegToDB(belegData, false);
                        }      

                    }
                }
                catch (Exception e)
                {
                    // Script errors are logged and do not change the result, so the project still
                    // counts as found.
                    Log.Error(e, "Fehler beim Anwenden der benutzerdefinierten Skript-Regeln für KWP Quelle Projektleitung.");
                }
            }

            if (hasProject == false)
            {
                Log.Debug(
                    $"KWP-Projekt/Regie {beleg.ProjektNummer} oder Bestellung {beleg.BestellNummer} konnte nicht in der KWP-DB gefunden werden für Beleg {beleg.BelegNummer}.");
            }

            return hasProject;
        }

        /// <summary>
        /// Prüft ob die Option für KWP Übertragung gesetzt ist und ob es sich um KWP-Archiv handelt.
        /// </summary>
        /// <returns>Gibt true zurück, wenn KWP-Archiv in der KWP-DB verwendet werden soll.</returns>
        private bool UseArchivDatabase()
        {
            var option = _settingsService.GetValue(KwpKeys.KwpArchivOption, "");

            // Only option 2 selects the archive database; any other value, including empty, uses
            // the archive folder.
            return option.Equals(KwpKeys.Archiv_Option2);
        }

    }
}
