/*
 * Edits a Grosshaendler through CommunityToolkit source generation, which turns each
 * [ObservableProperty] field into a property that raises change notifications. Info and AdrKuerzel
 * are validated on assignment. Whenever their errors change, OnErrorsChanged copies the first
 * message into string and bool properties that the UI can bind to directly. DisplayText and
 * DisplayDetail read from Model, and their change notifications are raised by edits to Info and
 * AdrKuerzel. Setting FTPPasswordDecoded writes its encoded form into FTPPassword.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EinkaufsMonitorBL.Data.Types;
using SolmeRo.CommonBL.Services;
using SolmeRo.Common.ViewModels.Data;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace EinkaufsMonitor.ViewModels.DataViewModels
{
    public partial class GhDataViewModel : DataViewModelBase<Grosshaendler>
    {
        public override string DisplayText => this.Model.Info;
        /// <summary>
        /// Joins the short name and the catalog name on two lines, e.g. "AB" and "Main" give
        /// "AB\nMain".
        /// </summary>
        public override string DisplayDetail => this.Model.AdrKuerzel+"\n"+this.Model.KatalogName;

        /// <summary>
        /// NotifyDataErrorInfo makes the generated setter validate on every assignment. An empty
        /// value reports "Name erforderlich", and a single character reports "Mindestens zwei
        /// Zeichen".
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DisplayText))]
        [NotifyDataErrorInfo]
        [Required(ErrorMessage = "Name erforderlich")]
        [MinLength(2, ErrorMessage = "Mindestens zwei Zeichen")]
        private string info; 
        /// <summary>
        /// Set only by OnErrorsChanged; it holds the first Info error or null.
        /// </summary>
        [ObservableProperty]
        private string ghNameError; 
        [ObservableProperty]
        private bool hasGhNameError;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DisplayDetail))]
        [NotifyDataErrorInfo]
        [Required(ErrorMessage = "Kürzel erforderlich")]
        [MinLength(2, ErrorMessage = "Mindestens zwei Zeichen")]
        private string adrKuerzel; 
        /// <summary>
        /// Filled the same way from the first AdrKuerzel error.
        /// </summary>
        [ObservableProperty]
        private string adrKuerzelError; 
        [ObservableProperty]
        private bool adrKuerzelHasError; 

        [ObservableProperty]
        private bool aktiv; 

        [ObservableProperty]
        private string katalogName; 

        [ObservableProperty]
        private bool sFTP;

        [ObservableProperty]
        private string fTPServer;

        [ObservableProperty]
        private string fTPUser;

        [ObservableProperty]
        private string fTPPassword;

        [ObservableProperty]
        private string fTPPasswordDecoded;
        /// <summary>
        /// The generated hook runs after FTPPasswordDecoded changes, so each edit of the plain
        /// value immediately replaces FTPPassword with PasswordHelper.Encode's result.
        /// </summary>
        partial void OnFTPPasswordDecodedChanged(string value)
        {
            this.FTPPassword = PasswordHelper.Encode(value);
        }
        [ObservableProperty]
        private string fTPDownloadDirectory;

        [ObservableProperty]
        private string fTPUploadDirectory;

        [ObservableProperty]
        private string zugFerdDownloadDirectory;

        [ObservableProperty]
        private string vomGHEncoding;

        [ObservableProperty]
        private string zumGHEncoding;

        [ObservableProperty]
        private string kundenNrHW;

        [ObservableProperty]
        private string lieferantenNrGH;

        [ObservableProperty]
        private string usStId;

        [ObservableProperty]
        private bool kWP_eRechnungskontrolle;

        public GhDataViewModel()
        {

        }
        public GhDataViewModel(Grosshaendler model) : base(model)
        {



        }

        protected override void OnErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            // Only the first error per property is shown. With no errors the message is null, and
            // the matching flag becomes false.
            GhNameError = this.GetErrors(nameof(Info)).FirstOrDefault()?.ErrorMessage;
            HasGhNameError = !string.IsNullOrEmpty(GhNameError);
            AdrKuerzelError = this.GetErrors(nameof(AdrKuerzel)).FirstOrDefault()?.ErrorMessage;
            AdrKuerzelHasError = !string.IsNullOrEmpty(AdrKuerzelError);
        }
    }
}
