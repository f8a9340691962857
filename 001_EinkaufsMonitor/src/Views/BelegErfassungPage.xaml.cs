/*
 * Code-behind for a receipt entry page. It resolves its view model and a receipt DB service from
 * the app container, binds the view model as the data context, and shows the view model's PDF in a
 * web view. Most of the code filters typing: the BeforeTextChanging handlers cancel edits that
 * cannot grow into a valid amount or date. The date handler also appends a dot or the current year
 * through the dispatcher queue, and a TextChanged handler turns commas into dots. Closing the app
 * window resets the PDF and drops the web view.
 */
using System;
using System.Text.RegularExpressions;
using Autofac;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitor.ViewModels;
using SolmeRo.Common;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace EinkaufsMonitor.Views
{
    public sealed partial class BelegErfassungPage : Page
    {
        public BelegErfassungViewModel ViewModel;
        private readonly IBelegDbService _belegDbService;

        public BelegErfassungPage()
        {
            InitializeComponent();
            AppCommon.OnAppWindowClosing += OnAppWindowClosing;
            ViewModel = AppCommon.Container.Resolve<BelegErfassungViewModel>();
            _belegDbService = AppCommon.Container.Resolve<IBelegDbService>();
            DataContext = ViewModel;
            // The web view source is only set when the view model holds a real address, so a blank
            // page is never loaded explicitly.
            if (!ViewModel.PdfWebViewSource.Equals(new Uri("about:blank")))
            {
                PdfWebView.Source = ViewModel.PdfWebViewSource;
            }
        }

        private void OnAppWindowClosing(object sender, AppWindowClosingEventArgs e)
        {
            ViewModel.ResetPDF();
            PdfWebView = null;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            ViewModel.NavigatedTo();
        }

        private void CurrencyTextboxBeforeTextChanging(TextBox sender, TextBoxBeforeTextChangingEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewText))
            {
                return;
            }

            // Allows an optional minus, digits and at most two decimals after a comma, so "-12,5"
            // passes and "12,345" is cancelled. Empty text returns early and is always accepted.
            var currencyRegex = new Regex("^-?\\d*(,(\\d{0,2}))?$");
            e.Cancel = !currencyRegex.IsMatch(e.NewText);
        }

        private void DateTextboxBeforeTextChanging(TextBox sender, TextBoxBeforeTextChangingEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewText))
            {
                return;
            }

            var dayRegex = new Regex("^(0?[1-9]|[12][0-9]|3[01])$");
            var monthRegex = new Regex("^(0?[1-9]|1[0-2])$");
            // Both dot and comma act as separators, so the part count tells whether the day, the
            // month or the year is being typed.
            string[] split = e.NewText.Split('.', ',');

            if (split.Length == 1)
            {
                // A lone "0" is accepted as the start of "01" to "09".
                e.Cancel = !dayRegex.IsMatch(split[0]) && split[0] != "0";
                // The day counts as complete at two digits or at a single digit from 4 to 9, so
                // "4" becomes "4.". The length check skips this while deleting.
                if (!e.Cancel
                    && (split[0].Length == 2 || !"0123".Contains(split[0][0]))
                    && sender.Text.Length <= e.NewText.Length)
                {
                    SetTextDeferred(sender, e.NewText + ".");
                }
                return;
            }

            if (split.Length == 2)
            {
                bool dayInvalid = !dayRegex.IsMatch(split[0]);
                // An empty month is allowed right after the separator, and "0" is allowed as the
                // start of a two-digit month.
                bool monthInvalid = !string.IsNullOrEmpty(split[1]) && !monthRegex.IsMatch(split[1]) && split[1] != "0";
                e.Cancel = dayInvalid | monthInvalid;
                if (string.IsNullOrEmpty(split[1]))
                {
                    return;
                }
                if (!e.Cancel
                    && (split[1].Length == 2 || !"01".Contains(split[1][0]))
                    && sender.Text.Length <= e.NewText.Length)
                {
                    SetTextDeferred(sender, e.NewText + ".");
                }
                return;
            }

            if (split.Length == 3)
            {
                string year = split[2];
                // Typing the second separator fills in the current year.
                if (string.IsNullOrEmpty(year) && sender.Text.Length <= e.NewText.Length)
                {
                    SetTextDeferred(sender, e.NewText + $"{DateTime.Now.Year:D}");
                }

                bool dayInvalid = !dayRegex.IsMatch(split[0]);
                bool monthInvalid = !monthRegex.IsMatch(split[1]);
                // Accepts a year only while it can still grow into 2010 through 2079, checked
                // digit by digit.
                bool yearInvalid = !string.IsNullOrEmpty(year)
                    && ((year.Length == 1 && year != "2")
                        || (year.Length == 2 && year != "20")
                        || (year.Length == 3 && !"1234567".Contains(year[2]))
                        || (year.Length == 4 && !"0123456789".Contains(year[3]))
                        || year.Length > 4);
                e.Cancel = dayInvalid | monthInvalid | yearInvalid;
                return;
            }

            if (split.Length >= 4)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Queues the change to run after the current edit, then puts the caret at the end. The new
        /// text passes through BeforeTextChanging again.
        /// </summary>
        private static void SetTextDeferred(TextBox textBox, string newText)
        {
            textBox.DispatcherQueue.TryEnqueue(() =>
            {
                textBox.Text = newText;
                textBox.SelectionStart = newText.Length;
            });
        }

        private void DateTextboxChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }
            if (!textBox.Text.Contains(','))
            {
                return;
            }

            // Replacing commas keeps the length, so the saved caret position stays valid.
            int selectionStart = textBox.SelectionStart;
            textBox.Text = textBox.Text.Replace(',', '.');
            textBox.SelectionStart = selectionStart;
        }

        private void SelectLieferantButton_OnClick(object sender, RoutedEventArgs e)
        {
            TextBoxBelegDatum.Focus(FocusState.Programmatic);
        }

        private void SelectProjektButton_OnClick(object sender, RoutedEventArgs e)
        {
            TextBoxKundenAuftragstext.Focus(FocusState.Programmatic);
        }
    }
}
