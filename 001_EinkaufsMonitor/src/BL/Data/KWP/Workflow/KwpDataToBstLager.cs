/*
 * Books a purchase document (Beleg) into the KWP BstLager tables as one header record plus one
 * booking line per ordinary position. Book runs the steps in a fixed order: it validates the
 * document, opens the BstLager, Projekte and Regie connections, and resolves the project type. It
 * then converts and saves the records in one transaction, marks the document as booked, and closes
 * the connections in every case. The project type that CheckProjectNumberInDb stores on the
 * document decides how SetProjektBelegInfos fills the header's project fields. Any failure is
 * logged and shown to the user in a dialog rather than passed to the caller.
 */
using EinkaufsMonitor.BL.Data.KWP.Data;
using EinkaufsMonitor.BL.Data.KWP.Types;
using EinkaufsMonitor.BL.Data.KWP.Utilities;
using EinkaufsMonitor.BL.Data.Types.HT;
using EinkaufsMonitor.BL.Interfaces;
using EinkaufsMonitor.ViewModels.Data;
using SolmeRo.Common;
using SolmeRo.Common.Interfaces;
using SolmeRo.Common.Views;
using Serilog;

namespace EinkaufsMonitor.BL.Data.KWP.Workflow
{
    /// <summary>
    /// Service class for handling Kwp data transfers to BstLager.
    /// Implements <see cref="IKwpDataToBstLager"/>.
    /// </summary>
    public class KwpDataToBstLager : IKwpDataToBstLager
    {
        //Abhängigkeiten

        //Interfaces
        private readonly IBelegDbService _belegDbService;
        private readonly IUserService _userService;
        private readonly IKwpDataService _kwpDataService;

        //Argumente
        private string _user;

        /// <summary>
        /// Initializes a new instance of the <see cref="KwpDataToBstLager"/> class.
        /// </summary>
        /// <param name="belegDbService">The service for handling document database operations.</param>
        /// <param name="userService">The service for handling user-related operations.</param>
        /// <param name="kwpDataService">The service for handling Kwp data operations.</param>
        public KwpDataToBstLager(IBelegDbService belegDbService, IUserService userService,
            IKwpDataService kwpDataService)
        {
            _belegDbService = belegDbService;
            _userService = userService;
            _kwpDataService = kwpDataService;
        }

        /// <summary>
        /// Books the specified document.
        /// </summary>
        /// <param name="beleg">The document to be booked.</param>
        public async Task Book(Beleg beleg)
        {
            // Every exception from validation, lookup, conversion or saving ends in the catch
            // below, so callers never see a failure, only the error dialog.
            try
            {
                CheckBelegValid(beleg);
                OpenDbConnection();

                // Must run before the transfer, because it stores the type 'P' or 'R' on the
                // document, and SetProjektBelegInfos throws when neither is set.
                CheckProjectNumberInDb(beleg);

                TransferBstLagerDataToKwp(beleg.ProjektNummer, beleg);
                // Reached only after the transaction has committed, so a document is marked booked
                // only when its records were saved.
                await UpdateData(beleg);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "KwpDataToBstLager.Book: " + ex.Message);

                await ModalView.MessageDialogAsync(AppCommon.MainRoot,
                    "Fehler", $"Der Beleg '{beleg?.BelegNummer}' konnte nicht in KWP verbucht werden!\n{ex.Message}");
            }
            finally
            {
                // Runs on success and failure alike, including when validation threw before any
                // connection was opened.
                CloseDbConnection();
            }
        }

        /// <summary>
        /// Rejects null documents, documents that KWP holds as an order, documents already booked,
        /// and documents without a supplier address short code, which ConvertBelegToBstBeleg later
        /// trims into LieferantAdr.
        /// </summary>
        private void CheckBelegValid(Beleg beleg)
        {
            if (beleg == null)
            {
                throw new Exception("Der Beleg ist 'NULL'!");
            }

            if (beleg.GetKwpIsBestellung())
            {
                throw new Exception($"Zum Beleg '{beleg.BelegNummer}' gibt es in KWP eine Bestellung, Buchung nicht erlaubt!");
            }

            // This flag is the one UpdateData sets, so a second Book call for the same document
            // stops here.
            if (beleg.GetKwpBstBooked())
            {
                throw new Exception($"Der Beleg '{beleg.BelegNummer}' ist bereits in KWP verbucht!");
            }

            if (string.IsNullOrEmpty(beleg.LieferantAdressKuerzel))
            {
                throw new Exception($"Kein AdrKuerzel in den Beleg-Daten '{beleg.BelegNummer}'!");
            }
        }

