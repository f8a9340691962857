/*
 * Writes incoming documents into the KWP archive database and keeps those archive rows in step
 * with later changes to the document. MoveToKwpArchivDb opens a connection and a transaction, then
 * builds and saves four rows in order: a header, a files row, a file revision and a blob holding
 * the PDF bytes. Each row references the ID of the one saved before it. After the commit it marks
 * the document as archived. HandlePossibleArchivUpdate runs only for documents carrying that mark,
 * finds their header through the document GUID stored in Benutzerfeld3 and rewrites the header
 * fields that differ. Both public methods put the archive access object into a static field that
 * the private helpers read, so the helpers work only inside one of those calls.
 */
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.Types.HT;
using SolmeRo.CommonBL.Services;

using Serilog;

using s2industries.ZUGFeRD;


namespace EinkaufsMonitorBL.Data.KWP.Workflow
{
    public static class KwpArchivDb
    {
        /// <summary>
        /// Set only by MoveToKwpArchivDb. GetArchivHeader reads it to resolve the delivery note
        /// archive ID; while it is null that lookup is skipped and the ID stays 0.
        /// </summary>
        private static ISettingsService? _settingsService;
        /// <summary>
        /// Archive access shared by every method here. Each public method reassigns it from the
        /// passed service before connecting, and the helpers use whatever was assigned last.
        /// </summary>
        private static KwpDataAccessArchiv _kwpArchiv = null!;

