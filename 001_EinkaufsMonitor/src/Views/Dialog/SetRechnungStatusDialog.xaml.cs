using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using Autofac;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Services;
using SolmeRo.Common;
using SolmeRo.CommonBL.Services;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Serilog;

namespace EinkaufsMonitor.Views.Dialog;

/// <summary>
/// Rechnung oder Gutschrift prüfen
/// </summary>
public sealed partial class SetRechnungStatusDialog : ContentDialog
{
    private readonly IBelegDbService _belegDbService;
    private readonly ISettingsService _settingsService;
    private BelegData _belegData;
    private PruefungStatus _orgSachlichStatus;
    private PruefungStatus _orgFachlichStatus;
    private string _orgSachlichGrund;
    private string _orgFachlichGrund;

    public SolmeRo.CommonBL.Data.Types.User User { get; set; }

    /// <summary>
    /// Erstellt eine neue Instanz des <see cref="SetRechnungStatusDialog" />-Dialogfelds und initialisiert die erforderlichen Dienste.
    /// </summary>
    /// <remarks>Dieser Konstruktor initialisiert das Dialogfeld, indem er erforderliche Dienste von der zentralisierten Abhängigkeitsinjektionscontainer abruft und setzt die anfängliche Größe des Containergitters
    /// </remarks>
    public SetRechnungStatusDialog()
    {
        // The services are resolved before InitializeComponent, because the XAML event handlers
        // may run as soon as the controls exist.
        _belegDbService = AppCommon.Container.Resolve<IBelegDbService>();
        _settingsService = AppCommon.Container.Resolve<ISettingsService>();
        InitializeComponent();
        ContainerGrid.Width = 500;
        ContainerGrid.Height = 500;
    }

    /// <summary>
    /// Ruft die Belegdaten ab, die als Quelle der Wahrheit dienen, oder legt diese fest.
    /// Bei Zuweisung wird die Methode <see cref="SetStatusFromBeleg"/> aufgerufen.
    /// </summary>
    public BelegData BelegData
    {
        get => _belegData;
        set
        {
            _belegData = value;
            SetStatusFromBeleg();
            // A freshly assigned receipt starts unchanged. The flags are only set to true in
            // UebernehmenClick.
            FachlichStatusChanged = false;
            SachlichStatusChanged = false;
        }
    }

    /// <summary>
    /// Ruft einen Wert ab oder legt einen Wert fest, der angibt, ob der fachliche Status geändert wurde.
    /// </summary>
    public bool FachlichStatusChanged { get; set; }

    /// <summary>
    /// Ruft einen Wert ab, der angibt, ob der sachliche Status geändert wurde, oder legt ihn fest.
    /// </summary>
    public bool SachlichStatusChanged { get; set; }

    /// <summary>
    /// Einstellung über Bearbeitung Anmerkungsfeld abgefragt. Kann Abteilungsabhängig sein
    /// aus Geschäftsführung.
    /// </summary>
    private bool _allowSachlichText = true;

    /// <summary>
    /// Bearbeitung Anmerkungsfeld fachlich, nur Geschäftsführung oder Abteilungsleitung der Abteilung.
    /// </summary>
    private bool _allowFachlichText = true;

