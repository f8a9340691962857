/*
 * Runs a dialog for editing an invoice record. Assigning BelegData copies its values into the text
 * boxes, and for ZUGFeRD files it locks the fields that come from the invoice file. While the user
 * types, handlers check or reshape date, amount and digit input and keep linked fields in step:
 * gross to net, and discount amount to discount percent. The primary button checks the entries and
 * only then writes the boxes back into the same BelegData object; if a check fails, the dialog
 * stays open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Autofac;
using EinkaufsMonitorBL.Data.KWP;
using EinkaufsMonitor.Setting.BelegErfassung;
using EinkaufsMonitorBL.Data.Types.HT;
using SolmeRo.Common;
using SolmeRo.CommonBL.Services;
using System.Text.RegularExpressions;
using EinkaufsMonitorBL.Data.KWP.Settings;

namespace EinkaufsMonitor.Views.Dialog
{
    public sealed partial class EditRechnungDialog : ContentDialog
    {
        /// <summary>
        /// The record being edited; it is written back only after a successful CheckValid, so a
        /// cancelled dialog leaves it unchanged.
        /// </summary>
        private BelegData _belegData;
        /// <summary>
        /// Decides whether TextBoxKstTr2 maps to Info (KTR_Option4) or to ExterneAuftragsNummer,
        /// both when loading and when saving.
        /// </summary>
        private readonly string _settingKtr;
        /// <summary>
        /// Default tax percent used to derive net from gross, for example 19 gives a factor of
        /// 1.19.
        /// </summary>
        private readonly decimal _mwst;
        /// <summary>
        /// Set after the percent handler writes the amount box, so the amount handler skips the
        /// TextChanged that this write raises and the two boxes do not keep updating each other.
        /// </summary>
        private bool _editSkontoBetrag;
        /// <summary>
        /// Same guard in the other direction: set after the amount handler writes the percent box.
        /// </summary>
        private bool _editSkontoProzent;
        /// <summary>
        /// True only when loading changes the gross text, so the TextChanged this raises does not
        /// overwrite the net amount just loaded with a recalculated value.
        /// </summary>
        private bool _skipBruttoChanged;

        public BelegData BelegData
        {
            get => _belegData;
            set
            {
                // Loading has to follow the assignment because both helpers read through the
                // BelegData property.
                _belegData = value;

                GetValuesFromBeleg();
                HandleInputsDiabled();
            }
        }


        public EditRechnungDialog()
        {
            InitializeComponent();

            ISettingsService settingsService = AppCommon.Container.Resolve<ISettingsService>();

            _settingKtr = settingsService.GetValue(KwpKeys.KwpEingangsrechnungKTR, "");
            _mwst = Convert.ToDecimal(settingsService.GetValue(BelegErfassungKeys.DefaultTaxPercent, ""));
        }



        private void HandleInputsDiabled()
        {
            // The ZUGFeRD check compares the file type in lower case, so any casing of "zugferd"
            // matches.
            if (BelegData.Datei.DateiTyp.ToLower() == "zugferd")
            {
                TextBoxRechungsNr.IsEnabled = false;

                TextBoxBruttoBetrag.IsEnabled = false;
                TextBoxNettoBetrag.IsEnabled = false;
                TextBoxBelegDatum.IsEnabled = false;
            }
        }


        private void GetValuesFromBeleg()
        {
            TextBoxRechungsNr.Text = BelegData.BelegNummer;
            string bruttoText = $"{BelegData.BruttoGesamtBetrag:F2}";
            // If the text is already equal, no TextChanged is raised, so the flag must stay false
            // or it would swallow the user's next edit.
            _skipBruttoChanged = TextBoxBruttoBetrag.Text != bruttoText;
            TextBoxBruttoBetrag.Text = bruttoText;
            TextBoxNettoBetrag.Text = $"{BelegData.NettoGesamtBetrag:F2}";
            TextBoxBelegDatum.Text = BelegData.BelegDatum.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            TextBoxNettoDatum.Text = BelegData.FaelligkeitsDatum.HasValue
                ? BelegData.FaelligkeitsDatum.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)
                : string.Empty;
            TextBoxSkontoDatum.Text = BelegData.SkontoDatum1.HasValue
                ? BelegData.SkontoDatum1.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)
                : string.Empty;
            TextBoxSkontoBetrag.Text = $"{BelegData.SkontoBetrag1:F2}";
            // A discount basis that is missing, zero or negative falls back to the gross total.
            if (BelegData.SkontoBasis is { } and > 0.0m)
            {
                TextBoxSkontoBasis.Text = $"{BelegData.SkontoBasis:F2}";
            }
            else
            {
                TextBoxSkontoBasis.Text = $"{BelegData.BruttoGesamtBetrag:F2}";
            }

            TextBoxSkontoProzent.Text = $"{BelegData.SkontoProzent1:F2}";
            TextBoxAbtNr.Text = BelegData.KwpAbtNr;
            TextBoxAuftragstext.Text = BelegData.KundenauftragsText;
            CheckBoxAbbuchung.IsChecked = BelegData.Abbuchung is true;

            if (_settingKtr == KwpKeys.KTR_Option4)
            {
                TextBoxKstTr2.Text = BelegData.Info;
            }
            else
            {
                TextBoxKstTr2.Text = BelegData.ExterneAuftragsNummer;
            }
        }


        private void SetValuesToBeleg()
        {
            BelegData.BelegNummer = TextBoxRechungsNr.Text;

            // Unparsable amounts become zero instead of failing. Parsing uses the current culture,
            // which matches the comma decimals that the currency filter allows.
            BelegData.BruttoGesamtBetrag = decimal.TryParse(TextBoxBruttoBetrag.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal brutto) ? brutto : decimal.Zero;
            BelegData.NettoGesamtBetrag = decimal.TryParse(TextBoxNettoBetrag.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal netto) ? netto : decimal.Zero;
            // Tax is derived rather than entered: for example, 119.00 gross minus 100.00 net gives
            // 19.00.
            BelegData.MwStGesamtBetrag = BelegData.BruttoGesamtBetrag - BelegData.NettoGesamtBetrag;

            // An unparsable invoice date falls back to the current time, while the optional dates
            // fall back to null.
            BelegData.BelegDatum = DateTime.TryParse(TextBoxBelegDatum.Text, out DateTime belegDatum) ? belegDatum : DateTime.Now;
            BelegData.FaelligkeitsDatum = DateTime.TryParse(TextBoxNettoDatum.Text, out DateTime faelligkeitsDatum) ? faelligkeitsDatum : null;
            BelegData.SkontoDatum1 = DateTime.TryParse(TextBoxSkontoDatum.Text, out DateTime skontoDatum) ? skontoDatum : null;
            BelegData.SkontoBetrag1 = decimal.TryParse(TextBoxSkontoBetrag.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal skontoBetrag) ? skontoBetrag : decimal.Zero;
            BelegData.SkontoBasis = decimal.TryParse(TextBoxSkontoBasis.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal skontoBasis) ? skontoBasis : decimal.Zero;
            BelegData.SkontoProzent1 = decimal.TryParse(TextBoxSkontoProzent.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal skontoProzent) ? skontoProzent : decimal.Zero;
            BelegData.SetKwpAbtNr(TextBoxAbtNr.Text);
            BelegData.KundenauftragsText = TextBoxAuftragstext.Text;
            BelegData.Abbuchung = CheckBoxAbbuchung.IsChecked.GetValueOrDefault();

            if (_settingKtr == KwpKeys.KTR_Option4)
            {
                BelegData.Info = TextBoxKstTr2.Text;
            }
            else
            {
                BelegData.ExterneAuftragsNummer = TextBoxKstTr2.Text;
            }
        }

        private void DateTextboxBeforeTextChanging(TextBox sender, TextBoxBeforeTextChangingEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewText))
            {
                return;
            }
            // Input is checked as it grows, so each regex accepts a partial value with one or two
            // digits, with or without a leading zero.
            Regex dayRegex = new Regex(@"^(0?[1-9]|[12][0-9]|3[01])$");
            Regex monthRegex = new Regex(@"^(0?[1-9]|1[0-2])$");
            
            // A comma counts as a separator, and DateTextboxChanged later turns it into a dot.
            string[] split = e.NewText.Split(new []{ '.', ',' });

            switch (split.Length)
            {
                case 1:
                    // A single "0" is allowed on its own so that the user can go on to type "01"
                    // to "09".
                    e.Cancel = !dayRegex.IsMatch(split[0]) && split[0] != "0";

                    if(e.Cancel)
                        return;

                    // A single 0 to 3 could still start a two-digit day, so no dot is added yet;
                    // for example "4" becomes "4." at once, while "1" waits for "12".
                    if (split[0].Length != 2 && "0123".Contains(split[0][0]))
                        return;
                    
                    // When the text got shorter (a deletion), no dot is added, so the user can
                    // backspace over it.
                    if(sender.Text.Length > e.NewText.Length)
                        return;
                    
                    string newText1 = e.NewText + ".";

                    // The dot is added through the dispatcher so that it is applied after the
                    // current edit is done, and the caret is then moved to the end.
                    sender.DispatcherQueue.TryEnqueue(() =>
                    {
                        sender.Text = newText1;
                        sender.SelectionStart = newText1.Length;
                    });
                    break;
                case 2:
                    // The month may still be empty or a lone "0", but the day part must already be
                    // a full valid day.
                    e.Cancel = 
                        !dayRegex.IsMatch(split[0]) ||
                        !string.IsNullOrEmpty(split[1]) && !monthRegex.IsMatch(split[1]) && split[1] != "0";

                    if (string.IsNullOrEmpty(split[1]))
                    {
                        return;
                    }

                    if(e.Cancel)
                        return;
                        
                    // A lone 0 or 1 could start a two-digit month, so the dot waits; "12.5"
                    // becomes "12.5." at once.
                    if (split[1].Length != 2 && "01".Contains(split[1][0]))
                        return;

                    if(sender.Text.Length > e.NewText.Length)
                        return;
                    
                    string newText2 = e.NewText + ".";

                    sender.DispatcherQueue.TryEnqueue(() =>
                    {
                        sender.Text = newText2;
                        sender.SelectionStart = newText2.Length;
                    });
                    break;
                case 3:
                { 
                    // Once the second dot is typed, the current year is filled in, unless the user
                    // is deleting.
                    if (string.IsNullOrEmpty(split[2]) && sender.Text.Length <= e.NewText.Length)
                    {
                        string newText3 = e.NewText + $"{DateTime.Now.Year:D}";

                        sender.DispatcherQueue.TryEnqueue(() =>
                        {
                            sender.Text = newText3;
                            sender.SelectionStart = newText3.Length;
                        });
                    }

                    // The year must grow as 2, 20, then a third digit from 1 to 7 and any fourth
                    // digit, so only 2010 to 2079 pass, and never more than four digits. The month
                    // must now match fully, so a lone "0" is rejected here.
                    e.Cancel = 
                        !dayRegex.IsMatch(split[0]) ||
                        !monthRegex.IsMatch(split[1]) ||
                        !string.IsNullOrEmpty(split[2]) &&
                        (
                            split[2].Length == 1 && split[2] != "2" ||
                            split[2].Length == 2 && split[2] != "20" ||
                            split[2].Length == 3 && !"1234567".Any(c => c == split[2][2]) ||
                            split[2].Length == 4 && !"0123456789".Any(c => c == split[2][3]) ||
                            split[2].Length > 4
                        );
                    break;
                }
                // A fourth part means a third separator, which no date has.
                case >= 4:
                    e.Cancel = true;
                    break;
            }
        }

        private void DateTextboxChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is not TextBox textBox)
            {
                return;
            }

            if (!textBox.Text.Contains(','))
            {
                return;
            }

            // The caret position is saved first because setting Text would otherwise move it.
            int selectionStart = textBox.SelectionStart;
            textBox.Text = textBox.Text.Replace(',', '.');
            textBox.SelectionStart = selectionStart;
        }

        private void CurrencyTextboxBeforeTextChanging(TextBox sender, TextBoxBeforeTextChangingEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewText))
            {
                return;
            }
            // Accepts an optional minus, digits and at most two decimals after a comma; a dot is
            // always rejected.
            Regex currencyRegex = new Regex(@"^-?\d*(,(\d{0,2}))?$");
            
            e.Cancel = !currencyRegex.IsMatch(e.NewText);
        }

        private void NumberTextboxBeforeTextChanging(TextBox sender, TextBoxBeforeTextChangingEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewText))
            {
                return;
            }
            // Allows digits only, so signs and separators are rejected.
            e.Cancel = !e.NewText.All(char.IsDigit);
        }



        private void CancelClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
        }

        private void UebernehmenClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            if (!CheckValid())
            {
                // Cancelling the button event keeps the dialog open with the error shown.
                args.Cancel = true;
                return;
            }

            SetValuesToBeleg();
        }

        private bool CheckValid()
        {
            // Checks run in a fixed order and only the first failure is reported. Both amount
            // boxes share the same message.
            if (string.IsNullOrEmpty(TextBoxRechungsNr.Text))
            {
                 BorderError.Visibility = Visibility.Visible;
                 TextBlockError.Text = "Rechnungsnummer darf nicht leer sein.";

                 return false;
            }
            
            if (string.IsNullOrEmpty(TextBoxBruttoBetrag.Text))
            {
                 BorderError.Visibility = Visibility.Visible;
                 TextBlockError.Text = "Rechnungsbetrag darf nicht leer sein.";

                 return false;
            }

            if (string.IsNullOrEmpty(TextBoxNettoBetrag.Text))
            {
                 BorderError.Visibility = Visibility.Visible;
                 TextBlockError.Text = "Rechnungsbetrag darf nicht leer sein.";

                 return false;
            }
            
            if (string.IsNullOrEmpty(TextBoxBelegDatum.Text))
            {
                 BorderError.Visibility = Visibility.Visible;
                 TextBlockError.Text = "Rechnungsdatum darf nicht leer sein.";

                 return false;
            }

            if (string.IsNullOrEmpty(TextBoxNettoDatum.Text))
            {
                 BorderError.Visibility = Visibility.Visible;
                 TextBlockError.Text = "Nettodatum darf nicht leer sein.";

                 return false;
            }

            // Dates that cannot be parsed are skipped here, so the order rule below applies only
            // when both dates parse.
            DateTime? nettoDate =  DateTime.TryParse(TextBoxNettoDatum.Text, out var nd) ? nd : null;
            DateTime? skontoDate =  DateTime.TryParse(TextBoxSkontoDatum.Text, out var sd) ? sd : null;
            
            // The discount date may be equal to the net due date but not later.
            if (skontoDate != null && nettoDate != null && skontoDate > nettoDate)
            {
                 BorderError.Visibility = Visibility.Visible;
                 TextBlockError.Text = "Skontodatum darf nicht nach dem Nettodatum liegen.";

                return false;
            }
            
            return true;
        }

        private void TextBoxOnGotFocus(object sender, RoutedEventArgs e)
        {
            // Any focused box hides the last error, which the next failed check shows again.
            BorderError.Visibility = Visibility.Collapsed;
        }

        private void TextBoxBruttoBetrag_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_skipBruttoChanged)
            {
                _skipBruttoChanged = false;

                return;
            }
            try
            {
                // Convert.ToDecimal throws on empty or invalid text, and the catch then clears the
                // net box instead of leaving an old value.
                decimal bruttoBetrag = Convert.ToDecimal(TextBoxBruttoBetrag.Text);
                decimal erhoehung = (100.0m + _mwst) / 100.0m;
                // Net is gross divided by the tax factor: with 19 percent, 119.00 / 1.19 gives
                // 100.00.
                decimal nettoBetrag = bruttoBetrag / erhoehung;

                TextBoxNettoBetrag.Text = nettoBetrag.ToString("F2");
            }
            catch (Exception)
            {
                TextBoxNettoBetrag.Text = string.Empty;
            }
        }

        private void TextBoxSkontoProzent_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_editSkontoProzent)
            {
                _editSkontoProzent = false;

                return;
            }
            try
            {
                if (string.IsNullOrEmpty(TextBoxSkontoProzent.Text))
                {
                    return;
                }
        
                if (string.IsNullOrEmpty(TextBoxSkontoBasis.Text))
                {
                    return;
                }
                
                decimal skontoProzent = Convert.ToDecimal(TextBoxSkontoProzent.Text);
                // Amount is basis times percent / 100: basis 200.00 at 2 percent gives 4.00.
                decimal skontoBetrag = (Convert.ToDecimal(TextBoxSkontoBasis.Text) * skontoProzent / 100);
                TextBoxSkontoBetrag.Text = skontoBetrag.ToString("F2");
                // The flag is set right after writing the amount, so the handler triggered by that
                // write resets it and returns instead of computing the percent back.
                _editSkontoBetrag = true;
            }
            catch (Exception)
            {
                TextBoxSkontoBetrag.Text = string.Empty;
            }
        }

        private void TextBoxSkontoBetrag_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_editSkontoBetrag)
            {
                _editSkontoBetrag = false;
            
                return;
            }
            try
            {
                if (string.IsNullOrEmpty(TextBoxSkontoBasis.Text))
                {
                    return;
                }
                if (string.IsNullOrEmpty(TextBoxSkontoBetrag.Text))
                {
                    return;
                }
        
                decimal skontoBetrag = Convert.ToDecimal(TextBoxSkontoBetrag.Text);
                decimal basis = Convert.ToDecimal(TextBoxSkontoBasis.Text);
                // Percent is amount / basis * 100: 4.00 on 200.00 gives 2.00. A zero basis throws
                // DivideByZeroException, and the catch then clears the percent box.
                decimal skontoProzent = skontoBetrag / basis * 100;
                TextBoxSkontoProzent.Text = skontoProzent.ToString("F2");
                _editSkontoProzent = true;
            }
            catch (Exception)
            {
                TextBoxSkontoProzent.Text = string.Empty;
            }
        }
    }
}
