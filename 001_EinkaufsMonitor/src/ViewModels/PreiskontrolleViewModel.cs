/*
 * Drives a price check of supplier invoices. Choosing a supplier, a project, or both reloads the
 * invoices through IBelegDbService and builds one PK_Zeile per invoice. Each invoice line gets a
 * PK_Position whose invoiced unit price is compared against a reference price, looked up first for
 * the project and then for the supplier. Each line gets a status, and the invoice status is
 * derived from its lines. Reference prices are cached in two dictionaries filled on first use, and
 * selecting an invoice row shows its lines and writes its stored file to the temp folder for the
 * web view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitor.Views.Dialog;
using SolmeRo.Common;
using SolmeRo.CommonBL.Services;
using SolmeRo.Common.ViewModels;
using Microsoft.UI.Xaml;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;

namespace EinkaufsMonitor.ViewModels
{
    [ObservableObject]
    public partial class PreiskontrolleViewModel : ViewModelBase
    {
        /// <summary>
        /// Replaced as a whole list by GetData rather than edited in place, so the bound view
        /// refreshes through the property change.
        /// </summary>
        [ObservableProperty]
        private List<PK_Zeile> pKList;

        /// <summary>
        /// Setting this runs OnSelectedPKChanged, which fills PositionenList and the PDF view.
        /// </summary>
        [ObservableProperty]
        private PK_Zeile selectedPK;

        /// <summary>
        /// Holds the selected row's own Positionen list, not a copy, or an empty list when nothing
        /// is selected.
        /// </summary>
        [ObservableProperty]
        private List<PK_Position> positionenList;

        /// <summary>
        /// Setting this runs OnSelectedLieferantChanged, which derives SelectedLieferantText and
        /// IsLieferantSelected and then reloads the data.
        /// </summary>
        [ObservableProperty]
        private LieferantInfos selectedLieferant;

        /// <summary>
        /// The supplier's AdrKuerzel, or empty; GetData uses it as the supplier filter and as the
        /// supplier key for reference lookups.
        /// </summary>
        [ObservableProperty]
        private string selectedLieferantText;

        [ObservableProperty]
        private bool isLieferantSelected;

        /// <summary>
        /// Setting this runs OnProjektNrChanged; an empty value means no project filter.
        /// </summary>
        [ObservableProperty]
        private string projektNr;

        [ObservableProperty]
        private bool isProjektSelected;

        [ObservableProperty]
        private bool isFileViewVisible = true;

        // FileViews
        [ObservableProperty]
        private Uri pdfWebViewSource;

        /// Keyd by Projektnummer than by Lieferantennummer.
        /// Value contains the Preisreferenz for the pair Projektnummer/Lieferantennummer
        private Dictionary<string, Dictionary<string, List<Preisreferenz>>> _projektPreisreferenzDict;

        /// Keyd by Lieferantennummer.
        /// Value contains the Preisreferenz for the Lieferantennummer
        private Dictionary<string, List<Preisreferenz>> _lieferantPreisreferenzDict;

        private readonly IBelegDbService _belegDbService;
        private readonly ISettingsService _settingsService;
        private bool _init = true;

        public PreiskontrolleViewModel(IBelegDbService belegDbService,
                                       ISettingsService settingsService)
        {
            // "about:blank" gives the web view a valid empty page until an invoice file is shown.
            PdfWebViewSource = new Uri("about:blank");
            _belegDbService = belegDbService;
            _settingsService = settingsService;
            _init = false;
        }

        public void NavigatedTo()
        {
        }

        /// <summary>
        /// Clears the file view without changing the selected row.
        /// </summary>
        public void ResetPDF()
        {
            PdfWebViewSource = new Uri("about:blank");
        }

        [RelayCommand]
        private void RemoveLieferant()
        {
            // The change handler turns this into an empty filter text and reloads, so a remaining
            // project filter alone then decides the invoices.
            SelectedLieferant = null;
        }

        [RelayCommand]
        private void RemoveProjekt()
        {
            // An empty project number sets IsProjektSelected to false and reloads with the
            // supplier filter only.
            ProjektNr = string.Empty;
        }

        [RelayCommand]
        private async Task ShowLieferantSelectDialog()
        {            
            try
            {
                // A null result keeps the current supplier, so cancelling the dialog does not
                // clear the filter.
                LieferantInfos lieferant = await SelectLieferanten.SelectLieferantDialogAsync(SolmeRo.Common.AppCommon.MainRoot);
                if (lieferant != null)
                {
                    SelectedLieferant = lieferant;
                }
            } catch (Exception ex)
            {
                // On failure the previous supplier stays selected and no reload happens.
                Log.Error(ex, "Fehler bei der Auswahl des Lieferanten.");
            }
        }

        [RelayCommand]
        private async Task ShowProjektSelectDialog()
        {
            try
            {
                string projNr = await SelectProjekt.SelectProjektDialogAsync(SolmeRo.Common.AppCommon.MainRoot);
                if (!string.IsNullOrEmpty(projNr))
                {
                    ProjektNr = projNr;
                }
            } catch (Exception ex)
            {
                Log.Error(ex, "Fehler bei der Auswahl der Projekt-Nummer.");
                // Unlike the supplier dialog, a failure clears the project filter, which through
                // OnProjektNrChanged triggers a reload.
                ProjektNr = string.Empty;
            }
        }

        /// <summary>
        /// Rebuilds PKList from the database for the current filters. It runs synchronously on
        /// every filter change, and reference prices come from the cached lookups below.
        /// </summary>
        private void GetData()
        {
            // get rechnungen with lieferant / projektnumber / lieferschein / auftrag
            List<Beleg> rechnungen = new List<Beleg>();
            // Both filters give the combined query, one filter gives its own query, and neither
            // leaves the list empty, so PKList becomes empty.
            if (!string.IsNullOrEmpty(ProjektNr) && ! string.IsNullOrEmpty(SelectedLieferantText))
            {
                rechnungen = _belegDbService.GetRechnungenForLieferantProjekt(SelectedLieferantText, ProjektNr);
            } else if (!string.IsNullOrEmpty(ProjektNr))
            {
                rechnungen = _belegDbService.GetRechnungenForProjektNummer(ProjektNr);
            } else if (!string.IsNullOrEmpty(SelectedLieferantText))
            {
                rechnungen = _belegDbService.GetRechnungenForLieferant(SelectedLieferantText);
            }
            List<PK_Zeile> pkList = new List<PK_Zeile>();
            foreach (var rechnung in rechnungen)
            {
                // Positionen must be loaded before the loop below reads rechnung.Positionen.
                _belegDbService.LoadPositionen(rechnung);
                // The invoice starts as "unbekannt" and keeps that status when it has no lines,
                // because the status summary below only runs when lines exist.
                PK_Zeile pkZ = new PK_Zeile()
                {
                    Status = PK_Status.unbekannt,
                    StatusText = "unbekannt",
                    RechnungsNr = rechnung.BelegNummer,
                    Lieferant = rechnung.LieferantAdressKuerzel,
                    Datum = rechnung.BelegDatum,
                    NettoBetragRechnung = rechnung.NettoGesamtBetrag,
                    Projekt = rechnung.ProjektNummer,
                    LieferscheinNr = rechnung.VorgangsNummer,
                    BelegId = rechnung.ID,
                    Positionen = new List<PK_Position>(),
                };
                pkList.Add(pkZ);

                // look for corresponding lieferschein
                Beleg lieferschein = null;
                // VorgangsNummer is used as the delivery note number; when several documents
                // match, only the first is used.
                if (!string.IsNullOrEmpty(rechnung.VorgangsNummer))
                {
                    List<Beleg> lieferscheine = _belegDbService.GetBelegeForBelegNummer(rechnung.VorgangsNummer);
                    if (lieferscheine.Count > 0)
                    {
                        lieferschein = lieferscheine.First();
                        _belegDbService.LoadPositionen(lieferschein);
                    }
                }

                foreach (var position in rechnung.Positionen)
                {
                    // "U" marks a line with no reference price; it is overwritten with "P" or "L"
                    // when a reference is found.
                    PK_Position pkzp = new PK_Position()
                    {
                        Position = position.PositionsNummerLieferant,
                        Artikelnummer = position.ArtikelNummerLieferant,
                        Artikelname = position.ArtikelName,
                        Artikelbeschreibung = position.ArtikelBeschreibung1,
                        PreisAusRechnung = position.NettoBetragEinzelpreisJePE,
                        MengeAusRechnung = position.Menge,
                        PreisReferenzArt = "U",
                    };
                    // get position from lieferschein
                    BelegPosition lsp = lieferschein?.Positionen.FirstOrDefault(lsp => lsp.PositionsNummerLieferant == position.PositionsNummerLieferant);
                    // Lines are matched by the supplier's position number; without a match
                    // MengeAusLieferschein keeps its default.
                    if (lsp != null)
                    {
                        pkzp.MengeAusLieferschein = lsp.Menge;
                    }
                    // find a reference
                    Preisreferenz? reference = TryGetProjektPreisReferenz(pkzp.Artikelnummer, pkZ.Projekt, pkZ.Lieferant);
                    if (reference != null)
                    {
                        pkzp.PreisAusReferenz = reference.Preis;
                        pkzp.PreisReferenzArt = "P";
                    } else
                    {
                        reference = TryGetLieferantPreisReferenz(pkzp.Artikelnummer, pkZ.Lieferant);
                        if (reference != null)
                        {
                            pkzp.PreisAusReferenz = reference.Preis;
                            pkzp.PreisReferenzArt = "L";
                        } else
                        {
                            pkzp.Status = PK_Status.unbekannt;
                            pkzp.StatusText = "unbekannt";
                        }
                    }
                    // The allowed deviation is 1 percent of the reference price, with a strict
                    // comparison. For a reference of 50.00 the allowance is 0.50: an invoice price
                    // of 50.40 is OK, 50.50 is too high, and 49.40 is too low.
                    if (reference != null)
                    {
                        decimal tolerance = 1.00m;
                        decimal erlaubteAbweichung = (pkzp.PreisAusReferenz * tolerance) / 100m;
                        decimal abweichung = pkzp.PreisAusRechnung - pkzp.PreisAusReferenz;
                        if (Math.Abs(abweichung) < erlaubteAbweichung)
                        {
                            pkzp.Status = PK_Status.Betrag_OK;
                            pkzp.StatusText = "OK";
                        } else
                        {
                            if (abweichung > 0.0m)
                            {
                                pkzp.Status = PK_Status.Betrag_zu_hoch;
                                pkzp.StatusText = "Betrag zu hoch!";
                            } else
                            {
                                pkzp.Status = PK_Status.Betrag_zu_niedrig;
                                pkzp.StatusText = "Betrag niedriger";
                            }
                        }
                    }
                    pkZ.Positionen.Add(pkzp);
                }
                // the overall status, is depending on the positionen
                if (pkZ.Positionen != null && pkZ.Positionen.Count > 0)
                {
                    // Invoice status by priority: any line too high wins, then any unknown line,
                    // then any line too low, otherwise OK.
                    bool AnyToHigh = pkZ.Positionen.Any(p => p.Status == PK_Status.Betrag_zu_hoch);
                    bool AnyUnknown = pkZ.Positionen.Any(p => p.Status == PK_Status.unbekannt);
                    bool AnyToLow = pkZ.Positionen.Any(p => p.Status == PK_Status.Betrag_zu_niedrig);

                    if (AnyToHigh)
                    {
                        pkZ.Status = PK_Status.Betrag_zu_hoch;
                        pkZ.StatusText = "Betrag zu hoch!";
                    } else if (AnyUnknown)
                    {
                        pkZ.Status = PK_Status.unbekannt;
                        pkZ.StatusText = "unbekannt";
                    } else if (AnyToLow)
                    {
                        pkZ.Status = PK_Status.Betrag_zu_niedrig;
                        pkZ.StatusText = "Betrag niedriger";
                    } else
                    {
                        pkZ.Status = PK_Status.Betrag_OK;
                        pkZ.StatusText = "OK";
                    }
                }
            }
            // When the list has rows, the first one is selected, which shows its lines and file
            // through OnSelectedPKChanged.
            PKList = pkList;
            if (pkList.Count > 0)
            {
                SelectedPK = PKList[0];
            }
        }

        /// <summary>
        /// Try to find the preisreferenz for a given lieferant/artnr 
        /// </summary>
        /// <param name="artikelNr">Artikelnummer, looking for preisreferenzen for</param>
        /// <param name="lieferant">Lieferant, that might have delivered this item</param>
        /// <returns>a Preisreferenz, if anywhere delegated the artikel for this lieferanten, null otherwise.</returns>
        private Preisreferenz? TryGetLieferantPreisReferenz(string artikelNr, string lieferant)
        {
            // The cache is created on first use and kept for the life of the view model; nothing
            // here clears it, so database changes made later are not picked up.
            if (_lieferantPreisreferenzDict == null)
            {
                _lieferantPreisreferenzDict = new Dictionary<string, List<Preisreferenz>>();
            }
            // Empty inputs return null before any query, and nothing is cached for them.
            if (string.IsNullOrEmpty(artikelNr) || string.IsNullOrEmpty(lieferant))
            {
                return null;
            }
            // A supplier's references are queried only once. An empty result is cached too, so it
            // is not queried again.
            if (!_lieferantPreisreferenzDict.ContainsKey(lieferant))
            {
                // if the dict for the lieferant is not there, we have to get all conditions for the lieferant
                List<Beleg> preisreferenzen = _belegDbService.GetPreisreferenzForLieferant(lieferant);
                List<Preisreferenz> lieferantPreisreferenzen = new List<Preisreferenz>();
                foreach (var p in preisreferenzen)
                {
                    foreach (BelegPosition pos in p.Positionen)
                    {
                        // Only the first price per article is kept, in the order the service
                        // returns the documents and positions. A later document for the same
                        // article does not override it.
                        if (!lieferantPreisreferenzen.Any(r => r.Artikelnummer == pos.ArtikelNummerLieferant))
                        {
                            Preisreferenz r = new Preisreferenz()
                            {
                                Artikelnummer = pos.ArtikelNummerLieferant,
                                Lieferant = p.LieferantAdressKuerzel,
                                Projekt = p.ProjektNummer,
                                ReferenzArt = "L",
                                Preis = pos.NettoBetragEinzelpreisJePE,
                            };
                            lieferantPreisreferenzen.Add(r);
                        }
                    }
                }
                _lieferantPreisreferenzDict.Add(lieferant, lieferantPreisreferenzen);
            }
            // Returns the first cached entry for the article, or null when the supplier has no
            // reference for it.
            return _lieferantPreisreferenzDict[lieferant].FirstOrDefault(pr => pr.Artikelnummer == artikelNr);

        }

        /// <summary>
        /// Works like TryGetLieferantPreisReferenz, but the cache is keyed by project and then by
        /// supplier, and the query is limited to that pair. The entries are marked "P".
        /// </summary>
        private Preisreferenz? TryGetProjektPreisReferenz(string artikelNr, string projektNr, string lieferant)
        {
            if (_projektPreisreferenzDict == null)
            {
                _projektPreisreferenzDict = new Dictionary<string, Dictionary<string, List<Preisreferenz>>>();
            }
            // Invoices without a project number skip the project lookup, so GetData falls back to
            // the supplier reference.
            if (string.IsNullOrEmpty(artikelNr) || string.IsNullOrEmpty(projektNr) || string.IsNullOrEmpty(lieferant))
            {
                return null;
            }
            // The inner dictionary for the project is created empty here and filled per supplier
            // on demand below.
            if (!_projektPreisreferenzDict.ContainsKey(projektNr))
            {
                _projektPreisreferenzDict.Add(projektNr,
                                              new Dictionary<string, List<Preisreferenz>>());
            }
            var lieferantPreisreferenzen = _projektPreisreferenzDict[projektNr];
            if (!lieferantPreisreferenzen.ContainsKey(lieferant))
            {
                // if the dict for the lieferant is not there, we have to get all conditions for the projekt
                List<Beleg> preisreferenzen = _belegDbService.GetPreisreferenzForProjektNummer(projektNr, lieferant);
                List<Preisreferenz> projektPreisreferenzen = new List<Preisreferenz>();
                foreach (var p in preisreferenzen)
                {
                    foreach (BelegPosition pos in p.Positionen)
                    {
                        if (!projektPreisreferenzen.Any(r => r.Artikelnummer == pos.ArtikelNummerLieferant))
                        {
                            Preisreferenz r = new Preisreferenz()
                            {
                                Artikelnummer = pos.ArtikelNummerLieferant,
                                Lieferant = p.LieferantAdressKuerzel,
                                Projekt = p.ProjektNummer,
                                ReferenzArt = "P",
                                Preis = pos.NettoBetragEinzelpreisJePE,
                            };
                            projektPreisreferenzen.Add(r);
                        }
                    }
                }
                lieferantPreisreferenzen.Add(lieferant, projektPreisreferenzen);
            }
            return lieferantPreisreferenzen[lieferant].FirstOrDefault(pr => pr.Artikelnummer == artikelNr);
        }

        /// <summary>
        /// A null selection clears the lines; the PDF view is left as it is in that case.
        /// </summary>
        partial void OnSelectedPKChanged(PK_Zeile value)
        {
            if (value == null)
            {
                ClearPositionenList();
                return;
            }
            ShowPositionenList(value);
            TryShowPdf(value);
        }

        partial void OnSelectedLieferantChanged(LieferantInfos value)
        {
            if (value == null)
            {
                SelectedLieferantText = string.Empty;
                IsLieferantSelected = false;
            } else
            {
                SelectedLieferantText = value.AdrKuerzel;
                IsLieferantSelected = true;
            }
            // GetData runs on each change, so it always uses the current ProjektNr together with
            // the new supplier.
            GetData();
        }

        partial void OnProjektNrChanged(string value)
        {
            // Runs GetData even for an empty value, so removing the project reloads with the
            // supplier filter alone.
            IsProjektSelected = !string.IsNullOrEmpty(value);
            GetData();
        }

        private void ShowPositionenList(PK_Zeile pkZeile)
        {
            // The same list instance as the row, so both share any change made to the positions.
            PositionenList = pkZeile.Positionen;
        }

        private void ClearPositionenList()
        {
            PositionenList = new List<PK_Position>();
        }

        #region PDF-FileView

        /// <summary>
        /// Writes the invoice's stored file bytes to the temp folder and points the web view at
        /// that path. Missing files and any errors show a blank page instead.
        /// </summary>
        private void TryShowPdf(PK_Zeile zeile)
        {
            if (zeile == null)
            {
                PdfWebViewSource = new Uri("about:blank");
                return;
            }
            try
            {
                Datei? datei = _belegDbService.GetDateiForBelegId(zeile.BelegId);
                if (datei == null)
                {
                    PdfWebViewSource = new Uri("about:blank");
                    return;
                }
                // The file name is the BelegId in "N" format (32 hex digits, no hyphens, no
                // extension), so each invoice maps to one stable temp file.
                string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), zeile.BelegId.ToString("N"));
                // An existing temp file is reused as it is, so the bytes are written only once per
                // BelegId.
                if (!System.IO.File.Exists(path))
                {
                    byte[] data = datei.DateiDaten;
                    System.IO.File.WriteAllBytes(path, data);
                }
                // A rooted local path makes an absolute file URI that the web view can load.
                PdfWebViewSource = new Uri(path);
            } catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Anzeigen der PDF-Datei für Rechnung " + zeile.RechnungsNr);
                PdfWebViewSource = new Uri("about:blank");
            }
        }

        #endregion
    }
}