    /// <summary>
    /// Status der Rechnung/ Ggutschrift setzen.
    /// </summary>
    private void SetStatusFromBeleg()
    {
        if (_belegData == null) return;

        if (_belegData.IsGutschrift)
        {
            Title = "Gutschrift prüfen";
            GutschriftStatusGrid.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            BorderGSRechnungsnummer.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            ContainerGrid.Height = 470;
            TextBoxGSRechnungsnummer.Text = _belegData.ReferenzBeleg;
        }
        else
        {
            Title = "Rechnung prüfen";
            GutschriftStatusGrid.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            BorderGSRechnungsnummer.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            ContainerGrid.Height = 470;

            GutschriftStatusComboBox.Items.Add("Keine Gutschrift");
            GutschriftStatusComboBox.Items.Add("Gutschrift anfordern");
            GutschriftStatusComboBox.Items.Add("Gutschrift erhalten");

            var gutschriftStatus = _belegData.GetGutschriftStatus();
            // The combo box index is cast directly to and from GutschriftStatus, so the order of
            // the three entries above must match the enum order. Index 1 is "Gutschrift
            // anfordern", which CheckValid and the selection handler rely on.
            GutschriftStatusComboBox.SelectedIndex = (int)gutschriftStatus;

            var betrag = _belegData.GetGutschriftAnfBetrag();
            if (betrag != 0.0M)
            {
                // The amount is shown only when one is stored. Zero leaves the field empty.
                TextBoxGutschriftBetrag.Text = betrag.ToString();
            }
        }

        // Wiedervorlage Anmerkung kann der AL ändern.
        if (User != null)
        {
            var depslist = User.Departments;
            bool isAg = User.UserRoles.Contains("Geschäftsführung");
            string abt = _belegData.KwpAbtNr;

            // && binds tighter than ||, so management may always edit. A department head may edit
            // only when the receipt's department is in their own list.
            if (isAg || User.UserRoles.Contains("Abteilungsleitung") && depslist.Contains(abt))
            {
                OptionsControlFachlich.IsEnabled = true;
                TextBoxGrundFachlich.IsEnabled = true;
            }
            else
            {
                OptionsControlFachlich.IsEnabled = false;
                TextBoxGrundFachlich.IsEnabled = false;
                _allowFachlichText = false;
            }
        }

        bool allowSachlich = _settingsService.GetBoolValue(EmKeys.AbtLeitungFreigabeSachlich);
        // A department head without the project lead role may not edit the technical approval
        // unless the setting allows it. _allowSachlichText stays false so that GroupSachlich_Checked
        // cannot re-enable TextBoxGrundSachlich later.
        if (User.UserRoles.Contains("Abteilungsleitung") && !User.UserRoles.Contains("Projektleitung") && !allowSachlich)
        {
            OptionsControlSachlich.IsEnabled = false;
            TextBoxGrundSachlich.IsEnabled = false;
            _allowSachlichText = false;
        }
        else
        {
            OptionsControlSachlich.IsEnabled = true;
            TextBoxGrundSachlich.IsEnabled = true;
        }

        // Sachlich
        _orgSachlichStatus = _belegData.GetSachlichStatus(out _orgSachlichGrund, out var _);
        // Setting IsChecked raises GroupSachlich_Checked, which clears TextBoxGrundSachlich for "Nicht geprüft" and
        // "Freigegeben". The reason is therefore assigned after the radio button, and
        // _allowSachlichText must already be set above.
        switch (_orgSachlichStatus)
        {
            case PruefungStatus.NichtGeprueft:
                NichtGeprueftSachlich.IsChecked = true;
                break;
            case PruefungStatus.NichtFreigegeben:
                NichtFreigegebenSachlich.IsChecked = true;
                TextBoxGrundSachlich.Text = _orgSachlichGrund;
                break;
            case PruefungStatus.FreigegebenMitAnmerkung:
                FreigegebenSachlichMitAnmerkung.IsChecked = true;
                TextBoxGrundSachlich.Text = _orgSachlichGrund;
                break;
            case PruefungStatus.Freigegeben:
                FreigegebenSachlich.IsChecked = true;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Fachlich
        _orgFachlichStatus = _belegData.GetFachlichStatus(out _orgFachlichGrund, out var _);
        switch (_orgFachlichStatus)
        {
            case PruefungStatus.NichtGeprueft:
                NichtGeprueftFachlich.IsChecked = true;
                break;
            case PruefungStatus.NichtFreigegeben:
                NichtFreigegebenFachlich.IsChecked = true;
                TextBoxGrundFachlich.Text = _orgFachlichGrund;
                break;
            case PruefungStatus.FreigegebenMitAnmerkung:
                FreigegebenFachlichMitAnmerkung.IsChecked = true;
                TextBoxGrundFachlich.Text = _orgFachlichGrund;
                break;
            case PruefungStatus.Freigegeben:
                FreigegebenFachlich.IsChecked = true;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void CancelClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
    }

    private void UebernehmenClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Gutschrift
        if (BelegData.IsGutschrift)
        {
            string rNr = TextBoxGSRechnungsnummer.Text;
            if (!string.IsNullOrEmpty(rNr))
            {
                var beleg = _belegDbService.GetRechnung(rNr);
                if (beleg == null)
                {
                    // Cancelling the button click keeps the dialog open. The red border and
                    // tooltip mark the unknown invoice number until a valid one is entered.
                    args.Cancel = true;
                    BorderGSRechnungsnummer.BorderBrush = new SolidColorBrush(Microsoft.UI.Colors.Red);
                    ToolTipService.SetToolTip(TextBoxGSRechnungsnummer, "Die Rechnung '" + TextBoxGSRechnungsnummer.Text + "' ist nicht vorhanden.");
                    return;
                }
                // The number returned by the lookup is stored, not the raw text that was typed.
                BelegData.ReferenzBeleg = beleg.BelegNummer;
                BorderGSRechnungsnummer.BorderBrush = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
                ToolTipService.SetToolTip(TextBoxGSRechnungsnummer, "");
            }
            else
            {
                // An empty field removes the link to the original invoice.
                BelegData.ReferenzBeleg = "";
            }
        }
        else
        {
            BelegData.SetGutschriftStatus((GutschriftStatus)GutschriftStatusComboBox.SelectedIndex);
            if (_belegData.GetGutschriftStatus() == GutschriftStatus.GutschriftAnfordern)
            {
                // The German culture reads a comma as the decimal separator, so "12,50" becomes
                // 12.50. If parsing fails, the previously stored amount is kept.
                if (decimal.TryParse(TextBoxGutschriftBetrag.Text, NumberStyles.Any, new CultureInfo("de"),
                        out var betrag))
                {
                    _belegData.SetGutschriftAnfBetrag(betrag);
                }
            }
        }

        // Sachlich
        var statusS = PruefungStatus.NichtGeprueft;
        var gruendeS = "";
        if (NichtFreigegebenSachlich.IsChecked == true)
        {
            statusS = PruefungStatus.NichtFreigegeben;
            gruendeS = TextBoxGrundSachlich.Text;
        }

        // The radio buttons share one group, so at most one of these checks matches. A status
        // without a reason keeps gruendeS empty.
        if (FreigegebenSachlichMitAnmerkung.IsChecked == true)
        {
            statusS = PruefungStatus.FreigegebenMitAnmerkung;
            gruendeS = TextBoxGrundSachlich.Text;
        }

        if (FreigegebenSachlich.IsChecked == true)
        {
            statusS = PruefungStatus.Freigegeben;
        }

        // Nur, wenn der Status sich geändert hat, die Props setzen.
        if (statusS != _orgSachlichStatus || gruendeS != _orgSachlichGrund)
        {
            BelegData.SetSachlichStatus(statusS, gruendeS, User.Abbreviation);
            SachlichStatusChanged = true;
        }

        // Fachlich
        var statusF = PruefungStatus.NichtGeprueft;
        var gruendeF = "";
        if (NichtFreigegebenFachlich.IsChecked == true)
        {
            statusF = PruefungStatus.NichtFreigegeben;
            gruendeF = TextBoxGrundFachlich.Text;
        }

        if (FreigegebenFachlichMitAnmerkung.IsChecked == true)
        {
            statusF = PruefungStatus.FreigegebenMitAnmerkung;
            gruendeF = TextBoxGrundFachlich.Text;
        }

        if (FreigegebenFachlich.IsChecked == true)
        {
            statusF = PruefungStatus.Freigegeben;
        }

        // Nur, wenn der Status sich geändert hat, die Props setzen.
        if (statusF != _orgFachlichStatus || gruendeF != _orgFachlichGrund)
        {
            BelegData.SetFachlichStatus(statusF, gruendeF, User.Abbreviation);
            FachlichStatusChanged = true;
        }
    }

    private void GroupSachlich_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if(sender == NichtFreigegebenSachlich || sender == FreigegebenSachlichMitAnmerkung )
        {
            TextBoxGrundSachlich.IsReadOnly = false;
            TextBoxGrundSachlich.IsEnabled = _allowSachlichText;


        }
        else
        {
            // Choosing a status without a reason empties and locks the text box, so an old reason
            // is not saved with it.
            TextBoxGrundSachlich.IsReadOnly = true;
            TextBoxGrundSachlich.IsEnabled = false;
            TextBoxGrundSachlich.Text = string.Empty;
        }
        CheckValid();
    }

