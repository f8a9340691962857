/*
 * Keeps status-bar values for the view: the active GH count with their abbreviations, download and
 * file-import flags, data-transfer state and the current Mandant. The constructor fills every
 * value once, then subscribes so that setting changes and GH list changes refresh only the
 * affected values. A repeating two-minute timer also rebuilds the GH text. Refresh work is handed
 * to ToUiThread, so observable properties are set through that call even when the trigger comes
 * from a timer thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Services;
using EinkaufsMonitorBL.Mandanten;
using EinkaufsMonitor.Setting;
using SolmeRo.Common;
using SolmeRo.CommonBL.Services;
using SolmeRo.Common.ViewModels;
using Serilog;
using System;
using System.Linq;
using System.Timers;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Setting;

namespace EinkaufsMonitor.ViewModels
{
    [ObservableObject]
    public partial class ExtraStatusBarViewModel : ViewModelBase
    {
        private readonly IGHService _ghService;
        private readonly IMandantenService _mandantenService;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Static, so every instance shares this one reference, and each constructor call replaces
        /// it with a new timer.
        /// </summary>
        private static System.Timers.Timer _timer;

        [ObservableProperty]
        private string activeGhs;

        [ObservableProperty]
        private bool downloadActive;

        [ObservableProperty]
        private bool fileImportActive;

        [ObservableProperty]
        private bool hasActiveGhs;

        [ObservableProperty]
        private string infoText;

        [ObservableProperty]
        private string mandantenInfo;

        [ObservableProperty]
        private bool doShowMandantenInfo;

        [ObservableProperty]
        private bool updateAvailable;

        [ObservableProperty]
        private bool uploadActive;

        [ObservableProperty]
        private bool dataTransferEnabled;

     #region ctor

        public ExtraStatusBarViewModel(ISettingsService settingsService, IGHService ghService, IMandantenService mandantenService)
        {
            _settingsService = settingsService;
            _settingsService.SettingChanged += SettingChanged;

            _ghService = ghService;
            _mandantenService = mandantenService;

            // Without a current Mandant, DoShowMandantenInfo keeps its default of false and
            // MandantenInfo stays null.
            if( _mandantenService.CurrentMandant != null )
            {
                DoShowMandantenInfo = true;
                MandantenInfo = "Mandant: " + _mandantenService.CurrentMandant.MandantenId + ";" + _mandantenService.CurrentMandant.MandantenName;
            }
           
            _ghService.GHsChanged += GHsChanged;

            // These are read directly at startup because the event handlers only react to later
            // changes.
            DownloadActive = IsDownloadActive();
            FileImportActive = IsFileImportActive();
            DataTransferEnabled = AppCommon.DataTransferEnabled;
            GetActiveGhs();
            StartUpdateTimer();
        }

        /// <summary>
        /// Unhooks, stops and disposes whichever timer the static field holds when this instance is
        /// finalized; any exception, such as a null field, is ignored.
        /// </summary>
        ~ExtraStatusBarViewModel()
        {
            try
            {
                _timer.Elapsed -= OnTimedEvent;
                _timer.Stop();
                _timer.Dispose();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Private Methods

        private void StartUpdateTimer()
        {
            // 2 * 60 * 1000 = 120,000 ms; with AutoReset true, Elapsed fires repeatedly at that
            // interval, not just once.
            _timer = new System.Timers.Timer(2 * 60 * 1000); // 2 Minuten 
            _timer.Elapsed += OnTimedEvent;
            _timer.AutoReset = true;
            _timer.Enabled = true;
            _timer.Start();
        }

        /// <summary>
        /// Runs on a timer thread; exceptions are swallowed here so a failing refresh cannot escape
        /// from the timer callback.
        /// </summary>
        private void OnTimedEvent(Object sender, ElapsedEventArgs e)
        {
            try
            {
                GetActiveGhs();
            }
            catch (Exception)
            {
            }
        }

        private bool IsDownloadActive()
        {
            try
            {
                // The raw setting value goes through Convert.ToBoolean, and any failure, such as
                // an unparsable value, is shown as false.
                return Convert.ToBoolean(_settingsService.GetValue(TransferKeys.DownloadActive));
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool IsFileImportActive()
        {
            try
            {
                // A failing lookup is treated as file import being off.
                return _settingsService.GetBoolValue(EmKeys.FileImport);
            }
            catch (Exception)
            {
                return false; 
            }
        }

        private void GetActiveGhs()
        {
            ToUiThread(() => {
                try
                {
                    var allGhs = _ghService.EnabledGHs;
                    // EnabledGHs is read once, so the flag, the count and the text all describe
                    // the same list.
                    HasActiveGhs = allGhs.Count > 0;
                    int ghCount = allGhs.Count;
                    if (ghCount > 0)
                    {
                        var ghKurzs = allGhs.Select(gh => gh.AdrKuerzel).ToArray();
                        var ghKurzsStr = String.Join(",", ghKurzs);
                        // The joined text is capped at 40 characters. For example, 3 GHs "AB",
                        // "CD" and "EF" give "3 (AB,CD,EF)", while a longer list is cut at
                        // character 40, possibly inside an abbreviation.
                        int substrEnd = 40;
                        if (ghKurzsStr.Length < 40) substrEnd = ghKurzsStr.Length;
                        ghKurzsStr = ghKurzsStr.Substring(0, substrEnd);
                        ActiveGhs = $"{ghCount} ({ghKurzsStr})";
                    }
                    else ActiveGhs = "keine";
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Fehler bei der Anzeige der aktiven GHs in der Statuszeile.");
                }
            });
        }

        private void GHsChanged(object sender, GHsChangedArgs e)
        {
            GetActiveGhs();
        }

        /// <summary>
        /// Any other key is ignored; each matched key re-reads its setting through the same
        /// fallback helper used at startup.
        /// </summary>
        private void SettingChanged(object sender, SettingsChangedArgs args)
        {
            ToUiThread(() =>
            {
                try
                {
                    if(args.Setting.Key == TransferKeys.DownloadActive)
                    {
                        DownloadActive = IsDownloadActive();
                    }
                    if (args.Setting.Key == EmKeys.FileImport)
                    {
                        FileImportActive = IsFileImportActive();
                    }

                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Fehler beim Anzeigen der Settings");
                }
            });
        }

        #endregion
    }
}
