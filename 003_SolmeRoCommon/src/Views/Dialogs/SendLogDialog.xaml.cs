/*
 * Dialog for sending logs, with editable subject and text and two recipient addresses chosen by
 * check boxes. Each property keeps a backing field and, once its named XAML control exists, also
 * writes into that control, so a value is stored even when set before the controls are created.
 * The primary (send) button is enabled only while at least one recipient box is checked. That
 * state is rechecked on each check change and whenever a selection property is set.
 * UebernehmenClick copies the control contents back into the properties, so a caller can read the
 * edits after ShowAsync returns.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System.Runtime.InteropServices.WindowsRuntime;

namespace SolmeRo.Common.Views.Dialogs
{
    public sealed partial class SendLogDialog : ContentDialog
    {
        private string? _text;
        public string? Text { get { return _text; } set { _text = value; if (TextTextBox is not null) TextTextBox.Text = value ?? string.Empty; } }
        private string? _betreff;
        public string? Betreff { get { return _betreff; } set { _betreff = value; if (BetreffTextBox is not null) BetreffTextBox.Text = value ?? string.Empty; } }
        private string? _eMail1;
        /// <summary>
        /// A null address shows placeholder text in the label, while the property itself stays
        /// null.
        /// </summary>
        public string? EMail1 { get { return _eMail1; } set { _eMail1 = value; if (Email1Label is not null) Email1Label.Text = value ?? "erste@email.adresse"; } }
        private string? _eMail2;
        public string? EMail2 { get { return _eMail2; } set { _eMail2 = value; if (Email2Label is not null) Email2Label.Text = value ?? "zweite@email.adresse"; } }
        private bool _eMail1Selected;
        /// <summary>
        /// The button state is updated here as well as through the Checked and Unchecked handlers,
        /// because assigning a value the box already holds raises no event.
        /// </summary>
        public bool EMail1Selected { get { return _eMail1Selected; } set { _eMail1Selected = value; if(Email1CheckBox is not null) { Email1CheckBox.IsChecked = value; UpdateSendButtonState(); } } }
        private bool _eMail2Selected;
        public bool EMail2Selected { get { return _eMail2Selected; } set { _eMail2Selected = value; if (Email2CheckBox is not null) { Email2CheckBox.IsChecked = value; UpdateSendButtonState(); } } }

        public SendLogDialog()
        {
            this.InitializeComponent();
            Email1CheckBox.Checked += CheckBox_Changed;
            Email1CheckBox.Unchecked += CheckBox_Changed;
            Email2CheckBox.Checked += CheckBox_Changed;
            Email2CheckBox.Unchecked += CheckBox_Changed;
            // Sets the button state from whatever the boxes hold after the XAML loads, before any
            // property is assigned.
            UpdateSendButtonState();
        }
        private void CheckBox_Changed(object sender, RoutedEventArgs e)
        {
            UpdateSendButtonState();
        }

        private void UpdateSendButtonState()
        {
            // IsChecked is nullable, and only "== true" passes, so an indeterminate (null) box
            // counts as unchecked.
            IsPrimaryButtonEnabled = Email1CheckBox?.IsChecked == true || Email2CheckBox?.IsChecked == true;
        }

        private void CancelClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            
        }
        private void UebernehmenClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Reading the controls captures the user's edits, and the setters then write the same
            // values back into those controls.
            this.Text = this.TextTextBox.Text;
            this.Betreff = this.BetreffTextBox.Text;
            this.EMail1Selected = this.Email1CheckBox.IsChecked == true;
            this.EMail2Selected = this.Email2CheckBox.IsChecked == true;
        }
    }
}