        private async Task UpdateData(Beleg beleg)
        {
            // Persisting the booked flag is what blocks a repeated booking through
            // CheckBelegValid.
            beleg.SetKwpBstBooked(true);
            _belegDbService.SaveBelegToDB(beleg, false);

            await ModalView.MessageDialogAsync(AppCommon.MainRoot, 
                "Information", $"Der Beleg '{beleg.BelegNummer}' wurde in KWP BstLager verbucht.");
        }

        private void CloseDbConnection()
        {
            _kwpDataService.BstLager.Disconnect();
            _kwpDataService.Projekte.Disconnect();
            _kwpDataService.Regie.Disconnect();
        }

        private void OpenDbConnection()
        {
            _kwpDataService.BstLager.Connect();
            _kwpDataService.Projekte.Connect();
            _kwpDataService.Regie.Connect();
        }

        /// <summary>
        /// Sets _user first because the converters called through GetData read it. Conversion
        /// errors surface as one generic exception, and the header and all booking lines are
        /// written in a single BstLager transaction.
        /// </summary>
        private void TransferBstLagerDataToKwp(string projectNumber, Beleg beleg)
        {
            beleg.ProjektNummer = projectNumber;
            _user = _userService.CurrentUser.Abbreviation;

            if (!GetData(beleg, out BstLagerBeleg bstLagerBeleg, out List<BstLagerBuchung> buchungen))
            {
                throw new Exception("Fehler beim Umwandeln der Beleg-Daten.");
            }
            
            try
            {
                _kwpDataService.BstLager.BeginTransaction();
                _kwpDataService.BstLager.BstLagerBelegAccess.Save(bstLagerBeleg);
                var access = _kwpDataService.BstLager.BstLagerBuchungAccess;
                foreach (var buchung in buchungen)
                {
                    access.Save(buchung);
                }
                _kwpDataService.BstLager.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Rolls back the header together with any booking lines already saved, then
                // rethrows wrapped so Book reports the error.
                _kwpDataService.BstLager.RollbackTransaction();
                throw new Exception("Fehler beim Speichern in der KWP Datenbank.", ex);
            }
        }

        /// <summary>
        /// Looks the project number up in Projekte first and then in Regie, so a number found in
        /// both is typed 'P'. The document is saved only when the stored type changes.
        /// </summary>
        private void CheckProjectNumberInDb(Beleg beleg) 
        { 
            var projectNumber = beleg.ProjektNummer;
            var projektTyp = beleg.GetKwpProjektTyp();

            try
            {
                if (_kwpDataService.Projekte.ProjektAccess.ItemExists(p => p.ProjNr == projectNumber))
                {
                    if ("P" != projektTyp)
                    { 
                        beleg.SetKwpProjektTyp("P");
                        _belegDbService.SaveBelegToDB(beleg, false);
                    }
                    return;
                }

                if (_kwpDataService.Regie.RegieAccess.ItemExists(p => p.ProjNr == projectNumber))
                {
                    if ("R" != projektTyp)
                    {
                        beleg.SetKwpProjektTyp("R");
                        _belegDbService.SaveBelegToDB(beleg, false);
                    }
                    return;
                }

                // This "not found" exception is caught just below and wrapped like any database
                // error, so the message shown to the user is the outer one with this as inner
                // exception.
                throw new Exception ("Projektnummer nicht in der KWP Datenbank vorhanden");
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim Prüfen der Projektnummer in der KWP Datenbank", ex);
            }
        }

        /// <summary>
        /// Returns false when the header cannot be built or any position fails to convert.
        /// Positions that are not ordinary ones are dropped without making the result false.
        /// </summary>
        private bool GetData(Beleg beleg, out BstLagerBeleg bstLagerBeleg, out List<BstLagerBuchung> buchungen)
        {
            bstLagerBeleg = null;
            buchungen = new List<BstLagerBuchung>();

            //Belegköpfe
            bstLagerBeleg = ConvertBelegToBstBeleg(beleg);
            if(bstLagerBeleg == null) { return false; }

            //Belegbuchungen 
            if (!ConvertBelegToBuchungen(beleg, buchungen, bstLagerBeleg)) { return false; }

            return true;
        }

