/*
 * Shows invoice documents loaded from a database service, filters them in memory and books the
 * selected ones into the KWP site stock through IKwpDataToBstLager. NavigatedTo and RefreshData
 * reload _fullBelegList from StartDatum and then rebuild BelegList through SetFilteredList. Each
 * filter, sort or display-mode change reruns only the filter step on the cached list. Selecting
 * one document loads its file and positions, and writes its PDF to a temp file shown through
 * PdfWebViewSource. BookBstLager books every entry of SelectedBelege after a confirmation and then
 * reloads.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.Types.HT;
using Serilog;

using SolmeRo.CommonBL.Services;
using SolmeRo.Common.Views;
using SolmeRo.Common.ViewModels;
using SolmeRo.CommonBL.Helper;
using EinkaufsMonitorBL.Services;
using System.Threading.Tasks;
using SolmeRo.Common;
using System.IO;

namespace EinkaufsMonitor.ViewModels
{
    [ObservableObject]
    public partial class MaterialbuchungViewModel : ViewModelBase
    {
        private readonly IBelegDbService _belegDbService;
        private readonly ISettingsService _settingsService;
        private readonly IUserService _userService;
        private readonly IKwpDataToBstLager _kwpDataToBstLager;

        [ObservableProperty]
        private List<BelegData> belegList;

        [ObservableProperty]
        private List<BelegData> selectedBelege = new();

        [ObservableProperty]
        private BelegData selectedBeleg;

        [ObservableProperty]
        private List<BelegPosition> positionenList;

        [ObservableProperty]
        private bool isFileViewVisible = true;

        [ObservableProperty]
        private Uri pdfWebViewSource;

        [ObservableProperty]
        private string projektNrFilter;

        [ObservableProperty]
        private string bestellNrFilter;

        [ObservableProperty]
        private string rechnungsNrFilter;

        [ObservableProperty]
        private string abteilungsNrFilter;

        [ObservableProperty]
        private DateTimeOffset startDatum;

        [ObservableProperty]
        private bool sortByLieferant;

        /// <summary>
        /// Unfiltered result of the last GetData. SetFilteredList always starts from this list, so
        /// clearing a filter brings entries back without a database call.
        /// </summary>
        private List<BelegData> _fullBelegList;
        /// <summary>
        /// Stays true until the end of the constructor. Assigning SelectedAnzeigeAuswahl there
        /// fires OnSelectedAnzeigeAuswahlChanged, and without this guard SetFilteredList would read
        /// _fullBelegList while it is still null.
        /// </summary>
        private bool _init = true;

        [ObservableProperty]
        private List<string> anzeigeAuswahl = new List<string>
        {
            anzeigeNichtVerbucht,
            anzeigeVerbucht
        };

        [ObservableProperty]
        private string selectedAnzeigeAuswahl;

        private const string anzeigeVerbucht = "Verbucht";
        private const string anzeigeNichtVerbucht = "Nicht Verbucht";

        public MaterialbuchungViewModel(IBelegDbService belegDbService, ISettingsService settingsService, IUserService userService, IKwpDataToBstLager KwpDataToBstLager)
        {
            PdfWebViewSource = new Uri("about:blank");
            _belegDbService = belegDbService;
            _settingsService = settingsService;
            _userService = userService;
            _kwpDataToBstLager = KwpDataToBstLager;
            // The default window reaches one year back. StartDatum has no change handler here, so
            // a new date only takes effect on the next NavigatedTo or RefreshData.
            StartDatum = DateTime.Now.AddYears(-1);
            // Index 0 is "Nicht Verbucht", so the list starts with unbooked documents only.
            SelectedAnzeigeAuswahl = AnzeigeAuswahl[0];
            // Cleared last, so the property assignments above cannot trigger loading or filtering.
            _init = false;
        }

        public void NavigatedTo()
        {
            GetData();

            SetFilteredList();
        }

        /// <summary>
        /// ResetPDF wird vor dem PrintDocument-Event aufgerufen, damit das Zielsystem die PDF nicht geöffnet hat
        /// </summary>
        public void ResetPDF()
        {
            PdfWebViewSource = new Uri("about:blank");
        }

        [RelayCommand]
        private async Task RefreshData()
        {
            GetData();

            SetFilteredList();
        }
        /// <summary>
        /// Liest die Belege ab dem Startdatum aus der Datenbank und verarbeitet sie zu BelegData-Objekten
        /// </summary>
        private void GetData()
        {
            if (_init) return;

            // Each database record is wrapped in a new BelegData, replacing the whole cache.
            _fullBelegList = _belegDbService.GetBelegeAbStartDatum(StartDatum.DateTime).Select(b =>
            {
                return new BelegData(b);
            }).ToList();
        }
        /// <summary>
        /// Filtert anhand der gesetzten Filterkriterien
        /// </summary>
        private void SetFilteredList()
        {
            if (_init) return;

            var temp = _fullBelegList;
            // Keeps only documents of type "RNG" whose order number is null or empty.
            temp = temp.Where(b => b.BelegArt == "RNG" && string.IsNullOrEmpty(b.BestellNummer)).ToList();
            // Also drops documents without a supplier short code or without a valid KWP project.
            temp = temp.Where(b => !string.IsNullOrEmpty(b.LieferantAdressKuerzel) && b.KwpProjektValid).ToList();

            // Only the two known display values filter by booking state; any other value keeps
            // both booked and unbooked documents.
            if (SelectedAnzeigeAuswahl == anzeigeNichtVerbucht)
                temp = temp.Where(b => !b.KwpBstGebucht).ToList();
            if (SelectedAnzeigeAuswahl == anzeigeVerbucht)
                temp = temp.Where(b => b.KwpBstGebucht).ToList();

            // Case-insensitive substring match, done by lowering both sides. For example, filter
            // "p-01" matches project "P-0123".
            if (!string.IsNullOrEmpty(ProjektNrFilter))
                temp = temp.Where(b => b.ProjektNummer.ToLower().Contains(ProjektNrFilter.ToLower())).ToList();

            if (!string.IsNullOrEmpty(BestellNrFilter))
                temp = temp.Where(b => (b.BestellNummer ?? string.Empty).ToLower().Contains(BestellNrFilter.ToLower())).ToList();

            if (!string.IsNullOrEmpty(RechnungsNrFilter))
                temp = temp.Where(b => b.BelegNummer.ToLower().Contains(RechnungsNrFilter.ToLower())).ToList();

            if (!string.IsNullOrEmpty(AbteilungsNrFilter))
                temp = temp.Where(b => b.KwpAbtNr.ToLower().Contains(AbteilungsNrFilter.ToLower())).ToList();

            // Without this option, the order from the database is kept.
            if (SortByLieferant)
                temp = temp.OrderBy(b => b.LieferantAdressKuerzel).ThenBy(b => b.BelegDatum).ToList();

            // A new list instance is assigned each time, so the property raises its change
            // notification and the bound view refreshes.
            BelegList = temp;
        }
        /// <summary>
        /// Die BelegPositionen des Belegs für die Anzeige setzen
        /// </summary>
        private void ShowPositionenList(BelegData beleg)
        {
            PositionenList = beleg.Positionen;
        }

        private void ClearPositionenList()
        {
            PositionenList = new List<BelegPosition>();
        }
        /// <summary>
        /// Die PDF-Datei einer Eingangsrechnung öffnen und anzeigen. Ohne eine gültige Datei wird die PDF-Anzeige geleert
        /// </summary>
        private void TryShowPdf(BelegData beleg)
        {
            // Es gibt keinen selectedItem
            if (beleg == null)
            {
                // With no selection, the PDF view is reset to an empty page.
                PdfWebViewSource = new Uri("about:blank");
                return;
            }
            try
            {
                Datei datei = beleg.Datei;
                if (datei == null)
                {
                    PdfWebViewSource = new Uri("about:blank");
                    return;
                }

                // Temp files go into a fixed subfolder "EM\MB" of the user temp path, which is
                // created if missing.
                string tempPfad = Path.Combine(Path.GetTempPath(),
                                                    "EM", "MB");
                FileEx.EnsureDirectoryExists(tempPfad);
                // The file name is the document ID in GUID "N" format, so each document maps to
                // exactly one temp file.
                string tempFile = Path.Combine(tempPfad,
                                               beleg.ID.ToString("N"));  // ohne Bindestriche

                // Wenn die Datei schon existiert, nicht mehr anlegen und direkt anzeigen
                if (!File.Exists(tempFile))
                {
                    byte[] fileData = datei.DateiDaten;
                    File.WriteAllBytes(tempFile,
                                       fileData);
                }
                // An absolute path becomes a file URI for the web view.
                PdfWebViewSource = new Uri(tempFile);
            }
            catch (Exception ex)
            {
                // Any failure while writing the file or building the URI is logged, and the view
                // falls back to an empty page instead of throwing.
                Log.Error(ex, $"Fehler beim Anzeigen der PDF-Datei für Rechnung {SelectedBeleg.BelegNummer}");
                PdfWebViewSource = new Uri("about:blank");
            }
        }

        public async Task BookBstLager()
        {
            // "Ja" is passed as the close button. A null or false result means the user cancelled,
            // and nothing is booked.
            var result = await ModalView.ConfirmationDialogAsync(AppCommon.MainRoot, "Buchung", "Sollen die Belegdaten im KWP Baustellenlager verbucht werden?",
                                                        closeButtonText: "Ja", secondaryButtonText: "", cancelButtonText: "Abbrechen");
            if (!result.HasValue || !(bool)result)
                return;

            // Documents are booked one after another, each awaited before the next, with positions
            // loaded first. If one booking throws, the remaining ones are skipped and no reload
            // happens.
            foreach(var belegData in SelectedBelege)
            {
                _belegDbService.LoadPositionen(belegData);
                await _kwpDataToBstLager.Book(belegData);
            }

            // Reloads from the database and reapplies the filters, so the list reflects the
            // booking state after booking.
            GetData();
            SetFilteredList();            
        }

        /// <summary>
        /// On every new selection, the file and positions are loaded before being shown. A null
        /// selection only clears the positions; the PDF view keeps its current source.
        /// </summary>
        partial void OnSelectedBelegChanged(BelegData value)
        {
            if (value == null)
            {
                ClearPositionenList();
                return;
            }
            _belegDbService.LoadDatei(value);
            _belegDbService.LoadPositionen(value);
            ShowPositionenList(value);
            TryShowPdf(value);
        }

        /// <summary>
        /// Each change of filter text reruns SetFilteredList on the cached list, without accessing
        /// the database.
        /// </summary>
        partial void OnProjektNrFilterChanged(string value)
        {
            SetFilteredList();
        }

        partial void OnBestellNrFilterChanged(string value)
        {
            SetFilteredList();
        }

        partial void OnRechnungsNrFilterChanged(string value)
        {
            SetFilteredList();
        }

        partial void OnAbteilungsNrFilterChanged(string value)
        {
            SetFilteredList();
        }

        partial void OnSortByLieferantChanged(bool value)
        {
            SetFilteredList();
        }

        partial void OnSelectedAnzeigeAuswahlChanged(string value)
        {
            SetFilteredList();
        }
    }
}
