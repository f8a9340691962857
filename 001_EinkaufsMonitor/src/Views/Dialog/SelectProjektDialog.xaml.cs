/*
 * Shows a project picker: it loads orders through IKwpDataService and merges project rows and
 * Regie rows into one list of ProjektInfo, with customer names looked up in the address table. The
 * constructor loads the list once, and the checkbox handlers reload it with a narrower or wider
 * query. The text filter only narrows the loaded list in memory. The SelectProjekt extension opens
 * the dialog and returns the chosen number, and leaves the chosen Sachbearbeiter in a static
 * property. A pick arrives either through the primary button or through a double tap that stores
 * the row in Tag.
 */
using Autofac;
using CommunityToolkit.Mvvm.ComponentModel;
using EinkaufsMonitorBL.Data.KWP.Data;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.KWP.Types;
using SolmeRo.Common;
using SolmeRo.CommonBL.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation.Metadata;

namespace EinkaufsMonitor.Views.Dialog
{
    public sealed partial class SelectProjektDialog : ContentDialog
    {
        /// <summary>
        /// Full result of the last load; the filter always builds the grid content from this list,
        /// never from the grid itself.
        /// </summary>
        private List<ProjektInfo> _projekte;

        /// <summary>
        /// Chooses the query in GetProjektInfos: false uses the status-only filter, true adds more
        /// status combinations but keeps only rows edited within the last 365 days. The checkbox
        /// handlers set it before they reload.
        /// </summary>
        private bool _alleProjekte;

        /// <summary>
        /// Set only by the primary button handler, so it stays null when the dialog is closed by a
        /// double tap.
        /// </summary>
        public ProjektInfo SelectedProjekt { get; set; }

        public SelectProjektDialog()
        {
            this.InitializeComponent();
            ContainerGrid.Width = 1000;
            ContainerGrid.Height = 1200;
            // Loading runs synchronously here, so the grid is already filled before the caller
            // calls ShowAsync.
            GetProjektInfos();
        }

