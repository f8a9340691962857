/*
 * Backs a view for checking delivery notes: it loads Lieferschein and Lieferavis belege for a date
 * range, then searches, filters and sorts them. It also shows the selected beleg's PDF and its
 * position-by-position match against the KWP order, and runs the workflows that change belege.
 * Data flows from GetBelege into the unfiltered _fullLieferscheinList, then through
 * SetFilteredLieferscheinList into the bound LieferscheinList. Changing the selection loads the
 * beleg's positions and stored match state into PositionenList via BefuelleAbgleichAnzeige. Most
 * actions persist through IBelegDbService, then reload or refilter and restore the selection by
 * ID. The _init flag must be set while properties are restored in bulk, so change handlers neither
 * refilter nor write settings back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EinkaufsMonitor.Services;
using EinkaufsMonitor.Views.Dialog;
using EinkaufsMonitorBL.Data.KWP;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services;
using SolmeRo.Common.ViewModels;
using SolmeRo.Common.Views;
using SolmeRo.CommonBL.Data.Types;
using SolmeRo.CommonBL.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Workflow = EinkaufsMonitorBL.Data.KWP.Workflow;

namespace EinkaufsMonitor.ViewModels
{
	[ObservableObject]
	public partial class LieferscheinPruefungViewModel : ViewModelBase
	{
		private readonly IBelegDbService _belegDbService;

		private readonly ILocalSettingsService _localSettingsService;

		private readonly IUserService _userService;

		private readonly IBestellungErzeugenService _bestellungErzeugenService;

		private readonly Workflow.IKwpErService _kwpErService;

		private readonly Workflow.IKwpBestellungAbgleichService _bestellungAbgleichService;

		private readonly Workflow.IKwpLieferungBuchungService _lieferungBuchungService;

		private readonly Workflow.IKwpDataToBstLager _kwpDataToBstLager;

		/// <summary>
		/// True only when the Materialverbuchung setting equals Option1. It is read once in the
		/// constructor and decides whether rows show the beleg-level Baustellenlager lock.
		/// </summary>
		private readonly bool _materialbuchungBaustellenlager;

		/// <summary>
		/// Filtered, sorted list bound to the view; it is replaced as a whole by
		/// SetFilteredLieferscheinList and never edited in place.
		/// </summary>
		[ObservableProperty]
		private List<BelegData> _lieferscheinList = new List<BelegData>();

        [ObservableProperty]
		private BelegData? _selectedLieferschein;

        /// <summary>
        /// Multi-selection that the bulk actions (assigning, merging, order creation) iterate
        /// directly.
        /// </summary>
        [ObservableProperty]
        private List<BelegData> _selectedLieferscheine = new List<BelegData>();

        [ObservableProperty]
        private bool _sortByLieferant;

        /// <summary>
        /// Stays at its default, DateTimeOffset.MinValue, until NavigatedTo replaces it with a
        /// start date three months back.
        /// </summary>
        [ObservableProperty]
        private DateTimeOffset _startDatum;

		/// <summary>
		/// MaxValue means no upper bound; GetBelege passes its date part on as the end of the
		/// range.
		/// </summary>
		[ObservableProperty]
		private DateTimeOffset _endeDatum = DateTimeOffset.MaxValue;

        /// <summary>
        /// The Text of each entry is what GetLocalSettings and SaveLocalSettings store for this
        /// filter, so renaming a text makes a previously stored choice stop matching.
        /// </summary>
        [ObservableProperty]
		private List<LieferscheinStatusFilter> _statusFilterList = new List<LieferscheinStatusFilter>
		{
			new LieferscheinStatusFilter
			{
				StatusFilterType = LieferscheinStatusFilterType.Alle,
				Text = "Alle"
			},
			new LieferscheinStatusFilter
			{
				StatusFilterType = LieferscheinStatusFilterType.Ungeprueft,
				Text = "Ungeprüft"
			},
			new LieferscheinStatusFilter
			{
				StatusFilterType = LieferscheinStatusFilterType.Freigegeben,
				Text = "Freigegeben"
			},
			new LieferscheinStatusFilter
			{
				StatusFilterType = LieferscheinStatusFilterType.Mangel,
				Text = "Mangel"
			}
		};

        [ObservableProperty]
		private LieferscheinStatusFilter? _selectedStatusFilter;

        /// <summary>
        /// Stored by enum name rather than by text, so these labels can change without breaking a
        /// saved choice.
        /// </summary>
        [ObservableProperty]
		private List<LieferscheinDateiTypFilter> _dateiTypFilterList = new List<LieferscheinDateiTypFilter>
		{
			new LieferscheinDateiTypFilter
			{
				FilterType = LieferscheinDateiTypFilterType.Alle,
				Text = "Alle"
			},
			new LieferscheinDateiTypFilter
			{
				FilterType = LieferscheinDateiTypFilterType.PdfVorhanden,
				Text = "PDF vorhanden"
			},
			new LieferscheinDateiTypFilter
			{
				FilterType = LieferscheinDateiTypFilterType.StrukturiertVorhanden,
				Text = "Strukturiert vorhanden"
			},
			new LieferscheinDateiTypFilter
			{
				FilterType = LieferscheinDateiTypFilterType.Kombiniert,
				Text = "Kombiniert"
			}
		};

        [ObservableProperty]
		private LieferscheinDateiTypFilter? _selectedDateiTypFilter;

        [ObservableProperty]
        private string _searchInputHeader;

        [ObservableProperty]
        private string _searchInputPlaceholder;

        [ObservableProperty]
        private string _searchText;

        [ObservableProperty]
		private List<RechnungSearchListItem> _searchList = new List<RechnungSearchListItem>();

        [ObservableProperty]
        private RechnungSearchListItem? _selectedSearch;

        /// <summary>
        /// When true, the status filter still applies while a search is active; the file-type
        /// filter applies either way.
        /// </summary>
        [ObservableProperty]
        private bool _sucheMitFilter;

        [ObservableProperty]
		private BelegInfos _belegInfos = new BelegInfos();

		/// <summary>
		/// Unfiltered result of the last GetBelege call and the source that every filter and search
		/// run starts from.
		/// </summary>
		private List<BelegData> _fullLieferscheinList = new List<BelegData>();

        [ObservableProperty]
        private string _kostentraeger2;

        [ObservableProperty]
        private Uri? _pdfWebViewSource;

		/// <summary>
		/// True while properties are restored in bulk; SetFilteredLieferscheinList and
		/// SaveLocalSettings return early while it is set.
		/// </summary>
		private bool _init;

        /// <summary>
        /// Rows for the selected beleg's match display; null when nothing is selected or loading
        /// the positions failed.
        /// </summary>
        [ObservableProperty]
		private List<PositionAbgleichRow>? _positionenList;

		[ObservableProperty]
		private PositionAbgleichRow? _currentPosition;

		/// <summary>
		/// Keys under which the view's filter, sort and search choices are kept in local settings
		/// between sessions.
		/// </summary>
		private const string statusFilterSettingKey = "LieferscheinPruefungViewModel_StatusFilter";

		private const string dateiTypFilterSettingKey = "LieferscheinPruefungViewModel_DateiTypFilter";

		private const string sortByLieferantSettingKey = "LieferscheinPruefungViewModel_SortByLieferant";

		private const string sucheMitFilterSettingKey = "LieferscheinPruefungViewModel_SucheMitFilter";

		private const string selectedSearchSettingKey = "LieferscheinPruefungViewModel_SelectedSearch";

		/// <summary>
		/// InitSearchList must run before GetLocalSettings, because the stored search type is
		/// looked up in SearchList. Both run inside the _init window, so restoring the properties
		/// fires no refilter and no settings write.
		/// </summary>
		public LieferscheinPruefungViewModel(IBelegDbService belegDbService, ILocalSettingsService localSettingsService, IUserService userService, IBestellungErzeugenService bestellungErzeugenService, Workflow.IKwpErService kwpErService, Workflow.IKwpBestellungAbgleichService bestellungAbgleichService, Workflow.IKwpLieferungBuchungService lieferungBuchungService, Workflow.IKwpDataToBstLager kwpDataToBstLager, ISettingsService settingsService)
		{
			_belegDbService = belegDbService;
			_localSettingsService = localSettingsService;
			_userService = userService;
			_bestellungErzeugenService = bestellungErzeugenService;
			_kwpErService = kwpErService;
			_bestellungAbgleichService = bestellungAbgleichService;
			_lieferungBuchungService = lieferungBuchungService;
			_kwpDataToBstLager = kwpDataToBstLager;
			_materialbuchungBaustellenlager = settingsService.GetValue(KwpKeys.Materialverbuchung, "") == KwpKeys.Materialverbuchung_Option1;
        _init = true;
			// The web view starts on a blank page until a beleg with a PDF is selected.
			PdfWebViewSource = new Uri("about:blank");
			InitSearchList();
			GetLocalSettings();
			_init = false;
		}

		/// <summary>
		/// Loads belege for the current range and fills missing filter defaults with _init set. It
		/// then refilters once in finally, so the list is built even when loading threw.
		/// </summary>
		public override void NavigatedTo()
		{
			_init = true;
			try
			{
				// default(DateTimeOffset) equals MinValue, so this only triggers when no start
				// date was set. For example, any day in the fifth month yields the first day of
				// the second month, at midnight with offset zero.
				if (StartDatum <= DateTimeOffset.MinValue)
				{
					DateTime dateTime = DateTime.Now.AddMonths(-3);
					StartDatum = new DateTimeOffset(dateTime.Year, dateTime.Month, 1, 0, 0, 0, TimeSpan.Zero);
				}
				GetBelege();
                // The status filter stays null when no stored setting matched in GetLocalSettings,
                // so it falls back to Alle here.
                if (SelectedStatusFilter == null)
                {
                    SelectedStatusFilter = StatusFilterList.FirstOrDefault((LieferscheinStatusFilter sf) => sf.StatusFilterType == LieferscheinStatusFilterType.Alle);
                }
                if (SelectedDateiTypFilter == null)
                {
                    SelectedDateiTypFilter = DateiTypFilterList.FirstOrDefault((LieferscheinDateiTypFilter f) => f.FilterType == LieferscheinDateiTypFilterType.Alle);
                }
            }
            catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim Navigieren zu LieferscheinPruefungViewModel");
			}
			finally
			{
				_init = false;
				SetFilteredLieferscheinList();
			}
		}

		/// <summary>
		/// The dialog reports the user's confirmation and, separately through its static
		/// StatusChanged flag, whether the status differs. The beleg is saved and the list
		/// refiltered only when both hold, since the status filter may now exclude it.
		/// </summary>
		[RelayCommand]
		public async Task SetStatus()
		{
			if (SelectedLieferschein == null)
			{
				return;
			}
			try
			{
				if (await SetLieferscheinStatus.SetLieferscheinStatusDialogAsync(SolmeRo.Common.AppCommon.MainRoot, SelectedLieferschein, _userService.CurrentUser!.Abbreviation) && SetLieferscheinStatus.StatusChanged)
				{
					_belegDbService.SaveBelegToDB(SelectedLieferschein);
					SetFilteredLieferscheinList();
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim Setzen des Lieferschein-Prüfungsstatus.");
			}
		}

		/// <summary>
		/// Re-runs the order match for the selected beleg, which AutoAbgleichForBeleg persists,
		/// then rebuilds the rows and refilters. A failed match returns null and leaves the display
		/// as it was.
		/// </summary>
		[RelayCommand]
		public void AutoAbgleich()
		{
			if (SelectedLieferschein == null)
			{
				return;
			}
			Workflow.BestellungAbgleichResult? bestellungAbgleichResult = AutoAbgleichForBeleg(SelectedLieferschein);
			if (bestellungAbgleichResult != null)
			{
				BefuelleAbgleichAnzeige(bestellungAbgleichResult);
				SetFilteredLieferscheinList();
			}
		}

		/// <summary>
		/// After order creation, matches every affected beleg that now has an order number and
		/// keeps the last non-null result. The display is refreshed only when exactly one beleg was
		/// passed and it is the selected one, because the kept result could otherwise belong to a
		/// different beleg.
		/// </summary>
		private void AbgleichNachBestellungsAnlage(List<BelegData>? belege)
		{
			if (belege == null)
			{
				return;
			}
			Workflow.BestellungAbgleichResult? bestellungAbgleichResult = null;
			foreach (BelegData item in belege.Where((BelegData b) => !string.IsNullOrEmpty(b.BestellNummer)))
			{
				bestellungAbgleichResult = AutoAbgleichForBeleg(item) ?? bestellungAbgleichResult;
			}
			if (bestellungAbgleichResult != null && SelectedLieferschein != null && belege.Count == 1 && belege[0].ID == SelectedLieferschein.ID)
			{
				BefuelleAbgleichAnzeige(bestellungAbgleichResult);
			}
		}

		/// <summary>
		/// Loads the positions and lets the match service pair them with order positions. It copies
		/// each entry's status and order key onto its delivery position, writes the header status
		/// with the current user's abbreviation, and saves the beleg. Entries without a delivery
		/// position, such as order lines missing from the note, change nothing. Any exception is
		/// logged and yields null, which callers treat as no new state.
		/// </summary>
		private Workflow.BestellungAbgleichResult? AutoAbgleichForBeleg(BelegData beleg)
		{
			if (beleg == null)
			{
				return null;
			}
			try
			{
				_belegDbService.LoadPositionen(beleg);
                var result = _bestellungAbgleichService.Abgleichen(beleg);
				foreach (Workflow.BestellungAbgleichEintrag eintrag in result.Eintraege)
				{
                    if (eintrag.UglPosition != null)
                    {
						eintrag.UglPosition.AbgleichStatus = eintrag.Status;
						// An entry with no matched order position sets BestKey to an empty string,
						// so a key from an earlier match does not survive.
						eintrag.UglPosition.BestKey = eintrag.BestellPosition?.BestKey ?? string.Empty;
					}
				}
				beleg.StatusAbgleich = new(result.HeaderStatus, result.Hinweis, _userService.CurrentUser?.Abbreviation ?? string.Empty);
				// Saved with saveAll: true, as elsewhere in this class whenever position fields
				// were changed, because the per-position AbgleichStatus and BestKey were just
				// updated.
				_belegDbService.SaveBelegToDB(beleg, saveAll: true);
				Log.Information("Auto-Abgleich {Beleg}/{Best}: HeaderStatus={Status}, Eintraege={Anz}", beleg.BelegNummer, beleg.BestellNummer, result.HeaderStatus, result.Eintraege.Count);
				return result;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim Auto-Abgleich für Lieferschein {Beleg}", beleg.BelegNummer);
			}
			return null;
		}

		/// <summary>
		/// Handles a beleg whose header says it was booked to the Baustellenlager while no position
		/// carries that flag. In that case every already-booked matched position is marked
		/// BstLagerGebucht in memory. This keeps those positions out of the Baustellenlager booking
		/// in VerbucheLieferscheinAsync and locks them in the rows. Nothing is saved here, and the
		/// header flag is ignored as soon as any position carries the flag.
		/// </summary>
		private static void MarkiereLegacyBstLager(BelegData? beleg, Workflow.BestellungAbgleichResult? zustand)
		{
			if (beleg == null || zustand == null || !beleg.KwpBstGebucht)
			{
				return;
			}
			List<BelegPosition>? positionen = beleg.Positionen;
			if (positionen != null && positionen.Any((BelegPosition p) => p.BstLagerGebucht))
			{
				return;
			}
			foreach (Workflow.BestellungAbgleichEintrag item in from e in zustand.Eintraege
				where e.UglPosition != null && e.IstGebucht
				select e)
			{
				item.UglPosition!.BstLagerGebucht = true;
			}
		}

		/// <summary>
		/// Precondition: SelectedLieferschein is non-null and result belongs to it, which every
		/// caller checks. Builds one row per match entry, including order lines without a delivery
		/// position, and copies the header status onto the selected beleg in memory only.
		/// </summary>
		private void BefuelleAbgleichAnzeige(Workflow.BestellungAbgleichResult result)
		{
			MarkiereLegacyBstLager(SelectedLieferschein, result);
            // Rows show the beleg-level Baustellenlager lock only when the Materialverbuchung
            // option is active.
            bool belegBstGebucht = _materialbuchungBaustellenlager && (SelectedLieferschein?.KwpBstGebucht ?? false);
            PositionenList = (from e in result.Eintraege
					select new PositionAbgleichRow
					{
						UglPosition = e.UglPosition,
						BestellPosition = e.BestellPosition,
						BereitsGeliefertMenge = e.BereitsGeliefertMenge,
                          AnzahlVorlieferungen = e.AnzahlVorlieferungen,
                          LetzteVorlieferungAm = e.LetzteVorlieferungAm,
                          IstGebucht = e.IstGebucht,
                          IstErVerknuepft = e.IstErVerknuepft,
                          ErRechNr = e.ErRechNr,
                          BelegBstGebucht = belegBstGebucht
					}).ToList();
            SelectedLieferschein!.StatusAbgleich = new(result.HeaderStatus, result.Hinweis, _userService.CurrentUser?.Abbreviation ?? string.Empty);
		}

		/// <summary>
		/// Works in two modes. A row without a delivery position (an order line missing from the
		/// note) gets a new position with the entered quantity. A row with one gets its effective
		/// quantity corrected, or is deleted when zero is entered. Locked rows are refused first.
		/// After any change the beleg is saved with its positions, and AutoAbgleich recomputes all
		/// statuses and rows.
		/// </summary>
		public async Task MengeLsKorrigierenAsync(PositionAbgleichRow? row)
		{
			if (row == null || SelectedLieferschein == null)
			{
				return;
			}
            if (row.BstLagerGebucht)
			{
				await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Korrektur nicht möglich", "Die Position ist bereits im Baustellenlager verbucht und kann nicht mehr geändert werden.");
				return;
			}
			if (row.IstGebucht || row.IstErVerknuepft)
			{
				await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Korrektur nicht möglich", "Die Position ist bereits gebucht oder ER-verknüpft und damit gesperrt.");
				return;
			}
			// A row with neither a delivery nor an order position has nothing to enter or correct,
			// so it is ignored without a message.
			bool eintragenModus = row.UglPosition == null;
			if (eintragenModus && row.BestellPosition == null)
			{
				return;
			}
			try
			{
				string einheit = row.MengenEinheit ?? string.Empty;
				decimal original = row.MengeLsOriginal ?? 0m;
				decimal aktuell = row.MengeLs ?? 0m;
				// The open quantity comes from OffenMenge, or else from the full ordered quantity.
				// It is clamped at zero, so an already over-delivered order line offers 0 instead
				// of a negative preset.
				decimal offen = (row.OffenMenge.HasValue ? ((decimal)row.OffenMenge.Value) : ((decimal)(row.MengeBest ?? 0f)));
				if (offen < 0m)
				{
					offen = 0m;
				}
				string titel = (eintragenModus ? "Liefermenge eintragen" : "Liefermenge korrigieren");
				string hinweis = (eintragenModus ? $"Pos {row.Pos} — {row.Artikel}\nBestellmenge: {(row.MengeBest ?? 0f):0.###} {einheit}, davon offen: {offen:0.###} {einheit}" : $"Pos {row.Pos} — {row.Artikel}\nLS-Menge laut Lieferant: {original:0.###} {einheit}");
				// The preset is formatted in the current culture, so under a comma-decimal culture
				// 2.5 shows as "2,5". The comma replacement below turns that back into "2.5" for
				// the invariant parse.
				string preset = (eintragenModus ? offen : aktuell).ToString("0.###", System.Globalization.CultureInfo.CurrentCulture);
				string? eingabe = await ModalView.InputStringDialogAsync(SolmeRo.Common.AppCommon.MainRoot, titel, hinweis, preset, "Übernehmen", "Abbrechen");
				// null means the dialog was cancelled; an empty string falls through to the parse
				// and is rejected as invalid.
				if (eingabe == null)
				{
					return;
				}
				eingabe = eingabe.Trim().Replace(",", ".");
				if (!decimal.TryParse(eingabe, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var neueMenge) || neueMenge < 0m)
				{
					await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Ungültige Eingabe", "Bitte eine Zahl ≥ 0 eingeben.");
					return;
				}
				if (eintragenModus)
				{
					// Entering zero for a missing order line means nothing was delivered, which
					// needs no position, so nothing changes.
					if (neueMenge == 0m)
					{
						return;
					}
					// The 0.001 tolerance absorbs rounding between the float or double open
					// quantity and the decimal input. With 10 open, 10.0005 is accepted without
					// asking, while 10.002 asks for confirmation.
					if (neueMenge > offen + 0.001m && (await ModalView.ConfirmationDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Überlieferung", $"Die eingegebene Menge {neueMenge:0.###} {einheit} übersteigt die offene " + $"Bestellmenge {offen:0.###} {einheit}.\nDie Position wird als Überlieferung " + "markiert und muss vor der Buchung bestätigt werden.\n\nTrotzdem übernehmen?", "Übernehmen", "", "Abbrechen") != true))
					{
						return;
					}
					EinkaufsMonitorBL.Data.KWP.Types.BestellPos bst = row.BestellPosition!;
					// The supplier position number comes from BestLfdNr when it is positive, else
					// from the PosNr string, else 0. For example, BestLfdNr null and PosNr "30"
					// gives 30.
					decimal posNr = (bst.BestLfdNr.HasValue && bst.BestLfdNr > 0) ? bst.BestLfdNr.Value : (decimal.TryParse(bst.PosNr, out var p) ? p : 0m);
					BelegPosition newPos = new BelegPosition
					{
						BelegId = SelectedLieferschein.ID,
						PositionsArt = PositionsArt.Normal,
						PositionsNummerLieferant = posNr,
						ArtikelNummerLieferant = bst.sArtNr ?? string.Empty,
						ArtikelName = bst.ArtLText ?? string.Empty,
						Mengeneinheit = bst.Einheit ?? string.Empty,
						Menge = neueMenge,
						BestKey = bst.BestKey ?? string.Empty
					};
					(SelectedLieferschein.Positionen ??= new List<BelegPosition>()).Add(newPos);
				}
				else if (neueMenge == 0m)
				{
					// Zero on an existing position removes it from the database and from the
					// in-memory list, so the next match sees that order line as undelivered.
					_belegDbService.DeleteBelegPosition(row.UglPosition);
					SelectedLieferschein.Positionen?.Remove(row.UglPosition);
				}
				else
				{
                    // EffektiveMenge stays null when the input equals the supplier's quantity, so
                    // the original counts again. For example, with an original of 12, input 12
                    // gives null and input 10 gives 10.
                    row.UglPosition!.EffektiveMenge = neueMenge == original ? null : neueMenge;
				}
				// saveAll is used because a position was added or changed; the following
				// AutoAbgleich reloads the positions and recomputes statuses from the saved data.
				_belegDbService.SaveBelegToDB(SelectedLieferschein, saveAll: true);
				AutoAbgleich();
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim {Modus} der LS-Menge fuer Pos {Pos}", eintragenModus ? "Eintragen" : "Korrigieren", row.Pos);
			}
		}

		/// <summary>
		/// Toggles one position between Ueberlieferung and ManuellOk. Confirming only works from
		/// Ueberlieferung and withdrawing only from ManuellOk, so a repeated action does nothing.
		/// The position is saved on its own, then the stored match state is reloaded rather than
		/// rerun, the rows are rebuilt and the beleg header is saved.
		/// </summary>
		public async Task UeberlieferungBestaetigenAsync(PositionAbgleichRow? row, bool bestaetigen)
		{
			if (row?.UglPosition == null || SelectedLieferschein == null)
			{
				return;
			}
            if (row.IstGebucht || row.IstErVerknuepft || row.BstLagerGebucht)
			{
				await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Nicht möglich", "Die Position ist bereits gebucht oder ER-verknüpft und damit gesperrt.");
				return;
			}
			try
			{
				if (bestaetigen)
				{
					if (row.Status != PositionAbgleichStatus.Ueberlieferung)
					{
						return;
					}
					string einheit = row.MengenEinheit ?? string.Empty;
					double offen = row.OffenMenge ?? 0.0;
					decimal ls = row.MengeLs ?? 0m;
					bool? ok = await ModalView.ConfirmationDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Überlieferung bestätigen", $"Pos {row.Pos} — {row.Artikel}\n\n" + $"LS-Menge {ls:0.###} {einheit} übersteigt die offene Bestellmenge {offen:0.###} {einheit}.\n" + "Nach der Bestätigung wird beim Verbuchen die volle LS-Menge als Lieferung gebucht.\n\n" + "Überlieferung bestätigen?", "Bestätigen", "", "Abbrechen");
					if (ok != true)
					{
						return;
					}
					row.UglPosition.AbgleichStatus = PositionAbgleichStatus.ManuellOk;
				}
				else
				{
					if (row.Status != PositionAbgleichStatus.ManuellOk)
					{
						return;
					}
					row.UglPosition.AbgleichStatus = PositionAbgleichStatus.Ueberlieferung;
				}
				// Saved before LadeAbgleichZustand, so the reloaded state already contains the new
				// position status.
				_belegDbService.SaveBelegPosition(row.UglPosition);
				Workflow.BestellungAbgleichResult result = _bestellungAbgleichService.LadeAbgleichZustand(SelectedLieferschein);
				// BefuelleAbgleichAnzeige sets the new header status on SelectedLieferschein, and
				// the following save persists it; swapping these two lines would store the old
				// header status.
				BefuelleAbgleichAnzeige(result);
				_belegDbService.SaveBelegToDB(SelectedLieferschein);
				SetFilteredLieferscheinList();
				Log.Information("Ueberlieferung Pos {Pos} auf {Beleg}: ManuellOk={Ok}", row.Pos, SelectedLieferschein.BelegNummer, bestaetigen);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim {Aktion} der Ueberlieferung fuer Pos {Pos}", bestaetigen ? "Bestaetigen" : "Zuruecknehmen", row.Pos);
			}
		}

		/// <summary>
		/// Creates an order position in the beleg's order for a delivery position that matched
		/// none, using the effective quantity when one is set. On success the new order key is
		/// written to the delivery position, and AutoAbgleich re-matches so the two are linked. A
		/// failed result shows the service's note and changes nothing locally.
		/// </summary>
		public async Task NeuanlageBestellPosAsync(PositionAbgleichRow? row)
		{
			if (row?.UglPosition == null || SelectedLieferschein == null)
			{
				return;
			}
			if (row.BestellPosition != null)
			{
				await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Nicht anwendbar", "Die Position ist bereits einer Bestellposition zugeordnet.");
				return;
			}
			if (string.IsNullOrWhiteSpace(SelectedLieferschein.BestellNummer))
			{
				await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Nicht möglich", "Dem Lieferschein ist keine Bestellnummer zugeordnet.");
				return;
			}
			try
			{
				decimal menge = row.UglPosition.EffektiveMenge ?? row.UglPosition.Menge;
				string artNr = row.UglPosition.ArtikelNummerLieferant ?? string.Empty;
				string artName = row.UglPosition.ArtikelName ?? string.Empty;
				string einheit = row.UglPosition.Mengeneinheit ?? string.Empty;
				bool? confirm = await ModalView.ConfirmationDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Neuanlage Bestellposition", $"In der Bestellung '{SelectedLieferschein.BestellNummer}' wird eine neue " + $"Bestellposition angelegt:\n\n  ArtNr:   {artNr}\n  Artikel: {artName}\n  Menge:   {menge:0.###} {einheit}\n\n" + "Fortfahren?", "Anlegen", "", "Abbrechen");
				if (confirm != true)
				{
					return;
				}
				string mitarb = _userService.CurrentUser?.Abbreviation ?? string.Empty;
				Workflow.BestellPosErgebnis result = _bestellungErzeugenService.NeuanlageBestellPos(SelectedLieferschein, row.UglPosition, mitarb);
				if (!result.Success)
				{
					await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler", string.IsNullOrEmpty(result.Hinweis) ? "BestellPos konnte nicht angelegt werden." : result.Hinweis);
					return;
				}
				Log.Information("Neue BestellPos {BestKey} (LfdNr {Lfd}) zu Bestellung {Best} angelegt", result.NewBestKey, result.NewBestLfdNr, SelectedLieferschein.BestellNummer);
				// The key on the position is what links it to the new order line in the next
				// match.
				row.UglPosition.BestKey = result.NewBestKey!;
				_belegDbService.SaveBelegPosition(row.UglPosition);
				AutoAbgleich();
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler NeuanlageBestellPosAsync fuer Pos {Pos}", row.Pos);
				await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler", "Unerwarteter Fehler: " + ex.Message);
			}
		}

		/// <summary>
		/// Assigns the chosen project lead to every selected beleg that is not yet booked as a
		/// delivery or to the Baustellenlager. Booked belege are skipped and counted, and the count
		/// is reported after the list is reloaded. Cancelling the dialog leaves everything
		/// unchanged.
		/// </summary>
		public async Task AssignSachbearbAsync()
		{
			try
			{
				User? user = await SelectProjektleitung.SelectProjektleitungDialogAsync(SolmeRo.Common.AppCommon.MainRoot);
				if (user == null)
				{
					return;
				}
				int verbuchteImSprung = 0;
				foreach (BelegData b in SelectedLieferscheine)
				{
					if (b.KwpBstGebucht || b.KwpLieferungGebucht)
					{
						verbuchteImSprung++;
						continue;
					}
					b.SetKwpSachbearb(user.Abbreviation);
					_belegDbService.SaveBelegToDB(b);
					Log.Information($"Lieferschein {b.BelegNummer} dem Projektleiter {user.Abbreviation} zugeordnet.");
				}
				GetBelege();
				SetFilteredLieferscheinList();
				if (verbuchteImSprung > 0)
				{
					await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Bereits gebucht", $"{verbuchteImSprung} bereits gebuchte(r) Lieferschein(e) wurde(n) nicht geändert.");
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim Zuweisen der Projektleitung.");
			}
		}

		/// <summary>
		/// Books a delivery note into KWP in stages. It first checks the order and LS numbers and
		/// redoes a stored match marked Fehlerhaft, then reloads the match state. It refuses when
		/// the order is missing or any delivery position lacks an order position. Finally it books
		/// eligible positions as a delivery and books delivered positions to the Baustellenlager.
		/// Each refusal shows a message and returns before anything is booked.
		/// </summary>
		public async Task VerbucheLieferscheinAsync(BelegData lieferschein)
		{
			if (lieferschein == null)
			{
				return;
			}
			try
            {
                if (string.IsNullOrWhiteSpace(lieferschein.BestellNummer))
                {
                    await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Buchung nicht möglich", "Dem Lieferschein ist keine Bestellnummer zugeordnet.");
                    return;
                }
                if (string.IsNullOrWhiteSpace(lieferschein.BelegNummer))
                {
                    await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Buchung nicht möglich", "Dem Lieferschein ist keine LS-Nummer zugeordnet. Bitte über das Kontextmenü 'LS-Nummer editieren' nachtragen.");
                    return;
                }

                // Positions must be loaded before the stored match status is read and before the
                // match state is built from them.
                _belegDbService.LoadPositionen(lieferschein);
				string? abgleichText = null;
				string? abgleichMitarb = null;
				// Only a stored Fehlerhaft header triggers a fresh, persisted match; any other
				// stored state is used as it is.
				if (lieferschein.GetAbgleichStatus(out abgleichText, out abgleichMitarb) == BestellungAbgleichStatus.Fehlerhaft)
				{
					AutoAbgleichForBeleg(lieferschein);
					if (SelectedLieferschein != null && SelectedLieferschein.ID == lieferschein.ID)
					{
						SetFilteredLieferscheinList();
					}
				}
				// The state is reloaded even after a re-match, so booking works from what is
				// stored.
				Workflow.BestellungAbgleichResult result = _bestellungAbgleichService.LadeAbgleichZustand(lieferschein);
				if (result.Bestellung == null)
				{
					await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Buchung nicht möglich"
						, string.IsNullOrEmpty(result.Hinweis) ? $"Bestellung '{lieferschein.BestellNummer}' nicht in KWP gefunden." : result.Hinweis);
					return;
				}
                var unzugeordnete = result.Eintraege
                    .Where(e => e.UglPosition != null && e.BestellPosition == null)
                    .ToList();
                if (unzugeordnete.Count > 0)
                {
                    // The position number is cast to int, so a number such as 10.5 is listed as
                    // 10.
                    string liste = string.Join("\n", unzugeordnete.Select(e => $"• Pos {(int)e.UglPosition!.PositionsNummerLieferant}: " + $"{e.UglPosition.ArtikelNummerLieferant} {e.UglPosition.ArtikelName}".Trim()));
                    await ModalView.MessageDialogAsync(
                        SolmeRo.Common.AppCommon.MainRoot,
                        "Buchung nicht möglich",
                        $"Der Lieferschein enthält {unzugeordnete.Count} Position(en) ohne zugeordnete " +
                        $"Bestellposition. Buchung wird nicht gestartet, bis alle LS-Positionen " +
                        $"einer Bestellposition zugeordnet sind:\n\n{liste}");
                    return;
                }
                List<Workflow.BestellungAbgleichEintrag> list = result.Eintraege;
				// Counts positions that can be booked as a delivery: matched on both sides, not
				// booked, not ER-linked, and in state Uebereinstimmung, ManuellOk or
				// Teillieferung. An Ueberlieferung must first be confirmed to ManuellOk, so it is
				// not counted.
				int buchbar = list.Count((Workflow.BestellungAbgleichEintrag e) => e.UglPosition != null && e.BestellPosition != null && !e.IstGebucht && !e.IstErVerknuepft && (e.Status == PositionAbgleichStatus.Uebereinstimmung || e.Status == PositionAbgleichStatus.ManuellOk || e.Status == PositionAbgleichStatus.Teillieferung));
				// Must run before bstBuchbar is built, so positions treated as already in the
				// Baustellenlager because of the header flag are excluded.
				MarkiereLegacyBstLager(lieferschein, result);
				// Positions already booked as a delivery but not yet in the Baustellenlager are
				// booked there with their effective quantity. This lets an earlier failed
				// Baustellenlager booking be repeated.
				IEnumerable<Workflow.BestellungAbgleichEintrag> bstBuchbar = from e in result.Eintraege
					where e.UglPosition != null && e.BestellPosition != null && e.IstGebucht && !e.UglPosition.BstLagerGebucht
					select e;
				List<Workflow.BstLagerBuchungsPosition> bstPositionen = (from e in bstBuchbar
					select new Workflow.BstLagerBuchungsPosition(e.UglPosition!, e.UglPosition!.EffektiveMenge ?? e.UglPosition.Menge)).ToList();
				if (buchbar == 0 && bstPositionen.Count == 0)
				{
					await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Nichts zu buchen", "Es gibt keine buchbaren Positionen (Übereinstimmung / Manuell OK / Teillieferung, noch nicht gebucht, nicht ER-verknüpft).");
					return;
				}
				string frage = ((buchbar > 0) ? $"{buchbar} Position(en) werden in KWP als Lieferung gebucht.\nÜberlieferungen werden übersprungen." : "Es gibt keine neu zu buchenden Lieferungspositionen.");
				if (bstPositionen.Count > 0)
				{
					frage += $"\n{bstPositionen.Count} bereits gebuchte Position(en) werden in das Baustellenlager nachgebucht.";
				}
				bool? antwort = await ModalView.ConfirmationDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Lieferschein verbuchen", frage + "\nFortfahren?", "Buchen", "", "Abbrechen");
				if (antwort != true)
				{
					return;
				}
				string mitarb = _userService.CurrentUser?.Abbreviation ?? string.Empty;
				// Starts as a success, so the case with only Baustellenlager positions runs on
				// without calling the delivery booking.
				Workflow.LieferungBuchungResult bresult = new Workflow.LieferungBuchungResult { Success = true };
				if (buchbar > 0)
				{
					bresult = _lieferungBuchungService.BucheLieferschein(lieferschein, result, mitarb);
					if (!bresult.Success)
					{
						await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler beim Buchen", string.IsNullOrEmpty(bresult.Hinweis) ? "Buchung fehlgeschlagen." : bresult.Hinweis);
						return;
					}
					// The header flag is set on the first run that books at least one position.
					// From then on it blocks LS-number edits, merging and project-lead assignment
					// for this beleg.
					if (bresult.Gebucht > 0 && !lieferschein.KwpLieferungGebucht)
					{
						lieferschein.KwpLieferungGebucht = true;
						_belegDbService.SaveBelegToDB(lieferschein);
						SetFilteredLieferscheinList();
					}
				}
				// Positions just booked as a delivery and the older leftover ones go to the
				// Baustellenlager in a single call; when that call fails, none of them are
				// counted.
				List<Workflow.BstLagerBuchungsPosition> alleBstPositionen = bresult.GebuchtePositionen.Concat(bstPositionen).ToList();
				int bstGebucht = 0;
				if (alleBstPositionen.Count > 0)
				{
					if (await _kwpDataToBstLager.Book(lieferschein, alleBstPositionen))
					{
						bstGebucht = alleBstPositionen.Count;
						SetFilteredLieferscheinList();
					}
                    else
                    {
						// The delivery booking stays in place. Those positions remain booked
						// without BstLagerGebucht, so a later run picks them up again through
						// bstBuchbar.
						await ModalView.MessageDialogAsync(
							SolmeRo.Common.AppCommon.MainRoot, 
							"Baustellenlager-Buchung fehlgeschlagen",
							$"Der Lieferschein '{lieferschein.BelegNummer}' wurde als " +
							$"Lieferung gebucht, konnte aber NICHT in das Baustellenlager " +
							$"gebucht werden. Die Baustellenlager-Buchung kann über 'LS verbuchen' nachgeholt werden. " +
							$"Bitte Log prüfen / Administrator kontaktieren.");
					}
                }
                // Only the selected beleg's rows are refreshed, because BefuelleAbgleichAnzeige
                // writes to SelectedLieferschein.
                if (SelectedLieferschein != null && SelectedLieferschein.ID == lieferschein.ID)
				{
					Workflow.BestellungAbgleichResult zustand = _bestellungAbgleichService.LadeAbgleichZustand(SelectedLieferschein);
					BefuelleAbgleichAnzeige(zustand);
				}
				string text = $"{bresult.Gebucht} Position(en) gebucht.";
				if (bstGebucht > 0)
				{
					text += $"\nBaustellenlager: {bstGebucht} Position(en) gebucht.";
				}
				// Adds up the four skip counters from the booking service. For example, 1 quantity
				// difference and 2 ER-linked give "Übersprungen: 3" with two detail lines;
				// counters at zero get no line.
				int uebersprungen = bresult.UebersprungenMengenDifferenz + bresult.UebersprungenSchonGebucht + bresult.UebersprungenErGesperrt + bresult.UebersprungenNichtBuchbar;
				if (uebersprungen > 0)
				{
					text += $"\n\nÜbersprungen: {uebersprungen}";
					if (bresult.UebersprungenMengenDifferenz > 0)
					{
						text += $"\n  Mengendifferenz: {bresult.UebersprungenMengenDifferenz}";
					}
					if (bresult.UebersprungenSchonGebucht > 0)
					{
						text += $"\n  bereits gebucht: {bresult.UebersprungenSchonGebucht}";
					}
					if (bresult.UebersprungenErGesperrt > 0)
					{
						text += $"\n  ER-verknüpft: {bresult.UebersprungenErGesperrt}";
					}
					if (bresult.UebersprungenNichtBuchbar > 0)
					{
						text += $"\n  nicht buchbar: {bresult.UebersprungenNichtBuchbar}";
					}
				}
				await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Lieferschein verbucht", text);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim Verbuchen des Lieferscheins {Beleg}", lieferschein?.BelegNummer);
				await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler", "Fehler beim Verbuchen: " + ex.Message);
			}
		}

		/// <summary>
		/// Deletes after confirmation. The selection is cleared first, which empties the rows and
		/// the viewer, and then the list is reloaded.
		/// </summary>
		public async Task DeleteLieferscheinAsync(BelegData lieferschein)
		{
			if (lieferschein == null)
			{
				return;
			}
			try
			{
				string text = "Der Lieferschein '" + lieferschein.BelegNummer + "' wird gelöscht! Sind Sie sicher?";
				bool? confirm = await ModalView.ConfirmationDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Lieferschein löschen", text, "Ja", "", "Abbrechen");
				if (confirm == true)
				{
					_belegDbService.DeleteBeleg(lieferschein);
					Log.Information("Lieferschein " + lieferschein.BelegNummer + " gelöscht.");
					SelectedLieferschein = null;
					GetBelege();
					SetFilteredLieferscheinList();
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim Löschen des Lieferscheins");
			}
		}

		/// <summary>
		/// Merges exactly two unbooked belege: the one with structured data is kept as the target
		/// and receives the files of the one that has only a PDF. File categories are reloaded from
		/// the database first, so the HasStrukturiert and HasAnschauung checks see the current
		/// files. For example, A with structured data and a PDF plus B with a PDF only gives target
		/// A and source B; two structured belege are refused.
		/// </summary>
		public async Task ZusammenfuehrenAsync()
		{
			try
			{
				List<BelegData> list = (from b in (SelectedLieferscheine ?? new List<BelegData>())
				where b != null
				select b).ToList();
				if (list.Count != 2)
				{
					await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Zusammenführen nicht möglich", "Bitte genau zwei Lieferscheine auswählen, die zusammengeführt werden sollen.");
					return;
				}
				if (list.Any((BelegData b) => b.KwpBstGebucht || b.KwpLieferungGebucht))
				{
					await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Zusammenführen nicht möglich", "Mindestens einer der Belege ist bereits verbucht und kann nicht zusammengeführt werden.");
					return;
				}
				Dictionary<Guid, HashSet<DateiKategorie>> alleKategorien = _belegDbService.GetDateiKategorienForBelegIds(list.Select((BelegData b) => b.ID));
				foreach (BelegData ka in list)
				{
					ka.DateiKategorien = (alleKategorien.TryGetValue(ka.ID, out HashSet<DateiKategorie>? k) ? k : null);
				}
				// A beleg with both structured data and a PDF counts as structured; nurPdf only
				// takes belege that have a viewable file and no structured data.
				List<BelegData> strukturierte = list.Where((BelegData b) => b.HasStrukturiert).ToList();
				List<BelegData> nurPdf = list.Where((BelegData b) => b.HasAnschauung && !b.HasStrukturiert).ToList();
				if (strukturierte.Count != 1 || nurPdf.Count != 1)
				{
					await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Zusammenführen nicht möglich", "Es muss genau ein Beleg mit strukturierten Daten (UGL) und ein reiner PDF-Beleg ausgewählt sein.");
					return;
				}
				BelegData ziel = strukturierte[0];
				BelegData quelle = nurPdf[0];
				bool? antwort = await ModalView.ConfirmationDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Belege zusammenführen", $"Die Datei(en) des Belegs '{quelle.BelegNummer}' werden dem Beleg " + $"'{ziel.BelegNummer}' (mit UGL-Daten) zugeordnet. Der PDF-Beleg wird " + "anschließend gelöscht.\n\nFortfahren?", "Zusammenführen", "", "Abbrechen");
				if (antwort != true)
				{
					return;
				}
				// Header fields are only filled where the target is empty, so a target value is
				// never overwritten by the source.
				if (string.IsNullOrEmpty(ziel.ProjektNummer) && !string.IsNullOrEmpty(quelle.ProjektNummer))
				{
					ziel.ProjektNummer = quelle.ProjektNummer;
				}
				if (string.IsNullOrEmpty(ziel.BestellNummer) && !string.IsNullOrEmpty(quelle.BestellNummer))
				{
					ziel.BestellNummer = quelle.BestellNummer;
				}
				if (string.IsNullOrEmpty(ziel.KundenauftragsText) && !string.IsNullOrEmpty(quelle.KundenauftragsText))
				{
					ziel.KundenauftragsText = quelle.KundenauftragsText;
				}
				// The target is saved before the merge, so the copied header fields are stored.
				_belegDbService.SaveBelegToDB(ziel);
				int merged = _belegDbService.MergeBelege(ziel.ID, quelle.ID);
				Log.Information("Belege zusammengeführt: Ziel {Ziel} <- Quelle {Quelle}, {N} Datei(en) übernommen.", ziel.BelegNummer, quelle.BelegNummer, merged);
				// The selection is cleared before reloading, so the display does not keep showing
				// a beleg from the old list.
				SelectedLieferschein = null;
				GetBelege();
				SetFilteredLieferscheinList();
				await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Belege zusammengeführt", $"{merged} Datei(en) wurden dem Lieferschein '{ziel.BelegNummer}' zugeordnet.");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim Zusammenführen der Belege");
				await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Fehler", "Fehler beim Zusammenführen: " + ex.Message);
			}
		}

		/// <summary>
		/// Changes the LS number of an unbooked beleg. Cancelling, blank input or an unchanged
		/// trimmed value saves nothing. Booking requires this number, which is why
		/// VerbucheLieferscheinAsync directs users here.
		/// </summary>
		public async Task EditLsNummerAsync(BelegData lieferschein)
		{
			if (lieferschein == null)
			{
				return;
			}
			try
			{
				if (lieferschein.KwpBstGebucht || lieferschein.KwpLieferungGebucht)
				{
					await ModalView.MessageDialogAsync(SolmeRo.Common.AppCommon.MainRoot, "Änderung nicht möglich", "Der Lieferschein ist bereits in KWP verbucht. Die LS-Nummer kann nicht mehr geändert werden.");
					return;
				}
				string alteNummer = lieferschein.BelegNummer ?? string.Empty;
				string? eingabe = await ModalView.InputStringDialogAsync(
					SolmeRo.Common.AppCommon.MainRoot, 
					"LS-Nummer editieren", 
					alteNummer, 
					"OK", 
					"Abbrechen");
				if (string.IsNullOrWhiteSpace(eingabe))
				{
					return;
				}
				eingabe = eingabe.Trim();
				if (eingabe == alteNummer)
				{
					return;
				}
				lieferschein.BelegNummer = eingabe;
				_belegDbService.SaveBelegToDB(lieferschein);
				Log.Information($"LS-Nummer geändert: '{alteNummer}' -> '{eingabe}' (ID {lieferschein.ID}).");
				GetBelege();
				SetFilteredLieferscheinList();
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim Editieren der LS-Nummer");
			}
		}

        /// <summary>
        /// Applies the order number chosen in the dialog, read from its static properties, to every
        /// selected beleg whose number differs. The project number is only overwritten when the
        /// dialog provided one. Each changed beleg is saved, checked by CheckProjektBestellNr and
        /// then matched against its new order. Unchanged belege are neither saved nor re-matched.
        /// </summary>
        public async Task AssignBestellNummerAsync()
		{
			try
            {
				if (await SelectBestellNummer.SelectBestellNummerDialogAsync(SolmeRo.Common.AppCommon.MainRoot))
				{
					List<BelegData> lieferscheine = new List<BelegData>();
                    foreach (BelegData r in SelectedLieferscheine)
					{
						string newBestellNummer = SelectBestellNummer.BestellNummer;
						if (r.BestellNummer != newBestellNummer)
						{
							r.BestellNummer = newBestellNummer;
							if (!string.IsNullOrEmpty(SelectBestellNummer.ProjektNummer!))
							{
								r.ProjektNummer = SelectBestellNummer.ProjektNummer!;
							}
							_belegDbService.SaveBelegToDB(r);
							_kwpErService.CheckProjektBestellNr(r);
							lieferscheine.Add(r);
							Log.Information($"Lieferschein {r.BelegNummer} zur Bestellung {r.BestellNummer} zugeordnet.");
						}
					}
					// Auto-Abgleich fuer jeden neu zugeordneten Beleg ausfuehren.
					Workflow.BestellungAbgleichResult? result = null;
					foreach (BelegData l in lieferscheine)
					{
						result = AutoAbgleichForBeleg(l) ?? result;
					}
					GetBelege();
					// As in AbgleichNachBestellungsAnlage, the rows are refreshed only when one
					// beleg changed and it is the selected one. The refilter afterwards swaps in
					// the reloaded instance by ID.
					if (result != null && SelectedLieferschein != null && lieferscheine.Count == 1 && lieferscheine[0].ID == SelectedLieferschein.ID)
					{
						BefuelleAbgleichAnzeige(result);
					}
					SetFilteredLieferscheinList();
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "AssignBestellNummerAsync");
			}
		}

		/// <summary>
		/// Follows the same pattern for the project number. An empty dialog result cancels, and
		/// only belege with a different number are saved and checked.
		/// </summary>
		public async Task AssignProjektNummerAsync()
		{
			try
			{
				string projektNummer = await SelectProjekt.SelectProjektDialogAsync(SolmeRo.Common.AppCommon.MainRoot);
				if (string.IsNullOrEmpty(projektNummer))
				{
					return;
				}
				foreach (BelegData r in SelectedLieferscheine)
				{
					if (r.ProjektNummer != projektNummer)
					{
						r.ProjektNummer = projektNummer;
						_belegDbService.SaveBelegToDB(r);
						_kwpErService.CheckProjektBestellNr(r);
						Log.Information($"Lieferschein {r.BelegNummer} zum Projekt {projektNummer} zugeordnet.");
					}
				}
				GetBelege();
				SetFilteredLieferscheinList();
			}
			catch (Exception ex)
			{
				Log.Error(ex, "AssignProjektNummerAsync");
			}
		}

		/// <summary>
		/// Reloads for the range chosen in the dialog; cancelling keeps both the range and the
		/// list.
		/// </summary>
		[RelayCommand]
		private async Task RefreshData()
		{
            if (await RefreshDialog.RefreshDialogAsync(SolmeRo.Common.AppCommon.MainRoot, StartDatum, EndeDatum))
            {
				StartDatum = RefreshDialog.VonDatum;
				EndeDatum = RefreshDialog.BisDatum;
				GetBelege();
				SetFilteredLieferscheinList();
			}
		}

		/// <summary>
		/// Creates orders for the selected belege once the service accepts all of them, then
		/// matches those that received an order number. The selection is copied before the await,
		/// so the match and the reload work on the same belege even if the bound selection changes
		/// meanwhile.
		/// </summary>
		[RelayCommand]
		private async Task BestellungErzeugen()
		{
			try
			{
				if (!await _bestellungErzeugenService.CheckAlleBelegeValid(SelectedLieferscheine))
				{
					return;
				}
				List<BelegData> betroffene = SelectedLieferscheine.ToList();
				await _bestellungErzeugenService.ErzeugeBestellungen(betroffene);
				AbgleichNachBestellungsAnlage(betroffene);
				GetBelege();
				SetFilteredLieferscheinList();
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim Erzeugen der Bestellung.");
			}
		}

		/// <summary>
		/// Same flow as BestellungErzeugen, with bestellungMitLieferung set for the order service.
		/// </summary>
		[RelayCommand]
		private async Task BestellungMitLieferungErzeugen()
		{
			try
			{
				if (!await _bestellungErzeugenService.CheckAlleBelegeValid(SelectedLieferscheine))
				{
					return;
				}
				List<BelegData> betroffene = SelectedLieferscheine.ToList();
				await _bestellungErzeugenService.ErzeugeBestellungen(betroffene, bestellungMitLieferung: true);
				AbgleichNachBestellungsAnlage(betroffene);
				GetBelege();
				SetFilteredLieferscheinList();
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim Erzeugen der Bestellung mit Lieferung.");
			}
		}

        /// <summary>
        /// Loads belege in the date range, keeps only Lieferschein_LF and Lieferavis_LS, and wraps
        /// them as BelegData. File type and file categories are fetched in one batch each by ID,
        /// and belege without files get null. Only _fullLieferscheinList changes, so callers must
        /// run SetFilteredLieferscheinList afterwards to update the view.
        /// </summary>
        private void GetBelege()
        {
            try
            {
                string belegArtLF = BelegArtHandler.FromBelegArt(BelegArt.Lieferschein_LF);
                string belegArtLS = BelegArtHandler.FromBelegArt(BelegArt.Lieferavis_LS);
                // With the EndeDatum default of MaxValue this is the date part of MaxValue, which
                // sets no effective end limit.
                DateTime niegende = (EndeDatum > DateTimeOffset.MinValue) ? EndeDatum.Date : DateTime.MaxValue;
                List<Beleg> belegeAbStartDatum = _belegDbService.GetBelegeAbStartDatumBisEndeDatum(StartDatum.Date, niegende);
                belegeAbStartDatum = belegeAbStartDatum.Where(b => b.BelegArt == belegArtLF || b.BelegArt == belegArtLS).ToList();
                _fullLieferscheinList = belegeAbStartDatum.Select((Beleg b) => new BelegData(b)).ToList();
                Dictionary<Guid, string> dateiTypenVonBelegenIds = _belegDbService.GetDateiTypenForBelegIds(_fullLieferscheinList.Select(b => b.ID));
                Dictionary<Guid, HashSet<DateiKategorie>> dateiKategorienVonBelegenIds = _belegDbService.GetDateiKategorienForBelegIds(_fullLieferscheinList.Select(b => b.ID));
                foreach (BelegData item in _fullLieferscheinList)
                {
                    item.DateiTyp = (dateiTypenVonBelegenIds.TryGetValue(item.ID, out string? dateiTyp) ? dateiTyp : null);
                    item.DateiKategorien = (dateiKategorienVonBelegenIds.TryGetValue(item.ID, out HashSet<DateiKategorie>? dateiKategorien) ? dateiKategorien : null);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fehler beim Abrufen der Lieferscheine.");
            }
        }

        /// <summary>
        /// Applies, in order, the active search, the status filter, the file-type filter and the
        /// sort to _fullLieferscheinList, then restores the selection by ID. The status filter is
        /// skipped during an active search unless SucheMitFilter is on, while the file-type filter
        /// always applies. Does nothing while _init is set.
        /// </summary>
        private void SetFilteredLieferscheinList()
		{
			try
			{
				if (_init)
				{
					return;
				}
				// The selection is remembered by ID because GetBelege creates new BelegData
				// instances. Looking up the ID finds the new instance, and assigning it triggers
				// OnSelectedLieferscheinChanged, which reloads rows and PDF. If filtering removed
				// the beleg, the selection becomes null.
				Guid lastSelectedId = SelectedLieferschein?.ID ?? Guid.Empty;
				LieferscheinList = null;
				List<BelegData> filteredList = _fullLieferscheinList;
				bool istSucheAktiv = false;
				// A search only counts when the text meets the minimum length of the selected
				// search type; shorter text is treated as if it were empty.
				if (!string.IsNullOrWhiteSpace(SearchText) && IsValidSearchText(SearchText))
				{
					istSucheAktiv = true;
					filteredList = SelectedSearch!.Func(filteredList);
				}
				if (SelectedStatusFilter != null && SelectedStatusFilter.StatusFilterType != LieferscheinStatusFilterType.Alle && (!istSucheAktiv || SucheMitFilter))
				{
					switch (SelectedStatusFilter.StatusFilterType)
					{
					case LieferscheinStatusFilterType.Ungeprueft:
						// GetLieferscheinStatus's two out values are discarded here; only the
						// returned status is compared.
						filteredList = filteredList.Where((BelegData b) => b.GetLieferscheinStatus(out var _, out var _) == LieferscheinPruefungStatus.NichtGeprueft).ToList();
						break;
					case LieferscheinStatusFilterType.Freigegeben:
						filteredList = filteredList.Where((BelegData b) => b.GetLieferscheinStatus(out var _, out var _) == LieferscheinPruefungStatus.Freigegeben).ToList();
						break;
					case LieferscheinStatusFilterType.Mangel:
						filteredList = filteredList.Where((BelegData b) => b.GetLieferscheinStatus(out var _, out var _) == LieferscheinPruefungStatus.Mangel).ToList();
						break;
					}
				}
				if (SelectedDateiTypFilter != null && SelectedDateiTypFilter.FilterType != LieferscheinDateiTypFilterType.Alle)
				{
					switch (SelectedDateiTypFilter.FilterType)
					{
					case LieferscheinDateiTypFilterType.PdfVorhanden:
						filteredList = filteredList.Where((BelegData b) => b.HasAnschauung).ToList();
						break;
					case LieferscheinDateiTypFilterType.StrukturiertVorhanden:
						filteredList = filteredList.Where((BelegData b) => b.HasStrukturiert).ToList();
						break;
					case LieferscheinDateiTypFilterType.Kombiniert:
						// Kombiniert needs both a viewable file and structured data on the same
						// beleg.
						filteredList = filteredList.Where((BelegData b) => b.HasAnschauung && b.HasStrukturiert).ToList();
						break;
					}
				}
				// Sorts by supplier short name and then document date, or by date alone. OrderBy
				// is stable, so equal keys keep their filtered order.
				filteredList = (SortByLieferant ? filteredList.OrderBy((BelegData b) => b.LieferantAdressKuerzel).ThenBy((BelegData b) => b.BelegDatum).ToList() : filteredList.OrderBy((BelegData b) => b.BelegDatum).ToList());
				LieferscheinList = filteredList;
				SelectedLieferschein = ((lastSelectedId != Guid.Empty) ? LieferscheinList.FirstOrDefault((BelegData r) => r.ID == lastSelectedId) : null);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim Setzen der gefilterten Lieferscheinliste!");
			}
		}

		/// <summary>
		/// Each entry pairs a search type with its filter function and a minimum input length: 2
		/// characters for supplier and 3 for every other type.
		/// </summary>
		private void InitSearchList()
		{
			SearchList = new List<RechnungSearchListItem>
			{
				new RechnungSearchListItem
				{
					Name = "Lieferant",
					Typ = RechnungSearchType.Lieferant,
					Func = SearchLieferant,
					MinSearchLength = 2
				},
				new RechnungSearchListItem
				{
					Name = "Projektnummer",
					Typ = RechnungSearchType.Projektnummer,
					Func = SearchProjektNummer,
					MinSearchLength = 3
				},
				new RechnungSearchListItem
				{
					Name = "Bestellnummer",
					Typ = RechnungSearchType.Bestellnummer,
					Func = SearchBestellNummer,
					MinSearchLength = 3
				},
				new RechnungSearchListItem
				{
					Name = "Lieferscheinnummer",
					Typ = RechnungSearchType.Lieferscheinnummer,
					Func = SearchLieferscheinnummer,
					MinSearchLength = 3
				}
			};
		}

		/// <summary>
		/// Case-insensitive substring match on either the supplier short name or Name1; for
		/// example, "ab" matches a short name "XAB1".
		/// </summary>
		private List<BelegData> SearchLieferant(List<BelegData> belege)
		{
			return belege.Where((BelegData b) => 
				(!string.IsNullOrEmpty(b.LieferantAdressKuerzel) && b.LieferantAdressKuerzel
				.ToLower().Contains(SearchText!.ToLower())) || 
					(!string.IsNullOrEmpty(b.LieferantName1) && b.LieferantName1
				.ToLower().Contains(SearchText!.ToLower()))).ToList();
		}

		private List<BelegData> SearchProjektNummer(List<BelegData> belege)
		{
			return belege.Where((BelegData b) => !string.IsNullOrEmpty(b.ProjektNummer) && b.ProjektNummer!.ToLower().Contains(SearchText!.ToLower())).ToList();
		}

		private List<BelegData> SearchBestellNummer(List<BelegData> belege)
		{
			return belege.Where((BelegData b) => !string.IsNullOrEmpty(b.BestellNummer) && b.BestellNummer!.ToLower().Contains(SearchText!.ToLower())).ToList();
		}

		/// <summary>
		/// Matches either the process number or the beleg number, so both identifiers can be
		/// searched with one input.
		/// </summary>
		private List<BelegData> SearchLieferscheinnummer(List<BelegData> belege)
		{
			string searchTextLower = SearchText!.ToLower();
			return belege.Where((BelegData b) => (!string.IsNullOrEmpty(b.VorgangsNummer) && b.VorgangsNummer.ToLower().Contains(searchTextLower)) || (!string.IsNullOrEmpty(b.BelegNummer) && b.BelegNummer.ToLower().Contains(searchTextLower))).ToList();
		}

		/// <summary>
		/// The minimum length comes from the selected search type, or is 3 when none is selected.
		/// For example, "ab" is enough for Lieferant (2) but not for Projektnummer (3).
		/// </summary>
		private bool IsValidSearchText(string value)
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				RechnungSearchListItem? selectedSearch = SelectedSearch;
				return value.Length >= ((selectedSearch != null) ? selectedSearch!.MinSearchLength : 3);
			}
			return false;
		}

		/// <summary>
		/// Restores the status filter by its Text, with no fallback, so it may stay null until
		/// NavigatedTo. The file-type filter and search type are restored by enum name and fall
		/// back to Alle and Lieferscheinnummer when nothing or an unknown value is stored.
		/// </summary>
		private void GetLocalSettings()
		{
			string statusFilterText = _localSettingsService.GetValue(statusFilterSettingKey, "");
			if (!string.IsNullOrEmpty(statusFilterText))
			{
				SelectedStatusFilter = StatusFilterList.FirstOrDefault((LieferscheinStatusFilter sf) => sf.Text == statusFilterText);
			}
			string dateiTypFilterText = _localSettingsService.GetValue(dateiTypFilterSettingKey, "");
			SelectedDateiTypFilter = ((!string.IsNullOrEmpty(dateiTypFilterText)) ? (DateiTypFilterList.FirstOrDefault((LieferscheinDateiTypFilter f) => f.FilterType.ToString() == dateiTypFilterText) ?? DateiTypFilterList.FirstOrDefault((LieferscheinDateiTypFilter f) => f.FilterType == LieferscheinDateiTypFilterType.Alle)) : DateiTypFilterList.FirstOrDefault((LieferscheinDateiTypFilter f) => f.FilterType == LieferscheinDateiTypFilterType.Alle));
			SortByLieferant = _localSettingsService.GetBoolValue(sortByLieferantSettingKey);
			SucheMitFilter = _localSettingsService.GetBoolValue(sucheMitFilterSettingKey);
			string selectedSearchText = _localSettingsService.GetValue(selectedSearchSettingKey, "");
			SelectedSearch = ((!string.IsNullOrEmpty(selectedSearchText)) ? (SearchList.FirstOrDefault((RechnungSearchListItem s) => s.Typ.ToString() == selectedSearchText) ?? SearchList.FirstOrDefault((RechnungSearchListItem s) => s.Typ == RechnungSearchType.Lieferscheinnummer)) : SearchList.FirstOrDefault((RechnungSearchListItem s) => s.Typ == RechnungSearchType.Lieferscheinnummer));
		}

		/// <summary>
		/// Writes every choice at once whenever one of them changes; skipped while _init is set, so
		/// restoring the choices does not write them straight back.
		/// </summary>
		private void SaveLocalSettings()
		{
			if (!_init)
			{
				if (SelectedStatusFilter != null)
				{
					_localSettingsService.SetValue(statusFilterSettingKey, SelectedStatusFilter.Text);
				}
				if (SelectedDateiTypFilter != null)
				{
					_localSettingsService.SetValue(dateiTypFilterSettingKey, SelectedDateiTypFilter.FilterType.ToString());
				}
				_localSettingsService.SetBoolValue(sortByLieferantSettingKey, SortByLieferant);
				_localSettingsService.SetBoolValue(sucheMitFilterSettingKey, SucheMitFilter);
				if (SelectedSearch != null)
				{
					_localSettingsService.SetValue(selectedSearchSettingKey, SelectedSearch!.Typ.ToString());
				}
			}
		}

		/// <summary>
		/// A new selection loads its positions and stored match state into the rows and shows its
		/// PDF; the PDF is shown even when loading the positions failed. Clearing the selection
		/// empties the rows, the current position and the viewer.
		/// </summary>
		partial void OnSelectedLieferscheinChanged(BelegData? value)
		{
			if (value == null)
			{
				PositionenList = null;
				CurrentPosition = null;
				TryShowPdf(null);
				return;
			}
			try
			{
				_belegDbService.LoadPositionen(value);
				Workflow.BestellungAbgleichResult result = _bestellungAbgleichService.LadeAbgleichZustand(value);
				BefuelleAbgleichAnzeige(result);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim Laden der Lieferschein-Positionen");
				PositionenList = null;
			}
			TryShowPdf(value);
		}

		partial void OnSortByLieferantChanged(bool value)
		{
			SaveLocalSettings();
			SetFilteredLieferscheinList();
		}

		partial void OnSelectedStatusFilterChanged(LieferscheinStatusFilter? value)
		{
			SaveLocalSettings();
			SetFilteredLieferscheinList();
		}

		partial void OnSelectedDateiTypFilterChanged(LieferscheinDateiTypFilter? value)
		{
			SaveLocalSettings();
			SetFilteredLieferscheinList();
		}

		/// <summary>
		/// Non-blank text below the minimum length leaves the current list untouched. With a
		/// minimum of 3, typing "1" and then "12" keeps the old result until "123" filters. Blank
		/// text refilters to drop the search.
		/// </summary>
		partial void OnSearchTextChanged(string value)
		{
			if (!string.IsNullOrWhiteSpace(value) && !IsValidSearchText(value))
			{
				return;
			}
			SetFilteredLieferscheinList();
		}

		/// <summary>
		/// Switching the search type clears the text, whose change handler refilters without a
		/// search, and updates the input header and placeholder.
		/// </summary>
		partial void OnSelectedSearchChanged(RechnungSearchListItem? value)
		{
			SearchInputHeader = "Suche " + value!.Name;
			SearchText = string.Empty;
			SearchInputPlaceholder = $"mindestens {value.MinSearchLength} Zeichen";
			SaveLocalSettings();
		}

		partial void OnSucheMitFilterChanged(bool value)
		{
			SaveLocalSettings();
			SetFilteredLieferscheinList();
		}

		/// <summary>
		/// Shows the file only when its type is "zugferd" or contains "pdf", compared
		/// case-insensitively; otherwise, or on any error, the viewer goes blank. The content is
		/// written to a temp file named by the first 12 hex characters of its SHA-256. It is only
		/// written when that file is missing, so the same document reuses one file.
		/// </summary>
		private void TryShowPdf(Beleg? beleg)
		{
			if (beleg == null)
			{
				PdfWebViewSource = new Uri("about:blank");
				return;
			}
			try
			{
				_belegDbService.LoadDatei(beleg);
				if (beleg.Datei == null || beleg.Datei!.DateiTyp == null || (!(beleg.Datei!.DateiTyp!.ToLower() == "zugferd") && !beleg.Datei!.DateiTyp!.ToLower().Contains("pdf")))
				{
					PdfWebViewSource = new Uri("about:blank");
					Log.Information("Keine PDF Daten zur Anzeige vorhanden!");
				}
				else
				{
					byte[] dateiDaten = beleg.Datei!.DateiDaten;
					using System.Security.Cryptography.SHA256 algorithm = System.Security.Cryptography.SHA256.Create();
					string hashName = BitConverter.ToString(algorithm.ComputeHash(dateiDaten)).Replace("-", "").ToLower().Substring(0, 12);
					string tempPdfDir = GetTempPdfDir();
					if (!System.IO.Directory.Exists(tempPdfDir))
					{
						SolmeRo.CommonBL.Helper.FileEx.EnsureDirectoryExists(tempPdfDir);
					}
					string pdfPath = System.IO.Path.Combine(tempPdfDir, hashName + ".pdf");
					if (!System.IO.File.Exists(pdfPath))
					{
						System.IO.File.WriteAllBytes(pdfPath, dateiDaten);
					}
					// An absolute local path gives a file URI that the web view can open.
					PdfWebViewSource = new Uri(pdfPath);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Fehler beim Anzeigen der PDF-Datei für Lieferschein " + beleg.BelegNummer);
				PdfWebViewSource = new Uri("about:blank");
			}
		}

		/// <summary>
		/// A fixed subfolder of the user's temp path, shared by every beleg viewed here.
		/// </summary>
		private static string GetTempPdfDir()
		{
			return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SolmeRo", "Einkaufsmonitor", "TempPDFViewLS");
		}
	}
}