        /// <summary>
        /// Brings an existing archive header in line with the current document data. It returns
        /// without connecting when the archived flag is null or false, which is the flag's state
        /// until MoveToKwpArchivDb has committed. If no matching header is found, nothing is
        /// written.
        /// </summary>
        public static void HandlePossibleArchivUpdate(IKwpDataService kwpDataService, Beleg belegIn)
        {
            BelegData belegNew = new BelegData(belegIn);
            bool? kwpArchivEintragErfolgt = belegNew.GetKwpArchivEintragErfolgt();
            if (kwpArchivEintragErfolgt == null || kwpArchivEintragErfolgt.Value == false) return;

            try
            {
                _kwpArchiv = kwpDataService.Archiv;
                _kwpArchiv.Connect();

                // The "D" format gives the hyphenated 36-character GUID, the same form
                // GetArchivHeader writes into Benutzerfeld3, so this lookup matches the header
                // created at archiving.
                string belegIdString = belegNew.ID.ToString("D");
                // Durchsuche nach "Benutzerfeld3" für die ArchivHeader Beleg-ID aus den neuen Belegdaten
                var header = _kwpArchiv.ArchivHeaderAccess.GetItemsWhere(ah => ah.Benutzerfeld3 == belegIdString)
                    .FirstOrDefault();

                // ======= DANN UPDATE Archiv (sobald Archiv-Eintrag gesetzt und Archiv-Beleg gefunden aktualisieren

                if (header != null)
                {
                    // Tracks whether any field differs, so the header is saved at most once and
                    // not at all when nothing changed.
                    bool changed = false;
                    // 22.08.2025: der alte Eintrag für die neue EF Projektnummer ist nicht mehr gültig, muss aktualisiert werden
                    // 22.08.2025: Ökon lässt nur 80 Zeichen zu.

                    if (header.HVorgangsNr != belegNew.ProjektNummer)
                    {
                        Log.Information(
                            $"ArchivHeader für Beleg {belegNew.BelegNummer}/{belegNew.LieferantAdressKuerzel} wird aktualisiert. ProjektNr vorher:{header.HVorgangsNr} neu:{belegNew.ProjektNummer}");
                        // Problem ökon nur 80 Zeichen!
                        header.HVorgangsNr = maxLength(belegNew.ProjektNummer, 80);
                        changed = true;
                    }

                    // Mirrors the reference logic of GetArchivHeader. With order number "4711" the
                    // pair becomes -180 and "4711"; with an empty or null order number it becomes
                    // -1 and null, which clears any earlier order reference.
                    var bestBez = !string.IsNullOrEmpty(belegNew.BestellNummer);
                    var belegArt = bestBez ? -180 : -1; // AV-Bestellung : AV-Unbekannt
                    var hbezNr2 = bestBez ? belegNew.BestellNummer : null;

                    if (header.HBezugsArt2 != belegArt ||
                        header.HBezugsNr2 != hbezNr2)
                    {
                        Log.Information(
                            $"ArchivHeader für Beleg {belegNew.BelegNummer}/{belegNew.LieferantAdressKuerzel} wird aktualisiert. BestellNr vorher:{header.HBezugsNr2} neu:{hbezNr2}");
                        header.HBezugsArt2 = belegArt;
                        header.HBezugsNr2 = hbezNr2;
                        changed = true;
                    }

                    // der kurze Betreff, falls alte Suche noch verwendet wird
                    var betreff = (belegNew.BelegArt == "LS" || belegNew.BelegArt == "LF")
                        ? maxLength($"Lieferschein vom {belegNew.BelegDatum:dd.MM.yyyy} Beleg-Nr {belegNew.BelegNummer}", 255)
                        : maxLength($"Eingangsrechnung vom {belegNew.BelegDatum:dd.MM.yyyy} Rech.-Nr {belegNew.BelegNummer}", 255);
                    // The subject is built from the same texts and 255-character limit as at
                    // creation, so an unchanged document produces an identical subject and causes
                    // no save.
                    if (header.Betreff != betreff)
                    {
                        header.Betreff = betreff;
                        changed = true;
                    }

                    // der lange Bemerkungsbereich
                    var bemerkung = maxLength((belegNew.KundenauftragsText ?? ""), 255);
                    // A null KundenauftragsText becomes an empty string here as at creation, so it
                    // compares equal to the stored empty remark.
                    if (header.Bemerkung != bemerkung)
                    {
                        header.Bemerkung = bemerkung;
                        changed = true;
                    }

                    if (header.HAdrNrGes1 != belegNew.LieferantAdressKuerzel)
                    {
                        header.HAdrNrGes1 = maxLength(belegNew.LieferantAdressKuerzel, 24);
                        changed = true;
                    }

                    if (header.Benutzerfeld1 != belegNew.KundenName1)
                    {
                        header.Benutzerfeld1 = maxLength(belegNew.KundenName1, 255);
                        changed = true;
                    }

                    if (header.Benutzerfeld2 != belegNew.LieferAdresseName1)
                    {
                        header.Benutzerfeld2 = maxLength(belegNew.LieferAdresseName1, 255);
                        changed = true;
                    }

                    // Unlike creation, the update writes KwpSachbearbeiter as it is, without the
                    // "ADMIN" fallback for an empty value, into both the changed-by and created-by
                    // fields.
                    if (header.GeaendertVon != belegNew.KwpSachbearbeiter)
                    {
                        header.GeaendertVon = belegNew.KwpSachbearbeiter;
                        changed = true;
                    }

                    if (header.ErstelltVon != belegNew.KwpSachbearbeiter)
                    {
                        header.ErstelltVon = belegNew.KwpSachbearbeiter;
                        changed = true;
                    }

                    // This is the only write in this method, and it runs on the connection opened
                    // above without a transaction.
                    if (changed)
                    {
                        _kwpArchiv.ArchivHeaderAccess.Save(header);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs and rethrows so the caller still sees the failure; the finally block
                // disconnects in either case.
                Log.Error(ex, $"HandlePossibleArchivUpdate Fehler");
                throw;
            }
            finally
            {
                _kwpArchiv.Disconnect();
            }
        }


        /// <summary>
        /// Archiviert die Beleg-Datei und die Beleg-Datenbank-Daten im KWP-Archiv. 
        /// Erstellt für den Beleg ein ArchivHeader, ArchivFiles, ArchivFilesRevision, ArchivDateiBlob
        /// Fügt das Pdf im ArchivFilesRevision als ArchivDateiBlob hinzu.
        /// </summary>
        /// Berechnet mittels MD5 den Hashcode des Pdf-Dateiinhalt
        public static void MoveToKwpArchivDb(IKwpDataService kwpDataService, ISettingsService settingsService, Beleg beleg, string erNr)
        {
            try
            {
                // Resetting the flag first means any exception before the commit leaves the
                // document marked as not archived, so HandlePossibleArchivUpdate will skip it.
                beleg.SetKwpArchivEintragErfolgt(false); 

                _settingsService = settingsService;
                _kwpArchiv = kwpDataService.Archiv; 
                
                _kwpArchiv.Connect();
                _kwpArchiv.BeginTransaction();
                // The blob connection is opened separately from the main one and is closed next to
                // it in the finally block.
                _kwpArchiv.ConnectArchivDateiBlob();

                // The header is built from the document wrapped in BelegData, while the revision
                // and blob helpers take the raw Beleg for its file name and bytes.
                var eintragArchivHeader = GetArchivHeader(new BelegData(beleg), erNr);
                // ... und archivieren
                _kwpArchiv.ArchivHeaderAccess.Save(eintragArchivHeader);

                var eintragArchivFiles = new ArchivFiles();
                // The header ID is read after its Save, and each following row takes its foreign
                // key from the row saved just before it, so these saves must stay in this order.
                eintragArchivFiles.fkArchivHeader = eintragArchivHeader.ID;
                eintragArchivFiles.NurLink = false;
                _kwpArchiv.ArchivFilesAccess.Save(eintragArchivFiles);

                var eintragArchivFilesRevision = GetArchivFilesRevision(beleg, eintragArchivFiles);
                _kwpArchiv.ArchivFilesRevisionAccess.Save(eintragArchivFilesRevision);

                var eintragArchivDateiBlob = GetArchivDateiBlob(beleg, eintragArchivFilesRevision);
                _kwpArchiv.ArchivDateiBlobAccess.Save(eintragArchivDateiBlob);

                // Only after the commit is the flag set to true; until then all four rows can
                // still be rolled back together.
                _kwpArchiv.CommitTransaction();

                beleg.SetKwpArchivEintragErfolgt(true); 
            }
            catch (Exception e)
            {
                // Rolls back so no partial set of rows remains, then rethrows so the caller sees
                // the error.
                _kwpArchiv.RollbackTransaction();
                Log.Error(e, "MoveToKwpArchivDb Fehler");
                throw;
            }
            finally
            {
                _kwpArchiv.DisconnectArchivDateiBlob();
                _kwpArchiv.Disconnect();
            }
        }
        
        /// <summary>
        /// Computes the next running file number across all revisions by taking the single top row
        /// by DateiLfdNr and adding 1, so 41 gives 42. An empty table, or a null number on that
        /// row, gives 1.
        /// </summary>
        private static int GetArchivFilesRevisionDateiLfdNr()
        {
            var archivFilesRevisionLast =
                _kwpArchiv.ArchivFilesRevisionAccess.GetItemsWhereOrderByTake(ah => true,
                    ah => ah.DateiLfdNr, 1, true).FirstOrDefault();

            int dateiLfdNr = 1;

            if (archivFilesRevisionLast != null)
            {
                if (archivFilesRevisionLast.DateiLfdNr.HasValue)
                {
                    dateiLfdNr = archivFilesRevisionLast.DateiLfdNr.Value + 1;
                }
            }

            return dateiLfdNr;
        }

        /// <summary>
        /// Builds a new header as an incoming invoice. For document types "LS" or "LF" it then
        /// overwrites the subject, document type and both references with delivery note values. It
        /// throws if the delivery note archive ID setting is empty or not an integer, which aborts
        /// MoveToKwpArchivDb and rolls it back.
        /// </summary>
        private static ArchivHeader GetArchivHeader(BelegData beleg, string erNr)
        {
            var eintragArchivHeader = new ArchivHeader();

            // Neuer Eintrag ArchivHeader --------------------------

            eintragArchivHeader.Betreff = maxLength($"Eingangsrechnung vom {beleg.BelegDatum:dd.MM.yyyy} Rech.-Nr {beleg.BelegNummer}", 255);
            eintragArchivHeader.Bemerkung = maxLength((beleg.KundenauftragsText ?? ""), 255);

            eintragArchivHeader.DokumentTyp = "Eingangsrechnung";
            eintragArchivHeader.StrukturFix = -135;
            eintragArchivHeader.HBezugsArt1 = -135;
            // Without an ER number, HBezugsNr1 stays unset while HBezugsArt1 is still -135.
            if (!string.IsNullOrEmpty(erNr)) // ER-Nr angelegt....
            {
                eintragArchivHeader.HBezugsNr1 = erNr;
            }
            
            eintragArchivHeader.HBezugsArt2 = -1; // AV-Unbekannt
            if (!string.IsNullOrEmpty(beleg.BestellNummer))
            {
                eintragArchivHeader.HBezugsArt2 = -180; // 'AV-Bestellung';
                eintragArchivHeader.HBezugsNr2 = beleg.BestellNummer;
            }

            int vorgangsArt = beleg.GetKwpProjektTyp() == "P" ? 1 : 0; // 0-AVA 1-AVK
            eintragArchivHeader.HVorgangsArt = vorgangsArt;
            eintragArchivHeader.HVorgangsNr = maxLength(beleg.ProjektNummer, 80);

            eintragArchivHeader.HAdrNrGes1 = maxLength(beleg.LieferantAdressKuerzel, 24);

            // Aus dem Adresszusatzeintrag den Reiter als SuchID holen ...
            // #rechadr --> Adr-Zusatzkategorien p17 im Ökon Buch
            string hadrNr2 = string.Empty;
            // Takes the first additional address entry named "rechadr". A missing list or entry
            // leaves an empty string, which maxLength returns unchanged.
            var l = beleg.LieferantAdresseZusatzJson?.FirstOrDefault(l => l.Bezeichnung == "rechadr");
            if (l != null)
            {
                hadrNr2 = l.Inhalt;
            }

            eintragArchivHeader.HAdrNrGes2 = maxLength(hadrNr2, 24);

            eintragArchivHeader.Benutzerfeld1 = maxLength(beleg.KundenName1, 255);
            eintragArchivHeader.Benutzerfeld2 = maxLength(beleg.LieferAdresseName1, 255);
            // Stores the document GUID that HandlePossibleArchivUpdate later searches for to find
            // this header.
            eintragArchivHeader.Benutzerfeld3 = maxLength(beleg.ID.ToString("D"), 255);

            eintragArchivHeader.Privat = false;
            eintragArchivHeader.ManuellArchiviert = false;
            eintragArchivHeader.Geloescht = false;

            // An empty or null clerk falls back to "ADMIN" for both author fields.
            var sachbearbeiter = string.IsNullOrEmpty(beleg.KwpSachbearbeiter) ? "ADMIN" : beleg.KwpSachbearbeiter;
            eintragArchivHeader.GeaendertVon = sachbearbeiter;
            eintragArchivHeader.ErstelltVon = sachbearbeiter;

            eintragArchivHeader.GeaendertAm = DateTime.Now;
            eintragArchivHeader.ErstelltAm = DateTime.Now;

            // Like the file number, the sync ID continues from the current top value in the table.
            long newChildOfflineSyncId = GetArchivHeaderNewChildOfflineSyncId();
            eintragArchivHeader.Child_Offline_Sync_Id = newChildOfflineSyncId;
            eintragArchivHeader.Indiziert = false;

            eintragArchivHeader.HVorgangsArtWartung = (int)enumKAAuftragsart.Lieferant;
            eintragArchivHeader.HBezugsArtWartung1 = (int)enumKAAuftragsart.Lieferant;
            eintragArchivHeader.HBezugsArtWartung2 = (int)enumKAAuftragsart.Lieferant;

            // Lieferscheine anders behandeln ----------------
            int idArt = 0;
            if (beleg.BelegArt == "LS" || beleg.BelegArt == "LF")
            {
                if (_settingsService != null)
                {
                    // A setting of "42" sets StrukturFix and HBezugsArt1 to 42, while a
                    // non-numeric value such as "abc" throws with that value in the message.
                    var idString = _settingsService.GetValue(KwpKeys.LieferscheinArchivIDBez, "");
                    if (string.IsNullOrEmpty(idString))
                    {
                        const string meldung = "ArchivID für Lieferschein in den Settings nicht gesetzt!";
                        Log.Error(meldung);
                        throw new Exception(meldung);
                    }
                    
                    if (int.TryParse(idString, out int idBez))
                    {
                        idArt = idBez; 
                    }
                    else
                    {
                        var meldung = "ArchivID für Lieferschein in den Settings ungültig! " + idString ;
                        Log.Error(meldung);
                        throw new Exception(meldung);
                    }
                } 

                eintragArchivHeader.Betreff =
                    maxLength($"Lieferschein vom {beleg.BelegDatum:dd.MM.yyyy} Beleg-Nr {beleg.BelegNummer}", 255);
                eintragArchivHeader.DokumentTyp = "Kreditoren-Lieferschein";
                eintragArchivHeader.StrukturFix = idArt;
                eintragArchivHeader.HBezugsArt1 = idArt;
                // Delivery notes drop the ER number reference even when one was passed in.
                eintragArchivHeader.HBezugsNr1 = null;
                eintragArchivHeader.HBezugsArt2 = -1; // AV-Unbekannt
                eintragArchivHeader.HBezugsNr2 = null;

                if (!string.IsNullOrEmpty(beleg.BestellNummer))
                {
                    eintragArchivHeader.HBezugsArt2 = -180; // 'AV-Bestellung';
                    eintragArchivHeader.HBezugsNr2 = beleg.BestellNummer;
                }
            }

            return eintragArchivHeader;
        }

        /// <summary>
        /// Returns 1 for an empty table, otherwise the top Child_Offline_Sync_Id plus 1, so 1000
        /// gives 1001.
        /// </summary>
        private static long GetArchivHeaderNewChildOfflineSyncId()
        {
            var archivHeaderLast =
                _kwpArchiv.ArchivHeaderAccess.GetItemsWhereOrderByTake(ah => true,
                    ah => ah.Child_Offline_Sync_Id, 1, true).FirstOrDefault();

            if (archivHeaderLast == null) return 1;

            return archivHeaderLast.Child_Offline_Sync_Id + 1;
        }

        private static ArchivFilesRevision GetArchivFilesRevision(Beleg beleg, ArchivFiles archivFiles)
        {
            // Links to the files row just saved and to the archive currently active on the access
            // object. Every new file starts at revision 0.
            var eintragArchivFilesRevision = new ArchivFilesRevision
            {
                fkArchivFiles = archivFiles.ID,
                fkArchive = _kwpArchiv.ActiveArchivId,
                Revision = 0,
                Dateiname = maxLength(beleg.DateiNameOriginal, 255)
            };

            int dateiLfdNr = GetArchivFilesRevisionDateiLfdNr();

            eintragArchivFilesRevision.DateiLfdNr = dateiLfdNr;
            // The extension is fixed to "pdf" whatever the original file name says.
            eintragArchivFilesRevision.Dateiendung = "pdf";

            eintragArchivFilesRevision.ZipLocked = false;
            eintragArchivFilesRevision.Alt = false;

            eintragArchivFilesRevision.ErstelltVon = "ADMIN";
            eintragArchivFilesRevision.ErstelltAm = DateTime.Now;
            eintragArchivFilesRevision.IsUploaded = false;

            return eintragArchivFilesRevision;
        }

        private static ArchivDateiBlob GetArchivDateiBlob(Beleg beleg, ArchivFilesRevision archivFilesRevision)
        {
            var eintragArchivDateiBlob = new ArchivDateiBlob();

            eintragArchivDateiBlob.fkArchivFilesRevision = archivFilesRevision.ID;
            eintragArchivDateiBlob.fkArchive = _kwpArchiv.ActiveArchivId;
            // Stores the document's bytes as they are; the MD5 below is computed over this same
            // array.
            eintragArchivDateiBlob.Datei = beleg.Datei.DateiDaten;
            eintragArchivDateiBlob.DateiGuid = Guid.NewGuid();

            eintragArchivDateiBlob.ErstelltVon = "ADMIN";
            eintragArchivDateiBlob.ErstelltAm = DateTime.Now;

            using var md5 = System.Security.Cryptography.MD5.Create();
            // Compute the hash of the fileStream.
            var hashValue = md5.ComputeHash(eintragArchivDateiBlob.Datei);

            // MD5 yields 16 bytes, which BitConverter prints as 47 characters with dashes.
            // Removing the dashes leaves 32 uppercase hex digits, so the 32-character limit never
            // cuts the hash.
            eintragArchivDateiBlob.CheckHash = maxLength(BitConverter.ToString(hashValue).Replace("-", ""), 32);

            eintragArchivDateiBlob.ServerTime = DateTime.Now;

            return eintragArchivDateiBlob;
        }

        /// <summary>
        /// Truncates to at most length characters, so "ABCDEFG" with 4 gives "ABCD". Null or empty
        /// input is returned as is, so null fields stay null.
        /// </summary>
        static string maxLength(string text, int length)
        {
            if (string.IsNullOrEmpty(text)) return text;
            if (text.Length <= length) return text;

            return text.Substring(0, length);
        }
    }
}
