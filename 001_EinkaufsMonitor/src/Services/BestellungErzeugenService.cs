/*
 * Checks documents before a KWP purchase order is made, creates orders, deliveries and order
 * positions through a new KwpBestellungHelper per call, and reports the outcome in modal dialogs
 * over the main window. Each document whose order or delivery succeeds is changed in memory and
 * then written back with SaveBelegToDB. ErzeugeBestellungen does not repeat the checks of
 * CheckAlleBelegeValid itself. NeuanlageBestellPos is the only member that shows no dialog and
 * returns its result to the caller instead.
 */
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services;
using SolmeRo.Common.Views;
using SolmeRo.CommonBL.Services;

namespace EinkaufsMonitor.Services;

/// <summary>
/// Order creation of the check pages on KwpBestellungHelper, with the checks and messages of the
/// single-document order in BelegDataViewModel.BestellungErzeugen.
/// </summary>
public class BestellungErzeugenService : IBestellungErzeugenService
{
    private readonly IKwpDataService _kwpDataService;
    private readonly ISettingsService _settingsService;
    private readonly IBelegDbService _belegDbService;
    private readonly IUserService _userService;

    public BestellungErzeugenService(IKwpDataService kwpDataService, ISettingsService settingsService, IBelegDbService belegDbService, IUserService userService)
    {
        _kwpDataService = kwpDataService;
        _settingsService = settingsService;
        _belegDbService = belegDbService;
        _userService = userService;
    }

    public async Task<bool> CheckAlleBelegeValid(List<BelegData> belege)
    {
        // A null or empty list is not an error list: it gets its own dialog and returns false
        // before any document is looked at.
        if (belege == null || belege.Count == 0)
        {
            await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Kein Beleg", "Es ist kein Beleg ausgewählt.");
            return false;
        }

        var fehler = new List<string>();
        foreach (var beleg in belege)
        {
            // The else-if chain reports only the first failing check per document, in the order
            // existing order, project, supplier; a document that has an order number and no
            // project is listed only for its order.
            if (!string.IsNullOrEmpty(beleg.BestellNummer))
                fehler.Add($"{beleg.VorgangsNummer}: Für diesen Beleg ist bereits eine Bestellung vorhanden.");
            else if (string.IsNullOrEmpty(beleg.ProjektNummer))
                fehler.Add($"{beleg.VorgangsNummer}: Diesem Beleg ist noch keine Projektnummer zugeordnet.");
            else if (string.IsNullOrEmpty(beleg.LieferantAdressKuerzel))
                fehler.Add($"{beleg.VorgangsNummer}: Diesem Beleg ist noch kein Lieferant zugeordnet.");
        }

        if (fehler.Count == 0)
            return true;

        await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Bestellung nicht möglich", string.Join(Environment.NewLine, fehler));
        return false;
    }

    public async Task ErzeugeBestellungen(List<BelegData> belege, bool bestellungMitLieferung = false)
    {
        var helper = new KwpBestellungHelper(_kwpDataService, _settingsService);
        var angelegt = new List<string>();
        var fehler = new List<string>();

        // A failed document does not stop the loop; later documents are still tried and the
        // failure is only collected for the message.
        foreach (var beleg in belege)
        {
            if (helper.CreateBestellung(beleg, _userService.CurrentUser.Abbreviation, bestellungMitLieferung))
            {
                // The delivery flag is set before the save so that it is stored in the same write
                // as the rest of the document.
                if (bestellungMitLieferung)
                    beleg.KwpLieferungGebucht = true;
                _belegDbService.SaveBelegToDB(beleg);
                angelegt.Add($"{beleg.VorgangsNummer}: Bestellung {beleg.BestellNummer}");
            }
            else
            {
                fehler.Add($"{beleg.VorgangsNummer}: keine Bestellung angelegt");
            }
        }

        // Created entries come first and failures after them, not in input order: for A ok, B
        // failed, C ok the lines read A, C, B, and the title is "Fehler" as soon as one document
        // failed.
        var message = string.Join(Environment.NewLine, angelegt.Concat(fehler));
        if (fehler.Count > 0)
            message += Environment.NewLine + "Bitte Log-Einträge prüfen.";
        await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, fehler.Count == 0 ? "Bestellung angelegt" : "Fehler", message);
    }

    public async Task ErzeugeLieferung(BelegData beleg)
    {
        // Without an order number no helper is built and nothing is saved; the method ends after
        // the message.
        if (string.IsNullOrEmpty(beleg.BestellNummer))
        {
            await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Keine Bestellung", "Diesem Beleg ist keine Bestellnummer zugeordnet.");
            return;
        }

        var helper = new KwpBestellungHelper(_kwpDataService, _settingsService);
        if (helper.CreateLieferungForBestellung(beleg, _userService.CurrentUser.Abbreviation))
        {
            beleg.KwpLieferungGebucht = true;
            _belegDbService.SaveBelegToDB(beleg);
            await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Lieferung angelegt", $"Für die Bestellung {beleg.BestellNummer} wurde die Lieferung angelegt.");
        }
        else
        {
            await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler", $"Für die Bestellung {beleg.BestellNummer} konnte keine Lieferung angelegt werden. Bitte Log-Einträge prüfen.");
        }
    }

    /// <summary>
    /// No dialog here: the caller gets the helper's result and decides what to show.
    /// </summary>
    public BestellPosErgebnis NeuanlageBestellPos(BelegData beleg, BelegPosition position, string mitarb)
    {
        return new KwpBestellungHelper(_kwpDataService, _settingsService).AddBestellPos(beleg, position, mitarb);
    }
}