    private void CheckValid()
    {
        try
        {
            // A reason is required only while its text box is enabled. A disabled or locked box
            // never blocks the primary button.
            bool sachlichValid = !TextBoxGrundSachlich.IsEnabled || TextBoxGrundSachlich.IsEnabled && !string.IsNullOrEmpty(TextBoxGrundSachlich.Text);
            bool fachlichValid = !TextBoxGrundFachlich.IsEnabled || TextBoxGrundFachlich.IsEnabled && !string.IsNullOrEmpty(TextBoxGrundFachlich.Text);
            bool gutschriftValid = true;
            // An amount is required only when a credit note is requested. A lone "," passes the
            // input filter but fails parsing here, so the button stays disabled.
            if (GutschriftStatusComboBox.SelectedIndex == 1)
            {
                if (decimal.TryParse(TextBoxGutschriftBetrag.Text, NumberStyles.Any, new CultureInfo("de"), out var _) == false)
                {
                    gutschriftValid = false;
                }
            }
            IsPrimaryButtonEnabled = sachlichValid && fachlichValid && gutschriftValid;
        }
        catch (Exception e)
        {
            Log.Error(e, "Fehler CheckValid SetRechnungsStatusDialog");
        }

    }

    private void GroupSachlich_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
    }

    private void GroupFachlich_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (sender == NichtFreigegebenFachlich || sender == FreigegebenFachlichMitAnmerkung)
        {
            // As with the technical check, the reason box is enabled for statuses that need a
            // reason only when the user may edit it.
            TextBoxGrundFachlich.IsReadOnly = false;
            TextBoxGrundFachlich.IsEnabled = _allowFachlichText;
        }
        else
        {
            TextBoxGrundFachlich.IsReadOnly = true;
            TextBoxGrundFachlich.IsEnabled = false;
            TextBoxGrundFachlich.Text = string.Empty;
        }
        CheckValid();
    }

    private void GroupFachlich_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
    }

    private void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        CheckValid();
    }

    private void OnTextBoxGutschriftChanged(object sender, TextChangedEventArgs e)
    {
        CheckValid();
    }

    /// <summary>
    /// Verhindert, dass der Text in einer <see cref="TextBox"/>-Steuerelement veränderbar ist, wenn der neue Text nicht mit einem Regulären Ausdruck übereinstimmt.
    /// </summary>
    /// <remarks>Diese Methode verwendet einen Regulären Ausdruck, um sicherzustellen, dass der neue Text nur Ziffern enthält und optional ein Komma, gefolgt von bis zu zwei Ziffern.
    /// </remarks>
    /// <param name="sender">Das <see cref="TextBox"/>-Steuerelement, das die Textänderung auslöst.</param>
    /// <param name="e">Die <see cref="TextBoxBeforeTextChangingEventArgs"/>, die den Text enthalten, der vor der Textänderung eingestellt wird.</param>
    private void PositiveCurrencyTextboxBeforeTextChanging(TextBox sender, TextBoxBeforeTextChangingEventArgs e)
    {
        if (string.IsNullOrEmpty(e.NewText)) return;
        // This accepts digits with an optional comma and at most two decimals, such as "123" or
        // "123,4". It rejects "1.000", "12,345" and any minus sign. An empty text is allowed so
        // the field can be cleared.
        Regex regex = new ("^\\d*(,(\\d{0,2}))?$");
        e.Cancel = !regex.IsMatch(e.NewText);
    }

    private void OnTextBoxGSRChanged(object sender, TextChangedEventArgs e)
    {
        CheckValid();
    }

    private void GutschriftStatusComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The amount can only be entered while "Gutschrift anfordern" is selected.
        TextBoxGutschriftBetrag.IsEnabled = GutschriftStatusComboBox.SelectedIndex == 1;
        CheckValid();
    }
}
