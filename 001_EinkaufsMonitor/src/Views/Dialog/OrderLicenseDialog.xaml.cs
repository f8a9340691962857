/*
 * Collects a license request through a form dialog: company, user name, email, street, town, an
 * optional message, a user-count option and a consent checkbox. Every text change, option change
 * and checkbox change calls `CheckValid`, which enables the primary button only when all required
 * inputs pass. The consent link swaps the form for a panel with the privacy text, and the close
 * button swaps it back. `ShowOrderLicenseDialogAsync` shows the dialog and, only when it closes
 * through the primary button, copies the entered values into the static `OrderLicense` properties.
 * It returns whether that happened.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace EinkaufsMonitor.Views.Dialog
{
    public sealed partial class OrderLicenseDialog : ContentDialog
    {
        public OrderLicenseDialog()
        {
            InitializeComponent();
            ContainerGrid.Width = 540;
            ContainerGrid.Height = 580 ;
        }

        private void CancelClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            
        }

        private void SendenClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            

        }

        /// <summary>
        /// Maps the checked radio option to a user count: 1, 5 or 100. Any other sender leaves
        /// `UserCount` unchanged.
        /// </summary>
        private void Options_Checked(object sender, RoutedEventArgs e)
        {
            if (sender == User1Option) UserCount = 1;
            if (sender == User5Option) UserCount = 5;
            if (sender == UserMaxOption) UserCount = 100;
            CheckValid();
        }
        /// <summary>
        /// Only re-validates. `UserCount` keeps the value of the last checked option.
        /// </summary>
        private void Options_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckValid();
        }

        /// <summary>
        /// Whichever box changed, all six boxes are copied, so the properties always mirror the
        /// whole form. `Nachricht` is copied but never validated, so the message stays optional.
        /// </summary>
        private void OnTextChanged(object sender, Microsoft.UI.Xaml.Controls.TextChangedEventArgs e)
        {
            Firma = FirmennameBox.Text;
            UserName = NutzernameBox.Text;
            Email = EmailBox.Text;
            Strasse = StrasseBox.Text;
            Ort = OrtBox.Text;
            Nachricht = NachrichtBox.Text;
            CheckValid();
        }

        /// <summary>
        /// Each required text must have at least three characters: "AB" fails and "ABC" passes. The
        /// email must match the pattern, an option must have set `UserCount` above 0, and the
        /// consent box must be checked. An indeterminate box (null) counts as not checked.
        /// </summary>
        private void CheckValid()
        {
            bool sendenEnabled = true;
            
            // The null check comes first because the properties stay null until the first text
            // change, and `.Length` on null would throw.
            sendenEnabled = sendenEnabled && !String.IsNullOrEmpty(Firma) && Firma.Length > 2;
            sendenEnabled = sendenEnabled && !String.IsNullOrEmpty(Strasse) && Strasse.Length > 2;
            sendenEnabled = sendenEnabled && !String.IsNullOrEmpty(Ort) && Ort.Length > 2;
            sendenEnabled = sendenEnabled && !String.IsNullOrEmpty(UserName) && UserName.Length > 2;
            sendenEnabled = sendenEnabled && !String.IsNullOrEmpty(Email) && IsValidEmail(Email);
            sendenEnabled = sendenEnabled && UserCount > 0;
            sendenEnabled = sendenEnabled && DS_CheckBox.IsChecked.HasValue && DS_CheckBox.IsChecked.Value;
            IsPrimaryButtonEnabled = sendenEnabled;
        }
        static bool IsValidEmail(string email)
        {
            string pattern = @"^[^@\s]+@[^@\s]+\.[a-zA-Z]{2,}$";
            return Regex.IsMatch(email, pattern, RegexOptions.IgnoreCase);
        }

        public string Email { get; set; }
        public string Firma { get; set; }
        public string Strasse { get; set; }
        public string Ort { get; set; }
        public string Nachricht { get; set; }
        public string UserName { get; set; }
        public int UserCount { get; set; }

        private void DS_CheckBox_Changed(object sender, RoutedEventArgs e)
        {
            CheckValid();
        }

        /// <summary>
        /// Shows the privacy text in its own panel and collapses the form, so only one of the two
        /// grids is visible at a time.
        /// </summary>
        async private void DS_OnClick(object sender, RoutedEventArgs e)
        {
            string info = "Verantwortlich für die Verarbeitung Ihrer personenbezogenen Daten ist Muster Softwarehaus GmbH, Musterstraße 1, 12345 Musterstadt. Wir verarbeiten die von Ihnen im Formular eingegebenen Firmendaten (wie z.B. Name, Adresse, E-Mail) zum Zweck der Bearbeitung Ihrer Anfrage und zur Weiterleitung an unseren Vertrieb. Die Verarbeitung erfolgt auf Grundlage Ihrer Einwilligung gemäß Art. 6 Abs. 1 lit. a DSGVO oder zur Durchführung vorvertraglicher Maßnahmen gemäß Art. 6 Abs. 1 lit. b DSGVO.\r\nIhre Daten werden nur für die Dauer der Bearbeitung Ihrer Anfrage gespeichert und anschließend gelöscht, sofern keine gesetzlichen Aufbewahrungspflichten bestehen. Ihre Daten werden ausschließlich an unseren Vertrieb weitergeleitet, das die Bearbeitung Ihrer Anfrage übernimmt.\r\nSie haben das Recht auf Auskunft, Berichtigung, Löschung und Einschränkung der Verarbeitung Ihrer Daten sowie das Recht auf Widerspruch und Datenübertragbarkeit. Sie können Ihre Einwilligung zur Verarbeitung Ihrer Daten jederzeit mit Wirkung für die Zukunft widerrufen. Wenden Sie sich dazu an die oben genannte Adresse.\r\nWir ergreifen geeignete Maßnahmen, um die Sicherheit Ihrer Daten zu gewährleisten. Bitte beachten Sie jedoch, dass die Übertragung von Daten per E-Mail Sicherheitsrisiken bergen kann.\r\n";

            DS_InfoTextBlock.Text = info;
            DS_Grid.Visibility = Visibility.Visible;
            ContainerGrid.Visibility = Visibility.Collapsed;
        }

        private void CloseDSInfoClick(object sender, RoutedEventArgs e)
        {
            DS_Grid.Visibility = Visibility.Collapsed;
            ContainerGrid.Visibility = Visibility.Visible;
        }

    }



    public static class OrderLicense
    {
        public static string Firma { get; set; }    
        public static string Strasse { get; set; }
        public static string Ort { get; set; }
        public static string UserName { get; set; }
        public static string Email { get; set; }
        public static string Nachricht { get; set; }
        public static int UserCount { get; set; }

        public static async Task<bool> ShowOrderLicenseDialogAsync(this FrameworkElement element)
        {
            var dlg = new OrderLicenseDialog();
            dlg.XamlRoot = element.XamlRoot;
            dlg.RequestedTheme = element.ActualTheme;
            // Starting at 0 keeps `CheckValid` failing until the user picks a user-count option.
            dlg.UserCount = 0;
            var result = await dlg.ShowAsync();

            var request = result == ContentDialogResult.Primary;

            // On cancel the static properties are not touched, so they keep the values from an
            // earlier confirmed request, or null and 0 if there was none.
            if (request)
            {
                Firma = dlg.Firma;
                Strasse = dlg.Strasse;
                Ort = dlg.Ort;
                UserName = dlg.UserName;
                Email = dlg.Email;
                UserCount = dlg.UserCount;
                Nachricht = dlg.Nachricht;
            }

            return request;
        }

    }

}
