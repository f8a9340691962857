/*
 * Copies a document record (Beleg) into the archive database and later keeps that archive entry in
 * step with the record. MoveToKwpArchivDb writes a header, a file entry, a file revision and a
 * data blob inside one transaction, linking each to the previous record's ID, and marks the record
 * as archived only after the commit. HandlePossibleArchivUpdate finds the header again through the
 * record's GUID stored in Benutzerfeld3 and rewrites only the fields that differ. All helpers read
 * the static _kwpArchiv, so they only work while one of the two public methods has set and
 * connected it.
 */
using Autofac;
using EinkaufsMonitor.BL.Data.KWP.Data;
using EinkaufsMonitor.BL.Data.KWP.Types;
using EinkaufsMonitor.BL.Data.KWP.Workflow;
using EinkaufsMonitor.BL.Data.Types.HT;
using EinkaufsMonitor.ViewModels.Data;
using SolmeRo.Common.Interfaces;
using Serilog;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace EinkaufsMonitor.BL.Data.KWP.Workflow;

public static class KwpArchivDb
{
    /// <summary>
    /// Archive connection shared by all methods. Each public method sets it from the data service
    /// at its start, and the private helpers use it for their queries and for the active archive
    /// ID.
    /// </summary>
    private static KwpDataAccessArchiv _kwpArchiv;

    /// <summary>
    /// Bei manuell gestarteten Workflow-Anweisungen (z.B. "Bearbeitung durch") kann mit dieser Methode der Beleg im Archiv aktualisiert werden, sofern dieser dort bereits vorhanden ist.
    /// </summary>
    /// <param name="kwpDataService"></param>
    /// <param name="belegIn"></param>
    public static void HandlePossibleArchivUpdate(IKwpDataService kwpDataService, Beleg belegIn)
    {
        BelegData beleg = new BelegData(belegIn);
        // Records that MoveToKwpArchivDb never archived are left alone. Returning here, before the
        // try block, also skips the Disconnect in finally for a connection that was never opened.
        if (beleg.GetKwpArchivEintragErfolgt() != true)
        {
            return;
        }

        try
        {
            _kwpArchiv = kwpDataService.Archiv;
            _kwpArchiv.Connect();
            // The "D" format (hyphenated, no braces) must match how GetArchivHeader writes
            // Benutzerfeld3, otherwise the lookup finds nothing.
            string belegIdString = beleg.ID.ToString("D");
            //Vorhandenes ArchivHeader holen
            ArchivHeader ah = _kwpArchiv.ArchivHeaderAccess.GetItemsWhere(a => a.Benutzerfeld3 == belegIdString)
                .FirstOrDefault();
            // A flagged record with no matching header is not archived again. The finally block
            // still disconnects.
            if (ah == null)
            {
                return;
            }

            // Records whether any field changed, so that an unchanged header is never saved.
            bool modified = false;
            //1.Projektnummer
            if (ah.HVorgangsNr != beleg.ProjektNummer)
            {
                Log.Information($"ArchivHeader für Beleg {beleg.BelegNummer}/{beleg.LieferantAdressKuerzel} wird aktualisiert. ProjektNr vorher:{ah.HVorgangsNr} neu:{beleg.ProjektNummer}");
                ah.HVorgangsNr = maxLength(beleg.ProjektNummer, 80);
                modified = true;
            }

            //2. Betreff
            string newBetreff = (beleg.BelegArt == "LS" || beleg.BelegArt == "LF")
                ? maxLength($"Lieferschein vom {beleg.BelegDatum:dd.MM.yyyy} Beleg-Nr {beleg.BelegNummer}", 255)
                : maxLength($"Eingangsrechnung vom {beleg.BelegDatum:dd.MM.yyyy} Rech.-Nr {beleg.BelegNummer}", 255);
            // The subject is rebuilt with the same delivery-note or invoice rule that
            // GetArchivHeader uses, so a changed BelegArt, date or number refreshes it. For
            // example, BelegArt "LF" gives a subject starting "Lieferschein vom".
            if (ah.Betreff != newBetreff)
            {
                ah.Betreff = newBetreff;
                modified = true;
            }

            //3. Bemerkung
            string newBemerkung = maxLength(beleg.KundenauftragsText ?? "", 255);
            if (ah.Bemerkung != newBemerkung)
            {
                ah.Bemerkung = newBemerkung;
                modified = true;
            }

            //4.Liferantkürzel
            if (ah.HAdrNrGes1 != beleg.LieferantAdressKuerzel)
            {
                ah.HAdrNrGes1 = maxLength(beleg.LieferantAdressKuerzel, 24);
                modified = true;
            }

            //5.Kundenname1
            if (ah.Benutzerfeld1 != beleg.KundenName1)
            {
                ah.Benutzerfeld1 = maxLength(beleg.KundenName1, 255);
                modified = true;
            }

            //6. Lieferadresse Name1
            if (ah.Benutzerfeld2 != beleg.LieferAdresseName1)
            {
                ah.Benutzerfeld2 = maxLength(beleg.LieferAdresseName1, 255);
                modified = true;
            }

            //7.Sachbearbeiter
            if (ah.GeaendertVon != beleg.KwpSachbearbeiter)
            {
                ah.GeaendertVon = beleg.KwpSachbearbeiter;
                modified = true;
            }

            // ErstelltVon is overwritten as well, so after an update both user fields name the
            // current clerk.
            if (ah.ErstelltVon != beleg.KwpSachbearbeiter)
            {
                ah.ErstelltVon = beleg.KwpSachbearbeiter;
                modified = true;
            }

            if (modified)
            {
                _kwpArchiv.ArchivHeaderAccess.Save(ah);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "HandlePossibleArchivUpdate Fehler");
            // Logged and rethrown, so the caller still sees the failure. The finally block
            // disconnects in either case.
            throw;
        }
        finally
        {
            _kwpArchiv.Disconnect();
        }
    }

