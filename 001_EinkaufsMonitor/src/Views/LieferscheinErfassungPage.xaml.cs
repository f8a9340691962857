using Autofac;
using DispatcherQueuePriority = Microsoft.UI.Dispatching.DispatcherQueuePriority;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitor.ViewModels;
using SolmeRo.Common;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Windows.System;

namespace EinkaufsMonitor.Views
{
    /// <summary>
    /// Page for capturing delivery notes from PDF files
    /// </summary>
    public sealed partial class LieferscheinErfassungPage : Page
    {
        public LieferscheinErfassungViewModel ViewModel;
        /// <summary>
        /// Constructor
        /// </summary>
        public LieferscheinErfassungPage()
        {
            InitializeComponent();
            InitializeComponent();
            AppCommon.OnAppWindowClosing += OnAppWindowClosing;
            // The view model and service come from the application container, so the page needs
            // AppCommon.Container to be built before it is created.
            ViewModel = AppCommon.Container.Resolve<LieferscheinErfassungViewModel>();
            _belegDbService = AppCommon.Container.Resolve<IBelegDbService>();
            DataContext = ViewModel;
            // When the view model still points at about:blank, the WebView keeps the source from
            // the XAML binding.
            if (ViewModel.PdfWebViewSource.Equals(new Uri("about:blank"))) return;
            PdfWebView.Source = ViewModel.PdfWebViewSource;
        }
        private readonly IBelegDbService _belegDbService;
        #region private Eventhandler
        /// <summary>
        /// Resets PDF if application is closing and deletes reference to the object
        /// </summary>
        /// <param name="sender">Sender of the eventhandler call</param>
        /// <param name="e">Eventhandler arguments</param>
        private void OnAppWindowClosing(object? sender, AppWindowClosingEventArgs e)
        {
            // Releases the PDF before the window closes; the page drops its WebView reference
            // afterwards.
            ViewModel.ResetPDF();
            PdfWebView = null;
        }
        /// <summary>
        /// Event handler called when the page is navigated to
        /// </summary>
        /// <param name="e">Navigation argument</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            ViewModel.NavigatedTo();
        }
        /// <summary>
        /// Event handler called when the page is navigated away from
        /// </summary>
        /// <param name="e">Navigation argument</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
        /// <summary>
        /// Keyboard input occured in Textboxes 
        /// </summary>
        /// <param name="sender">Sender of the eventhandler call</param>
        /// <param name="e">Keyboard event arguments</param>
        private void CurrencyInputKeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Only the top-row and numpad digit keys, comma and minus pass; every other key is marked
            // handled and does not reach the box.
            if (e.Key is < VirtualKey.Number0 or > VirtualKey.Number9)
                if (e.Key is < VirtualKey.NumberPad0 or > VirtualKey.NumberPad9)
                    if (e.Key is not (VirtualKey.Subtract or VirtualKey.Decimal or (VirtualKey)188 or (VirtualKey)189))
                        e.Handled = true;
        }

        /// <summary>
        /// Text input occured in textbox for currency input
        /// </summary>
        /// <param name="sender">Sender of the eventhandler call</param>
        /// <param name="e">TextInput event argument</param>
        private void CurrencyTextboxBeforeTextChanging(TextBox sender, TextBoxBeforeTextChangingEventArgs e)
        {
            // An empty field is always allowed so the box can be cleared.
            if (string.IsNullOrEmpty(e.NewText))
                return;

            // Optional minus, digits, then a comma with at most two decimals. For example, "-12,5"
            // and "3," pass, "1,234" and "1.5" fail.
            var regex = new Regex(@"^-?\d*(,(\d{0,2}))?$");

            e.Cancel = !regex.IsMatch(e.NewText);
        }
        /// <summary>
        /// Text input occured in textbox for date input
        /// </summary>
        /// <param name="sender">Sender of the eventhandler call</param>
        /// <param name="e">TextInput event argument</param>
        private void DateTextboxBeforeTextChanging(TextBox sender, TextBoxBeforeTextChangingEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewText))
                return;

            var regDay = new Regex(@"^(0?[1-9]|[12][0-9]|3[01])$");
            var regMonth = new Regex(@"^(0?[1-9]|1[0-2])$");

            // Both '.' and ',' count as separators; DateTextboxChanged turns commas into dots
            // afterwards.
            var dateSplit = e.NewText.Split(new[] { '.', ',' });
            switch (dateSplit.Length)
            {
                case 1:
                    // A single "0" is allowed as the start of a two-digit day such as "07", even
                    // though the regex rejects it alone.
                    e.Cancel = !regDay.IsMatch(dateSplit[0]) && dateSplit[0] != "0";
                    if (e.Cancel) return;

                    // The separator is added for the user once the day cannot take another digit:
                    // two digits, or a first digit 4–9. For example, "4" becomes "4.".
                    if (dateSplit[0].Length == 2 || !"0123".Contains(dateSplit[0][0]))
                        if (sender.Text.Length <= e.NewText.Length)
                        {
                            var newText = e.NewText + ".";
                            // Text is set through the queue so it runs after the pending edit has
                            // been applied; otherwise that edit would replace it.
                            sender.DispatcherQueue.TryEnqueue(
                                    DispatcherQueuePriority.Normal,
                                    () =>
                                    {
                                        sender.Text = newText;
                                        sender.SelectionStart = newText.Length;
                                    });

                        }
                    break;
                case 2:
                    var dayOk = !regDay.IsMatch(dateSplit[0]);
                    var monthOk = !string.IsNullOrEmpty(dateSplit[1]) && !regMonth.IsMatch(dateSplit[1]) && dateSplit[1] != "0";
                    e.Cancel = dayOk || monthOk;
                    // "12." with nothing after the separator is accepted as-is, so the month is
                    // not checked yet.
                    if (string.IsNullOrEmpty(dateSplit[1])) return;
                    if (e.Cancel) return;

                    // The month is complete at two digits or with a first digit 2–9. For example,
                    // "12.3" becomes "12.3.".
                    if (dateSplit[1].Length == 2 || !"01".Contains(dateSplit[1][0]))
                        if (sender.Text.Length <= e.NewText.Length)
                        {
                            var newText = e.NewText + ".";
                            sender.DispatcherQueue.TryEnqueue(
                                    DispatcherQueuePriority.Normal,
                                    () =>
                                    {
                                        sender.Text = newText;
                                        sender.SelectionStart = newText.Length;
                                    });
                        }
                    break;
                case 3:
                    // Typing the second separator fills in the current year. For example, "5.3."
                    // becomes "5.3." followed by the current year, with the cursor placed at the
                    // end.
                    if (string.IsNullOrEmpty(dateSplit[2]) && sender.Text.Length <= e.NewText.Length)
                    {
                        var baseText = e.NewText;
                        string newText = baseText + $"{DateTime.Now.Year:D}";
                        sender.DispatcherQueue.TryEnqueue(
                                DispatcherQueuePriority.Normal,
                                () =>
                                {
                                    sender.Text = newText;
                                    sender.SelectionStart = newText.Length;
                                });
                    }
                    dayOk = !regDay.IsMatch(dateSplit[0]);
                    monthOk = !regMonth.IsMatch(dateSplit[1]);
                    // Each flag is true when its part is invalid. The year may only grow towards a
                    // four-digit value starting with "20": "2", then "20", then a third digit 1–7,
                    // then any fourth digit. For example, "202" and "2024" pass, "19" fails, and
                    // more than four digits always fail.
                    var yearOK = !string.IsNullOrEmpty(dateSplit[2]) && ((dateSplit[2].Length == 1 && dateSplit[2] != "2") || (dateSplit[2].Length == 2 && dateSplit[2] != "20") || (dateSplit[2].Length == 3 && !"1234567".Any(c => c == dateSplit[2][2])) || (dateSplit[2].Length == 4 && !"0123456789".Any(c => c == dateSplit[2][3])) || dateSplit[2].Length > 4);
                    e.Cancel = dayOk || monthOk || yearOK;
                    break;
                // Four or more parts mean one separator too many, so the change is always
                // rejected.
                case >= 4:
                    e.Cancel = true;
                    break;
            }
        }
        /// <summary>
        /// Handles changes in  TextBoxes for date input 
        /// </summary>
        /// <param name="sender">Sender of the eventhandler call</param>
        /// <param name="e">EventHandler arguments</param>
        private void DateTextboxChanged(object sender, TextChangedEventArgs e)
        {
            var txtCtrl = sender as TextBox;
            if (txtCtrl == null) return;
            if (!txtCtrl.Text.Contains(',')) return;
            var cursorPosition = txtCtrl.SelectionStart;
            // Replacing ',' with '.' keeps the length, so the saved cursor position stays valid.
            txtCtrl.Text = txtCtrl.Text.Replace(',', '.');
            txtCtrl.SelectionStart = cursorPosition;
        }
        private void SelectLieferantButton_OnClick(object sender, RoutedEventArgs e)
        {
            // set the focus to the date field after selection
            var x = TextBoxBelegDatum
                .DispatcherQueue
                .TryEnqueue(
                    DispatcherQueuePriority.Normal,
                    () => { TextBoxBelegDatum.Focus(FocusState.Programmatic); }
                );
        }
        /// <summary>
        /// Activates the Belegnummer textbox on click in edit button
        /// </summary>
        /// <param name="sender">Sender of the eventhandler call</param>
        /// <param name="e">EventHandler arguments</param>
        private void BearbeitenButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Queued for the same reason as the supplier button, so the document number box gets
            // focus after the command runs.
            var x = TextBoxBelegNummer
                .DispatcherQueue
                .TryEnqueue(
                    DispatcherQueuePriority.Normal,
                    () => { TextBoxBelegNummer.Focus(FocusState.Programmatic); }
                );

        }
        /// <summary>
        /// Activates the Buchungstext textbox on click in select button for Projekt
        /// </summary>
        /// <param name="sender">Sender of the eventhandler call</param>
        /// <param name="e">EventHandler arguments</param>
        private void ProjektNrSelectButton_OnClick(object sender, RoutedEventArgs e)
        {

            var x = TextBoxBuchungsText
                .DispatcherQueue
                .TryEnqueue(
                    DispatcherQueuePriority.Normal,
                    () => { TextBoxBuchungsText.Focus(FocusState.Programmatic); }
                );


        }
        #endregion
    }
}