        /// <summary>
        /// Stops at the first position that throws and reports false; the caller then discards the
        /// whole list, so no partial set is saved.
        /// </summary>
        private bool ConvertBelegToBuchungen(Beleg beleg, List<BstLagerBuchung> buchungen, BstLagerBeleg bstLagerBeleg)
        {
            try
            {
                foreach (var position in beleg.Positionen)
                {
                    var buchung = ConvertToBuchung(position, beleg, bstLagerBeleg);
                    if (buchung != null)
                    {
                        buchungen.Add(buchung);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in ConvertBelegToBuchungen.");
                return false;
            }
        }

        /// <summary>
        /// Builds one booking line per position whose PositionsArt is 0 and returns null for every
        /// other kind, including surcharge positions, which instead feed the line they belong to.
        /// </summary>
        private BstLagerBuchung ConvertToBuchung(BelegPosition position, Beleg beleg, BstLagerBeleg bstLagerBeleg)
        {
            if ((int)position.PositionsArt != 0) { return null; }


            var zuschlag = GetPosZuschlag(position, beleg);

            var bstLgbg = new BstLagerBuchung();

            bstLgbg.ProjektBeleg = bstLagerBeleg.ProjektBeleg;
            bstLgbg.ProjNr = bstLagerBeleg.ProjNr;
            bstLgbg.BelegNr = bstLagerBeleg.BelegNr;

            // A dotted number such as "01.02.003" splits into PosNr "003" and Titel "01.02"; a
            // number without a dot becomes PosNr unchanged and Titel is not set.
            if (!string.IsNullOrEmpty(position.LeistungsVerzeichnisNummer))
            {
                string[] parts = position.LeistungsVerzeichnisNummer.Split('.');

                if (parts.Length > 1)
                {
                    bstLgbg.PosNr = parts[^1];
                    bstLgbg.Titel = string.Join(".", parts.SkipLast(1));
                }
                else
                {
                    bstLgbg.PosNr = position.LeistungsVerzeichnisNummer;
                }

                // Uses the project number, or the customer order number when the project number is
                // blank, matching the prefix SetProjektBelegInfos uses for 'P' documents.
                string pn = string.IsNullOrEmpty(beleg.ProjektNummer.Trim())
                    ? beleg.KundenauftragsNummer.Trim()
                    : beleg.ProjektNummer.Trim();

                bstLgbg.PosKey = KwpUtilities.GetFormattedString(15, pn, position.LeistungsVerzeichnisNummer);
            }

            // Documents without a supplier catalogue name get the fixed catalogue "$$$$".
            if (string.IsNullOrEmpty(beleg.LieferantKatalogName))
            {
                bstLgbg.Katalog = "$$$$";
            }
            else
            {
                bstLgbg.Katalog = beleg.LieferantKatalogName;
            }
            
            bstLgbg.ArtNr = KwpUtilities.MaxLength(position.ArtikelNummerLieferant, 25);
            bstLgbg.Kurztext1 = KwpUtilities.MaxLength(position.ArtikelName, 50);
            bstLgbg.Kurztext2 = KwpUtilities.MaxLength(position.ArtikelBeschreibung1, 50);
            bstLgbg.BemerkungIntern = $"PosNr HW: {position.PositionsNummerKunde} PosNrGH: {position.PositionsNummerLieferant}";
            bstLgbg.BemerkungIntern += zuschlag != null ? $" Zuschlagstyp: {zuschlag.Zuschlagbezeichnung}" : "";
            if (!string.IsNullOrEmpty(beleg.KundenauftragsNummer))
            {
                // Only customer order numbers beginning with 'W', 'R' or 'S' are copied as the
                // external reference.
                if (beleg.KundenauftragsNummer[0] == 'W' ||
                    beleg.KundenauftragsNummer[0] == 'R' ||
                    beleg.KundenauftragsNummer[0] == 'S')
                {
                    bstLgbg.FremdbelegBstlg = beleg.KundenauftragsNummer;
                }
            }
            
            bstLgbg.KoArt = 90;
            bstLgbg.MengenEinh = position.Mengeneinheit;
            bstLgbg.Menge = position.Menge;
            // Convert.ToInt16 rounds the decimal price unit and throws OverflowException above
            // 32767; ConvertBelegToBuchungen catches that and fails the whole conversion.
            bstLgbg.PreisEH = Convert.ToInt16(position.PreiseinheitMenge);
            
            // The price fields are computed only when the quantity is non-zero and not null.
            // Example: total 120, quantity 10 and price unit 100 give NettoMat 12 and NettoMatpEH
            // 1200, and surcharge amounts are divided the same way.
            if(bstLgbg.Menge != null && bstLgbg.Menge != 0.0m)
            {
                bstLgbg.NettoMatpEH = position.NettoBetragGesamt / position.Menge * position.PreiseinheitMenge;
                bstLgbg.NettoMat = position.NettoBetragGesamt / position.Menge;
                if (zuschlag != null)
                {
                    bstLgbg.NettoRohstpEH = zuschlag.NettoBetragGesamt / position.Menge * position.PreiseinheitMenge;
                    bstLgbg.NettoRohst = zuschlag.NettoBetragGesamt / position.Menge;
                }
                else
                {
                    bstLgbg.NettoRohstpEH = 0.0m;
                    bstLgbg.NettoRohst = 0.0m;
                }
            }
            
            // Unit net price is material plus surcharge per unit, e.g. 12 + 0.5 = 12.5, and null
            // when either part is null.
            bstLgbg.NettoPreis =  bstLgbg.NettoMat == null || bstLgbg.NettoRohst == null
                ? null
                : bstLgbg.NettoMat + bstLgbg.NettoRohst ;

            bstLgbg.BruttoPrs = position.NettoBetragEinzelpreisJePE;
            bstLgbg.DatumErfasst = DateTime.Now;
            // UserAenderung receives the document date formatted as yyyyMMdd, not a user name.
            bstLgbg.UserAenderung = beleg.BelegDatum.ToString("yyyyMMdd");
            if (string.IsNullOrEmpty(_user))
            {
                bstLgbg.UserErfasst = KwpUtilities.MaxLength("SolmeRo", 8);
            }
            else
            {
                bstLgbg.UserErfasst = KwpUtilities.MaxLength(_user, 8);
            }
            bstLgbg.DatumBuchung = beleg.BelegDatum;
            bstLgbg.Herkunft = "EinkaufsMonitor";

            return bstLgbg;
        }

        /// <summary>
        /// Pairs a position with the first surcharge position that shares either its customer or
        /// its supplier position number; null when there is none.
        /// </summary>
        private BelegPosition GetPosZuschlag(BelegPosition position, Beleg beleg)
        {
            return beleg.Positionen.FirstOrDefault(pz => pz.PositionsArt == PositionsArt.Zuschlag && 
                                                            (pz.PositionsNummerKunde == position.PositionsNummerKunde ||
                                                             pz.PositionsNummerLieferant == position.PositionsNummerLieferant));
        }

        /// <summary>
        /// Builds the header from the document's text fields, each trimmed and passed through
        /// MaxLength with 30. Any exception, such as a null text field being trimmed or
        /// SetProjektBelegInfos failing, is logged and turns into null, which GetData reports as
        /// failure.
        /// </summary>
        private BstLagerBeleg ConvertBelegToBstBeleg(Beleg beleg)
        { 
            try
            {
                BstLagerBeleg bstBeleg = new BstLagerBeleg();

                SetProjektBelegInfos(beleg, bstBeleg);
                bstBeleg.BelegBez = beleg.KundenauftragsText.Trim();
                bstBeleg.BelegDatum = beleg.BelegDatum;
                bstBeleg.LieferantAdr = beleg.LieferantAdressKuerzel.Trim();
                bstBeleg.Bezeichnung1 = KwpUtilities.MaxLength($"Art: {beleg.BelegArt.Trim()}", 30);
                bstBeleg.Bezeichnung2 = KwpUtilities.MaxLength($"Besteller: {beleg.Besteller.Trim()}", 30);
                // A missing Komplett value counts as false and yields an empty marker instead of
                // "J".
                var komplett = beleg.Komplett.GetValueOrDefault() ? "J" : "";
                bstBeleg.Bezeichnung3 = KwpUtilities.MaxLength($"Komplett: {komplett}", 30);
                bstBeleg.Bezeichnung4 = KwpUtilities.MaxLength($"Kom.: {beleg.Kommision.Trim()}", 30);
                bstBeleg.Bezeichnung5 = KwpUtilities.MaxLength($"LieferantenNr.: {beleg.LieferantenNummer.Trim()}", 30);
                bstBeleg.Herkunft = KwpUtilities.MaxLength($"EinkaufsMonitor", 30);
                bstBeleg.BezugsNr = KwpUtilities.MaxLength(beleg.KundenauftragsNummer.Trim(), 30);
                bstBeleg.Fremdbeleg = KwpUtilities.MaxLength(beleg.VorgangsNummer.Trim(), 30);
                bstBeleg.DatumErfasst = DateTime.Now.Date;
                if(string.IsNullOrEmpty(_user))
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
            catch (Exception ex)
            {
                Log.Error(ex, "Error in ConvertBelegToBstBeleg.");
                return null;
            }
        }

        /// <summary>
        /// Fills ProjektBeleg, ProjNr and BelegNr according to the project type. For 'P' they come
        /// from the document itself. For 'R' they come from the Regie entry and a pool project in
        /// Projekte.
        /// </summary>
        private void SetProjektBelegInfos(Beleg beleg, BstLagerBeleg bstBeleg)
        {
            var belegData = new BelegData(beleg);

            if (belegData.GetKwpProjektTyp() == "P")
            {
                // The document key is the process number, or the document number when that is
                // blank; the project prefix falls back from project number to customer order
                // number the same way.
                var b = string.IsNullOrEmpty(beleg.VorgangsNummer.Trim()) ? beleg.BelegNummer.Trim() : beleg.VorgangsNummer.Trim();
                var pn = string.IsNullOrEmpty(beleg.ProjektNummer.Trim()) ? beleg.KundenauftragsNummer.Trim() : beleg.ProjektNummer.Trim();
                var projBeleg = KwpUtilities.GetFormattedString(15, pn, b);

                bstBeleg.ProjektBeleg = projBeleg;
                // ProjNr takes the trimmed project number even when ProjektBeleg used the customer
                // order number as prefix.
                bstBeleg.ProjNr = beleg.ProjektNummer.Trim();
                
                if (!string.IsNullOrEmpty(beleg.VorgangsNummer.Trim()))
                {
                    bstBeleg.BelegNr = beleg.VorgangsNummer.Trim();
                }
                else
                {
                    bstBeleg.BelegNr = beleg.BelegNummer.Trim();
                }
            }
            else if (belegData.GetKwpProjektTyp() == "R")
            {
                // Connects and disconnects Regie and Projekte itself inside this branch. An error
                // here is only logged and falls through to the exception at the end of the method.
                try
                {
                    _kwpDataService.Regie.Connect();
                    _kwpDataService.Projekte.Connect();

                    var regieProjekt = _kwpDataService.Regie.RegieAccess.GetItemsWhere(r => r.ProjNr == $"{belegData.ProjektNummer.Trim()}").First();
                    if (regieProjekt == null)
                        throw new ApplicationException("Kein Regie-Projekt für Nr:" + belegData.ProjektNummer + " gefunden!"); ;

                    Projekt poolProjekt;

                    // Regie projects without an AnlagenNummer are booked onto the pool project of
                    // category "XRE", those with one onto category "XWA". In both cases the pool
                    // project must have AuftragStatus 8.
                    if (string.IsNullOrEmpty(regieProjekt.AnlagenNummer))
                    {
                        poolProjekt = _kwpDataService.Projekte.ProjektAccess.GetItemsWhere(p => p.Kategorie == "XRE" && (int?)p.AuftragStatus == 8).First();
                        if (poolProjekt == null)
                            throw new ApplicationException("Kein Pool-Projekt für Regieaufträge gefunden!");
                    }
                    else
                    {
                        poolProjekt = _kwpDataService.Projekte.ProjektAccess.GetItemsWhere(p => p.Kategorie == "XWA" && (int?)p.AuftragStatus == 8).First();
                        if (poolProjekt == null)
                            throw new ApplicationException("Kein Pool-Projekt für Wartungsaufträge gefunden!");
                    }

                    // The pool project number is the prefix, and the Regie project number becomes
                    // the document number on the header.
                    string projBeleg = KwpUtilities.GetFormattedString(15, poolProjekt.ProjNr, regieProjekt.ProjNr);
                    bstBeleg.ProjektBeleg = projBeleg;
                    bstBeleg.ProjNr = poolProjekt.ProjNr;
                    bstBeleg.BelegNr = regieProjekt.ProjNr;

                    return;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Fehler BstLager KWP-DB Datenabruf.");
                }
                finally
                {
                    _kwpDataService.Regie.Disconnect();
                    _kwpDataService.Projekte.Disconnect();
                }
            }

            // Reached when the type is neither 'P' nor 'R' or when the Regie branch failed;
            // ConvertBelegToBstBeleg turns this into a null header.
            throw new Exception($"Projektart 'P'/'R' nicht gesetzt für Beleg {beleg.BelegNummer}");
        }
    }
}