    public static void MoveToKwpArchivDb(IKwpDataService kwpDataService, Beleg beleg, string erNr)
    {
        try
        {
            // The flag is cleared first so that a failure anywhere below leaves the record marked
            // as not archived. It becomes true only after the commit.
            beleg.SetKwpArchivEintragErfolgt(false);
            _kwpArchiv = kwpDataService.Archiv;
            _kwpArchiv.Connect();
            _kwpArchiv.BeginTransaction();
            // The blob store has its own connection, which finally closes before the main one.
            _kwpArchiv.ConnectArchivDateiBlob();
            ArchivHeader aHeader = GetArchivHeader(new BelegData(beleg), erNr);
            // Each record is saved before the next is built, because the next one takes the saved
            // record's ID as its foreign key: header, then files, then revision, then blob.
            _kwpArchiv.ArchivHeaderAccess.Save(aHeader);
            ArchivFiles aFiles = new ArchivFiles();
            aFiles.fkArchivHeader = aHeader.ID;
            aFiles.NurLink = false;
            _kwpArchiv.ArchivFilesAccess.Save(aFiles);
            ArchivFilesRevision aRevision = GetArchivFilesRevision(beleg, aFiles);
             _kwpArchiv.ArchivFilesRevisionAccess.Save(aRevision);
            ArchivDateiBlob aBlob = GetArchivDateiBlob(beleg, aRevision);
            _kwpArchiv.ArchivDateiBlobAccess.Save(aBlob);
            _kwpArchiv.CommitTransaction();
            beleg.SetKwpArchivEintragErfolgt(true);
        }
        catch (Exception e)
        {
            // Rolls back all inserts together. A failure such as a missing delivery-note setting
            // in GetArchivHeader therefore leaves no partial archive entry.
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
    /// Returns the DateiLfdNr of the one revision the ordered query returns, plus one. For example,
    /// 57 becomes 58. With no revisions, or a null DateiLfdNr, it returns 1.
    /// </summary>
    private static int GetArchivFilesRevisionDateiLfdNr()
    {
        ArchivFilesRevision afr = _kwpArchiv.ArchivFilesRevisionAccess.GetItemsWhereOrderByTake(ah => true, ah => ah.DateiLfdNr, 1, true).FirstOrDefault();
        int res = 1;
        if (afr is not null)
        {
            if (afr.DateiLfdNr != null)
            {
                res = ((int)afr.DateiLfdNr) + 1;
            }
        }

        return res;
    }

    /// <summary>
    /// Fills the header as an invoice first. When BelegArt is "LS" or "LF", it then replaces the
    /// subject, document type, structure and reference fields.
    /// </summary>
    private static ArchivHeader GetArchivHeader(BelegData beleg, string erNr)
    {
        ArchivHeader ah = new ArchivHeader();
        ah.Betreff = maxLength($"Eingangsrechnung vom {beleg.BelegDatum:dd.MM.yyyy} Rech.-Nr {beleg.BelegNummer}", 255);
        ah.Bemerkung = maxLength(beleg.KundenauftragsText ?? "", 255);
        ah.DokumentTyp = "Eingangsrechnung";
        ah.StrukturFix = -135;
        ah.HBezugsArt1 = -135;
        if (!string.IsNullOrEmpty(erNr))
        {
            ah.HBezugsNr1 = erNr;
        }

        // The second reference type stays -1 unless an order number exists; in that case -180 is
        // stored together with the number.
        ah.HBezugsArt2 = -1;
        if (!string.IsNullOrEmpty(beleg.BestellNummer))
        {
            ah.HBezugsArt2 = -180;
            ah.HBezugsNr2 = beleg.BestellNummer;
        }

        // A project type of "R" maps to 0; any other value, including null, maps to 1.
        int projektTyp = beleg.GetKwpProjektTyp() == "R" ? 0 : 1;
        ah.HVorgangsArt = projektTyp;
        ah.HVorgangsNr = maxLength(beleg.ProjektNummer, 80);
        ah.HAdrNrGes1 = maxLength(beleg.LieferantAdressKuerzel, 24);
        string lieferantRa = string.Empty;
        // The supplier's billing address is the first address addition named "rechadr". If the
        // list is null or has no such entry, HAdrNrGes2 gets an empty string.
        Adresszusatz adressZ = beleg.LieferantAdresseZusatzJson?.FirstOrDefault(l => l.Bezeichnung == "rechadr");
        if (adressZ != null)
        {
            lieferantRa = adressZ.Inhalt;
        }

        ah.HAdrNrGes2 = maxLength(lieferantRa, 24);
        ah.Benutzerfeld1 = maxLength(beleg.KundenName1, 255);
        ah.Benutzerfeld2 = maxLength(beleg.LieferAdresseName1, 255);
        ah.Benutzerfeld3 = maxLength(beleg.ID.ToString("D"), 255); //GUID des Belegs für Rückverfolgung in der Beleg-Datenbank
        ah.Privat = false;
        ah.ManuellArchiviert = false;
        ah.Geloescht = false;
        // An empty clerk name falls back to "ADMIN" for both the creator and the editor.
        string user = string.IsNullOrEmpty(beleg.KwpSachbearbeiter) ? "ADMIN" : beleg.KwpSachbearbeiter;
        ah.GeaendertVon = user;
        ah.ErstelltVon = user;
        ah.GeaendertAm = DateTime.Now;
        ah.ErstelltAm = DateTime.Now;
        long archiveHeaderSyncId = GetArchivHeaderNewChildOfflineSyncId();
        ah.Child_Offline_Sync_Id = archiveHeaderSyncId;
        ah.Indiziert = false;
        ah.HVorgangsArtWartung = 2;
        ah.HBezugsArtWartung1 = 2;
        ah.HBezugsArtWartung2 = 2;
        int kreditorenLieferscheinStrukturFixId = 0;
        if (beleg.BelegArt == "LS" || beleg.BelegArt == "LF") //wenn kein Lieferschein, dann Rechnung
        {
            // For delivery notes the structure ID comes from the settings. If the container
            // resolves no settings service, the ID stays 0. An empty or non-integer value throws,
            // which in MoveToKwpArchivDb rolls back the whole transaction.
            ISettingsService settingsService = global::SolmeRo.Common.AppCommon.Container.Resolve<ISettingsService>();
            if (settingsService is not null)
            {
                string lsStrukturIdStr = settingsService.GetValue(Settings.KwpKeys.LieferscheinArchivIDBez, "");
                if (string.IsNullOrEmpty(lsStrukturIdStr))
                {
                    string error = $"ArchivID für Lieferschein in den Settings nicht gesetzt!";
                    Log.Error(error);
                    throw new Exception(error);
                }

                if (int.TryParse(lsStrukturIdStr, out int ls))
                {
                    kreditorenLieferscheinStrukturFixId = ls;
                }
                else
                {
                    string error = $"ArchivID für Lieferschein in den Settings ungültig! {lsStrukturIdStr}";
                    Log.Error(error);
                    throw new Exception(error);
                }
            }


            ah.Betreff = maxLength(
                $"Lieferschein vom {beleg.BelegDatum:dd.MM.yyyy} Beleg-Nr {beleg.BelegNummer}", 255);
            ah.DokumentTyp = "Kreditoren-Lieferschein";
            ah.StrukturFix = kreditorenLieferscheinStrukturFixId;
            ah.HBezugsArt1 = kreditorenLieferscheinStrukturFixId;
            ah.HBezugsNr1 = null; //Lieferscheinnummer gibt es nicht im EM.
            ah.HBezugsArt2 = -1;
            ah.HBezugsNr2 = null;
            if (!string.IsNullOrEmpty(beleg.BestellNummer))
            {
                ah.HBezugsArt2 = -180;
                ah.HBezugsNr2 = beleg.BestellNummer;
            }
        }

        return ah;
    }

    /// <summary>
    /// Returns one more than the Child_Offline_Sync_Id of the header the ordered query returns, or
    /// 1 when there are no headers. For example, 1200 gives 1201.
    /// </summary>
    private static long GetArchivHeaderNewChildOfflineSyncId()
    {
        ArchivHeader ah = _kwpArchiv.ArchivHeaderAccess.GetItemsWhereOrderByTake(ab => true, ab => ab.Child_Offline_Sync_Id, 1, true).FirstOrDefault();
        if (ah is null)
        {
            return 1;
        }
        else
        {
            return ah.Child_Offline_Sync_Id + 1;
        }
    }

    /// <summary>
    /// Every revision built here is revision 0, has the extension "pdf", is created by "ADMIN", and
    /// points to its file entry and to the connection's active archive.
    /// </summary>
    private static ArchivFilesRevision GetArchivFilesRevision(Beleg beleg, ArchivFiles archivFiles)
    {
        ArchivFilesRevision afr = new ArchivFilesRevision()
        {
            fkArchivFiles = archivFiles.ID,
            fkArchive = _kwpArchiv.ActiveArchivId,
            Revision = 0,
            Dateiname = maxLength(beleg.DateiNameOriginal, 255)
        };
        int dateiLfdNr = GetArchivFilesRevisionDateiLfdNr();
        afr.DateiLfdNr = dateiLfdNr;
        afr.Dateiendung = "pdf";
        afr.ZipLocked = false;
        afr.Alt = false;
        afr.ErstelltVon = "ADMIN";
        afr.ErstelltAm = DateTime.Now;
        afr.IsUploaded = false;
        return afr;
    }

    private static ArchivDateiBlob GetArchivDateiBlob(Beleg beleg, ArchivFilesRevision archivFilesRevision)
    {
        ArchivDateiBlob adb = new ArchivDateiBlob();
        adb.fkArchivFilesRevision = archivFilesRevision.ID;
        adb.fkArchive = _kwpArchiv.ActiveArchivId;
        // The file bytes are stored as they are, and the MD5 below is computed over exactly these
        // bytes.
        adb.Datei = beleg.Datei.DateiDaten;
        adb.DateiGuid = Guid.NewGuid();
        adb.ErstelltVon = "ADMIN";
        adb.ErstelltAm = DateTime.Now;
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(adb.Datei);
            // BitConverter writes the 16-byte hash as two hex digits per byte, separated by
            // hyphens. Removing the hyphens leaves 32 characters, so the length limit cuts
            // nothing.
            adb.CheckHash = maxLength(BitConverter.ToString(hash).Replace("-", ""), 32);
            adb.ServerTime = DateTime.Now;

            return adb;
        }
    }

    /// <summary>
    /// Kann auch null übergeben bekommen. Dann wird null bzw. leerer string "" kommen.
    /// </summary>
    /// <param name="text"></param>
    /// <param name="length"></param>
    /// <returns></returns>
    private static string maxLength(string text, int length)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        // Longer text is cut to its first length characters. For example, 300 characters with
        // length 255 keep characters 0 to 254.
        if (text.Length <= length)
        {
            return text;
        }
        return text.Substring(0, length);
    }
}
