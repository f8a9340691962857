/*
 * Books a purchase document (Beleg) into the KWP site-store (Baustellenlager) database as one
 * store document with one booking row per goods position, then marks the document and the booked
 * positions as booked in the local store. Both Book overloads go through BookInternal. It
 * validates the document, opens the KWP connections, converts and saves the rows inside one
 * BstLager transaction, updates the local flags, notifies the user and always closes the
 * connections. Conversion first builds the head via ConvertBelegToBstBeleg, whose project, number
 * and pool data come from SetProjektBelegInfos, and then builds each row via ConvertToBuchung.
 * Rows reuse the head's ProjektBeleg, ProjNr and BelegNr, so the head must exist before any row is
 * built.
 */
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.KWP.Utilities;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services;
using SolmeRo.CommonBL.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EinkaufsMonitorBL.Data.KWP.Workflow
{
    /// <summary>
    /// Workflow to transfer booking data from the proposed booking list to the KwpBaustellenlager database.
    /// </summary>
    public class KwpDataToBstLager : IKwpDataToBstLager
    {
        /// <summary>
        /// Longest document number kept for project-type ("P") heads; SetProjektBelegInfos cuts
        /// longer numbers to this length and logs a warning.
        /// </summary>
        private const int KwpBelegNrMaxLength = 20;

        #region Fields

        private readonly IBelegDbService _belegDbService;
        private readonly IUserService _userService;
        private readonly IKwpDataService _kwpDataService;

        private readonly IUserNotificationService _userNotificationService;
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Abbreviation of the current user, set at the start of each transfer and read while head
        /// and rows are built, so it must be assigned before GetData runs.
        /// </summary>
        private string _user;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="belegDbService">The IBelegDbService instance.</param>
        /// <param name="userService">The IUserService instance.</param>
        /// <param name="kwpDataService">The IKwpDataService.</param>
        /// <param name="userNotificationService">The notification service to use.</param>
        /// <param name="settingsService">ISettingsService</param>
        public KwpDataToBstLager(
            IBelegDbService belegDbService,
            IUserService userService,
            IKwpDataService kwpDataService,
            IUserNotificationService userNotificationService,
            ISettingsService settingsService)
        {
            _belegDbService = belegDbService;
            _userService = userService;
            _kwpDataService = kwpDataService;
            _userNotificationService = userNotificationService;
            _settingsService = settingsService;
        }
        #endregion Constructors
        #region KwpWorkflow Members

        /// <summary>
        /// Builds the booking plan from every Normal position, using EffektiveMenge when it is set
        /// and Menge otherwise, and keeps only quantities above zero. For example, Menge 5 with no
        /// EffektiveMenge gives 5, and EffektiveMenge 0 drops the line. The plan is booked with
        /// einmalig set, so a document already flagged as booked is rejected.
        /// </summary>
        public Task<bool> Book(Beleg beleg, bool silent = false)
        {
            var buchungsPlan = (beleg?.Positionen ?? new List<BelegPosition>())
                .Where(p => p.PositionsArt == PositionsArt.Normal)
                .Select(p => new BstLagerBuchungsPosition(p, p.EffektiveMenge ?? p.Menge))
                .Where(b => b.Menge > 0.0M)
                .ToList();

            return BookInternal(beleg, buchungsPlan, silent, einmalig: true);
        }

        /// <inheritdoc/>
        public Task<bool> Book(Beleg beleg, IReadOnlyList<BstLagerBuchungsPosition> positionen, bool silent = false)
        {
            // Books exactly the given positions and quantities without the already-booked check,
            // so a document can be booked again with a chosen set of lines.
            return BookInternal(beleg, positionen, silent, einmalig: false);
        }

        /// <summary>
        /// Every failure, from validation, conversion, the KWP transaction or the local save, ends
        /// in the catch and gives false. It is logged, and the user is told unless silent is set.
        /// </summary>
        private async Task<bool> BookInternal(Beleg beleg, IReadOnlyList<BstLagerBuchungsPosition> positionen, bool silent, bool einmalig)
        {
            try
            {
                // Validation runs before any connection is opened; the finally block still
                // disconnects all three data sources in that case.
                CheckBelegValid(beleg, einmalig);
                OpenDbConnection();

                // The KWP rows are written and committed before the local flags are set, so a
                // failed KWP write leaves the document unflagged and it can be booked again.
                TransferBstLagerDataToKwp(beleg, positionen);

                await UpdateData(beleg, positionen);

                if (!silent)                {
                    await _userNotificationService.NotifyAsync(
                        NotificationLevel.Info,
                        "Information",
                        $"Der Beleg '{beleg.BelegNummer}' wurde in KWP BstLager verbucht.");
                }
                return true;
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Fehler Buchung Baustellenlager:" + e.Message);
                if (!silent)
                {
                    await _userNotificationService.NotifyAsync(
                        NotificationLevel.Error,
                        "Fehler",
                        $"Der Beleg '{beleg.BelegNummer}' konnte nicht in KWP verbucht werden!\n{e.Message}");
                }
                return false;
            }
            finally
            {
                CloseDbConnection();
            }
        }

        /// <summary>
        /// Throws for a null document, for an already booked document only when einmalig is set,
        /// and for an empty supplier address code, which later becomes the head's LieferantAdr.
        /// </summary>
        private void CheckBelegValid(Beleg beleg, bool einmalig)
        {
            if (beleg == null)
            {
                throw new Exception("Der Beleg ist 'NULL'!");
            }

            if (einmalig && beleg.GetKwpBstBooked())
            {
                string msg = $"Der Beleg '{beleg.BelegNummer}' ist bereits in KWP verbucht!";
                Serilog.Log.Error(msg);
                throw new Exception(msg);
            }

            if (String.IsNullOrEmpty(beleg.LieferantAdressKuerzel))
            {
                string msg = $"Kein AdrKuerzel in den Beleg-Daten '{beleg.BelegNummer}'!";
                Serilog.Log.Error(msg);
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// Update documents, etc.
        /// </summary>
        /// <param name="beleg">The beleg.</param>
        /// <param name="positionen">Die gebuchten Belegpositionen.</param>
        /// <returns></returns>
        private async Task UpdateData(Beleg beleg, IReadOnlyList<BstLagerBuchungsPosition> positionen)
        {
            beleg.SetKwpBstBooked(true);
            foreach (var posBuch in positionen)
            {
                posBuch.Position.BstLagerGebucht = true;
            }

            _belegDbService.SaveBelegToDB(beleg);

            foreach (var posBuch in positionen)
            {
                _belegDbService.SaveBelegPosition(posBuch.Position);
            }
        }

        /// <summary>
        /// Method for closing the database connection.
        /// </summary>
        private void CloseDbConnection()
        {
            _kwpDataService.BstLager.Disconnect();
            _kwpDataService.Projekte.Disconnect();
            _kwpDataService.Regie.Disconnect();
        }

        /// <summary>
        /// Private method for opening the database connection.
        /// </summary>
        private void OpenDbConnection()
        {
            _kwpDataService.BstLager.Connect();
            _kwpDataService.Projekte.Connect();
            _kwpDataService.Regie.Connect();
        }

        /// <summary>
        /// Conversion runs before the transaction starts, so a conversion failure writes nothing. A
        /// failure while saving the head or any row rolls back the whole document and is rethrown
        /// wrapped in a German message.
        /// </summary>
        private void TransferBstLagerDataToKwp(Beleg beleg, IReadOnlyList<BstLagerBuchungsPosition> buchungsPlan)
        {
            _user = _userService.CurrentUser.Abbreviation;
            // GetData returns false when the head cannot be built or any row conversion throws;
            // the reason is already logged by then.
            if (!GetData(beleg, buchungsPlan, out BstLagerBeleg bstLagerBeleg, out List<BstLagerBuchung> buchungen))
            {
                throw new Exception("Fehler beim Umwandeln der Beleg-Daten.");
            }

            try
            {
                _kwpDataService.BstLager.BeginTransaction();
                // Speichere den Baustelllenlager-Beleg.
                _kwpDataService.BstLager.BstLagerBelegAccess.Save(bstLagerBeleg);

                // Speichere die Baustelllenlager-Belegpositionen.
                IKwpAccess<BstLagerBuchung> bstLagerBuchungAccess = _kwpDataService.BstLager.BstLagerBuchungAccess;
                // Each row is saved with its own call through the same transaction, so the rows
                // are committed together with the head.
                foreach (BstLagerBuchung buchung in buchungen)
                {
                    bstLagerBuchungAccess.Save(buchung);
                }
                _kwpDataService.BstLager.CommitTransaction();
            }
            catch (Exception e)
            {
                _kwpDataService.BstLager.RollbackTransaction();
                throw new Exception("Fehler beim Speichern in der KWP Datenbank.", e);
            }
        }

        private void CheckProjectNumberInDb(Beleg beleg)
        {
            string projectNumber = beleg.ProjektNummer;
            string projektTyp = beleg.GetKwpProjektTyp();
            try
            {
                //Ist Projektnummer im KWP-Projektstamm, dann handelt es sich um ein normales Projekt
                if (_kwpDataService.Projekte.ProjektAccess.ItemExists(p => p.ProjNr == projectNumber))
                {
                    if ("P" != projektTyp)
                    {
                        beleg.SetKwpProjektTyp("P");
                        _belegDbService.SaveBelegToDB(beleg);
                    }
                    return;
                }

                //Ist Projektnummer im KWP-Regiestamm, dann handelt es sich um Regie oder Wartung
                var regieAccess = _kwpDataService.Regie.RegieAccess;
                if (regieAccess.ItemExists(p => p.ProjNr == projectNumber))
                {
                    if ("R" != projektTyp)
                    {
                        beleg.SetKwpProjektTyp("R");
                        KWP.Types.Regie regie = regieAccess.GetItemsWhere(p => p.ProjNr == projectNumber).ToList().FirstOrDefault();
                        if (regie !=null && !String.IsNullOrEmpty(regie.AnlagenNummer))
                        {
                            //Regie mit Anlagennummer (= Wartung)
                            beleg.SetKwpProjektTyp("W");
                        }

                        _belegDbService.SaveBelegToDB(beleg);
                    }
                    return;
                }

                throw new Exception("Projektnummer nicht in der KWP Datenbank vorhanden");
            }
            catch (Exception e)
            {
                throw new Exception("Fehler beim Prüfen der Projektnummer in der KWP Datenbank", e);
            }
        }

        // baue KWP Beleg und Buchungsinformationen aus proponierter Buchungsliste.
        private bool GetData(Beleg beleg, IReadOnlyList<BstLagerBuchungsPosition> buchungsPlan, out BstLagerBeleg bstLagerBeleg, out List<BstLagerBuchung> buchungen)
        {
            bstLagerBeleg = null;
            buchungen = new List<BstLagerBuchung>();
            // Baue KWP (Baustellenlager)-Beleg aus dem aktuell editierten Beleg.
            bstLagerBeleg = ConvertBelegToBstBeleg(beleg);
            if (bstLagerBeleg == null)
            {
                return false;
            }

            // Baue KWP (Baustellenlager)-Buchungen aus dem aktuell editierten Beleg.
            if (!ConvertBelegToBuchungen(beleg, buchungsPlan, buchungen, bstLagerBeleg))
            {
                return false;
            }
            
            return true;
        }


        /// <summary>
        /// Converts the plan in order. Lines that ConvertToBuchung returns as null are skipped, but
        /// any exception stops the loop and reports false, so the whole booking fails.
        /// </summary>
        private bool ConvertBelegToBuchungen(Beleg beleg, IReadOnlyList<BstLagerBuchungsPosition> buchungsPlan, List<BstLagerBuchung> buchungen, BstLagerBeleg bstLagerBeleg)
        {
            try
            {
                foreach (var posb in buchungsPlan)
                {
                    var buchung = ConvertToBuchung(posb.Position, posb.Menge, beleg, bstLagerBeleg);
                    if (buchung != null)
                    {
                        buchungen.Add(buchung);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Error in ConvertBelegToBuchungen.");
                return false;
            }
        }

        /// <summary>
        /// Returns null for lines that are not Normal, so an explicit plan containing surcharge or
        /// other lines skips them. Otherwise it builds one store row with prices per unit derived
        /// from the line's total net amount.
        /// </summary>
        private BstLagerBuchung ConvertToBuchung(BelegPosition position, decimal effektiveMenge, Beleg beleg, BstLagerBeleg bstLagerBeleg)
        {
            if ( position.PositionsArt != PositionsArt.Normal)
            {
                return null;
            }

            BelegPosition posZuschlag = GetPosZuschlag(position, beleg);

            BstLagerBuchung buchung = new BstLagerBuchung();
            buchung.ProjektBeleg = bstLagerBeleg.ProjektBeleg;
            buchung.ProjNr = bstLagerBeleg.ProjNr;
            buchung.BelegNr = bstLagerBeleg.BelegNr;

            if (!String.IsNullOrEmpty(position.LeistungsVerzeichnisNummer))
            {
                // A dotted service-catalogue number is split at its last dot. For example,
                // "01.02.0030" gives PosNr "0030" and Titel "01.02", while a number without a dot
                // becomes PosNr and leaves Titel unset.
                string[] splits = position.LeistungsVerzeichnisNummer.Split('.');
                if (splits.Length > 1)
                {
                    buchung.PosNr = splits[^1];
                    buchung.Titel = String.Join(".", splits.SkipLast(1));
                }
                else
                {
                    buchung.PosNr = position.LeistungsVerzeichnisNummer;
                }

                // The key is built from the project number, or from the customer order number when
                // the project number is blank, together with the full catalogue number.
                string value = String.IsNullOrEmpty(beleg.ProjektNummer.Trim()) ?
                    beleg.KundenauftragsNummer.Trim()
                    : beleg.ProjektNummer.Trim();
                buchung.PosKey = KwpUtilities.GetFormattedString(15, value, position.LeistungsVerzeichnisNummer);
            }

            if (String.IsNullOrEmpty(beleg.LieferantKatalogName))
            {
                // A fixed catalogue marker is used when the supplier has no catalogue name.
                buchung.Katalog = "$$$$";
            }
            else
            {
                buchung.Katalog = beleg.LieferantKatalogName;
            }

            // Article number and short texts are cut to the lengths used here: 25 characters for
            // the article number and 50 for each text.
            buchung.ArtNr = KwpUtilities.MaxLength(position.ArtikelNummerLieferant, 25);
            buchung.Kurztext1 = KwpUtilities.MaxLength(position.ArtikelName, 50);
            buchung.Kurztext2 = KwpUtilities.MaxLength(position.ArtikelBeschreibung1, 50);

            buchung.BemerkungIntern = $"PosNr HW: {position.PositionsNummerKunde} PosNrGH: {position.PositionsNummerLieferant}";
            buchung.BemerkungIntern += (posZuschlag != null) ? " Zuschlagstyp: " + posZuschlag.Zuschlagbezeichnung : "";

            //Prüfe auf Wartungs-, Regie- oder Erbuch-Projekt
            if (!String.IsNullOrEmpty(beleg.KundenauftragsNummer))
            {
                // Only customer order numbers beginning with W, R or S are copied into
                // FremdbelegBstlg; other numbers leave it unset.
                if (  beleg.KundenauftragsNummer[0] == 'W'
                   || beleg.KundenauftragsNummer[0] == 'R' 
                   || beleg.KundenauftragsNummer[0] == 'S')
                {
                    buchung.FremdbelegBstlg = beleg.KundenauftragsNummer;
                }
            }
            buchung.KoArt = 90; //Verbrauchsmaterial
            buchung.MengenEinh = position.Mengeneinheit;
            buchung.Menge = effektiveMenge;
            // The price unit is converted to a 16-bit integer, rounding any fraction, and values
            // of zero or below become 1. The price calculations below still use the line's own
            // PreiseinheitMenge, not this corrected value.
            buchung.PreisEH = Convert.ToInt16(position.PreiseinheitMenge);
            if (buchung.PreisEH <= 0)
            {
                buchung.PreisEH = 1;
            }

            // Prices are divided by the line's ordered Menge, not the booked quantity, so a
            // partial booking keeps the unit price. With Menge 0 the four net price fields are not
            // assigned here.
            decimal preismenge = position.Menge;
            if (preismenge != 0.0m)
            {
                // Example: NettoBetragGesamt 120, Menge 10 and PreiseinheitMenge 100 give NettoMat
                // 12 and NettoMatpEH 1200.
                buchung.NettoMatpEH = position.NettoBetragGesamt / preismenge * position.PreiseinheitMenge;
                buchung.NettoMat = position.NettoBetragGesamt / preismenge;
                
                
                if (posZuschlag != null)
                {
                    // The matching surcharge line's total is spread the same way. A surcharge of
                    // 15 over Menge 10 gives NettoRohst 1.5 and NettoRohstpEH 150, so NettoPreis
                    // becomes 13.5 in the example above.
                    buchung.NettoRohstpEH = posZuschlag.NettoBetragGesamt / preismenge * position.PreiseinheitMenge;
                    buchung.NettoRohst = posZuschlag.NettoBetragGesamt / preismenge;
                }
                else
                {
                    buchung.NettoRohstpEH = 0.0m;
                    buchung.NettoRohst = 0.0m;
                }

                // When the price unit is zero the per-unit price comes out as 0, so it falls back
                // to the single-unit material price.
                if (buchung.NettoMatpEH <= 0.0m)
                {
                    buchung.NettoMatpEH = buchung.NettoMat;
                }
            }
            buchung.NettoPreis = buchung.NettoMat + buchung.NettoRohst;

            buchung.BruttoPrs = position.NettoBetragEinzelpreisJePE;

            buchung.DatumErfasst = DateTime.Now;
            // UserAenderung receives the document date as an eight-digit year-month-day string.
            buchung.UserAenderung = beleg.BelegDatum.ToString("yyyyMMdd");
            // Without a current user abbreviation a fixed fallback name is stored, cut to the 8
            // characters allowed for user fields, as in the head.
            if (string.IsNullOrEmpty(_user))
            {
                buchung.UserErfasst = KwpUtilities.MaxLength("SolmeRo", 8);
            }
            else
            {
                buchung.UserErfasst = KwpUtilities.MaxLength(_user, 8);
            }

            // The booking date is the delivery date when one is set, otherwise the document date,
            // matching the head's BelegDatum.
            buchung.DatumBuchung = beleg.LieferDatum ?? beleg.BelegDatum;
            buchung.Herkunft = "EinkaufsMonitor";
            return buchung;
        }

        /// <summary>
        /// Returns the first surcharge line with the same supplier position number, or null when
        /// there is none; only that first match adds to the row's price and remark.
        /// </summary>
        private BelegPosition GetPosZuschlag(BelegPosition position, Beleg beleg)
        {
            // The surcharge line with the same supplier position number belongs to this line, as
            // in KwpBestellungHelper; the customer position number is 0 outside UGL imports.
            return beleg.Positionen.FirstOrDefault(pz => pz.PositionsArt == PositionsArt.Zuschlag 
                && pz.PositionsNummerLieferant == position.PositionsNummerLieferant);
        }

        // Konvertiere (EinkaufsMonitorData)-Beleg nach BstLagerBeleg.  Die Herkunft wird auf EinkaufsMonitor gesetzt.
        private BstLagerBeleg ConvertBelegToBstBeleg(Beleg beleg)
        {
            try
            {
                BelegData belegData = new BelegData(beleg);
                BstLagerBeleg bstBeleg = new BstLagerBeleg();

                // Project, number and pool fields come first because a head without them cannot
                // carry bookings, so conversion stops here.
                if (!SetProjektBelegInfos(beleg, bstBeleg))
                {
                    Serilog.Log.Error("ProjektBeleg konnte nicht erstellt werden! Keine Buchung in das Baustellenlager möglich!");
                    return null;
                }


                // BelegBez joins the order text, the ERBUCH number and the document number with "
                // | ". For example, text "Halle", ERBUCH number "E7" and number "R1" give "Halle |
                // ERB-Nr:E7 | R-Nr:R1", and with neither of the first two it is just "R-Nr:R1".
                string belegBez = beleg.KundenauftragsText.Trim();

                // KWP-ERbuch-Info
                if (!String.IsNullOrEmpty(belegData.KwpErNr))
                {
                    if (!string.IsNullOrEmpty(belegBez))
                    {
                        belegBez += " | ";
                    }

                    belegBez += $"ERB-Nr:{belegData.KwpErNr}";
                }

                if (!string.IsNullOrEmpty(belegBez))
                {
                    belegBez += " | ";
                }

                belegBez += $"R-Nr:{belegData.BelegNummer}";
                bstBeleg.BelegBez = belegBez;

                bstBeleg.BelegDatum = beleg.LieferDatum ?? beleg.BelegDatum;
                bstBeleg.LieferantAdr = beleg.LieferantAdressKuerzel.Trim();
                // The five description fields each take a labelled value cut to 30 characters, so
                // long values lose their end.
                bstBeleg.Bezeichnung1 = KwpUtilities.MaxLength($"Art: {beleg.BelegArt.Trim()}", 30);
                bstBeleg.Bezeichnung2 = KwpUtilities.MaxLength($"Besteller: {beleg.Besteller.Trim()}", 30);
                // Komplett is written as "J" only when the flag is true; false and null both leave
                // the label empty.
                var komplett = beleg.Komplett == true ? "J" : "";
                bstBeleg.Bezeichnung3 = KwpUtilities.MaxLength($"Komplett: {komplett}", 30);
                bstBeleg.Bezeichnung4 = KwpUtilities.MaxLength($"Kom.: {beleg.Kommision.Trim()}", 30);
                bstBeleg.Bezeichnung5 = KwpUtilities.MaxLength($"LieferantenNr.: {beleg.LieferantenNummer.Trim()}", 30);
                // The head is marked as coming from ERBUCH, with the ERBUCH number in
                // Bezeichnung6, only when the material-booking setting selects site-store booking
                // and the document carries an ERBUCH number.
                if (IsBaustellenlager() && !String.IsNullOrEmpty(belegData.KwpErNr))
                {
                    bstBeleg.Herkunft = "ERBUCH";
                    bstBeleg.Bezeichnung6 = KwpUtilities.MaxLength(belegData.KwpErNr.Trim(), 30);
                }
                else
                {
                    bstBeleg.Herkunft = KwpUtilities.MaxLength("EinkaufsMonitor", 30);
                }

                bstBeleg.BezugsNr = KwpUtilities.MaxLength(beleg.KundenauftragsNummer.Trim(), 30);
                bstBeleg.Fremdbeleg = KwpUtilities.MaxLength(beleg.VorgangsNummer.Trim(), 30);
                bstBeleg.DatumErfasst = System.DateTime.Now.Date;
                if(String.IsNullOrEmpty(_user))
                {
                    bstBeleg.UserErfasst = KwpUtilities.MaxLength("SolmeRo", 8);
                }
                else
                {
                    bstBeleg.UserErfasst = KwpUtilities.MaxLength(_user, 8);
                }

                bstBeleg.RegieUebergeben = false;
                return bstBeleg;
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Error in ConvertBelegToBstBeleg.");
                return null;
            }
        }

        /// <summary>
        /// Compares the stored material-booking option with the site-store option, reading an empty
        /// value when the setting is missing.
        /// </summary>
        private bool IsBaustellenlager()
        {
            return _settingsService.GetValue(KwpKeys.Materialverbuchung, "") == KwpKeys.Materialverbuchung_Option1;
        }

        /// <summary>
        /// Fills ProjektBeleg, ProjNr and BelegNr according to the KWP project type stored on the
        /// document. It returns false, after logging, for an unknown type or a failed Regie or pool
        /// lookup. Exceptions in the "P" branch reach the caller's catch.
        /// </summary>
        private bool SetProjektBelegInfos(Beleg beleg, BstLagerBeleg bstBeleg)
        {
            BelegData belegData = new BelegData(beleg);

            if (belegData.GetKwpProjektTyp() == "P")
            {
                // Projekt-Beleg: RetourenFlag wird nicht beachtet, da die Lieferscheine von
                // Retouren negativ sind.
                string belegNr = String.IsNullOrEmpty(beleg.BelegNummer.Trim())
                    ? beleg.VorgangsNummer.Trim()
                    : beleg.BelegNummer.Trim();

                if (belegNr.Length > KwpBelegNrMaxLength)
                {
                    Serilog.Log.Warning("BstLager-Buchung: BelegNummer '{BelegNummer}' (Länge {Length}) wird auf {Max} Zeichen gekürzt.", belegNr, belegNr.Length, KwpBelegNrMaxLength);
                    belegNr = belegNr.Substring(0, KwpBelegNrMaxLength);
                }

                string value = String.IsNullOrEmpty(beleg.ProjektNummer.Trim()) ?
                     beleg.KundenauftragsNummer.Trim()
                   : beleg.ProjektNummer.Trim();
                string projektbelegKzFormated = KwpUtilities.GetFormattedString(15, value, belegNr);

                bstBeleg.ProjektBeleg = projektbelegKzFormated;
                // ProjNr takes the trimmed project number even when it is blank and the key above
                // fell back to the customer order number.
                bstBeleg.ProjNr = beleg.ProjektNummer.Trim();
                bstBeleg.BelegNr = belegNr;

                return true;
            }
            else if (belegData.GetKwpProjektTyp() == "R" || belegData.GetKwpProjektTyp() == "W")
            {
                // Regie- oder Wartungs-Beleg: RetourenFlag wird nicht beachtet, da die Lieferscheine von
                // Retouren nicht negativ sind hier.
                try
                {
                    // This branch connects the Regie and project sources itself and disconnects
                    // them in its finally block.
                    _kwpDataService.Regie.Connect();
                    _kwpDataService.Projekte.Connect();
                    //Regie
                    KWP.Types.Regie regie = _kwpDataService.Regie.RegieAccess.GetItemsWhere(r => r.ProjNr == $"{belegData.ProjektNummer.Trim()}").ToList().FirstOrDefault();
                    if (regie == null)
                    {
                        throw new System.ApplicationException($"Kein Regie-Projekt für Nr:{belegData.ProjektNummer} gefunden!");
                    }

                    //Wartung
                    KWP.Types.Projekt pool;
                    // A null or empty AnlagenNummer selects the Regie pool, like the
                    // IsNullOrEmpty test in
                    // CheckProjectNumberInDb.
                    if (String.IsNullOrEmpty(regie.AnlagenNummer))
                    {
                        // The booking goes to a pool project: the first project of category XRE
                        // with order status 8 for Regie, or of category XWA with status 8 for
                        // maintenance. Without a pool project the head cannot be built.
                        pool = _kwpDataService.Projekte.ProjektAccess.GetItemsWhere(p => p.Kategorie == "XRE" && p.AuftragStatus == 8).ToList().FirstOrDefault();
                        if (pool == null)
                        {
                            throw new System.ApplicationException("Kein Pool-Projekt für Regieaufträge gefunden!");
                        }
                    }
                    else
                    {
                        pool = _kwpDataService.Projekte.ProjektAccess.GetItemsWhere(p => p.Kategorie == "XWA" && p.AuftragStatus == 8).ToList().FirstOrDefault();
                        if (pool == null)
                        {
                            throw new System.ApplicationException("Kein Pool-Projekt für Wartungsaufträge gefunden!");
                        }
                    }

                    // In this case the head belongs to the pool project, and the Regie project
                    // number serves as the document number.
                    string projektbelegKzFormated = KwpUtilities.GetFormattedString(15, pool.ProjNr, regie.ProjNr);

                    bstBeleg.ProjektBeleg = projektbelegKzFormated;
                    bstBeleg.ProjNr = pool.ProjNr;
                    bstBeleg.BelegNr = regie.ProjNr;

                    return true;
                }
                catch (Exception e)
                {
                    Serilog.Log.Error(e, "Fehler BstLager KWP-DB Datenabruf.");
                    return false;
                }
                finally
                {
                    _kwpDataService.Regie.Disconnect();
                    _kwpDataService.Projekte.Disconnect();
                }
            }
            else
            {
                // The log names the document number, or the process number when the document
                // number is empty.
                string vorgangsNr = !string.IsNullOrEmpty(belegData.BelegNummer) ? belegData.BelegNummer : belegData.VorgangsNummer;
                Serilog.Log.Error("Projektart 'P'/'R'/'W' nicht gesetzt für Beleg " + vorgangsNr);
                return false;
            }
        }
        #endregion
    }
}
