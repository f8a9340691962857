/*
 * Writes the stored PDF of each given receipt to a temp folder, hands the collected paths to
 * e-mail preparation, shows a dialog when there is nothing to send or preparation fails, and
 * deletes the written files in the finally block.
 */
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitorBL.Transfer.EMail;
using SolmeRo.Common.Views;
using SolmeRo.CommonBL.Helper;
using Serilog;

namespace EinkaufsMonitor.Services;

public class BelegVersandService : IBelegVersandService
{
    private readonly IBelegDbService _belegDbService;
    private readonly IEmailPrepareService _emailPrepareService;

    public BelegVersandService(IBelegDbService belegDbService, IEmailPrepareService emailPrepareService)
    {
        _belegDbService = belegDbService;
        _emailPrepareService = emailPrepareService;
    }

    public async Task VersendeAsync(IList<BelegData> belege)
    {
        // Null or empty input returns without a dialog.
        if (belege == null || belege.Count == 0)
            return;

        var pdfPaths = new List<string>();

        try
        {
            // Temporäres Verzeichnis für PDFs erstellen
            var tempDir = Path.Combine(Path.GetTempPath(), "SolmeRo", "EinkaufsMonitor", "EmailExport");
            // Fixed folder shared by all calls; CreateDirectory does nothing when it already
            // exists.
            Directory.CreateDirectory(tempDir);

            // PDFs aus der Datenbank laden und als temp Files speichern
            foreach (var beleg in belege)
            {
                // Datei laden falls noch nicht geladen
                _belegDbService.LoadDatei(beleg);

                // Receipts without file data are logged and skipped, so the mail can carry fewer
                // files than receipts passed in.
                if (beleg.Datei?.DateiDaten == null)
                {
                    Log.Warning("Keine PDF-Daten für Rechnung {BelegNummer}", beleg.BelegNummer);
                    continue;
                }

                // Dateinamen erstellen
                var fileName = $"{beleg.BelegNummer ?? "unbekannt"}.pdf";
                // Slashes are replaced so the receipt number stays one file name inside tempDir;
                // two receipts with the same number write the same file and add the same path
                // twice.
                fileName = fileName.Replace("/", "-").Replace("\\", "-");
                var filePath = Path.Combine(tempDir, fileName);

                // In temp Verzeichnis speichern
                File.WriteAllBytes(filePath, beleg.Datei.DateiDaten);
                pdfPaths.Add(filePath);
            }

            if (pdfPaths.Count == 0)
            {
                await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Hinweis",
                    "Keine PDF-Dateien zum Versenden vorhanden.");
                return;
            }

            // E-Mail vorbereiten mit generischem Betreff/Text
            var result = await _emailPrepareService.PrepareEmailAsync(pdfPaths, null, null);

            if (!result.Success)
            {
                await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler",
                    "E-Mail konnte nicht vorbereitet werden:\n" + result.ErrorMessage);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fehler beim Vorbereiten der E-Mail");
            await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler",
                $"Fehler beim Vorbereiten der E-Mail:\n{ex.Message}");
        }
        finally
        {
            foreach (var filePath in pdfPaths)
            {
                // Runs after preparation has returned; delete errors are swallowed so every path
                // is attempted.
                try { FileEx.Delete(filePath); } catch { }
            }
        }
    }
}