        /// <summary>
        /// Reloads the whole list: connects the three data areas, runs the queries, maps the rows
        /// to ProjektInfo and disconnects in finally even when a query throws. On an exception
        /// _projekte keeps its previous content and the exception leaves the method. It ends by
        /// reapplying the current filter text.
        /// </summary>
        private void GetProjektInfos()
        {
            var kwp = AppCommon.Container.Resolve<IKwpDataService>();
            var settings = AppCommon.Container.Resolve<ISettingsService>();
            var projInfoList = new List<ProjektInfo>();
            var sw = new Stopwatch();
            try
            {
                // All three connections are opened before any read, because the address list is
                // needed to resolve customers for both projects and Regie entries.
                kwp.Projekte.Connect();
                kwp.Regie.Connect();
                kwp.Adressen.Connect();
                // Every address is loaded once here and then searched in memory for each row
                // below.
                var adressen = kwp.Adressen.AdrAdressenAccess.GetItems();

                List<Projekt> projekte;
                List<Regie> regieListe;
                if (!_alleProjekte)
                {
                    // The stopwatch only feeds the debug log; Restart times each query separately.
                    sw.Start();
                    projekte = kwp.Projekte.ProjektAccess.GetItemsWhere(p =>
                            p.AuftragStatus == KwpKeys.ProjektStatusAuftragserteilt &&
                            p.AAuftragStatus == KwpKeys.ProjektAStatusAuftragserteilt &&
                            p.BAuftragStatus == KwpKeys.ProjektBStatusAbgeschlossen
                            ||
                            p.AuftragStatus == KwpKeys.ProjektStatusAuftragserteilt &&
                            p.AAuftragStatus == KwpKeys.ProjektAStatusAbgeschlossen
                        )
                        .OrderByDescending(p => p.ProjNr)
                        .ToList();
                    var d1 = sw.ElapsedMilliseconds;
                    sw.Restart();
                    regieListe = kwp.Regie.RegieAccess.GetItemsWhere(r =>
                        r.AuftragStatus == KwpKeys.RegieStatusLoseAktion &&
                        r.AAuftragStatus == KwpKeys.RegieAStatusAbgeschlossen &&
                        r.BAuftragStatus == KwpKeys.RegieBStatusAbgeschlossen
                        ||
                        r.AuftragStatus == KwpKeys.RegieStatusInAusfuehrung &&
                        r.AAuftragStatus == KwpKeys.RegieStatusInAusfuehrung &&
                        r.BAuftragStatus == KwpKeys.RegieBStatusAbgeschlossen
                        ||
                        r.AuftragStatus == KwpKeys.RegieStatusLoseAktion &&
                        r.AAuftragStatus == KwpKeys.RegieAStatusLoseAktion &&
                        r.BAuftragStatus == KwpKeys.RegieBStatusAbgeschlossen
                        )
                        .OrderByDescending(r => r.ProjNr)
                        .ToList();
                    var d2 = sw.ElapsedMilliseconds;
                    sw.Stop();
                    Log.Debug($"Projekte-Abruf: Dauer Projekte {d1} ms Anzahl {projekte.Count}; Regie {d2} Anzahl {regieListe.Count}; Gesamt {d1 + d2} ms");
                }
                else
                {
                    sw.Start();
                    var tage = 365;
                    // The cutoff is the current local time minus 365 days, so the window moves
                    // with each reload; rows with a null Editdate are excluded.
                    var validDate = DateTime.Now.AddDays(-tage);
                    // Compared with the default branch, this query adds the
                    // ProjektStatusInPlanungAusfuehrung combination; the parentheses make the date
                    // condition apply to every status alternative.
                    projekte = kwp.Projekte.ProjektAccess.GetItemsWhere(p => 
                            p.Editdate != null &&
                            p.Editdate >= validDate &&
                            (p.AuftragStatus == KwpKeys.ProjektStatusAuftragserteilt &&
                            p.AAuftragStatus == KwpKeys.ProjektAStatusAuftragserteilt &&
                            p.BAuftragStatus == KwpKeys.ProjektBStatusAbgeschlossen
                            ||
                            p.AuftragStatus == KwpKeys.ProjektStatusAuftragserteilt &&
                            p.AAuftragStatus == KwpKeys.ProjektAStatusAbgeschlossen
                            ||
                            p.AuftragStatus == KwpKeys.ProjektStatusInPlanungAusfuehrung &&
                            p.AAuftragStatus == KwpKeys.ProjektAStatusLaufend &&
                            p.BAuftragStatus == KwpKeys.ProjektBStatusAbgeschlossen)
                        )
                        .OrderByDescending(p => p.ProjNr)
                        .ToList();
                    var d1 = sw.ElapsedMilliseconds;
                    sw.Restart();
                    // The three status combinations of the default Regie query are kept, two more
                    // are added, and the date condition covers all of them.
                    regieListe = kwp.Regie.RegieAccess.GetItemsWhere(r => 
                        r.Editdate != null &&
                        r.Editdate >= validDate &&
                        (r.AuftragStatus == KwpKeys.RegieStatusLoseAktion &&
                        r.AAuftragStatus == KwpKeys.RegieAStatusAbgeschlossen &&
                        r.BAuftragStatus == KwpKeys.RegieBStatusAbgeschlossen
                        ||
                        r.AuftragStatus == KwpKeys.RegieStatusInAusfuehrung &&
                        r.AAuftragStatus == KwpKeys.RegieStatusInAusfuehrung &&
                        r.BAuftragStatus == KwpKeys.RegieBStatusAbgeschlossen
                        ||
                        r.AuftragStatus == 2 &&
                        r.AAuftragStatus == 6 &&
                        r.BAuftragStatus == KwpKeys.RegieBStatusAbgeschlossen
                        ||
                        r.AuftragStatus == KwpKeys.RegieStatusApAbgegeben &&
                        r.AAuftragStatus == KwpKeys.RegieAStatusAuftrag &&
                        r.BAuftragStatus == KwpKeys.RegieBStatusAbgeschlossen
                        ||
                        r.AuftragStatus == KwpKeys.RegieStatusLoseAktion &&
                        r.AAuftragStatus == KwpKeys.RegieAStatusLoseAktion &&
                        r.BAuftragStatus == KwpKeys.RegieBStatusAbgeschlossen)
                        )
                        .OrderByDescending(r => r.ProjNr)
                        .ToList();
                    var d2 = sw.ElapsedMilliseconds;
                    sw.Stop();
                    Log.Debug($"Projekte-Abruf (alle): Dauer Projekte {d1} ms Anzahl {projekte.Count}; Regie {d2} Anzahl {regieListe.Count}; Gesamt {d1 + d2} ms");
                }

                // Settings choose which field becomes Sachbearbeiter for project rows:
                // Quelle_Option1 takes SachBearb, Quelle_Option2 takes Vertrieb, and any other
                // value yields an empty string.
                var projLtg = settings.GetValue(KwpKeys.KwpQuelleProjektleitung, "");
                var plAusSachbearb = projLtg.Equals(KwpKeys.Quelle_Option1);
                var plAusVertrieb = projLtg.Equals(KwpKeys.Quelle_Option2);
                // Kunde is the Name of the first address whose AdrNrGes equals ProjAdr, or null
                // when none matches; such rows can still be found by number or Bezeichnung.
                var projektInfos = projekte.Select(p => new ProjektInfo
                    {
                        ProjektNr = p.ProjNr,
                        Bezeichnung = p.ProjBezeichnung,
                        Sachbearbeiter = plAusSachbearb ? p.SachBearb : plAusVertrieb ? p.Vertrieb : "",
                        Kunde = adressen.FirstOrDefault(a => a.AdrNrGes == p.ProjAdr)?.Name
                    })
                    .ToList();
                // Regie rows always take SachBearb, whatever the project leadership setting says.
                var regieInfos = regieListe.Select(r => new ProjektInfo
                    {
                        ProjektNr = r.ProjNr,
                        Bezeichnung = r.ProjBezeichnung,
                        Sachbearbeiter = r.SachBearb,
                        Kunde = adressen.FirstOrDefault(a => a.AdrNrGes == r.ProjAdr)?.Name
                    })
                    .ToList();

                // Projects come first, then Regie entries; each block is sorted by ProjNr
                // descending on its own, so the combined list is not ordered as a whole.
                projInfoList.AddRange(projektInfos);
                projInfoList.AddRange(regieInfos);
            }
            finally
            {
                kwp.Projekte.Disconnect();
                kwp.Regie.Disconnect();
                kwp.Adressen.Disconnect();
            }

            _projekte = projInfoList;
            // Passing nulls reuses the filter handler to bind the grid, so a filter typed before a
            // checkbox reload is applied to the new list.
            FilterTextbox_OnTextChanged(null, null);
        }

