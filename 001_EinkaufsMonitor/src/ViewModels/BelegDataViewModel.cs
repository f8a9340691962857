/*
 * Backs a document browsing view. It loads documents for a date range or through one of six search
 * modes, narrows them by document-type filter and supplier, and shows the selected document's
 * positions and PDF. Every load stores the unfiltered result in _fulllist, and the filter and
 * supplier handlers re-run FilterDataList over it, so switching filters does not query the
 * database again. The generated property-change handlers drive most of the flow, and _init keeps
 * them inactive while the constructor sets the first values. BestellungErzeugen creates an order
 * for the selected document through KwpBestellungHelper and then reloads the date range.
 */
namespace EinkaufsMonitor.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Windows.Foundation;

    using EinkaufsMonitorBL.Data.KWP;
    using EinkaufsMonitorBL.Data.KWP.Workflow;
    using EinkaufsMonitorBL.Data.Types;
    using EinkaufsMonitorBL.Data.Types.HT;
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using SolmeRo.Common;
    using SolmeRo.CommonBL.Services;
    using SolmeRo.Common.ViewModels;
    using SolmeRo.Common.Views;
    using EinkaufsMonitorBL.Services;
    using Serilog;
    using Views.Dialog;
    using Windows.System;
    using EinkaufsMonitorBL.Data.KWP.Data;

    [ObservableObject]
    public partial class BelegDataViewModel : ViewModelBase
    {
        private readonly IBelegDbService _belegDbService;
        private readonly IGHService _ghService;
        private readonly ISettingsService _settingsService;
        private readonly IUserService _userService;
        private readonly IKwpDataService _kwpDataService;

        /// <summary>
        /// The first entry means no filter; FilterDataList and OnSelectedFilterChanged compare
        /// against it by position. An entry joined with '+', such as "RNG+LF", selects several
        /// document types at once.
        /// </summary>
        [ObservableProperty]
        private List<string> filterList = new() { "Kein Filter", "RNG", "RNG+LF", "AB", "LS", "LF", "TB", "AN", "PA", "BE", "GS" };

        [ObservableProperty]
        private BelegPosition currentPosition;

        [ObservableProperty]
        private BelegPosition currentPositionZuschlag;

        [ObservableProperty]
        private Beleg currentBeleg;

        [ObservableProperty]
        private bool hasPositionZuschlag;

        /// <summary>
        /// True only while a document-type filter other than the first entry is active.
        /// </summary>
        [ObservableProperty]
        private bool totalAmountVisible;

        /// <summary>
        /// Sum of NettoGesamtBetrag over the currently visible BelegList, recomputed by
        /// GetTotalAmount after every list change.
        /// </summary>
        [ObservableProperty]
        private decimal totalAmount;

        [ObservableProperty]
        private List<BelegPosition> positionenList;

        [ObservableProperty]
        private List<BelegPosition> positionenZuschlagList;

        [ObservableProperty] 
        private string _searchText;

        [ObservableProperty]
        private List<BelegData> belegList;

        [ObservableProperty]
        private bool isFileViewVisible;

        [ObservableProperty]
        private List<SearchListItem> searchList;

        [ObservableProperty]
        private SearchListItem selectedSearch;

        [ObservableProperty]
        private string searchInputHeader;

        [ObservableProperty]
        private List<string> ghList;

        [ObservableProperty]
        private string selectedFilter;

        [ObservableProperty]
        private string selectedGh;

        [ObservableProperty]
        private Uri pdfWebViewSource;

        [ObservableProperty]
        private DateTimeOffset startDatum;

        [ObservableProperty]
        private DateTimeOffset endeDatum;

        /// <summary>
        /// True only during the constructor, so property changes made there do not trigger loading
        /// or filtering.
        /// </summary>
        private readonly bool _init = true;
        /// <summary>
        /// Last unfiltered result, from either the date-range query or a search; the filter and
        /// supplier handlers re-filter this list instead of querying again.
        /// </summary>
        private List<Beleg> _fulllist;

        public BelegDataViewModel(IBelegDbService belegDbService, IGHService ghService, ISettingsService settingsService, IUserService userService, IKwpDataService kwpDataService)
        {
            PdfWebViewSource = new Uri("about:blank");

            // Assigned to the backing field, so no change notification is raised. Each item's Func
            // is what OnSearchTextChanged calls for that search mode.
            searchList = new()
            {
                new SearchListItem() { Name = "Belegnummer", Typ = SearchType.Belegnummer, Func = this.BelegNummerSearch },
                new SearchListItem() { Name = "Bestellnummer", Typ = SearchType.Bestellnummer, Func = this.BestellNummerSearch },
                new SearchListItem() { Name = "Projektnummer", Typ = SearchType.Projektnummer, Func = this.ProjektNummerSearch },
                new SearchListItem() { Name = "Vorgangsnummer", Typ = SearchType.Vorgangsnummer, Func = this.VorgangsNummerSearch },
                new SearchListItem() { Name = "Text", Typ = SearchType.Text, Func = this.TextSearch },
                new SearchListItem() { Name = "ext. Auftragsnummer", Typ = SearchType.ExtAuftragsnummer, Func = this.ExtAuftragsNummerSearch },
            };

            _belegDbService = belegDbService;
            _ghService = ghService;
            _settingsService = settingsService;
            _userService = userService;
            _kwpDataService = kwpDataService;

            // This raises OnSelectedFilterChanged, which returns immediately because _init is
            // still true.
            SelectedFilter = FilterList[0];

            GetGhList();

            // OnSelectedSearchChanged sets the header and clears SearchText. The empty text fails
            // IsValidSearchText, so no search runs.
            SelectedSearch = SearchList.First();
            _init = false;
        }

        public async Task BestellungErzeugen()
        {
            try
            {
                // The checks run in this order: an existing order stops at once, a missing project
                // is asked for, and a missing supplier stops before anything is created.
                if (!string.IsNullOrEmpty(CurrentBeleg.BestellNummer))
                {
                    await ModalView.MessageDialogAsync(
                        AppCommon.MainRoot,
                        "Bestellung vorhanden",
                        "Für diesen Beleg ist bereits eine Bestellung vorhanden.");

                    return;
                }

                if (string.IsNullOrEmpty(CurrentBeleg.ProjektNummer))
                {
                    // An empty result from the dialog is taken as a cancel. Otherwise the chosen
                    // project and the dialog's static Sachbearbeiter are written onto
                    // CurrentBeleg.
                    var projektnummer = await SelectProjekt.SelectProjektDialogAsync(AppCommon.MainRoot);

                    if (string.IsNullOrEmpty(projektnummer))
                    {
                        return;
                    }

                    CurrentBeleg.ProjektNummer = projektnummer;
                    CurrentBeleg.SetKwpSachbearb(SelectProjekt.Sachbearbeiter);
                }

                // A project chosen just above stays set on CurrentBeleg in memory even when this
                // check ends the method.
                if (string.IsNullOrEmpty(CurrentBeleg.LieferantAdressKuerzel))
                {
                    await ModalView.MessageDialogAsync(
                        AppCommon.MainRoot,
                        "Kein  Lieferant",
                        "Diesem Beleg ist noch kein Lieferant zugeordnet.");

                    return;
                }

                var bestellHelper = new KwpBestellungHelper(_kwpDataService, _settingsService);

                var belegData = new BelegData(CurrentBeleg);

                // CreateBestellung reports success only by leaving a non-empty BestellNummer on
                // belegData, which is checked next.
                bestellHelper.CreateBestellung(belegData, _userService.CurrentUser.Abbreviation);

                if (!string.IsNullOrEmpty(belegData.BestellNummer))
                {
                    await ModalView.MessageDialogAsync(
                        AppCommon.MainRoot,
                        "Bestellung angelegt",
                        $"Für diesen Beleg wurde die Bestellung {belegData.BestellNummer} angelegt.");

                    // The document is saved only when an order number was assigned.
                    _belegDbService.SaveBelegToDB(belegData, false);
                }
                else
                {
                    await ModalView.MessageDialogAsync(
                        AppCommon.MainRoot,
                        "Fehler",
                        $"Für diesen Beleg konnte keine Bestellung angelegt werden. Bitte Log-Einträge prüfen.");
                }

                // Runs after both success and failure. It sets CurrentBeleg to null, which clears
                // the positions and the PDF view.
                GetBelegeForDateRange();
            }
            catch (Exception ex)
            {
                // Any exception ends here without reloading the list, including one from a null
                // CurrentBeleg when nothing is selected.
                Log.Error(ex, "Fehler beim Erzeugen der Bestellung.");

                await ModalView.MessageDialogAsync(
                    AppCommon.MainRoot,
                    "Fehler",
                    $"Beim Erzeugen der Bestellung ist ein Fehler aufgetreten. Bitte Log-Einträge prüfen.");
            }

            return;
        }

        public void NavigatedTo()
        {
            // StartDatum starts at DateTimeOffset.MinValue. Only the first navigation sets a range
            // and loads, and later navigations keep the user's range and list.
            if (StartDatum > DateTimeOffset.MinValue)
            {
                return;
            }

            var minDate = DateTime.Now.AddMonths(-1);
            // Gives the first day of the previous month with a zero offset. A current date on the
            // 15th yields the 1st of the month before.
            StartDatum = new DateTimeOffset(minDate.Year, minDate.Month, 1, 0, 0, 0, TimeSpan.Zero);

            // Only the date part of this value is used by the query.
            EndeDatum = DateTime.Now;

            GetBelegeForDateRange();
        }

        public void ResetPDF()
        {
            PdfWebViewSource = new Uri("about:blank");
        }

        public void SetSearchMode(SearchType typ)
        {
            // A type without a matching item yields null.
            SelectedSearch = SearchList.FirstOrDefault(st => st.Typ == typ);
        }

        /// <summary>
        /// Shows the document's file only when the file view is visible and the stored type is
        /// "zugferd" or "pdf" in any casing. It writes the bytes into the temp directory and points
        /// the web view at them; every other path resets the view to about:blank.
        /// </summary>
        private void TryShowPdf(Beleg beleg)
        {
            if (beleg == null || !IsFileViewVisible)
            {
                PdfWebViewSource = new Uri("about:blank");
                return;
            }

            try
            {
                // Loads the file content into beleg.Datei on demand.
                _belegDbService.LoadDatei(beleg);

                if (beleg.Datei == null || beleg.Datei.DateiTyp == null || (beleg.Datei.DateiTyp.ToLower() != "zugferd" && beleg.Datei.DateiTyp.ToLower() != "pdf"))
                {
                    PdfWebViewSource = new Uri("about:blank");
                    return;
                }

                var tempPath = Path.GetFullPath(Path.GetTempPath());
                var fileName = Path.GetFileName(beleg.DateiNameOriginal ?? string.Empty);
                var filepath = Path.GetFullPath(Path.Combine(tempPath, fileName));

                // Only the bare file name is kept, and the combined path must resolve directly
                // inside the temp directory. An empty name is rejected. So is ".." because it
                // resolves to the temp directory's parent.
                if (string.IsNullOrEmpty(fileName)
                    || !string.Equals(Path.GetDirectoryName(filepath), Path.TrimEndingDirectorySeparator(tempPath), StringComparison.OrdinalIgnoreCase))
                {
                    Log.Warning($"Ungültiger Dateiname für Rechnung {beleg.BelegNummer}");
                    PdfWebViewSource = new Uri("about:blank");
                    return;
                }

                // The file is always rewritten with this document's data, so two documents sharing
                // an original file name each show their own content.
                var pdfBytes = beleg.Datei.DateiDaten;
                // The property only notifies on a changed value. Resetting first makes the next
                // assignment a change even when filepath equals the current source, so the view
                // reloads.
                PdfWebViewSource = new Uri("about:blank");
                File.WriteAllBytes(filepath, pdfBytes);
                PdfWebViewSource = new Uri(filepath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Fehler beim Anzeigen der PDF-Datei für Rechnung {beleg.BelegNummer}");
                PdfWebViewSource = new Uri("about:blank");
            }
        }

        /// <summary>
        /// Rebuilds the supplier list as "Alle" followed by each enabled supplier's AdrKuerzel. It
        /// keeps the previous selection if that supplier is still present and otherwise falls back
        /// to the first entry.
        /// </summary>
        private void GetGhList()
        {
            try
            {
                var oldGh = SelectedGh;
                string newGh = string.Empty;

                var newghList = new List<string> { "Alle" };

                newghList.AddRange(_ghService.EnabledGHs.Select(g => g.AdrKuerzel).ToList());

                if (string.IsNullOrEmpty(oldGh))
                {
                    newGh = newghList[0];
                }
                else
                {
                    var sel = newghList.FirstOrDefault(g => g == oldGh);
                    // The fallback reads the list from before the rebuild; its first entry is also
                    // "Alle".
                    newGh = string.IsNullOrEmpty(sel) ? GhList[0] : sel;
                }

                GhList = newghList;

                // Assigning only on a change avoids raising OnSelectedGhChanged and re-filtering
                // when the selection stays the same.
                if (oldGh != newGh)
                {
                    SelectedGh = newGh;
                }

                return;
            }
            catch (Exception ex)
            {
                // On any failure the filter falls back to "Alle" alone, which FilterDataList
                // treats as no supplier filter.
                Log.Error(ex, $"Fehler beim Setup des Lieferanten-Filters!");
                GhList = new List<string> { "Alle" };
                SelectedGh = GhList[0];
                return;
            }
        }

        /// <summary>
        /// The toolkit generates RefreshDataCommand from this method.
        /// </summary>
        [RelayCommand]
        private async Task RefreshData()
        {
            if (_init)
            {
                return;
            }

            // Clearing the search text runs no query, because OnSearchTextChanged ignores text
            // shorter than three characters.
            SearchText = string.Empty;

            if (!await RefreshDialog.RefreshDialogAsync(AppCommon.MainRoot, StartDatum, EndeDatum))
            {
                return;
            }

            // The dialog exposes the chosen range through static properties, which are read only
            // after it returned true.
            StartDatum = RefreshDialog.VonDatum;
            EndeDatum = RefreshDialog.BisDatum;

            GetBelegeForDateRange();
        }

        private void GetBelegeForDateRange()
        {
            if (_init)
            {
                return;
            }

            // Only the date parts are passed, so the time of day in StartDatum and EndeDatum has
            // no effect.
            _fulllist = _belegDbService.GetBelegeAbStartDatumBisEndeDatum(StartDatum.Date, EndeDatum.Date);

            var filteredList = FilterDataList(_fulllist);

            // Clearing the selection before replacing the list resets the PDF and positions
            // through OnCurrentBelegChanged.
            CurrentBeleg = null;

            BelegList = GetBelegDataList(filteredList);

            GetTotalAmount();
        }

        private List<Beleg> FilterDataList(List<Beleg> list)
        {
            // "RNG+LF" splits into "RNG" and "LF". Documents of each type are collected and then
            // merged.
            if (SelectedFilter != FilterList[0])
            {
                var split = SelectedFilter.Split('+');
                var newlist = new List<Beleg>();

                foreach (var s in split)
                {
                    newlist.AddRange(list.Where(b => b.BelegArt == s).ToList());
                }

                // Filtered results are ordered by date and then by process number. Without a type
                // filter the service's order is kept.
                list = newlist.OrderBy(b => b.BelegDatum).ThenBy(b => b.VorgangsNummer).ToList();
            }

            // The supplier filter applies on top of the type filter; the first entry, "Alle",
            // skips it.
            if (SelectedGh != GhList[0])
            {
                list = list.Where(u => u.LieferantAdressKuerzel == SelectedGh).ToList();
            }

            return list;
        }

        private List<BelegData> GetBelegDataList(List<Beleg> list)
        {
            return list.Select(b => new BelegData(b)).ToList();
        }

        private List<Beleg> ExtAuftragsNummerSearch(string value)
        {
            return _belegDbService.GetBelegeForExtAuftragsNummer(value);
        }

        private List<Beleg> TextSearch(string value)
        {
            return _belegDbService.GetBelegeForText(value);
        }

        private List<Beleg> VorgangsNummerSearch(string value)
        {
            return _belegDbService.GetBelegeForVorgangsNummer(value);
        }

        private List<Beleg> ProjektNummerSearch(string value)
        {
            return _belegDbService.GetBelegeForProjektNummer(value);
        }

        private List<Beleg> BestellNummerSearch(string value)
        {
            return _belegDbService.GetBelegeForBestellNummer(value);
        }

        private List<Beleg> BelegNummerSearch(string value)
        {
            return _belegDbService.GetBelegeForBelegNummer(value);
        }

        private bool IsValidSearchText(string searchText)
        {
            // Searches need at least three characters. Null, empty, or shorter text never queries.
            if (string.IsNullOrEmpty(searchText))
            {
                return false;
            }

            return searchText.Length >= 3;
        }

        private void GetTotalAmount()
        {
            decimal totalAmount = 0.0M;

            foreach (var beleg in BelegList)
            {
                totalAmount += beleg.NettoGesamtBetrag;
            }

            TotalAmount = totalAmount;
        }

        partial void OnCurrentBelegChanged(Beleg value)
        {
            // Runs first, so the PDF is shown or cleared even when value is null.
            TryShowPdf(value);

            if (value == null)
            {
                PositionenList = null;
                CurrentPosition = null;
                HasPositionZuschlag = false;

                return;
            }

            // Positions are loaded on selection and split into normal lines and surcharge lines.
            // HasPositionZuschlag reflects whether any surcharge lines exist.
            _belegDbService.LoadPositionen(value);
            PositionenList = value.Positionen.Where(p => p.PositionsArt == PositionsArt.Normal).ToList();
            PositionenZuschlagList = value.Positionen.Where(p => p.PositionsArt == PositionsArt.Zuschlag).ToList();
            HasPositionZuschlag = PositionenZuschlagList.Count > 0;
        }

        partial void OnSearchTextChanged(string value)
        {
            if (!IsValidSearchText(value))
            {
                return;
            }

            // The search result replaces _fulllist without the date range, so later filter changes
            // work on the search result. The current selection is not cleared here.
            if (SelectedSearch.Func is not null)
            {
                _fulllist = SelectedSearch.Func(value);
                var filteredList = FilterDataList(_fulllist);
                BelegList = GetBelegDataList(filteredList);
                GetTotalAmount();
            }
        }

        partial void OnIsFileViewVisibleChanged(bool value)
        {
            // Hiding the view changes nothing here. Showing it again loads the current document's
            // file, since TryShowPdf did nothing while the view was hidden.
            if (value == true)
            {
                TryShowPdf(CurrentBeleg);
            }
        }

        partial void OnSelectedSearchChanged(SearchListItem value)
        {
            // Switching the search mode clears the text, so a term typed for one mode is never run
            // in another.
            SearchInputHeader = "Suche " + value.Name;
            SearchText = string.Empty;
        }
        
        partial void OnSelectedFilterChanged(string value)
        {
            if (_init)
            {
                return;
            }

            // The total is shown only while a document type is selected.
            if (value.Equals(FilterList[0]))
            {
                TotalAmountVisible = false;
            }
            else
            {
                TotalAmountVisible = true;
            }

            // Re-filters the stored list without a new database query.
            var filteredList = FilterDataList(_fulllist);

            BelegList = GetBelegDataList(filteredList);

            GetTotalAmount();
        }

        partial void OnSelectedGhChanged(string value)
        {
            if (_init)
            {
                return;
            }
            // Same re-filtering as for the type filter, now with the new supplier.
            var filteredList = FilterDataList(_fulllist);

            BelegList = GetBelegDataList(filteredList);

            GetTotalAmount();
        }
    }
}