        private void CancelClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {

        }

        private void SelectProjektClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // The primary button is enabled only while a row is selected, which OnSelectionChanged
            // enforces.
            SelectedProjekt = ProjekteDataGrid.SelectedItem as ProjektInfo;
        }

        private void FilterTextbox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a truly empty text shows the full list. Whitespace-only text passes this check,
            // trims to empty and then matches every row that has at least one non-null searchable
            // field.
            if (String.IsNullOrEmpty(FilterTextbox.Text))
            {
                ProjekteDataGrid.ItemsSource = _projekte;
                return;
            }

            // Case-insensitive substring match on number, Bezeichnung and Kunde; Sachbearbeiter is
            // not searched. Example: the filter " ab " is trimmed to "ab" and matches the
            // Bezeichnung "Labor".
            var filteredProjektInfos = _projekte.Where(p => 
                (p.ProjektNr != null && p.ProjektNr.ToLower().Contains(FilterTextbox.Text.ToLower().Trim())) ||
                (p.Bezeichnung != null && p.Bezeichnung.ToLower().Contains(FilterTextbox.Text.ToLower().Trim())) ||
                (p.Kunde != null && p.Kunde.ToLower().Contains(FilterTextbox.Text.ToLower().Trim()))).ToList();
            ProjekteDataGrid.ItemsSource = filteredProjektInfos;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var pr = ProjekteDataGrid.SelectedItem as ProjektInfo;
            IsPrimaryButtonEnabled = pr != null;
        }

        private void OnDoubleTapped(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
        {
            if (ProjekteDataGrid.SelectedItem == null)
                return;

            // Second selection path: the row goes into Tag and Hide closes the dialog, so
            // ShowAsync returns None rather than Primary and the caller has to read Tag.
            Tag = ProjekteDataGrid.SelectedItem;
            Hide();
        }

        private void AlleProjekteCheckbox_OnChecked(object sender, RoutedEventArgs e)
        {
            // The flag must be set before reloading, because GetProjektInfos reads it to choose
            // the query.
            _alleProjekte = true;
            GetProjektInfos();
        }

        private void AlleProjekteCheckbox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            _alleProjekte = false;
            GetProjektInfos();
        }
    }


    /// <summary>
    /// Flat row model for the grid, shared by project and Regie entries; Kunde can be null and
    /// Sachbearbeiter can be empty.
    /// </summary>
    public class ProjektInfo
    {
        public string ProjektNr { get; set; }

        public string Bezeichnung { get; set; }

        public string Sachbearbeiter { get; set; }

        public string Kunde { get; set; }
    }



    public static class SelectProjekt
    {
        /// <summary>
        /// After SelectProjektDialogAsync completes, this holds the Sachbearbeiter of the chosen
        /// row, or the empty string it was reset to when nothing was chosen.
        /// </summary>
        public static string Sachbearbeiter { get; set; }

        /// <summary>
        /// Opens the dialog with the element's root and theme, and returns the trimmed ProjektNr of
        /// the chosen row, or null when nothing was chosen or the number is blank.
        /// </summary>
        public async static Task<string> SelectProjektDialogAsync(this FrameworkElement element)
        {
            var projektNr = string.Empty;

            SelectProjekt.Sachbearbeiter = string.Empty;

            var dialog = new SelectProjektDialog();
            // A ContentDialog needs the XamlRoot of an element already in the visual tree before
            // it can be shown.
            dialog.XamlRoot = element.XamlRoot;
            dialog.RequestedTheme = element.ActualTheme;

            ContentDialogResult dialogResult;
            dialogResult = await dialog.ShowAsync();
            if (dialog.Tag is ProjektInfo projektInfo)
            {
                Sachbearbeiter = projektInfo.Sachbearbeiter;
                projektNr = projektInfo.ProjektNr.Trim();
            }
            // The primary result is checked after Tag, so it overrides the Tag values if both are
            // set.
            if (dialogResult == ContentDialogResult.Primary)
            {
                SelectProjekt.Sachbearbeiter = dialog.SelectedProjekt.Sachbearbeiter;
                projektNr = dialog.SelectedProjekt.ProjektNr.Trim();
            }

            // A number that is blank after trimming is reported as null, the same as no selection.
            return !string.IsNullOrWhiteSpace(projektNr) ? projektNr : null;
        }
    }
}
